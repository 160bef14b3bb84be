/*
 * Code-behind for the base style settings control. It only loads its XAML and adds no behaviour of
 * its own.
 */
using BeldeRia.TPO.ViewModel.SettingsVM;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BeldeRia.TPO.ViewElements.SettingsVE
{
    /// <summary>
    /// Interaction logic for BaseStyleControl.xaml
    /// </summary>
    public partial class BaseStyleControl : UserControl
    {
        public BaseStyleControl()
        {
            InitializeComponent();
        }
    }
}
