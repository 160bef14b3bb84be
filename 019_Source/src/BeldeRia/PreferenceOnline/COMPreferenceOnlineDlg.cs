/*
 * Hosts the data-server-mode preferences view as a child window for a COM caller, which supplies
 * an IMCPrefOnline object through SetObjects before the view is built. GetView wraps it in
 * DataServerModeVM, kept in context so the base Close disposes it. Close saves when applied, and
 * Dispose releases the COM reference.
 */
using System;
using torlelio.interop;
using System.Windows;
using System.Windows.Controls;
using BeldeRia.DataServerMode.ViewModel;
using BeldeRia.DataServerMode.ViewElements;
using BrineLia;
using System.Runtime.InteropServices;
using WPFHosting;

namespace BeldeRia
{
    [Guid("9ac261b5-1b97-4f17-ab62-1005ab8784a5")]
    [ProgId("BeldeRia.DataServerMode.COMPreferenceOnlineDlg")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class COMPreferenceOnlineDlg : CWPFHostControl ,IDisposable
    {
        IMCPrefOnline m_PrefOnline;

        public override void SetObjects(uint idx, object ppUnk)
        {
            switch (idx)
            {
                case 0:
                    m_PrefOnline = (IMCPrefOnline)ppUnk;
                    break;
                default:
                    break;
            }
        }

        protected override Control GetView()
        {
            DataServerModeVM VM = new DataServerModeVM();
            // With no object set, the view model is left uninitialized.
            if (m_PrefOnline != null)
            {
                VM.Initialize(ref  m_PrefOnline);
            }
            context = VM;
            return new DataServerModeControl { DataContext = VM };
        }

        public override int Close(int apply)
        {
            if (apply == 1)
            {
                // Read before base.Close nulls customView; the result is 0 whether or not anything
                // was saved.
                DataServerModeVM VM = this.customView.DataContext as DataServerModeVM;
                if (VM != null)
                {
                    VM.SaveSettings();
                }
            }

            base.Close(apply);
            return 0;
        }

        #region IDisposable Members

        public void Dispose()
        {
            COMUtils.ReleaseComRef<IMCPrefOnline>(m_PrefOnline);
            m_PrefOnline = null;
        }

        #endregion
    }
}
