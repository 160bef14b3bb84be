/*
 * Builds and returns a connected server service for a COM-visible data feed, asking the user for
 * settings when needed. The Service getter creates the proxy in service_inner from the stored
 * parameters. If settings are incomplete or login fails, it opens the configuration dialog through
 * ShowPropertiesImpl, drops the old proxy and tries again. Later reads reuse the stored proxy.
 */
using System;
using LMAX.Common;
using System.Runtime.InteropServices;
using LMAX.Server.Proxy;
using System.Diagnostics;
using System.Windows.Forms;
using LMAX.DataFeed.DataTypes;

namespace LMAX.DataFeed
{
    [ProgId("LMAX.DataFeed.LMAXDataFeed")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("f3c24f0b-9ad7-48a5-a5b1-cf94517308c1")]
    public sealed class LMAXDataFeed : LMAXDataFeedImpl
    {
        /// <summary>
        /// Returns true only when the dialog closes with OK and its parameters differ from m_params
        /// by !=. Cancel or unchanged settings give false, which callers treat as the end of
        /// retrying.
        /// </summary>
        protected override bool ShowPropertiesImpl(bool topmost)
        {
            LoginParamsDlg dlg = new LoginParamsDlg(Params, c_ctx, "LMAX Data Feed Configuration", true);
            if (topmost)
            {
                dlg.TopMost = true; //Set topmost and center
                dlg.StartPosition = FormStartPosition.CenterScreen;
            }

            if (DialogResult.OK == dlg.ShowDialog() && m_params != dlg.Params)
            {
                m_params = dlg.Params;
                return true;
            }
            return false;
        }        
     
        public override ILMAXServer Service
        {
            get
            {
                // retry stays true only until proxy creation is reached. An exception before that
                // point loops again, while one after it ends the loop and is rethrown below.
                bool retry = true;
                Exception ex = null;
                while (true)
                {
                    try
                    {
                        bool ask = !this.Params.IsFull;
                        // After the first pass, complete settings end the loop, so another attempt
                        // continues only while settings are still incomplete.
                        if (!retry && !ask)
                            break;
                        ask = (ask && null == this.service_inner);
                        if (ask)
                        {
                            LogText("Connection settings are not set.");
                            if (!ShowPropertiesImpl(true))
                                break;
                        }
                        retry = false;
                        if (null == service_inner)
                            this.service_inner = new LMAXServerProxy(this.Params);
                        if (!service_inner.Service.Connection.IsLoggedIn)
                        {
                            LogText(string.Format("Can't connect to {0} by {1}", Params.Url, Params.UserName));
                            string str = service_inner.LogoutReason;
                            // When a logout reason exists, the service is returned without being
                            // logged in, instead of prompting again.
                            if (!string.IsNullOrEmpty(str))
                            {
                                LogText(str);
                                return service_inner.Service;
                            }
                            if (this.Params.IsFull)
                                break;
                            if (!ShowPropertiesImpl(true))
                                break;
                            // The user accepted new settings, so the old proxy is dropped and the
                            // next pass builds a fresh one.
                            dispose_service();
                            continue;
                        }
                        return service_inner.Service;        
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(e.ToString());
                        LogText(e.Message);
                        ex = e;
                        if (!retry)
                            break;
                    }                    
                }
                if (ex != null) throw ex;
                // Reached on cancel, unchanged settings, or a failed login with complete settings.
                return null;
            }
        }        
    }
}
