using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace OBRITIA
{
    /// <summary>
    /// A file or folder to collect (with the extensions to take from a folder), and the file helpers of backup/restore: sizes,
    /// free space, file lists, temp files, and "virtual" paths (%SpecialFolder%\rest) that let an archive be restored for
    /// another user or machine.
    /// </summary>
    public class HelperFiles
    {
        /// <summary>
        /// Special folders a path can be written against. GetVirtualNamePathByPath tries the
        /// longest path first, so a folder nested inside another one wins over its parent.
        /// </summary>
        private static readonly Environment.SpecialFolder[] s_virtualFolders =
        {
            Environment.SpecialFolder.CommonApplicationData,
            Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolder.Desktop,
            Environment.SpecialFolder.Personal
        };

        public HelperFiles(TypeFiles typeFiles, string value, string[] extensions = null)
        {
            TypeFiles = typeFiles;
            Value = value;
            Extensions = extensions;
        }

        public TypeFiles TypeFiles { get; set; }
        public string Value { get; set; }
        /// <summary>Extensions (without the dot) taken from a folder; null takes every file.</summary>
        public string[] Extensions { get; set; }

        public static bool IsFileExist(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName);
        }

        public static bool IsDirectoryExist(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && Directory.Exists(path);
        }

        /// <summary>
        /// Extensions match without case and with or without a leading dot, so "txt" and ".TXT"
        /// both take "a.txt". When progressProcess stops the run, the files found so far are
        /// returned.
        /// </summary>
        public static string[] GetFilesPath(string path, bool isSubfolders, string[] extensions, IProgressProcess progressProcess)
        {
            var files = new List<string>();
            foreach (string file in Directory.EnumerateFiles(path, "*", isSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                if (progressProcess != null && !progressProcess.IsDoProgress())
                    break;
                if (extensions == null || extensions.Any(e => string.Equals(Path.GetExtension(file).TrimStart('.'), e.TrimStart('.'), StringComparison.OrdinalIgnoreCase)))
                    files.Add(file);
            }
            return files.ToArray();
        }

        /// <summary>
        /// Each step divides by 1024: 3,145,728 bytes is 3072 KB, or 3 MB. Any other TypeWeight
        /// value returns the bytes unchanged.
        /// </summary>
        private static double ToWeight(double bytes, TypeWeight typeWeight)
        {
            switch (typeWeight)
            {
                case TypeWeight.KByte: return bytes / 1024d;
                case TypeWeight.MByte: return bytes / 1024d / 1024d;
            }
            return bytes;
        }

        /// <summary>
        /// A folder counts every file in all its subfolders. A path that is neither a file nor a
        /// folder counts 0.
        /// </summary>
        private static long Size(string path)
        {
            if (File.Exists(path))
                return new FileInfo(path).Length;
            if (Directory.Exists(path))
                return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            return 0;
        }

        /// <summary>Size of files or folders.</summary>
        public static double GetWeight(string[] paths, TypeWeight typeWeight)
        {
            return ToWeight(paths.Sum(p => Size(p)), typeWeight);
        }

        /// <summary>Size of the files, and their size once packed (percentCompression: the packed share in % by extension).</summary>
        public static void WeightInfo(string[] files, out double weight, out double weightCompress, TypeWeight typeWeight, Dictionary<string, double> percentCompression)
        {
            double bytes = 0, packed = 0;
            foreach (string file in files)
            {
                long size = Size(file);
                double percent;
                // Lookup keys are the extension in lower case without the dot, so the dictionary
                // needs keys like "txt". An extension not in the dictionary counts as 100%,
                // meaning it does not shrink.
                if (percentCompression == null || !percentCompression.TryGetValue(Path.GetExtension(file).TrimStart('.').ToLowerInvariant(), out percent))
                    percent = 100;
                bytes += size;
                // A 10 MB file whose extension maps to 30 adds 10 MB to weight and 3 MB to
                // weightCompress.
                packed += size * percent / 100d;
            }
            weight = ToWeight(bytes, typeWeight);
            weightCompress = ToWeight(packed, typeWeight);
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>Free megabytes on the drive of the file.</summary>
        public static double GetAvailableSpace(string fileName)
        {
            string root = Path.GetPathRoot(Path.GetFullPath(fileName));
            ulong free, total, totalFree;
            // DriveInfo does not take a UNC share root, so shares go through GetDiskFreeSpaceEx.
            // The root must end in a backslash for it. If the call fails, DriveInfo is tried
            // anyway. free is the space available to the calling user.
            if (root.StartsWith(@"\\") && GetDiskFreeSpaceEx(root.TrimEnd('\\') + "\\", out free, out total, out totalFree))
                return free / 1024d / 1024d;
            return new DriveInfo(root).AvailableFreeSpace / 1024d / 1024d;
        }

        /// <summary>Whether the drive of zipPath still holds the file; availableSpace: its free megabytes.</summary>
        public static bool CanBeAvailableSpace(string zipPath, string fileName, out long availableSpace)
        {
            // The cast drops the fraction, which errs towards refusing. With 99.9 MB free and a
            // 99.5 MB file, 99 < 99.5 gives false.
            availableSpace = (long)GetAvailableSpace(zipPath);
            return availableSpace >= GetWeight(new[] { fileName }, TypeWeight.MByte);
        }

        public static string GetPathByVirtualName(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        /// <summary>The display name of a special folder (its own path only), else empty.</summary>
        public static string GetVirtualNameByPath(string path)
        {
            // Matches only the folder's own path, ignoring case and trailing separators. null or a
            // path inside the folder gives empty.
            string trimmed = (path ?? "").TrimEnd('\\', '/');
            foreach (Environment.SpecialFolder folder in s_virtualFolders)
                if (string.Equals(Environment.GetFolderPath(folder).TrimEnd('\\', '/'), trimmed, StringComparison.OrdinalIgnoreCase))
                    return folder.ToString();
            return string.Empty;
        }

        /// <summary>The path with the special folder it lies in replaced by %Folder%.</summary>
        public static string GetVirtualNamePathByPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;
            foreach (Environment.SpecialFolder folder in s_virtualFolders.OrderByDescending(f => Environment.GetFolderPath(f).Length))
            {
                string folderPath = Environment.GetFolderPath(folder).TrimEnd('\\', '/');
                // An empty folderPath means the folder does not resolve here, so it is skipped.
                // The separator check keeps "...\Desktop2" from matching Desktop.
                if (folderPath.Length > 0 && path.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase)
                    && (path.Length == folderPath.Length || path[folderPath.Length] == '\\' || path[folderPath.Length] == '/'))
                    return string.Format("%{0}%{1}", folder, path.Substring(folderPath.Length));
            }
            return path;
        }

        /// <summary>A path written by GetVirtualNamePathByPath on this machine; a plain path stays as it is.</summary>
        public static string GetPathByVirtualNamePath(string virtualPath)
        {
            // The text between the first two '%' must parse as a SpecialFolder name, with the same
            // case as written by GetVirtualNamePathByPath. Otherwise the input comes back
            // unchanged.
            if (string.IsNullOrWhiteSpace(virtualPath) || !virtualPath.StartsWith("%"))
                return virtualPath;
            int end = virtualPath.IndexOf('%', 1);
            Environment.SpecialFolder folder;
            if (end < 0 || !Enum.TryParse(virtualPath.Substring(1, end - 1), out folder))
                return virtualPath;
            return Environment.GetFolderPath(folder) + virtualPath.Substring(end + 1);
        }

        /// <summary>The virtual name resolved here, else the recorded path.</summary>
        public static string GetPathByVirtualNamePath(string name, string value)
        {
            string path = GetPathByVirtualNamePath(name);
            // An unchanged result means the name did not resolve as a virtual path, so the
            // recorded value is used.
            return !string.IsNullOrWhiteSpace(path) && path != name ? path : value;
        }

        public static string GetTempFileByName(string name)
        {
            return Path.Combine(Path.GetTempPath(), name);
        }

        public static bool CreateTextTempFile(string name, string text, out string temp)
        {
            // temp is set even when writing fails. An existing file of that name is overwritten.
            temp = GetTempFileByName(name);
            try
            {
                File.WriteAllText(temp, text);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("CreateTextTempFile {0}: {1}", temp, ex.Message);
                return false;
            }
        }

        public static bool DeleteFile(string fileName)
        {
            try
            {
                // A file that is already gone counts as deleted.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("DeleteFile {0}: {1}", fileName, ex.Message);
                return false;
            }
        }

        /// <summary>Folder picker; path is the start folder and, on OK, the chosen one.</summary>
        public static bool GetPathDialog(ref string path, Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = path })
            {
                // Cancel leaves path as it was.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                path = dialog.SelectedPath;
                return true;
            }
        }
    }
}
