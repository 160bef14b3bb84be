/*
 * Code-behind for the ValueAreaControl user control; the constructor only loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BeldeRia.TPO.ViewElements.SettingsVE
{
    /// <summary>
    /// Interaction logic for ValueAreaControl.xaml
    /// </summary>
    public partial class ValueAreaControl : UserControl
    {
        public ValueAreaControl()
        {
            InitializeComponent();
        }
    }
}
