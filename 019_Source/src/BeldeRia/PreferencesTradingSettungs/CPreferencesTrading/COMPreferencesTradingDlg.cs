/*
 * Hosts the trading preferences view as a child window; it takes no objects from the COM caller,
 * builds TradingSettingsVM directly and stores it in context for the base Close to dispose.
 */
using System;
using torlelio.interop;
using BrineLia;
using System.Windows;
using BrineLia;
using System.Windows.Controls;
using WPFHosting;
using System.Runtime.InteropServices;
using BeldeRia.PreferencesTrading.ViewModel;
using BeldeRia.PreferencesTrading.ViewElements;


namespace BeldeRia
{
    [Guid("ce8110a4-6a4d-4e82-b10e-b1a753cfe9d0")]
    [ProgId("BeldeRia.PreferencesTrading.COMPreferencesTradingDlg")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class COMPreferencesTradingDlg : CWPFHostControl
    {
        protected override System.Windows.Controls.Control GetView()
        {
            TradingSettingsVM VM = new TradingSettingsVM(true);
            context = VM;
            return new TradingSettingsControl { DataContext = VM };
        }

        public override int Close(int apply)
        {
            // Saves only when apply is 1, reading the view model before base.Close nulls
            // customView.
            if (apply == 1)
            {
                TradingSettingsVM VM = this.customView.DataContext as TradingSettingsVM;
                if (VM != null)
                {
                    VM.SaveSettings();
                }
            }

            return base.Close(apply);
        }
    }
}
