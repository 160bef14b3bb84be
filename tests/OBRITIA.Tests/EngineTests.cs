using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using OBRITIA;
using OBRITIA.Settings;
using WPFControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBRITIA.Tests
{
    /// <summary>The caller's side of a quiet run (what the backup/restore progress view-models do with no window).</summary>
    internal class QuietProgress : IProgressProcess
    {
        /// <summary>
        /// Result and Report stay unset until Finished is called.
        /// </summary>
        public bool? Result;
        public Dictionary<TypeData, object> Report;
        public bool IsViewProgress { get; set; }
        public string TitleProgress { get { return "test"; } }
        public Stream IconProgress { get { return null; } }
        public string Message { get; set; }
        public ICommand CancelProgressCommand { get { return null; } }
        /// <summary>
        /// Reports that it is still working until Finished stores the report.
        /// </summary>
        public bool IsDoProgress() { return Report == null; }
        public bool IsQuietMode() { return true; }
        /// <summary>
        /// Answers Cancel to any question raised during the run.
        /// </summary>
        public CustomMessageBoxResult UserRequest(string message, string title, CustomMessageBoxButtons button, CustomMessageBoxImage img) { return CustomMessageBoxResult.Cancel; }
        public void Finished(bool? isSuccess, bool isJob, Dictionary<TypeData, object> lSettings) { Result = isSuccess; Report = lSettings; }
    }

    public class EngineTests : IDisposable
    {
        /// <summary>
        /// The test's key sits under the product's HKCU key and is removed in Dispose.
        /// </summary>
        private const string RegistryKeyName = "ObritiaTest";
        /// <summary>
        /// A unique root per test instance, so tests never share files.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "obritia-" + Guid.NewGuid().ToString("N"));
        private string Docs { get { return Path.Combine(m_root, "docs"); } }
        private string Archive { get { return Path.Combine(m_root, "backup", "test.mcsettings"); } }
        private static string KeyPath { get { return ProductPathInfo.ProductPathInfo.HKCUProductRegistry + @"\" + RegistryKeyName; } }

        public EngineTests()
        {
            Directory.CreateDirectory(Path.Combine(Docs, "sub"));
            File.WriteAllText(Path.Combine(Docs, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(Docs, "sub", "b.wsp"), "workspace");
            string error;
            RegistryKey key = HelperRegistry.GetKeyByPath(KeyPath, out error, true, true);
            key.SetValue("Color", "Red");
            // Stored as a DWord so the restore test can check that the value kind survives.
            key.SetValue("Width", 3, RegistryValueKind.DWord);
            key.Close();
        }

        public void Dispose()
        {
            string error;
            // Runs even when a test has already removed the key or deleted the docs folder.
            SettingsManager.RemoveRegistryPath(KeyPath);
            Directory.Delete(m_root, true);
        }

        private List<ISettingsCategory> BackupCategories()
        {
            var folder = new SettingsCategory("Docs", "", TypeCategory.Folder, true, true);
            folder.AddSettings(new Settings_Folder("Docs", Docs, false));
            var app = new SettingsCategory("Application settings", "", TypeCategory.Applicationsettings, true);
            app.AddSettings(new Settings_Registry("Registry", false));
            return new List<ISettingsCategory> { app, folder };
        }

        /// <summary>The archive's categories as the restore window builds them from /MCBackup.mcinfo.</summary>
        private static List<ISettingsCategory> RestoreCategories(ProductSettingsInfo info)
        {
            var result = new List<ISettingsCategory>();
            foreach (SettingsInfoCollect cat in info.LSettingsInfo)
            {
                var category = new SettingsCategory(cat.Name, "", cat.TypeCategory, true);
                foreach (SettingsInfoCollect item in cat.ChildrenInfo)
                {
                    if (item.TypeSettings == TypeSettings.Registry)
                        category.AddSettings(new Settings_Registry("Registry", item));
                    else
                        category.AddSettings(new Settings_Folder(cat.Name, item.ChildrenInfo.First().Value.ToString(), item));
                }
                result.Add(category);
            }
            return result;
        }

        private static ProductSettingsInfo ReadInfo(string archive)
        {
            using (Package package = Package.Open(archive, FileMode.Open, FileAccess.Read))
            {
                string error;
                // The archive is a System.IO.Packaging package whose /MCBackup.mcinfo part
                // describes its contents.
                return ProductSettingsInfo.Load(package.GetPart(new Uri("/MCBackup.mcinfo", UriKind.Relative)).GetStream(), out error);
            }
        }

        private string Backup()
        {
            var progress = new QuietProgress();
            new SettingsManager(progress).CollectSettings(BackupCategories(), null, Archive);
            Assert.True(progress.Result);
            // The report's File entry must be the archive that was written.
            Assert.Equal(Archive, progress.Report[TypeData.File]);
            return Archive;
        }

        [Fact]
        public void BackupThenRestoreIntoEmptyTree()
        {
            string archive = Backup();
            using (Package package = Package.Open(archive, FileMode.Open, FileAccess.Read))
                Assert.Contains(package.GetParts(), p => p.Uri.ToString() == "/MCBackup.log");

            // Folder and key are removed so the restore has to recreate both.
            Directory.Delete(Docs, true);
            SettingsManager.RemoveRegistryPath(KeyPath);
            Assert.Null(HelperRegistry.GetNameValueByPath(KeyPath, "Color"));

            ProductSettingsInfo info = ReadInfo(archive);
            var progress = new QuietProgress();
            string log = Path.Combine(m_root, "restore.log");
            // An empty skip list: everything is restored.
            new SettingsManager(progress).RestoreSettings(RestoreCategories(info), new List<SettingsInfoCollect>(), info, archive, log);

            Assert.True(progress.Result);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(Docs, "a.txt")));
            Assert.Equal("workspace", File.ReadAllText(Path.Combine(Docs, "sub", "b.wsp")));
            Assert.Equal("Red", HelperRegistry.GetNameValueByPath(KeyPath, "Color"));
            Assert.Equal(3, Convert.ToInt32(HelperRegistry.GetNameValueByPath(KeyPath, "Width")));
            // The value kind must survive, not just the number.
            Assert.Equal(RegistryValueKind.DWord, HelperRegistry.GetNameValueKindByPath(KeyPath, "Width"));
            Assert.Contains(File.ReadAllLines(log), l => l.Contains("restored successfully") && l.Contains("b.wsp"));
        }

        [Fact]
        public void ExistingFileIsSkippedWhenTheUserSaidSo()
        {
            string archive = Backup();
            File.WriteAllText(Path.Combine(Docs, "a.txt"), "changed");
            ProductSettingsInfo info = ReadInfo(archive);
            // A FileSkip of "*" keeps every file that already exists.
            var skipAll = new List<SettingsInfoCollect> { new SettingsInfoCollect { TypeData = TypeData.FileSkip, Value = "*" } };
            string log = Path.Combine(m_root, "restore.log");

            // Only folder categories are restored here.
            new SettingsManager(new QuietProgress()).RestoreSettings(RestoreCategories(info).Where(c => c.TypeCategory == TypeCategory.Folder), skipAll, info, archive, log);

            Assert.Equal("changed", File.ReadAllText(Path.Combine(Docs, "a.txt")));
            Assert.Contains(File.ReadAllLines(log), l => l.Contains("skipped") && l.Contains("a.txt"));
        }

        [Fact]
        public void MissingFolderIsLeftOutOfTheArchive()
        {
            // A folder that does not exist: the backup still succeeds but leaves the category out.
            var folder = new SettingsCategory("Gone", "", TypeCategory.Folder, true, true);
            folder.AddSettings(new Settings_Folder("Gone", Path.Combine(m_root, "gone"), false));
            var progress = new QuietProgress();
            new SettingsManager(progress).CollectSettings(new[] { folder }, null, Archive);

            Assert.True(progress.Result);
            Assert.DoesNotContain(ReadInfo(Archive).LSettingsInfo, c => c.Name == "Gone");
        }

        [Fact]
        public void HelperLogCarriesOverToTheParent()
        {
            string file = Path.Combine(m_root, "child.log");
            // Log is a shared singleton, so it is cleared before and after, and IsWrite is reset
            // at the end.
            Log.Instance.IsWrite = true;
            Log.Instance.Logs.Clear();
            Log.Instance.Write("(HotKeys) File 'x' restored successfully");
            Log.Instance.Write("(HotKeys) File 'y' not restored", TypeLogMessage.Error);
            Log.Instance.SaveReadFormat(file);
            Log.Instance.Logs.Clear();

            Log.Instance.LoadReadFormat(file);
            Assert.Equal(new[] { TypeLogMessage.Info, TypeLogMessage.Error }, Log.Instance.Logs.Select(l => l.TypeLogMessage).ToArray());
            // LastInfo is the last entry loaded, even when that entry is an error.
            Assert.Equal("(HotKeys) File 'y' not restored", Log.Instance.LastInfo.Message);
            Log.Instance.Logs.Clear();
            Log.Instance.IsWrite = false;
        }

        [Fact]
        public void ScheduleFileCategoryLinesRoundTrip()
        {
            // the stype:/susertype: lines of a backup task's .schd file (TaskNotify writes and reads them with these two)
            var folder = new SettingsCategory("Docs", "", TypeCategory.Folder, null, true);
            folder.AddSettings(new Settings_Folder("Docs", Docs, false));
            string line = folder.GetSettingsByFormat();
            // The fields are name;type;selection;flag;path. A null selection is written as -1, and
            // the true flag as 1.
            Assert.Equal(string.Format("Docs;{0};-1;1;{1}", (uint)TypeCategory.Folder, Docs), line);

            SettingsCategoryHelper helper = SettingsCategory.GetSettingsByFormat(line);
            Assert.Null(helper.IsSelected);
            Assert.Equal(Docs, helper.Path);
            Assert.True(helper.Compare(folder));
            // A non-numeric type field gives null.
            Assert.Null(SettingsCategory.GetSettingsByFormat("Docs;x;1;0;"));

            // A stored selection of 0 overrides the true passed to the constructor.
            var restored = new SettingsCategory("Docs", "", TypeCategory.Folder, true, true, new[] { SettingsCategory.GetSettingsByFormat("Docs;13;0;1;") });
            Assert.False(restored.IsSelected);
        }

        [Fact]
        public void VirtualPathsFollowTheUser()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string file = Path.Combine(home, "Charts", "x.wsp");
            // A path under the user's Personal folder becomes a name starting with %, and it maps
            // back to the same path.
            string name = HelperFiles.GetVirtualNamePathByPath(file);
            Assert.StartsWith("%", name);
            Assert.Equal(file, HelperFiles.GetPathByVirtualNamePath(name));
        }
    }
}
