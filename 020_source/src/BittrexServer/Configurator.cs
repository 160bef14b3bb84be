/*
 * Loads .NET Remoting settings from a resource template stamped with a new GUID, by way of a
 * temporary file, and returns that GUID to the caller.
 */
namespace BittrexServer
{
    using System;
    using System.Runtime.Remoting;
    using BittrexServer.Properties;
    using IxteTo;

    /// <summary>
    /// Класс для конфигурации серверной части.
    /// </summary>
    public static class Configurator
    {
        public static string Configure()
        {
            ServerSide.Value = true;

            string hostId = Guid.NewGuid().ToString();
            var cfg = Utils.CreateClientCfgFile(string.Format(Resources.BittrexServer_dll, hostId));
            try
            {
                RemotingConfiguration.Configure(cfg.FullName, false);
            }
            finally
            {
                // Sits in finally, so the temporary file is deleted even when loading the remoting
                // settings throws.
                cfg.Delete();
            }
            return hostId;
        }
    }
}
