/*
 * Code-behind for the WFO control: it loads its XAML and, when the help hyperlink is clicked,
 * starts the address held in the WFOUri resource, doing nothing if that string is empty or
 * whitespace.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using ORWizard.Properties;
using ORWizard.Model;
using ORWizard.Helpers;
using ORWizard.ViewElements.WFO;
using ORWizard.Views;

namespace ORWizard.ViewElements.WFO
{
    /// <summary>
    /// Interaction logic for OptimizeWFOControl.xaml
    /// </summary>
    public partial class OptimizeWFOControl : UserControl
    {
        public OptimizeWFOControl()
        {
            InitializeComponent();
        }

        private void hyperWFO_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ORWizard.Properties.Resources.WFOUri))
            {
                Process.Start(new ProcessStartInfo(ORWizard.Properties.Resources.WFOUri));
            }
        }
    }
}
