/*
 * Hosts the auto-trading settings view as a child window for a COM caller. The caller passes
 * broker settings and an auto-trading property through SetObjects, plus two flag indexes, before
 * the base class calls GetView. GetView builds AutoTradingSettingsVM and stores it in context, so
 * the base Close disposes it. On the first paint, a pending request opens broker settings against
 * the new window. Close saves when applied and reports whether the settings are default.
 */
using System;
using torlelio.interop;
using System.Windows;
using System.Windows.Controls;
using WPFHosting;
using BeldeRia.AutoTrading.ViewModel;
using BeldeRia.AutoTrading.ViewElements;
using BrineLia;
using System.Runtime.InteropServices;
using BeldeRia.Properties;

namespace BeldeRia
{
    [Guid("b1875a5e-5e79-48b3-bfbf-92bf888d4b21")]
    [ProgId("BeldeRia.AutoTrading.COMAutoTradingDlg")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class COMAutoTradingDlg : CWPFHostControl, IDisposable
    {
        private IBrokerSettings m_brokerSettings;
        private IAutoTradingProperty m_autoTradingProperty;
        private bool m_isFromPortfolioSettings = false;
        private bool m_isShowBrokerSettings = false;

        public COMAutoTradingDlg()
        {
            this.OnHwndSourceFirstPaint += OnHwndFirstPaintImpl;
        }

        /// <summary>
        /// Runs from the base hook on the first WM_PAINT; clearing the flag before
        /// ShowBrokerSettings keeps the request from running again, and the parent is then redrawn
        /// at once.
        /// </summary>
        private void OnHwndFirstPaintImpl(IntPtr hwnd)
        {
            var autoTradingSettingsVM = context as AutoTradingSettingsVM;

            if (autoTradingSettingsVM != null && m_isShowBrokerSettings)
            {
                m_isShowBrokerSettings = false;
                autoTradingSettingsVM.ShowBrokerSettings(hwnd);

                RedrawWindow(m_parent, IntPtr.Zero, IntPtr.Zero, RedrawWindowFlags.UpdateNow);
            }

        }

        protected override System.Windows.Controls.Control GetView()
        {
            AutoTradingSettingsVM VM = new AutoTradingSettingsVM();
            // Without broker settings the view model is left uninitialized.
            if (m_brokerSettings != null)
            {
                VM.Initialize(ref m_brokerSettings, ref m_autoTradingProperty, m_isFromPortfolioSettings);
            }

            context = VM;
            return new AutoTradingSettingsControl { DataContext = VM };
        }

        /// <summary>
        /// Indexes 2 and 3 only switch flags on and do not read ppUnk; unknown indexes are ignored.
        /// </summary>
        public override void SetObjects(uint index, object ppUnk)
        {
            switch (index)
            {
                case 0:
                    m_brokerSettings = (IBrokerSettings)ppUnk;
                    break;
                case 1:
                    m_autoTradingProperty = (IAutoTradingProperty)ppUnk;
                    break;
                case 2:
                    m_isFromPortfolioSettings = true;
                    break;
                case 3:
                    m_isShowBrokerSettings = true;
                    break;
            }

        }

        public override int Close(int apply)
        {
            int res = 0;
            if (apply == 1)
            {
                // customView is read before base.Close, which nulls it; 1 means the saved settings
                // are default, and not applying returns 0.
                AutoTradingSettingsVM VM = customView.DataContext as AutoTradingSettingsVM;
                if (VM != null)
                {
                    VM.SaveSettings();
                    res = VM.IsDefault ? 1 : 0;
                }
            }
            base.Close(apply);
            return res;
        }

        public void Dispose()
        {
            COMUtils.ReleaseComRef<IBrokerSettings>(m_brokerSettings);
            m_brokerSettings = null;
            COMUtils.ReleaseComRef<IAutoTradingProperty>(m_autoTradingProperty);
            m_autoTradingProperty = null;
        }
    }
}
