/*
 * A view model for a plugin manager window. On construction it loads every plugin the
 * ICustomResolutionsManager reports into the observable Plugins collection, starts the editor
 * watcher and, if asked, hosts a WCF service backed by this object. Its commands add, remove,
 * toggle, inspect, test and copy plugins, and launch editor clients on background threads. Those
 * clients are kept in CRPluginClients under the synkJobEditors lock, which a single watcher thread
 * prunes by pinging them. Editors call back through ICRPluginCallBack to register, replace and
 * save projects. Window geometry and the remove-confirmation flag are read lazily from the
 * registry and written back in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CustomResolutionsManager.Interface;
using CustomResolutionsManager.Model;
using CustomResolutionsManager.Properties;
using CustomResolutionsManager.View;
using MessageCenterNet.Enum;
using MessageCenterNet.Model;
using Microsoft.Win32;
using ProductPathInfo;
using BrineLia;
using WPFControls;

namespace CustomResolutionsManager.ViewModel
{
	public class CRManagerVM : BaseViewModel, ICRPluginCallBack
	{
        #region Properties

        /// <summary>
        /// Registry section name shared by every setting this class reads in the getters and writes
        /// in Dispose.
        /// </summary>
        public static string RegMain
        {
            get { return "Custom Resolutions"; }
        }

        /// <summary>
        /// Lock object guarding CRPluginClients, the threadSynkJobEditors and isOpenJob flags, and
        /// the IsEnableManager changes made from background threads.
        /// </summary>
        private object synkJobEditors = new object();
        /// <summary>
        /// Null until first read, so the registry is consulted at most once; a setter assignment
        /// suppresses the registry read entirely.
        /// </summary>
        private int? _CRM_Height = null;
        public int CRM_Height
        {
            get
            {
                if (!_CRM_Height.HasValue)
                {
                    // Seeded with the default before the read, so 400 is what remains if
                    // ReadRegistryDouble leaves the ref value unchanged.
                    double Height = 400;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRM_Height", ref Height);
                    _CRM_Height = (int)Height;
                }
                return _CRM_Height.Value;
            }
            set
            {
                _CRM_Height = value;
            }
        }
        private int? _CRM_Width = null;
        public int CRM_Width
        {
            get
            {
                if (!_CRM_Width.HasValue)
                {
                    // Same lazy pattern as CRM_Height, with 1000 as the seed value.
                    double Width = 1000;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRM_Width", ref Width);
                    _CRM_Width = (int)Width;
                }
                return _CRM_Width.Value;
            }
            set
            {
                _CRM_Width = value;
            }
        }
        private int? _CRM_Top = null;
        public int CRM_Top
        {
            get
            {
                // Computed on every call, because it is also the fallback when the stored position
                // lies off every screen; it depends on CRM_Height, which may itself trigger a
                // registry read.
                double DefaultTop = UIHelper.GetDefaultTopPosition(System.Windows.Forms.Screen.PrimaryScreen, CRM_Height, PositionY.CENTER);
                if (!_CRM_Top.HasValue)
                {
                    double Top = DefaultTop;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRM_Top", ref Top);
                    _CRM_Top = (int)Top;
                }
                // Left is loaded here too because the visibility test below needs both coordinates
                // of the point.
                if (!_CRM_Left.HasValue)
                {
                    double Left = UIHelper.GetDefaultLeftPosition(System.Windows.Forms.Screen.PrimaryScreen, CRM_Width, PositionX.CENTER);
                    RegHelpers.ReadRegistryDouble(RegMain, "CRM_Left", ref Left);
                    _CRM_Left = (int)Left;
                }
                // If the saved top-left point lies in no screen's working area, only Top is reset
                // here; for example a saved Left of 5000 on a single 1920-wide screen fails
                // Contains and Top becomes the centred default, while CRM_Left applies the same
                // test to reset Left.
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains(_CRM_Left.Value, _CRM_Top.Value)))
                {
                    _CRM_Top = (int)DefaultTop;
                }
                return _CRM_Top.Value;
            }
            set
            {
                _CRM_Top = value;
            }
        }
        private int? _CRM_Left = null;
        public int CRM_Left
        {
            get
            {
                // Mirror of CRM_Top: both coordinates are loaded, and if the point is on no
                // screen, Left falls back to the horizontally centred position on the primary
                // screen.
                double DefaultLeft = UIHelper.GetDefaultLeftPosition(System.Windows.Forms.Screen.PrimaryScreen, CRM_Width, PositionX.CENTER);
                if (!_CRM_Top.HasValue)
                {
                    double Top = UIHelper.GetDefaultTopPosition(System.Windows.Forms.Screen.PrimaryScreen, CRM_Height, PositionY.CENTER);
                    RegHelpers.ReadRegistryDouble(RegMain, "CRM_Top", ref Top);
                    _CRM_Top = (int)Top;
                }
                if (!_CRM_Left.HasValue)
                {
                    double Left = DefaultLeft;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRM_Left", ref Left);
                    _CRM_Left = (int)Left;
                }
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains(_CRM_Left.Value, _CRM_Top.Value)))
                {
                    _CRM_Left = (int)DefaultLeft;
                }
                return _CRM_Left.Value;
            }
            set
            {
                _CRM_Left = value;
            }
        }
        private bool? _CRM_QuestionRemove = null;
        /// <summary>
        /// Stored as text; "True" or "false" parse to that value, while anything unparseable falls
        /// back to true, so the question is asked unless explicitly disabled.
        /// </summary>
        public bool CRM_QuestionRemove
        {
            get
            {
                bool defQuestionRemove = true;
                if (!_CRM_QuestionRemove.HasValue)
                {
                    string valueQuestionRemove = "true";
                    RegHelpers.ReadRegistryString(RegMain, "CRM_QuestionRemove", ref valueQuestionRemove);
                    bool parseValue = true;
                    if (bool.TryParse(valueQuestionRemove, out parseValue))
                    {
                        _CRM_QuestionRemove = parseValue;
                    }
                    else
                    {
                        _CRM_QuestionRemove = defQuestionRemove;
                    }
                }

                return _CRM_QuestionRemove.Value;
            }
            set
            {
                _CRM_QuestionRemove = value;
            }
        }
        private ICustomPluginInfo _pluginSelected;
        /// <summary>
        /// Button caption: TShowEditor when a running editor client reports the selected plugin's
        /// folder as its document, otherwise TOpenScript; read under the lock because the watcher
        /// thread edits CRPluginClients.
        /// </summary>
        public string TitleShowEditor
        {
            get
            {
                string title = Properties.Resources.TOpenScript;
                if (PluginSelected != null)
                {
                    lock (synkJobEditors)
                    {
                        if (CRPluginClients != null && CRPluginClients.Any(p => p.VerifierByDocument(PluginSelected.PluginFolder)))
                        {
                            title = Properties.Resources.TShowEditor;
                        }
                    }
                }
                return title;
            }
        }
        public ICustomResolutionsManager CRManager { get; set; } //Interface-Интерфейс диспетчера разрешений
        public ObservableCollection<ICustomPluginInfo> Plugins { get; set; } //Плагин
        /// <summary>
        /// Setting the selection raises change notifications for every property derived from it,
        /// including the editor caption, so bound controls re-evaluate together.
        /// </summary>
        public ICustomPluginInfo PluginSelected //Плагин выбранный
        {
            get { return _pluginSelected; }
            set
            {
                _pluginSelected = value;
                OnPropertyChanged(() => PluginSelected);
                OnPropertyChanged(() => IsPluginSelected);
                OnPropertyChanged(() => IsPluginSelectedAndNotBuildIn);
                OnPropertyChanged(() => IsPluginSelectedAndNotBuildInAndStatus);
                OnPropertyChanged(() => IsPluginSelectedAndEditable);
                OnPropertyChanged(() => TitleShowEditor);
            }
        }
        public bool IsPluginSelected
        {
            get
            {
                return PluginSelected != null;
            }
        }
        public bool IsPluginSelectedAndNotBuildInAndStatus
        {
            get
            {
                // True only for a selected non-built-in plugin whose status is neither None nor
                // Uncompiled.
                return PluginSelected != null && !PluginSelected.BuiltIn && PluginSelected.PluginStatus != StatusPlugin.None && PluginSelected.PluginStatus != StatusPlugin.Uncompiled;
            }
        }
        public bool IsPluginSelectedAndNotBuildIn
        {
            get
            {
                return PluginSelected != null && !PluginSelected.BuiltIn;
            }
        }
        public bool IsPluginSelectedAndEditable
        {
            get
            {
                return PluginSelected != null && PluginSelected.PluginStatus != StatusPlugin.ReadOnly;
            }
        }
        /// <summary>
        /// Editor clients that are currently running; access goes through synkJobEditors because
        /// NewCommand, OpenScriptProcess and the watcher thread all change it from different
        /// threads.
        /// </summary>
        private List<CRPluginClient> CRPluginClients { get; set; }
        /// <summary>
        /// True while the watcher thread from ThreadSynkJobEditors is running; prevents a second
        /// watcher from starting.
        /// </summary>
        private bool threadSynkJobEditors = false;
        public bool IsJobEditors
        {
            get
            {
                // If clients exist but no watcher runs, a watcher is started and the getter blocks
                // for 500 ms before reporting whether any client is still listed.
                if (CRPluginClients.Any() && !threadSynkJobEditors)
                {
                    ThreadSynkJobEditors();
                    Thread.Sleep(500);
                }
                return CRPluginClients.Any();
            }
        }
        /// <summary>
        /// True while OpenScriptProcess is working, so a second open request returns at once.
        /// </summary>
        private bool isOpenJob = false;
        private bool _isEnableManager = true;
        /// <summary>
        /// Доступность менеджера разрешений и открытие/создание редакторов
        /// </summary>
        public bool IsEnableManager
        {
            get { return _isEnableManager; }
            set
            {                
                _isEnableManager = value;
                OnPropertyChanged(() => IsEnableManager);
            }
        }
        /// <summary>
        /// WCF host created by InitService and closed in Dispose; null when no service was
        /// requested or opening never succeeded.
        /// </summary>
        private ServiceHost Host { get; set; }

        #endregion Properties

        #region CTOR

        /// <summary>
        /// Uses a fresh Manager and never starts the WCF service.
        /// </summary>
        public CRManagerVM()
            : base(null)
        {
            this.CRManager = new Manager();
            this.init(false);
        }
        public CRManagerVM(ICustomResolutionsManager crManager, bool isInitService = false)
            : base(null)
        {
            // A null manager is replaced by a new Manager, so CRManager is never null after
            // construction.
            if (crManager == null)
            {
                crManager = new Manager();
            }
            this.CRManager = crManager;
            this.init(isInitService);
        }
        /// <summary>
        /// Order matters: Plugins and CRPluginClients must exist before initPlugins fills the list
        /// and before the watcher thread starts reading the client list.
        /// </summary>
        private void init(bool isInitService = false)
        {
            Plugins = new ObservableCollection<ICustomPluginInfo>();
            lock (synkJobEditors)
            {
                CRPluginClients = new List<CRPluginClient>();
            }
            initPlugins();
            ThreadSynkJobEditors();
            if (isInitService)
            {
                InitService();
            }
        }
        #endregion CTOR

        #region Public methods

        #region Public Commands

        public ICommand AddCommand
        {
            get
            {
                // The command parameter is the owner window, used as Owner for the rename dialog.
                return new BaseCommand(
                (object wnd) =>
                {
                    //Выбор пользовательской библиотеки
                    OpenFileDialog dlg = new OpenFileDialog() { Filter = "dll Library|*.dll|zip Arhive|*.zip" };
                    if (dlg.ShowDialog() == true)
                    {
                        // Registration is retried while the manager reports a name clash and the
                        // user confirms a new name; cancelling the dialog ends the loop with
                        // Reg_NameAlreadyExists, which none of the branches below handles, so
                        // nothing is shown.
                        RegistrationResult res = RegistrationResult.Reg_OK;
                        TextEditResult resModal = TextEditResult.OK;
                        string name = "";
                        do
                        {
                            // name travels by ref, carrying the user's replacement name in and the
                            // manager's chosen name out.
                            res = CRManager.Register(dlg.FileName, ref name);
                            if (res == RegistrationResult.Reg_NameAlreadyExists)
                            {
                                TextEditView view = new TextEditView(Properties.Resources.MsgPluginNameExist, name, Properties.Resources.CRManagerTitle, TextEditResult.Cancel) { Owner = wnd as Window };
                                view.ShowDialog();
                                resModal = view.Result;
                                if (resModal == TextEditResult.OK)
                                {
                                    name = view.TextValue;
                                }
                            }

                        } while (res == RegistrationResult.Reg_NameAlreadyExists && resModal == TextEditResult.OK);

                        if (res == RegistrationResult.Reg_OK)
                        {
                            ICustomPluginInfo info = null;
                            // The new plugin is read from the last index of the manager and is
                            // added to Plugins only if no listed plugin already has its name.
                            CRManager.GetPluginInfo(CRManager.Count - 1, out info);
                            
                            if ((info != null) && !Plugins.Any(p => p.PluginName == info.PluginName))
                            {
                                Plugins.Add(new NotifyPluginInfoHolder(info));

                                MessageCenterClient.SendMessage(MessageType.Info, Properties.Resources.CRManagerTitle, string.Format(Properties.Resources.MsgChangesApplied, info.PluginName), null, null, true);
                                MessageBox.Show(string.Format(Properties.Resources.MsgPluginAdded, name), Properties.Resources.CRManagerTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else if ((res == RegistrationResult.Reg_FAIL))
                        {
                            // The error text uses the registered name when there is one, otherwise
                            // the selected file name, for example "lib.dll".
                            MessageBox.Show(string.Format(Properties.Resources.MsgPluginNotAdded, (string.IsNullOrWhiteSpace(name) ? Path.GetFileName(dlg.FileName) : name)), Properties.Resources.CRManagerTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else if (res == RegistrationResult.Reg_AlreadyRegistered)
                        {
                            // Selects the existing entry with the returned name; SingleOrDefault
                            // yields null if none matches and throws if several share that name.
                            PluginSelected = Plugins.SingleOrDefault(p => p.PluginName == name);
                            MessageBox.Show(string.Format(Properties.Resources.MsgPluginExist, name), Properties.Resources.CRManagerTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                },
                null
			);
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                return new BaseCommand(
                    () =>
                    {
                        if (this.PluginSelected != null)
                        {
                            // When confirmation is disabled, removal proceeds without asking; when
                            // it is enabled, this starts false and only a Yes answer sets it.
                            bool removePlugin = !CRM_QuestionRemove;

                            var resQ = WPFControls.CustomMessageBoxResult.Yes;
                            if (CRM_QuestionRemove)
                            {
                                resQ = WPFControls.CustomMessageBox.Show(string.Format(Properties.Resources.QuestionDeletePlugin, this.PluginSelected.PluginName), Properties.Resources.CRManagerTitle, WPFControls.CustomMessageBoxButtons.YesNoNotAsk, WPFControls.CustomMessageBoxImage.Question, WPFControls.CustomMessageBoxResult.No, null, 500, 400, false);
                                switch (resQ)
                                {
                                    // YesType and YesAll leave removePlugin false, because
                                    // confirmation was enabled to reach this switch.
                                    case CustomMessageBoxResult.YesType:
                                    case CustomMessageBoxResult.YesAll:
                                        break;
                                    case CustomMessageBoxResult.Yes:
                                        removePlugin = true;
                                        break;
                                    // The NotAsk answers also clear CRM_QuestionRemove, which
                                    // Dispose writes to the registry, so later removals skip the
                                    // question.
                                    case CustomMessageBoxResult.YesNotAsk:
                                        removePlugin = true;
                                        CRM_QuestionRemove = false;
                                        break;
                                    case CustomMessageBoxResult.No:
                                        removePlugin = false;
                                        break;
                                    case CustomMessageBoxResult.NoNotAsk:
                                        removePlugin = false;
                                        CRM_QuestionRemove = false;
                                        break;
                                    default:
                                        break;
                                }
                            }

                            if (removePlugin)
                            {
                                // Any editor open on this plugin's folder is closed before the
                                // plugin is unregistered.
                                lock (synkJobEditors)
                                {
                                    CRPluginClient plugin = this.CRPluginClients.SingleOrDefault(p => p.VerifierByDocument(PluginSelected.PluginFolder));
                                    if (plugin != null)
                                    {
                                        plugin.Close(false);
                                    }
                                }

                                MessageCenterClient.SendMessage(MessageType.Info, Properties.Resources.CRManagerTitle, string.Format(Properties.Resources.MsgChangesApplied, this.PluginSelected.PluginName), null, null, true);

                                this.CRManager.Unregister(this.PluginSelected.PluginGuid);
                                // The index is taken before removal so the selection can move to
                                // the next row; for example, with three plugins, removing index 1
                                // selects the item now at index 1, removing index 2 falls back to
                                // the last item, and an emptied list leaves the selection null.
                                int prevIndex = this.Plugins.IndexOf(this.PluginSelected);
                                this.Plugins.Remove(this.PluginSelected);

                                if (prevIndex < Plugins.Count) this.PluginSelected = this.Plugins.ElementAt(prevIndex);
                                else this.PluginSelected = this.Plugins.LastOrDefault();
                            }
                        }
                    },
                    null
                );
            }
        }

        public ICommand ChangeStatusCommand
        {
            get
            {
                return new BaseCommand(
                    () =>
                    {
                        if (this.PluginSelected != null)
                        {
                            MessageCenterClient.SendMessage(MessageType.Info, Properties.Resources.CRManagerTitle, string.Format(Properties.Resources.MsgChangesApplied, this.PluginSelected.PluginName), null, null, true);
                            // The message is sent before the toggle; activity is flipped directly
                            // on the selected info object.
                            this.PluginSelected.PluginActivity = (!this.PluginSelected.PluginActivity);
                        }
                    },
                    null
                );
            }
        }

        public ICommand DetailsCommand
        {
            get
            {
                return new BaseCommand(
                    (object wnd) =>
                    {
                        if (this.PluginSelected != null)
                        {
                            DetailsView view = new DetailsView();
                            // The details dialog binds straight to the selected plugin object and
                            // opens modally over the window passed as the parameter.
                            view.DataContext = this.PluginSelected;
                            view.Owner = wnd as Window;
                            view.ShowDialog();
                        }
                    },
                    null
                );
            }
        }

        public ICommand NewCommand
        {
            get
            {
                return new BaseCommand(
                    (object wnd) =>
                    {
                        // Work runs on a new thread so the UI stays responsive while the editor
                        // client starts; the manager is disabled for that time.
                        Thread newThread = new Thread(
                            new ThreadStart(
                                delegate
                                {
                                    lock (synkJobEditors)
                                    {
                                        IsEnableManager = false;
                                    }

                                    // The current tick count gives each client a distinct
                                    // identifier string.
                                    string pathCode = DateTime.Now.Ticks.ToString();
                                    CRPluginClient plugin = new CRPluginClient(pathCode, this);
                                    // A client that fails to initialise is dropped and never added
                                    // to the list, and the manager is still re-enabled below.
                                    if (plugin.IsInit)
                                    {
                                        lock (synkJobEditors)
                                        {
                                            this.CRPluginClients.Add(plugin);
                                        }

                                        // Ensures the watcher runs now that the list is non-empty;
                                        // it does nothing if a watcher is already running.
                                        ThreadSynkJobEditors();
                                        plugin.NewProject();
                                    }

                                    lock (synkJobEditors)
                                    {
                                        IsEnableManager = true;
                                    }

                                }
                                )
                            );
                        newThread.Start();
                    },
                    null
                );
            }
        }

        public ICommand OpenSctriptCommand
        {
            get
            {
                return new BaseCommand(
                    () =>
                    {
                        // The actual work, including its re-entrancy guard, is in
                        // OpenScriptProcess.
                        Thread newThread = new Thread(new ThreadStart(OpenScriptProcess));
                        newThread.Start();
                    },
                    null
                );
            }
        }

        public ICommand TestPluginCommand
        {
            get
            {
                return new BaseCommand(
                    (object x) =>
                    {
                        if (this.PluginSelected != null)
                        {
                            string fileName = this.PluginSelected.FileName;
                            // Non-built-in plugins with a folder are tested from their copy under
                            // the custom resolutions path using ActualFileName; others use
                            // FileName as it stands.
                            if (!this.PluginSelected.BuiltIn && !string.IsNullOrWhiteSpace(this.PluginSelected.PluginFolder))
                            {
                                fileName = Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, this.PluginSelected.PluginFolder, this.PluginSelected.ActualFileName);
                            }

                            // The testing tool executable is started only if both it and the
                            // plugin file exist; launch errors are traced and otherwise ignored.
                            if (File.Exists(fileName) && File.Exists(Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "CustomResolutionsTestingTools.exe")))
                            {
                                try
                                {
                                    // The plugin path is passed as a single quoted /path:
                                    // argument, so paths with spaces stay intact.
                                    Process process = new Process() { StartInfo = new ProcessStartInfo() { FileName = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "CustomResolutionsTestingTools.exe"), Arguments = string.Format("/path:\"{0}\"", fileName) } };
                                    process.Start();
                                   
                                }
                                catch (Exception exp)
                                {
                                    Trace.TraceError("{0}\r{1}", exp.Message, exp.StackTrace);
                                }
                            }
                        }
                    },
                    null
                );
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                return new BaseCommand(
                    (object item) =>
                    {
                        // The parameter is the row item; anything other than a
                        // NotifyPluginInfoHolder is ignored.
                        NotifyPluginInfoHolder plugin = item as NotifyPluginInfoHolder;
                        if (plugin != null)
                        {
                            // Produces one tab-separated line: name, vendor, localised activity
                            // text, status text, GUID and description.
                            System.Windows.Clipboard.SetText(
                                string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
                                    plugin.PluginName,
                                    plugin.PluginVendor,
                                    plugin.PluginActivity ? Properties.Resources.TActive : Properties.Resources.TInactive,
                                    plugin.PluginStatusView,
                                    plugin.PluginGuid,
                                    plugin.PluginDescription
                                ));
                        }
                    },
                    null
                );
            }
        }

        #endregion Public Commands

        /// <summary>
        /// Shuts the service host, persists the settings and finally asks the manager to save all
        /// plugins.
        /// </summary>
        public override void Dispose()
        {
            if (Host != null)
            {
                // Close is attempted first and Abort afterwards, each with exceptions swallowed,
                // so a faulted host does not stop the settings from being saved.
                try
                {
                    Host.Close();
                }
                catch (System.Exception) { }
                try
                {
                    Host.Abort();
                }
                catch (System.Exception) { }
                Host = null;
            }

            RegHelpers.SaveRegistryString(RegMain, "CRM_QuestionRemove", CRM_QuestionRemove.ToString());
            RegHelpers.SaveRegistryString(RegMain, "CRM_Height", CRM_Height.ToString());
            RegHelpers.SaveRegistryString(RegMain, "CRM_Width", CRM_Width.ToString());
            // Reading CRM_Top and CRM_Left here runs their on-screen checks, so a stored position
            // that lies on no screen is saved as the centred default.
            RegHelpers.SaveRegistryString(RegMain, "CRM_Top", CRM_Top.ToString());
            RegHelpers.SaveRegistryString(RegMain, "CRM_Left", CRM_Left.ToString());

            CRManager.SaveAll();
        }

        /// <summary>
        /// True when no listed plugin already has this exact name, with a case-sensitive
        /// comparison.
        /// </summary>
        public bool CheckValid(string name)
        {
            return !Plugins.Any(p => p.PluginName == name);
        }


        #region ICRPluginCallBack

        /// <summary>
        /// On success the manager fills projectPath; the matching plugin is then looked up by
        /// folder so it can be shown in the list.
        /// </summary>
        public bool RegisterProject(ref string filePath, string name, string vendor, string description, string guid, out string projectPath)
        {
            RegistrationResult resReg = CRManager.RegisterProject(ref filePath, name, vendor, description, guid, out projectPath);
            if (resReg == RegistrationResult.Reg_OK)
            {
                ICustomPluginInfo info = null;
                for (int i = 0; i < CRManager.Count; i++)
                {
                    CRManager.GetPluginInfo(i, out info);
                    if (info != null && info.PluginFolder == projectPath)
                    {
                        break;
                    }
                    // Reset on each non-matching pass, so info is null after the loop unless a
                    // folder matched.
                    info = null;
                }
                if (info != null)
                {
                    // The addition is queued with Post onto syncContext rather than made on the
                    // calling thread, and the method returns true before the item is added.
                    syncContext.Post(__ => Plugins.Add(new NotifyPluginInfoHolder(info)), null);
                }
                return true;
            }

            // On failure projectPath is overwritten with an empty string, whatever the manager
            // set.
            projectPath = string.Empty;
            return false;
        }

        public bool ReplaceProject(string projectPath, string filePath, out string error)
        {
            RegistrationResult resReg = CRManager.ReplaceProject(projectPath, filePath, out error);
            if (resReg == RegistrationResult.Reg_OK)
            {
                // The list entry is matched by PluginFolder; when it is found, it is reactivated
                // and every bound property is refreshed so the replaced build shows up.
                NotifyPluginInfoHolder plugin = Plugins.SingleOrDefault(i => i.PluginFolder == projectPath) as NotifyPluginInfoHolder;
                if (plugin != null)
                {
                    plugin.PluginActivity = true;
                    MessageCenterClient.SendMessage(MessageType.Info, Properties.Resources.CRManagerTitle, string.Format(Properties.Resources.MsgChangesApplied, plugin.PluginName), null, null, true);
                    plugin.OnNotifyChangedAll();
                    OnPropertyChanged(() => PluginSelected);
                    OnPropertyChanged(() => IsPluginSelected);
                    OnPropertyChanged(() => IsPluginSelectedAndNotBuildIn);
                    OnPropertyChanged(() => IsPluginSelectedAndNotBuildInAndStatus);
                    OnPropertyChanged(() => IsPluginSelectedAndEditable);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет есть ли такой дубликат плагина. Сравнивается папка с плагином
        /// </summary>
        /// <param name="projectPath">путь к папке с плагином</param>
        /// <returns>Да/Нет</returns>
        public bool IsPluginContains(string projectPath)
        {
            // Unlike the other callbacks, this compares the full path built from the custom
            // resolutions folder, not the bare PluginFolder.
            return this.Plugins != null && this.Plugins.Any(p => !string.IsNullOrWhiteSpace(p.PluginFolder) && Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, p.PluginFolder) == projectPath);
        }

        /// <summary>
        /// когда файл сохраняется, необходимо оповестить чтобы обновился хеш
        /// </summary>
        /// <param name="projectPath"></param>
        public void SaveProject(string projectPath)
        {
            // Matches by folder name; SingleOrDefault throws if several plugins share a folder,
            // and nothing happens when none matches.
            NotifyPluginInfoHolder plug = Plugins.SingleOrDefault(i => i.PluginFolder == projectPath) as NotifyPluginInfoHolder;
            if (plug != null)
            {
                plug.OnNotifyChangedAll();
            }
        }

        /// <summary>
        /// Проверка связи
        /// </summary>
        /// <returns>Ответ сервера</returns>
        public bool Ping()
        {
            // Always returns true, so a successful call alone shows the callback is reachable.
            return true;
        }

        /// <summary>
        /// Unknown folders yield three empty strings instead of nulls, so callers always receive
        /// usable values.
        /// </summary>
        public void GetInfoProject(string projectPath, out string name, out string vendor, out string description)
        {
            NotifyPluginInfoHolder plugin = Plugins.SingleOrDefault(i => i.PluginFolder == projectPath) as NotifyPluginInfoHolder;
            if (plugin != null)
            {
                name = plugin.PluginName;
                vendor = plugin.PluginVendor;
                description = plugin.PluginDescription;
            }
            else
            {
                name = string.Empty;
                vendor = string.Empty;
                description = string.Empty;
            }
        }

        #endregion ICRPluginCallBack

        #endregion Public methods

        #region Private Methods

        private void InitService()
        {
            // Opening runs on its own thread, making up to 10 attempts 500 ms apart; if every
            // attempt fails, about 5 seconds pass and Host keeps the last instance that failed to
            // open.
            Thread thrService = new Thread(
                delegate()
                {
                    bool trying = true;
                    int attempt = 10;
                    while (trying && attempt > 0)
                    {
                        try
                        {
                            // Each attempt builds a new service and host, because a host whose
                            // Open failed cannot be reopened.
                            ManagerService service = new ManagerService(this);
                            Host = new ServiceHost(service, new Uri[] { ManagerServiceClient.Address.Uri });
                            // Add a service endpoint.
                            Host.AddServiceEndpoint(
                                typeof(Interface.IManagerService),
                                ManagerServiceClient.Binding,
                                ManagerServiceClient.Address.Uri);

                            Host.Open();

                            trying = false;
                        }
                        catch (Exception exp)
                        {
                            trying = true;
                            Thread.Sleep(500);
                            attempt--;
                            Trace.TraceError("Error InitService WCF - {0}", exp.Message);
                        }
                    }
                }
            );
            thrService.Start();
        }

        private void initPlugins()
        {
            // The list is cleared and the manager reloaded, so calling this again rebuilds the
            // list rather than appending to it; null entries are skipped.
            Plugins.Clear();
            CRManager.LoadAll();
            for (int i = 0; i < CRManager.Count; i++)
            {
                ICustomPluginInfo plugin = null;
                CRManager.GetPluginInfo(i, out plugin);
                if (plugin != null)
                {
                    this.Plugins.Add(new NotifyPluginInfoHolder(plugin));
                }
            }

        }

        /// <summary>
        /// Метод который проверяет какие выполняются в данный момент редакторы плагинов 
        /// </summary>
        private void ThreadSynkJobEditors()
        {
            lock (synkJobEditors)
            {
                // The flag is tested and set under the lock, so concurrent callers start at most
                // one watcher.
                if (!threadSynkJobEditors)
                {
                    threadSynkJobEditors = true;
                    Thread thrService = new Thread(
                        delegate()
                        {
                            bool continueThread = true;
                            bool needRefresh;
                            while (continueThread)
                            {
                                needRefresh = false;
                                lock (synkJobEditors)
                                {
                                    // The empty check comes before pinging, so the watcher runs
                                    // one more pass after the last client goes; for example, a
                                    // single client that fails its ping is removed in one pass and
                                    // the loop ends in the next.
                                    if (!this.CRPluginClients.Any()) continueThread = false;

                                    for (int i = 0; i < this.CRPluginClients.Count; i++)
                                    {
                                        if (!this.CRPluginClients[i].Ping())
                                        {
                                            needRefresh = true;
                                            // The index is stepped back after RemoveAt so the
                                            // element that shifted into slot i is pinged too.
                                            this.CRPluginClients.RemoveAt(i);
                                            i--;
                                        }
                                    }
                                }

                                if (needRefresh)
                                {
                                    // Raised outside the lock, and only when a client was removed,
                                    // so the caption can switch back from "show" to "open".
                                    OnPropertyChanged(() => TitleShowEditor);
                                }

                                Thread.Sleep(1000);
                            }

                            lock (synkJobEditors)
                            {
                                // Cleared under the lock so a later ThreadSynkJobEditors call can
                                // start a new watcher.
                                threadSynkJobEditors = false;
                            }
                        }
                    );
                    thrService.Start();
                }
            }
        }

        private void OpenScriptProcess()
        {
            // Stays true only if another open is already in progress, in which case the method
            // returns at once without touching any state.
            bool allowWork = true;
            lock (synkJobEditors)
            {
                if (!isOpenJob)
                {
                    IsEnableManager = false;
                    isOpenJob = true;
                    allowWork = false;
                }
            }

            if (allowWork) return;
           
            // The selection is captured once, so later UI changes do not affect this run.
            ICustomPluginInfo plugin = this.PluginSelected;
            if (plugin != null && !string.IsNullOrWhiteSpace(plugin.PluginFolder))
            {
                string DirectoryPath = Path.Combine(ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath, plugin.PluginFolder);
                // Candidate source files in priority order: the DLL name with "dll" replaced by
                // "cs" (for example "Scale.dll" gives "Scale.cs"), then "plugin.cs"; the first
                // that exists in the folder is used.
                string[] files = new string[] { plugin.FileName.Replace("dll", "cs"), "plugin.cs" };
                string projectFile = files.Where(fe => File.Exists(Path.Combine(DirectoryPath, fe))).FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(projectFile))
                {
                    lock (synkJobEditors)
                    {
                        // If an editor already has this folder open, it is flashed instead of
                        // starting a second one, and the flags are reset before the early return.
                        CRPluginClient pluginEdit = this.CRPluginClients.SingleOrDefault(p => p.VerifierByDocument(plugin.PluginFolder));
                        if (pluginEdit != null)
                        {
                            pluginEdit.Flash();
                            IsEnableManager = true;
                            isOpenJob = false;
                            return;//Уже открыт         
                        }
                    }

                    string pathCode = DateTime.Now.Ticks.ToString();
                    CRPluginClient plugin2 = new CRPluginClient(pathCode, this);
                    if (plugin2.IsInit)
                    {
                        lock (synkJobEditors)
                        {
                            this.CRPluginClients.Add(plugin2);
                        }
                        ThreadSynkJobEditors();
                        // The editor receives the folder, the full source path and the plugin's
                        // name, vendor and description.
                        plugin2.OpenProject(plugin.PluginFolder, Path.Combine(DirectoryPath, projectFile), plugin.PluginName, plugin.PluginVendor, plugin.PluginDescription);
                    }
                }
            }
            // Reached on every path except the already-open return, so the manager is always
            // re-enabled.
            lock (synkJobEditors)
            {
                IsEnableManager = true;
                isOpenJob = false;
            }
            // The short pause gives a new editor time to register its document before the caption
            // is re-evaluated.
            Thread.Sleep(500);
            OnPropertyChanged(() => TitleShowEditor);
        }

        #endregion Private Methods
	}
}
