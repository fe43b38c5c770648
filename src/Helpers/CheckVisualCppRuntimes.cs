using MAMP.Utility;
using System;
using System.IO;

namespace MAMP.Helpers
{
    /// <summary>
    /// Checks that the Visual C++ runtimes the bundled servers need are installed: 2010 always,
    /// 2012 and 2015 on Vista or newer. A runtime is installed when its DLL is in the system
    /// folder that matches the bitness of the bundled binaries.
    /// </summary>
    public class CheckVisualCppRuntimes
    {
        private readonly string basePath;

        public CheckVisualCppRuntimes(string basePath, bool isVistaOrNewer)
        {
            this.basePath = basePath;
            IsVistaOrNewer = isVistaOrNewer;
        }

        public bool IsVC2010 { get; private set; }

        public bool IsVC2012 { get; private set; }

        public bool IsVC2015 { get; private set; }

        public bool IsSuccess { get; private set; }

        public bool IsVistaOrNewer { get; private set; }

        public bool CheckIfAllRuntimesAreOk()
        {
            // 32-bit binaries on a 64-bit system load their runtimes from SysWOW64.
            var folder = SytemInformation.CheckIfExeIs64bit(basePath + @"bin\apache\bin\httpd.exe")
                ? Environment.SpecialFolder.System
                : Environment.SpecialFolder.SystemX86;
            string systemPath = Environment.GetFolderPath(folder);

            IsVC2010 = FileManager.FileExists(Path.Combine(systemPath, "msvcr100.dll"));
            IsVC2012 = FileManager.FileExists(Path.Combine(systemPath, "msvcr110.dll"));
            IsVC2015 = FileManager.FileExists(Path.Combine(systemPath, "vcruntime140.dll"));
            IsSuccess = IsVC2010 && (!IsVistaOrNewer || (IsVC2012 && IsVC2015));
            return IsSuccess;
        }
    }
}
