using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using ATPluginInterfaceInterop;
using IxteTo;
using IxteTo.GuidsDefinitions;

namespace TTATPlugin
{
    /// <summary>
    /// The TT plug-in's properties window class (PropertyWindowCLSID 2ccfe909). Its dialog is not in the repository; the
    /// defaults it gives the platform are the TT settings (app key, key type) the data feed's settings window saves.
    /// </summary>
    [ComVisible(true)]
    [Guid(GUIDS.CLSID_DEFINE_PropWindow)]
    [ClassInterface(ClassInterfaceType.None)]
    public class TTPropertiesWindow : MTPA_ITradingPluginPropertiesWindow
    {
        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            Trace.TraceWarning("TT properties dialog is not available; using the saved TT settings.");
            return SetDefaultProperties(Host, MCSymbolInfo);
        }

        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            string[] values = null;
            var connection = new SConnectionParams();
            if (Utils.ReadSettings(new[] { Utils.PropName_AppKey, Utils.PropName_KeyType }, ref values))
            {
                connection.m_AppKey = values[0];
                connection.m_KeyType = ushort.Parse(values[1], CultureInfo.InvariantCulture);
            }
            Host.ConnectionParams = connection;
            Host.TraderAdditionalParams = new AdditionalParams();
            return values != null && connection.m_AppKey.Length > 0;
        }
    }
}
