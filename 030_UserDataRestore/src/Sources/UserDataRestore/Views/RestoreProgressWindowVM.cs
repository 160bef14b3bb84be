/*
 * Drives the progress window of a settings restore: the constructor hides the owner window and
 * builds a settings manager with this object as its progress callback, `DoRestore` runs the
 * restore on a separate STA thread, and `Finished` closes the window and decides how the app ends.
 * One flag, `IsRestored`, guarded by `SyncRestored`, is shared by all three steps. `DoRestore`
 * sets it, the cancel command clears it, and the restore code polls it through `IsDoProgress` to
 * stop early. `Finished` posts its work to `syncContext`, so closing windows and shutting down run
 * on that context rather than on the restore thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProductPathInfo;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using OBRITIA;
using OBRITIA.Settings;
using UserDataRestore.Properties;
using WPFControls;
using BrineLia;
using ThreadState = System.Threading.ThreadState;

namespace UserDataRestore.ViewModels
{
    internal class RestoreProgressWindowVM : BaseViewModel, IProgressProcess
    {        
        public RestoreProgressWindowVM(Window window)
            : base(window)
        {
            // The owner window stays hidden while the restore runs; `Finished` makes it visible
            // again only when the restore was stopped manually, and shuts the application down in
            // every other case.
            if (Window != null && Window.Owner != null)
            {
                Window.Owner.Visibility = Visibility.Hidden;
            }
            // Created before the settings manager exists, so the lock object is ready before
            // anything can call `DoRestore`, `IsDoProgress` or the cancel command.
            SyncRestored = new object();

            // `ProcessTitle` is assigned through the name `SettingsManager` before the property of
            // that name is set on the next line.
            SettingsManager.ProcessTitle = TitleProgress;
            // Passes this object as the progress callback, so the manager reaches `IsDoProgress`,
            // `Finished` and `Message` through it, along with the localized texts from
            // `GetMessagesSources`.
            SettingsManager = new OBRITIA.SettingsManager(this, GetMessagesSources());
        }

        #region Properties

        private bool _isViewProgress = true;
        public bool IsViewProgress
        {
            get { return _isViewProgress; }

            set
            {
                _isViewProgress = value;
                OnPropertyChanged(() => IsViewProgress);
            }
        }

        public SettingsManager SettingsManager { get; set; }

        private object syncMessage = new object();
        private string _message;

        public string TitleProgress
        {
            get { return String.Format(Resources.TitleProgressRestore, ProductPathInfo.ProductPathInfo.ProductName); }
        }

        public Stream IconProgress
        {
            get
            {
                // Opens the icon from the application's pack resources on every read and returns
                // that stream.
                return Application.GetResourceStream(new Uri("pack://application:,,,/UserDataRestore;component/Resources/restore.ico")).Stream;
            }
        }

        /// <summary>
        /// Reads and writes of `_message` are serialized by `syncMessage`, and the change
        /// notification is raised while the lock is still held.
        /// </summary>
        public String Message
        {
            get
            {
                lock (syncMessage)
                {
                    return _message;
                }
            }

            set
            {
                lock (syncMessage)
                {
                    _message = value;
                    OnPropertyChanged(()=> Message);
                }
            }
        }

        /// <summary>
        /// Guards `IsRestored`, which is true from the start of `DoRestore` until the user confirms
        /// a cancel.
        /// </summary>
        private object SyncRestored;
        private bool IsRestored { get; set; }
        private Thread ThreadRestore { get; set; }
        #endregion

        public ICommand CancelProgressCommand
        {
            get
            {
                // Each read of the property returns a new command object that wraps
                // `CancelRestore`.
                return new BaseCommand(() =>
                {
                    CancelRestore();
                });
            }
        }

        /// <summary>
        /// Maps each message kind the settings manager can report to its localized text; a kind
        /// missing from this table has no text here.
        /// </summary>
        public Dictionary<MsgTypeSource, string> GetMessagesSources()
        {
            return new Dictionary<MsgTypeSource, string>() 
            {
                {MsgTypeSource.MessageNotFound, Resources.MsgTypeMessageNotFound},
                {MsgTypeSource.RunningBackup, Resources.MsgTypeRunningBackup},
                {MsgTypeSource.CreateBackup, Resources.MsgTypeCreateBackup},
                {MsgTypeSource.Restore, Resources.MsgTypeRestore},
                {MsgTypeSource.UpdatingAppDatabases, Resources.MsgTypeUpdatingAppDatabases},
                {MsgTypeSource.DataUpdaterStarted, Resources.MsgTypeDataUpdaterStarted},
                {MsgTypeSource.ClearingASCIIData, Resources.MsgTypeClearingASCIIData},
                {MsgTypeSource.QuestAlreadyFileReplace, Resources.MsgTypeQuestAlreadyFileReplace},
                {MsgTypeSource.ArchiveCreated, Resources.ArchiveCreated},
                {MsgTypeSource.ArchiveVersion, Resources.ArchiveVersion},
                {MsgTypeSource.CurrentProduct, Resources.CurrentProduct},

            };
        }

        public CustomMessageBoxResult UserRequest(string Message, string Title, CustomMessageBoxButtons button, CustomMessageBoxImage img)
        {
            // Answers every question with Cancel without showing anything, whatever text, buttons
            // or image are passed.
            return CustomMessageBoxResult.Cancel;
        }



        public void DoRestore(IEnumerable<ISettingsCategory> catSettings, List<SettingsInfoCollect> userSettings, ProductSettingsInfo psiOfArchive, String arhiveName)
        {
            // The check and the set happen under one lock, so of two overlapping calls only the
            // first starts a thread and the second returns at once.
            lock(SyncRestored)
            {
                if(IsRestored)
                    return;
                IsRestored = true;
            }

            // The restore runs off the UI thread so the window stays responsive; the last argument
            // is an empty string.
            ThreadRestore = new Thread(() =>
                                       SettingsManager.RestoreSettings(catSettings, userSettings, psiOfArchive, arhiveName, ""));
            // The apartment state has to be set before `Start`, because it cannot be changed once
            // the thread is running.
            ThreadRestore.SetApartmentState(ApartmentState.STA);
            ThreadRestore.Start();
        }

        public bool IsDoProgress()
        {
            lock(SyncRestored)
            {
                // The restore code polls this value; it becomes false after a confirmed cancel,
                // which tells the restore loop to stop.
                return IsRestored;
            }
        }

        public bool IsQuietMode()
        {
            // With no window there is nobody to ask or show progress to, so a null window counts
            // as quiet mode.
            return Window == null;
        }

        public void Finished(bool? isSuccess, bool isJob, Dictionary<TypeData, object> lSettings = null)
        {
            // Posted rather than run directly because `Finished` is called from the restore
            // thread, while closing windows and `Application.Current.Shutdown` belong to the
            // context captured in `syncContext`.
            syncContext.Post(sync =>
                                 {
                                     if (Window != null)
                                     {
                                         Window.Close();
                                        var startupPath = String.Format("{0} {1}", ProductPathInfo.ProductPathInfo.ProductName, Resources.TitleRestore);
                                         // There are three outcomes. `isSuccess` null or true with
                                         // `isJob` true means the job ended (null means it ended
                                         // with errors), and a notice is sent before shutting
                                         // down. Null or true with `isJob` false means a manual
                                         // stop, and the owner window is shown again. False means
                                         // a critical error, and the app shuts down after an error
                                         // notice.
                                         if (!isSuccess.HasValue || isSuccess.Value)
                                         {
                                             if (isJob)
                                             {
                                                 if (isSuccess.HasValue)
                                                 {
                                                     Trace.TraceInformation("Restore completed successfully");
                                                     // The notice is sent only when both a file entry and
                                                     // an info entry are present. Explorer's `/select`
                                                     // switch then opens the folder with the `Info` path
                                                     // highlighted.
                                                     if (lSettings != null && lSettings.ContainsKey(TypeData.File) && lSettings.ContainsKey(TypeData.Info))
                                                     {
                                                         MessageCenterNet.Model.MessageCenterClient.SendMessageService(MessageCenterNet.Enum.MessageType.Info, startupPath, String.Format(Properties.Resources.RestoreCompletedSuccess, lSettings[TypeData.File]), "explorer", String.Format("/select,\"{0}\"", lSettings[TypeData.Info]));
                                                     }
                                                 }
                                                 else
                                                 {
                                                     Trace.TraceInformation("Restore completed has errors");
                                                     if (lSettings != null && lSettings.ContainsKey(TypeData.File) && lSettings.ContainsKey(TypeData.Info))
                                                     {
                                                         MessageCenterNet.Model.MessageCenterClient.SendMessageService(MessageCenterNet.Enum.MessageType.Warning, startupPath, String.Format(Properties.Resources.RestoreCompletedWarning, lSettings[TypeData.File]), "explorer", String.Format("/select,\"{0}\"", lSettings[TypeData.Info]));
                                                     }
                                                 }
                                                 Application.Current.Shutdown();
                                             }
                                             else
                                             {
                                                 Trace.TraceInformation("Restore stoped manually");
                                                 // The application keeps running after a manual stop,
                                                 // so the hidden owner window is shown again to let
                                                 // the user carry on.
                                                 if (Window.Owner != null)
                                                     Window.Owner.Visibility = Visibility.Visible;
                                             }
                                         }
                                         else
                                         {
                                             Trace.TraceInformation("Restore stoped critical error");
                                             if (lSettings != null && lSettings.ContainsKey(TypeData.File))
                                             {
                                                 // The error notice names `FeedBack.exe` in the
                                                 // product folder as its action instead of opening
                                                 // Explorer.
                                                 MessageCenterNet.Model.MessageCenterClient.SendMessageService(MessageCenterNet.Enum.MessageType.Error, startupPath, String.Format(Properties.Resources.RestoreCompletedError, lSettings[TypeData.File]), Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "FeedBack.exe"));
                                             }    
                                             Application.Current.Shutdown();
                                         }
                                     }
                                     else
                                     {
                                         // In quiet mode there is nothing to close or show, so
                                         // every outcome simply ends the application.
                                         Application.Current.Shutdown();
                                     }
                                 }, null);
        }

        private void CancelRestore()
        {
            // Cancelling is offered only while the thread is running, suspended or waiting; if it
            // has not started or has already ended, the command does nothing.
            if (ThreadRestore != null && (ThreadRestore.ThreadState==ThreadState.Running || ThreadRestore.ThreadState==ThreadState.Suspended || ThreadRestore.ThreadState==ThreadState.WaitSleepJoin))
            {
                lock (SyncRestored)
                {
                    // A restore that was already cancelled, or never started, gets no second
                    // confirmation.
                    if(!IsRestored)
                        return;

                    if (MessageBox.Show(String.Format(Resources.QuoteCancelRestore, ProductPathInfo.ProductPathInfo.ProductName),
                                        TitleProgress, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                        MessageBoxResult.Yes)
                    {
                        // Clearing the flag stops the work only when the restore code next checks
                        // `IsDoProgress`; the thread itself is not interrupted here.
                        IsRestored = false;
                    }
                }
            }
        }

        public override void Dispose()
        {
        }
    }
}
