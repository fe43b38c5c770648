/*
 * Normalizes user-entered links and reads or rewrites the favorite-link line in bin\mamp\index.php
 * under the install root. DoMatching writes a new link into that PHP line after escaping it for a
 * single-quoted PHP string, and GetCurrentMyWebLink extracts the link and unescapes it. For that
 * reason the two escape helpers must stay inverses of each other.
 */
using MAMP.Model;
using System;
using System.Text.RegularExpressions;
using System.IO;
using MAMP.Interfaces;
using MAMPLib;
using MAMP.Utility;

namespace MAMP.Helpers
{
    public class WebStartHelper
    {
        string filename;

        public WebStartHelper() 
        {
            // The path is fixed at construction, and both file methods let any I/O exception reach
            // the caller.
            filename = Settings.GetBaseMampPath() + @"bin\mamp\index.php";
        }

        public string FixLinkToMampWebLink(string url, IWebServer webServer, MAMPSettings data)
        {
            var openUrl = url;
            if (string.IsNullOrEmpty(url) || string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            if (!url.StartsWith("http://") && !url.StartsWith("https://") && !url.StartsWith("www."))
            {
                // A relative link needs a server to supply the port; without one the result is
                // empty.
                if (webServer == null)
                {
                    return string.Empty;
                }

                string port = ":" + webServer.GetPort().ToString();
                
                if (!url.StartsWith("/"))
                {
                    url = "/" + url;
                }

                var opennextUrl = "http://localhost" + port + url;
                SimpleLogger.Add2LogDirectly("Opening myweblink address : " + opennextUrl);

                openUrl = opennextUrl;
            }
            else
            {
                if (url.StartsWith("www."))
                {
                    openUrl = "http://" + url;
                }
            }

            return openUrl;
        }

        public bool DoMatching(string link)
        {
            string text = File.ReadAllText(filename);
            // The line must start with exactly seven tabs and end with ; } ?> (then CRLF or LF). Replace rewrites
            // every identical copy of the matched line. With no match, false is returned and
            // nothing is written.
            string pattern = @"^\t\t\t\t\t\t\t(<\?php\s\$myFavLink=').*(; } \?>)(?=\r?$)";
            string newLink = "\t\t\t\t\t\t\t<?php $myFavLink='" + EscapePhpSingleQuoted(link) + "'; if($myFavLink!='') { echo '<li><a class=\"navbar-brand\" href=\"' . $myFavLink . '\" target=\"_blank\">' . tr('My favorite Link') . '</a></li>'; } ?>";

            Match m = Regex.Match(text, pattern, RegexOptions.Multiline);
            if (m.Success)
            {
                text = text.Replace(m.Value, newLink);

                File.WriteAllText(filename, text);

                return true;
            }

            return false;
        }

        public string GetCurrentMyWebLink()
        {
            string text = File.ReadAllText(filename);

            // Lookbehind and lookahead keep only the quoted value in the match, which stops before
            // the '; if( check that DoMatching writes.
            string pattern = @"(?<=\t\t\t\t\t\t\t<\?php\s\$myFavLink=\')(.*)(?=\';\sif\(\$myFavLink!=''\))";
            Match m = Regex.Match(text, pattern, RegexOptions.Multiline);
            if (m.Success)
            {
                return UnescapePhpSingleQuoted(m.Value);
            }

            return string.Empty;
        }

        private static string EscapePhpSingleQuoted(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Backslashes are doubled before quotes are escaped, so a'b\c becomes a\'b\\c.
            // Reversing the order would also double the backslash added for the quote.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private static string UnescapePhpSingleQuoted(string value)
        {
            // Turns each escaped backslash or quote back into the bare character, so a\'b\\c
            // becomes a'b\c again.
            return Regex.Replace(value, @"\\([\\'])", "$1");
        }
    }
}
