/*
 * Wraps a trading-plugin object in a Windows Forms control so that calls to it can run on the
 * thread that created the control. Each public member first calls the plugin directly. Only if
 * that call throws does it repeat the call through Invoke, which blocks until the control thread
 * has run it. Dispose releases the plugin there, as a COM object when it is one.
 */
using System.Windows.Forms;
using ATPluginInterface;
using System.Runtime.InteropServices;
using FENBEREL;

namespace FENBEREL
{
    // host the plugin component on ctrl thread and provide MT-safe access
    public class PluginControl : Control, Fenvivia.IConnectForAccs
    {
        private ATPluginInterface.MTPA_ITradingPlugin Plugin_;

        public PluginControl(MTPA_ITradingPlugin plugin)
        {
            Plugin_ = plugin;
            // The handle must exist before Invoke can marshal calls to the creating thread, so
            // this object should be constructed on the thread meant to own the plugin.
            CreateHandle();
        }

        // the plugin object must be released on ctrl thread, otherwise the thread may be suspended forever
        protected override void Dispose(bool disposing)
        {
            MTPA_ITradingPlugin plugin = Plugin_;
            if (plugin != null)
            {
                // Clearing the field before the release means a second Dispose finds null and
                // skips it.
                Plugin_ = null;
                if (plugin.GetType().IsCOMObject)
                    Marshal.ReleaseComObject(plugin);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The delegate run by Invoke returns void, so the value read on the control thread is
        /// handed back through this field.
        /// </summary>
        private bool SyncIsConnectedResult_;
        private delegate void FnSyncIsConnected();
        private void SyncIsConnected()
        {
            SyncIsConnectedResult_ = Plugin_.IsConnected;
        }

        public bool IsConnected
        {
            get
            {
                try
                {
                    return Plugin_.IsConnected; //MT-safe
                }
                catch
                {
                    Invoke(new FnSyncIsConnected(SyncIsConnected));
                    return SyncIsConnectedResult_;
                }
            }
        }

        private delegate void FnSyncConnect(object connectionParams);

        private void SyncConnect(object connectionParams)
        {
            Plugin_.Connect(connectionParams);
        }

        public void Connect()
        {
            object ConnectionParams = null;

            try
            {
                Plugin_.Connect(ConnectionParams);
            }
            catch
            {
                Invoke(new FnSyncConnect(SyncConnect), new object[] { ConnectionParams });
            }
        }

        private void SyncDisconnect(object n)
        {
            Plugin_.Disconnect();
        }

        public void Disconnect()
        {
            try
            {
                Plugin_.Disconnect();
            }
            catch
            {
                // Disconnect reuses the one-argument connect delegate type and passes a null
                // argument, which SyncDisconnect ignores.
                Invoke(new FnSyncConnect(SyncDisconnect), new object[] { null });
            }
        }
    }
}
