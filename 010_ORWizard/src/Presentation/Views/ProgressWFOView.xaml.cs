/*
 * Code-behind for a progress window. It mirrors the view model's pause state and the progress bar
 * value onto the taskbar button, and lets Escape close the window. Closing only goes ahead after
 * the view model agrees to stop through Brake. The window then detaches from and disposes the view
 * model and clears the taskbar progress.
 */
using BrineLia;
using BrineLia;
using BrineLia.SyraRia;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;

namespace ORWizard.Views
{
    /// <summary>
    /// Interaction logic for ProgressWFOView.xaml
    /// </summary>
    public partial class ProgressWFOView : Window
    {
        public ProgressWFOView()
        {
            BaseInit();
            ViewModel.ProgressWFOVM vm = DataContext as ViewModel.ProgressWFOVM;
            if (vm != null)
            {
                vm.Init();
            }
        }

        public ProgressWFOView(ref OptimizeManager.interop.IOptimizeManager iOptManager)
        {
            BaseInit();
            ViewModel.ProgressWFOVM vm = DataContext as ViewModel.ProgressWFOVM;
            if (vm != null)
            {
                vm.Init(ref iOptManager);
            }
        }

        /// <summary>
        /// The view model gets a reference back to this window, which OnClosing clears again.
        /// </summary>
        private void BaseInit()
        {
            InitializeComponent();
            ButtonsHidder.CreateHidder(this);

            BaseViewModel vm = DataContext as BaseViewModel;
            if (vm != null)
            {
                vm.Window = this;
                vm.PropertyChanged += new PropertyChangedEventHandler(vm_PropertyChanged);
            }
        }

        /// <summary>
        /// Only IsPaused is handled, and the taskbar state is written only when it differs from the
        /// wanted state.
        /// </summary>
        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ViewModel.ProgressBaseVM vm = sender as ViewModel.ProgressBaseVM;
            if (vm != null)
            {
                if (e.PropertyName == Notify.GetPropertyName(() => vm.IsPaused))
                {
                    if (vm.IsPaused &&
                        (TBarView.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Paused))
                    {
                        TBarView.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Paused;
                    }
                    else if (!vm.IsPaused &&
                             (TBarView.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Normal))
                    {
                        TBarView.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    }
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ViewModel.ProgressBaseVM vm = DataContext as ViewModel.ProgressBaseVM;
            if (vm != null)
            {
                // If Brake refuses, the close is cancelled and the view model stays attached and
                // running.
                if (!vm.Brake(this))
                {
                    e.Cancel = true;
                    return;
                }

                vm.Window = null;
                vm.Dispose();
            }
            // The taskbar progress is cleared so no progress or pause indicator remains after the
            // window closes.
            TBarView.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
            base.OnClosing(e);
        }

        /// <summary>
        /// MinWidth only ever grows to the widest width seen, so the panel does not shrink back
        /// when its content gets narrower.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            StackPanel panel = sender as StackPanel;
            if (panel is StackPanel)
            {
                if (panel.ActualWidth > panel.MinWidth)
                {
                    panel.MinWidth = panel.ActualWidth;
                }
            }
        }

        /// <summary>
        /// Escape goes through Close, so the same Brake confirmation in OnClosing applies.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// The pause state is synced again on every value change. The taskbar takes a fraction from
        /// 0 to 1, so a Value of 30 with a Maximum of 120 gives 0.25.
        /// </summary>
        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ProgressBar bar = sender as ProgressBar;
            if (bar != null)
            {
                ViewModel.ProgressBaseVM vm = DataContext as ViewModel.ProgressBaseVM;
                if (vm != null)
                {
                    if (vm.IsPaused &&
                        (TBarView.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Paused))
                    {
                        TBarView.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Paused;
                    }
                    else if (!vm.IsPaused &&
                             (TBarView.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Normal))
                    {
                        TBarView.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    }
                    TBarView.ProgressValue = bar.Value / bar.Maximum;
                }
            }
        }
    }
}
