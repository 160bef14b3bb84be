// Stand-in for the platform core's server hosts: a .NET Remoting server set up by its own static Configure()
// (which loads the server's remoting configuration: services and a TCP channel on 127.0.0.1). The PortName is the
// URL of the channel that Configure registered, e.g. tcp://127.0.0.1:40123.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;

namespace ServerHost
{
    public sealed class RemotingServer : HostedServer
    {
        readonly string m_assembly;
        readonly string m_configurator;

        public RemotingServer(string name, string clsid, string assemblyFile, string configuratorType)
            : base(name, clsid)
        {
            m_assembly = assemblyFile;
            m_configurator = configuratorType;
        }

        public override bool IsAvailable { get { return File.Exists(Path.Combine(InstallFolder, m_assembly)); } }

        public override string Start()
        {
            var before = ChannelServices.RegisteredChannels.ToList();
            var type = Assembly.LoadFrom(Path.Combine(InstallFolder, m_assembly)).GetType(m_configurator, true);
            var hostId = type.GetMethod("Configure", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
            Console.WriteLine("{0}: {1}.Configure() returned {2}", Name, m_configurator, hostId);

            var channel = ChannelServices.RegisteredChannels.Except(before).OfType<IChannelReceiver>().FirstOrDefault();
            if (channel == null)
                throw new InvalidOperationException(m_configurator + ".Configure() registered no listening channel");
            var data = channel.ChannelData as ChannelDataStore;
            return data.ChannelUris[0];
        }
    }
}
