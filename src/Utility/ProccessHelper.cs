/*
 * Finds and checks the application's server processes using pid files under the base path, the
 * Windows process list and WMI queries for parent ids. GetLatestProcessID maps a process name to a
 * pid, from its pid file or, for the PHP CGI name, the first running process of that name, and
 * gives -1 when none is found. The IsProcessActive methods compare that pid with the running
 * processes of the same name; some also accept a process whose parent is named PROC_APACHE or
 * PROC_NGINX. GetParentProcessById backs every parent check. Many methods catch exceptions and
 * answer false or -1, so a failure looks like "not running" to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;


namespace MAMP.Utility
{
    public class ProccessHelper
    {
        public ProccessHelper()
        {
        }

        /// <summary>
        /// Branches on name: both PROC_APACHE branches read the same pid file, so child changes
        /// nothing; PROC_NGINX reads its own pid file, PROC_MYSQL scans a folder for *.pid files
        /// and PROC_PHP_CGI asks the process list. Any other name, a missing file or a false return
        /// from ReadFileAndConvertToInt gives -1.
        /// </summary>
        public static long GetLatestProcessID(string name, bool child = false, string mysqldatadir = null)
        {
            if (name == Constants.PROC_APACHE & child == true)
            {
                string path = Settings.GetBaseMampPath() + Constants.apacheprocesspidpath;
                if (FileManager.FileExists(path))
                {
                    int val = 0;
                    if (FileManager.ReadFileAndConvertToInt(path, out val))
                        return val;
                }
            }
            else if (name == Constants.PROC_APACHE)
            {
                string path = Settings.GetBaseMampPath() + Constants.apacheprocesspidpath;
                if (FileManager.FileExists(path))
                {
                    int val = 0;
                    if (FileManager.ReadFileAndConvertToInt(path, out val))
                        return val;
                }
            }
            else if (name == Constants.PROC_NGINX)
            {
                string path = Settings.GetBaseMampPath() + Constants.NginxProcessPidPath;
                if (FileManager.FileExists(path))
                {
                    int val = 0;
                    if (FileManager.ReadFileAndConvertToInt(path, out val))
                        return val;
                }
            }
            else if (name == Constants.PROC_MYSQL)
            {
                string path = Settings.GetBaseMampPath() + Constants.mysqlprocesspidpath;
                // A given data directory replaces the default pid folder entirely once its slashes
                // are turned into backslashes; file names are appended straight to it, so it has
                // to end with a separator.
                if (mysqldatadir != null)
                {
                    path = FileManager.ChangeSlashToBackSlash(mysqldatadir);
                }
                List<string> lstfilenames = FileManager.GetAllFileNamesFromDirectoryWithFileMask(path, "*.pid");
                // The first *.pid file that reads as a number wins, in the order the listing
                // gives, and later files are not read.
                foreach (string nonslashfilename in lstfilenames)
                {

                    string fpath = path + nonslashfilename;
                    if (FileManager.FileExists(fpath))
                    {
                        int val = 0;
                        if (FileManager.ReadFileAndConvertToInt(fpath, out val))
                            return val;
                    }
                }
            }
            else if (name == Constants.PROC_PHP_CGI)
            {
                // Any running process of this name will do: the first id listed is returned, and
                // none gives -1.
                ICollection<int> pids = ProccessHelper.GetProccessIDsByName(name);
                foreach (int id in pids)
                {
                    return id;
                }
            }
            return -1;
        }

        /// <summary>
        /// True only when the process with id ParentId is among the processes called name, and at
        /// least one other process of that name has a parent named PROC_APACHE; the two need not be
        /// related. Any exception gives false.
        /// </summary>
        public static bool IsChildProcessActiveInMemory(string name, int ParentId)
        {
            Process[] allprocesses = Process.GetProcessesByName(name);
            bool isActive = false;
            try
            {
                if (allprocesses != null && allprocesses.Length >= 1)
                {
                    bool isPidActive = false;
                    bool isParentApache = false;
                    foreach (Process proc in allprocesses)
                    {
                        // A process that has exited since the listing has no parent and is
                        // checked by its id alone.
                        Process parentproc = GetParentProcessById(proc.Id);
                        if (parentproc != null)
                        {

                            if (proc.Id == ParentId)
                            {
                                isPidActive = true;
                            }
                            else if (parentproc.ProcessName == Constants.PROC_APACHE)
                            {
                                isParentApache = true;
                            }
                        }
                        else
                        {
                            if (proc.Id == ParentId)
                            {
                                isPidActive = true;
                            }
                        }
                    }
                    // Both conditions are needed; the ParentId process alone, or PROC_APACHE
                    // children without it, give false.
                    if (isParentApache & isPidActive)
                    {
                        isActive = true;
                    }

                }
                return isActive;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the id of the last process in list order, among those called name, whose parent
        /// is named PROC_APACHE, or -1 when there is none. Errors, WMI failures included, also give
        /// -1.
        /// </summary>
        public static int GetChildProcessFromActiveMemory(string name, int ParentId)
        {
            Process[] allprocesses = Process.GetProcessesByName(name);
            int retPid = -1;
            bool setPid = false;
            try
            {
                if (allprocesses != null && allprocesses.Length >= 1)
                {
                    foreach (Process proc in allprocesses)
                    {
                        Process parentproc = GetParentProcessById(proc.Id);
                        if (parentproc != null)
                        {

                            if (parentproc.ProcessName == Constants.PROC_APACHE)
                            {
                                setPid = true;
                                retPid = proc.Id;
                            }
                        }

                    }

                }
                if (setPid)
                    return retPid;

            }
            catch (Exception ex)
            {
                return -1;
            }
            return retPid;
        }

        /// <summary>
        /// Only checks that some process with this name exists; no pid file or parent is consulted.
        /// </summary>
        public static bool IsProcessActiveByNameInMemory(string name)
        {
            Process[] allprocesses = Process.GetProcessesByName(name);
            bool isActive = false;
            if (allprocesses != null && allprocesses.Length >= 1)
            {
                isActive = true;
            }
            return isActive;
        }

        /// <summary>
        /// With checkLatestProcID, a pid below 1, i.e. a missing or unreadable pid, ends the check
        /// as false at once; without it the pid stays 0. Errors are logged with every inner message
        /// and give false.
        /// </summary>
        public static bool IsProcessActiveByName(string name, bool checkParent = false, bool checkLatestProcID = true, string mysqldatadir = null)
        {
            try
            {
                long mylatestpid = 0;
                if (checkLatestProcID)
                {
                    mylatestpid = GetLatestProcessID(name,false,mysqldatadir);
                    if (mylatestpid < 1)
                    {
                        return false;
                    }
                }

                Process[] allprocesses = Process.GetProcessesByName(name);
                bool isActive = false;
                if (allprocesses != null && allprocesses.Length >= 1)
                {
                    // For PROC_MYSQL parents are ignored, and only the pid found in the data
                    // directory counts.
                    if (name == Constants.PROC_MYSQL)
                    {
                        foreach (Process proc in allprocesses)
                        {
                            if (proc.Id == mylatestpid)
                                isActive = true;
                        }
                    }
                    else
                    {
                        bool normalactive = false;
                        bool parentisApache = false;
                        foreach (Process proc in allprocesses)
                        {
                            Process parentproc = null;
                            if (checkParent)
                                parentproc = GetParentProcessById(proc.Id);
                            // The pid is looked up again, with child set and without the data
                            // directory, for every process in the loop, so each pass rereads the
                            // pid file.
                            long mappedchildpid = ProccessHelper.GetLatestProcessID(name, true);
                            if (parentproc != null)
                            {

                                // With a parent named PROC_APACHE or PROC_NGINX, a match on the
                                // mapped pid counts and skips the rest, and any other id can still
                                // count through the latest pid; with a parent of another name only
                                // the latest pid counts.
                                if (parentproc.ProcessName == Constants.PROC_APACHE || parentproc.ProcessName == Constants.PROC_NGINX)
                                {
                                    if (proc.Id == mappedchildpid)
                                    {
                                        parentisApache = true;
                                        continue;
                                    }
                                }
                                if (proc.Id == mylatestpid)
                                {
                                    normalactive = true;
                                }
                            }
                            else
                            {
                                if (proc.Id == mappedchildpid)
                                {
                                    parentisApache = true;
                                }
                                else if (proc.Id == mylatestpid)
                                {
                                    normalactive = true;
                                }
                            }

                        }
                        // Either route is enough, e.g. one process whose id equals the latest pid
                        // makes the result true even if no process matches the mapped pid.
                        if (parentisApache | normalactive)
                        {
                            isActive = true;
                        }


                    }
                }
                return isActive;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Error in IsProcessActiveByName.");
                List<string> errorMessages = FileManager.GetAllMessagesFromExceptionAndInnerException(ex);
                foreach (string errorMessage in errorMessages)
                {
                    SimpleLogger.Add2LogDirectly(errorMessage);
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the parent id from a WMI Win32_Process query and returns the running Process for
        /// it. When no process with that id is running, GetProcessById throws, the exception is
        /// caught and null is returned. Errors from the query itself are not caught here and reach
        /// the caller.
        /// </summary>
        public static Process GetParentProcessById(int id)
        {
            String myQuery = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", id);
            using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("root\\CIMV2", myQuery))
            using (ManagementObjectCollection moResults = moSearcher.Get())
            using (ManagementObjectCollection.ManagementObjectEnumerator moEnum = moResults.GetEnumerator())
            {
                Process parent = null;
                // No WMI row, for example because the process already exited, gives null, as an
                // exited parent does.
                if (!moEnum.MoveNext())
                    return null;
                // The property holds a boxed UInt32, so it is unboxed as uint before the cast to
                // the Int32 that GetProcessById takes.
                uint parentId = (UInt32)moEnum.Current["ParentProcessId"];
                try
                {
                    parent = Process.GetProcessById((Int32)parentId);
                }
                catch (Exception ex)
                {

                }
                return parent;
            }

        }

        /// <summary>
        /// True only when the pid from GetLatestProcessID is running under this name and
        /// NetworkHelper.CheckIfLocalPortIsOpen(port) is true; any exception gives false.
        /// </summary>
        public static bool IsProcessActiveByNameAndPort(string name, int port, string mysqldatadir)
        {
            try
            {
                long mylatestpid = GetLatestProcessID(name, false, mysqldatadir);
                if (mylatestpid < 1)
                {
                    return false;
                }

                Process[] allprocesses = Process.GetProcessesByName(name);
                bool isActive = false;
                if (allprocesses != null && allprocesses.Length >= 1)
                {
                    foreach (Process proc in allprocesses)
                    {
                        // && runs the port check only for the process whose id matches, so the
                        // port is not probed for the other processes.
                        if (proc.Id == mylatestpid && NetworkHelper.CheckIfLocalPortIsOpen(port))
                            isActive = true;
                    }
                }
                return isActive;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        static int GetProccessID(string proccess)
        {
            return 0;
        }

        /// <summary>
        /// Collects the id of each running process with this name, in list order; the list is empty
        /// when there are none.
        /// </summary>
        public static ICollection<int> GetProccessIDsByName(string name)
        {
            ICollection<int> pids = new List<int>();
            Process[] allprocesses = Process.GetProcessesByName(name);
            if (allprocesses != null && allprocesses.Length >= 1)
            {
                foreach (Process p in allprocesses)
                {
                    pids.Add(p.Id);
                }
            }
            return pids;
        }

        /// <summary>
        /// GetProcessById throws for an id with no running process, so the catch is what produces
        /// false; a long outside Int32 range is truncated by the cast before the lookup.
        /// </summary>
        public static bool IsProcessActive(long pid)
        {
            try
            {
                Process p = Process.GetProcessById((Int32)pid);
                if (p != null)
                    return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Kills only a process that has both this name and this id. Returns true even when no such
        /// process was found, and false only when listing or killing throws.
        /// </summary>
        public static bool KillProcess(string name, long pid)
        {
            try
            {
                Process[] allprocesses = Process.GetProcessesByName(name);
                if (allprocesses != null && allprocesses.Length >= 1)
                {
                    foreach (Process proc in allprocesses)
                    {
                        if (proc.Id == pid)
                        {
                            proc.Kill();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }


        /// <summary>
        /// Ends the process and every process it started. An id that names no running process,
        /// such as the -1 of a missing pid file, is ignored.
        /// </summary>
        public static void KillProcessAndChildren(int pid)
        {
            try
            {
                // Kill(true) ends the whole process tree; any other failure while killing is
                // swallowed too, so the caller gets no sign of it.
                Process.GetProcessById(pid).Kill(true);
            }
            catch (Exception)
            {
            }
        }

        public static bool OpenDocumentOnSystem(string page)
        {
            try
            {
                // With UseShellExecute the shell opens the target with its associated handler, so
                // page can be a document or a URL and not only an executable; false is returned
                // when the start throws.
                ProcessStartInfo procStartInfo = new ProcessStartInfo { FileName = page, UseShellExecute = true };

                Process.Start(procStartInfo);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
