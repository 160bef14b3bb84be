/*
 * Code-behind for the settings dialog. The constructor binds a new SettingsVM as the data context
 * and registers the window with ButtonsHidder, which removes the minimize and maximize buttons and
 * the title-bar icon. OK and Cancel set the dialog result and close the window.
 */
using System.Windows;
using System.Windows.Controls;
using BrineLia.SyraRia;

namespace PoloniexDataFeed.View
{    
    public partial class SettingsView : Window
    {        
        public SettingsView()
        {
            InitializeComponent();
            DataContext = new ViewModel.SettingsVM();

            ButtonsHidder.CreateHidder(this);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is the value returned to the ShowDialog caller, so this window must be
            // opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void hyperVolumeMultiplier_Click(object sender, RoutedEventArgs e)
        {
            // When the resource string is blank, the click does nothing.
            if (!string.IsNullOrWhiteSpace(Properties.Resources.urlVolume_Multiplier))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Properties.Resources.urlVolume_Multiplier));
            }
        }
    }
}
