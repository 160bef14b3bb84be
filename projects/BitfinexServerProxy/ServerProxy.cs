// The client side of the Bitfinex server (039) as a data feed would create it: the twin of PoloniexServerProxy/ServerProxy.cs
// and 050 BittrexServerProxy/Interfaces.cs. Service reaches the server's DefaultServer, or Server(params) for login params.
using System;
using System.Diagnostics;

namespace BitfinexServerProxy
{
    public sealed class ServerProxy : IDisposable
    {
        private IActivator m_activator;
        private ServerProxyImpl m_proxy;

        static ServerProxy()
        {
            if (IxteTo.ServerSide.Value) return;
            try { BugSlayerClientNET.BSClient.Activate(); }
            catch (Exception) { }
            Trace.TraceInformation("Server proxy static constructor...");
            using (var _ = Activator.Instance()) { }
        }

        /// <summary>Forces the static constructor (starts the server connection early).</summary>
        public static void Activate()
        {
        }

        public ServerProxy() : this((LoginParams)null)
        {
        }

        public ServerProxy(LoginParams _params)
        {
            m_activator = Activator.Instance(_params);
            m_proxy = new ServerProxyImpl(m_activator);
        }

        private sealed class ServerProxyImpl : IBitfinexServer
        {
            private readonly IActivator m_activator;

            public ServerProxyImpl(IActivator activator)
            {
                m_activator = activator;
            }

            private IBitfinexServer Impl { get { return m_activator.Server; } }

            public void Dispose()
            {
            }

            public IConnector Connection { get { return Impl.Connection; } }

            public IMarketData MarketData { get { return Impl.MarketData; } }

            public ISettings Settings { get { return Impl.Settings; } }
        }

        public IBitfinexServer Service { get { return m_proxy; } }

        private volatile bool disposed;

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (m_proxy != null) m_proxy.Dispose(); m_proxy = null;
            if (m_activator != null) m_activator.Dispose(); m_activator = null;
            GC.SuppressFinalize(this);
        }
    }
}
