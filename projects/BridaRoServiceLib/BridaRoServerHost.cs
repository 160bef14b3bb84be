using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BridaRoServiceLib
{
    /// <summary>The server-host interface the clients know as IBridaRoProxy (IID 5bc3517e).</summary>
    [ComVisible(true)]
    [Guid("5bc3517e-3645-4612-bf12-9840e462ffb0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBridaRoServerHost
    {
        [DispId(1)]
        long Advise();
        [DispId(2)]
        long Unadvise();
    }

    /// <summary>
    /// The BridaRo server host (CBridaRoServerHost, CLSID 82d5afba; the trading plug-in's): the first Advise starts the
    /// BridaRo WCF service (WeServiceHost), the last Unadvise stops it. Returns the number of advised clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("82d5afba-f322-40e4-a5f6-cabac6cc488f")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BridaRoServerHost : IBridaRoServerHost
    {
        static readonly object s_lock = new object();
        static WeServiceHost s_host;
        static int s_clients;

        public long Advise()
        {
            lock (s_lock)
            {
                if (s_clients++ == 0)
                    s_host = new WeServiceHost();
                Trace.TraceInformation("BridaRo server host: {0} client(s).", s_clients);
                return s_clients;
            }
        }

        public long Unadvise()
        {
            lock (s_lock)
            {
                if (s_clients > 0 && --s_clients == 0)
                {
                    s_host.Destroy();
                    s_host = null;
                }
                Trace.TraceInformation("BridaRo server host: {0} client(s).", s_clients);
                return s_clients;
            }
        }
    }

    /// <summary>The same server host as the data feed creates it (CLSID 5b095cd4).</summary>
    [ComVisible(true)]
    [Guid("5b095cd4-13c6-43cf-8464-ec0b7992a23a")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BridaRoDataFeedServerHost : BridaRoServerHost
    {
    }
}
