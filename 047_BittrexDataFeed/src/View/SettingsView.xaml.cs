/*
 * Code-behind for the settings dialog. OK and Cancel set DialogResult to true or false before
 * closing, so the caller can tell which was chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace BittrexDataFeed.View
{
    /// <summary>
    /// Логика взаимодействия для SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Window
    {
        public SettingsView()
        {
            this.InitializeComponent();
            // A new SettingsVM starts with an empty pair list.
            DataContext = new ViewModel.SettingsVM();
            // Hides the caption buttons and the window icon once the native window exists.
            BrineLia.SyraRia.ButtonsHidder.CreateHidder(this);
        }
        
        private void OK_Click(object sender, RoutedEventArgs e)
        {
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
            // Opens the link only when the resource holds non-blank text; an empty value makes the
            // click do nothing.
            if(!string.IsNullOrWhiteSpace(Properties.Resources.urlVolume_Multiplier))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Properties.Resources.urlVolume_Multiplier));
            }
        }
    }
}
