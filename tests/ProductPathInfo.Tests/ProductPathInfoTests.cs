using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Paths = ProductPathInfo.ProductPathInfo;

namespace ProductPathInfo.Tests
{
    public class ProductPathInfoTests
    {
        [Fact]
        public void RegistryValuesOverrideTheDefaultFolders()
        {
            string key = Paths.MetaStockDatafeedRegistry;
            // The folders are tab-separated, and the trailing tab yields no extra entry.
            Registry.SetValue(key, "MSDataPath", "/data/a\t/data/b\t");
            Registry.SetValue(Paths.DatabaseStorageRegistry, "Path", "");
            // The values go into the real registry, so the finally block removes them even when an
            // assertion fails.
            try
            {
                Assert.Equal(new[] { "/data/a", "/data/b" }, Paths.MetaStockDataFolders);
                // an empty value falls back to the default file
                Assert.Equal(Paths.DefaultDatabasePath + "TSSTORAGE.GDB", Paths.StorageGDBFilePath);
            }
            finally
            {
                DeleteValue(key, "MSDataPath");
                DeleteValue(Paths.DatabaseStorageRegistry, "Path");
            }
        }

        static void DeleteValue(string fullKey, string name)
        {
            // The hive is picked from the key's prefix; the +1 skips the backslash after the hive
            // name.
            RegistryKey root = fullKey.StartsWith(Registry.CurrentUser.Name) ? Registry.CurrentUser : Registry.LocalMachine;
            using (RegistryKey key = root.OpenSubKey(fullKey.Substring(root.Name.Length + 1), true))
                key?.DeleteValue(name, false);
        }

        [Fact]
        public void ProductFoldersEndWithTheirNames()
        {
            Assert.EndsWith(@"\CustomResolutions\CustomResolutions.xml", Paths.DefaultCustomResolutionsFilePath);
            Assert.StartsWith(Paths.ProductCommonApplicationDataPath, Paths.DefaultCustomResolutionsPath);
            // A separator is added only when one is missing.
            Assert.Equal("/a/b/", Paths.append_directory_separator("/a/b"));
            Assert.Equal("/a/b/", Paths.append_directory_separator("/a/b/"));
        }

        [Fact]
        public void MessageBoxIsTitledWithTheProductName()
        {
            string caption = null;
            // The message box blocks this thread. The timer still runs in its message loop, reads
            // the open form's caption and closes it, so the call returns.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    caption = form.Text;
                    form.Close();
                    timer.Stop();
                    return;
                }
            };
            timer.Start();
            Paths.MessageBox("hello", MessageBoxButtons.OK);
            // A null product name is expected to give an empty caption.
            Assert.Equal(Paths.ProductName ?? "", caption);
        }
    }
}
