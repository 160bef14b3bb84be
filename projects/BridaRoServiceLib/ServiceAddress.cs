using System;
using System.ServiceModel;

namespace BridaRoServiceLib
{
    /// <summary>
    /// Where the BridaRo service listens: net.pipe://localhost/BridaRoServiceLib/BridaRoService by default; when the
    /// environment variable BRIDARO_SERVICE_TCP_PORT holds a port, net.tcp on 127.0.0.1 instead (Mono's WCF has no
    /// duplex sessions over net.pipe). The clients read the same variable.
    /// </summary>
    public static class ServiceAddress
    {
        public const string TcpPortVariable = "BRIDARO_SERVICE_TCP_PORT";

        public static Uri Get(string pipeAddress)
        {
            int port;
            if (int.TryParse(Environment.GetEnvironmentVariable(TcpPortVariable), out port) && port > 0)
                return new Uri(string.Format("net.tcp://127.0.0.1:{0}{1}", port, new Uri(pipeAddress).AbsolutePath));
            return new Uri(pipeAddress);
        }

        /// <summary>On net.tcp, the service's endpoint: a TCP binding without security (net.pipe keeps the host's default endpoint).</summary>
        public static void AddEndpoint(ServiceHost host, Uri address)
        {
            if (address.Scheme == Uri.UriSchemeNetTcp)
                host.AddServiceEndpoint(typeof(IBridaRoService), new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, "");
        }
    }
}
