/*
 * Hands out server objects that share reference-counted implementations. PoloniexServerCore keeps
 * a static, locked map from LoginParams to Core, so equal login parameters reuse one Core, and
 * each Server call adds a reference to it. A Core's Dispose removes it from that map once its
 * wrapper's Release returns true. DefaultServer instead returns a fresh CoreSingleton that takes a
 * reference on the shared PoloniexServerCoreImplSingleton.Instance on first use and gives it back
 * on Dispose.
 */
using System;
using System.Collections.Generic;

using PoloniexServerProxy;
using static IxteTo.Utils;

namespace PoloniexServer
{
    public class Converter
    {
        public Converter()
        {
        }

        /// <summary>
        /// Metadata properties such as $type are not treated as metadata, and date-like strings
        /// stay strings instead of becoming DateTime.
        /// </summary>
        public static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            MetadataPropertyHandling = Newtonsoft.Json.MetadataPropertyHandling.Ignore,
            DateParseHandling = Newtonsoft.Json.DateParseHandling.None
        };
    }

    public enum OperationType
    {
        buy,
        sell
    }

    public enum ChartDataPeriods
    {
        // 5 минут - 300 секунд
        Minutes_5 = 300,
        // 15 минут  - 900 секунд
        Minutes_15 = 900,
        // 30 минут  - 1800 секунд
        Minutes_30 = 1800,
        // 2 часов   - 7200 секунд
        Hours_2 = 7200,
        // 4 часа   - 14400 секунд
        Hours_4 = 14400,
        // 24 часa  - 86400 секунд
        Days_1 = 86400
    }

    public delegate void SyncCheckInvocation(Action command);

    public sealed class PoloniexServerCore : MarshalByRefObjectInfiniteLifeTime, IServerAccessor, IDisposable
    {
        public PoloniexServerCore()
        {
            BugSlayerClientNET.BSClient.Activate();
        }
        /// <summary>
        /// Static, so all PoloniexServerCore instances share the same cores; the Equals and
        /// GetHashCode of LoginParams decide which logins share a Core.
        /// </summary>
        private static readonly Dictionary<LoginParams, Core> s_Cores = new Dictionary<LoginParams, Core>();

        private volatile bool disposed = false;

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
        }

        public IPoloniexServer Server(LoginParams pluginParams)
        {
            Core res;
            // The lookup and the insert happen under one lock, so concurrent callers with equal
            // parameters get the same Core.
            lock (s_Cores)
            {
                if (s_Cores.ContainsKey(pluginParams))
                    res = s_Cores[pluginParams];
                else
                {
                    res = new Core(this, pluginParams);
                    s_Cores[pluginParams] = res;
                }
            }

            // Each Server call adds a reference, including the call that created the Core, and a
            // Dispose has to match it.
            res.AddRef();
            return res;
        }

        public IPoloniexServer DefaultServer
        {
            get
            {
                // Not cached: a CoreSingleton holds no reference until one of its properties is
                // read.
                return new CoreSingleton();
            }
        }

        internal void remove(LoginParams pluginID)
        {
            lock (s_Cores)
            {
                s_Cores.Remove(pluginID);
            }
        }
    }

    sealed class CoreSingleton : MarshalByRefObjectInfiniteLifeTime, IPoloniexServer, IDisposable
    {
        public IConnector Connection { get { return Impl.Connection; } }

        public IMarketData MarketData { get { return Impl.MarketData; } }

        public ISettings Settings { get { return Impl.Settings; } }

        PoloniexServerCoreImplSingleton.PoloniexServerCoreImpl Impl
        {
            get
            {
                _delay_init();
                return m_impl;
            }
        }

        volatile PoloniexServerCoreImplSingleton.PoloniexServerCoreImpl m_impl = null;
        /// <summary>
        /// Checked under lock(this), so while m_impl is set the shared Instance receives one AddRef
        /// per CoreSingleton, not one per property read.
        /// </summary>
        void _delay_init()
        {
            lock (this)
            {
                if (m_impl != null)
                    return;

                var impl = PoloniexServerCoreImplSingleton.Instance;
                impl.AddRef();

                m_impl = impl.Impl;
            }
        }

        public void Dispose()
        {
            // If no property was read, no reference was taken, so nothing is released and AddRef
            // and Release stay paired.
            if (m_impl == null)
                return;

            m_impl = null;
            PoloniexServerCoreImplSingleton.Instance.Release();
            GC.SuppressFinalize(this);
        }
    }

    public sealed class Core : MarshalByRefObjectInfiniteLifeTime, IPoloniexServer, IDisposable
    {
        public Core(PoloniexServerCore accessor, LoginParams key)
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
            if (disposed)
                return;

            // The Core is marked disposed and removed from the map only when Release returns true;
            // until then, each further Dispose releases again.
            if (m_impl.Release())
            {
                disposed = true;
                m_master.remove(m_myKey);
            }
        }

        public IConnector Connection { get { return Impl.Connection; } }

        public IMarketData MarketData { get { return Impl.MarketData; } }

        public ISettings Settings { get { return Impl.Settings; } }

        PoloniexServerCoreImplSingleton.PoloniexServerCoreImpl Impl { get { return m_impl.Impl; } }

        /// <summary>
        /// Each Core creates its own wrapper instead of using the static Instance that
        /// CoreSingleton uses.
        /// </summary>
        readonly PoloniexServerCoreImplSingleton m_impl = new PoloniexServerCoreImplSingleton();
        readonly PoloniexServerCore m_master;
        LoginParams m_myKey;
        private volatile bool disposed = false;
    }
}
