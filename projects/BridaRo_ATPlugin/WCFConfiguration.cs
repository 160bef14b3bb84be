using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace IxteTo
{
    /// <summary>
    /// Client settings of the BridaRo service connection: limits large enough for history replies (up to 65,500 ticks
    /// a message) and, when BRIDARO_SERVICE_TCP_PORT holds a port, the service's net.tcp address on 127.0.0.1 instead of
    /// net.pipe (as the service host listens then).
    /// </summary>
    internal static class WCFConfiguration
    {
        public const string TcpPortVariable = "BRIDARO_SERVICE_TCP_PORT";

        public static void ClientConfig(ref NetNamedPipeBinding binding, ref ServiceEndpoint endpoint)
        {
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.FromMinutes(2);

            int port;
            if (int.TryParse(Environment.GetEnvironmentVariable(TcpPortVariable), out port) && port > 0)
                endpoint.Address = new EndpointAddress(string.Format("net.tcp://127.0.0.1:{0}{1}", port, endpoint.Address.Uri.AbsolutePath));
        }
    }
}
