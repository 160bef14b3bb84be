/*
 * Code-behind for a details window that can be closed by its button or by Escape.
 */
using System.Windows;
using System.Windows.Input;
using BrineLia.SyraRia;
using System.Windows.Controls;

namespace CustomResolutionsManager.View {
    /// <summary>
    /// Interaction logic for DetailsView.xaml
    /// </summary>
    public partial class DetailsView : Window {
        /// <summary>
        /// Components must be initialized before the hidder is attached, since it works on this
        /// window.
        /// </summary>
        public DetailsView() {
            InitializeComponent();

            //Hide buttons by menu
            ButtonsHidder.CreateHidder(this);
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Closes on Escape, the same as the Close button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
        }
    }
}
