/*
 * Shows the progress of the IProgressProcess held in DataContext and moves it to a tray icon when
 * the window leaves the normal state. OnStateChanged sets IsViewProgress from the window state,
 * and the PropertyChanged handler attached on each DataContext change creates or removes the tray
 * icon when that property changes. Closing while work is running cancels the work instead of
 * closing the window.
 */
using System.Windows;
using BrineLia.SyraRia;
using BrineLia;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using System.ComponentModel;
using System.IO;       // Need this for the icon file.

namespace OBRITIA.Views
{
    /// <summary>
    /// Логика взаимодействия для ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : PerMonitorDPIWindow
    {
        /// <summary>
        /// Tray icon with a progress popup; non-null only between initTray and deinitTray.
        /// </summary>
        private ExtendedNotifyIcon ni;

        public ProgressWindow()
        {
            InitializeComponent();
            ButtonsHidder.CreateHidder(this, true, false);

            DataContextChanged += ProgressWindow_DataContextChanged;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            var dc = DataContext as IProgressProcess;
            if (dc != null)
            {
                if (dc.IsDoProgress())
                {
                    dc.CancelProgressCommand.Execute(null);
                    // The first close while progress runs only requests cancellation and keeps the
                    // window open; a close after the work has stopped goes through.
                    e.Cancel = true;
                }
                else
                {
                    // A window closed while hidden in the tray removes its icon here.
                    if (!dc.IsViewProgress)
                        deinitTray();
                }
            }

            base.OnClosing(e);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            var dc = DataContext as IProgressProcess;
            if (dc != null)
            {
                // Only Normal counts as viewing, so both Minimized and Maximized hide the window.
                dc.IsViewProgress = WindowState == System.Windows.WindowState.Normal ? true : false;
                Visibility = dc.IsViewProgress ? Visibility.Visible : Visibility.Hidden;
            }
            base.OnStateChanged(e);
        }
        void ProgressWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old context is unsubscribed only when it is a Notify flagged by
            // isPropertyChanged; the new one is subscribed whenever it implements
            // INotifyPropertyChanged.
            if (e.OldValue != null && ((Notify)e.OldValue).isPropertyChanged)
            {
                ((Notify)e.OldValue).PropertyChanged -= ProgressWindow_PropertyChanged;
            }
            var newValue = e.NewValue as INotifyPropertyChanged;
            if (newValue != null)
            {
                newValue.PropertyChanged += ProgressWindow_PropertyChanged;
            }
        }

        void ProgressWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is taken from an expression so it matches the name the context raises for
            // IsViewProgress.
            if (e.PropertyName == Notify.GetPropertyName(() => (DataContext as IProgressProcess).IsViewProgress))
            {
                if ((DataContext as IProgressProcess).IsViewProgress)
                {
                    deinitTray();
                }
                else
                {
                    initTray();
                }
            }
        }

        void extendedNotifyIcon_OnShowWindow()
        {
            bool value = (DataContext as IProgressProcess).IsViewProgress;
        }

        void extendedNotifyIcon_OnMouseClick()
        {
            Show();
            // Restoring Normal runs OnStateChanged, which sets IsViewProgress true and shows the
            // window again.
            WindowState = System.Windows.WindowState.Normal;
        }

        void extendedNotifyIcon_OnHideWindow()
        {
            var dc = DataContext as IProgressProcess;
            if (dc != null)
            {
                bool value = dc.IsViewProgress;
            }
        }

        void initTray()
        {
            try
            {
                Border bd = new Border()
                {
                    Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Padding = new Thickness(10),
                };
                StackPanel sp = new StackPanel();
                sp.Children.Add(new TextBlock() { Text = Title });
                // The popup's ProgressControl shares the window's DataContext, so it shows the
                // same progress.
                sp.Children.Add(new ProgressControl() { DataContext = DataContext, Width = 400, Margin = new Thickness(5) });
                bd.Child = sp;

                ni = new ExtendedNotifyIcon(100, bd);
                ni.MouseLeave += extendedNotifyIcon_OnHideWindow;
                ni.MouseMove += extendedNotifyIcon_OnShowWindow;
                ni.MouseClick += extendedNotifyIcon_OnMouseClick;

                // The tray icon image is built from the context's IconProgress stream.
                Stream s = (DataContext as IProgressProcess).IconProgress;
                ni.targetNotifyIcon.Icon = new System.Drawing.Icon(s);
                ni.targetNotifyIcon.Visible = true;
            }
            catch (Exception){}
        }

        void deinitTray()
        {
            // Clearing ni lets initTray build a new icon on the next hide and makes repeated calls
            // harmless; Topmost is set true on every call.
            Topmost = true;
            if(ni!=null)
            {
                ni.targetNotifyIcon.Icon = null;
                ni.Dispose();
                ni = null;
            }
        }

        private void uiWindowMainNotification_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ni != null)
            {
                // While the pointer is over this element, the tray icon's mouse-leave event is
                // stopped from firing.
                ni.StopMouseLeaveEventFromFiring();
            }
        }

        private void uiWindowMainNotification_MouseLeave(object sender, MouseEventArgs e)
        {
            extendedNotifyIcon_OnHideWindow();
        }
    }
}
