using System;
using System.Text;

namespace MAMP.Utility
{
    /// <summary>
    /// Number parsing, and the encoding of values the program stores in its settings and files
    /// (the cloud encryption key, the other edition's MySQL credentials): Base64 of the UTF-8
    /// text, so that a stored value is not shown as plain text.
    /// </summary>
    public class Conversions
    {
        public static bool IntgerFromString(string text, out int value)
        {
            return int.TryParse(text, out value);
        }

        public static string basicconverttoenc(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// Returns an empty string for an empty or malformed value.
        /// </summary>
        public static string basicconverttodec(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? string.Empty));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decodes the other edition's "password|port" file, written with the same encoding.
        /// </summary>
        public static string basicconverttodecMySQL(string text)
        {
            return basicconverttodec(text);
        }
    }
}
