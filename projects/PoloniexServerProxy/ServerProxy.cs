// The client side of the Poloniex server that the data feed (003) creates: the twin of 050 BittrexServerProxy/Interfaces.cs.
using System;
using System.Diagnostics;

namespace PoloniexServerProxy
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

        public ServerProxy() : this(Activator.Instance())
        {
        }

        private ServerProxy(IActivator activator)
        {
            m_activator = activator;
            m_proxy = new ServerProxyImpl(m_activator);
        }

        private sealed class ServerProxyImpl : IPoloniexServer
        {
            private readonly IActivator m_activator;

            public ServerProxyImpl(IActivator activator)
            {
                m_activator = activator;
            }

            private IPoloniexServer Impl { get { return m_activator.Server; } }

            public void Dispose()
            {
            }

            public IConnector Connection { get { return Impl.Connection; } }

            public IMarketData MarketData { get { return Impl.MarketData; } }

            public ISettings Settings { get { return Impl.Settings; } }
        }

        public IPoloniexServer Service { get { return m_proxy; } }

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
