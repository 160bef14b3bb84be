using System.Diagnostics;
using System.Runtime.InteropServices;
using IxteTo.GuidsDefinitions;
using IxteTo.Resolvers;
using TTServiceLib;

namespace TTTranslatorHost
{
    /// <summary>
    /// The TT server host (COM class b8c1de00, ITTProxy/ITTServerHost 9cb9fcea) the TT data feed and the TT trading plug-in
    /// create in the platform's process: the first Advise starts the TT WCF service (WeServiceHost), the last Unadvise stops it.
    /// </summary>
    [ComVisible(true)]
    [Guid(GUIDS.UUID_CTTServerHost)]
    [ProgId("TTTranslatorHost.TTServerHost")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TTServerHost : ITTProxy
    {
        static readonly object s_lock = new object();
        static WeServiceHost s_host;
        static int s_clients;

        static TTServerHost()
        {
            AssemblyResolver.Resolve();
        }

        /// <summary>Number of clients after this one joined.</summary>
        public long Advise()
        {
            lock (s_lock)
            {
                if (s_clients++ == 0)
                    s_host = new WeServiceHost();
                Trace.TraceInformation("TT server host: {0} client(s).", s_clients);
                return s_clients;
            }
        }

        /// <summary>Number of clients left.</summary>
        public long Unadvise()
        {
            lock (s_lock)
            {
                if (s_clients > 0 && --s_clients == 0)
                {
                    s_host.Destroy();
                    s_host = null;
                }
                Trace.TraceInformation("TT server host: {0} client(s).", s_clients);
                return s_clients;
            }
        }
    }
}
