// Remoting host setup of the Bitfinex server, called by the platform's server host (stubs/ServerHost): the twin of 009 PoloniexServer/Configurator.cs.
using System;

using System.Runtime.Remoting;
using System.IO;

namespace BitfinexServer
{
    public static class Configurator
    {
        public static string Configure()
        {
            IxteTo.ServerSide.Value = true;
            string guid = Guid.NewGuid().ToString();
            FileInfo fiClientConfig = IxteTo.Utils.CreateClientCfgFile(string.Format(Properties.Resources.BitfinexServer_dll, guid));
            try
            {
                RemotingConfiguration.Configure(fiClientConfig.FullName, false);
            }
            finally
            {
                fiClientConfig.Delete();
            }

            return guid;
        }
    }
}
