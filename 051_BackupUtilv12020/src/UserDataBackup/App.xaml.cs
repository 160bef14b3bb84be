/*
 * Starts the backup application as a WPF app, in either an interactive window mode or a quiet
 * command-line mode. Application_Startup uses two named global events to detect a running backup
 * instance and a running restore. It also looks for MessageCenterNet processes under the product
 * path. A second backup instance started without arguments activates a process through
 * HelperProcess and shuts down. When arguments are given, the parse_for_* helpers fold them into a
 * source path, a ';'-separated category list, a schedule file path and a list of unrecognised
 * category lines, and these decide which BackupMainWindowViewModel constructor runs. App_Exit sets
 * and releases the backup event that startup created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;

namespace UserDataBackup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Named backup event, kept open for the whole run. Creating it tells startup whether
        /// another process already holds the name, and App_Exit sets and disposes it.
        /// </summary>
        private EventWaitHandle waitBackup;

        #region EwhSecurity
        private EventWaitHandleSecurity _EwhSecurity = null;
        /// <summary>
        /// Built on first use, this grants FullControl to the account named Everyone, and both
        /// named events are created with it. Any exception is swallowed and the field is returned
        /// as it stands, which can be null.
        /// </summary>
        private EventWaitHandleSecurity EwhSecurity
        {
            get
            {
                try
                {
                    if (this._EwhSecurity == null)
                    {
                        this._EwhSecurity = new EventWaitHandleSecurity();
                        this._EwhSecurity.AddAccessRule(new EventWaitHandleAccessRule("Everyone",
                            EventWaitHandleRights.FullControl, AccessControlType.Allow));
                    }
                }
                catch (Exception) { }
                return this._EwhSecurity;
            }
        }
        #endregion EwhSecurity

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Generic error text. It stays in use whenever a closing branch sets no more specific
            // message.
            string error = string.Format(UserDataBackup.Properties.Resources.MessageErrorRun, string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, UserDataBackup.Properties.Resources.TitleBackup),
                                    ProductPathInfo.ProductPathInfo.ProductName);

            // Log entries are copied into the trace from here until App_Exit unsubscribes.
            OBRITIA.Log.Instance.PropertyChanged += Instance_PropertyChanged;

            TraceJobDebug("Start Backup");
            BugSlayerClientNET.BSClientNET.Activate();

            Exit += App_Exit;

            bool isClose = false;

            #region Check is closed backup

            bool isBackupClosed = true;

            TraceJobDebug("Check Is Closed Backup");
            try
            {
                // createdNew comes back true only when no other process holds this event name.
                // True therefore means no backup instance is running. A failure to create or open
                // the event is treated as one running.
                waitBackup = new EventWaitHandle(false, EventResetMode.ManualReset, string.Format("Global\\{0}", "{9b0ffdc5-e6ad-4a2e-9e69-27a9d24e783d}"),
                                    out isBackupClosed, this.EwhSecurity);
            }
            catch (Exception)
            {
                isBackupClosed = false;
            }

            #endregion Check is closed backup

            // A second instance still goes ahead when arguments are given, so a quiet run is not
            // refused just because the event exists.
            if (isBackupClosed || e.Args.Any())
            {
                TraceJobDebug("Backup closed");

                #region Check is closed restore

                TraceJobDebug("Check is closed restore");
                bool isCanBackup = true;

                try
                {
                    // If this call creates the restore event, no restore holds it and backup may
                    // go on. If the event already exists, a restore is taken as running. Whenever
                    // creation succeeds, the event is set and its handle released.
                    var restoreSignal = new EventWaitHandle(false, EventResetMode.ManualReset, string.Format("Global\\{0}", "{ada0c8a2-744d-4e3a-a803-fd05a59ff6a8}"),
                                        out isCanBackup, this.EwhSecurity);
                    //позволяет разлочить восстановление и продолжить работу.
                    restoreSignal.Set();
                    restoreSignal.Dispose();
                }
                catch (Exception)
                {
                    isCanBackup = false;
                }

                #endregion Check is closed restore

                bool isRestoreStart = false;

                if (!isCanBackup)
                {
                    TraceJobDebug("Restore launched");
                    isRestoreStart = true;
                }
                else
                {
                    TraceJobDebug("Restore closed");

                    #region Check is closed any MC process

                    TraceJobDebug("Check is closed any MC process");
                    // When no restore is found, any MessageCenterNet process running under the
                    // product path also marks the state as busy.
                    isRestoreStart = BrineLia.HelperProcess.IsRunedAnyProcess(ProductPathInfo.ProductPathInfo.ProductPath,
                        new List<string>() { "MessageCenterNet" });

                    if (isRestoreStart)
                        TraceJobDebug("MC process launched");
                    else
                        TraceJobDebug("All MC process closed");

                    #endregion Check is closed any MC process
                }

                bool isQuiet = false;

                if (e.Args.Any())
                {
                    isQuiet = true;

                    #region Quiet mode activate

                    #region Parse Quiet
                    
                    TraceJobDebug("Quiet mode activate");
                    // Quiet mode goes ahead when nothing busy was found or when the restore event
                    // already existed. It closes only when the restore event was new and a
                    // MessageCenterNet process is running, and that close keeps the generic error
                    // text.
                    if (!isRestoreStart || !isCanBackup)
                    {
                        string src_path = string.Empty;
                        bool isSearch = false;

                        string arhiveSchdPath = string.Empty;
                        bool isScheduleSearch = false;

                        string types = string.Empty;
                        List<string> types_paths = null;

                        TraceJobDebug("Start parse parameters");
                        // Every argument is offered to every parser. The path and the schedule
                        // path keep the last match, while category ids build up in types. Only the
                        // first /cdtypes: argument that yields a list sets types_paths.
                        foreach (string arg in e.Args)
                        {
                            parse_for_path(arg, ref src_path, ref isSearch);
                            parse_for_types(arg, ref types);
                            parse_for_types_native(arg, ref types);
                            parse_for_scheduler(arg, ref arhiveSchdPath, ref isScheduleSearch);

                            if (types_paths == null)
                                types_paths = parse_for_types_settingsFile(arg, ref types);
                        }

                        if (!string.IsNullOrEmpty(src_path))
                            TraceJobDebug(string.Format("Path - {0}", src_path));
                        if (!string.IsNullOrEmpty(types))
                            TraceJobDebug(string.Format("Types - {0}", types));

                        #endregion Parse Quiet

                        #region Начало процесса бекапирования

                        // /path: takes precedence over /schd:. A /path: with an empty value is an
                        // error even when a valid schedule file was also given.
                        if (!string.IsNullOrWhiteSpace(src_path))
                        {
                            uint[] categoryIds = null;
                            if (!string.IsNullOrWhiteSpace(types))
                            {
                                // Pieces that do not parse are dropped, so "3;x;7" gives {3, 7}.
                                // If nothing parses, categoryIds stays null.
                                string[] splits = types.Split(new char[] { ';' });
                                List<uint> categoryLst = new List<uint>();
                                foreach (string s in splits)
                                {
                                    uint categoryId = 0;
                                    if (UInt32.TryParse(s, out categoryId))
                                        categoryLst.Add(categoryId);
                                }
                                if (categoryLst.Any())
                                    categoryIds = categoryLst.ToArray();
                            }

                            TraceJobDebug("Create Backup model");
                            // The view model is built without a window, and its reference is not
                            // kept.
                            var vmodel = new ViewModels.BackupMainWindowViewModel(src_path, categoryIds, types_paths);
                        }
                        else if (isSearch)
                        {
                            error = string.Format(UserDataBackup.Properties.Resources.MessageErrorRun2, string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, UserDataBackup.Properties.Resources.TitleBackup),
                                string.Format(UserDataBackup.Properties.Resources.ErrorParameter, "\"/path:\""));
                            isClose = true;
                        }
                        else if (!string.IsNullOrWhiteSpace(arhiveSchdPath) && File.Exists(arhiveSchdPath))
                        {
                            // A schedule run needs the given file to exist. Otherwise the error
                            // branch below runs.
                            var vmodel = new ViewModels.BackupMainWindowViewModel(arhiveSchdPath);
                        }
                        else
                        {
                            // A /schd: pointing to a missing file reports CannotBeFound with that
                            // path. An empty /schd: reports ErrorParameter. With no usable switch
                            // at all, the message is MessageErrorRun3.
                            if (isScheduleSearch)
                            {
                                if (!string.IsNullOrWhiteSpace(arhiveSchdPath))
                                    error = string.Format(UserDataBackup.Properties.Resources.MessageErrorRun2, string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, UserDataBackup.Properties.Resources.TitleBackup),
                                        string.Format(UserDataBackup.Properties.Resources.CannotBeFound, arhiveSchdPath));
                                else
                                    error = string.Format(UserDataBackup.Properties.Resources.MessageErrorRun2, string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, UserDataBackup.Properties.Resources.TitleBackup),
                                        string.Format(UserDataBackup.Properties.Resources.ErrorParameter, "\"/schd:\""));
                            }
                            else
                                error = string.Format(UserDataBackup.Properties.Resources.MessageErrorRun3, string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, UserDataBackup.Properties.Resources.TitleBackup));
                            isClose = true;

                        }

                        #endregion Окончание процесса бекапирования
                    }
                    else
                        isClose = true;

                    #endregion Quiet mode activate

                }
                else
                {
                    #region UI mode activate

                    // The window opens only when neither a restore nor a MessageCenterNet process
                    // was found.
                    if (!isRestoreStart)
                    {
                        TraceJobDebug("UI mode activate");
                        Views.BackupMainWindow window = null;
                        try
                        {
                            window = new Views.BackupMainWindow();
                            window.DataContext = new ViewModels.BackupMainWindowViewModel(window);
                            window.Show();
                        }
                        catch (Exception ex)
                        {
                            // A construction failure shows its own box with the stack trace. The
                            // generic error box below then follows as well.
                            Trace.TraceError(ex.Message, ex.StackTrace);
                            MessageBox.Show(string.Format("{0}\r{1}", ex.Message, ex.StackTrace));
                            isClose = true;
                        }
                    }
                    else
                        isClose = true;

                    #endregion UI mode activate
                }
                
                // Interactive runs report the error in a message box. Quiet runs send it through
                // MessageCenterClient instead.
                if (isClose)
                {
                    TraceJobDebug(error);
                    if (!isQuiet)
                        MessageBox.Show(error, string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, UserDataBackup.Properties.Resources.TitleBackup), MessageBoxButton.OK, MessageBoxImage.Stop);
                    else
                    {
                        MessageCenterNet.Model.MessageCenterClient.SendMessage(MessageCenterNet.Enum.MessageType.Error,
                                                                        string.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, UserDataBackup.Properties.Resources.TitleBackup),
                                                                        error, null, null, false);
                    }
                }
            }
            else
            {
                TraceJobDebug("Backup launched");
                //завершение программы, активация уже запущенного процесса
                BrineLia.HelperProcess.ActivateProcess(BrineLia.HelperProcess.GetMineProcess());
                isClose = true;
            }
            if (isClose)
                Application.Current.Shutdown();
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to LastInfo are traced. The property name is obtained through
            // GetPropertyName rather than a literal.
            if (e.PropertyName == BrineLia.Notify.GetPropertyName(() => OBRITIA.Log.Instance.LastInfo))
                TraceJobDebug(OBRITIA.Log.Instance.LastInfo.Message);
        }

        void App_Exit(object sender, ExitEventArgs e)
        {
            // Unsubscribes only when the log reports isPropertyChanged.
            if (OBRITIA.Log.Instance.isPropertyChanged)
            {
                OBRITIA.Log.Instance.PropertyChanged -= Instance_PropertyChanged;
            }

            TraceJobDebug("Close Backup");
            // The event is set before it is disposed, so it is signalled while the handle is still
            // open. The IsClosed check skips a handle that was already released.
            if (waitBackup != null)
                if (!waitBackup.SafeWaitHandle.IsClosed)
                {
                    waitBackup.Set();
                    waitBackup.Dispose();
                }
        }

        #region Parse parameters

        /// <summary>
        /// The prefix test is case-sensitive, and only surrounding quotes are trimmed, so
        /// /path:"C:\Data" yields C:\Data.
        /// </summary>
        private static void parse_for_path(string _arg, ref string src_path, ref bool isSearch)
        {
            if (_arg.StartsWith("/path:"))
            {
                isSearch = true;
                src_path = _arg.Substring("/path:".Length).Trim(new char[] { '\"' });
            }
        }

        /// <summary>
        /// Repeated switches are joined with ';'. For example, /types:1;2 followed by /types:5
        /// gives 1;2;5.
        /// </summary>
        private static void parse_for_types(string _arg, ref string types)
        {
            if (_arg.StartsWith("/types:"))
            {
                if (!string.IsNullOrWhiteSpace(types))
                    types += ";";

                types += _arg.Substring("/types:".Length).Trim(new char[] { '\"' });
            }
        }

        /// <summary>
        /// Any argument that begins with '-' followed by a TypeCategory name, in any letter case,
        /// adds that category's numeric value to types. This is a prefix test, so text after the
        /// name is ignored.
        /// </summary>
        private static void parse_for_types_native(string _arg, ref string types)
        {
            var categories = Enum.GetValues(typeof(OBRITIA.TypeCategory));
            foreach (object c_id in categories)
            {
                string sarg = string.Format("-{0}", c_id.ToString().ToLowerInvariant());
                if (_arg.ToLowerInvariant().StartsWith(sarg))
                {
                    if (!string.IsNullOrWhiteSpace(types))
                        types += ";";

                    types += ((uint)c_id).ToString();
                }
            }     
        }

        /// <summary>
        /// Reads the named file line by line. A line that matches a TypeCategory by number, or by
        /// name in any letter case, adds that category's number to types. Every other line, blank
        /// ones included, is returned in the unknown list. Returns null when the switch is absent,
        /// the file is missing or every line is blank.
        /// </summary>
        private static List<string> parse_for_types_settingsFile(string _arg, ref string types)
        {
            if (_arg.StartsWith("/cdtypes:"))
            {
                string file = _arg.Substring("/cdtypes:".Length).Trim(new char[] { '\"' });
                if (!string.IsNullOrWhiteSpace(file) && System.IO.File.Exists(file))
                {
                    var list = System.IO.File.ReadAllLines(file);
                    if (list.Where(v => !string.IsNullOrWhiteSpace(v)).Any())
                    {
                        List<string> unknown_params = new List<string>();

                        foreach (string str_id_cat in list)
                        {
                            bool is_id = false;
                            var categories = Enum.GetValues(typeof(OBRITIA.TypeCategory));
                            foreach (object c_id in categories)
                            {
                                UInt32 c_result = 0;
                                if (UInt32.TryParse(str_id_cat, out c_result) && c_result == (UInt32)c_id
                                  || str_id_cat.ToLowerInvariant() == c_id.ToString().ToLowerInvariant())
                                {
                                    is_id = true;
                                    if (!string.IsNullOrWhiteSpace(types))
                                        types += ";";
                                    types += ((UInt32)c_id).ToString();
                                    break;
                                }
                            }
                            if (!is_id)
                                unknown_params.Add(str_id_cat);
                        }
                        return unknown_params;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as parse_for_path. isSearch records that /schd: appeared even when its
        /// value is empty, which selects the ErrorParameter message at startup.
        /// </summary>
        private static void parse_for_scheduler(string _arg, ref string src_path, ref bool isSearch)
        {
            if (_arg.StartsWith("/schd:"))
            {
                isSearch = true;
                src_path = _arg.Substring("/schd:".Length).Trim(new char[] { '\"' });
            }
        }

        #endregion Parse parameters

        public static void TraceJobDebug(string message)
        {
            Trace.TraceInformation(message);
        }
    }
}
