/*
 * Modal window that shows a DataServerModeVM. OK or Enter saves the settings and closes with a
 * true result, while Cancel or Escape closes with false. Every close disposes the view model, so
 * the view model lasts only as long as the window.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;



using System.Runtime.CompilerServices;
//
using BrineLia;
using BrineLia;
using SimplesNet.SimplesCore;
//
using BeldeRia.DataServerMode.ViewModel;
using BeldeRia.DataServerMode.View;

namespace BeldeRia.DataServerMode.View
{
    public partial class DataServerModeView : Window
    {
        #region ctor

        public DataServerModeView()
            : base()
        {
            Init(null);
        }

        public DataServerModeView(DataServerModeVM vm)
            : base()
        {
            Init(vm);
        }

        private void Init(DataServerModeVM vm)
        {
            this.InitializeComponent();

            BrineLia.SyraRia.ButtonsHidder.CreateHidder(this);

            // Falls back to a new view model so that the parameterless constructor still gets a
            // usable DataContext.
            if (vm == null) vm = new DataServerModeVM();

            this.DataContext = vm;
        }

        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            DataServerModeVM vm = this.DataContext as DataServerModeVM;

            // This runs on every close, whether it comes from OK, Cancel, a key or the window
            // frame.
            if (vm != null) vm.Dispose();
            
            base.OnClosing(e);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DataServerModeVM vm = this.DataContext as DataServerModeVM;

            // Saving must come before DialogResult is set, because setting it closes the window
            // and OnClosing then disposes the view model.
            if (vm != null) vm.SaveSettings();

            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The handlers are called with null arguments because they never read the sender or
            // the event data.
            if (e.Key == Key.Escape)
                Cancel_Click(null, null);
            else if (e.Key == Key.Return)
                OK_Click(null, null);
        }
    }
}
