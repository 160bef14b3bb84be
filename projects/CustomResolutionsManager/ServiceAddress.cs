using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CustomResolutionsManager.Model
{
    /// <summary>
    /// Where the manager's WCF service listens. net.pipe on this machine by default; when the environment variable
    /// CUSTOMRESOLUTIONSMANAGER_TCP_PORT holds a port, net.tcp on 127.0.0.1 instead (Mono's WCF has no sessions over net.pipe).
    /// The editor's service (CustomResolutionsEditor.exe) has its own variable, CUSTOMRESOLUTIONSEDITOR_TCP_PORT.
    /// </summary>
    public static class ServiceAddress
    {
        public const string TcpPortVariable = "CUSTOMRESOLUTIONSMANAGER_TCP_PORT";
        public const string EditorTcpPortVariable = "CUSTOMRESOLUTIONSEDITOR_TCP_PORT";

        public static Uri Get(string name, string tcpPortVariable = TcpPortVariable)
        {
            int port;
            if (int.TryParse(Environment.GetEnvironmentVariable(tcpPortVariable), out port) && port > 0)
                return new Uri(string.Format("net.tcp://127.0.0.1:{0}/{1}", port, name));
            return new Uri(string.Format("net.pipe://localhost/{0}", name));
        }

        /// <summary>The pipe binding, or a TCP binding with the same timeouts and connection limit when the address is net.tcp.</summary>
        public static Binding For(Uri address, NetNamedPipeBinding pipe)
        {
            if (address.Scheme != Uri.UriSchemeNetTcp)
                return pipe;
            return new NetTcpBinding(SecurityMode.None)
            {
                CloseTimeout = Wait(pipe.CloseTimeout),
                OpenTimeout = Wait(pipe.OpenTimeout),
                ReceiveTimeout = Wait(pipe.ReceiveTimeout),
                SendTimeout = Wait(pipe.SendTimeout),
                MaxConnections = pipe.MaxConnections
            };
        }

        /// <summary>Mono's duplex channel waits with WaitHandle.WaitOne(timeout): TimeSpan.MaxValue becomes its longest wait.</summary>
        static TimeSpan Wait(TimeSpan timeout)
        {
            TimeSpan longest = TimeSpan.FromMilliseconds(int.MaxValue);
            return timeout > longest ? longest : timeout;
        }
    }
}
