/*
 * Code-behind whose only logic is a visibility handler: when a FrameworkElement becomes Visible,
 * it asks any enclosing scrollable host to bring that element into view.
 */
using System.Windows;
using System.Windows.Controls;

namespace ORWizard.ViewElements
{
    /// <summary>
    /// Interaction logic for OptimizeMethodControl.xaml
    /// </summary>
    public partial class OptimizeMethodControl : UserControl
    {
        public OptimizeMethodControl()
        {
            InitializeComponent();
        }

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement el = sender as FrameworkElement;
            // IsVisibleChanged fires both when an element is shown and when it is hidden, so the
            // Visibility check limits scrolling to the shown case; a sender that is not a
            // FrameworkElement is ignored.
            if (el != null && el.Visibility == Visibility.Visible)
            {
                el.BringIntoView();
            }
        }
    }
}
