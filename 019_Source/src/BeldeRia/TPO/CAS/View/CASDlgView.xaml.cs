/*
 * Code-behind for a modal dialog over a CASVM view model. Escape, Enter, OK and Cancel all end it
 * by setting DialogResult, which closes the window and so reaches OnClosing. There the view model
 * is asked to check its unsaved changes and is told whether the dialog was cancelled.
 */
using System.Windows;
using System.Windows.Input;
using BeldeRia.TPO.CAS.ViewModel;
using BrineLia.SyraRia;

namespace BeldeRia.TPO.CAS.View
{
    /// <summary>
    /// Interaction logic for CASDlgView.xaml
    /// </summary>
    public partial class CASDlgView : Window
    {
        public CASDlgView()
        {
            this.InitializeComponent();
            ButtonsHidder.CreateHidder(this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var dc = this.DataContext as CASVM;
            if (dc != null)
            {
                // The last argument is true unless DialogResult is true, so closing by Escape,
                // Cancel or the title bar all count as a cancel.
                dc.CheckSaveCASChangesAll(this, false, !this.DialogResult.HasValue || !this.DialogResult.Value);
            }
            base.OnClosing(e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marked handled so the key is not processed further after the result is set.
                e.Handled = true;
                this.DialogResult = false;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                this.DialogResult = true;
            }
        }

        #region work with buttons
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion
    }
}
