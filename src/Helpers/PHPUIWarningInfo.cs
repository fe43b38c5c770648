/*
 * Reads an optional warning for a PHP version from infomp.txt in that version's folder. It returns
 * the warning as a title, message, URL and numeric code, or null when the file is missing,
 * unreadable or malformed.
 */
using MAMP.Utility;
using System;

namespace MAMP.Helpers
{
    public class PHPUIWarningInfo
    {
        public PHPUIWarningInfo()
        {

        }

        public PHPUIWarningInfoData GetInformationForSelectedVersion(string version)
        {
            var filename = MAMP.Utility.Settings.GetBaseMampPath() + @"bin\php\php" + version + @"\infomp.txt";

            if (!FileManager.FileExists(filename))
            {
                return null;
            }

            var data = FileManager.LoadTextFromFile(filename);

            if (data == null)
            {
                return null;
            }

            PHPUIWarningInfoData ret = new PHPUIWarningInfoData();

            // Expected form is code|||title|||message|||url:target, so 2|||T|||M|||url:x gives
            // opcode 2 and url x. Fewer than four fields throw and return null, and a non-numeric
            // code becomes 0.
            string[] dataLines = data.Split("|||");
            try
            {
                int.TryParse(dataLines[0], out int op);

                ret.title = dataLines[1];
                ret.message = dataLines[2];
                ret.url = dataLines[3];
                ret.url = ret.url.Replace("url:", string.Empty);
                ret.opcode = op;
            }
            catch (Exception)
            {
                return null;
            }

            return ret;

        }

    }
}
