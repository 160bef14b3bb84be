/*
 * Hosts the auto-trading settings view and, each time its DataContext is replaced, disposes the
 * previous context if that context is a TradingSettingsVM. Nothing else in the control touches the
 * view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using BeldeRia.PreferencesTrading.ViewModel;

namespace BeldeRia.AutoTrading.ViewElements
{
    /// <summary>
    /// Interaction logic for AutoTradingSettingsControl.xaml
    /// </summary>
    public partial class AutoTradingSettingsControl : UserControl
    {
        public AutoTradingSettingsControl()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(AutoTradingSettingsControl_DataContextChanged);
        }

        void AutoTradingSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
       {
            // The as-cast yields null for a first assignment or a non-TradingSettingsVM context,
            // so those cases dispose nothing.
            TradingSettingsVM oldDC = e.OldValue as TradingSettingsVM;

            if (oldDC != null)
            {
                oldDC.Dispose();
            }
       }
    }
}
