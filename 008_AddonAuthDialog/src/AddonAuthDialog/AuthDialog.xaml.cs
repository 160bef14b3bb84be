/*
 * A WPF login window. The OK button sets DialogResult to true before closing, so a ShowDialog
 * caller can tell acceptance apart from Cancel, Escape or the close box, which leave it unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AddonAuthDialog
{
    /// <summary>
    /// Interaction logic for AuthDialog.xaml
    /// </summary>
    public partial class AuthDialog : System.Windows.Window
    {
        /// <summary>
        /// The wrapper replaces this before showing whenever it is given a non-empty URL.
        /// </summary>
        public String sUrl = "http://www.vendor.example/addons/";
        public AuthDialog()
        {
            InitializeComponent();
            txtName.Focus();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Hands the URL string to the shell, which opens it in the default handler.
            System.Diagnostics.Process.Start(sUrl);
        }
    }
}
