/*
 * Lets the trading host show or default this plugin's settings. ShowProperties runs a modal
 * settings dialog. SetDefaultProperties reads stored values or falls back to fixed ones, with no
 * UI. Both end by writing a connection-params struct and an additional-params struct into the
 * host's ConnectionParams and TraderAdditionalParams properties, and both return true when they
 * finish.
 */
using System;
using System.Runtime.InteropServices;
using ATPluginInterfaceInterop;
using System.Diagnostics;
using System.Windows.Forms;
using IxteTo;

namespace PrireVio
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("d433000a-0a02-4fc2-9e5e-89a0c89caf86")]
    [ComVisible(true)]
    public sealed class BridaRoPropertiesWindow :
        MTPA_ITradingPluginPropertiesWindow2
    {
        #region IMTPA_ITradingPluginPropertiesWindow2 Members

        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            BridaRoSettings SettingsDlg = new BridaRoSettings();
            // The host passes its parent window handle as a ulong, which is converted through long
            // into an IntPtr before the owner control is looked up.
            var res = SettingsDlg.ShowDialog(Control.FromHandle(new IntPtr((long)ParentHWND)));
            // Cancel is treated like OK, so the dialog's current values reach the host either way;
            // any other result throws a COMException with error code 1.
            if (res == DialogResult.OK || res == DialogResult.Cancel)
            {
                /* All ok*/
                Host.ConnectionParams = SettingsDlg.GetSettings();
                Host.TraderAdditionalParams = SettingsDlg.GetSimulated();
            }

            else
                throw new System.Runtime.InteropServices.COMException(string.Empty, 1);

            return true;
        }

        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            SConnectionParams con_params = new SConnectionParams();
            bool b_simulated;

            // This order fixes the indexes read from pvals below: 0 and 1 are the TCP host and
            // port, 2 and 3 the HTTP host and port, and 4 the simulated flag.
            string[] pnames = new string[5]{    IxteTo.Utils.PropName_TCPAddress, 
                                                IxteTo.Utils.PropName_TCPPort, 
                                                IxteTo.Utils.PropName_HttpAddress,
                                                IxteTo.Utils.PropName_HttpPort,
                                                IxteTo.Utils.PropName_Simulated};

            string[] pvals = null;
            bool ret = IxteTo.Utils.ReadSettings(pnames, ref pvals);
            // If reading fails, both endpoints default to localhost, with TCP port 5333 and HTTP
            // port 8333, and simulation is off.
            if (!ret)
            {
                con_params.m_IP = "localhost";
                con_params.m_port = 5333;
                con_params.m_http_IP = "localhost";
                con_params.m_http_port = 8333;
                b_simulated = false;
            }
            else
            {
                con_params.m_IP = pvals[0];
                // ushort.Parse throws for text that is not a whole number from 0 to 65535, and
                // nothing in this method catches that.
                con_params.m_port = ushort.Parse(pvals[1]);
                con_params.m_http_IP = pvals[2];
                con_params.m_http_port = ushort.Parse(pvals[3]);
                // A flag that does not parse leaves b_simulated false, because TryParse sets its
                // out value to false on failure.
                bool.TryParse(pvals[4], out b_simulated);
            }

            try
            {
                string[] pvals_sim_visible = null; ;
                // The value is compared after ToLower, so "TRUE" or "True" also count as true and
                // keep the flag read above.
                bool ret_sim_visible = IxteTo.Utils.ReadSettings(new string[] { "SimulatedVisible" }, ref pvals_sim_visible);

                if (!ret_sim_visible || (pvals_sim_visible[0].ToLower() != "true")) // setting missing or not "true": simulation is switched off
                {
                    b_simulated = false;
                }

            }
            catch (Exception ex)
            {
                // An exception in this check is only traced, and b_simulated keeps the value from
                // the first read.
                Trace.TraceInformation("Exception during retrieving simulated default params: {0}" , ex.Message);
            }


            Host.ConnectionParams = con_params;
            AdditionalParams addParams = default(AdditionalParams);
            addParams.Simulated = b_simulated;
            Host.TraderAdditionalParams = addParams;
            return true;
        }

        #endregion
    }
}
