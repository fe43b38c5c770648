/*
 * Collects diagnostic details about the machine and the OS. SysInfo builds a text report, and
 * GetOSDetails classifies the Windows version. CheckAndSetPHPVersionBasedOnCurrentOS uses that
 * classification to fall back to an installed PHP 5.1 to 5.4 build on pre-Vista systems.
 * CheckIfExeIs64bit reads a PE header to tell 64-bit executables apart.
 */
namespace MAMP.Helpers
{
    using System;
    using System.IO;
    using System.Text;
    using MAMP.Utility;

    public class SytemInformation
    {
        public SytemInformation()
        {
        }

        /// <summary>
        /// Each line ends with \n rather than the platform newline, except the leading blank line.
        /// </summary>
        public static string SysInfo()
        {
            StringBuilder sb = new StringBuilder(string.Empty);
            System.Globalization.RegionInfo rinfo = System.Globalization.RegionInfo.CurrentRegion;

            sb.AppendLine(string.Empty);
            sb.AppendFormat("Operation System:  {0}\n", Environment.OSVersion);
            sb.AppendFormat("ProcessorCount:  {0}\n", Environment.ProcessorCount);
            sb.AppendFormat("64Bit OS:  {0}\n", Environment.Is64BitOperatingSystem ? "Yes" : "No");
            sb.AppendFormat("Region:  {0}\n", rinfo.EnglishName);
            sb.AppendFormat("Region DisplayName:  {0}\n", rinfo.DisplayName);
            sb.AppendFormat("TwoLetterISORegionName:  {0}\n", rinfo.TwoLetterISORegionName);
            sb.AppendFormat("ThreeLetterISORegionName:  {0}\n", rinfo.ThreeLetterISORegionName);
            sb.AppendFormat("System Page Size:  {0}\n", Environment.SystemPageSize);
            sb.AppendFormat("SystemDirectory:  {0}\n", Environment.SystemDirectory);
            sb.AppendFormat("UserDomainName:  {0}\n", Environment.UserDomainName);
            sb.AppendFormat("UserName: {0}\n", Environment.UserName);

            // A drive that is not ready, such as an empty removable drive, throws when its label
            // or sizes are read. All arguments are read before anything is appended, so the catch
            // skips that drive's whole entry.
            foreach (System.IO.DriveInfo di in System.IO.DriveInfo.GetDrives())
            {
                try
                {
                    sb.AppendFormat("\t Drive: {0}\n\t\t VolumeLabel: {1}\n\t\t DriveType: {2}\n\t\t DriveFormat: {3}\n\t\t TotalSize: {4}\n\t\t AvailableFreeSpace: {5}\n", di.Name, di.VolumeLabel, di.DriveType, di.DriveFormat, di.TotalSize, di.AvailableFreeSpace);
                }
                catch (Exception)
                {
                }
            }

            return sb.ToString();
        }

        public static OSDetails GetOSDetails()
        {
            OSDetails od = new OSDetails();
            od.tooOldOS = false;
            od.VistaOrNewer = false;

            // Win32S and Win32Windows platforms are marked too old whatever their version number.
            if (Environment.OSVersion.Platform == PlatformID.Win32S)
            {
                od.tooOldOS = true;
            }
            else if (Environment.OSVersion.Platform == PlatformID.Win32Windows)
            {
                od.tooOldOS = true;
            }

            // VistaOrNewer needs a platform not marked too old and a major version above 5, so 6.1
            // qualifies and 5.1 does not.
            if (Environment.OSVersion.Version.Major > 5)
            {
                if (!od.tooOldOS)
                {
                    od.VistaOrNewer = true;
                }
            }

            return od;
        }

        public static string CheckAndSetPHPVersionBasedOnCurrentOS(string phpversion)
        {
            var currentOs = GetOSDetails();
            var ret = phpversion;

            // Newer systems get the version back unchanged, including any php prefix.
            if (!currentOs.VistaOrNewer)
            {
                if (ret.StartsWith("php"))
                {
                    ret = ret.Substring(3, ret.Length - 3);
                }

                //only PHP 5.4 and lower will work
                if (!ret.StartsWith("5.4") && !ret.StartsWith("5.3") && !ret.StartsWith("5.2") && !ret.StartsWith("5.1"))
                {
                    var avVers = FileManager.GetPHPVersionsFromDirectoryNoPhpPrefix();
                    // When several installed versions qualify, the last one in enumeration order
                    // wins; with none, the stripped input is returned.
                    foreach (var av in avVers)
                    {
                        if (av.Value.StartsWith("5.4") || av.Value.StartsWith("5.3") || av.Value.StartsWith("5.2") || av.Value.StartsWith("5.1"))
                        {
                            ret = av.Value;
                        }
                    }
                }
            }

            SimpleLogger.Add2LogDirectly("Default php version: -" + ret + "-");

            return ret;

        }

        public static bool CheckIfExeIs64bit(string filename)
        {
            try
            {
                using (System.IO.Stream s = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                using (System.IO.BinaryReader r = new System.IO.BinaryReader(s))
                {
                    // A file without this signature is reported as not 64-bit.
                    if (r.ReadUInt16() != 0x5A4D) //MZ header
                        return false;
                    // Offset 60 holds the file position of the PE header, and skipping its
                    // four-byte signature lands on the machine field.
                    s.Position = 60;
                    UInt32 offset = r.ReadUInt32();
                    s.Position = offset + 4;
                    UInt16 machineType = r.ReadUInt16();
                    switch (machineType)
                    {
                        case 0x014C: return false; // "32-bit x86 processor or higher"
                        case 0x0200: return true;  // "64-bit Itanium processor"
                        case 0x8664: return true;  // "64-bit x64 processor"
                        default: return false;
                    }
                }
            }
            catch (Exception) { }
            // Unreadable or truncated files fall through to false.
            return false;
        }
    }
}
