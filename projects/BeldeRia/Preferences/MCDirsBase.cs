using System;
using System.IO;
using BrineLia;
using Microsoft.Win32;
using PPI = ProductPathInfo.ProductPathInfo;

namespace BeldeRia.Preferences_Directories
{
    /// <summary>
    /// One of the product's working folders (Preferences > Directories, directory-rights check): where it is, whether
    /// it exists and can be written, and where it goes back to. A changed folder is kept in the product's registry
    /// value that ProductPathInfo reads it from.
    /// </summary>
    public abstract class MCDirsBase
    {
        private string _dirPath;
        private readonly string _initialPath;

        protected MCDirsBase()
        {
            _initialPath = _dirPath = ReadPath();
        }

        public string DirPath
        {
            get { return _dirPath; }
            set
            {
                _dirPath = value;
                if (IsValid())
                    WritePath(value);
            }
        }

        protected abstract string DefaultPath { get; }

        /// <summary>The folder as ProductPathInfo gives it now.</summary>
        protected abstract string ReadPath();

        /// <summary>Keeps the folder in the registry.</summary>
        protected abstract void WritePath(string path);

        /// <summary>Creates path (DirPath when empty) if it is missing; false when it cannot be there.</summary>
        public bool CheckExistCreateDir(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = DirPath;
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return Directory.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Writes and deletes a probe file in the folder.</summary>
        public bool CheckWriteAccess()
        {
            string probe = Path.Combine(DirPath ?? string.Empty, Path.GetRandomFileName());
            try
            {
                File.WriteAllText(probe, "write access check");
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(DirPath) || DirPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            try
            {
                return Path.IsPathRooted(DirPath);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public void GrantWriteModifyAccess()
        {
            FileHelper.GrantAccess(DirPath);
        }

        public void RestoreDefault()
        {
            DirPath = DefaultPath;
        }

        /// <summary>Back to the folder this location had when it was made (dialog cancelled).</summary>
        public void RestoreValue()
        {
            DirPath = _initialPath;
        }

        protected static void SetRegistryValue(string keyName, string valueName, string value)
        {
            Registry.SetValue(keyName, valueName, value);
        }
    }

    /// <summary>Databases: the folder of the storage database file (HKLM ...\Databases\Storage Path/CachePath).</summary>
    public class DBLocation : MCDirsBase
    {
        protected override string DefaultPath
        {
            get { return PPI.DefaultDatabasePath; }
        }

        protected override string ReadPath()
        {
            return PPI.append_directory_separator(Path.GetDirectoryName(PPI.StorageGDBFilePath));
        }

        protected override void WritePath(string path)
        {
            SetRegistryValue(PPI.DatabaseStorageRegistry, "Path", Path.Combine(path, Path.GetFileName(PPI.StorageGDBFilePath)));
            SetRegistryValue(PPI.DatabaseStorageRegistry, "CachePath", Path.Combine(path, Path.GetFileName(PPI.CacheGDBFilePath)));
        }
    }

    /// <summary>Data cache: &lt;TSServerCachePath&gt;Cache\.</summary>
    public class TSCacheLocation : MCDirsBase
    {
        private const string CacheFolder = @"Cache\";

        protected override string DefaultPath
        {
            get { return PPI.append_directory_separator(PPI.ProductLocalApplicationDataPath) + CacheFolder; }
        }

        protected override string ReadPath()
        {
            return PPI.TSServerCachePath;
        }

        protected override void WritePath(string path)
        {
            path = PPI.append_directory_separator(path);
            if (path.EndsWith(CacheFolder, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(0, path.Length - CacheFolder.Length);
            SetRegistryValue(PPI.HKLMProductRegistry, "TSServerCachePath", path);
        }
    }

    /// <summary>Studies (HKLM StudiesPath).</summary>
    public class StudiesLocation : MCDirsBase
    {
        protected override string DefaultPath
        {
            get { return PPI.DefaultStudiesDataPath; }
        }

        protected override string ReadPath()
        {
            return PPI.StudiesDataPath;
        }

        protected override void WritePath(string path)
        {
            SetRegistryValue(PPI.HKLMProductRegistry, "StudiesPath", path);
        }
    }

    /// <summary>Logs: &lt;BugSlayer log directory&gt;\Company\Product\.</summary>
    public class LogsLocation : MCDirsBase
    {
        private static string ProductSuffix
        {
            get { return string.Format(@"{0}\{1}\", PPI.CompanyName, PPI.ProductName); }
        }

        protected override string DefaultPath
        {
            get { return PPI.append_directory_separator(PPI.LocalApplicationDataPath) + ProductSuffix; }
        }

        protected override string ReadPath()
        {
            return PPI.ProductLogPath;
        }

        protected override void WritePath(string path)
        {
            path = PPI.append_directory_separator(path);
            if (path.EndsWith(ProductSuffix, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(0, path.Length - ProductSuffix.Length);
            SetRegistryValue(PPI.bugSlayerKey, @"BugSlayer\Log Directory", path);
        }
    }

    /// <summary>Order and position tracker logs (HKLM TradingCenterLogsPath).</summary>
    public class OPTLocation : MCDirsBase
    {
        protected override string DefaultPath
        {
            get { return PPI.DefaultOPTDataPath; }
        }

        protected override string ReadPath()
        {
            return PPI.OPTDataPath;
        }

        protected override void WritePath(string path)
        {
            SetRegistryValue(PPI.HKLMProductRegistry, "TradingCenterLogsPath", path);
        }
    }

    /// <summary>The company's temporary folder (fixed: under the user's temp folder).</summary>
    public class TempFilesLocation : MCDirsBase
    {
        protected override string DefaultPath
        {
            get { return PPI.CompanyTempPath; }
        }

        protected override string ReadPath()
        {
            return PPI.CompanyTempPath;
        }

        protected override void WritePath(string path)
        {
        }
    }
}
