/*
 * Hands out one shared Core per distinct LoginParams key and a fresh CoreSingleton for the default
 * server. Cores are cached in a static dictionary guarded by a lock. Each Server call adds a
 * reference to the Core it returns, and a Core whose references run out calls remove to drop its
 * entry.
 */
using BittrexServerProxy;
using System;
using System.Collections.Generic;
using static IxteTo.Utils;

namespace BittrexServer
{
    public sealed class BittrexServerCore : MarshalByRefObjectInfiniteLifeTime, IServerAccessor, IDisposable
    {
        /// <summary>
        /// Static, so the cache is shared by every BittrexServerCore instance; lookups depend on
        /// LoginParams equality and hashing.
        /// </summary>
        private static readonly Dictionary<LoginParams, Core> s_Cores = new Dictionary<LoginParams, Core>();
        private volatile bool disposed;

        public BittrexServerCore()
        {
            BugSlayerClientNET.BSClient.Activate();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
        }

        public IBittrexServer Server(LoginParams pluginParams)
        {
            Core c;
            lock (s_Cores)
            {
                if (!s_Cores.ContainsKey(pluginParams))
                {
                    c = new Core(this, pluginParams);
                    s_Cores[pluginParams] = c;
                }
                else
                {
                    c = s_Cores[pluginParams];
                }
            }
            // Runs outside the lock and adds one reference per call, which the caller gives back
            // by disposing the returned Core.
            c.AddRef();
            return c;
        }

        public IBittrexServer DefaultServer
        {
            get { return new CoreSingleton(); }
        }

        internal void remove(LoginParams pluginID)
        {
            lock (s_Cores)
            {
                s_Cores.Remove(pluginID);
            }
        }
    }
}
