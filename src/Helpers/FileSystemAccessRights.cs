/*
 * Checks and grants Windows ACL rights for one account on a fixed set of folders under an install
 * root and on the application config file. CheckFileSystemRights only reports whether every target
 * already allows the required rights. CheckAndSetACL collects the folders that lack FullControl in
 * rightsForAccess, grants them with inheritance and then grants Modify on the config file. Both
 * use the same first-matching-rule test: IsRightsAvailable for folders and
 * IsRightsAvailableForFile for the file. Paths are built by plain string concatenation, so the
 * root passed to the constructor must end with a backslash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MAMP.Helpers
{
    public class FileSystemAccessRights
    {
        /// <summary>
        /// Filled by CheckAndSetACL and read back in the same call when the grants are made.
        /// </summary>
        IDictionary<string, FileSystemRights> rightsForAccess;
        /// <summary>
        /// Install root, which must end with a separator: C:\MAMP\ plus logs gives C:\MAMP\logs.
        /// </summary>
        string mampPath;
        string NtAccountName;

        public FileSystemAccessRights(string path, string NtAccountName)
        {
            this.rightsForAccess = new Dictionary<string, FileSystemRights>();
            this.mampPath = path;
            this.NtAccountName = NtAccountName;
        }

        /// <summary>
        /// Tests every target without stopping at the first failure and returns true only if all
        /// nine pass. Example: if only conf lacks FullControl, the other eight are still checked
        /// and the result is false.
        /// </summary>
        public bool CheckFileSystemRights()
        {
            var everythingGood = true;
            //logs dir
            var pathname = mampPath + "logs";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            pathname = mampPath + @"bin\mamp";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            pathname = mampPath + @"bin\phpMyAdmin";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            pathname = mampPath + "cgi-bin";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            pathname = mampPath + "conf";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            pathname = mampPath + "htdocs";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            pathname = mampPath + @"bin\apache\logs";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            pathname = mampPath + "db";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                everythingGood = false;
            }

            //writable for some settings files
            pathname = mampPath + @"MAMP.exe.config";
            // Unlike the folders, the config file is tested for Modify rather than FullControl.
            if (!IsRightsAvailableForFile(pathname, this.NtAccountName, FileSystemRights.Modify))
            {
                everythingGood = false;
            }

            return everythingGood;
        }

        /// <summary>
        /// First queues every folder lacking FullControl, then grants each one with inheritance to
        /// subfolders and files. Stops at the first folder that cannot be set and returns its path
        /// in Path. The config file is handled only after all folders succeed.
        /// </summary>
        public FileSystemAccessRightsData CheckAndSetACL(Logger.LoggerToFile log, bool sethtdocs)
        {
            //set logs dir
            var pathname = mampPath + "logs";
            // Collect first, grant later: every folder is tested before any ACL is changed, so a
            // failure reported in Path can leave folders granted earlier in the loop already
            // changed.
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                this.rightsForAccess.Add(pathname, FileSystemRights.FullControl);
            }

            pathname = mampPath + @"bin\mamp";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                this.rightsForAccess.Add(pathname, FileSystemRights.FullControl);
            }

            pathname = mampPath + @"bin\phpMyAdmin";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                this.rightsForAccess.Add(pathname, FileSystemRights.FullControl);
            }

            pathname = mampPath + "cgi-bin";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                this.rightsForAccess.Add(pathname, FileSystemRights.FullControl);
            }

            pathname = mampPath + "conf";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                this.rightsForAccess.Add(pathname, FileSystemRights.FullControl);
            }

            pathname = mampPath + "htdocs";
            //dont set rights its too common folder
            IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl);

            pathname = mampPath + @"bin\apache\logs";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                this.rightsForAccess.Add(pathname, FileSystemRights.FullControl);
            }

            pathname = mampPath + "db";
            if (!IsRightsAvailable(pathname, this.NtAccountName, FileSystemRights.FullControl))
            {
                this.rightsForAccess.Add(pathname, FileSystemRights.FullControl);
            }

            // Each queued folder gets an Allow rule that reaches subfolders and files. The log
            // line is written before each attempt, so the last logged path is the one that failed.
            foreach (var ac in this.rightsForAccess)
            {
                log.Add2Log("I", "Setting access rights:" + ac.Key);

                if (!SetDirectoryACL(ac.Key, this.NtAccountName, ac.Value, AccessControlType.Allow, true))
                {
                    return new FileSystemAccessRightsData()
                    {
                        IsSuccess = false,
                        Path = ac.Key
                    };
                }
            }

            //writable for some settings files
            pathname = mampPath + @"MAMP.exe.config";
            // Reached only when every queued folder was granted.
            if (!IsRightsAvailableForFile(pathname, this.NtAccountName, FileSystemRights.Modify))
            {
                log.Add2Log("I", "Setting access rights:" + pathname);

                if (!SetFileACL(pathname, this.NtAccountName, FileSystemRights.Modify, AccessControlType.Allow))
                {
                    return new FileSystemAccessRightsData()
                    {
                        IsSuccess = false,
                        Path = pathname
                    };
                }
            }

            return new FileSystemAccessRightsData()
            {
                IsSuccess = true
            };
        }

        /// <summary>
        /// Uses the first rule, explicit or inherited, whose account matches ignoring case, and
        /// looks at no later rules. That rule must allow all of the requested rights: a Read-only
        /// or a deny rule gives false. A missing folder or unreadable ACL gives false.
        /// </summary>
        private bool IsRightsAvailable(string path, string NtAccountName, FileSystemRights rights)
        {
            try
            {
                DirectorySecurity dirsecAcl = new DirectoryInfo(path).GetAccessControl(AccessControlSections.All);
                foreach (FileSystemAccessRule fsar in dirsecAcl.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (fsar.IdentityReference.Value.Equals(NtAccountName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The mask test requires every requested bit: a rule granting Modify fails
                        // a FullControl request, because FullControl has bits that Modify lacks.
                        if (fsar.AccessControlType == AccessControlType.Allow && (fsar.FileSystemRights & rights) == rights)
                            return true;
                        else
                            return false;
                    }
                }

            }
            catch (Exception)
            {

            }
            // Also reached when the ACL has no rule for the account at all.
            return false;
        }

        /// <summary>
        /// Adds Allow or Deny rules to the folder's existing ACL and writes it back. Any exception,
        /// such as a missing folder or no permission to change the ACL, gives false.
        /// </summary>
        public bool SetDirectoryACL(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType, bool PropagateToChilds)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(FileName);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();

                if (PropagateToChilds)
                {
                    // Two rules, one inheriting to subfolders and one to files, with
                    // PropagationFlags.None, so each applies to the folder itself and to every
                    // level below it.
                    dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights, InheritanceFlags.ContainerInherit, PropagationFlags.None, ControlType));
                    dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights, InheritanceFlags.ObjectInherit, PropagationFlags.None, ControlType));
                }
                else
                {
                    // Without propagation the rule has no inheritance flags and covers the folder
                    // only.
                    dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights, ControlType));
                }
                // Nothing changes on disk until SetAccessControl writes the modified ACL back.
                dInfo.SetAccessControl(dSecurity);

                return true;
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Same first-matching-rule test as IsRightsAvailable, applied to a file's ACL; a missing
        /// file gives false.
        /// </summary>
        public bool IsRightsAvailableForFile(string path, string NtAccountName, FileSystemRights rights)
        {
            try
            {
                FileSecurity dirsecAcl = new FileInfo(path).GetAccessControl(AccessControlSections.All);
                foreach (FileSystemAccessRule fsar in dirsecAcl.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (fsar.IdentityReference.Value.Equals(NtAccountName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (fsar.AccessControlType == AccessControlType.Allow && (fsar.FileSystemRights & rights) == rights)
                            return true;
                        else
                            return false;
                    }
                }

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Adds a single non-inherited rule to the file's existing ACL; any failure is swallowed
        /// and reported as false.
        /// </summary>
        public static bool SetFileACL(string FileName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            try
            {
                FileInfo dInfo = new FileInfo(FileName);
                FileSecurity dSecurity = dInfo.GetAccessControl();
                dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights, ControlType));
                dInfo.SetAccessControl(dSecurity);

                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }
    }
}
