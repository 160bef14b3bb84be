// Stand-in for COM activation of the platform core's server hosts, used by the server proxies in place of
// CoCreateInstance(host CLSID) + IxxxServerHost.PortName: a running ServerHost publishes each server's PortName in
// a file named after the CLSID (folder: env SERVERHOST_DIR, default <temp>/ServerHost); when none is published by a
// live process, PortName starts ServerHost.exe from the install folder for that CLSID, as COM starts a local server.
// The file holds "PortName\nhost pid" and, for a host that ends with its clients (--exit-with), the client pids: PortName
// hands out only a host of a live client and lists its caller, the host withdraws once none is alive; both under the file's lock.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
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

        static readonly string Me = Process.GetCurrentProcess().Id.ToString();

        /// <summary>False (nothing written) while another live host of live clients publishes clsid.</summary>
        internal static bool Publish(Guid clsid, string portName, int client)
        {
            return Locked(clsid, (file, lines) =>
            {
                if (Live(lines)) return false;
                Write(file, client == 0 ? new[] { portName, Me } : new[] { portName, Me, client.ToString() });
                return true;
            });
        }

        /// <summary>Empties clsid's file if it names this host, unless (whileUsed) a listed client is alive; true if kept.</summary>
        internal static bool Withdraw(Guid clsid, bool whileUsed = false)
        {
            return Locked(clsid, (file, lines) =>
            {
                if (lines.Length < 2 || lines[1] != Me) return false;
                if (whileUsed && Live(lines)) return true;
                file.SetLength(0); // a PortName call that waited on the lock finds no host and starts one
                return false;
            });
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
            for (int i = 0; i < 300; i++)
            {
                bool exited = host.HasExited; // it declines (exits) when another host published clsid meanwhile
                Thread.Sleep(100);
                portName = Published(clsid);
                if (portName != null) return portName;
                if (exited) break;
            }
            throw new System.Runtime.InteropServices.COMException("Server host {" + clsid + "} did not start", unchecked((int)0x80080005));
        }

        static string Published(Guid clsid)
        {
            return Locked(clsid, (file, lines) =>
            {
                if (!Live(lines)) return null;
                if (lines.Length > 2 && !lines.Skip(2).Contains(Me)) Write(file, lines.Concat(new[] { Me }).ToArray()); // kept while we run
                return lines[0];
            });
        }

        /// <summary>The host is alive and, if it ends with its clients, one of them is.</summary>
        static bool Live(string[] lines)
        {
            return lines.Length >= 2 && Alive(lines[1]) && (lines.Length == 2 || lines.Skip(2).Any(Alive));
        }

        static bool Alive(string pid)
        {
            try { return !Process.GetProcessById(int.Parse(pid)).HasExited; }
            catch (ArgumentException) { return false; }
            catch (InvalidOperationException) { return false; }
        }

        /// <summary>f on clsid's file lines under its lock (fcntl on Mono: one per process, hence the Monitor too).</summary>
        static T Locked<T>(Guid clsid, Func<FileStream, string[], T> f)
        {
            lock (typeof(ServerHostLocator))
            {
                Directory.CreateDirectory(Folder);
                using (var file = new FileStream(FileOf(clsid), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete))
                {
                    for (int i = 0; ; i++)
                        try { file.Lock(0, 1); break; }
                        catch (IOException) when (i < 1000) { Thread.Sleep(10); }
                    var text = new StreamReader(file).ReadToEnd();
                    return f(file, text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }

        static void Write(FileStream file, string[] lines)
        {
            var bytes = Encoding.UTF8.GetBytes(string.Join("\n", lines));
            file.SetLength(0);
            file.Position = 0;
            file.Write(bytes, 0, bytes.Length);
        }
    }
}
