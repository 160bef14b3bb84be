using System;
using System.Runtime.Remoting;
using LMAX.Common;

namespace LMAX.Server
{
    /// <summary>
    /// Sets the LMAX server up in the server-host process: marks the process as the server side and registers
    /// CoreAccessor for remote activation on a TCP channel on 127.0.0.1 (configuration Resource.LMAXServer_dll).
    /// </summary>
    public static class Configurator
    {
        public static string Configure()
        {
            ServerSide.Value = true;
            string name = Guid.NewGuid().ToString("N");
            var cfg = Utils.CreateClientCfgFile(string.Format(Resource.LMAXServer_dll, name, 0));
            try { RemotingConfiguration.Configure(cfg.FullName, false); }
            finally { cfg.Delete(); }
            return name;
        }
    }
}
