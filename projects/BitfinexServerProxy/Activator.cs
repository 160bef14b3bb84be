// Reaches the Bitfinex server (039) in the platform's server host (COM class CLSID_CBitfinexServerHost, here
// stubs/ServerHost): takes the host's PortName, configures .NET Remoting as a client of it and creates the server's
// accessor BitfinexServer.BitfinexServerCore (client-activated, so it lives in the host). Twin of PoloniexServerProxy/Activator.cs.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using IxteTo.GuidsDefinitions;

namespace BitfinexServerProxy
{
    internal sealed class Activator : IActivator
    {
        const string ClientConfig =
@"<configuration>
  <system.runtime.remoting>
    <application>
      <client url=""{0}"">
        <activated type=""BitfinexServer.BitfinexServerCore, BitfinexServer"" />
      </client>
      <channels>
        <channel ref=""tcp"" name=""BitfinexServerProxy.{1}"" port=""0"" bindTo=""127.0.0.1"" machineName=""127.0.0.1"">
          <clientProviders><formatter ref=""binary"" /></clientProviders>
          <serverProviders><formatter ref=""binary"" typeFilterLevel=""Low"" /></serverProviders>
        </channel>
      </channels>
    </application>
  </system.runtime.remoting>
</configuration>";

        /// <summary>
        /// Holds one reference of its own until process exit, so the host connection outlives
        /// individual Activator instances.
        /// </summary>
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

        public IBitfinexServer Server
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
            // Guards against releasing twice, which would lower the shared count for other
            // instances.
            if (disposed) return;
            disposed = true;
            if (null != m_server) m_server.Dispose();
            m_server = null;
            Release();
        }

        private static void AddRef()
        {
            // Only the first reference creates the accessor; later ones reuse s_accessor.
            lock (typeof(Activator)) { if (0 == s_cnt++) CreateServer(); }
        }

        private static bool Release()
        {
            lock (typeof(Activator))
            {
                // The last release disposes the accessor.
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
            // The COM server host's PortName (CoCreateInstance(CLSID_CBitfinexServerHost) in the platform).
            string port = ServerHost.ServerHostLocator.PortName(new Guid(GUIDS.CLSID_CBitfinexServerHost));
            var cfg_file = IxteTo.Utils.CreateClientCfgFile(string.Format(ClientConfig, port, Guid.NewGuid()));
            // The temporary config file is deleted even when Configure throws.
            try { System.Runtime.Remoting.RemotingConfiguration.Configure(cfg_file.FullName, false); }
            finally { cfg_file.Delete(); }

            // Must follow Configure so the activated type is created in the host rather than in
            // this process.
            s_accessor = (IServerAccessor)System.Activator.CreateInstanceFrom(s_root_dir + "BitfinexServer.dll", "BitfinexServer.BitfinexServerCore").Unwrap();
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
        private IBitfinexServer m_server;
        private readonly LoginParams m_params;
        private volatile bool disposed;
    }
}
