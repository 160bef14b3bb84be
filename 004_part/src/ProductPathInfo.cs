/*
 * Gathers product identity and file-system and registry locations for one application in a single
 * static class. Identity strings come from the version resource of the running process's main
 * module, and message boxes use the product name as their caption. Registry key names and folder
 * paths are static readonly fields built from those strings. The .NET runtime initializes them in
 * the order they are written, so any field that uses another field must come after it. A few
 * properties first read an override from the registry and fall back to a built-in default when the
 * value is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ProductPathInfo
{
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// The class is static and has no mutable state. Every path is either fixed when the type
    /// initializes or recomputed each time a property getter runs.
    /// </summary>
    public static class ProductPathInfo
    {
        #region Message Boxes

        /// <summary>
        /// Without explicit buttons, the box shows an OK button and a warning icon. A null Parent
        /// leaves the box without an owner window.
        /// </summary>
        public static void MessageBox(IWin32Window Parent, string _message)
        {
            MessageBox(Parent, _message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void MessageBox(string _message)
        {
            MessageBox(null, _message);
        }

        /// <summary>
        /// When buttons are given but no icon, no icon is shown, unlike the single-message
        /// overloads.
        /// </summary>
        public static DialogResult MessageBox(string _message, MessageBoxButtons buttons)
        {
            return MessageBox(null, _message, buttons, MessageBoxIcon.None);
        }

        public static DialogResult MessageBox(string _message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox(null, _message, buttons, icon);
        }

        /// <summary>
        /// All overloads end here, and the caption is always ProductName, so it reads the process
        /// module on every call.
        /// </summary>
        public static DialogResult MessageBox(IWin32Window Parent, string _message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return System.Windows.Forms.MessageBox.Show(Parent, _message, ProductName, buttons, icon);
        }

        #endregion

        #region Information

        public static string ProductName
        {
            get
            {
                // Each identity property reads the main module of the current process again on
                // every access. A missing version field becomes an empty string instead of null.
                ProcessModule mod = Process.GetCurrentProcess().MainModule;
                FileVersionInfo version = mod.FileVersionInfo;
                return version.ProductName ?? string.Empty;
            }
        }

        public static string ProductVersion
        {
            get
            {
                ProcessModule mod = Process.GetCurrentProcess().MainModule;
                FileVersionInfo version = mod.FileVersionInfo;
                return version.ProductVersion ?? string.Empty;
            }
        }

        public static string ProductCopyright
        {
            get
            {
                ProcessModule mod = Process.GetCurrentProcess().MainModule;
                FileVersionInfo version = mod.FileVersionInfo;
                return version.LegalCopyright ?? string.Empty;
            }
        }
        
        public static string CompanyName
        {
            get
            {
                ProcessModule mod = Process.GetCurrentProcess().MainModule;
                FileVersionInfo version = mod.FileVersionInfo;
                return version.CompanyName ?? string.Empty;
            }
        }
        
        /// <summary>
        /// Gives Company\Product, for example "Acme\Charts" when CompanyName is "Acme" and
        /// ProductName is "Charts".
        /// </summary>
        public static string NamesPath
        {
            get { return String.Format(@"{0}\{1}", CompanyName, ProductName); }
        }

        public static string RegisterPath
        {
            get { return String.Format(@"Software\{0}", NamesPath); }
        }

        public static string ApplicationData
        {
            get { return ProductCommonApplicationDataPath; }
        }

        /// <summary>
        /// Returns the full file path of the main module's executable, not just the product name.
        /// </summary>
        public static string ProductApplicationName
        {
            get
            {
                ProcessModule mod = Process.GetCurrentProcess().MainModule;
                return mod.FileName;
            }
        }
        
        #endregion

        #region Registry Directory Keys
        
        /// <summary>
        /// This key is relative, with no hive at the front. The HKLM and HKCU fields below add the
        /// hive name, which Registry.GetValue needs in order to find the key.
        /// </summary>
        public static readonly string ProductRegistry =
            String.Format(@"Software\{0}\{1}", CompanyName, ProductName);

        /// <summary>
        /// Sits under HKEY_CURRENT_USER\Software\Company\BugSlayer, next to the product key and not
        /// inside it.
        /// </summary>
        public static readonly string bugSlayerKey =
            String.Format(@"{0}\Software\{1}\{2}", Registry.CurrentUser.Name, CompanyName, "BugSlayer");

        public static readonly string HKLMProductRegistry =
            String.Format(@"{0}\{1}", Registry.LocalMachine.Name, ProductRegistry);

        public static readonly string HKCUProductRegistry =
			String.Format(@"{0}\{1}", Registry.CurrentUser.Name, ProductRegistry);
        
        /// <summary>
        /// The database keys are built on the machine-wide hive, while the datafeed keys below are
        /// built on the per-user hive.
        /// </summary>
        public static readonly string DatabaseRegistry =
			String.Format(@"{0}\{1}", HKLMProductRegistry, "Databases");

        public static readonly string DatabasePortfolioRegistry =
			String.Format(@"{0}\{1}", DatabaseRegistry, "Portfolio");

        public static readonly string DatabaseStorageRegistry =
			String.Format(@"{0}\{1}", DatabaseRegistry, "Storage");

        public static readonly string DatafeedsRegistry =
			String.Format(@"{0}\{1}", HKCUProductRegistry, "Datafeeds");
        
        public static readonly string LMAXDatafeedRegistry =
       		String.Format(@"{0}\{1}", HKCUProductRegistry, "LMAX");
        
        public static readonly string MetaStockDatafeedRegistry =
			String.Format(@"{0}\{1}", DatafeedsRegistry, "tsMSDataFeed");

        #endregion

		#region Registry paths

		private static string get_registry_path(string keyName, string subkeyName, string defaultPath)
		{
			// Registry.GetValue returns null when the key does not exist and returns the default
			// when only the value is missing. Both cases, plus a stored empty string, end with
			// defaultPath.
			object value = Registry.GetValue(keyName, subkeyName, defaultPath);
			string path = (value != null ? value.ToString() : null);

			if (string.IsNullOrEmpty(path))
				path = defaultPath;

			return path;
		}

		/// <summary>
		/// Works like get_registry_path but makes sure the result ends with a directory separator.
		/// Callers can therefore append a folder or file name directly.
		/// </summary>
		private static string get_registry_directory(string keyName, string subkeyName, string defaultPath)
		{
			object value = Registry.GetValue(keyName, subkeyName, defaultPath);
			string directory = (value != null ? value.ToString() : null);

			if (string.IsNullOrEmpty(directory))		// Nothing set in registry, fall back to defaults
				directory = defaultPath;

			// An empty default stays empty, because append_directory_separator returns null or
			// empty input unchanged.
			return append_directory_separator(directory);
		}
		
		#endregion

		#region Current Directories

        /// <summary>
        /// Application.StartupPath has no trailing separator, so one is added here.
        /// </summary>
        public static readonly string ProductPath = string.Concat(Application.StartupPath, "\\");

        public static readonly string CommonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public static readonly string ApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public static readonly string LocalApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// No trailing separator is added here. Fields built from this one therefore use a format
        /// with "\" between the parts.
        /// </summary>
        public static readonly string ProductCommonApplicationDataPath =
            String.Format(@"{0}\{1}\{2}", CommonApplicationDataPath, CompanyName, ProductName);

        public static readonly string ProductApplicationDataPath =
            String.Format(@"{0}\{1}\{2}", ApplicationDataPath, CompanyName, ProductName);

        public static readonly string ProductLocalApplicationDataPath =
            String.Format(@"{0}\{1}\{2}", LocalApplicationDataPath, CompanyName, ProductName);

        /// <summary>
        /// Path.GetTempPath already ends with a separator, so the format puts the company name
        /// straight after it.
        /// </summary>
        public static readonly string CompanyTempPath =
            String.Format(@"{0}{1}\", Path.GetTempPath(), CompanyName);

        public static readonly string PaperTradingDataPath =
            String.Format(@"{0}\{1}\", ProductCommonApplicationDataPath, "PaperTrading");

		public static readonly string quikFolder = string.Format(@"{0}\{1}\{2}\",
			LocalApplicationDataPath, CompanyName, "DataServer Quik");

		#endregion		

		#region Default Paths
		
		/// <summary>
		/// Ends with "\". The GDB and CSV defaults below are made by plain concatenation with a
		/// file name.
		/// </summary>
		public static readonly string DefaultDatabasePath =
            String.Format(@"{0}\{1}\", ProductCommonApplicationDataPath, "Databases");

        public static readonly string DefaultStudiesDataPath = string.Format(@"{0}\{1}\",
			ProductCommonApplicationDataPath, "StudyServer");
        
        public static readonly string DefaultOPTDataPath = string.Format(@"{0}\{1}\",
			ProductCommonApplicationDataPath, "TradingCenter");

        #endregion

		#region CommonApplicationData Path
		
		/// <summary>
		/// Runs the DictionaryFilePath getter once, while the type initializes. It works only
		/// because DatabasePortfolioRegistry and DefaultDatabasePath are declared above. Any
		/// registry change made later is not seen. For example, "...\Databases\Dictionary.csv"
		/// becomes "...\Databases\Dictionary.ucs2.csv".
		/// </summary>
		public static readonly string UnicodeDictionaryFilePath =
            Path.ChangeExtension(DictionaryFilePath, ".ucs2.csv");

        public static readonly string HotKeysFilePath =
            String.Format(@"{0}\{1}\{2}", ProductApplicationDataPath, "HotKeys", "hotkeys");

        public static readonly string CommissionsFilePath =
            String.Format(@"{0}\{1}\{2}", ProductApplicationDataPath, "Commissions", "commissions");

        public static readonly string DataCollectSettingsFilePath =
            String.Format(@"{0}\{1}", ProductApplicationDataPath, "DataCollectSettings.xml");

        public static readonly string FeedbackSettingsFilePath =
            String.Format(@"{0}\{1}", ProductApplicationDataPath, "Feedback.config");

        public static readonly string TradingCenterProfilesPath =
            String.Format(@"{0}\{1}\{2}\", ProductApplicationDataPath, "TradingCenter", "Profiles");

        public static readonly string TradingCenterATMPath =
            String.Format(@"{0}\{1}\{2}\", ProductApplicationDataPath, "TradingCenter", "ATM");

        public static readonly string PLEditorDataPath =
            String.Format(@"{0}\{1}\", ProductApplicationDataPath, "PLEditor");

        public static readonly string DefaultCustomResolutionsPath =
            string.Format(@"{0}\{1}\", ProductCommonApplicationDataPath, "CustomResolutions");
		
		/// <summary>
		/// DefaultCustomResolutionsPath already ends with "\", so no separator goes between the two
		/// parts here.
		/// </summary>
		public static readonly string CustomResolutionsEditorDataPath =
            string.Format(@"{0}{1}\", DefaultCustomResolutionsPath, "Editor");
		
		public static readonly string DefaultCustomResolutionsFilePath =
            string.Format(@"{0}{1}", DefaultCustomResolutionsPath, "CustomResolutions.xml");
		
		public static readonly string DefaultCustomResolutionsRemoveFilePath =
            string.Format(@"{0}{1}", DefaultCustomResolutionsPath, "CustomResolutionsRemove.tmp");

        public static readonly string DefaultOBRITIAPath =
            string.Format(@"{0}\{1}\", ProductCommonApplicationDataPath, "OBRITIA");

        public static readonly string ASCIIExportSсhedulerPath =
            string.Format(@"{0}\{1}\{2}", ProductCommonApplicationDataPath, "ASCIIExportSсheduler", "tasks.bin");

        public static readonly string RobustnessDataPath =
            String.Format(@"{0}\{1}\", ProductApplicationDataPath, "Robustness");

        public static readonly string CASDataPath =
            String.Format(@"{0}\{1}\", ProductApplicationDataPath, "CAS");
        
        #endregion
       
        /// <summary>
        /// Appends the platform separator only when it is missing. For example, "C:\Data" becomes
        /// "C:\Data\", and "C:\Data\" is returned as it is.
        /// </summary>
        public static string append_directory_separator(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            string separator = Path.DirectorySeparatorChar.ToString();

            return (path.EndsWith(separator)) ? path : path + separator;
        }
        
        /// <summary>
        /// The registry value holds folders separated by tabs. For example, "C:\A&lt;tab&gt;C:\B"
        /// gives two entries. A missing or empty value gives an empty array, and RemoveEmptyEntries
        /// drops blanks left by doubled or trailing tabs.
        /// </summary>
        public static string[] MetaStockDataFolders
        {
        	get { return get_registry_path(MetaStockDatafeedRegistry, "MSDataPath", "")
        		.Split(new [] {'\t'}, StringSplitOptions.RemoveEmptyEntries); }
        }

		/// <summary>
		/// The registry override or the per-product local data folder gets a separator added, then
		/// "Cache\". For example, "...\Local\Acme\Charts" becomes "...\Local\Acme\Charts\Cache\".
		/// </summary>
		public static string TSServerCachePath
		{
			get { return String.Format(@"{0}Cache\",
				get_registry_directory(HKLMProductRegistry, "TSServerCachePath", ProductLocalApplicationDataPath)); }
		}
		
		public static string StudiesDataPath
		{
			get { return get_registry_directory(HKLMProductRegistry, "StudiesPath", DefaultStudiesDataPath); }
		}

        /// <summary>
        /// The value name includes a backslash and is read from the BugSlayer key. Whatever base
        /// folder comes back, Company\Product\ is always added after it, even when the directory
        /// came from the registry.
        /// </summary>
        public static string ProductLogPath
        {
            get { return String.Format(@"{0}{1}\{2}\",
                get_registry_directory(bugSlayerKey, @"BugSlayer\Log Directory", LocalApplicationDataPath), CompanyName, ProductName); }
        }

        public static string OPTDataPath
		{
			get
			{
				return get_registry_directory(HKLMProductRegistry,
					"TradingCenterLogsPath", DefaultOPTDataPath);
			}
		}
		
		/// <summary>
		/// These database file paths are used as stored, with no separator handling. A registry
		/// value that names a folder instead of a file is returned as it is.
		/// </summary>
		public static string PortfolioGDBFilePath
		{
			get
			{
				return get_registry_path(DatabasePortfolioRegistry,
					"Path", DefaultDatabasePath + "FBPORTFOLIO.GDB");
			}
		}
		
		public static string DictionaryFilePath
		{
			get
			{
				return get_registry_path(DatabasePortfolioRegistry,
					"DictionaryPath", DefaultDatabasePath + "Dictionary.csv");
			}
		}
		
		public static string StorageGDBFilePath
		{
			get
			{
				return get_registry_path(DatabaseStorageRegistry,
					"Path", DefaultDatabasePath + "TSSTORAGE.GDB");
			}

		}
		
		/// <summary>
		/// Reads the CachePath value from the same Storage key that StorageGDBFilePath reads for
		/// its Path value.
		/// </summary>
		public static string CacheGDBFilePath
		{
			get
			{
				return get_registry_path(DatabaseStorageRegistry,
					"CachePath", DefaultDatabasePath + "TSCACHE.GDB");
			}
		}
	}
}
