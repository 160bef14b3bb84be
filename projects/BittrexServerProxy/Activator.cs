// Reaches the Bittrex server (020) in the platform's server host (COM class CLSID_CBittrexServerHost exposing
// IBittrexServerHost.PortName, here stubs/ServerHost): configures .NET Remoting as a client of that PortName from the
// template Resources.App and creates the server's accessor BittrexServer.BittrexServerCore (client-activated, so it
// lives in the host); hands out its DefaultServer, or Server(params) for login params. Twin of PoloniexServerProxy/Activator.cs.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BittrexServerProxy.Properties;
using IxteTo.GuidsDefinitions;

namespace BittrexServerProxy
{
    internal sealed class Activator : IActivator
    {
        static Activator()
        {
            s_root_dir = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "/";
            AppDomain.CurrentDomain.ProcessExit += (g, h) => Release();
            AddRef();
        }

        private Activator(LoginParams _params)
        {
            m_params = _params;
            AddRef();
        }

        public static Activator Instance()
        {
            return Instance(null);
        }

        public static Activator Instance(LoginParams _params)
        {
            return new Activator(_params);
        }

        public IBittrexServer Server
        {
            get
            {
                lock (this)
                {
                    if (ReferenceEquals(null, m_server))
                        m_server = (null == m_params) ? s_accessor.DefaultServer : s_accessor.Server(m_params);
                    return m_server;
                }
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (null != m_server) m_server.Dispose();
            m_server = null;
            Release();
        }

        private static void AddRef()
        {
            lock (typeof(Activator)) { if (0 == s_cnt++) CreateServer(); }
        }

        private static bool Release()
        {
            lock (typeof(Activator))
            {
                if (0 == --s_cnt)
                {
                    Terminate();
                    return true;
                }
                return false;
            }
        }

        private static void CreateServer()
        {
            Trace.TraceInformation("Start creating server");
            // The COM server host's PortName (CoCreateInstance(CLSID_CBittrexServerHost) as IBittrexServerHost in the platform).
            string port = ServerHost.ServerHostLocator.PortName(new Guid(GUIDS.CLSID_CBittrexServerHost));
            var cfg_file = IxteTo.Utils.CreateClientCfgFile(string.Format(Resources.App, port, Guid.NewGuid()));
            try { System.Runtime.Remoting.RemotingConfiguration.Configure(cfg_file.FullName, false); }
            finally { cfg_file.Delete(); }

            s_accessor = (IServerAccessor)System.Activator.CreateInstanceFrom(s_root_dir + "BittrexServer.dll", "BittrexServer.BittrexServerCore").Unwrap();
            Trace.TraceInformation("Finish creating server");
        }

        private static void Terminate()
        {
            try
            {
                if (!ReferenceEquals(null, s_accessor)) s_accessor.Dispose();
                s_accessor = null;
            }
            catch (Exception _e) { Trace.TraceWarning(_e.Message); }
        }

        private static readonly string s_root_dir;
        private static int s_cnt;
        private static IServerAccessor s_accessor;
        private IBittrexServer m_server;
        private readonly LoginParams m_params;
        private volatile bool disposed;
    }
}
