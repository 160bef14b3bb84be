/*
 * Wraps its own reference-counted BittrexServerCoreImplSingleton and forwards Connection,
 * MarketData and Settings to that wrapper's Impl. Callers pair each AddRef with a Dispose. Once
 * the references are released, the Core asks its owning BittrexServerCore to drop it from the
 * cache, so the next Server call for the same key builds a new Core.
 */
using System;
using BittrexServerProxy;
using static IxteTo.Utils;

namespace BittrexServer
{
    public sealed class Core : MarshalByRefObjectInfiniteLifeTime, IBittrexServer, IDisposable
    {
        private readonly BittrexServerCore m_master;
        private readonly BittrexServerCoreImplSingleton m_impl = new BittrexServerCoreImplSingleton();
        private LoginParams m_myKey;
        private volatile bool disposed;

        public Core(BittrexServerCore accessor, LoginParams key)
        {
            m_master = accessor;
            m_myKey = key;
        }

        public void AddRef()
        {
            m_impl.AddRef();
        }

        public void Dispose()
        {
            if (disposed) return;

            // Until Release returns true, each Dispose only gives back one reference and the Core
            // stays usable.
            if (m_impl.Release())
            {
                disposed = true;
                m_master.remove(m_myKey);
            }
        }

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

        private BittrexServerCoreImplSingleton.BittrexServerCoreImpl Impl
        {
            get { return m_impl.Impl; }
        }
    }
}
