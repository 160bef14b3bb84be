/*
 * Code-behind for a user control whose content comes from its XAML; the constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;


using System.Runtime.CompilerServices;
//
namespace BeldeRia.TPO.ViewElements.SettingsVE
{
    /// <summary>
    /// Interaction logic for IBRExtentionControl.xaml
    /// </summary>
    public partial class IBRExtentionControl : UserControl
    {
        public IBRExtentionControl()
        {
            InitializeComponent();
        }
    }
}
