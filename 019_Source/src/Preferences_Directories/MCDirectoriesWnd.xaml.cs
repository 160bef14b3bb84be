/*
 * Code-behind for a modal window over a PreferencesDirectoriesVM. OK and Enter close it with a
 * true DialogResult, while Cancel and Escape first call the view model's OnCancel and then close
 * it with false.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace BeldeRia.Preferences_Directories
{
    /// <summary>
    /// Interaction logic for MCDirectoriesWnd.xaml
    /// </summary>
    public partial class MCDirectoriesWnd : Window
    {
        #region Construction
        public MCDirectoriesWnd()
        {
            InitializeComponent();
        }
        #endregion

        #region work with buttons
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            PreferencesDirectoriesVM dc = DataContext as PreferencesDirectoriesVM;
            dc.OnCancel();
            DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The click handlers are reused with null arguments because neither reads its
                // sender or event args; the key is not marked handled here.
                Cancel_Click(null, null);
                return;
            }
            if (e.Key == Key.Enter)
            {
                OK_Click(null, null);
                return;
            }
        }
        #endregion
    }
}
