/*
 * Connection-settings dialog the host calls through COM, with results kept in
 * Host.ConnectionParams. Settings are read first from the host's serialized string, then from
 * saved "Trading" parameters, then from saved "Feed" parameters. The edited result is serialized
 * back into the host.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ATPluginInterfaceInterop;
using LMAX.Common;

namespace DORSANIX.TradingPlugin
{
    [ComVisible(true)]
    [Guid(my_clsid)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public sealed class TradingPluginPropWnd : MTPA_ITradingPluginPropertiesWindow2, MTPA_ITradingPluginPropertiesWindow
    {
        /// <summary>
        /// Storage keys: "Trading" for this plugin's own saved login, "Feed" for the data feed's
        /// login used as a fallback.
        /// </summary>
        const string c_ctx = "Trading";
        const string c_ctx_feed = "Feed";
        internal const string my_clsid = "7a225762-f4e2-4925-95f4-5f5fe2fb64d5";

        #region MTPA_ITradingPluginPropertiesWindow
        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            LoginParams lp = ParamsStorage.Load(c_ctx);

            try
            {
                // Host settings replace the saved ones when they parse; a parse failure keeps the
                // saved "Trading" values.
                lp = Utils.FromString<LoginParams>(Host.ConnectionParams.ToString());
            }
            catch( SystemException )
            {

            }

            // An incomplete login is replaced by the feed login only when that one is complete.
            if (null == lp || !lp.IsFull)
            {
                LoginParams lp_feed = ParamsStorage.Load(c_ctx_feed);
                if (lp_feed.IsFull)
                {
                    lp = lp_feed;
                }
            }

            using (LoginParamsDlg lpdlg = new LoginParamsDlg(lp, c_ctx, "Properties DORSANIX", false))
            {
                if (DialogResult.OK == lpdlg.ShowDialog(Control.FromHandle((IntPtr)(long)ParentHWND)))
                {
                    Host.ConnectionParams = Utils.AsString<LoginParams>(lpdlg.Params);
                    // True tells the host the settings changed, as judged by != between the old
                    // and new parameter objects.
                    return (lp != lpdlg.Params);
                }
                else
                    throw new System.Runtime.InteropServices.COMException(
                        String.Empty, 1); 
            }
        }

        /// <summary>
        /// Leaves complete host settings alone and returns false; otherwise fills them from the
        /// saved "Trading" parameters and returns true. The host reference is released on both
        /// paths.
        /// </summary>
        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            try
            {
                LoginParams lp1 = Utils.FromString<LoginParams>(Host.ConnectionParams.ToString());
                if (lp1.IsFull)
                {
                    Utils.ReleaseComRef<MTPA_HOST_ITradingPlugin>(Host) ;
                    return false;
                }
            }
            catch (SystemException)
            { }

            Host.ConnectionParams = Utils.AsString<LoginParams>(ParamsStorage.Load(c_ctx));
            Utils.ReleaseComRef<MTPA_HOST_ITradingPlugin>(Host);
            return true;
        }
        #endregion

        #region MTPA_ITradingPluginPropertiesWindow2
        /// <summary>
        /// The newer interface's overloads do nothing and report no change.
        /// </summary>
        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return false;
        }

        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return false;
        }
        #endregion
    }
}
