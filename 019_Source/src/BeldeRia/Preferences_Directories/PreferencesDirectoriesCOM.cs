/*
 * Hosts the directory preferences control inside a CWPFHostControl that is created by COM. GetView
 * builds the view model and the control together, and Close tells the model that its changes were
 * cancelled when apply is 0.
 */
using System;



using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Controls;

using torlelio.interop;

using BrineLia;
using BrineLia;
using WPFHosting;

using BeldeRia.Preferences_Directories;

namespace BeldeRia
{
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [Guid("b391476c-ddc1-4308-893b-6b928800612f")]
    [ProgId("BeldeRia.PreferencesDirectories.COMPrefDirectoriesDlg")]
    public class COMPreferencesDirectoriesDlg : CWPFHostControl
    {
        protected override Control GetView()
        {
            PreferencesDirectoriesVM model = new PreferencesDirectoriesVM();
            // The model is kept in the inherited context field, but Close reads it back from
            // customView's DataContext.
            context = model;
            return new PreferencesDirectoriesCtrl(m_parent) { DataContext = model };
        }

        public override int Close(int apply)
        {
            // When apply is 0, OnCancel runs on the model before the base close; any other value
            // goes straight to the base.
            if (apply == 0)
            {
                PreferencesDirectoriesVM model = customView.DataContext as PreferencesDirectoriesVM;

                if (model != null) model.OnCancel();
            }
            return base.Close(apply);
        }
    }
}
