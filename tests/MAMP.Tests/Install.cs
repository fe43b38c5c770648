using MAMP.Utility;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MAMP.Tests
{
    /// <summary>
    /// The program's install folder under the test runner is the output folder. Reset lays out
    /// the install files kept under tests/MAMP.Tests/Install (copied to Install/ beside it) afresh there.
    /// </summary>
    public static class Install
    {
        public static string Base
        {
            get { return Settings.GetBaseMampPath(); }
        }

        public static string PathOf(string relative)
        {
            return Path.Combine(Base, relative.Replace('\\', '/'));
        }

        public static void Reset()
        {
            foreach (var dir in new DirectoryInfo(Path.Combine(Base, "Install")).GetDirectories())
            {
                var target = Path.Combine(Base, dir.Name);
                if (Directory.Exists(target))
                {
                    Directory.Delete(target, true);
                }
                FileManager.CopyAllFilesFromSourceToDestination(dir.FullName, target, true);
            }
        }

        public static string Read(string relative)
        {
            return File.ReadAllText(PathOf(relative));
        }
    }
}
