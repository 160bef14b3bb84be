/*
 * Code-behind for the main manager window. The constructor builds a CRManagerVM from the given
 * manager and makes it the DataContext. Closing is refused while editors are at work; otherwise
 * the view model is disposed. Escape and the Close button both go through that same closing check.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CustomResolutionsManager.ViewModel;
using BrineLia.SyraRia;

namespace CustomResolutionsManager.View {
    public partial class CRManagerView : Window {
        public CRManagerView(ICustomResolutionsManager manager) {
            // Any failure during setup is only traced, so the window can still open, possibly
            // without a view model.
            try {
                Trace.TraceInformation("CRManagerView InitializeComponent");
                InitializeComponent();

                Trace.TraceInformation("CRManagerView Initialize SynchronizationContext");
                //Hide buttons by menu
                ButtonsHidder.CreateHidder(this);

                // With a null manager there is no DataContext, and OnClosing then skips both the
                // editor check and disposal.
                if (manager != null) {
                    Trace.TraceInformation("CRManagerView Initialize View Model");
                    // ViewModel
                    CRManagerVM crManagerVM = new CRManagerVM(manager, true);
                    DataContext = crManagerVM;
                }
            }
            catch (Exception ex) {
                // Logs message, inner exception and stack trace, separated by carriage returns.
                Trace.TraceError(string.Format("{0}\r{1}\r{2}", ex.Message, ex.InnerException, ex.StackTrace));
            }
        }

        protected override void OnClosing(CancelEventArgs e) {
            CRManagerVM crManagerView = DataContext as CRManagerVM;

            if (crManagerView != null) {
                // Cancelling here keeps the window, and the view model, alive until the editors
                // finish.
                if (crManagerView.IsJobEditors) {
                    MessageBox.Show(Properties.Resources.MsgCloseEditors, Properties.Resources.CRManagerTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
                    e.Cancel = true;
                    return;
                }
                // Disposed only on a close that is not cancelled, so a refused close leaves the
                // view model usable.
                crManagerView.Dispose();
            }
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Selects the first row once the grid loads, but only if it has items.
        /// </summary>
        private void dGrid_Loaded(object sender, RoutedEventArgs e) {
            DataGrid grid = sender as DataGrid;

            if (grid != null && grid.Items.Count > 0) {
                grid.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Escape calls Close, so the editor check in OnClosing still applies.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
        }
    }
}
