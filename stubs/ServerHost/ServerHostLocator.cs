// Stand-in for COM activation of the platform core's server hosts, used by the server proxies in place of
// CoCreateInstance(host CLSID) + IxxxServerHost.PortName: a running ServerHost publishes each server's PortName in
// a file named after the CLSID (folder: env SERVERHOST_DIR, default <temp>/ServerHost); when none is published by a
// live process, PortName starts ServerHost.exe from the install folder for that CLSID, as COM starts a local server.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ServerHost
{
    public static class ServerHostLocator
    {
        static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SERVERHOST_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "ServerHost") : dir;
            }
        }

        static string FileOf(Guid clsid) { return Path.Combine(Folder, clsid.ToString("D") + ".port"); }

        internal static void Publish(Guid clsid, string portName)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FileOf(clsid), portName + Environment.NewLine + Process.GetCurrentProcess().Id);
        }

        internal static void Withdraw(Guid clsid)
        {
            try { File.Delete(FileOf(clsid)); } catch (IOException) { }
        }

        /// <summary>The PortName of the server host registered as clsid; starts the host if none runs.</summary>
        public static string PortName(Guid clsid)
        {
            string portName = Published(clsid);
            if (portName != null) return portName;

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerHost.exe");
            if (!File.Exists(exe))
                exe = Path.Combine(Path.GetDirectoryName(typeof(ServerHostLocator).Assembly.Location), "ServerHost.exe");
            string args = "--exit-with " + Process.GetCurrentProcess().Id + " " + clsid;
            var start = Type.GetType("Mono.Runtime") != null
                ? new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
                : new ProcessStartInfo(exe, args);
            start.UseShellExecute = false;
            var host = Process.Start(start);
            for (int i = 0; i < 300 && !host.HasExited; i++)
            {
                Thread.Sleep(100);
                portName = Published(clsid);
                if (portName != null) return portName;
            }
            throw new System.Runtime.InteropServices.COMException("Server host {" + clsid + "} did not start", unchecked((int)0x80080005));
        }

        static string Published(Guid clsid)
        {
            string[] lines;
            try { lines = File.ReadAllLines(FileOf(clsid)); }
            catch (IOException) { return null; }
            if (lines.Length < 2) return null;
            try { if (Process.GetProcessById(int.Parse(lines[1])).HasExited) return null; }
            catch (ArgumentException) { return null; }
            return lines[0];
        }
    }
}
