/*
 * Runs one backup behind a progress window or, when no window is given, in quiet mode. DoBackup
 * starts SettingsManager.CollectSettings on a new thread, either for a file the user chose or for
 * an archive named after a scheduler. IsBackuped, guarded by SyncBackuped, lets only one run
 * start, and CancelBackup clears it. The view model is handed to SettingsManager as its progress
 * process, and the members that touch the UI are routed through syncContext. Finished reports the
 * outcome through the message center, rotates or marks scheduled archives and then closes the
 * window or shuts the application down.
 */
using MessageCenterNet.Enum;
using MessageCenterNet.Model;
using ProductPathInfo;
using BrineLia;
using BrineLia.SyraRia;
using BrineLia.SyraRia.JobView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRITIA;
using OBRITIA.Settings;
using UserDataBackup.Properties;
using WPFControls;
using MesType = MessageCenterNet.Enum.MessageType;
using TD = OBRITIA.TypeData;
using ProductInfo = ProductPathInfo.ProductPathInfo;

namespace UserDataBackup.ViewModels
{
    internal class BackupProgressWindowViewModel : BaseViewModel, IProgressProcess
    {
        /// <summary>
        /// Starts true, so the progress view is shown unless a caller turns it off.
        /// </summary>
        private bool _isViewProgress = true;
        /// <summary>
        /// Lock object for _message only, kept separate from SyncBackuped.
        /// </summary>
        private object syncMessage = new object();

        /// <summary>
        /// Categories chosen for backup; both DoBackup overloads pass them unchanged to
        /// CollectSettings.
        /// </summary>
        private IEnumerable<ISettingsCategory> LSettings { get; set; }

        /// <summary>
        /// Guards IsBackuped; DoBackup, IsDoProgress and CancelBackup all lock on it.
        /// </summary>
        private object SyncBackuped;
        /// <summary>
        /// The scheduler name and the full archive path are set only by the scheduler overload of
        /// DoBackup, and Finished reads them to rotate or mark archives.
        /// </summary>
        private string _message, _nameScheduler = "", _pathFileScheduler = "";
        private bool _isScheduler;
        /// <summary>
        /// Number of scheduled archives that Finished keeps in the backup folder after a successful
        /// run.
        /// </summary>
        private int _copiesScheduler;

        public SettingsManager SettingsManager { get; set; }

        /// <summary>
        /// True from the first DoBackup call until CancelBackup clears it; while it is true,
        /// further DoBackup calls return without starting a thread.
        /// </summary>
        private bool IsBackuped { get; set; }

        /// <summary>
        /// The worker running CollectSettings; CancelBackup checks its state before doing anything.
        /// </summary>
        private Thread ThreadBackup { get; set; }

        public bool IsViewProgress
        {
            get
            {
                return _isViewProgress;
            }

            set
            {
                _isViewProgress = value;
                OnPropertyChanged(() => IsViewProgress);
            }
        }

        public string TitleProgress
        {
            // The product name is inserted into the localized title, which also serves as the
            // fallback caption in UserRequest and as the caption of the cancel dialog.
            get { return string.Format(Resources.TitleProgressBackup, ProductInfo.ProductName); }
        }

        public Stream IconProgress
        {
            // Opens a new resource stream on every read; the icon is packed in the UserDataBackup
            // assembly.
            get { return Application.GetResourceStream(new Uri($"pack://application:,,,/UserDataBackup;component/Resources/backup.ico")).Stream; }
        }

        public string Message
        {
            get
            {
                // Reads and writes share syncMessage, so a read on one thread never overlaps a
                // write on another; the change notification is raised while the lock is held.
                lock (syncMessage)
                    return _message;
            }
            set
            {
                lock (syncMessage)
                {
                    _message = value;
                    OnPropertyChanged(() => Message);
                }
            }
        }

        /// <summary>
        /// Hides the owner window for the whole run, and Finished makes it visible again only after
        /// a manual stop. A non-null Window must have an Owner.
        /// </summary>
        public BackupProgressWindowViewModel(Window window, IEnumerable<ISettingsCategory> catSettings):base(window)
        {
            if (Window != null)
                Window.Owner.Visibility = Visibility.Hidden;

            LSettings = catSettings;
            SyncBackuped = new object();

            // ProcessTitle is set before the manager is created, and the manager then receives
            // this view model together with the message texts.
            SettingsManager.ProcessTitle = TitleProgress;
            SettingsManager = new SettingsManager(this, GetMessagesSources());
        }

        public ICommand CancelProgressCommand
        {
            get
            {
                // Builds a new command on every read. A bool parameter of true cancels without
                // asking the user; any other parameter, including null, leads to the confirmation
                // dialog.
                return new BaseCommand((obj) => {
                    bool isQuiet = false;
                    if (obj != null && obj is bool)
                        isQuiet = (bool)obj;

                    CancelBackup(isQuiet);
                });
            }
        }

        /// <summary>
        /// Maps each message kind that SettingsManager can report to its localized text; the eleven
        /// entries are rebuilt on each call.
        /// </summary>
        public Dictionary<MsgTypeSource, string> GetMessagesSources()
        {
            return new Dictionary<MsgTypeSource, string> {
                                {
                                    MsgTypeSource.MessageNotFound, Resources.MsgTypeMessageNotFound
                                },
                                {
                                    MsgTypeSource.WaitCalculatingArchiveSize, Resources.MsgTypeWaitCalculatingArchiveSize
                                },
                                {
                                    MsgTypeSource.Mb, Resources.MB
                                },
                                {
                                    MsgTypeSource.NotSpaceOnDrive, Resources.MsgTypeNotSpaceOnDrive
                                },
                                {
                                    MsgTypeSource.CollectInfo, Resources.MsgTypeCollectInfo
                                },
                                {
                                    MsgTypeSource.File, Resources.MsgTypeFile
                                },
                                {
                                    MsgTypeSource.ErrorFileNotSpaceOnDrive, Resources.MsgTypeErrorFileNotSpaceOnDrive
                                },
                                {
                                    MsgTypeSource.DeleteTempFiles, Resources.MsgTypeDeleteTempFiles
                                },
                                {
                                    MsgTypeSource.ArchiveCreated, Resources.ArchiveCreated
                                },
                                {
                                    MsgTypeSource.ArchiveVersion, Resources.ArchiveVersion
                                },
                                {
                                    MsgTypeSource.CurrentProduct, Resources.CurrentProduct
                                }
                            };
        }

        /// <summary>
        /// Asks the user and returns the answer. Without a window it only forwards the text to the
        /// message center and returns None, so a caller in quiet mode never gets OK or Yes.
        /// </summary>
        public CustomMessageBoxResult UserRequest(string Message, string Title, CustomMessageBoxButtons button, CustomMessageBoxImage img)
        {
            CustomMessageBoxResult res = CustomMessageBoxResult.None;

            if (this.Window != null)
            {
                // When called from a thread other than syncContext's, posts the same call to
                // syncContext and polls every 200 ms until it has run. The calling thread
                // therefore blocks until the dialog is answered and then returns that answer.
                if (syncContext != SynchronizationContext.Current)
                {
                    bool isSyncExecuted = false;
                    syncContext.Post(_ => {
                        res = UserRequest(Message, Title, button, img);
                        isSyncExecuted = true;
                    }, null);
                    while (!isSyncExecuted)
                        Thread.Sleep(200);
                }
                else
                    res = CustomMessageBox.Show(Message, (string.IsNullOrWhiteSpace(Title) ? TitleProgress : Title), button, img, CustomMessageBoxResult.OK, Window, 500, 400, false);
            }
            else
            {
                MesType messageType = MesType.Error;
                // Information maps to Info, and Warning and Exclamation map to Warning; every
                // other image falls back to Error.
                switch (img)
                {
                    case CustomMessageBoxImage.Information:
                        messageType = MesType.Info;
                        break;
                    case CustomMessageBoxImage.Warning:
                    case CustomMessageBoxImage.Exclamation:
                        messageType = MesType.Warning;
                        break;
                    default:
                        messageType = MesType.Error;
                        break;
                }

                MessageCenterClient.SendMessage(messageType, string.IsNullOrWhiteSpace(Title) ? TitleProgress : Title, Message, null, null, false);
            }

            return res;
        }

        /// <summary>
        /// The check and the set of IsBackuped happen inside one lock, so when two calls race only
        /// one of them starts a worker.
        /// </summary>
        public void DoBackup(string filePath, string fileName)
        {
            lock (SyncBackuped)
            {
                if (IsBackuped)
                    return;

                IsBackuped = true;
            }

            // CollectSettings runs on a new thread, so this method returns at once.
            ThreadBackup = new Thread(() => {
                SettingsManager.CollectSettings(LSettings, filePath, fileName);
            });

            ThreadBackup.Start();
        }

        public void DoBackup(string nameScheduler, string pathBackup, int countCopies)
        {
            lock (SyncBackuped)
            {
                if (IsBackuped)
                    return;

                IsBackuped = true;
            }

            _isScheduler = true;
            _nameScheduler = nameScheduler;
            // Example: scheduler Daily in a 64-bit process with ProductVersion 12.3.456 gives
            // Daily-BraraVex64_Version_12.3_(Build 456)_Backup-, then day_month_year-hour_minute
            // without zero padding, then .mcsettings. A 32-bit process leaves out the 64.
            // ProductVersion needs at least three dot-separated parts.
            _pathFileScheduler = Path.Combine(pathBackup, string.Format("{0}-BraraVex{1}_Version_{2}_(Build {3})_Backup-{4}_{5}_{6}-{7}_{8}.mcsettings",
                        nameScheduler, (Environment.Is64BitProcess ? "64" : ""), $"{ProductInfo.ProductVersion.Split('.')[0]}.{ProductInfo.ProductVersion.Split('.')[1]}",
                                    ProductInfo.ProductVersion.Split('.')[2], DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute));
            _copiesScheduler = countCopies;
            
            ThreadBackup = new Thread(() => {
                // The full archive path goes in the file-name argument, and the folder argument is
                // empty.
                SettingsManager.CollectSettings(LSettings, "", _pathFileScheduler);
            });

            ThreadBackup.Start();
        }

        /// <summary>
        /// Reads the flag under SyncBackuped; it turns false after a quiet cancel or a cancel the
        /// user confirmed.
        /// </summary>
        public bool IsDoProgress()
        {
            bool res;

            lock (SyncBackuped)
                res = IsBackuped;

            return res;
        }

        /// <summary>
        /// Quiet mode means there is no window, so messages go to the message center instead of
        /// dialogs.
        /// </summary>
        public bool IsQuietMode()
        {
            return Window == null;
        }

        /// <summary>
        /// Runs all outcome handling on syncContext. When isJob is true, isSuccess true means
        /// success, null means the run finished with errors and false means a critical error. When
        /// isJob is false, true or null means the user stopped the run. lSettings may carry the
        /// archive path under TypeData.File and a bool under TypeData.PersonalInfo.
        /// </summary>
        public void Finished(bool? isSuccess, bool isJob, Dictionary<TD, object> lSettings = null)
        {
            syncContext.Post(sync => {
                if (Window != null)
                    Window.Close();

                string title = $"{ProductPathInfo.ProductPathInfo.ProductName} {Resources.TitleBackup}";

                if (isSuccess == null || (bool)isSuccess)
                {
                    if (isJob)
                    {
                        if (isSuccess != null)
                        {
                            Trace.TraceInformation("Backup completed successfully");

                            // The success notice passes explorer with /select so the new archive
                            // is highlighted. A PersonalInfo value of true adds a second,
                            // error-level notice built from BackupCompletedPersonalInfo.
                            if(lSettings != null && lSettings.ContainsKey(TypeData.File))
                            {
                                MessageCenterClient.SendMessageService(MesType.Info
                                   , title
                                   , string.Format(Resources.BackupCompletedSuccess, lSettings[TypeData.File])
                                   , "explorer", $"/select,\"{lSettings[TypeData.File]}\"");

                                if (lSettings.ContainsKey(TypeData.PersonalInfo) && lSettings[TypeData.PersonalInfo] is bool && (bool)lSettings[TypeData.PersonalInfo])
                                    MessageCenterClient.SendMessageService(MesType.Error
                                    , title
                                     , string.Format(Resources.BackupCompletedPersonalInfo, lSettings[TypeData.File]));
                            }

                            if (_isScheduler)
                            {
                                // Rotation candidates are files in the archive folder whose name
                                // contains the scheduler name and whose extension contains
                                // mcsettings, both compared case-insensitively. This also matches
                                // archives that were renamed with the Error_ prefix.
                                var lastMarkResult = Directory.GetFiles(Path.GetDirectoryName(_pathFileScheduler)).Where(s => s.ToLowerInvariant().Contains(_nameScheduler.ToLowerInvariant()) &&
                                                                                                                    Path.GetExtension(s).ToLowerInvariant().Contains("mcsettings")).ToArray();

                                string[] lastMarkFiles;
                                // Error-marked archives are deleted and dropped from the
                                // candidates, so they don't count toward the number of copies
                                // kept.
                                if ((lastMarkFiles = lastMarkResult.Where(s => s.ToLowerInvariant().Contains($"error_{_nameScheduler.ToLowerInvariant()}")).ToArray()).Any())
                                {
                                    lastMarkResult = lastMarkResult.Where(s => !lastMarkFiles.Contains(s)).ToArray();
                                    foreach (var item in lastMarkFiles)
                                    {
                                        try
                                        {
                                            File.Delete(item);
                                        }
                                        catch (Exception ex)
                                        {
                                            Trace.TraceError($"{ex.Message}\r{ex.StackTrace}");
                                        }
                                    }
                                }

                                // Example: with 3 copies kept and 5 candidates, the two files with
                                // the oldest creation time are deleted. An entry is removed from
                                // the dictionary even when its delete fails, so the loop always
                                // ends.
                                if (lastMarkResult.Length > _copiesScheduler)
                                {
                                    var dTimeCreate = new Dictionary<string, DateTime>();
                                    foreach (string item in lastMarkResult)
                                        dTimeCreate.Add(item, new FileInfo(item).CreationTime);

                                    while (dTimeCreate.Count > _copiesScheduler)
                                    {
                                        var d = dTimeCreate.OrderBy(s => s.Value).First();
                                        try
                                        {
                                            File.Delete(d.Key);
                                        }
                                        catch (Exception ex)
                                        {
                                            Trace.TraceError($"{ex.Message}\r{ex.StackTrace}");
                                        }
                                        dTimeCreate.Remove(d.Key);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Trace.TraceInformation("Backup completed has errors");

                            // With a window and a result, the user gets a warning that points at
                            // the archive; otherwise a scheduled run marks its archive instead.
                            if (!IsQuietMode() && lSettings != null)
                            {
                                if (lSettings.ContainsKey(TypeData.File))
                                {
                                    MessageCenterClient.SendMessageService(MesType.Warning
                                       , title
                                       , string.Format(Resources.BackupCompletedWarning, lSettings[TypeData.File])
                                       , "explorer", $"/select,\"{lSettings[TypeData.File]}\"");

                                    if (lSettings.ContainsKey(TypeData.PersonalInfo) && lSettings[TypeData.PersonalInfo] is bool && (bool)lSettings[TypeData.PersonalInfo])
                                        MessageCenterClient.SendMessageService(MesType.Error
                                        , title
                                         , string.Format(Resources.BackupCompletedPersonalInfo, lSettings[TypeData.File]));
                                }
                            }
                            else if (_isScheduler)
                            {
                                // Only the latest failed archive keeps an error mark: earlier
                                // Error_ files for this scheduler are deleted, and then the
                                // current archive is renamed with an Error_ prefix.
                                var lMarkResult = Directory.GetFiles(Path.GetDirectoryName(_pathFileScheduler)).Where(s => s.ToLowerInvariant().Contains($"error_{_nameScheduler.ToLowerInvariant()}") &&
                                                                                                                                    Path.GetExtension(s).ToLowerInvariant().Contains("mcsettings")).ToArray();

                                try
                                {
                                    // Nothing is renamed if the archive file does not exist, and
                                    // any failure while renaming is only traced.
                                    if (File.Exists(_pathFileScheduler))
                                    {
                                        if (lMarkResult.Any())
                                        {
                                            foreach (var item in lMarkResult)
                                            {
                                                try
                                                {
                                                    File.Delete(item);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Trace.TraceError($"{ex.Message}\r{ex.StackTrace}");
                                                }
                                            }
                                        }

                                        var newmarkName = BrineLia.FileHelper.Combine(Path.GetDirectoryName(_pathFileScheduler), $"Error_{Path.GetFileName(_pathFileScheduler)}");

                                        File.Move(_pathFileScheduler, newmarkName);

                                        MessageCenterClient.SendMessageService(MesType.Warning
                                        , title
                                        , string.Format(Resources.BackupCompletedWarning, newmarkName)
                                        , "explorer", $"/select,\"{newmarkName}\"");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceError($"{ex.Message}\r{ex.StackTrace}");
                                }
                            }
                        }

                        // Every finished job, with or without errors, ends the application.
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        Trace.TraceInformation("Backup stoped manually");

                        // A manual stop returns to the owner window that the constructor hid; in
                        // quiet mode there is no window to return to, so the application ends.
                        if (this.Window != null)
                            Window.Owner.Visibility = Visibility.Visible;
                        else
                            Application.Current.Shutdown();
                    }
                }
                else
                {
                    Trace.TraceInformation("Backup stoped critical error");

                    // Sends the error notice with the path of FeedBack.exe in the product folder.
                    if (!IsQuietMode())
                        MessageCenterClient.SendMessageService(MesType.Error
                                        , title
                                        , Resources.BackupCompletedError
                                        , Path.Combine(ProductInfo.ProductPath, "FeedBack.exe"));

                    Application.Current.Shutdown();
                }
            }, null);
        }

        /// <summary>
        /// Acts only while the worker is running, suspended or waiting and a run is marked active.
        /// A quiet cancel clears the flag directly; otherwise the flag is cleared only if the user
        /// answers Yes. Clearing IsBackuped is the method's only effect, and the thread itself is
        /// left running.
        /// </summary>
        private void CancelBackup(bool isQuiet = false)
        {
            if (ThreadBackup != null &&
                (ThreadBackup.ThreadState == System.Threading.ThreadState.Running || ThreadBackup.ThreadState == System.Threading.ThreadState.Suspended || ThreadBackup.ThreadState == System.Threading.ThreadState.WaitSleepJoin))
            {
                lock (SyncBackuped)
                {
                    if (!IsBackuped)
                        return;

                    if (isQuiet)
                    {
                        IsBackuped = false;
                        return;
                    }

                    if (MessageBox.Show(string.Format(Resources.QuoteCancelBackup, ProductInfo.ProductName), TitleProgress, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        IsBackuped = false;
                }
            }
        }

        public override void Dispose()
        {
        }
    }
}
