/*
 * Builds and drives the model behind the backup screen. It assembles two lists of settings
 * categories, application data in AppSettings and user folders in FilesPaths, from saved user
 * paths or from category ids and folders supplied by the caller, and hands their union to
 * BackupProgressWindowViewModel to run the backup. The window constructor runs interactively,
 * while the two command-line constructors set IsQuietMode before init and start the backup at
 * once. Category PropertyChanged events drive SelectedTotalWeight, IsEnabledBackup and the
 * confirmation prompts for private data and Studies. Dispose writes every category back into
 * Settings.UserPaths and, in interactive mode, saves settings and three registry flags that their
 * getters read lazily.
 */
using BugSlayerNet;
using MessageCenterNet.Enum;
using MessageCenterNet.Interface;
using MessageCenterNet.Model;
using ProductPathInfo;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using OBRITIA;
using OBRITIA.Settings;
using OBRITIA.Views;
using UserDataBackup.Models;
using UserDataBackup.Properties;
using UserDataBackup.Views;
using WPFControls;

namespace UserDataBackup.ViewModels
{
    /// <summary>
    /// SelectedTotalWeight and IsEnabledBackup store nothing: they are recomputed from both
    /// category lists on every read and refreshed by raising their change events.
    /// SelectedTotalWeight counts only categories whose TypeCategory is not None, that are not tab
    /// parents, that are selected and whose weight is positive. It casts every item to
    /// SettingsCategory, which holds for everything init and AddNewPathCommand create.
    /// </summary>
    public class BackupMainWindowViewModel : BaseViewModel
    {
        #region [Members]

        private bool _isViewScheduler;
        private bool _isJobScheduler;
        /// <summary>
        /// These three nullable flags use null to mean "not read yet": the matching getter loads
        /// the value from the registry once and then returns the cached bool until Dispose writes
        /// it back.
        /// </summary>
        private bool? _Backup_IsExpanded;
        private bool? _Backup_IsSkippedPersonalInfoQuestion;
        private bool? _Backup_IsSkippedMessageForUserName;

        #endregion [Members]

        #region [Properties]

        /// <summary>
        /// not need save value
        /// </summary>
        public Properties.Settings Settings => Properties.Settings.Default;

        /// <summary>
        /// Collection settings to backup
        /// </summary>
        public ObservableCollection<ISettingsCategory> AppSettings { get; set; }

        /// <summary>
        /// Collection files & folders path settings to backup
        /// </summary>
        public ObservableCollection<ISettingsCategory> FilesPaths { get; set; }

        /// <summary>
        /// Get the selected total weight
        /// </summary>
        public double SelectedTotalWeight => AppSettings.Union(FilesPaths).Where(
            s => s.TypeCategory != TypeCategory.None && !((SettingsCategory)s).IsTabParent && s.IsSelected == true &&
                 s.Weight > 0).Sum(s => s.Weight);

        /// <summary>
        /// Get title dialog
        /// </summary>
        public string TitleBackup => $"{ProductPathInfo.ProductPathInfo.ProductName} {Resources.TitleBackup}";

        /// <summary>
        /// Get info
        /// </summary>
        public string InfoBackup => string.Format(Resources.InfoBackup, ProductPathInfo.ProductPathInfo.ProductName);
        /// <summary>
        /// Fallback destination: the user's Documents folder with a trailing backslash appended. It
        /// is never assigned, and it stops being used once a non-blank path has been saved in
        /// Settings.
        /// </summary>
        private string _backupFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\\";

        /// <summary>
        /// Path to backup file
        /// </summary>
        public string BackupFilePath
        {
            get
            {
                // A saved path that is empty or only whitespace counts as unset, so the Documents
                // fallback is returned.
                if (!string.IsNullOrWhiteSpace(Settings.BackupFilePath))
                    return Settings.BackupFilePath;
                return _backupFilePath;
            }
            set
            {
                // Every assignment is persisted at once with Settings.Save, unlike the
                // registry-backed flags, which wait for Dispose.
                Settings.BackupFilePath = value;
                Settings.Save();
                OnPropertyChanged(() => BackupFilePath);
            }
        }

        /// <summary>
        /// Is library restore
        /// </summary>
        public bool IsQuietMode { get; set; }

        /// <summary>
        /// Current file name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Get can backup
        /// </summary>
        public bool IsEnabledBackup
            => AppSettings.Union(FilesPaths).Where(c => c.IsSelected != null).Any(c => c.IsSelected == true);

        /// <summary>
        /// Get title ViewBackupOptions
        /// </summary>
        public string ViewBackupOptions => $"{(Backup_IsExpanded ? Resources.Hide : Resources.Show)} {Resources.ViewBackupOptions}";

        /// <summary>
        /// Type of view widget of scheduler when not is CLI
        /// </summary>
        public bool IsViewScheduler
        {
            get => _isViewScheduler;
            set
            {
                _isViewScheduler = value;
                OnPropertyChanged(() => IsViewScheduler);
                // TitleBackup is raised as well, so anything bound to the title reads it again
                // when the scheduler view flag changes.
                OnPropertyChanged(() => TitleBackup);
            }
        }

        /// <summary>
        /// Intance manipulator task sheduler
        /// </summary>
        public BackupSchedulerVM BackupSchedulerVM { get; set; }

        /// <summary>
        /// Exist task sheduler When not is CLI
        /// </summary>
        public bool IsJobScheduler
        {
            get => _isJobScheduler;
            set
            {
                _isJobScheduler = value;
                OnPropertyChanged(() => IsJobScheduler);
            }
        }

        /// <summary>
        /// Alert when backup Studies settings
        /// </summary>
        private MessageCallBack MessageStudies { get; set; }
        #endregion [Properties]
        #region[Registry Properties]

        /// <summary>
        /// is expander Backup_Optist opened
        /// </summary>
        public bool Backup_IsExpanded
        {
            get
            {
                // On the first read only, ReadRegistryString fills _strValue from the value named
                // after this property under SettingsManager.RegMain, with "false" passed as the
                // last argument. bool.TryParse accepts True or False in any letter case; any other
                // text leaves _value false, so the expander starts collapsed.
                if (_Backup_IsExpanded == null)
                {
                    var _strValue = string.Empty;
                    RegHelpers.ReadRegistryString(SettingsManager.RegMain, nameof(Backup_IsExpanded), ref _strValue,
                        "false");
                    var _value = false;
                    bool.TryParse(_strValue, out _value);
                    _Backup_IsExpanded = _value;
                }
                return _Backup_IsExpanded.Value;
            }
            set
            {
                // The setter only updates the cache; the registry value is written in Dispose, and
                // only in interactive mode. ViewBackupOptions is raised because its text switches
                // between Resources.Hide and Resources.Show on this flag.
                _Backup_IsExpanded = value;
                OnPropertyChanged(() => ViewBackupOptions);
            }
        }

        /// <summary>
        /// Skipped information question about personal information about session
        /// </summary>
        public bool Backup_IsSkippedPersonalInfoQuestion
        {
            get
            {
                // Same lazy registry read as Backup_IsExpanded; a missing or unparsable value
                // gives false, which means the private-data question is still asked.
                if (_Backup_IsSkippedPersonalInfoQuestion == null)
                {
                    var _strValue = string.Empty;
                    RegHelpers.ReadRegistryString(SettingsManager.RegMain, nameof(Backup_IsSkippedPersonalInfoQuestion), ref _strValue,
                        "false");
                    var _value = false;
                    bool.TryParse(_strValue, out _value);
                    _Backup_IsSkippedPersonalInfoQuestion = _value;
                }
                return _Backup_IsSkippedPersonalInfoQuestion.Value;
            }
            // Set to true by the YesAlways and Undo answers in
            // catPrivateAuthenticationData_PropertyChanged, and persisted only by Dispose.
            set { _Backup_IsSkippedPersonalInfoQuestion = value; }
        }

        /// <summary>
        /// Skipped message for user name
        /// </summary>
        public bool Backup_IsSkippedMessageForUserName
        {
            get
            {
                // Same lazy registry read; false means BackupGo still compares the terminal user
                // with the current user.
                if (_Backup_IsSkippedMessageForUserName == null)
                {
                    var _strValue = string.Empty;
                    RegHelpers.ReadRegistryString(SettingsManager.RegMain, nameof(Backup_IsSkippedMessageForUserName), ref _strValue,
                        "false");
                    var _value = false;
                    bool.TryParse(_strValue, out _value);
                    _Backup_IsSkippedMessageForUserName = _value;
                }
                return _Backup_IsSkippedMessageForUserName.Value;
            }
            // Assigned in BackupGo from the answer to the user-name warning, where only No makes
            // it true.
            set { _Backup_IsSkippedMessageForUserName = value; }
        }
        #endregion[Registry Properties]
        #region [Constructors]

        /// <summary>
        /// For GUI application
        /// </summary>
        /// <param name="window"></param>
        public BackupMainWindowViewModel(Window window) : base(window)
        {
            // paramBacup and userFolders stay null here. Every non-private category therefore
            // starts selected, private ones start unselected because IsQuietMode is false, and the
            // user paths saved in Settings are loaded.
            init();
        }

        /// <summary>
        /// For command line
        /// </summary>
        /// <param name="fileName">File name if backup file</param>
        /// <param name="paramBacup">Seting category</param>
        public BackupMainWindowViewModel(string fileName, uint[] paramBacup, List<string> userFolders = null) : base(null)
        {
            FileName = fileName;
            // IsQuietMode must be set before init, which reads it to skip the saved user paths, to
            // pick the starting selection of the private categories and to skip the job scheduler.
            IsQuietMode = true;
            init(paramBacup, userFolders);
            // The backup starts from the constructor itself; fileName goes to DoBackup together
            // with BackupFilePath.
            BackupGo(fileName);
        }

        /// <summary>
        /// For command line with scheduler settings file
        /// </summary>
        public BackupMainWindowViewModel(string schedulerFileSettings) : base(null)
        {
            // Quiet mode is set first for the same reason as in the other command-line
            // constructor.
            IsQuietMode = true;
            string curPathBackup = "";
            // These are placeholders; ReadSchedulerFileSettings must assign every out parameter
            // before they are used.
            int compLevel = 1;
            SettingsCategoryHelper[] arraySettings = null;
            SettingsCategoryHelper[] arrayUserFolders = null;
            // When the file cannot be read, the application is shut down and construction ends
            // without init, so AppSettings and FilesPaths are never created.
            if (!TaskNotify.ReadSchedulerFileSettings(schedulerFileSettings, out curPathBackup, out compLevel,
                out arraySettings, out arrayUserFolders))
            {
                Application.Current.Shutdown();
                return;
            }
            // Only entries whose IsSelected is true are kept, and a null array becomes an empty
            // collection. An empty but non-null id array makes every category start unselected,
            // and the non-null folder list suppresses the Documents and Desktop defaults. For
            // example, settings [Studies: true, AddOns: null] give ids [Studies].
            init(arraySettings == null
                ? new uint[0]
                : arraySettings.Where(s => s.IsSelected != null && s.IsSelected.Value).Select(s => s.TypeCategory)
                    .ToArray(), arrayUserFolders == null
                ? new List<string>()
                : arrayUserFolders.Where(s => s.IsSelected != null && s.IsSelected.Value).Select(s => s.Path)
                    .ToList());
            // Unlike BackupGo, no window is shown here. The first DoBackup argument is the
            // settings file name without its extension (Nightly for C:\Jobs\Nightly.xml), followed
            // by the stored destination and compression level.
            var progress = new BackupProgressWindowViewModel(null,
                AppSettings.Union(FilesPaths));
            progress.DoBackup(Path.GetFileNameWithoutExtension(schedulerFileSettings), curPathBackup, compLevel);
        }

        #endregion [Constructors]

        #region [initialize class]

        /// <summary>
        /// Init all class
        /// </summary>
        /// <param name="paramBacup">Type settings</param>
        private void init(uint[] paramBacup = null, List<string> userFolders = null)
        {
            App.TraceJobDebug("Init Backup model");

            // Holds the parsed entries of the last saved category list. It is filled only in
            // interactive mode and stays empty in quiet mode.
            var settingsCatLastBackupDefault = new List<SettingsCategoryHelper>();

            if (!IsQuietMode && Settings.UserPaths != null)
                foreach (var item in Settings.UserPaths)
                {
                    // Entries that GetSettingsByFormat cannot turn into a helper come back null
                    // and are dropped.
                    var helper = SettingsCategory.GetSettingsByFormat(item);
                    if (helper != null)
                        settingsCatLastBackupDefault.Add(helper);
                }

            // Rule for every non-private category below: with paramBacup null (the window case) it
            // starts selected, otherwise only if its TypeCategory id is in paramBacup. The
            // last-backup list is passed along to its constructor.
            AppSettings = new ObservableCollection<ISettingsCategory>();

            // Application settings of the application
            var catAppSettings = new SettingsCategory(
                Resources.AppSettings,
                Resources.AppSettingsDesc,
                TypeCategory.Applicationsettings,
                paramBacup == null || paramBacup.Contains((uint)TypeCategory.Applicationsettings), false,
                settingsCatLastBackupDefault);

            // Every settings item receives !IsQuietMode, which is true only when the model was
            // built for the window.
            catAppSettings.AddSettings(new Settings_ATM(Resources.ATMSettings, !IsQuietMode));
            catAppSettings.AddSettings(new Settings_HotKeys(Resources.HotKeys, !IsQuietMode));
            catAppSettings.AddSettings(new Settings_Comissions(Resources.Comissions, !IsQuietMode));
            catAppSettings.AddSettings(new Settings_Registry(Resources.Registry, !IsQuietMode));

            // Special settings for platform
            catAppSettings.AddSettings(new Settings_RegistryPlatform(Resources.Registry, !IsQuietMode));

            catAppSettings.AddSettings(new Settings_FeedBack(Resources.FeedBack, !IsQuietMode));
            catAppSettings.AddSettings(new Settings_RobustnessSettings(Resources.Robustness, !IsQuietMode));
            catAppSettings.AddSettings(new Settings_CAS(Resources.CAS, !IsQuietMode));

            AppSettings.Add(catAppSettings);

            var catRoot = new SettingsCategory(
                Resources.Instrument,
                Resources.InstrumentDesc,
                TypeCategory.InstrumentList,
                paramBacup == null || paramBacup.Contains((uint)TypeCategory.InstrumentList), false,
                settingsCatLastBackupDefault);
            catRoot.AddSettings(new Settings_InstrumentDataBase(Resources.Instrument, !IsQuietMode));
            catRoot.AddSettings(new Settings_InstrumentDictionary(Resources.Dictionary, !IsQuietMode));
            catRoot.AddSettings(new Settings_DataCollectSettings(Resources.DataCollectSettings, !IsQuietMode));

            AppSettings.Add(catRoot);

            var catInstrumentData = new SettingsCategory(
                Resources.InstrumentData,
                Resources.InstrumentDataDesc,
                TypeCategory.InstrumentData,
                paramBacup == null || paramBacup.Contains((uint)TypeCategory.InstrumentData), false,
                settingsCatLastBackupDefault, catRoot);
            // Both catInstrumentData and catAsciiExportScheduler were constructed with catRoot as
            // their last argument.
            catInstrumentData.AddSettings(new Settings_InstrumentDataBaseData(Resources.InstrumentData, !IsQuietMode));
            catInstrumentData.AddSettings(new Settings_ASCII(Resources.ASCII, !IsQuietMode));

            AppSettings.Add(catInstrumentData);

            var catAsciiExportScheduler = new SettingsCategory(Resources.ASCIIExportScheduler,
                Resources.ASCIIExportSchedulerDesc, TypeCategory.ASCIIExpScheduler,
                paramBacup == null || paramBacup.Contains((uint)TypeCategory.ASCIIExpScheduler), false,
                settingsCatLastBackupDefault, catRoot);
            catAsciiExportScheduler.AddSettings(new Settings_ASCIIExpScheduler(Resources.ASCIIExportScheduler,
                !IsQuietMode));
            AppSettings.Add(catAsciiExportScheduler);

            // Studies settings
            var catStudies = new SettingsCategory(
                Resources.Studies,
                Resources.StudiesDesc,
                TypeCategory.Studies,
                paramBacup == null || paramBacup.Contains((uint)TypeCategory.Studies), false,
                settingsCatLastBackupDefault);

            // The handler is subscribed first, so later selection changes also send the Studies
            // popup.
            catStudies.PropertyChanged += catStudies_PropertyChanged;
            // The handler is called once by hand with an IsSelected change, so a category that
            // starts selected sends the popup straight away in interactive mode. This happens
            // before the Settings_Studies item is added.
            catStudies_PropertyChanged(catStudies, new PropertyChangedEventArgs(Notify.GetPropertyName(() => catStudies.IsSelected)));
            catStudies.AddSettings(new Settings_Studies(Resources.Studies, !IsQuietMode));

            AppSettings.Add(catStudies);

            // Optist settings
            var catOPT = new SettingsCategory(
                Resources.OPTHistory,
                Resources.OPTHistoryDesc,
                TypeCategory.OPTHistory,
                paramBacup == null || paramBacup.Contains((uint)TypeCategory.OPTHistory), false,
                settingsCatLastBackupDefault);
            catOPT.AddSettings(new Settings_OPTHistory(Resources.OPTHistory, !IsQuietMode));

            AppSettings.Add(catOPT);

            // Private user data (passwords and user data)
            var catPrivateAuthenticationData = new SettingsCategory(
                Resources.PrivateData,
                Resources.PrivateDataDesc,
                TypeCategory.PrivateAuthenticationData,
                paramBacup == null
                    ? IsQuietMode
                    : paramBacup.Contains((uint)TypeCategory.PrivateAuthenticationData), false, null)
            {
                // IsTabParent keeps this category out of SelectedTotalWeight. It has no settings
                // items of its own, gets no last-backup list, and is passed as the last
                // constructor argument of the four categories that follow. With paramBacup null,
                // its selection follows IsQuietMode: off in the window, on for a command-line call
                // whose id array is null.
                IsTabParent = true
            };
            // The handler is subscribed after construction, so the starting selection does not
            // open the confirmation dialog; only later changes do.
            catPrivateAuthenticationData.PropertyChanged += catPrivateAuthenticationData_PropertyChanged;

            AppSettings.Add(catPrivateAuthenticationData);

            // Trading account on a financial server with passwords
            var catDataFeeds = new SettingsCategory(
                Resources.DataFeed,
                Resources.DataFeedDesc,
                TypeCategory.DataFeedSettings,
                paramBacup == null ? IsQuietMode : paramBacup.Contains((uint)TypeCategory.DataFeedSettings),
                false,
                null, catPrivateAuthenticationData);
            // Like the other categories under the private parent, this one gets null instead of
            // the last-backup list, and its starting selection follows IsQuietMode when paramBacup
            // is null.
            catDataFeeds.AddSettings(new Settings_DataFeeds(Resources.DataFeed, !IsQuietMode));

            AppSettings.Add(catDataFeeds);

            // Brokers settings with passwords
            var catBrokerProfile = new SettingsCategory(
                Resources.BrokerProfiles,
                Resources.BrokerProfilesDesc,
                TypeCategory.BrokerProfiles,
                paramBacup == null
                    ? IsQuietMode
                    : paramBacup.Contains((uint)TypeCategory.BrokerProfiles), false, null,
                catPrivateAuthenticationData);
            catBrokerProfile.AddSettings(new Settings_BrokerProfile(Resources.BrokerProfiles, !IsQuietMode));

            AppSettings.Add(catBrokerProfile);

            // E-mail alerts settings
            var catEmailAlerts = new SettingsCategory(
                Resources.EmailAlert,
                Resources.EmailAlertDesc,
                TypeCategory.EmailAlerts,
                paramBacup == null ? IsQuietMode : paramBacup.Contains((uint)TypeCategory.EmailAlerts),
                false,
                null, catPrivateAuthenticationData);
            catEmailAlerts.AddSettings(new Settings_EmailAlert(Resources.EmailAlert, !IsQuietMode));

            AppSettings.Add(catEmailAlerts);

            // AddOns settings files with passwords
            var catAddOns = new SettingsCategory(
                Resources.AddOns,
                Resources.AddOnsDesc,
                TypeCategory.AddOns,
                paramBacup == null ? IsQuietMode : paramBacup.Contains((uint)TypeCategory.AddOns), false,
                null, catPrivateAuthenticationData);
            catAddOns.AddSettings(new Settings_AddOns(Resources.AddOns, !IsQuietMode));

            AppSettings.Add(catAddOns);

            // CustomResolutions settings with passwords
            var catCustomResolutions = new SettingsCategory(
               Resources.CustomResolutions,
               Resources.CustomResolutionsDesc,
               TypeCategory.CustomResolutions,
               paramBacup == null || paramBacup.Contains((uint)TypeCategory.CustomResolutions), false,
               settingsCatLastBackupDefault);
            // This category follows the non-private rule: it is selected when paramBacup is null,
            // gets the last-backup list, and has no parent argument.
            catCustomResolutions.AddSettings(new Settings_CustomResolutions(Resources.CustomResolutions, !IsQuietMode));
            AppSettings.Add(catCustomResolutions);

            // If no previous backup the norm
            FilesPaths = new ObservableCollection<ISettingsCategory>();
            // Defaults are added only when no saved entry of any type was parsed and no folder
            // list was supplied. A window run whose saved UserPaths hold only application
            // categories therefore gets no Documents or Desktop entries. The scheduler-file
            // constructor never gets them either, because it always passes a non-null list.
            if (!settingsCatLastBackupDefault.Any() && userFolders == null)
            {
                var dictDirDefauld = new Dictionary<string, string>
                {
                    { Resources.MyDocuments, Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
                    { Resources.Desktop, Environment.GetFolderPath(Environment.SpecialFolder.Desktop) }
                };

                foreach (var dir in dictDirDefauld)
                {
                    // The default folders use the paramBacup rule for TypeCategory.Folder and get
                    // no last-backup list.
                    var catFolder = new SettingsCategory(dir.Key, Resources.InfoUserFolders,
                        TypeCategory.Folder, paramBacup == null || paramBacup.Contains((uint)TypeCategory.Folder), true,
                        null);

                    catFolder.AddSettings(new Settings_Folder(dir.Key, dir.Value, !IsQuietMode));

                    FilesPaths.Add(catFolder);
                }
            }

            // load all saved user paths
            if (userFolders != null)
                foreach (var path in userFolders)
                {
                    // Blank entries are skipped. The display name is the virtual name from
                    // HelperFiles when it is non-blank, otherwise the raw path, and every supplied
                    // folder starts selected.
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        var virtualName = HelperFiles.GetVirtualNameByPath(path);
                        var catFolder = new SettingsCategory(
                            string.IsNullOrWhiteSpace(virtualName) ? path : virtualName,
                            Resources.InfoUserFolders,
                            TypeCategory.Folder, true, true, null);

                        catFolder.AddSettings(new Settings_Folder(catFolder.Name, path, !IsQuietMode));
                        FilesPaths.Add(catFolder);
                    }
                }

            // load user paths from last the settings
            foreach (var item in settingsCatLastBackupDefault.Where(s => s.TypeCategory == (uint)TypeCategory.Folder))
            {
                // Saved Folder entries keep their stored name and IsSelected value; entries with a
                // blank path are ignored.
                if (!string.IsNullOrWhiteSpace(item.Path))
                {
                    var catFolder = new SettingsCategory(item.Name,
                        Resources.InfoUserFolders,
                        TypeCategory.Folder,
                        item.IsSelected, true, settingsCatLastBackupDefault);
                    catFolder.AddSettings(new Settings_Folder(item.Name, item.Path, !IsQuietMode));
                    FilesPaths.Add(catFolder);
                }
            }

            // One handler on every category keeps SelectedTotalWeight and IsEnabledBackup current.
            // Folders added later by AddNewPathCommand subscribe one by one, and DeleteUserPath
            // and Dispose unsubscribe.
            foreach (var item in AppSettings.Union(FilesPaths))
                item.PropertyChanged += ISettingsCategory_PropertyChanged;


            App.TraceJobDebug("Backup model initialized");

            // job scheduler
            if (!IsQuietMode)
            {
                // Only window mode builds a scheduler. When it reports no job scheduler, the
                // instance is dropped and BackupSchedulerVM is left null, so NewTaskCommand and
                // SelectTaskCommand cannot execute.
                BackupSchedulerVM = new BackupSchedulerVM();
                IsJobScheduler = BackupSchedulerVM.IsJobScheduler;
                if (IsJobScheduler)
                    OnPropertyChanged(() => BackupSchedulerVM);
                else
                    BackupSchedulerVM = null;
            }
        }

        /// <summary>
        /// Modify intancies when changed property setting category user settings
        /// </summary>
        private void catPrivateAuthenticationData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var cat = sender as SettingsCategory;
            if (cat != null && e.PropertyName == Notify.GetPropertyName(() => cat.IsSelected))
            {
                // The question is asked only when the category becomes selected and has not been
                // skipped; deselecting never prompts.
                if (cat.IsSelected == true && !Backup_IsSkippedPersonalInfoQuestion)
                {
                    // NoSession is passed as the default result of the dialog.
                    switch (CustomMessageBox.Show(Resources.PersonalInfoQuestion, TitleBackup,
                        CustomMessageBoxButtons.YesNoYesnowhenotherundosession,
                        CustomMessageBoxImage.Question, CustomMessageBoxResult.NoSession, Application.Current.MainWindow))
                    {
                        // YesAlways keeps the selection and stops the question from being asked
                        // again.
                        case CustomMessageBoxResult.YesAlways:
                            Backup_IsSkippedPersonalInfoQuestion = true;
                            break;

                        // Setting IsSelected to false raises this handler again, which then does
                        // nothing because the category is no longer selected.
                        case CustomMessageBoxResult.NoSession:
                            cat.IsSelected = false;
                            break;

                        // Undo both deselects and stops future questions. Any answer not listed
                        // here leaves the category selected.
                        case CustomMessageBoxResult.Undo:
                            Backup_IsSkippedPersonalInfoQuestion = true;
                            cat.IsSelected = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Modify intancies when changed property setting category Studies
        /// </summary>
        private void catStudies_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var cat = sender as SettingsCategory;
            // Changes to other categories and to other properties are ignored.
            if (cat != null && cat.TypeCategory == TypeCategory.Studies && e.PropertyName == Notify.GetPropertyName(() => cat.IsSelected))
            {
                // The popup is sent only in interactive mode, only when the lower-case product
                // name does not contain "net", and only when no earlier popup is pending. A
                // non-null MessageStudies marks a pending popup.
                if (cat.IsSelected == true && !IsQuietMode && !ProductPathInfo.ProductPathInfo.ProductName.ToLowerInvariant().Contains("net") && MessageStudies is null)
                {
                    MessageStudies = new MessageCallBack();
                    MessageStudies.EventActivate += (se, ev) =>
                    {
                        // Activating the message clears the marker through syncContext.Post, so a
                        // later selection can send a new popup.
                        syncContext.Post(__ => MessageStudies = null, null);
                    };

                    MessageCenterClient.SendMessageService(MessageType.Popup, TitleBackup, Resources.StudiesRONotBacked, null, null, MessageStudies);
                }
            }
        }

        #endregion [initialize class]

        #region Commands

        /// <summary>
        /// Get command add new user path to backup
        /// </summary>
        public ICommand AddNewPathCommand
        {
            get
            {
                // The command parameter is the window that owns the folder dialog; nothing happens
                // when the dialog returns false.
                return new BaseCommand(win =>
                {
                    var path = string.Empty;

                    if (HelperFiles.GetPathDialog(ref path, win as Window))
                    {
                        var virtualName = HelperFiles.GetVirtualNameByPath(path);
                        var catFolder = new SettingsCategory(
                            string.IsNullOrWhiteSpace(virtualName) ? path : virtualName,
                            Resources.InfoUserFolders,
                            TypeCategory.Folder, true, true, null);
                        // The folder item is given true here, which equals !IsQuietMode for a
                        // model built for the window.
                        catFolder.AddSettings(new Settings_Folder(catFolder.Name, path, true)); //custom dir name
                        // result decides whether catFolder is kept. The checks below take the
                        // first LSettings item of every FilesPaths entry as a Settings_Folder, so
                        // each entry needs at least one.
                        var result = true;
                        // verify path
                        if (FilesPaths.Any(s => s.Compare(catFolder)))
                        {
                            // Compare matched a folder that is already listed, so the new entry is
                            // rejected.
                            System.Windows.Forms.MessageBox.Show(
                                $"{Properties.Resources.MsgDirectoryUsed} \"{path}\"",
                                TitleBackup, System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Exclamation);
                            result = false;
                        }
                        else if (FilesPaths.Where(s =>
                                ((Settings_Folder)s.LSettings.First()).PathFiles.Contains(path) &&
                                ((Settings_Folder)s.LSettings.First()).PathFiles
                                .Substring(path.Length - 1)
                                .Split('\\').Length > 1).Any
                        ())
                        {
                            // This branch finds listed folders nested below the new path. The test
                            // keeps the last character of the new path and splits the rest of the
                            // stored path on backslashes. For new C:\Data and stored C:\Data\Sub,
                            // Substring(6) is a\Sub, which has two parts and matches; stored
                            // C:\DataX gives aX, one part, and does not match.
                            var sb = new StringBuilder();
                            sb.AppendLine($"{Properties.Resources.MsgDirectoryUsed}\r");
                            foreach (var item in FilesPaths.Where(s =>
                                ((Settings_Folder)s.LSettings.First()).PathFiles.Contains(path) &&
                                ((Settings_Folder)s.LSettings.First()).PathFiles
                                .Substring(path.Length - 1)
                                .Split('\\').Length > 1))
                            {
                                // Each nested folder is listed as "Name: path" when its display
                                // name differs from its path, otherwise as the path alone.
                                sb.AppendLine(
                                    $"\t - {(item.Name != ((Settings_Folder)item.LSettings.First()).PathFiles ? $"{item.Name}: {((Settings_Folder)item.LSettings.First()).PathFiles}" : ((Settings_Folder)item.LSettings.First()).PathFiles)}\r");
                            }

                            sb.AppendLine(Properties.Resources.MsgDirectoryReplaceQuestion);
                            if (System.Windows.Forms.MessageBox.Show(sb.ToString(), TitleBackup,
                                    System.Windows.Forms.MessageBoxButtons.YesNo,
                                    System.Windows.Forms.MessageBoxIcon.Question) ==
                                System.Windows.Forms.DialogResult.Yes)
                            {
                                // On Yes the nested folders are replaced. The query runs again
                                // after every DeleteUserPath, because removing items from
                                // FilesPaths while enumerating it would throw.
                                while (FilesPaths.Where(s =>
                                        ((Settings_Folder)s.LSettings.First()).PathFiles.Contains(path) &&
                                        ((Settings_Folder)s.LSettings.First()).PathFiles
                                        .Substring(path.Length - 1)
                                        .Split('\\').Length > 1).Any
                                ())
                                    DeleteUserPath(FilesPaths.Where(s =>
                                            ((Settings_Folder)s.LSettings.First()).PathFiles.Contains(path) &&
                                            ((Settings_Folder)s.LSettings.First()).PathFiles
                                            .Substring(path.Length - 1)
                                            .Split('\\').Length > 1)
                                        .First());
                            }
                            else
                                result = false;
                        }
                        else if (FilesPaths.Where(s =>
                                path.Contains(((Settings_Folder)s.LSettings.First()).PathFiles) &&
                                path.Substring(((Settings_Folder)s.LSettings.First()).PathFiles.Length - 1).Split('\\')
                                    .Length > 1).Any
                        ())
                        {
                            // Reverse case: the new path lies below a listed folder, for example
                            // new C:\Data\Sub with stored C:\Data. The message names the first
                            // listed folder whose path occurs in the new path.
                            System.Windows.Forms.MessageBox.Show(
                                $"{Properties.Resources.MsgDirectoryContained} \"{FilesPaths.Where(s => path.Contains(((Settings_Folder)s.LSettings.First()).PathFiles)).First().Name}\"",
                                TitleBackup, System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Exclamation);
                            result = false;
                        }

                        // Accepted folders are subscribed before they are added, so their
                        // selection reaches the totals; rejected ones are disposed.
                        if (result)
                        {
                            catFolder.PropertyChanged += ISettingsCategory_PropertyChanged;
                            FilesPaths.Add(catFolder);
                        }
                        else
                            catFolder.Dispose();

                        // This is raised after every dialog that returned a path, whether or not
                        // the folder was kept.
                        OnPropertyChanged(() => IsEnabledBackup);
                    }
                });
            }
        }

        /// <summary>
        /// Get command delete user to backup
        /// </summary>
        public ICommand DeleteUserPathCommand
        {
            // The command parameter must be the ISettingsCategory to remove.
            get { return new BaseCommand(x => DeleteUserPath(x as ISettingsCategory)); }
        }

        /// <summary>
        /// Get command handler backup button clicked
        /// </summary>
        public ICommand BackupGoCommand
        {
            // No file name is passed, so DoBackup gets BackupFilePath with a null name. The
            // parameter is the window that owns the user-name warning.
            get { return new BaseCommand(x => BackupGo(null, x as Window)); }
        }

        /// <summary>
        /// Get command handler select path backup button clicked
        /// </summary>
        public ICommand SelectBackupFilePathCommand
        {
            get
            {
                return new BaseCommand(win =>
                {
                    // The dialog opens on the current destination, and a newly chosen one is saved
                    // at once through the BackupFilePath setter.
                    var path = BackupFilePath;
                    if (HelperFiles.GetPathDialog(ref path, win as Window))
                        BackupFilePath = path;
                });
            }
        }

        /// <summary>
        /// Command add task scheduler
        /// </summary>
        public ICommand NewTaskCommand
        {
            get
            {
                // CanExecute guards against the null scheduler that init leaves when no job
                // scheduler exists.
                return new BaseCommand(
                    wnd =>
                    {
                        // The scheduler model creates a task and selects it; if
                        // SelectedTaskSceduler is still null afterwards, no window is shown.
                        BackupSchedulerVM.NewTaskCommand.Execute(null);
                        if (BackupSchedulerVM.SelectedTaskSceduler != null)
                        {
                            // The task is edited in a modal BackupSchedulerWindow: a true result
                            // saves it, and any other close cancels it.
                            if (new BackupSchedulerWindow
                            {
                                DataContext = BackupSchedulerVM.SelectedTaskSceduler,
                                Owner = wnd as Window
                            }.ShowDialog() == true)
                                BackupSchedulerVM.SaveSchedulerCommand.Execute(null);
                            else
                                BackupSchedulerVM.CancelTaskCommand.Execute(null);
                        }
                    }, () => BackupSchedulerVM != null && BackupSchedulerVM.NewTaskCommand.CanExecute(null));
            }
        }

        /// <summary>
        /// Command select task scheduler
        /// </summary>
        public ICommand SelectTaskCommand
        {
            get
            {
                // CanExecute requires a scheduler with at least one task.
                return new BaseCommand(
                    obj =>
                    {
                        // The parameter must be a sequence holding at most one TaskNotify and at
                        // most one Window, since SingleOrDefault throws when either appears twice.
                        if (obj is IEnumerable<object> prms)
                        {
                            var task = prms.SingleOrDefault(o => o is TaskNotify);
                            var wnd = prms.SingleOrDefault(o => o is Window);
                            // Without a task nothing happens; a missing window only leaves the
                            // dialog without an owner.
                            if (task != null && BackupSchedulerVM != null)
                            {
                                BackupSchedulerVM.SelectTaskCommand.Execute(task);
                                if (new BackupSchedulerWindow
                                {
                                    DataContext = BackupSchedulerVM.SelectedTaskSceduler,
                                    Owner = wnd as Window
                                }.ShowDialog() == true)
                                    BackupSchedulerVM.SaveSchedulerCommand.Execute(null);
                                else
                                    BackupSchedulerVM.CancelTaskCommand.Execute(null);
                            }
                        }
                    }, () => BackupSchedulerVM != null && BackupSchedulerVM.TasksScheduler.Any());
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Initializes the backup
        /// </summary>
        private void BackupGo(string fileName, Window wnd = null)
        {
            App.TraceJobDebug("Start Backup progress");
            BackupProgressWindowViewModel progress = null;
            if (!IsQuietMode)
            {
                // Does not skip the warning message.
                if (!Backup_IsSkippedMessageForUserName)
                {
                    // that's great moment for get the user name,
                    // because he was create the task in the task scheduler
                    // and need verify with the current user name
                    var userName = string.Empty;
                    // The warning appears only when GetUserCurrentTerminal succeeds and the
                    // terminal user name does not contain Environment.UserName.
                    if (HelperProcess.GetUserCurrentTerminal(out userName) && !userName.Contains(Environment.UserName))
                    {
                        // Yes is the default. Any answer except Cancel continues the backup; only
                        // No sets the skip flag, and any other answer, Yes included, resets it to
                        // false.
                        var res = CustomMessageBox.Show(
                            string.Format(Resources.MsgBackupUser, Environment.UserName),
                            TitleBackup,
                            CustomMessageBoxButtons.YesnocancelCancel,
                            CustomMessageBoxImage.Warning,
                            CustomMessageBoxResult.Yes,
                            wnd);

                        // Next times skip this messages
                        Backup_IsSkippedMessageForUserName = CustomMessageBoxResult.No == res;

                        // Cancel backup
                        if (res == CustomMessageBoxResult.Cancel)
                            return;
                    }
                }

                // Don't change this order
                var dlgResult = new ProgressWindow { Owner = Window };
                // Order matters: the view model takes the window when it is built, DataContext
                // must be set before Show so the window binds to it, and Show is modeless, so
                // control reaches DoBackup with the window already open. The owner is the model's
                // own Window, not wnd.
                progress = new BackupProgressWindowViewModel(dlgResult,
                    AppSettings.Union(FilesPaths));
                dlgResult.DataContext = progress;

                dlgResult.Show();
            }
            else
                progress = new BackupProgressWindowViewModel(null,
                    AppSettings.Union(FilesPaths));

            // Launched backup
            progress.DoBackup(BackupFilePath, fileName);

            App.TraceJobDebug("Backup progress launched");
        }

        /// <summary>
        /// Delete user path
        /// </summary>
        /// <param name="catSettings"></param>
        private void DeleteUserPath(ISettingsCategory catSettings)
        {
            // Unsubscribing first keeps Dispose and the removal from reaching
            // ISettingsCategory_PropertyChanged, so SelectedTotalWeight is raised by hand
            // afterwards.
            catSettings.PropertyChanged -= ISettingsCategory_PropertyChanged;
            catSettings.Dispose();
            FilesPaths.Remove(catSettings);
            OnPropertyChanged(() => SelectedTotalWeight);
        }

        #endregion Methods

        #region [Dispose]
        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // Collect the custom user paths
            #region LastBackup

            if (Settings.UserPaths == null)
                Settings.UserPaths = new System.Collections.Specialized.StringCollection();
            else
                Settings.UserPaths.Clear();



            // Each category is serialized with GetSettingsByFormat before it is unsubscribed,
            // disposed and removed, AppSettings first and then FilesPaths. init parses this list
            // back with SettingsCategory.GetSettingsByFormat on the next window run.
            while (AppSettings.Any())
            {
                Settings.UserPaths.Add(AppSettings.First().GetSettingsByFormat());
                AppSettings.First().PropertyChanged -= ISettingsCategory_PropertyChanged;
                AppSettings.First().Dispose();
                AppSettings.Remove(AppSettings.First());
            }

            while (FilesPaths.Any())
            {
                Settings.UserPaths.Add(FilesPaths.First().GetSettingsByFormat());
                FilesPaths.First().PropertyChanged -= ISettingsCategory_PropertyChanged;
                FilesPaths.First().Dispose();
                FilesPaths.Remove(FilesPaths.First());
            }

            // In quiet mode UserPaths is rebuilt in memory, but this method saves neither the
            // settings nor the registry flags.
            if (!IsQuietMode)
            {
                Settings.Save();
                RegHelpers.SaveRegistryString(SettingsManager.RegMain, nameof(Backup_IsExpanded),
                    Backup_IsExpanded.ToString());
                RegHelpers.SaveRegistryString(SettingsManager.RegMain, nameof(Backup_IsSkippedPersonalInfoQuestion),
                    Backup_IsSkippedPersonalInfoQuestion.ToString());
                RegHelpers.SaveRegistryString(SettingsManager.RegMain, nameof(Backup_IsSkippedMessageForUserName),
                    Backup_IsSkippedMessageForUserName.ToString());
            }
            #endregion LastBackup

            // BackupSchedulerVM is null in quiet mode and whenever no job scheduler exists.
            if (BackupSchedulerVM != null)
                BackupSchedulerVM.Dispose();
        }

        #endregion [Dispose]

        #region [Private Methods]

        private void ISettingsCategory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as ISettingsCategory;
            // Only Weight and IsSelected changes matter. For example, selecting a folder of weight
            // 3 next to selected categories of weights 2 and 5 moves SelectedTotalWeight from 7 to
            // 10, and IsEnabledBackup turns true as soon as any category is selected.
            if (item != null && (e.PropertyName == Notify.GetPropertyName(() => item.Weight) ||
                                 e.PropertyName == Notify.GetPropertyName(() => item.IsSelected)))
            {
                OnPropertyChanged(() => SelectedTotalWeight);
                OnPropertyChanged(() => IsEnabledBackup);
            }
        }

        #endregion [Private Methods]
    }
}
