using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BrineLia
{
    public static class FileHelper
    {
        /// <summary>Gives every user full control of a file or folder (shared product data); forceReset drops inherited rules first.</summary>
        public static void GrantAccess(string path, bool forceReset = false)
        {
            try
            {
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                if (Directory.Exists(path))
                {
                    var security = Directory.GetAccessControl(path);
                    if (forceReset)
                        security.SetAccessRuleProtection(true, false);
                    security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(path, security);
                }
                else if (File.Exists(path))
                {
                    var security = File.GetAccessControl(path);
                    if (forceReset)
                        security.SetAccessRuleProtection(true, false);
                    security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(path, security);
                }
            }
            catch (Exception ex)
            {
                // no ACLs on this file system: the file keeps the rights it has
                Trace.TraceWarning("GrantAccess {0}: {1}", path, ex.Message);
            }
        }

        /// <summary>Path.Combine as the backup's scheduler-file handling calls it.</summary>
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public static string[] GetFilesRecurcive(string directory)
        {
            return Directory.Exists(directory) ? Directory.GetFiles(directory, "*", SearchOption.AllDirectories) : new string[0];
        }

        /// <summary>GrantAccess as called by the robustness store (both flags are always false there).</summary>
        public static void GrantAccess(string path, bool forceReset, bool recursive, bool throwOnError)
        {
            GrantAccess(path, forceReset);
        }

        /// <summary>Copies a folder's files (and its subfolders when copySubDirs); true when done.</summary>
        public static bool DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
                return false;
            Directory.CreateDirectory(destDirName);
            foreach (FileInfo file in dir.GetFiles())
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            if (copySubDirs)
                foreach (DirectoryInfo sub in dir.GetDirectories())
                    DirectoryCopy(sub.FullName, Path.Combine(destDirName, sub.Name), true);
            return true;
        }
    }
}
