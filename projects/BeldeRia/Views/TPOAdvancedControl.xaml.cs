using System.Windows.Controls;

namespace BeldeRia.TPO.ViewElements
{
    /// <summary>The TPO (market profile) settings page: every section of TPOAdvancedVM.All_Settings under its check-box header.</summary>
    public partial class TPOAdvancedControl : UserControl
    {
        public TPOAdvancedControl()
        {
            InitializeComponent();
        }
    }
}
