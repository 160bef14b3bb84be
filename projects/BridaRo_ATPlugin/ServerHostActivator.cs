using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IxteTo
{
    /// <summary>
    /// Creates the BridaRo server host (IBridaRoProxy) by its CLSID: through COM where the class is registered, else
    /// (no COM, e.g. Mono) the class with that GUID from the assemblies of the install folder, in this process, as an
    /// in-process server; a managed server host is reached through its Advise/Unadvise.
    /// </summary>
    internal static class ServerHostActivator
    {
        public static IBridaRoProxy Create(Guid clsid)
        {
            object host;
            try
            {
                host = Type.GetType("Mono.Runtime") == null // Mono's COM activation of a class that is not registered ends the process
                    ? Activator.CreateInstance(Type.GetTypeFromCLSID(clsid, true)) : Activator.CreateInstance(FindClass(clsid));
            }
            catch (Exception)
            {
                host = Activator.CreateInstance(FindClass(clsid));
            }
            return host as IBridaRoProxy ?? new ManagedProxy(host);
        }

        static Type FindClass(Guid clsid)
        {
            string folder = Path.GetDirectoryName(typeof(ServerHostActivator).Assembly.Location);
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(file).GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                catch (Exception) { continue; }
                Type type = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == clsid);
                if (type != null) return type;
            }
            throw new COMException("Class not registered: " + clsid, unchecked((int)0x80040154));
        }

        class ManagedProxy : IBridaRoProxy
        {
            readonly object m_host;

            public ManagedProxy(object host) { m_host = host; }

            public long Advise() { return (long)m_host.GetType().GetMethod("Advise").Invoke(m_host, null); }

            public long Unadvise() { return (long)m_host.GetType().GetMethod("Unadvise").Invoke(m_host, null); }
        }
    }
}
