/*
 * Copies plugins into their own folders under the default custom-resolutions path and removes them
 * again. Install chooses by extension. A .dll is copied directly. A .zip is unpacked into a
 * temporary folder through the Windows Shell, and the DLL named after the archive is installed
 * from there together with the other DLLs beside it. Copied files and folders get GrantAccess, and
 * MD5 hashes of the DLL and of an accompanying source file go back to the caller. Uninstall
 * deletes a plugin folder; if that throws, it records the folder name in a removal list file that
 * Clean later replays.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BrineLia;
using Shell32;

namespace CustomResolutionsManager
{
    /// <summary>
    /// Class for plugin common operations.
    /// </summary>
    class Installer
    {
        #region Create
        /// <summary>
        /// Copies a source file as plugin.cs into a new plugin folder and replaces filePath with
        /// the path of the copy. FileEditHash is the MD5 of the copy and stays empty on failure.
        /// </summary>
        public static bool Create(ref string filePath, string name, out string PluginDirectoryName, out string FileEditHash)
        {
            bool result = false;
            FileEditHash = string.Empty;
            PluginDirectoryName = name;
            if (Directory.Exists(Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, PluginDirectoryName)))
            {
                // If a folder named name already exists, the timestamp is joined with no
                // separator, e.g. "Res" becomes "Res" followed by the yyyy-MM-dd-HH-mm-ss-ffff
                // text.
                PluginDirectoryName = PluginDirectoryName + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffff");
            }
            var targetDir = Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, PluginDirectoryName);
            try
            {
                Directory.CreateDirectory(targetDir);
                FileHelper.GrantAccess(targetDir);

                var fi = new FileInfo(filePath);
                var file = Path.Combine(targetDir, "plugin.cs");
                // With overwrite false, CopyTo throws if the target exists; the catch logs it and
                // the method returns false, leaving the created folder in place.
                fi.CopyTo(file, false);
                FileHelper.GrantAccess(file);
                filePath = file;
                FileEditHash = GetMD5HashFromFile(file);
                result = true;
            }
            catch (Exception exp)
            {
                Trace.TraceError(exp.ToString());
            }

            return result;
        }
        #endregion

        #region Install
        /// <summary>
        /// Acts only on .zip paths. On any failure, including an archive that holds no DLL named
        /// after it, all three out values end up null.
        /// </summary>
        private static bool InstallZip(string FilePath, out string PluginDirectoryName, out string FileHash, out string FileEditHash)
        {
            bool result = false;

            PluginDirectoryName = Path.GetFileNameWithoutExtension(FilePath);
            FileHash = string.Empty;
            FileEditHash = string.Empty;

            if (Path.GetExtension(FilePath).ToLowerInvariant() == ".zip")
            {
                // A random file name without its extension gives a fresh folder name, and
                // GetTempPath already ends with a separator, so plain concatenation builds a path
                // inside the temp folder.
                string tempDir = Path.GetTempPath() + Path.GetFileNameWithoutExtension(Path.GetRandomFileName());

                try
                {
                    if (!Directory.Exists(tempDir))
                    {
                        Directory.CreateDirectory(tempDir);
                    }

                    Shell shell = new Shell();

                    Folder S_to = (shell).NameSpace(tempDir);
                    // Shell NameSpace on a .zip path exposes the archive's contents as a folder,
                    // so copying its items into S_to extracts them.
                    Folder S_from = (shell).NameSpace(FilePath);

                    foreach (var item in S_from.Items())
                    {
                        S_to.CopyHere(item, 20);
                    }


                    // Only a DLL at the top level of the extracted tree whose name matches the
                    // archive is installed, e.g. Foo.zip needs Foo.dll. Passing true makes
                    // InstallDll also copy the other DLLs found under the temp folder.
                    var file = Path.Combine(tempDir, string.Format("{0}.dll", PluginDirectoryName));
                    if (File.Exists(file))
                    {
                        result = InstallDll(file, out PluginDirectoryName, out FileHash, out FileEditHash, true);
                    }
                }
                catch (Exception exp)
                {
                    result = false;
                    Trace.TraceError(exp.ToString());
                }

                // The temporary folder is deleted whether or not installation succeeded, and
                // errors from that deletion are ignored.
                try
                {
                    if (Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, true);
                    }
                }
                catch (Exception err)
                {

                }
            }

            // Nulls every out value on failure, including values InstallDll may already have set.
            if (!result)
            {
                PluginDirectoryName = null;
                FileHash = null;
                FileEditHash = null;
            }
            return result;
        }
        /// <summary>
        /// Copies the DLL into a new plugin folder and stores its MD5 in FileHash. When recurcive
        /// is set, every other .dll under the source folder is copied too, keeping its relative
        /// subfolder. After that, the first companion source file that exists, taken in filestoCopy
        /// order, is copied beside it, and its MD5 becomes FileEditHash.
        /// </summary>
        private static bool InstallDll(string FilePath, out string PluginDirectoryName, out string FileHash, out string FileEditHash, bool recurcive = false)
        {
            bool result = false;
            string dllFile = string.Empty;

            PluginDirectoryName = Path.GetFileNameWithoutExtension(FilePath);
            var filestoCopy = new string[0];
            if (Directory.Exists(Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, PluginDirectoryName)))
            {
                PluginDirectoryName = PluginDirectoryName + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffff");
            }
            var targetDir = Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, PluginDirectoryName);
            try
            {
                Directory.CreateDirectory(targetDir);
                FileHelper.GrantAccess(targetDir);

                var fi = new FileInfo(FilePath);
                dllFile = Path.Combine(targetDir, fi.Name);

                filestoCopy = new string[2];
                // Companion candidates are the source path with "dll" replaced by "cs" (Foo.dll
                // gives Foo.cs) and plugin.cs in the same folder; both are also left out of the
                // recursive DLL copy.
                filestoCopy[0] = FilePath.Replace("dll", "cs");
                filestoCopy[1] = FilePath.Replace(Path.GetFileName(dllFile), "plugin.cs");

                fi.CopyTo(dllFile, false);
                FileHelper.GrantAccess(dllFile);
                FileHash = GetMD5HashFromFile(dllFile);
                Trace.TraceInformation(String.Format("Install {0} to {1}", FilePath, targetDir));
                if (recurcive)
                {
                    var dir = Path.GetDirectoryName(FilePath);

                    var files = FileHelper.GetFilesRecurcive(dir);
                    if (files != null && files.Any())
                    {
                        foreach (string file in files)
                        {
                            if (Path.GetExtension(file).ToLowerInvariant() == ".dll" &&
                                file != FilePath && !filestoCopy.Contains(file))

                            {
                                // Swapping the source folder prefix for targetDir maps e.g.
                                // <temp>\lib\A.dll to <target>\lib\A.dll, so the subfolder is
                                // created before the copy.
                                var ft = file.Replace(dir, targetDir);
                                var tst = Path.GetDirectoryName(ft);
                                if (!Directory.Exists(tst))
                                {
                                    Directory.CreateDirectory(tst);
                                    FileHelper.GrantAccess(tst);
                                }

                                var f = new FileInfo(file);
                                f.CopyTo(ft, false);
                                FileHelper.GrantAccess(ft);
                            }
                        }
                    }
                }

                result = true;
            }
            catch (Exception exp)
            {
                Trace.TraceError(exp.ToString());
                // On failure FileHash and PluginDirectoryName become null, while FileEditHash is
                // set to empty just below.
                PluginDirectoryName = null;
                FileHash = null;
            }

            FileEditHash = string.Empty;
            if (result)
            {
                foreach (var sourceFile in filestoCopy)
                {
                    if (File.Exists(sourceFile))
                    {
                        try
                        {
                            dllFile = Path.Combine(targetDir, Path.GetFileName(sourceFile));
                            // File.Copy does not overwrite. If it throws, the next candidate is
                            // tried; the break stops the loop after the first success.
                            File.Copy(sourceFile, dllFile);
                            FileHelper.GrantAccess(dllFile);
                            FileEditHash = GetMD5HashFromFile(dllFile);

                            Trace.TraceInformation(String.Format("Install {0} to {1}", sourceFile, targetDir));
                            break;
                        }
                        catch (Exception exp)
                        {
                            Trace.TraceError(exp.ToString());
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// The extension test ignores case; any extension other than .zip or .dll returns false
        /// with all out values null.
        /// </summary>
        public static bool Install(string FilePath, out string PluginDirectoryName, out string FileHash, out string FileEditHash)
        {
            switch (Path.GetExtension(FilePath).ToLowerInvariant())
            {
                case ".zip":

                    return InstallZip(FilePath, out PluginDirectoryName, out FileHash, out FileEditHash);

                case ".dll":
                    return InstallDll(FilePath, out PluginDirectoryName, out FileHash, out FileEditHash);
            }

            PluginDirectoryName = null;
            FileHash = null;
            FileEditHash = null;
            return false;
        }
        #endregion

        #region Uninstall
        /// <summary>
        /// Always returns true. On success the folder name is taken out of the removal list, and
        /// the list file is deleted once it is empty. When anything throws, the name is added to
        /// the list so that Clean can retry.
        /// </summary>
        public static bool Uninstall(string PluginFolder)
        {
            // The folder name is appended by plain concatenation, so DefaultCustomResolutionsPath
            // must end with a separator for dir to point inside it.
            var dir = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath + PluginFolder;

            try
            {

                Trace.TraceInformation(string.Format("Uninstall {0}", dir));
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                else
                {
                    Trace.TraceError(String.Format("Directory {0} - not found.", dir));
                }

                var fileName = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsRemoveFilePath;
                if (File.Exists(fileName))
                {
                    var data = File.ReadAllLines(fileName).ToList();
                    if (data.Any(f => f == PluginFolder))
                    {
                        data.Remove(PluginFolder);
                        if (!data.Any())
                        {
                            File.Delete(fileName);
                        }
                        else
                        {
                            File.WriteAllLines(fileName, data);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.TraceError(exp.ToString());
                AddCRRemove(PluginFolder);
            }

            return true;
        }

        /// <summary>
        /// Adds the folder name to the removal list file, creating the file if needed, only when
        /// the name is not listed yet; errors are traced only.
        /// </summary>
        private static void AddCRRemove(string PluginFolder)
        {
            String fileName = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsRemoveFilePath;
            var data = new System.Collections.Generic.List<string>();
            try
            {
                // write List or Remove info
                if (File.Exists(fileName))
                {
                    data = File.ReadAllLines(fileName).ToList();
                }

                if (!data.Any(f => f == PluginFolder))
                {
                    data.Add(PluginFolder);
                    File.WriteAllLines(fileName, data);
                    FileHelper.GrantAccess(fileName);
                }
            }
            catch (Exception exp)
            {
                Trace.TraceError(exp.ToString());
            }
        }

        /// <summary>
        /// Calls Uninstall for each listed folder, iterating a list read beforehand; each Uninstall
        /// call rewrites or deletes the list file itself.
        /// </summary>
        public static void Clean()
        {
            var fileName = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsRemoveFilePath;
            if (File.Exists(fileName))
            {
                var data = File.ReadAllLines(fileName).ToList();
                data.ForEach(f => { Uninstall(f); });
            }
        }
        #endregion

        /// <summary>
        /// Returns the MD5 as 32 uppercase hex characters (BitConverter output with its dashes
        /// removed), or an empty string when the file does not exist.
        /// </summary>
        public static string GetMD5HashFromFile(string filename)
        {
            if (File.Exists(filename))
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        var finalHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", String.Empty);
                        return finalHash;
                    }
                }
            }
            return String.Empty;
        }
    }
}
