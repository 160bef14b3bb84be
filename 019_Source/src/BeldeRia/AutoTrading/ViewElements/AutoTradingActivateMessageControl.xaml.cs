/*
 * Code-behind for a user control whose hyperlink can also be triggered from the keyboard: pressing
 * Space on it runs the hyperlink's command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BeldeRia.AutoTrading.ViewElements
{
    /// <summary>
    /// Interaction logic for AutoTradingActivateMessageControl.xaml
    /// </summary>
    public partial class AutoTradingActivateMessageControl : UserControl
    {
        public AutoTradingActivateMessageControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var link = sender as Hyperlink;

            if (link != null && e.Key == Key.Space)
            {
                // Passes the hosting window as the command parameter, or null if the control is
                // not inside a window; the key event is not marked handled.
                link.Command.Execute(Window.GetWindow(this));
            }
        }
    }
}
