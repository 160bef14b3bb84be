// Stand-in for the platform core's ASCII storage type library (fbStorage.interop, COM class 6EF496B0-6370-4300-9FFE-E2632F9461D4):
// the list of ASCII files mapped as instrument data. The backup/restore engine asks it for the mapped files, moves a mapping
// to a restored file and clears the mapping. This coclass keeps the list in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace fbStorage.interop
{
    public interface IascStorage
    {
        /// <summary>Saves the mapping (null, null: an empty one, clearing every mapped file).</summary>
        void Save(object mappedFiles, object options);

        void UpdateMappedFile(string oldFile, string newFile);

        /// <summary>The mapped files as a string[].</summary>
        void EnumMappedFiles(int flags, out object files);
    }

    [Guid("6EF496B0-6370-4300-9FFE-E2632F9461D4"), ClassInterface(ClassInterfaceType.None)]
    public class ascStorageClass : IascStorage
    {
        private static readonly List<string> s_mapped = new List<string>();

        public void Save(object mappedFiles, object options)
        {
            lock (s_mapped)
            {
                s_mapped.Clear();
                var files = mappedFiles as IEnumerable<string>;
                if (files != null)
                    s_mapped.AddRange(files);
            }
        }

        public void UpdateMappedFile(string oldFile, string newFile)
        {
            lock (s_mapped)
            {
                int index = s_mapped.FindIndex(f => string.Equals(f, oldFile, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    throw new COMException("The file is not mapped: " + oldFile);
                s_mapped[index] = newFile;
            }
        }

        public void EnumMappedFiles(int flags, out object files)
        {
            lock (s_mapped)
                files = s_mapped.ToArray();
        }
    }
}
