// Stand-in for the Bitfinex public API: runs the simulated exchange on 127.0.0.1 until stopped (Ctrl-C).
using System;
using System.Linq;
using System.Threading;

namespace BitfinexApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new ApiServer(port))
            {
                Console.WriteLine("Bitfinex API stand-in: REST {0}v1/, {0}v2/, stream {1}", server.ApiUrl, server.StreamUrl);
                Console.WriteLine("Pairs: " + string.Join(", ", server.Market.Pairs.Select(p => p.Name + " " + p.Price)));
                Console.WriteLine("export BITFINEX_API_URL={0} BITFINEX_WS_URL={1}", server.ApiUrl, server.StreamUrl);
                Console.Out.Flush();
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
