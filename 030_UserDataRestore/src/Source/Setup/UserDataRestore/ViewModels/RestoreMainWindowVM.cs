/*
 * Drives the restore window. Choosing a backup archive opens it as an Open Packaging Conventions
 * package and reads its "/MCBackup.mcinfo" part into product settings info. From that info it
 * builds the selectable category tree, the overall restorability verdict and the list of data
 * folders whose location may change. Changes to category selection flow back through
 * AppSettings_PropertyChanged to re-enable folder rows and the restore button. RestoreGo confirms
 * the user and the disk space, then hands the categories, folder choices and option flags to a
 * progress window model. Dispose deletes extracted temp logs and writes two UI flags to the
 * registry.
 */
using OBRITIA;
using MessageCenterNet.Model;
using BrineLia;
using SimplesNet.Heplers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using OBRITIA.Settings;
using UserDataRestore.Models;
using UserDataRestore.Properties;

namespace UserDataRestore.ViewModels
{
	internal class RestoreMainWindowVM : BaseViewModel
	{
		/// <summary>
		/// Path of the chosen archive; it is written only through FileName, so every change reloads
		/// the archive info.
		/// </summary>
		private string _FileName;

		/// <summary>
		/// Product info of the installed application, captured once in the constructor and compared
		/// against the archive's info.
		/// </summary>
		private ProductSettingsInfo _psiCurrentApp;

		/// <summary>
		/// Info read from the archive; it stays null until a package with the info part loads, and
		/// the version, time and restore logic all read it.
		/// </summary>
		public ProductSettingsInfo _psiOfArchive;

		private Nullable<bool> _canBeRestored;

		private string _canBeRestoredText;

		private string _canBeRestoredToolTip;

		private bool _isCreateBackup;

		private bool _isRunApp;

		private Nullable<bool> _Restore_IsSkippedMessageForUserName;

		private Nullable<bool> _Restore_IsExpanded;

		/// <summary>
		/// Fallback backup folder: the user's Personal folder with a trailing backslash, used when
		/// the saved setting is blank.
		/// </summary>
		private string _backupFilePath = string.Format("{0}\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));

		/// <summary>
		/// Temp copies of the backup log extracted by ShowBackupLogCommand, deleted in Dispose.
		/// </summary>
		private List<string> tempLogFiles = new List<string>();

		public Properties.Settings Settings => Properties.Settings.Default;

		public string TitleRestore => $"{ProductPathInfo.ProductPathInfo.ProductName} {Resources.TitleRestore}";

		public ObservableCollection<ISettingsCategory> AppSettings { get; set; }

		public ObservableCollection<RestorationFolderItem> FolderItems { get; set; }

		/// <summary>
		/// True only when at least one folder row is enabled; ReviewRestorationFolders enables rows
		/// according to category selection.
		/// </summary>
		public bool ShowFolderSelector
		{
			get
			{
				if (FolderItems == null)
				{
					return false;
				}
				return FolderItems.Any((RestorationFolderItem fi) => fi.IsEnable);
			}
		}

		public string InfoRestore => string.Format(Resources.InfoRestore, ProductPathInfo.ProductPathInfo.ProductName);

		public string FileName
		{
			get
			{
				return _FileName;
			}
			// Order matters: the new name is published, then the archive is loaded (which may
			// itself reset FileName on failure), then the restore button state is re-evaluated.
			set
			{
				_FileName = value;
				OnPropertyChanged(() => FileName);
				LoadProductSettingsInfo();
				OnPropertyChanged(() => IsEnabledRestore);
			}
		}

		public string CurrentVersion
		{
			get
			{
				if (_psiCurrentApp == null)
				{
					return "null";
				}
				return _psiCurrentApp.FriendlyVersionName;
			}
		}

		public DateTime CreationDateTime
		{
			// With no archive loaded, the current time is shown in place of a creation time.
			get
			{
				if (_psiOfArchive == null)
				{
					return DateTime.Now;
				}
				return _psiOfArchive.CreateDateTime;
			}
		}

		public string ArchiveVersion
		{
			get
			{
				if (_psiOfArchive == null)
				{
					return "null";
				}
				return _psiOfArchive.FriendlyVersionName;
			}
		}

		public string RestorationTime
		{
			get
			{
				if (_psiOfArchive == null)
				{
					return "null";
				}
				// Seconds are formatted as hours, minutes and seconds; for example 3725 becomes
				// "01:02:05".
				return TimeSpan.FromSeconds(_psiOfArchive.TimeSecondCollect).ToString("hh\\:mm\\:ss");
			}
		}

		public Nullable<bool> CanBeRestored
		{
			get
			{
				return _canBeRestored;
			}
			set
			{
				_canBeRestored = value;
				OnPropertyChanged(() => CanBeRestored);
			}
		}

		public string CanBeRestoredText
		{
			get
			{
				return _canBeRestoredText;
			}
			set
			{
				_canBeRestoredText = value;
				OnPropertyChanged(() => CanBeRestoredText);
			}
		}

		public string CanBeRestoredToolTip
		{
			get
			{
				return _canBeRestoredToolTip;
			}
			set
			{
				_canBeRestoredToolTip = value;
				OnPropertyChanged(() => CanBeRestoredToolTip);
			}
		}

		public bool IsCreateBackup
		{
			get
			{
				return _isCreateBackup;
			}
			set
			{
				_isCreateBackup = value;
				OnPropertyChanged(() => IsCreateBackup);
			}
		}

		public bool IsRunApp
		{
			get
			{
				return _isRunApp;
			}
			set
			{
				_isRunApp = value;
				OnPropertyChanged(() => IsRunApp);
			}
		}

		public string CheckRunMC => string.Format(Resources.TitleRunMC, ProductPathInfo.ProductPathInfo.ProductName);

		/// <summary>
		/// True when at least one category is explicitly selected; categories whose selection is
		/// null (partly selected) are filtered out, not counted.
		/// </summary>
		public bool IsEnabledRestore => AppSettings.Where((ISettingsCategory c) => c.IsSelected.HasValue).Any((ISettingsCategory c) => c.IsSelected.Value);

		/// <summary>
		/// Caption of the expander toggle, switching between the Hide and Show resources with
		/// Restore_IsExpanded.
		/// </summary>
		public string ViewRestoreOptions => string.Format("{0} {1}", Restore_IsExpanded ? Resources.Hide : Resources.Show, Resources.ViewRestoreOptions);

		/// <summary>
		/// The saved setting wins when it is not blank; the setter saves settings at once, so a new
		/// path survives a restart even without Dispose.
		/// </summary>
		public string BackupFilePath
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Settings.BackupFilePath))
				{
					return Settings.BackupFilePath;
				}
				return _backupFilePath;
			}
			set
			{
				Settings.BackupFilePath = value;
				Settings.Save();
				OnPropertyChanged(() => BackupFilePath);
			}
		}

		public bool Restore_IsSkippedMessageForUserName
		{
			// Read from the registry lazily, once, with "false" as the default; a value that does
			// not parse as a bool also gives false. The setter only caches the value, and Dispose
			// writes it back.
			get
			{
				if (!_Restore_IsSkippedMessageForUserName.HasValue)
				{
					string RegValue = string.Empty;
					RegHelpers.ReadRegistryString(SettingsManager.RegMain, "Restore_IsSkippedMessageForUserName", ref RegValue, "false");
					bool result = false;
					bool.TryParse(RegValue, out result);
					_Restore_IsSkippedMessageForUserName = result;
				}
				return _Restore_IsSkippedMessageForUserName.Value;
			}
			set
			{
				_Restore_IsSkippedMessageForUserName = value;
			}
		}

		public bool Restore_IsExpanded
		{
			get
			{
				if (!_Restore_IsExpanded.HasValue)
				{
					string RegValue = string.Empty;
					RegHelpers.ReadRegistryString(SettingsManager.RegMain, "Restore_IsExpanded", ref RegValue, "false");
					bool result = false;
					bool.TryParse(RegValue, out result);
					_Restore_IsExpanded = result;
				}
				return _Restore_IsExpanded.Value;
			}
			set
			{
				_Restore_IsExpanded = value;
				// Only the toggle caption depends on this flag, so that is the change raised.
				OnPropertyChanged(() => ViewRestoreOptions);
			}
		}

		/// <summary>
		/// Fills RestoredErrorsHelper.Errors with the localized message for each restore error
		/// type, so the restore code can look up texts by type.
		/// </summary>
		public RestoreMainWindowVM() : base(null)
		{
			_psiCurrentApp = ProductSettingsInfo.CurrentAppProductInfo();
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.Platform, ResourceRestore.ErrorPlatform);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.NothingRestore, ResourceRestore.ErrorNothingRestore);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.NotFile, ResourceRestore.ErrorNotFile);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.MCVersionMinimal, ResourceRestore.ErrorMCVersionMinimal);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.ASCIIFilesSkip, ResourceRestore.ErrorASCIIFilesSkip);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.NotSettingsRegistry, ResourceRestore.ErrorNotSettingsRegistry);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.NotSettingsInstrumentDataBase, ResourceRestore.ErrorNotSettingsInstrumentDataBase);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.NotSettingsDictionaty, ResourceRestore.ErrorNotSettingsDictionaty);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.NotSettingsDataDataBase, ResourceRestore.ErrorNotSettingsDataDataBase);
			RestoredErrorsHelper.Errors.Add(TypeRestoredError.PlatformProduct, ResourceRestore.ErrorPlatformProduct);
		}

		public ICommand SelectBackupFilePathCommand => new BaseCommand(SelectFileName);

		public ICommand RestoreGoCommand => new BaseCommand(delegate(object x)
		{
			RestoreGo(x as Window);
		});

		/// <summary>
		/// Runs on a background thread: extracts the archive's "MCBackup.log" to a random .txt file
		/// in the temp folder, records it for cleanup, and opens it with the shell's default
		/// handler; launch failures are swallowed.
		/// </summary>
		public ICommand ShowBackupLogCommand => new BaseCommand(delegate()
		{
			new Thread((ThreadStart)delegate
			{
				Process process = new Process();
				string logFile = Path.Combine(Path.GetTempPath(), string.Format("{0}.txt", Path.GetRandomFileName()));
				if (SettingsManager.RestoreFile("MCBackup.log", FileName, logFile, null, TypeSettings.Folder, true))
				{
					tempLogFiles.Add(logFile);
					try
					{
						process.StartInfo = new ProcessStartInfo(logFile);
						process.Start();
					}
					catch (Exception)
					{
					}
				}
			}).Start();
		});

		/// <summary>
		/// The folder dialog starts from the current path; assigning through BackupFilePath saves
		/// the choice to settings.
		/// </summary>
		public ICommand SelectNewBackupFilePathCommand => new BaseCommand(delegate(object win)
		{
			string path = BackupFilePath;
			if (HelperFiles.GetPathDialog(ref path, win as Window))
			{
				BackupFilePath = path;
			}
		});

		/// <summary>
		/// Three steps run in order: a user-mismatch prompt, a free-space prompt, then the progress
		/// window is shown and given the categories, the list from GetUserSettings, the archive
		/// info and the file name.
		/// </summary>
		private void RestoreGo(Window wnd)
		{
			if (!Restore_IsSkippedMessageForUserName)
			{
				string terminalUser = "";
				// The prompt appears only when the terminal session user can be read and its name
				// does not contain the current user name.
				if (HelperProcess.GetUserCurrentTerminal(out terminalUser) && !terminalUser.Contains(Environment.UserName))
				{
					WPFControls.CustomMessageBoxResult result = WPFControls.CustomMessageBox.Show(string.Format(Resources.MsgRestoreUser, Environment.UserName), TitleRestore, WPFControls.CustomMessageBoxButtons.YesNoCheck, WPFControls.CustomMessageBoxImage.Asterisk, WPFControls.CustomMessageBoxResult.Yes, wnd, 500.0, 400.0, false);
					// Choosing the check option suppresses this prompt from now on; Yes and the
					// check option both continue, and only No cancels.
					Restore_IsSkippedMessageForUserName = result == WPFControls.CustomMessageBoxResult.Check;
					if (result == WPFControls.CustomMessageBoxResult.No)
					{
						return;
					}
				}
			}
			// Low space only warns; answering Yes goes ahead anyway.
			if (!CanBeAvailableSpace() && MessageBox.Show(wnd, Resources.NotSpace, TitleRestore, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
			{
				return;
			}
			RestoreProgressWindowVM vm = null;
			OBRITIA.Views.ProgressWindow win = new OBRITIA.Views.ProgressWindow
			{
				Owner = base.Window
			};
			vm = new RestoreProgressWindowVM(win);
			win.DataContext = vm;
			win.Show();
			vm.DoRestore(AppSettings, GetUserSettings(), _psiOfArchive, FileName);
		}

		/// <summary>
		/// Builds the list passed to the restore: one entry per enabled folder row, then five fixed
		/// option entries in a fixed order.
		/// </summary>
		public List<SettingsInfoCollect> GetUserSettings()
		{
			List<SettingsInfoCollect> ret = new List<SettingsInfoCollect>();
			if (FolderItems != null && FolderItems.Any((RestorationFolderItem fi) => fi.IsEnable))
			{
				ret = (from fi in FolderItems
					where fi.IsEnable
					select new SettingsInfoCollect
					{
						// A row left on default sends its current location with weight 1.0;
						// otherwise it sends the archived or custom location with weight 0.0.
						TypeData = fi.CategoryData,
						Value = fi.IsDefault ? fi.CurrentLocation : fi.CustomLocation,
						Weight = (fi.IsDefault ? 1.0 : 0.0)
					}).ToList();
			}
			ret.Add(new SettingsInfoCollect
			{
				TypeData = TypeData.EmptyStorage,
				Value = ResourceRestore.TSSTORAGE
			});
			ret.Add(new SettingsInfoCollect
			{
				TypeData = TypeData.EmptyCache,
				Value = ResourceRestore.TSCACHE
			});
			ret.Add(new SettingsInfoCollect
			{
				TypeData = TypeData.CreateBackup,
				Value = IsCreateBackup
			});
			ret.Add(new SettingsInfoCollect
			{
				TypeData = TypeData.CreateBackupPath,
				Value = BackupFilePath
			});
			ret.Add(new SettingsInfoCollect
			{
				TypeData = TypeData.RunApp,
				Value = IsRunApp
			});
			return ret;
		}

		/// <summary>
		/// Sums category weights per drive root and fails when any drive's free space in megabytes
		/// is below its sum. Non-folder categories are charged to the application's drive; a folder
		/// category is charged once to each distinct drive its archived file entries resolve to.
		/// Example: app on C:\ with weights 10 and 5, plus a folder category of weight 20 whose
		/// files lie on D:\, gives C:\ 15 and D:\ 20.
		/// </summary>
		private bool CanBeAvailableSpace()
		{
			Dictionary<string, double> roots = new Dictionary<string, double>();
			string appRoot = Path.GetPathRoot(ProductPathInfo.ProductPathInfo.ProductPath);
			roots.Add(appRoot, 0.0);
			foreach (ISettingsCategory cat in AppSettings)
			{
				if (cat.TypeCategory != TypeCategory.Folder)
				{
					roots[appRoot] += cat.Weight;
					continue;
				}
				string[] archRootPaths = cat.LSettings.SelectMany((ISettings ls) => (from si in ls.ArhiveSettings.GetAllList()
					where si.TypeData == TypeData.File
					select Path.GetPathRoot(HelperFiles.GetPathByVirtualNamePath(si.Name, (string)si.Value))).Distinct()).Distinct()
					.ToArray();
				foreach (string key in archRootPaths)
				{
					if (!roots.Keys.Contains(key))
					{
						roots.Add(key, 0.0);
					}
					roots[key] += cat.Weight;
				}
			}
			foreach (KeyValuePair<string, double> item in roots)
			{
				try
				{
					// Integer division turns bytes into whole megabytes; a drive that cannot be
					// queried is skipped and does not fail the check.
					if (new DriveInfo(item.Key).AvailableFreeSpace / 1024 / 1024 < item.Value)
					{
						return false;
					}
				}
				catch
				{
				}
			}
			return true;
		}

		/// <summary>
		/// Does nothing when the file is missing. Otherwise it scans the package parts for
		/// "/MCBackup.mcinfo" and loads it; a load that returns null with an error message, a
		/// failure to open, or a missing part all end in the error branch.
		/// </summary>
		private void LoadProductSettingsInfo()
		{
			if (!File.Exists(FileName))
			{
				return;
			}
			bool hasInfo = false;
			string msgError2 = string.Empty;
			try
			{
				using (Package package = Package.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					PackagePartCollection partsFiles = package.GetParts();
					foreach (PackagePart part in partsFiles)
					{
						if (part.Uri.ToString() != "/MCBackup.mcinfo")
						{
							continue;
						}
						PackagePart packagePart = package.GetPart(part.Uri);
						_psiOfArchive = ProductSettingsInfo.Load(packagePart.GetStream(), out msgError2);
						if (!string.IsNullOrWhiteSpace(msgError2) && _psiOfArchive == null)
						{
							throw new Exception(msgError2);
						}
						hasInfo = true;
						break;
					}
					if (!hasInfo)
					{
						msgError2 = string.Format(Resources.CannotBeFound, "MCBackup.mcinfo");
					}
				}
			}
			catch (Exception ex)
			{
				msgError2 = ex.Message;
			}
			if (!hasInfo)
			{
				MessageBox.Show(msgError2, TitleRestore, MessageBoxButton.OK, MessageBoxImage.Hand);
				// Clearing FileName re-enters this method through the setter, which returns at
				// once because the empty path does not exist; the file picker is then reopened.
				FileName = string.Empty;
				SelectBackupFilePathCommand.Execute(Application.Current.MainWindow);
				return;
			}
			_ = ProductPathInfo.ProductPathInfo.DefaultDatabasePath;
			bool? isCurrentOlderVersion = ProductSettingsInfo.IsCurentOlderVersion(_psiCurrentApp.Version, _psiOfArchive.Version);
			// The warning is sent only when the version comparison gives a definite false; a null
			// result raises nothing.
			if (isCurrentOlderVersion.HasValue && !isCurrentOlderVersion.Value)
			{
				MessageCenterClient.SendMessage(MessageCenterNet.Enum.MessageType.Warning, TitleRestore, Resources.RestoreWarningVersion, null, null, true);
			}
			// Category enumeration must run first, because the ability calculation and the folder
			// review both read AppSettings; the review also needs the FolderItems built just
			// before it.
			EnumerateCategories(_psiOfArchive.LSettingsInfo);
			CalculateRestorationAbility();
			EnumerateRestorationFolders();
			ReviewRestorationFolders();
			OnPropertyChanged(() => ArchiveVersion);
			OnPropertyChanged(() => CurrentVersion);
			OnPropertyChanged(() => RestorationTime);
			OnPropertyChanged(() => AppSettings);
			OnPropertyChanged(() => ShowFolderSelector);
			OnPropertyChanged(() => FolderItems);
			OnPropertyChanged(() => CreationDateTime);
		}

		/// <summary>
		/// Turns the archive's top-level entries into display categories, sorted by Order.
		/// </summary>
		private void EnumerateCategories(List<SettingsInfoCollect> archive)
		{
			List<ISettingsCategory> tempCategories = new List<ISettingsCategory>();
			foreach (SettingsInfoCollect infoItem in archive)
			{
				string name = "";
				string desc = "";
				int order = 0;
				switch (infoItem.TypeCategory)
				{
				case TypeCategory.Applicationsettings:
					name = Resources.AppSettings;
					desc = Resources.AppSettingsDesc;
					order = 0;
					break;
				case TypeCategory.InstrumentList:
					name = Resources.Instrument;
					desc = Resources.InstrumentDesc;
					order = 1;
					break;
				case TypeCategory.InstrumentData:
					name = Resources.InstrumentData;
					desc = Resources.InstrumentDataDesc;
					order = 2;
					break;
				case TypeCategory.ASCIIExpScheduler:
					name = Resources.ASCIIExportScheduler;
					desc = Resources.ASCIIExportSchedulerDesc;
					order = 3;
					break;
				case TypeCategory.Studies:
					name = Resources.Studies;
					desc = Resources.StudiesDesc;
					order = 4;
					break;
				case TypeCategory.OPTHistory:
					name = Resources.OPTHistory;
					desc = Resources.OPTHistoryDesc;
					order = 5;
					break;
				case TypeCategory.PrivateAuthenticationData:
					name = Resources.PrivateData;
					desc = Resources.PrivateDataDesc;
					order = 6;
					break;
				case TypeCategory.BrokerProfiles:
					name = Resources.BrokerProfiles;
					desc = Resources.BrokerProfilesDesc;
					order = 7;
					break;
				case TypeCategory.DataFeedSettings:
					name = Resources.DataFeed;
					desc = Resources.DataFeedDesc;
					order = 8;
					break;
				case TypeCategory.EmailAlerts:
					name = Resources.EmailAlert;
					desc = Resources.EmailAlertDesc;
					order = 9;
					break;
				case TypeCategory.AddOns:
					name = Resources.AddOns;
					desc = Resources.AddOnsDesc;
					order = 9;
					break;
				case TypeCategory.CustomResolutions:
					name = Resources.CustomResolutions;
					desc = Resources.CustomResolutionsDesc;
					order = 11;
					break;
				case TypeCategory.Folder:
					name = infoItem.Name;
					desc = "";
					order = 12;
					break;
				// Entry types not listed above are dropped; continue moves on to the next archive
				// entry.
				default:
					continue;
				}
				SettingsCategory cat = new SettingsCategory(name, desc, infoItem.TypeCategory, true)
				{
					Order = order
				};
				ISettingsCategory or2 = null;
				// Links are made in both directions, so archive order does not matter: whichever
				// of InstrumentList and its dependants comes second makes the link.
				switch (cat.TypeCategory)
				{
				case TypeCategory.InstrumentList:
					or2 = tempCategories.FirstOrDefault((ISettingsCategory s) => s.TypeCategory == TypeCategory.InstrumentData);
					if (or2 != null)
					{
						cat.AddChild(or2);
					}
					or2 = tempCategories.FirstOrDefault((ISettingsCategory s) => s.TypeCategory == TypeCategory.ASCIIExpScheduler);
					if (or2 != null)
					{
						cat.AddChild(or2);
					}
					break;
				case TypeCategory.InstrumentData:
					or2 = tempCategories.FirstOrDefault((ISettingsCategory s) => s.TypeCategory == TypeCategory.InstrumentList);
					if (or2 != null)
					{
						cat.SetParent(or2);
					}
					break;
				case TypeCategory.ASCIIExpScheduler:
					or2 = tempCategories.FirstOrDefault((ISettingsCategory s) => s.TypeCategory == TypeCategory.InstrumentList);
					if (or2 != null)
					{
						cat.SetParent(or2);
					}
					break;
				case TypeCategory.AddOns:
				case TypeCategory.BrokerProfiles:
				case TypeCategory.DataFeedSettings:
				case TypeCategory.EmailAlerts:
					or2 = tempCategories.FirstOrDefault((ISettingsCategory s) => s.TypeCategory == TypeCategory.PrivateAuthenticationData);
					// The first of these four types to appear creates a tab-parent group when no
					// PrivateAuthenticationData category was seen earlier; later ones find it in
					// tempCategories and reuse it.
					if (or2 == null)
					{
						or2 = new SettingsCategory(Resources.PrivateData, Resources.PrivateDataDesc, TypeCategory.PrivateAuthenticationData, true)
						{
							IsTabParent = true,
							Order = 5
						};
						or2.PropertyChanged += AppSettings_PropertyChanged;
						tempCategories.Add(or2);
					}
					cat.SetParent(or2);
					break;
				}
				EnumerateArchivedSettings(cat, infoItem.ChildrenInfo);
				cat.PropertyChanged += AppSettings_PropertyChanged;
				tempCategories.Add(cat);
			}
			if (AppSettings == null)
			{
				AppSettings = new ObservableCollection<ISettingsCategory>();
			}
			else
			{
				// Handlers on the old categories are detached before clearing, so discarded
				// categories no longer drive this view model.
				foreach (ISettingsCategory item in AppSettings)
				{
					if ((item as Notify).isPropertyChanged)
					{
						item.PropertyChanged -= AppSettings_PropertyChanged;
					}
				}
				AppSettings.Clear();
			}
			// LINQ orderby is stable, so categories with equal Order keep their archive order.
			foreach (ISettingsCategory item2 in from s in tempCategories
				orderby s.Order
				select s)
			{
				AppSettings.Add(item2);
			}
		}

		/// <summary>
		/// Wraps each archived entry in the matching typed settings object; types without a case
		/// are ignored.
		/// </summary>
		private void EnumerateArchivedSettings(SettingsCategory category, IEnumerable<SettingsInfoCollect> settings)
		{
			foreach (SettingsInfoCollect info in settings)
			{
				switch (info.TypeSettings)
				{
				case TypeSettings.InstrumentList:
					category.AddSettings(new Settings_InstrumentDataBase(Resources.Instrument, info));
					break;
				case TypeSettings.InstrumentData:
					category.AddSettings(new Settings_InstrumentDataBaseData(Resources.InstrumentData, info));
					break;
				case TypeSettings.ASCIIExpScheduler:
					category.AddSettings(new Settings_ASCIIExpScheduler(Resources.ASCIIExportScheduler, info));
					break;
				case TypeSettings.Studies:
					category.AddSettings(new Settings_Studies(Resources.Studies, info));
					break;
				case TypeSettings.OPTHistory:
					category.AddSettings(new Settings_OPTHistory(Resources.OPTHistory, info));
					break;
				case TypeSettings.DataFeeds:
					category.AddSettings(new Settings_DataFeeds(Resources.DataFeed, info));
					break;
				case TypeSettings.BrokerProfile:
					category.AddSettings(new Settings_BrokerProfile(Resources.BrokerProfiles, info));
					break;
				case TypeSettings.ATM:
					category.AddSettings(new Settings_ATM(Resources.ATMSettings, info));
					break;
				case TypeSettings.HotKeys:
					category.AddSettings(new Settings_HotKeys(Resources.HotKeys, info));
					break;
				case TypeSettings.Comissions:
					category.AddSettings(new Settings_Comissions(Resources.Comissions, info));
					break;
				case TypeSettings.DataCollectSettings:
					category.AddSettings(new Settings_DataCollectSettings(Resources.DataCollectSettings, info));
					break;
				case TypeSettings.Folder:
				{
					SettingsInfoCollect subFolder = null;
					if (info.ChildrenInfo != null)
					{
						// A folder entry with children takes its name and value from the first
						// child instead of from itself.
						subFolder = info.ChildrenInfo.FirstOrDefault();
					}
					string name = info.Name;
					string value = ((info.Value != null) ? info.Value.ToString() : "");
					if (subFolder != null)
					{
						name = subFolder.Name;
						value = ((subFolder.Value != null) ? subFolder.Value.ToString() : "");
					}
					category.AddSettings(new Settings_Folder(name, value, info));
					break;
				}
				case TypeSettings.EmailAlert:
					category.AddSettings(new Settings_EmailAlert(Resources.EmailAlert, info));
					break;
				case TypeSettings.AddOns:
					category.AddSettings(new Settings_AddOns(Resources.AddOns, info));
					break;
				case TypeSettings.Registry:
					category.AddSettings(new Settings_Registry(Resources.Registry, info));
					break;
				case TypeSettings.RegistryPlatform:
					category.AddSettings(new Settings_RegistryPlatform(Resources.Registry, info));
					break;
				case TypeSettings.InstrumentDictionary:
					category.AddSettings(new Settings_InstrumentDictionary(Resources.Dictionary, info));
					break;
				case TypeSettings.ASCII:
					category.AddSettings(new Settings_ASCII(Resources.ASCII, info)
					{
						Order = 2
					});
					break;
				case TypeSettings.FeedBack:
					category.AddSettings(new Settings_FeedBack(Resources.FeedBack, info));
					break;
				case TypeSettings.CustomResolutions:
					category.AddSettings(new Settings_CustomResolutions(Resources.CustomResolutions, info));
					break;
				case TypeSettings.RobustnessSettings:
					category.AddSettings(new Settings_RobustnessSettings(Resources.Robustness, info));
					break;
				case TypeSettings.CASSettings:
					category.AddSettings(new Settings_CAS(Resources.CAS, info));
					break;
				}
			}
		}

		/// <summary>
		/// Each category first computes its own state. The overall state is true when all are true,
		/// false when none is true or partial, and null (partial) otherwise. Example: categories
		/// {true, false} give null and the "Partially" text; an empty AppSettings gives false.
		/// </summary>
		protected void CalculateRestorationAbility()
		{
			Dictionary<uint, string> textReplace = new Dictionary<uint, string>();
			textReplace.Add(2u, Resources.Partially);
			textReplace.Add(1u, Resources.Yes);
			textReplace.Add(0u, Resources.No);
			foreach (ISettingsCategory cat in AppSettings)
			{
				(cat as SettingsCategory).CalculateRestorationAbility(_psiOfArchive, _psiCurrentApp, textReplace);
			}
			IEnumerable<Nullable<bool>> statesCat = AppSettings.Select((ISettingsCategory cat) => cat.CanBeRestored).Distinct();
			if (statesCat.Any((Nullable<bool> catState) => !catState.HasValue || catState.Value))
			{
				if (statesCat.Any((Nullable<bool> catState) => !catState.HasValue || !catState.Value))
				{
					CanBeRestored = null;
				}
				else
				{
					CanBeRestored = true;
				}
			}
			else
			{
				CanBeRestored = false;
			}
			// Maps null to key 2, true to 1 and false to 0 in textReplace.
			CanBeRestoredText = textReplace[(uint)((!CanBeRestored.HasValue) ? 2 : (CanBeRestored.Value ? 1 : 0))];
			// Collects distinct category tooltips that say more than the category's own text, one
			// per line.
			IEnumerable<string> toolTips = (from cat in AppSettings
				where !string.IsNullOrWhiteSpace(cat.CanBeRestoredToolTip) && cat.CanBeRestoredToolTip != cat.CanBeRestoredText
				select cat.CanBeRestoredToolTip).Distinct();
			if (toolTips.Any())
			{
				StringBuilder sb = new StringBuilder();
				foreach (string tl in toolTips)
				{
					sb.AppendLine(tl);
				}
				CanBeRestoredToolTip = sb.ToString().Trim();
			}
			// If no tooltip qualified and the previous tooltip is blank, the overall text becomes
			// the tooltip.
			if (string.IsNullOrWhiteSpace(CanBeRestoredToolTip))
			{
				CanBeRestoredToolTip = CanBeRestoredText;
			}
		}

		/// <summary>
		/// Lists data folders whose target location differs from the current one. typesData names
		/// the types whose rows start as custom rather than default; null makes every row default.
		/// </summary>
		public void EnumerateRestorationFolders(uint[] typesData = null)
		{
			if (FolderItems == null)
			{
				FolderItems = new ObservableCollection<RestorationFolderItem>();
			}
			else
			{
				FolderItems.Clear();
			}
			foreach (SettingsInfoCollect folderInfo in _psiOfArchive.LProductSettings)
			{
				List<SettingsInfoCollect> lProductSettings = _psiCurrentApp.LProductSettings;
				// SingleOrDefault throws if the current app lists the same TypeData twice.
				SettingsInfoCollect localFolderInfo = lProductSettings.SingleOrDefault((SettingsInfoCollect f) => f.TypeData == folderInfo.TypeData);
				// Skips entries whose archived drive root does not exist here, that have no local
				// counterpart, or whose Value flag is true on both sides. Value must hold a bool,
				// or the cast throws.
				if (!Directory.Exists(Path.GetPathRoot(folderInfo.Name)) || localFolderInfo == null || ((bool)folderInfo.Value && (bool)localFolderInfo.Value))
				{
					continue;
				}
				string newLocation = "";
				string currentLocation = "";
				switch (folderInfo.TypeData)
				{
				case TypeData.DatabasePath:
					// A true archived flag makes the default path the target; otherwise the
					// archived folder name is.
					newLocation = (((bool)folderInfo.Value) ? ProductPathInfo.ProductPathInfo.DefaultDatabasePath : folderInfo.Name);
					currentLocation = $"{Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath)}\\";
					break;
				case TypeData.OPTDataPath:
					newLocation = (((bool)folderInfo.Value) ? ProductPathInfo.ProductPathInfo.DefaultOPTDataPath : folderInfo.Name);
					currentLocation = ProductPathInfo.ProductPathInfo.OPTDataPath;
					break;
				}
				// Types other than the two handled leave both locations empty and are skipped
				// here, as are folders already at their target.
				if (!(currentLocation != newLocation))
				{
					continue;
				}
				bool isDefault = typesData == null || !typesData.Contains((uint)localFolderInfo.TypeData);
				FolderItems.Add(new RestorationFolderItem
				{
					CategoryData = folderInfo.TypeData,
					CurrentLocation = currentLocation,
					CustomLocation = newLocation,
					IsDefault = isDefault,
					IsEnable = true
				});
			}
		}

		/// <summary>
		/// Enables the database folder row only when the InstrumentList category is selected, and
		/// the OPT data row only when OPTHistory is; a partial (null) selection counts as not
		/// selected.
		/// </summary>
		private void ReviewRestorationFolders()
		{
			if (FolderItems != null)
			{
				foreach (RestorationFolderItem folder in FolderItems)
				{
					switch (folder.CategoryData)
					{
					case TypeData.DatabasePath:
						folder.IsEnable = AppSettings.Any(delegate(ISettingsCategory s)
						{
							if (s.TypeCategory == TypeCategory.InstrumentList)
							{
								bool? isSelected3 = s.IsSelected;
								if (isSelected3.HasValue)
								{
									return s.IsSelected.Value;
								}
							}
							return false;
						});
						break;
					case TypeData.OPTDataPath:
						folder.IsEnable = AppSettings.Any(delegate(ISettingsCategory s)
						{
							if (s.TypeCategory == TypeCategory.OPTHistory)
							{
								bool? isSelected2 = s.IsSelected;
								if (isSelected2.HasValue)
								{
									return s.IsSelected.Value;
								}
							}
							return false;
						});
						break;
					}
				}
			}
			OnPropertyChanged(() => ShowFolderSelector);
		}

		/// <summary>
		/// Only IsSelected changes matter; they re-evaluate the restore button and the folder rows.
		/// </summary>
		private void AppSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ISettingsCategory cat = sender as ISettingsCategory;
			if (cat != null && e.PropertyName == Notify.GetPropertyName(() => cat.IsSelected))
			{
				OnPropertyChanged(() => IsEnabledRestore);
				ReviewRestorationFolders();
			}
		}

		/// <summary>
		/// Failures to delete temp logs are ignored. The two flags are written as "True" or
		/// "False", which bool.TryParse reads back without regard to case.
		/// </summary>
		public override void Dispose()
		{
			foreach (string logFile in tempLogFiles)
			{
				try
				{
					File.Delete(logFile);
				}
				catch (Exception)
				{
				}
			}
			Settings.Save();
			RegHelpers.SaveRegistryString(SettingsManager.RegMain, "Restore_IsExpanded", Restore_IsExpanded.ToString());
			RegHelpers.SaveRegistryString(SettingsManager.RegMain, "Restore_IsSkippedMessageForUserName", Restore_IsSkippedMessageForUserName.ToString());
		}

		/// <summary>
		/// The picker starts from the current file name; assigning FileName loads the chosen
		/// archive.
		/// </summary>
		private void SelectFileName(object win)
		{
			string path = FileName;
			if (GetFileNameHelper.GetFileName(ref path, win as Window))
			{
				FileName = path;
				OnPropertyChanged(() => IsEnabledRestore);
			}
		}
	}
}
