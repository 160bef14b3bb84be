/*
 * Hands out an IBittrexServer whose calls go through to the server held by an activator from
 * Activator.Instance. The static constructor runs once, before the type is first used. It stops at
 * once when IxteTo.ServerSide.Value is true. Otherwise it calls BSClient.Activate, lets that call
 * fail without stopping, and creates and disposes an Activator instance. Each ServerProxy owns one
 * activator and one ServerProxyImpl wrapper, and disposes them in that order.
 */
using System.Runtime.InteropServices;
using System;
using System.Diagnostics;

namespace BittrexServerProxy
{
    /// <summary>
    /// Server proxy
    /// </summary>
    /// <remarks>SERVER </remarks>
    public sealed class ServerProxy : IDisposable
    {
        private IActivator m_activator;
        private ServerProxyImpl m_proxy;

        static ServerProxy()
        {
            if (IxteTo.ServerSide.Value) return;
            // An exception from Activate is caught and dropped, so the trace and the activator
            // step below still run.
            try { BugSlayerClientNET.BSClient.Activate(); }
            catch (Exception) {}
            Trace.TraceInformation("Server proxy static constructor...");
            using (var _ = Activator.Instance()) { }
        }

        /// <summary>
        /// Activate
        /// </summary>
        public static void Activate()
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pluginParams">Plugin params</param> 
        /// <remarks>CONSTRUCTOR</remarks>
        public ServerProxy(LoginParams pluginParams) : this(Activator.Instance(pluginParams))
        {
        }

        /// <summary>
        /// The instance takes ownership of the activator and releases it only in Dispose.
        /// </summary>
        private ServerProxy(IActivator activator)
        {
            Trace.TraceInformation("instance {0} creating...", GetHashCode());

            m_activator = activator; 
            m_proxy = new ServerProxyImpl(m_activator);

            Trace.TraceInformation("instance {0} created...", GetHashCode());
        }


        private sealed class ServerProxyImpl : IBittrexServer
        {
            private readonly IActivator m_activator;

            public ServerProxyImpl(IActivator activator)
            {
                m_activator = activator;
            }

            /// <summary>
            /// m_activator.Server is read again on every property access and never cached, so each
            /// forwarded call reaches whatever server the activator returns at that moment.
            /// </summary>
            private IBittrexServer Impl
            {
                get {  return m_activator.Server; }
            }

            private volatile bool disposed;

            public void Dispose()
            {
                // Only the flag is set here; the activator belongs to the outer ServerProxy, which
                // disposes it.
                if (disposed) return;
                disposed = true;
            }

            #region Implementation of IBittrexServer

            public IConnector Connection
            {
                get { return Impl.Connection; }
            }

            public IMarketData MarketData
            {
                get { return Impl.MarketData; }
            }

            public ISettings Settings
            {
                get { return Impl.Settings; }
            }

            #endregion
        }
        
        public IBittrexServer Service
        {
            // Callers get the wrapper rather than the activator's server; after Dispose, m_proxy
            // is null, so this returns null.
            get { return m_proxy;}
        }
        
        private volatile bool disposed;

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Trace.TraceInformation("instance {0} disposed.", GetHashCode());
            // The wrapper is released before the activator it forwards to.
            if (m_proxy != null) m_proxy.Dispose(); m_proxy = null;
            if (m_activator != null) m_activator.Dispose(); m_activator = null;
            GC.SuppressFinalize(this);
        }
    }
}
