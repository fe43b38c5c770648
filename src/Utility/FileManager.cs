using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace MAMP.Utility
{
    /// <summary>
    /// The program reads, writes and lists files through this class. Callers build Windows paths;
    /// where a path touches the disk its backslashes become the platform's separator, which
    /// changes nothing on Windows.
    /// </summary>
    public class FileManager
    {
        private static string OnDisk(string path)
        {
            return path == null || Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        #region Paths

        public static string ChangeBackSlashToSlash(string path)
        {
            return path.Replace("\\", "/");
        }

        public static string ChangeSlashToBackSlash(string path)
        {
            return path.Replace("/", "\\");
        }

        /// <summary>
        /// Collapses a run of separators inside a path, such as the one left where a folder ending
        /// in a separator is joined with a part starting with one, into its first separator.
        /// </summary>
        public static string ClearExcessBackSlashes(string path)
        {
            return Regex.Replace(path, @"(?<=[^\\/])[\\/]{2,}", m => m.Value.Substring(0, 1));
        }

        #endregion Paths

        #region Files

        public static bool FileExists(string path)
        {
            return File.Exists(OnDisk(path));
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read.
        /// </summary>
        public static string LoadTextFromFile(string path)
        {
            try
            {
                return File.ReadAllText(OnDisk(path));
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Could not read file " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the text (UTF-8 without BOM unless an encoding is given). A null text writes
        /// nothing. Returns false when the file cannot be written.
        /// </summary>
        public static bool SaveTextToFile(string path, string text, Encoding encoding = null)
        {
            if (text == null)
            {
                return false;
            }

            try
            {
                File.WriteAllText(OnDisk(path), text, encoding ?? new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Could not write file " + path + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Like SaveTextToFile, but a failure throws; createDirectory first creates the file's
        /// folder.
        /// </summary>
        public static void SaveTextToFileThrowException(string path, string text, bool createDirectory)
        {
            if (createDirectory)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(OnDisk(path)));
            }
            File.WriteAllText(OnDisk(path), text, new UTF8Encoding(false));
        }

        public static bool ReadFileAndConvertToInt(string path, out int value)
        {
            value = 0;
            var text = LoadTextFromFile(path);
            return text != null && int.TryParse(text.Trim(), out value);
        }

        public static bool CopyFile(string source, string destination, bool overwrite)
        {
            try
            {
                File.Copy(OnDisk(source), OnDisk(destination), overwrite);
                return true;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Could not copy " + source + " to " + destination + ": " + ex.Message);
                return false;
            }
        }

        public static void DeleteFile(string path)
        {
            File.Delete(OnDisk(path));
        }

        #endregion Files

        #region Directories

        public static bool DoesDirectoryExists(string path)
        {
            return Directory.Exists(OnDisk(path));
        }

        public static bool DoesDirectoryContainFiles(string path)
        {
            return DoesDirectoryExists(path) && Directory.EnumerateFiles(OnDisk(path)).Any();
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(OnDisk(path));
        }

        public static void CheckAndCreateDirectory(string path)
        {
            if (!DoesDirectoryExists(path))
            {
                CreateDirectory(path);
            }
        }

        public static void DeleteDirectory(string path)
        {
            if (DoesDirectoryExists(path))
            {
                Directory.Delete(OnDisk(path), true);
            }
        }

        /// <summary>
        /// Copies the folder's files and sub-folders into the destination. Files that already
        /// exist there are kept unless overwrite is set.
        /// </summary>
        public static void CopyAllFilesFromSourceToDestination(string source, string destination, bool overwrite = false)
        {
            var from = new DirectoryInfo(OnDisk(source));
            var to = OnDisk(destination);
            Directory.CreateDirectory(to);

            foreach (var file in from.GetFiles())
            {
                var target = Path.Combine(to, file.Name);
                if (overwrite || !File.Exists(target))
                {
                    file.CopyTo(target, overwrite);
                }
            }
            foreach (var dir in from.GetDirectories())
            {
                CopyAllFilesFromSourceToDestination(dir.FullName, Path.Combine(to, dir.Name), overwrite);
            }
        }

        /// <summary>
        /// Names (without folder) of the files that match the mask, or none when the folder is
        /// missing.
        /// </summary>
        public static List<string> GetAllFileNamesFromDirectoryWithFileMask(string directory, string fileMask)
        {
            if (!DoesDirectoryExists(directory))
            {
                return new List<string>();
            }
            return Directory.GetFiles(OnDisk(directory), fileMask).Select(Path.GetFileName).OrderBy(n => n).ToList();
        }

        public static bool ZipExtract(string zipFile, string outputFolder)
        {
            try
            {
                using (var zip = ZipFile.Read(OnDisk(zipFile)))
                {
                    zip.ExtractAll(OnDisk(outputFolder), ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Could not extract " + zipFile + ": " + ex.Message);
                return false;
            }
        }

        #endregion Directories

        #region PHP versions

        /// <summary>
        /// The PHP folders under bin\php (named php plus the version, e.g. php8.2.0), keyed by
        /// major * 10 + minor + patch / 1000 (8.2.0 gives 82, 5.5.38 gives 55.038), sorted
        /// ascending or, with descending, from the highest.
        /// </summary>
        public static Dictionary<double, string> PHPVersionsFromDirectory(bool descending)
        {
            var versions = new List<KeyValuePair<double, string>>();
            var phpFolder = Settings.GetBaseMampPath() + @"bin\php\";

            if (DoesDirectoryExists(phpFolder))
            {
                foreach (var dir in Directory.GetDirectories(OnDisk(phpFolder)))
                {
                    var name = Path.GetFileName(dir);
                    var match = Regex.Match(name, @"^php(\d+)\.(\d+)(?:\.(\d+))?$");
                    if (match.Success)
                    {
                        double key = int.Parse(match.Groups[1].Value) * 10 + int.Parse(match.Groups[2].Value);
                        if (match.Groups[3].Success)
                        {
                            key += int.Parse(match.Groups[3].Value) / 1000.0;
                        }
                        versions.Add(new KeyValuePair<double, string>(key, name));
                    }
                }
            }

            var sorted = descending ? versions.OrderByDescending(v => v.Key) : versions.OrderBy(v => v.Key);
            return sorted.ToDictionary(v => v.Key, v => v.Value);
        }

        /// <summary>
        /// PHPVersionsFromDirectory(false) with the "php" prefix taken off each name.
        /// </summary>
        public static Dictionary<double, string> GetPHPVersionsFromDirectoryNoPhpPrefix()
        {
            return PHPVersionsFromDirectory(false).ToDictionary(v => v.Key, v => v.Value.Substring(3));
        }

        #endregion PHP versions

        #region Versions and messages

        public static string GetCurrentMAMPBuildVersion(bool withRevision)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return withRevision ? version.ToString() : version.ToString(3);
        }

        public static string GetMAMPFileVersion(Assembly assembly)
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
        }

        /// <summary>
        /// Major and minor of the file version, e.g. 5.2.
        /// </summary>
        public static string GetMAMPFileVersionSmall(Assembly assembly)
        {
            var info = FileVersionInfo.GetVersionInfo(assembly.Location);
            return info.FileMajorPart + "." + info.FileMinorPart;
        }

        public static string GetCurrentDateTimeStringFileName()
        {
            return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
        }

        /// <summary>
        /// The message of the exception and of every inner exception, outermost first.
        /// </summary>
        public static List<string> GetAllMessagesFromExceptionAndInnerException(Exception exc)
        {
            var messages = new List<string>();
            if (exc == null)
            {
                return messages;
            }
            messages.Add(exc.Message);
            var inner = exc is AggregateException ? ((AggregateException)exc).InnerExceptions : (IEnumerable<Exception>)new[] { exc.InnerException };
            foreach (var e in inner)
            {
                messages.AddRange(GetAllMessagesFromExceptionAndInnerException(e));
            }
            return messages;
        }

        public static string GetAllMessagesFromExceptionAndInnerExceptionAsString(Exception exc)
        {
            return string.Join(Environment.NewLine, GetAllMessagesFromExceptionAndInnerException(exc));
        }

        #endregion Versions and messages

        /// <summary>
        /// True when the other edition's program is installed in its default folder.
        /// </summary>
        public static bool CheckIfProIsInstalled()
        {
            return FileExists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\" + Constants.appNamePRO + @"\" + Constants.appNamePRO + ".exe");
        }
    }
}
