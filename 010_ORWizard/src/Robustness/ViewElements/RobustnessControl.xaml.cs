/*
 * Code-behind for a robustness user control: whenever its grid is resized it caps the criteria
 * list's height to the space left after fixed margins, the add button when visible, and the help
 * text. A hyperlink click starts the robustness help address from resources.
 */
using System.Windows;
using System.Windows.Controls;

using ORWizard.Robustness;
using ORWizard.Robustness.Model;
using ORWizard.Robustness.Enums;
using ORWizard.Properties;
using ORWizard.Helpers;
using ORWizard.Views;
using System.Diagnostics;

namespace ORWizard.Robustness.ViewElements
{
    /// <summary>
    /// Interaction logic for RobustnessControl.xaml
    /// </summary>
    public partial class RobustnessControl : UserControl
    {
        public RobustnessControl()
        {
            InitializeComponent();

            // Attached after InitializeComponent, because GridList exists only once the XAML has
            // been loaded.
            GridList.SizeChanged += new SizeChangedEventHandler(GridList_SizeChanged);
        }

        private void GridList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Worked example: grid 400 high, add button visible, help text 30 high gives 400 - 34
            // - 21 - (30 + 20) = 295 as the list's maximum height.
            double top = GridList.ActualHeight - 34;

            if (btnAdd.Visibility == Visibility.Visible)
            {
                top -= 21;
            }

            top -= txtHyperRobustness.ActualHeight + 20;

            // A small grid drives the result negative; clamping to zero avoids a negative
            // MaxHeight, which WPF does not accept.
            if (top < 0)
            {
                top = 0;
            }

            UseListCriteria.MaxHeight = top;
            UseListCriteria.InvalidateVisual();
        }

        private void hyperRobustness_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ORWizard.Properties.Resources.RobustnessUri))
            {
                Process.Start(new ProcessStartInfo(ORWizard.Properties.Resources.RobustnessUri));
            }
        }
    }
}
