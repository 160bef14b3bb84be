/*
 * Gives default-server access through the shared BittrexServerCoreImplSingleton.Instance. It takes
 * a reference lazily on the first property read rather than at construction, and Dispose gives
 * that reference back.
 */
using System;
using BittrexServerProxy;
using static IxteTo.Utils;

namespace BittrexServer
{
    sealed class CoreSingleton : MarshalByRefObjectInfiniteLifeTime, IBittrexServer, IDisposable
    {
        private volatile BittrexServerCoreImplSingleton.BittrexServerCoreImpl m_impl;

        private void _delay_init()
        {
            lock (this)
            {
                // The check sits inside the lock, so concurrent first reads add only one reference
                // to the shared instance.
                if (m_impl != null) return; // allready initialized
                BittrexServerCoreImplSingleton impl = BittrexServerCoreImplSingleton.Instance;
                impl.AddRef();
                m_impl = impl.Impl;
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
            get
            {
                _delay_init();
                return m_impl;
            }
        }

        public void Dispose()
        {
            // If no property was ever read, no reference was taken and there is nothing to
            // release. Clearing the field stops a second Dispose from releasing twice, but a later
            // property read would take a fresh reference.
            if (m_impl == null) return;
            m_impl = null;
            BittrexServerCoreImplSingleton.Instance.Release();
            GC.SuppressFinalize(this);
        }
    }
}
