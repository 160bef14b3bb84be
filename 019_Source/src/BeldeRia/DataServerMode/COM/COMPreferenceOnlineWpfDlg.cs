/*
 * Lets a native caller open a modal WPF dialog around an interop preferences object that it hands
 * over by COM. The caller first passes the object to SetObjects at index 0, then calls ShowDialog,
 * which builds a DataServerModeVM from it, wraps that in a DataServerModeView and attaches the
 * dialog to the caller's window handle. ShowDialog returns 1 when the dialog is accepted and 0
 * otherwise. Dispose releases the COM reference.
 */
using System;


using System.Collections.Generic;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Windows;

using PRODUCTPATHINFOLib;
using BeldeRia;

using torlelio.interop;

using BrineLia;
using BrineLia;

using BeldeRia.DataServerMode.ViewModel;
using BeldeRia.DataServerMode.View;

namespace BeldeRia
{
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [Guid("8f3dd11a-cf49-4a4a-97b2-8d152215e178")]
    [ProgId("BeldeRia.DataServerMode.COMPreferenceOnlineWpfDlg")]
    public class COMPreferenceOnlineWpfDlg : IWPFDlg, IDisposable
    {
        /// <summary>
        /// Stays null until SetObjects is called with index 0, and ShowDialog passes it on in
        /// whatever state it is.
        /// </summary>
        private torlelio.interop.IMCPrefOnline m_PrefOnline = null;

        public void SetObjects(uint idx, object ppUnk)
        {
            // Only index 0 is recognised; any other index is ignored without error.
            switch (idx)
            {
                case 0:
                    m_PrefOnline = (torlelio.interop.IMCPrefOnline)ppUnk;
                    break;
            }
        }

        public void SetObjectsValue(uint idx, object ppUnk) { }

        public void Show(int parent)
        {
            Show((long)parent);
        }

        public int ShowDialog(int parent)
        {
            return ShowDialog((long)parent);
        }

        public void Show(long parent)
        {
        }

        public int ShowDialog(long parent)
        {
            DataServerModeVM model = new DataServerModeVM();

            // Passed by ref, so Initialize can replace the reference held in this field.
            model.Initialize(ref m_PrefOnline);

            DataServerModeView dlg = new DataServerModeView(model);

            // A handle of zero or less means there is no native owner, so the dialog opens without
            // an owner or placement handling.
            if (parent > 0)
            {
                System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(dlg);

                wndHelper.Owner = new IntPtr(parent);

                dlg.ShowActivated = true;

                // This starting value is replaced at once by the owner's real placement.
                ShowWindowState state = ShowWindowState.SW_MAXIMIZE;
                {
                    state = BrineLia.UIHelper.GetPlacement(new IntPtr(parent)).showWindowState;

                    // A maximised owner centres the dialog on the screen; any other state centres
                    // it over the owner.
                    if (state == ShowWindowState.SW_MAXIMIZE)
                        dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    else dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }

                // A hidden or minimised owner is sent a show command before the modal loop starts.
                if (state == ShowWindowState.SW_HIDE || state == ShowWindowState.SW_SHOWMINIMIZED)
                    BrineLia.UIHelper.ShowWindowAsync(new IntPtr(parent), 1);
            }

            bool? result = dlg.ShowDialog();

            // A null or false result maps to 0, and only true maps to 1.
            if (result == null || result.GetValueOrDefault() == false)
                return 0;

            return 1;
        }

        public void Dispose()
        {
            // Releases the reference obtained in SetObjects, and the field is cleared so the
            // released object is not touched again.
            BrineLia.COMUtils.ReleaseComRef<IMCPrefOnline>(m_PrefOnline);
            m_PrefOnline = null;
        }
    }
}
