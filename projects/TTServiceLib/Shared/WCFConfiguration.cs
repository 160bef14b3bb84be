// IxteTo.WCFConfiguration: where the TT service listens and how its clients reach it; compiled by TTServiceLib,
// TTDataFeedImpl and TTATPlugin. net.pipe on this machine by default; when the environment variable TTSERVICE_TCP_PORT
// holds a port, net.tcp on 127.0.0.1 (Mono's WCF carries no duplex channel over net.pipe). Service and clients must see
// the same value. The service's callbacks (ITTCallbacks) are one-way: Mono's duplex channel mixes a callback's reply with
// the client's own requests (both sides wait on the one receive); the clients' generated callback contracts still carry
// reply actions, so CallbackConfig drops those replies on the client side.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace IxteTo
{
    public static class WCFConfiguration
    {
        public const string TcpPortVariable = "TTSERVICE_TCP_PORT";
        const int MaxMessage = 64 * 1024 * 1024;

        /// <summary>The service address: the net.pipe one, or the same path on net.tcp 127.0.0.1 when the setting names a port.</summary>
        public static Uri ServiceUri(Uri pipeUri)
        {
            int port;
            if (!int.TryParse(Environment.GetEnvironmentVariable(TcpPortVariable), out port) || port <= 0)
                return pipeUri;
            return new Uri(string.Format("net.tcp://127.0.0.1:{0}{1}", port, pipeUri.AbsolutePath));
        }

        /// <summary>Binding for an address: the pipe binding given, or an unsecured TCP one with its quotas for net.tcp.</summary>
        public static Binding BindingFor(EndpointAddress address, Binding pipe)
        {
            if (address.Uri.Scheme != Uri.UriSchemeNetTcp)
                return pipe;
            var tcp = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = MaxMessage, MaxBufferSize = MaxMessage };
            tcp.ReaderQuotas.MaxArrayLength = MaxMessage;
            tcp.ReaderQuotas.MaxStringContentLength = MaxMessage;
            tcp.ReceiveTimeout = TimeSpan.MaxValue;
            return tcp;
        }

        /// <summary>Client side: message quotas of the binding, and the address the setting chooses.</summary>
        public static void ClientConfig(ref NetNamedPipeBinding binding, ref ServiceEndpoint endpoint)
        {
            binding.MaxReceivedMessageSize = MaxMessage;
            binding.MaxBufferSize = MaxMessage;
            binding.ReaderQuotas.MaxArrayLength = MaxMessage;
            binding.ReaderQuotas.MaxStringContentLength = MaxMessage;
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            endpoint.Address = new EndpointAddress(ServiceUri(endpoint.Address.Uri));
            endpoint.Binding = BindingFor(endpoint.Address, binding);
        }

        /// <summary>Service side: the endpoint of the contract at the host's address, with the binding its scheme needs.</summary>
        public static void ServiceConfig(ServiceHost host, Type contract)
        {
            var pipe = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport) { MaxReceivedMessageSize = MaxMessage, MaxBufferSize = MaxMessage };
            pipe.ReaderQuotas.MaxArrayLength = MaxMessage;
            pipe.ReaderQuotas.MaxStringContentLength = MaxMessage;
            pipe.ReceiveTimeout = TimeSpan.MaxValue;
            Uri address = host.BaseAddresses[0];
            host.AddServiceEndpoint(contract, BindingFor(new EndpointAddress(address), pipe), address);
        }

        /// <summary>Client side: the callback operations (messages from the service) one-way, as the service sends them.</summary>
        public static void CallbackConfig(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                if (operation.Messages[0].Direction != MessageDirection.Output || operation.Messages.Count < 2)
                    continue;
                operation.Messages.RemoveAt(1);
                // .NET derives IsOneWay from the messages; Mono keeps it in a field behind an internal setter
                var oneWay = typeof(OperationDescription).GetProperty("IsOneWay").GetSetMethod(true);
                if (oneWay != null)
                    oneWay.Invoke(operation, new object[] { true });
            }
        }
    }
}
