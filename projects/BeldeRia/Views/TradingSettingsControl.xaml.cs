using System.Windows;
using System.Windows.Controls;
using BeldeRia.PreferencesTrading.ViewModel;

namespace BeldeRia.PreferencesTrading.ViewElements
{
    /// <summary>Preferences > Trading page (TradingSettingsVM).</summary>
    public partial class TradingSettingsControl : UserControl
    {
        public TradingSettingsControl()
        {
            InitializeComponent();
            DataContextChanged += TradingSettingsControl_DataContextChanged;
        }

        private void TradingSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var old = e.OldValue as TradingSettingsVM;
            if (old != null)
                old.Dispose();
        }
    }
}
