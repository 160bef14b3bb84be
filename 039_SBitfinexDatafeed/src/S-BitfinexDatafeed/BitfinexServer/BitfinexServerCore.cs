/*
 * Hands out IBitfinexServer objects in two ways: Server gives one shared, reference-counted Core
 * per LoginParams, and DefaultServer gives a new CoreSingleton that attaches to
 * BitfinexServerCoreImplSingleton.Instance. Cores live in a static dictionary, so every
 * BitfinexServerCore in the process sees the same set. Each Server call adds a reference. Each
 * Core.Dispose releases one, and when Release returns true the Core removes its own entry through
 * remove. The constructor activates the logging client before any server is handed out.
 */
using System;
using System.Collections.Generic;
using BugSlayerClientNET;
using BitfinexServerProxy;

namespace BitfinexServer
{
    public sealed class BitfinexServerCore
        : IxteTo.Utils.MarshalByRefObjectInfiniteLifeTime, BitfinexServerProxy.IServerAccessor
    {
        /// <summary>
        /// Keyed by LoginParams equality, so callers passing equal parameters receive the same Core
        /// object.
        /// </summary>
        private static readonly Dictionary<BitfinexServerProxy.LoginParams, Core> s_Cores = new Dictionary<BitfinexServerProxy.LoginParams,Core>();

        public BitfinexServerCore()
        {
            //-- подключение к серверу логирования
            BSClient.Activate();
        }

        private volatile bool disposed = false;

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
        }

        public IBitfinexServer Server(BitfinexServerProxy.LoginParams pluginParams)
        {
            Core core;
            // Lookup and insert share one lock, so concurrent calls with the same key cannot
            // create two Cores.
            lock(s_Cores)
            {
                if (s_Cores.ContainsKey(pluginParams))
                {
                    core = s_Cores[pluginParams];
                }
                else
                {
                    core = s_Cores[pluginParams] = new Core(this, pluginParams);
                }
            }

            // Runs for both found and new Cores, so every Server call must be matched by one
            // Dispose on the returned object.
            core.AddRef();
            return core;
        }

        /// <summary>
        /// Each read builds a new CoreSingleton, and it takes no reference until one of its members
        /// is first used.
        /// </summary>
        public IBitfinexServer DefaultServer { get { return new CoreSingleton(); } }

        /// <summary>
        /// Called from Core.Dispose once its Release returns true, so a later Server call with the
        /// same key builds a fresh Core.
        /// </summary>
        internal void remove(BitfinexServerProxy.LoginParams pluginID)
        {
            lock (s_Cores)
            {
                s_Cores.Remove(pluginID);
            }
        }
    }

    internal sealed class CoreSingleton
        : IxteTo.Utils.MarshalByRefObjectInfiniteLifeTime, BitfinexServerProxy.IBitfinexServer
    {
        private volatile BitfinexServerCoreImplSingleton.BitfinexServerCoreImpl m_impl;
        /// <summary>
        /// Runs on every Impl access, and the null check inside the lock makes only the first
        /// access call AddRef, so one CoreSingleton holds at most one reference.
        /// </summary>
        private void _delay_init()
        {
            lock(this)
            {
                if (!ReferenceEquals(null, m_impl)) return;

                var ips = BitfinexServerCoreImplSingleton.Instance;
                ips.AddRef();
                m_impl = ips.Impl;
            }
        }

        public IConnector Connection { get { return Impl.Connection; } }
        public IMarketData MarketData { get { return Impl.MarketData; } }
        public ISettings Settings { get { return Impl.Settings; } }


        private BitfinexServerCoreImplSingleton.BitfinexServerCoreImpl Impl { get { _delay_init(); return m_impl; } }

        public void Dispose()
        {
            // An instance whose members were never used took no reference, so it releases nothing.
            if (ReferenceEquals(null, m_impl)) return;

            m_impl = null;
            BitfinexServerCoreImplSingleton.Instance.Release();
            System.GC.SuppressFinalize(this);
        }
    }

    public sealed class Core : IxteTo.Utils.MarshalByRefObjectInfiniteLifeTime, BitfinexServerProxy.IBitfinexServer{

        /// <summary>
        /// Each Core owns its own BitfinexServerCoreImplSingleton object rather than the shared
        /// Instance used by CoreSingleton.
        /// </summary>
        private readonly BitfinexServerCoreImplSingleton m_impl = new BitfinexServerCoreImplSingleton();
        private readonly BitfinexServerCore m_master;
        private BitfinexServerProxy.LoginParams m_myKey;

        public Core(BitfinexServerCore accessor, BitfinexServerProxy.LoginParams key)
        {
            m_master = accessor;
            m_myKey = key;
        }

        public void AddRef()
        {
            m_impl.AddRef();
        }

        private volatile bool disposed = false;
        public void Dispose()
        {
            // Each call releases one reference, and disposed is set only when Release returns
            // true.
            if (disposed) return;

            if (m_impl.Release())
            {
                disposed = true;
                m_master.remove(m_myKey);
            }
        }

        public IConnector Connection { get { return Impl.Connection; } }
        public IMarketData MarketData { get { return Impl.MarketData; } }
        public ISettings Settings { get { return Impl.Settings; } }
        private BitfinexServerCoreImplSingleton.BitfinexServerCoreImpl Impl { get { return m_impl.Impl; } }
    }
}
