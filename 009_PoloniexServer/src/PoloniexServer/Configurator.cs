/*
 * Loads .NET Remoting settings from a temporary config file, built by formatting a resource
 * template with a fresh GUID, and returns that GUID to the caller.
 */
using System;

using System.Runtime.Remoting;
using System.IO;

namespace PoloniexServer
{
    public static class Configurator
    {
        public static string Configure()
        {
            IxteTo.ServerSide.Value = true;
            string guid = Guid.NewGuid().ToString();
            FileInfo fiClientConfig = IxteTo.Utils.CreateClientCfgFile(string.Format(Properties.Resources.PoloniexServer_dll, guid));
            try
            {
                RemotingConfiguration.Configure(fiClientConfig.FullName, false);
            }
            finally
            {
                // The finally block deletes the temporary file whether or not
                // RemotingConfiguration.Configure throws.
                fiClientConfig.Delete();
            }

            return guid;
        }
    }
}
