// Stand-in for the platform core's server-host processes (the COM local servers whose objects expose PortName:
// Poloniex 4c01df8f, Bittrex 289b55ca, Bitfinex a5d25421, LMAX 6273d759; BridaRo/TT WCF hosts). It starts the servers
// named on the command line (CLSID or name; none = every registered one whose assembly is in bin/), each as its own
// set-up code does it (a remoting server's Configurator.Configure()), publishes each one's PortName for the proxies
// (see ServerHostLocator) and runs until it is stopped (Ctrl-C, SIGTERM, or, with --exit-with PID, the end of its last
// client: that process and those later handed its PortName). A server another live host publishes is not published again.
//
// Registering a server: add one line to Servers.All below; a server that is not set up by a static Configure()
// (WCF hosts...) adds its own HostedServer subclass in its own file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ServerHost
{
    public static class Servers
    {
        public static readonly HostedServer[] All =
        {
            new RemotingServer("Poloniex", "4c01df8f-65bc-4d57-bc20-abdf6897f3f5", "PoloniexServer.dll", "PoloniexServer.Configurator"),
            new RemotingServer("Bittrex", "289b55ca-b76d-4d09-9e79-fc470c7da4ad", "BittrexServer.dll", "BittrexServer.Configurator"),
            new RemotingServer("Bitfinex", "a5d25421-fff7-4b35-9585-ebdd0316014a", "BitfinexServer.dll", "BitfinexServer.Configurator"),
            new RemotingServer("LMAX", "6273d759-f429-486b-969e-3e182045508a", "LMAXServer.dll", "LMAX.Server.Configurator"),
        };
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int exitWith = 0;
            var names = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--exit-with" && i + 1 < args.Length) exitWith = int.Parse(args[++i]);
                else names.Add(args[i]);
            }

            var selected = names.Count == 0
                ? Servers.All.Where(s => s.IsAvailable).ToList()
                : Servers.All.Where(s => names.Any(s.Matches)).ToList();
            if (selected.Count == 0)
            {
                Console.WriteLine("Usage: ServerHost [--exit-with PID] [CLSID|NAME ...]");
                Console.WriteLine("Registered: " + string.Join(", ", Servers.All.Select(s => s.Name + " {" + s.Clsid + "}")));
                return 2;
            }

            var started = new List<HostedServer>();
            foreach (var server in selected)
            {
                try
                {
                    string portName = server.Start();
                    if (!ServerHostLocator.Publish(server.Clsid, portName, exitWith))
                    {
                        Console.WriteLine("{0} server {{{1}}} is published by a running host", server.Name, server.Clsid);
                        continue;
                    }
                    started.Add(server);
                    Console.WriteLine("{0} server {{{1}}} started, PortName {2}", server.Name, server.Clsid, portName);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} server {{{1}}} failed: {2}", server.Name, server.Clsid, ex);
                }
            }
            if (started.Count == 0) return 1;

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Withdraw(started);
            if (exitWith != 0) // each server is withdrawn once none of its clients runs; the host stops when all are
                new Thread(() => { while (started.Count(s => ServerHostLocator.Withdraw(s.Clsid, true)) > 0) Thread.Sleep(500); stop.Set(); }) { IsBackground = true }.Start();
            Console.Out.Flush();
            stop.WaitOne();
            Withdraw(started);
            foreach (var server in started) server.Stop();
            return 0;
        }

        static void Withdraw(IEnumerable<HostedServer> started)
        {
            foreach (var server in started) ServerHostLocator.Withdraw(server.Clsid);
        }
    }
}
