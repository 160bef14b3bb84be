/*
 * Hosts the message list window and closes it by itself about five seconds after the shared
 * message collection becomes empty, unless a later change to that collection clears the pending
 * close first. It also keeps the window near the bottom-right of the primary screen whenever its
 * rendered size changes. The constructor captures the UI synchronization context, which later
 * carries both property-change handling and the delayed close back to the window's thread.
 * JobClose, guarded by synkClose, is the flag shared between the UI handler and the background
 * wait thread. Closing disposes the view model, and the right-click handlers pass a button's
 * CommandParameter to view model commands.
 */
using MessageCenterNet.Model;
using MessageCenterNet.ViewModel;
using BrineLia;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MessageCenterNet.View
{
    /// <summary>
    /// Логика взаимодействия для MessageCenterView.xaml
    /// </summary>
    public partial class MessageCenterView : Window
    {
        #region Properties
        private MessageCenterVM MessageCenterContext { get { return DataContext as MessageCenterVM; } }
        private SynchronizationContext synkContext { get; set; }
        bool JobClose;
        object synkClose = new object();
        #endregion Properties

        #region Fields
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Конструктор
        /// </summary>
        public MessageCenterView()
        {
            InitializeComponent();
            // Captured on the constructing thread so that Instance_PropertyChanged can tell when
            // an event arrives from another thread.
            synkContext = SynchronizationContext.Current;
            Messages.Instance.PropertyChanged += Instance_PropertyChanged;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Перегрузка метода инациализации
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events raised on other threads are posted to the captured context and handled again
            // there, so the code below runs on the window's thread.
            if (synkContext != SynchronizationContext.Current)
            {
                synkContext.Post(p => Instance_PropertyChanged(sender, e), null);
                return;
            }

            if (e.PropertyName == Notify.GetPropertyName(() => Messages.Instance.AllMessages))
            {
                // Any change to AllMessages clears the flag first, which tells an already waiting
                // close thread to give up.
                lock (synkClose) { JobClose = false; }

                if (!Messages.Instance.AllMessages.Any())
                {
                    lock (synkClose) { JobClose = true; }

                    // The thread checks every 500 ms until 5 s have passed, about ten checks. If
                    // JobClose stays true the whole time, Close is posted back to the UI thread.
                    new Thread(() =>
                    {
                        bool isClose = true;
                        DateTime timeCloseWait = DateTime.Now.AddSeconds(5);
                        while (isClose && DateTime.Now < timeCloseWait)
                        {
                            Thread.Sleep(500);

                            lock (synkClose)
                            {
                                if (!JobClose)
                                {
                                    isClose = false;
                                }
                            }
                        }
                        
                        // производим закрытие
                        if (isClose)
                        {
                            synkContext.Post(p => Close(), null);
                        }
                    }).Start();
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            OBRITIA.ExtendedNotifyIcon.GetWindowPosition((int)ActualWidth, (int)ActualHeight, false);
            
            // Anchors the window 8 px in from the right edge and 18 px up from the bottom of the
            // primary screen, recomputed on every size change.
            Left = UIHelper.GetDefaultLeftPosition(System.Windows.Forms.Screen.PrimaryScreen,
                                                            ActualWidth, PositionX.Right) - 8;

            Top = UIHelper.GetDefaultTopPosition(System.Windows.Forms.Screen.PrimaryScreen,
                                                        ActualHeight, PositionY.Bottom) - 18;
        }

        /// <summary>
        /// Перезапись закрытия
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (MessageCenterContext != null)
                MessageCenterContext.Dispose();

            base.OnClosing(e);
        }
        #endregion Methods

        /// <summary>
        /// A right-click on a message button runs CloseCommand with that message as parameter.
        /// Buttons without a CommandParameter are ignored.
        /// </summary>
        private void Button_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var uiButton = sender as Button;
            if (uiButton != null && uiButton.CommandParameter != null)
            {
                MessageCenterContext.CloseCommand.Execute(uiButton.CommandParameter);
            }
        }

        /// <summary>
        /// Same pattern as above, but runs ActivateCommand for the clicked message.
        /// </summary>
        private void Button_MouseActivateRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var uiButton = sender as Button;
            if (uiButton != null && uiButton.CommandParameter != null)
            {
                MessageCenterContext.ActivateCommand.Execute(uiButton.CommandParameter);
            }
        }
    }
}
