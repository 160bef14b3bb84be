/*
 * Dialog window for editing custom criteria. OK closes it with a true result only when a
 * Criterions data context passes IsVerifyCFF; otherwise it shows the returned message and stays
 * open. Cancel sets a false result, and Escape closes the window.
 */
using ORWizard.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ORWizard.Views
{
    /// <summary>
    /// Logica di interazione per CustomCriteriaEditorView.xaml
    /// </summary>
    public partial class CustomCriteriaEditorView : Window
    {
        public CustomCriteriaEditorView()
        {
            InitializeComponent();

            BrineLia.SyraRia.ButtonsHidder.CreateHidder(this);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Criterions c = DataContext as Criterions;
            if(c != null)
            {
                string r = "";

                if (!c.IsVerifyCFF(out r))
                {
                    MessageBox.Show(this, r, this.Title);
                    return;
                }

                DialogResult = true;
                return;
            }

            // Any other data context, including null, skips validation and is accepted as is.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                // Closing without setting DialogResult makes ShowDialog return false, as Cancel
                // does.
                Close();
            }
        }
    }
}
