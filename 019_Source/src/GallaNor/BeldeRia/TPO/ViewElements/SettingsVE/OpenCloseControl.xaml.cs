/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to build its
 * layout from XAML.
 */
using BeldeRia.TPO.ViewModel.SettingsVM;
using System.Windows;
using System.Windows.Controls;

namespace BeldeRia.TPO.ViewElements.SettingsVE
{
    /// <summary>
    /// Логика взаимодействия для OpenCloseControl.xaml
    /// </summary>
    public partial class OpenCloseControl : UserControl
    {
        public OpenCloseControl()
        {
            InitializeComponent();
        }
    }
}
