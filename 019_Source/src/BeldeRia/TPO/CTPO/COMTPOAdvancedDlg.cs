/*
 * Hosts the advanced TPO settings view for a COM caller, which passes an ITPOAdvancedSettings
 * object through SetObjects index 0 before GetView runs. The view model also receives this
 * control, and SetActive invokes UpdateDataAction when one is set. Close does not save; it reports
 * whether the view model is at its defaults.
 */
using System;
using torlelio.interop;
using BeldeRia.TPO.Interfaces;
using System.Runtime.InteropServices;
using System.Windows;
using BeldeRia.TPO.ViewModel;
using BeldeRia.TPO.ViewElements;
using BrineLia;
using System.Windows.Controls;

namespace BeldeRia
{
    [Guid("153a7d55-be39-481e-abb1-2ac79e47353d")]
    [ProgId("BeldeRia.TPO.COMTPOAdvancedDlg")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class COMTPOAdvancedDlg : WPFHosting.CWPFHostControl, ICOMUpdate, IDisposable
    {
        public UpdateData UpdateDataAction { get; set; }


        private ITPOAdvancedSettings m_advancedSettings;

        protected override Control GetView()
        {
            TPOAdvancedVM VM = new TPOAdvancedVM();
            // Without a settings object the view model gets InitializeFake instead of Initialize.
            if (m_advancedSettings == null)
            {
                VM.InitializeFake();
            }
            else
            {
                VM.Initialize(ref m_advancedSettings, this);
            }
            context = VM;
            return new TPOAdvancedControl { DataContext = VM };
        }

        public override void SetObjects(uint index, object ppUnk)
        {
            switch (index)
            {
                case 0:
                    m_advancedSettings = (ITPOAdvancedSettings)ppUnk;
                    break;
            }
        }

        public override void SetActive()
        {
            if (UpdateDataAction != null)
                UpdateDataAction();
        }

        public override int Close(int apply)
        {
            int res = 0;
            // Read before base.Close nulls customView; res is 1 when IsDefault holds, whatever
            // apply is.
            TPOAdvancedVM VM = customView.DataContext as TPOAdvancedVM;
            if (VM != null)
                res = VM.IsDefault ? 1 : 0;
            base.Close(apply);
            return res;
        }

        public void Dispose()
        {
            COMUtils.ReleaseComRef<ITPOAdvancedSettings>(m_advancedSettings);
            m_advancedSettings = null;
        }
    }
}
