/*
 * Hands out server objects that share a reference-counted ServerCoreImplSingleton. CoreAccessor
 * keeps one Core per LoginParams hash in a static table shared by all accessors. Server reuses the
 * stored Core or creates and stores one, then adds a reference to it. Each Core.Dispose gives up
 * one reference, and once Release returns true the Core removes itself from the table by its Key,
 * the same hash used to store it. CoreSingleton instead attaches lazily to
 * ServerCoreImplSingleton.Instance on first property access.
 */
using System;
using System.Collections.Generic;
using LMAX.Common;
using static LMAX.Common.Utils;

namespace LMAX.Server
{
    public sealed class CoreAccessor : MarshalByRefObjectInfiniteLifeTime, ILMAXServerAccessor
    {
        private volatile bool   disposed = false;

        public void Dispose()
        {
            if( disposed ) { return; }
            disposed = true;
        }

        public ILMAXServer
        Server( LoginParams _params ) 
        { 
            Core  res = null;

            lock( s_Cores )
            {
                // Lookup and insertion share one lock so two callers with the same hash cannot
                // both create a Core; AddRef below runs for reused and new instances alike, so
                // each Server call needs its own Dispose.
                if( s_Cores.ContainsKey( _params.Hash ) )
                {
                    res = s_Cores[ _params.Hash ] as Core;
                }
                else
                {
                    res = new Core( this, _params ); 
                    s_Cores[ _params.Hash ] = res;
                }
            }

            res.AddRef();
            return res;
        }

        /// <summary>
        /// Every read creates a separate CoreSingleton, and each one needs its own Dispose.
        /// </summary>
        public ILMAXServer DefaultServer { get { return new CoreSingleton(); } }

        static private readonly Dictionary<string, Core>    s_Cores = new Dictionary<string, Core>();

        internal void
        remove( Core core )
        {
            lock( s_Cores ) { s_Cores.Remove( core.Key ); }
        }
    }


    public sealed class Core : MarshalByRefObjectInfiniteLifeTime,  ILMAXServer
    {
        readonly private CoreAccessor               m_master;
        readonly private ServerCoreImplSingleton    m_impl = new ServerCoreImplSingleton();

        private volatile bool   disposed = false;

        public Core( 
            CoreAccessor    accessor,   
            LoginParams     _params 
        )
        {
            m_master = accessor;
            m_impl.Params = _params;
        }

        public void
        AddRef()
        {
            m_impl.AddRef();
        }


        public void
        Dispose()
        {
            if( disposed ) { return; }

            // Earlier calls only release on the shared implementation; the core leaves the
            // accessor's table once Release returns true.
            if( m_impl.Release() )
            {
                disposed = true;
                m_master.remove( this );
            }

        }

        public IConnector   Connection      { get { return Impl.Connection;     } }
        public ITrading     Trading         { get { return Impl.Trading;        } }
        public ITradingData TradingData     { get { return Impl.TradingData;    } }
        public ISymbology   Symbology       { get { return Impl.Symbology;      } }
        public ISymbolFinder SymbolFinder   { get { return Symbology;           } }

        ServerCoreImplSingleton.ServerCoreImpl  Impl { get { return m_impl.Impl; } }

        public string           Key         { get { return m_impl.Params.Hash; } }
    }

    sealed class CoreSingleton : MarshalByRefObjectInfiniteLifeTime, ILMAXServer
    {
        volatile ServerCoreImplSingleton.ServerCoreImpl m_impl = null;

        void _delay_init()
        {
            lock( this )
            {
                // Checked again inside the lock so concurrent first accesses add only one
                // reference.
                if( null != m_impl ) { return; }

                var tmp = ServerCoreImplSingleton.Instance;

                tmp.AddRef();
                m_impl = tmp.Impl;
            }
        }

        public IConnector       Connection          { get { return Impl.Connection;     } }
        public ITrading         Trading             { get { return Impl.Trading;        } }
        public ITradingData     TradingData         { get { return Impl.TradingData;    } }
        public ISymbology       Symbology           { get { return Impl.Symbology;      } }
        public ISymbolFinder    SymbolFinder        { get { return Symbology;           } }

        ServerCoreImplSingleton.ServerCoreImpl      Impl { get { _delay_init(); return m_impl; } }

        public void Dispose()
        {
            // An instance whose properties were never read holds no reference, so nothing is
            // released; reading a property after Dispose attaches and adds a reference again.
            if( null == m_impl ) { return; }

            m_impl = null;

            ServerCoreImplSingleton.Instance.Release();

            GC.SuppressFinalize( this );
        }

    }
}
