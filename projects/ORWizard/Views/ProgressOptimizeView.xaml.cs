using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using BrineLia.SyraRia;

namespace ORWizard.Views
{
    /// <summary>
    /// Progress window of the classic optimization: polls the optimizer through its view-model until it finishes
    /// </summary>
    public partial class ProgressOptimizeView : Window
    {
        public ProgressOptimizeView(ref OptimizeManager.interop.IOptimizeManager iOptManager)
        {
            InitializeComponent();
            ButtonsHidder.CreateHidder(this);

            ViewModel.ProgressBaseVM vm = DataContext as ViewModel.ProgressBaseVM;
            if (vm != null)
            {
                vm.Window = this;
                vm.Init(ref iOptManager);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ViewModel.ProgressBaseVM vm = DataContext as ViewModel.ProgressBaseVM;
            if (vm != null)
            {
                if (!vm.Brake(this))
                {
                    e.Cancel = true;
                    return;
                }

                vm.Window = null;
                vm.Dispose();
            }
            base.OnClosing(e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
