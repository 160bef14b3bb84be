// Stand-in for the platform's data server (see DataServer.cs): runs it until killed.
// Usage: PaperTradingDataServer [--port N] [--interval MS] [--feeds IQFeed,...] [SYMBOL=START[:STEP]]...
using System;
using System.Globalization;
using System.Threading;

namespace PaperTradingDataServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 47650, interval = 250;
            string feeds = "IQFeed";
            var symbols = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--interval") interval = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--feeds") feeds = args[++i];
                else symbols.Add(args[i]);
            }
            var server = new DataServer(port, feeds.Split(','), interval) { Log = Console.Out };
            foreach (string symbol in symbols)
            {
                string[] parts = symbol.Split('=', ':');
                server.AddInstrument(parts[0], double.Parse(parts[1], CultureInfo.InvariantCulture),
                    parts.Length > 2 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 0.01);
            }
            Console.WriteLine("Data server for {0} on 127.0.0.1:{1}, a tick every {2} ms", feeds, server.Port, interval);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
