/*
 * Wraps a scheduler Task as a bindable view model that exposes its schedule fields with change
 * notification. It also holds the backup options: destination folder, number of copies, selected
 * application-setting categories and user folders. Those options are stored in a per-task ".schd"
 * text file named after the task. One constructor builds a fresh daily task with today's items
 * preselected; the other loads an existing Task, copies its selection flags onto freshly built
 * lists and reads its ".schd" file. SaveTask writes the file first and hands the task to the task
 * service only when the file on disk then matches the current state. IsSavePossibly is re-raised
 * from collection and category change handlers so bound controls follow the user's selections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TaskSchedulerLib;
using TaskSchedulerLib.Model;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using System.Collections.ObjectModel;
using UserDataBackup.Models.Scheduler;
using UserDataBackup.ViewModels;
using OBRITIA;
using OBRITIA.Settings;
using System.Collections.Specialized;
using BrineLia;
using System.ComponentModel;
using ProductPathInfo;

namespace UserDataBackup.Models
{
    public class TaskNotify : BaseViewModel, ITaskScheduler
    {
        #region fields

        private string _oldName = string.Empty;

        /// <summary>
        /// Path.Combine with a single argument returns that argument, so the default destination is
        /// the user's Personal folder.
        /// </summary>
        private string _pathBackup = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.Personal));

        /// <summary>
        /// A new task keeps one backup copy until the settings file or the user says otherwise.
        /// </summary>
        private int _countCopies = 1;
        /// <summary>
        /// Settings count as valid until a caller sets this flag to false; it feeds IsSavePossibly.
        /// </summary>
        private bool _isSettingsValidate = true;

        #endregion //fields

        #region properties

        /// <summary>
        /// Main task
        /// </summary>
        private Task _task { get; set; }

        /// <summary>
        /// Type scheduler task
        /// </summary>
        public TypeScheduler TypeScheduler
        {
            get { return _task.TypeScheduler; }
            set
            {
                _task.TypeScheduler = value;
                OnPropertyChanged(() => TypeScheduler);
            }
        }

        /// <summary>
        /// Type month on scheduler
        /// </summary>
        public TypeMonthScheduler TypeMonthScheduler
        {
            get { return _task.TypeMonthScheduler; }
            set
            {
                _task.TypeMonthScheduler = value;
                OnPropertyChanged(() => TypeMonthScheduler);
            }
        }

        /// <summary>
        /// Name task
        /// </summary>
        public string Name
        {
            get { return _task.Name; }
            set
            {
                _task.Name = value;
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// All existing names 
        /// </summary>
        public IEnumerable<string> TaskNamesExisting
        {
            get
            {
                // Lazily evaluated on every enumeration against the current task list; this
                // instance is excluded by reference, so its own name never counts as a clash.
                return ViewModel.TasksScheduler
                    .Where(t => t != this)
                    .Select(t => t.Name);
            }
        }

        /// <summary>
        /// Start DateTime
        /// </summary>
        public DateTime StartTime
        {
            get { return _task.StartTime; }
            set
            {
                // Values later than MaxDate are ignored, but notification still fires, so bindings
                // re-read the unchanged start time.
                if (value <= MaxDate)
                {
                    _task.StartTime = value;
                }
                OnPropertyChanged(() => StartTime);
            }
        }
        
        /// <summary>
        /// DateTime synchronize timezone
        /// </summary>
        public bool IsSynchronizeTimeZone
        {
            get { return _task.IsSynchronizeTimeZone; }
            set
            {
                _task.IsSynchronizeTimeZone = value;
                OnPropertyChanged(() => IsSynchronizeTimeZone);
            }
        }

        public DateTime MaxDate
        {
            get
            {
                // A new value is built on each read; StartTime compares against it to reject later
                // dates.
                return new DateTime(9998, 12, 30, 23, 59, 59);
            }
        }

        /// <summary>
        /// Path backup
        /// </summary>
        public string PathBackup
        {
            get { return _pathBackup; }
            set
            {
                _pathBackup = value;
                OnPropertyChanged(() => PathBackup);
            }
        }

        /// <summary>
        /// Backup quantity copies
        /// </summary>
        public int CountCopies
        {
            get { return _countCopies; }
            set
            {
                _countCopies = value;
                OnPropertyChanged(() => CountCopies);
            }
        }

        /// <summary>
        /// Application settings
        /// </summary>
        public ObservableCollection<ISettingsCategory> AppSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Files and folders paths
        /// </summary>
        public ObservableCollection<ISettingsCategory> FilesPaths
        {
            get;
            set;
        }

        /// <summary>
        /// Does AppSettings or FilesPaths have a selected entry?
        /// </summary>
        public bool IsSettingsCategoryAny
        {
            get
            {
                // Union merges both collections, and only entries whose nullable IsSelected is
                // true count. For example, one folder with IsSelected true makes this true, while
                // entries that are all false or null make it false. Either collection being null
                // also makes it false.
                return AppSettings != null && FilesPaths != null
                    && AppSettings.Union(FilesPaths).Any(s => s.IsSelected != null && s.IsSelected.Value);
            }
        }

        /// <summary>
        /// Repeat - how many weeks or months
        /// </summary>
        public short CountRecur
        {
            get { return _task.CountRecur; }
            set
            {
                _task.CountRecur = value;
                OnPropertyChanged(() => CountRecur);
                // Also notifies IsSavePossibly whenever the recurrence count changes.
                OnPropertyChanged(() => IsSavePossibly);
            }
        }

        /// <summary>
        /// Days select
        /// </summary>
        public IEnumerable<IDaySelect> DaysSelect
        {
            get { return _task.DaysSelect; }
            set
            {
                _task.DaysSelect = value;
                OnPropertyChanged(() => DaysSelect);
            }
        }

        /// <summary>
        /// Months select
        /// </summary>
        public IEnumerable<IMonthSelect> MonthSelect
        {
            get { return _task.MonthSelect; }
            set
            {
                _task.MonthSelect = value;
                OnPropertyChanged(() => MonthSelect);
            }
        }

        /// <summary>
        /// Day select a month
        /// </summary>
        public IEnumerable<IDayNumSelect> DaysNumSelect
        {
            get { return _task.DaysNumSelect; }
            set
            {
                _task.DaysNumSelect = value;
                OnPropertyChanged(() => DaysNumSelect);
            }
        }

        /// <summary>
        /// Days select a week
        /// </summary>
        public IEnumerable<IDaysOnWeekSelect> DaysOnWeekSelect
        {
            get { return _task.DaysOnWeekSelect; }
            set
            {
                _task.DaysOnWeekSelect = value;
                OnPropertyChanged(() => DaysOnWeekSelect);
            }
        }

        /// <summary>
        /// Task enable a run
        /// </summary>
        public bool IsEnabled
        {
            get { return _task.IsEnabled; }
            set
            {
                _task.IsEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// Is Saved
        /// </summary>
        public bool IsSaved
        {
            get
            {
                // The task counts as saved only when both checks pass: the ".schd" file text
                // equals the current serialization, and the task service returns a task under Name
                // that Compare finds equal.
                bool res = false;
                if (CompareOnFileSettings())
                {
                    res = true;
                }
                if (res)
                {
                    // Reached only when the file matches; a missing file or a missing task both
                    // leave the result false.
                    var task = ViewModel.TaskService.GetTask(Name);
                    if (task != null)
                    {
                        res = Compare(task);
                    }
                    else
                    {
                        res = false;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Are all User's settings valid?
        /// </summary>
        public bool IsSettingsValidate
        {
            get { return _isSettingsValidate; }
            set
            {
                _isSettingsValidate = value;
                OnPropertyChanged(() => IsSettingsValidate);
                // IsSavePossibly depends on this flag, so bindings on it are refreshed too.
                OnPropertyChanged(() => IsSavePossibly);
            }
        }

        /// <summary>
        /// May the record in the file?
        /// </summary>
        public bool IsSavePossibly
        {
            get
            {
                // Saving needs valid settings and at least one selected category or folder.
                return IsSettingsValidate && IsSettingsCategoryAny;
            }
        }

        /// <summary>
        /// Path executable
        /// </summary>
        public string ExecutionPath
        {
            get
            {
                // Recomputed and written into the task on every read; the setter discards assigned
                // values, so the executable path always comes from the product folder.
                _task.ExecutionPath = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "UserDataBackup.exe");
                return _task.ExecutionPath;
            }
            set { }
        }

        /// <summary>
        /// Settings file Name 
        /// </summary>
        public string FileSettings
        {
            // Derived from Name on each read, so renaming the task changes which file is read,
            // written and compared.
            get { return GetFileNameSettings(Name); }
        }

        /// <summary>
        /// Defines arguments parsed ExecutionPath
        /// </summary>
        public string ExecutionArguments
        {
            get
            {
                // Wraps the settings file path in quotes after the switch; for a task named
                // "Nightly" this yields /schd:"<default folder>\Nightly.schd". Like ExecutionPath,
                // it is rewritten into the task on every read.
                _task.ExecutionArguments = string.Format("/schd:\"{0}\"", FileSettings);
                return _task.ExecutionArguments;
            }
            set { }
        }

        /// <summary>
        /// VM Backup scheduler
        /// </summary>
        private BackupSchedulerVM ViewModel { get; set; }
        
        #endregion

        #region ctor

        /// <summary>
        /// new TaskNotify
        /// </summary>
        /// <param name="name">name task</param>
        /// <param name="viewModel">viewmodel's main window</param>
        public TaskNotify(string name, BackupSchedulerVM viewModel)
            : base(null)
        {
            // The task must exist before the property setters below run, because each one writes
            // through to it.
            _task = new Task();
            TypeScheduler = TypeScheduler.Daily;
            TypeMonthScheduler = TypeMonthScheduler.Days;
            // Starts at the current moment, which is well below MaxDate, so the setter accepts it.
            StartTime = DateTime.Now;
            Name = name;
            ViewModel = viewModel;
            CountRecur = 1;

            // Builds the selection lists with today's day, weekday and month preselected, then
            // creates the category collections.
            InitHelper();
        }

        /// <summary>
        /// new TaskNotify
        /// </summary>
        /// <param name="task">main task</param>
        /// <param name="viewModel">viewmodel's main window</param>
        public TaskNotify(Task task, BackupSchedulerVM viewModel)
            : base(null)
        {
            // The incoming task is used directly, not copied, so later edits through this wrapper
            // change it.
            _task = task;
            ViewModel = viewModel;

            // The current selections are snapshotted into arrays first because InitHelper replaces
            // DaysSelect and the other lists on the task itself; without the snapshot the loaded
            // selections would be lost.
            IDaySelect[] daysSelect = null;
            if (_task.DaysSelect != null)
            {
                daysSelect = _task.DaysSelect.ToArray();
            }
            IDaysOnWeekSelect[] daysOnWeekSelect = null;
            if (_task.DaysOnWeekSelect != null)
            {
                daysOnWeekSelect = _task.DaysOnWeekSelect.ToArray();
            }
            IMonthSelect[] monthSelect = null;
            if (_task.MonthSelect != null)
            {
                monthSelect = _task.MonthSelect.ToArray();
            }
            IDayNumSelect[] daysNumSelect = null;
            if (_task.DaysNumSelect != null)
            {
                daysNumSelect = _task.DaysNumSelect.ToArray();
            }

            // init settings
            InitHelper();

            // set data
            if (daysSelect != null)
            {
                // Copies each saved flag onto the freshly built item of the same type; saved items
                // with no matching type are dropped.
                foreach (var item in daysSelect)
                {
                    foreach (var thisItem in DaysSelect)
                    {
                        if (thisItem.TypeDays == item.TypeDays)
                        {
                            thisItem.IsSelect = item.IsSelect;
                            break;
                        }
                    }
                }
            }
            if (daysOnWeekSelect != null)
            {
                foreach (var item in daysOnWeekSelect)
                {
                    foreach (var thisItem in DaysOnWeekSelect)
                    {
                        if (thisItem.TypeDaysOnWeek == item.TypeDaysOnWeek)
                        {
                            thisItem.IsSelect = item.IsSelect;
                            break;
                        }
                    }
                }
            }
            if (monthSelect != null)
            {
                foreach (var item in monthSelect)
                {
                    foreach (var thisItem in MonthSelect)
                    {
                        if (thisItem.TypeMonth == item.TypeMonth)
                        {
                            thisItem.IsSelect = item.IsSelect;
                            break;
                        }
                    }
                }
            }
            if (daysNumSelect != null)
            {
                foreach (var item in daysNumSelect)
                {
                    foreach (var thisItem in DaysNumSelect)
                    {
                        if (thisItem.TypeDaysNum == item.TypeDaysNum)
                        {
                            thisItem.IsSelect = item.IsSelect;
                            break;
                        }
                    }
                }
            }
            string pathBackup;
            int countCopies;
            SettingsCategoryHelper[] settingsBackup;
            SettingsCategoryHelper[] userFoldersBackup;
            // The saved options are applied only if every required section of the file was valid;
            // any failure leaves the defaults and skips the user folders as well.
            if (ReadSchedulerFileSettings(
                FileSettings, out pathBackup, out countCopies, out settingsBackup,
                out userFoldersBackup))
            {
                PathBackup = pathBackup;
                CountCopies = countCopies;
                if (settingsBackup != null && settingsBackup.Any())
                {
                    foreach (var sItem in settingsBackup)
                    {
                        // Matches on the category type compared as uint. SingleOrDefault would
                        // throw if two application categories shared a type, so InitHelper keeps
                        // them unique.
                        var info = AppSettings.SingleOrDefault(s => (uint)s.TypeCategory == sItem.TypeCategory);
                        if (info != null)
                        {
                            info.IsSelected = sItem.IsSelected;
                        }
                    }
                    foreach (var item in AppSettings)
                    {
                        // Categories the file does not mention are deselected, so the loaded state
                        // matches the file rather than the constructor defaults.
                        if (!settingsBackup.Select(sb => sb.TypeCategory).Contains((uint)item.TypeCategory))
                        {
                            item.IsSelected = false;
                        }
                    }
                }
                if (userFoldersBackup != null)
                {
                    foreach (var item in userFoldersBackup)
                    {
                        // A blank saved name falls back to the folder path. Adding the category to
                        // FilesPaths subscribes its PropertyChanged through the collection
                        // handler.
                        var settingsCategory = new SettingsCategory(
                                string.IsNullOrWhiteSpace(item.Name) ? item.Path : item.Name,
                                Properties.Resources.InfoUserFolders,
                                TypeCategory.Folder,
                                item.IsSelected,
                                true);
                        settingsCategory.AddSettings(
                            new Settings_Folder(
                                name: settingsCategory.Name,
                                pathFiles: item.Path,
                                isCalcWeight: true));
                        FilesPaths.Add(settingsCategory);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a ".schd" file into its parts and returns true only if the path, copies and stype
        /// sections are all valid. The out values are filled even on failure, using defaults where
        /// a section was bad, so callers can use them either way. The susertype section is optional
        /// and never turns the result false.
        /// </summary>
        public static bool ReadSchedulerFileSettings(string fileName,
            out string pathBackup, out int countCopies,
            out SettingsCategoryHelper[] settingsBackup,
            out SettingsCategoryHelper[] userFoldersBackup)
        {
            if (File.Exists(fileName))
            {
                bool res = true;
                var content = File.ReadAllText(fileName);
                // Lines are written with AppendLine, so CRLF is collapsed to CR before splitting;
                // a trailing empty entry does no harm because it matches no key.
                var values = content
                    .Replace("\r\n", "\r")
                    .Split('\r');
                // path section
                var args = GetValuesByKey("path:", values);
                // Several path lines may be present; the first one that names an existing
                // directory wins. If the saved folder was deleted, Personal is used and the result
                // becomes false.
                var firstExistedPath = args.Where(v => Directory.Exists(v)).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(firstExistedPath))
                {
                    pathBackup = firstExistedPath;
                }
                else
                {
                    pathBackup = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    res = false;
                }
                // copies section
                args = GetValuesByKey("copies:", values);
                int copies = -1;
                // Only the first copies value is read, and it must parse to a positive integer;
                // "0", "-2" or "abc" fall back to 1 and a false result.
                if (args.Any()
                    && int.TryParse(args.First(), out copies)
                    && copies > 0)
                {
                    countCopies = copies;
                }
                else
                {
                    countCopies = 1;
                    res = false;
                }
                // settings backup criteria
                args = GetValuesByKey("stype:", values);
                if (args.Any())
                {
                    List<SettingsCategoryHelper> _list = new List<SettingsCategoryHelper>();
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Entries that fail to parse come back as null and are skipped, so a file
                        // of only bad stype lines yields an empty array while still returning
                        // true.
                        var _item = SettingsCategory.GetSettingsByFormat(args[i]);
                        if (_item != null)
                        {
                            _list.Add(_item);
                        }
                    }
                    settingsBackup = _list.ToArray();
                }
                else
                {
                    settingsBackup = null;
                    res = false;
                }
                // user folders backup criteria
                args = GetValuesByKey("susertype:", values);
                if (args.Any())
                {
                    List<SettingsCategoryHelper> _list = new List<SettingsCategoryHelper>();
                    foreach (var item in args)
                    {
                        var _item = SettingsCategory.GetSettingsByFormat(item); 
                        if (_item != null)
                        {
                            _list.Add(_item);
                        }
                    }
                    userFoldersBackup = _list.ToArray();
                }
                else
                {
                    userFoldersBackup = null;
                }
                return res;
            }
            // A missing file yields the same defaults as a fresh task and a false result.
            pathBackup = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            countCopies = 1;
            settingsBackup = null;
            userFoldersBackup = null;
            return false;
        }

        /// <summary>
        /// Builds one selectable item per enum value for days, weekdays, months and day numbers,
        /// preselecting the one matching the current date. It then creates the two category
        /// collections with change tracking and fills the application categories. The constructors
        /// rely on it replacing all of these lists.
        /// </summary>
        private void InitHelper()
        {
            // days
            List<DaySelectNotify> days = new List<DaySelectNotify>();
            foreach (TypeDays item in Enum.GetValues(typeof(TypeDays)))
            {
                DaySelectNotify dsItem = new DaySelectNotify(
                    item,
                    item == DaySelectNotify.GetTypeDaysByDayOfWeek(DateTime.Now.DayOfWeek));
                days.Add(dsItem);
            }
            DaysSelect = days;

            // days on week
            List<DaysOnWeekSelectNotify> daysOnWeek = new List<DaysOnWeekSelectNotify>();
            foreach (TypeDaysOnWeek item in Enum.GetValues(typeof(TypeDaysOnWeek)))
            {
                // Last is skipped here and appended after the loop, so it always ends the list
                // unselected whatever its position in the enum.
                if (item != TypeDaysOnWeek.Last)
                {
                    DaysOnWeekSelectNotify dsItem = new DaysOnWeekSelectNotify(
                        item,
                        item == DaysOnWeekSelectNotify.GetTypeDaysOnWeekByIndex(
                        	DaysOnWeekSelectNotify.GetDaysOnWeekIndexByDate(DateTime.Now)));

                    daysOnWeek.Add(dsItem);
                }
            }

            DaysOnWeekSelectNotify dowsItem_null = new DaysOnWeekSelectNotify(TypeDaysOnWeek.Last, false);
            daysOnWeek.Add(dowsItem_null);

            DaysOnWeekSelect = daysOnWeek;

            // months
            List<MonthSelectNotify> months = new List<MonthSelectNotify>();
            foreach (TypeMonth item in Enum.GetValues(typeof(TypeMonth)))
            {
                MonthSelectNotify msItem = new MonthSelectNotify(
                    item,
                    item == MonthSelectNotify.GetTypeMonthByMonth(DateTime.Now.Month));
                months.Add(msItem);
            }
            MonthSelect = months;

            // dayNums
            List<DayNumSelectNotify> daysNum = new List<DayNumSelectNotify>();
            foreach (TypeDaysNum item in Enum.GetValues(typeof(TypeDaysNum)))
            {
                if (item != TypeDaysNum.Last)
                {
                    DayNumSelectNotify dnsItem = new DayNumSelectNotify(
                        item,
                        item == DayNumSelectNotify.GetTypeDaysNumByDay(DateTime.Now.Day));
                    daysNum.Add(dnsItem);
                }
            }

            // Like the weekday list, the day-number list always ends with an unselected Last
            // entry.
            DayNumSelectNotify dnsItem_null = new DayNumSelectNotify(TypeDaysNum.Last, false);
            daysNum.Add(dnsItem_null);

            DaysNumSelect = daysNum;

            // Fresh collections replace any earlier ones, so handlers attached to previous
            // collections no longer matter here.
            AppSettings = new ObservableCollection<ISettingsCategory>();
            FilesPaths = new ObservableCollection<ISettingsCategory>();

            // track changes of the categories
            AppSettings.CollectionChanged += new NotifyCollectionChangedEventHandler(SettingsCategory_CollectionChanged);
            // Handlers are attached before any category is added, so every added SettingsCategory
            // gets its PropertyChanged subscription through the Add branch of the handler.
            FilesPaths.CollectionChanged += new NotifyCollectionChangedEventHandler(SettingsCategory_CollectionChanged);

            // create category settings
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.AppSettings,
                    description: Properties.Resources.AppSettingsDesc,
                    typeCategory: TypeCategory.Applicationsettings));
            // Kept in a variable so the instrument data and export scheduler categories below can
            // name it as their parent.
            SettingsCategory catInstrument = new SettingsCategory(
                    name: Properties.Resources.Instrument,
                    description: Properties.Resources.InstrumentDesc,
                    typeCategory: TypeCategory.InstrumentList);
            AppSettings.Add(catInstrument);
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.InstrumentData,
                    description: Properties.Resources.InstrumentDataDesc,
                    typeCategory: TypeCategory.InstrumentData,
                    parent: catInstrument));
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.ASCIIExportScheduler,
                    description: Properties.Resources.ASCIIExportSchedulerDesc,
                    typeCategory: TypeCategory.ASCIIExpScheduler,
                    parent: catInstrument));
            AppSettings.Add(
                    new SettingsCategory(
                    name: Properties.Resources.Studies,
                    description: Properties.Resources.StudiesDesc,
                    typeCategory: TypeCategory.Studies));
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.OPTHistory,
                    description: Properties.Resources.OPTHistoryDesc,
                    typeCategory: TypeCategory.OPTHistory));
            // Starts unselected and serves as parent for the data feed, broker, email alert and
            // add-on categories, which also start unselected.
            SettingsCategory catPrivateData = new SettingsCategory(
                    name: Properties.Resources.PrivateData,
                    description: Properties.Resources.PrivateDataDesc,
                    typeCategory: TypeCategory.PrivateAuthenticationData,
                    isSelected: false)
            {
                IsTabParent = true
            };
            AppSettings.Add(catPrivateData);
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.DataFeed,
                    description: Properties.Resources.DataFeedDesc,
                    typeCategory: TypeCategory.DataFeedSettings,
                    isSelected: false,
                    parent: catPrivateData));
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.BrokerProfiles,
                    description: Properties.Resources.BrokerProfilesDesc,
                    typeCategory: TypeCategory.BrokerProfiles,
                    isSelected: false,
                    parent: catPrivateData));
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.EmailAlert,
                    description: Properties.Resources.EmailAlertDesc,
                    typeCategory: TypeCategory.EmailAlerts,
                    isSelected: false,
                    parent: catPrivateData));
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.AddOns,
                    description: Properties.Resources.AddOnsDesc,
                    typeCategory: TypeCategory.AddOns,
                    isSelected: false,
                    parent: catPrivateData));
            AppSettings.Add(
                new SettingsCategory(
                    name: Properties.Resources.CustomResolutions,
                    description: Properties.Resources.CustomResolutionsDesc,
                    typeCategory: TypeCategory.CustomResolutions));
        }

        #endregion

        #region methods

        public bool Compare(ITaskScheduler task)
        {
            // Delegates to the wrapped task's own comparison; IsSaved uses it against the task
            // stored by the task service.
            return _task.Compare(task);
        }

        private void DeleteUserPath(ISettingsCategory catSettings)
        {
            // Disposes the category before removing it; the removal then raises CollectionChanged,
            // where the Remove branch may drop this view model's handler.
            catSettings.Dispose();
            FilesPaths.Remove(catSettings);
        }

        private static bool IsNestedPath(string parentPath, string childPath)
        {
            // Appends exactly one backslash to the parent, so "C:\Data" contains "C:\Data\Sub" but
            // not "C:\DataOld", and a path does not contain itself. The ordinal comparison is
            // case-sensitive, so "c:\data\x" is not found under "C:\Data".
            string parent = parentPath.TrimEnd('\\') + "\\";
            return childPath.StartsWith(parent, StringComparison.Ordinal);
        }
        
        public void SaveTask()
        {
            // Writes only when the file or the stored task differ from the current state.
            if (!IsSaved)
            {
                CreateFileSettings();
                // CreateFileSettings swallows its errors, so re-reading the file is the only check
                // that the write succeeded; the task service is called only when it did.
                if (CompareOnFileSettings())
                {
                    ViewModel.TaskService.SaveTask(this);
                }
            }
            // Raised on every call so bindings re-evaluate IsSaved even when nothing was written.
            OnPropertyChanged(() => IsSaved);
        }

        public string GetFileNameSettings(string name)
        {
            // A blank argument falls back to this task's own Name.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = Name;
            }
            return Path.Combine(ProductPathInfo.ProductPathInfo.DefaultOBRITIAPath,
                string.Format("{0}.schd", name));
        }

        public void ClearFileSettings(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    // Deletion failures are only traced; callers get no signal that the file
                    // remains.
                    System.Diagnostics.Trace.TraceError(string.Format("{0}\r{1}",
                        ex.Message, ex.StackTrace));
                }
            }
        }

        public void CreateFileSettings()
        {
            try
            {
                // The folder is created and given access rights only when it is missing; an
                // existing folder keeps its current rights.
                if (!Directory.Exists(Path.GetDirectoryName(FileSettings)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileSettings));
                    FileHelper.GrantAccess(Path.GetDirectoryName(FileSettings),
                        true, false, false);
                }
                // Overwrites any previous file instead of appending, so the file always holds
                // exactly the current serialization.
                using (StreamWriter sw = new StreamWriter(FileSettings, false))
                {
                    sw.Write(GetSettingsByFile());
                }

                FileHelper.GrantAccess(FileSettings, true, false, false);
            }
            catch (Exception ex)
            {
                // Failures are traced, not thrown; SaveTask detects them by comparing the file
                // afterwards.
                System.Diagnostics.Trace.TraceError("{0}\r{1}",
                    ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Produces the exact text stored in the ".schd" file: a path line, a copies line, one
        /// stype line per application category and one susertype line per user folder, in
        /// collection order. Every application category is written whether or not it is selected.
        /// ReadSchedulerFileSettings parses this same key-prefixed format back.
        /// </summary>
        public string GetSettingsByFile()
        {
            System.Text.StringBuilder sbResult = new System.Text.StringBuilder();
            // path 
            sbResult.AppendLine(string.Format("path:{0}", PathBackup));
            // copies
            sbResult.AppendLine(string.Format("copies:{0}", CountCopies));
            // set
            foreach (var item in AppSettings)
            {
                sbResult.AppendLine(string.Format("stype:{0}", item.GetSettingsByFormat()));
            }
            // user settings
            foreach (var item in FilesPaths)
            {
                sbResult.AppendLine(string.Format("susertype:{0}", item.GetSettingsByFormat()));
            }
            return sbResult.ToString();
        }

        /// <summary>
        /// Returns the remainder of every line that starts with the key, with surrounding double
        /// quotes trimmed; for example, path:"D:\Backup" gives D:\Backup. Keys are matched only at
        /// the start of a line, and an absent key yields an empty array.
        /// </summary>
        static string[] GetValuesByKey(string key, string[] args)
        {
            var res = new List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith(key))
                {
                    res.Add(arg.Substring(key.Length)
                        .Trim('"'));
                }
            }
            return res.ToArray();
        }

        public bool CompareOnFileSettings()
        {
            bool res = false;
            if (File.Exists(FileSettings))
            {
                // Exact text equality, so any change in category order, formatting or values
                // counts as unsaved; a missing file also returns false.
                if (File.ReadAllText(FileSettings) == GetSettingsByFile())
                {
                    res = true;
                }
            }
            return res;
        }

		public override void Dispose()
        {
            // Handlers are removed explicitly first because Clear raises a Reset action, which the
            // collection handler does not process, so clearing alone would leave the subscriptions
            // in place.
            foreach (var item in AppSettings.Union(FilesPaths))
            {
                DisposeNotifyHelper(item as Notify);
            }
            AppSettings.Clear();
            FilesPaths.Clear();
            // The selection setters write through, so the wrapped task's lists become null as
            // well.
            DaysSelect = null;
            DaysOnWeekSelect = null;
            MonthSelect = null;
            DaysNumSelect = null;
        }

        private void DisposeNotifyHelper(Notify item)
        {
            // Items that are not Notify arrive as null and are skipped; the handler is removed
            // only when the item reports a PropertyChanged subscription.
            if (item != null && item.isPropertyChanged)
            {
                item.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
            }
        }

        #endregion //methods

        #region event handler

        /// <summary>
        /// Keeps each SettingsCategory's PropertyChanged wired to this view model as items enter
        /// and leave either collection. Only Add and Remove are handled; other actions just
        /// re-raise IsSavePossibly, and items that are not SettingsCategory are ignored.
        /// </summary>
        void SettingsCategory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        var settingsCategory = item as SettingsCategory;
                        if (settingsCategory != null)
                        {
                            settingsCategory.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        var settingsCategory = item as SettingsCategory;
                        if (settingsCategory != null && settingsCategory.isPropertyChanged)
                        {
                            settingsCategory.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
                        }
                    }
                    break;
            }
            // update IsSavePossibly along IsSelected set
            OnPropertyChanged(() => IsSavePossibly);
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on a category re-raises IsSavePossibly, since
            // IsSettingsCategoryAny depends on each category's IsSelected.
            OnPropertyChanged(() => IsSavePossibly);
        }

        #endregion

        #region commands

        /// <summary>
        /// A new command instance is built on every read. It asks for a folder, wraps it in a
        /// selected folder category and checks it against the existing folders before adding it.
        /// </summary>
        public ICommand AddNewPathCommand
        {
            get
            {
                return new BaseCommand((win) =>
                    {
                        string path = string.Empty;
                        if (HelperFiles.GetPathDialog(ref path, win as Window))
                        {
                            // Uses the folder's display name when one exists; otherwise the raw
                            // path becomes the category name.
                            string virtualName = HelperFiles.GetVirtualNameByPath(path);
                            SettingsCategory catFolder = new SettingsCategory(
                            string.IsNullOrWhiteSpace(virtualName) ? path : virtualName,
                            Properties.Resources.InfoUserFolders,
                            TypeCategory.Folder,
                            true,
                            true);
                            catFolder.AddSettings(
                                new Settings_Folder(
                                    name: catFolder.Name,
                                    pathFiles: path,
                                    isCalcWeight: true));
                            bool init = true;
                            #region validate

                            // Checks run in order and only the first matching rule applies: an
                            // exact duplicate is refused, existing folders inside the new one may
                            // be replaced, and a new folder inside an existing one is refused. For
                            // example, with C:\Data\Photos present, adding C:\Data offers to
                            // replace it; with C:\Data present, adding C:\Data\Photos is refused.
                            if (FilesPaths.Any(s => s.Compare(catFolder)))
                            {
                                System.Windows.Forms.MessageBox.Show(string.Format("The selected directory is already being used: {0} ", path),
                                    "Warning!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                // incorrect
                                init = false;
                            }
                            else if (FilesPaths.Any(s =>
                                IsNestedPath(path, (s.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles)))
                            {
                                var sb = new System.Text.StringBuilder();
                                sb.AppendLine("The selected directory is already being used:\r");

                                foreach (var item in FilesPaths.Where(s =>
                                IsNestedPath(path, (s.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles)))
                                {
                                    // Each nested entry is listed as "name: path" when its name
                                    // differs from its path, otherwise as the path alone.
                                    sb.AppendLine(string.Format("\t - {0}\r",
                                        item.Name != (item.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles
                                            ? string.Format("{0}: {1}",
                                                item.Name, (item.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles)
                                            : (item.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles));
                                }
                                sb.AppendLine("Replace all used directory?");
                                // there are items inside the 'path'?
                                var resDialog = System.Windows.Forms.MessageBox.Show(sb.ToString(), "Warning!",
                                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                                if (resDialog == System.Windows.Forms.DialogResult.Yes)
                                {
                                    // replace
                                    while (FilesPaths.Any(s =>
                                        IsNestedPath(path, (s.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles)))
                                    {
                                        // Re-queried after each removal because removing from
                                        // FilesPaths while enumerating a query over it would
                                        // invalidate that enumeration.
                                        var toRemove = FilesPaths.Where(s =>
                                            IsNestedPath(path, (s.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles))
                                            .First();
                                        DeleteUserPath(toRemove);
                                    }
                                }
                                else
                                {
                                    // skip
                                    init = false;
                                }
                            }
                            else if (FilesPaths.Any(s =>
                                IsNestedPath((s.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles, path)))
                            {
                                string msg = "The selected directory is contained in: {0} ";
                                System.Windows.Forms.MessageBox.Show(string.Format(msg,
                                    FilesPaths
                                        .Where(s => IsNestedPath((s.LSettings.First() as OBRITIA.Settings.Settings_Folder).PathFiles, path))
                                        .First().Name),
                                    "Warning!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                // incorrect
                                init = false;
                            }

                            #endregion // validate

                            // An accepted folder joins FilesPaths, which subscribes its change
                            // handler; a refused one is disposed since nothing else holds it.
                            if (init)
                            {
                                FilesPaths.Add(catFolder);
                            }
                            else
                            {
                                catFolder.Dispose();
                            }
                        }
                    }, null);
            }
        }

        public ICommand DeleteUserPathCommand
        {
            get
            {
                return new BaseCommand((x) =>
                    {
                        // The command parameter is cast to a category and removed through the same
                        // dispose-then-remove path used when replacing nested folders.
                        DeleteUserPath(x as ISettingsCategory);
                    }, null);
            }
        }

        #endregion //commands
    }
}
