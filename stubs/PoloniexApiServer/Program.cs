// Stand-in for the Poloniex public API: runs the simulated exchange on 127.0.0.1 until stopped (Ctrl-C).
using System;
using System.Threading;

namespace PoloniexApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new ApiServer(port))
            {
                Console.WriteLine("Poloniex API stand-in: REST {0}public, stream {1}", server.ApiUrl, server.StreamUrl);
                Console.WriteLine("Pairs: " + string.Join(", ", server.Market.Pairs.ConvertAll(p => p.Name + " " + Market.Num(p.Price))));
                Console.WriteLine("export POLONIEX_API_URL={0} POLONIEX_WS_URL={1}", server.ApiUrl, server.StreamUrl);
                Console.Out.Flush();
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
