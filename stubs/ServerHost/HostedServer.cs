// Stand-in for the platform core's server hosts: one hosted server (see Program.cs).
using System;
using System.IO;

namespace ServerHost
{
    public abstract class HostedServer
    {
        protected HostedServer(string name, string clsid)
        {
            Name = name;
            Clsid = new Guid(clsid);
        }

        public string Name { get; private set; }
        public Guid Clsid { get; private set; }

        /// <summary>False when the server's assembly is not in the install folder (not built).</summary>
        public virtual bool IsAvailable { get { return true; } }

        /// <summary>Sets the server up and returns the PortName its proxies connect to.</summary>
        public abstract string Start();

        public virtual void Stop() { }

        public bool Matches(string nameOrClsid)
        {
            Guid guid;
            return string.Equals(nameOrClsid, Name, StringComparison.OrdinalIgnoreCase)
                || (Guid.TryParse(nameOrClsid, out guid) && guid == Clsid);
        }

        protected static string InstallFolder { get { return AppDomain.CurrentDomain.BaseDirectory; } }
    }
}
