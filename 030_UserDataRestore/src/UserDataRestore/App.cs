/*
 * Restores user data from a backup file, either automatically from command-line flags or through a
 * restore window. Startup reads the account's role, opens a global named event so that a second
 * copy can detect the first, and parses the arguments into a path, run counter, elevation flag,
 * restore type lists and log path. A non-admin run that asks for elevation starts an elevated copy
 * of the product application and quits. A run with restore types restores silently and quits, and
 * otherwise the first copy shows the window. On exit the event is released and companion
 * executables may be started.
 */
namespace UserDataRestore
{
    using ASCIIExportSchedulerLib;
    using BrineLia;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using OBRITIA;
    using OBRITIA.Settings;
    using UserDataRestore.Properties;
    using UserDataRestore.Views;


    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Properties
        /// <summary>
        /// Prefixes are matched against a lowercased, quote-stripped copy of each argument, so they
        /// must stay lowercase; "/PATH:" matches too.
        /// </summary>
        const string c_cmd_path                   = @"/path:";
        const string c_cmd_countrun               = @"/countrun:";
        public const string c_cmd_isadmin         = @"/isadmin:";
        public const string c_cmd_restutility     = @"/restutil:";
        public const string c_cmd_restutility_typedata = @"/typedata:";
        const string c_cmd_logpath                = @"/logpath:";

        /// <summary>
        /// Set at every startup, true when the current Windows identity is in the Administrators or
        /// Power Users role.
        /// </summary>
        public static bool isAdmin = false; // For run utility information
        /// <summary>
        /// Default log file under the personal folder; a /logpath: argument replaces it before any
        /// restore uses it.
        /// </summary>
        public static string logpath = Path.Combine(OBRITIA.HelperFiles.GetPathByVirtualName(Environment.SpecialFolder.Personal), "MCRestore.log");

        /// <summary>
        /// Built lazily by EwhSecurity and then reused for the named global restore event.
        /// </summary>
        EventWaitHandleSecurity _EwhSecurity;
        EventWaitHandleSecurity EwhSecurity
        {
            // Grants Everyone full control, so processes under any account can open the event. A
            // swallowed exception can leave the result null or without the rule; the next get
            // retries only while the field is null.
            get
            {
                try
                {
                    if (this._EwhSecurity == null)
                    {
                        this._EwhSecurity = new EventWaitHandleSecurity();
                        this._EwhSecurity.AddAccessRule(new EventWaitHandleAccessRule(@"Everyone", EventWaitHandleRights.FullControl, AccessControlType.Allow));
                    }
                }
                catch (System.Exception)
                {
                }

                return _EwhSecurity;
            }
        }

        /// <summary>
        /// Whichever process creates this named event is treated as the first restore instance; it
        /// is signaled and disposed on elevation and on exit.
        /// </summary>
        EventWaitHandle waitRestore = null;
        #endregion
        #region Methods
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Admin
            bool isRunAsAdmin = false;
                string src_file_path = string.Empty;
                string str_inner_run_arg = string.Empty;
                int countRun = 0;
                UInt32[] restUtilityType = new UInt32[] { };
                UInt32[] restUtilityTypeData = new UInt32[] { };

            // Check security.
            WindowsPrincipal principal = null;

            // Power Users also count as admin here, which decides whether an /isadmin:1 request
            // needs a relaunch.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                principal = new WindowsPrincipal(identity);

                if (principal.IsInRole(WindowsBuiltInRole.Administrator) ||
                    principal.IsInRole(WindowsBuiltInRole.PowerUser))
                {
                    App.isAdmin = true;
                }
                else
                {
                    App.isAdmin = false;
                }
            }

            BugSlayerClientNET.BSClientNET.Activate();

            // Registered before any Shutdown below, so every exit path releases the event and runs
            // the follow-up launches in App_Exit.
            this.Exit += new ExitEventHandler(App_Exit);

            bool lockForRestore = true;
            try
            {
                // lockForRestore receives createdNew: true only for the first process to create
                // the event. If creation throws, the run is treated as a second instance.
                waitRestore = new EventWaitHandle(false, EventResetMode.ManualReset, String.Format(@"Global\{0}", @"{ada0c8a2-744d-4e3a-a803-fd05a59ff6a8}"), out lockForRestore, this.EwhSecurity);
            }
            catch (System.Exception)
            {
                lockForRestore = false;
            }

            // Check all prerequisites
            if (e.Args != null)
            {
                // Each argument goes through every parser; when a flag repeats, the later value
                // wins for scalars and is merged for the type lists.
                foreach (string a in e.Args)
                {
                    App.parse_for_path(a, ref src_file_path);
                    App.parse_for_countRun(a, ref countRun);
                    App.parse_for_isadmin(a, ref isRunAsAdmin);
                    App.parse_for_restutility(a, ref restUtilityType);
                    App.parse_for_restutility_typedata(a, ref restUtilityTypeData);
                    App.parse_for_logpath(a, ref logpath);
                }
            }

            // A count above 3 stops the run, e.g. "/countrun:4"; the count comes only from the
            // argument and is raised by one on each elevated relaunch.
            if (countRun > 3)
            {
                Trace.TraceError(string.Format("User Restore Run: Could not launch the application 3 times"));
                this.Shutdown();
                return;
            }
            else
                // Need request UAC to aplication
                if (false == App.isAdmin
                    && true == isRunAsAdmin)
                {

                    // Close event for get in other run application
                    if (null != waitRestore
                        && false == waitRestore.SafeWaitHandle.IsClosed)
                    {
                        // Set the event to the signaled state.
                        waitRestore.Set();
                        // Releasing this handle before relaunching lets the elevated copy create
                        // the event itself and take the first-instance branch when no other
                        // process holds it.
                        waitRestore.Dispose();
                    }

                    foreach (string a in e.Args)
                    {
                        // Drops /countrun: and /isadmin: so the child gets a fresh count and does
                        // not ask to elevate again. E.g. {"/path:C:\b.mcsettings", "/isadmin:1"}
                        // becomes "\"/path:C:\b.mcsettings\" \"/countrun:1\" ".
                        if (!a.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_countrun) && !a.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_isadmin))
                            str_inner_run_arg += string.Format("\"{0}\" ", a);
                    }
                    countRun++;
                    str_inner_run_arg += string.Format("\"{0}{1}\" ", c_cmd_countrun, countRun);

                    string reason = string.Empty;
                    // A null process only produces a trace of the reason; this instance shuts down
                    // either way.
                    Process process_ = HelperProcess.CreateElevatedProcessRunAs(ProductPathInfo.ProductPathInfo.ProductApplicationName, str_inner_run_arg, out reason);
                    if (null == process_)
                        Trace.TraceError(string.Format("User Restore Run: {0}", reason));

                    this.Shutdown();
                    return;
                }

            // Next start flow
            // 1) Command  Admin & Auto Restore
            if (restUtilityType.Any())
            {
                // Check exist backup file!
                if (!string.IsNullOrWhiteSpace(src_file_path)
                    && File.Exists(src_file_path))
                {
                    // Silent branch: no window is shown, and the restore runs only when the path
                    // names an existing file.
                    RestoreUtility.RestoreAll(src_file_path, restUtilityType, restUtilityTypeData, UserDataRestore.App.logpath);
                }
                else
                {
                    Trace.TraceError(string.Format("User Restore Runing by special keys, but File not found '{0}'", src_file_path));
                }
                this.Shutdown();
                return;
            }

                // 2) Command  No Admin & Choise Restore file
                
                UserDataRestore.Views.RestoreMainWindow controlForm;
                bool closeProgram = false;

                if (lockForRestore == true)
                { // Its first branch for run MC_Restore
                    // The helper checks for running processes from the product path matching the
                    // listed name. A positive answer skips the window and shows the error box
                    // instead.
                    closeProgram = HelperProcess.IsRunedAnyProcess(ProductPathInfo.ProductPathInfo.ProductPath, new List<string> { "MessageCenterNet" });
                    if (!closeProgram)
                    {
                        // Kept disabled until an existing backup file is known; the view model
                        // gets the window so its commands can use it as owner.
                        controlForm = new UserDataRestore.Views.RestoreMainWindow { IsEnabled = false };
                        (controlForm.DataContext as UserDataRestore.ViewModels.RestoreMainWindowVM).Window = controlForm as Window;
                        controlForm.Show();

                        // Repeats until the view model's FileName exists. Without a path argument
                        // the selection command runs each pass, and a blank choice ends the
                        // application. A path argument was stored only if the file existed, so it
                        // normally ends the loop in one pass.
                        do
                        {
                            if (string.IsNullOrWhiteSpace(src_file_path))
                            {
                                (controlForm.DataContext as UserDataRestore.ViewModels.RestoreMainWindowVM).SelectBackupFilePathCommand.Execute(controlForm as Window);
                                // No choise
                                if (string.IsNullOrWhiteSpace((controlForm.DataContext as UserDataRestore.ViewModels.RestoreMainWindowVM).FileName))
                                {
                                    this.Shutdown();
                                    return;
                                }
                            }
                            else
                            {
                                (controlForm.DataContext as UserDataRestore.ViewModels.RestoreMainWindowVM).FileName = src_file_path;
                            }
                        }
                        while (!File.Exists((controlForm.DataContext as UserDataRestore.ViewModels.RestoreMainWindowVM).FileName));

                        // Enabling and moving focus happen only after a valid file is set.
                        controlForm.IsEnabled = true;
                        controlForm.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Previous));
                    }
                    else
                    {
                        // Reached when the check above found a running process; it leads to the
                        // error box and to shutdown.
                        closeProgram = true;
                    }

                    if (closeProgram == true)
                        MessageBox.Show(string.Format(UserDataRestore.Properties.Resources.MessageErrorRun, ProductPathInfo.ProductPathInfo.ProductName + " " + UserDataRestore.Properties.Resources.TitleRestore, ProductPathInfo.ProductPathInfo.ProductName),
                                            ProductPathInfo.ProductPathInfo.ProductName + " " + UserDataRestore.Properties.Resources.TitleRestore,
                                            MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else  // Its second run MC_restore (may is active any MC for example)
                {
                    // User open again     
                    HelperProcess.ActivateProcess(HelperProcess.GetMineProcess());
                    // A second copy brings the existing process forward and then quits.
                    closeProgram = true;
                }
                // Without shutdown the first instance keeps running with the window open.
                if(closeProgram==true)
                this.Shutdown();
        }

        private static void parse_for_path(string _arg, ref string src_path)
        {
            string val = string.Empty;
            if (_arg.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_path))
            {
                // The value is cut from the original argument at the prefix length and trimmed of
                // double quotes, e.g. "/path:C:\b.mcsettings" gives "C:\b.mcsettings".
                val = _arg.Substring(c_cmd_path.Length).Trim('"');
                try
                {
                    if (System.IO.File.Exists(val))
                    {
                        src_path = val;
                    }
                }
                catch (Exception)
                { }
            }
            else if (_arg.Contains(".mcsettings"))
            {
                val = _arg.Replace("\"", "").Replace("'", "");
                try
                {
                    if (System.IO.File.Exists(val))
                    {
                        src_path = val;
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Only non-negative integers are kept: "/countrun:2" sets 2, while "-1" or text leaves the
        /// count unchanged.
        /// </summary>
        private static void parse_for_countRun(string _arg, ref int count)
        {
            if (_arg.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_countrun))
            {
                string val = _arg.Substring(c_cmd_countrun.Length).Trim('"');
                int countRunApp = -1;
                if (int.TryParse(val, out countRunApp))
                {
                    if (countRunApp > -1)
                    {
                        count = countRunApp;
                    }
                }
            }
        }

        /// <summary>
        /// 0 clears and 1 sets the elevation request; other numbers and non-numbers leave it as it
        /// was.
        /// </summary>
        private static void parse_for_isadmin(string _arg, ref bool isAdmin)
        {
            if (_arg.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_isadmin))
            {
                string val = _arg.Substring(c_cmd_isadmin.Length).Trim('"');
                int flagRunATM = -1;
                if (int.TryParse(val, out flagRunATM))
                {
                    switch (flagRunATM)
                    {
                        case 0:
                            isAdmin = false;
                            break;
                        case 1:
                            isAdmin = true;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the value on ';' and adds each parsable, unseen UInt32, so repeated flags
        /// accumulate. E.g. "/restutil:3;5;3;x" gives [3, 5].
        /// </summary>
        private static void parse_for_restutility(string _arg, ref UInt32[] restUtilityType)
        {
            if (_arg.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_restutility))
            {
                string val = _arg.Substring(c_cmd_restutility.Length).Trim('"');
                string[] flags = val.Split(';');

                // Save only exist items
                List<UInt32> restorTypes = restUtilityType.Union<UInt32>(new List<UInt32>()).ToList();
                UInt32 type;
                foreach (string flag in flags)
                {
                    type = 0;
                    if (UInt32.TryParse(flag, out type))
                    {
                        if (!restorTypes.Contains(type))
                        {
                            restorTypes.Add(type);
                        }
                    }
                }
                restUtilityType = restorTypes.ToArray();
            }
        }
        /// <summary>
        /// Same parsing and merging as parse_for_restutility, applied to the type data list passed
        /// to RestoreAll.
        /// </summary>
        private static void parse_for_restutility_typedata(string _arg, ref UInt32[] restUtilityTypeData)
        {
            if (_arg.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_restutility_typedata))
            {
                string val = _arg.Substring(c_cmd_restutility_typedata.Length).Trim('"');
                string[] flags = val.Split(';');

                // Save only exist items
                List<UInt32> restorTypes = restUtilityTypeData.Union<UInt32>(new List<UInt32>()).ToList();
                UInt32 type;
                foreach (string flag in flags)
                {
                    type = 0;
                    if (UInt32.TryParse(flag, out type))
                    {
                        if(!restorTypes.Contains(type) )
                        {
                            restorTypes.Add(type);
                        }                       
                    }
                }
                restUtilityTypeData = restorTypes.ToArray();
            }
        }
        /// <summary>
        /// Overwrites the log path with whatever follows the prefix, without checking it.
        /// </summary>
        private static void parse_for_logpath(string _arg, ref string src_path)
        {
            if (_arg.ToLowerInvariant().Replace("\"", "").Replace("'", "").StartsWith(c_cmd_logpath))
            {
                src_path = _arg.Substring(c_cmd_logpath.Length).Trim('"');             
            }
        }
        /// <summary>
        /// Signals and disposes the restore event first so a later run can become the first
        /// instance again.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            // Close event for get in other run application
            if (null != waitRestore
                && false == waitRestore.SafeWaitHandle.IsClosed)
            {
                // Set the event to the signaled state.
                waitRestore.Set();
                waitRestore.Dispose();
            }

            #region Check start MC
            bool waitRunMC = false;
            // This event name has no Global\ prefix and adds a RunApp suffix. createdNew false
            // means the event already exists in another process.
            var eventMC = new EventWaitHandle(false, EventResetMode.ManualReset, String.Format(@"{0}{1}", @"{ada0c8a2-744d-4e3a-a803-fd05a59ff6a8}", OBRITIA.TypeData.RunApp.ToString()), out waitRunMC);

            // Is not reservate event (MessageCenter run)
            if (false == waitRunMC)
            {
                // The executable name gets "64" in a 64-bit process, e.g. BraraVex64.exe,
                // otherwise BraraVex.exe.
                System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, String.Format("BraraVex{0}.exe", Environment.Is64BitProcess ? "64" : "")));
                System.Diagnostics.Process process = new System.Diagnostics.Process { StartInfo = startInfo };
                process.Start();
            }

            // A pending file name in the studies settings opens it in PLEditor.exe and is then
            // cleared, so it launches once.
            if (!string.IsNullOrWhiteSpace(OBRITIA.Settings.Settings_Studies.NameFilePla))
            {
                System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "PLEditor.exe")) { Arguments = OBRITIA.Settings.Settings_Studies.NameFilePla };
                System.Diagnostics.Process process = new System.Diagnostics.Process { StartInfo = startInfo };
                process.Start();
                OBRITIA.Settings.Settings_Studies.NameFilePla = string.Empty;
            }
            #endregion
        }
        #endregion
    }
}
