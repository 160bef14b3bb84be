/*
 * Creates a timestamp-named folder under the custom-resolutions path and removes it with all its
 * contents on Dispose or, failing that, when the finalizer runs. Deletion walks the tree
 * depth-first: it deletes the files, then each subfolder, then the folder itself. Any error is
 * traced, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CustomResolutionsManager
{
    class TempDirectory : IDisposable
    {
        private string tempDir;

        public TempDirectory()
        {
            // The name is DefaultCustomResolutionsPath followed directly by a
            // yyyy-MM-dd-HH-mm-ss-ffff timestamp, with no separator added in between.
            tempDir = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffff");
            Directory.CreateDirectory(tempDir);
        }

        ~TempDirectory()
        {
            if (Directory.Exists(tempDir))
            {
                delete_copies_impl(tempDir);
            }
        }
        #region Members
        public string TempDir
        {
            get { return tempDir; }
        }

        #region Public Methods
        public void Dispose()
        {
            if (Directory.Exists(tempDir))
            {
                delete_copies_impl(tempDir);
            }
        }

        #endregion

        #region Private Methods
        private static void delete_copies_impl(String tempDir)
        {
            try
            {
                delete_internal_files(new DirectoryInfo(tempDir));
            }
            catch (Exception err)
            {
                Trace.TraceError(err.ToString());
            }
        }

        /// <summary>
        /// A folder can only be deleted once empty, so its files and subfolders go first.
        /// </summary>
        private static void delete_internal_files(DirectoryInfo dir)
        {
            foreach (FileInfo f_info in dir.GetFiles())
            {
                f_info.Delete();
            }

            foreach (DirectoryInfo d_info in dir.GetDirectories())
            {
                delete_internal_files(d_info);
            }

            dir.Delete();
        }
        #endregion
        #endregion
    }
}
