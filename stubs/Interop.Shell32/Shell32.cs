// Stand-in for the Windows Shell automation type library (Interop.Shell32, "Microsoft Shell Controls And Automation"),
// covering what the custom-resolution installer calls: Shell.NameSpace of a folder or a .zip, Folder.Items and
// Folder.CopyHere. A .zip opened as a namespace is read with System.IO.Compression; CopyHere extracts or copies into
// the target folder, as the shell does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport, Guid("D8F015C0-C278-11CE-A49E-444553540000"), CoClass(typeof(ShellClass))]
    public interface Shell
    {
        Folder NameSpace(object vDir);
    }

    [Guid("13709620-C279-11CE-A49E-444553540000"), ClassInterface(ClassInterfaceType.None)]
    public class ShellClass : Shell
    {
        public Folder NameSpace(object vDir)
        {
            string path = vDir as string;
            return path != null && (Directory.Exists(path) || File.Exists(path)) ? new Folder(path) : null;
        }
    }

    /// <summary>A folder on disk, or the root of a .zip archive.</summary>
    public class Folder
    {
        private readonly string m_path;

        public Folder(string path)
        {
            m_path = path;
        }

        public FolderItems Items()
        {
            var items = new List<FolderItem>();
            if (File.Exists(m_path))
            {
                using (ZipArchive zip = ZipFile.OpenRead(m_path))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                        if (entry.FullName.IndexOf('/') < 0 || entry.FullName.IndexOf('/') == entry.FullName.Length - 1)
                            items.Add(new FolderItem(m_path, entry.FullName.TrimEnd('/')));
                }
            }
            else
            {
                foreach (string entry in Directory.GetFileSystemEntries(m_path))
                    items.Add(new FolderItem(null, entry));
            }
            return new FolderItems(items);
        }

        /// <summary>Copies an item (a file, a folder, or an entry of a .zip with all below it) into this folder; options are the shell's FOF_* flags.</summary>
        public void CopyHere(object vItem, object vOptions)
        {
            var item = (FolderItem)vItem;
            if (item.ArchivePath == null)
            {
                CopyPath(item.Path, System.IO.Path.Combine(m_path, System.IO.Path.GetFileName(item.Path)));
                return;
            }
            using (ZipArchive zip = ZipFile.OpenRead(item.ArchivePath))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.FullName != item.Path && !entry.FullName.StartsWith(item.Path + "/"))
                        continue;
                    string target = System.IO.Path.Combine(m_path, entry.FullName.Replace('/', System.IO.Path.DirectorySeparatorChar));
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        private static void CopyPath(string source, string target)
        {
            if (File.Exists(source))
            {
                File.Copy(source, target, true);
                return;
            }
            Directory.CreateDirectory(target);
            foreach (string entry in Directory.GetFileSystemEntries(source))
                CopyPath(entry, System.IO.Path.Combine(target, System.IO.Path.GetFileName(entry)));
        }
    }

    public class FolderItems : IEnumerable
    {
        private readonly List<FolderItem> m_items;

        public FolderItems(List<FolderItem> items)
        {
            m_items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

    public class FolderItem
    {
        public FolderItem(string archivePath, string path)
        {
            ArchivePath = archivePath;
            Path = path;
        }

        /// <summary>The .zip the item lies in, or null for a file system item.</summary>
        public string ArchivePath { get; private set; }

        public string Path { get; private set; }
    }
}
