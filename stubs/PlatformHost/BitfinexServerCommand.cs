// The platform side of the Bitfinex server (039) reached through its proxy (055 BitfinexServerProxy), as a Bitfinex data
// feed would drive it (no such feed is in the repo): ServerProxy finds the server host by CLSID (stubs/ServerHost, started
// for it when none runs), and this command makes the feed's calls and prints what comes back on the sinks.
//   bitfinex-server symbols
//   bitfinex-server rt SYMBOL [SECONDS]                 trades/ask/bid ticks, status line, DOM, connection states
//   bitfinex-server history SYMBOL tick|minute|day FROM TO   (UTC, e.g. 2024-03-01T10:00)
//   bitfinex-server settings [HTTicksBarOfMinute=true|false] [ShowMessageWarning=..] [SYMBOL=volume factor]
extern alias Bitfinex;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Bitfinex::BitfinexServerProxy;
using Packer = Bitfinex::IxteTo.Packer;
using Resolution = Bitfinex::IxteTo.DataFeeds.Resolution;

namespace PlatformHost
{
    public static class BitfinexServerCommand
    {
        /// <summary>The feed's callbacks; called from the server host over remoting.</summary>
        sealed class Sink : MarshalByRefObject
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public byte[] History;
            public readonly ManualResetEvent HistoryDone = new ManualResetEvent(false);

            public void OnState(ConnectionState oldState, ConnectionState newState, string message) { Print("state " + oldState + " -> " + newState + ": " + message); }
            public void OnRealTime(byte[] data) { foreach (var t in Packer.ProtoUnPack<RTTick>(data)) Print("tick " + t); }
            public void OnStatusLine(byte[] data) { foreach (var l in Packer.ProtoUnPack<StatusLine>(data)) Print("status " + l); }
            public void OnDom(byte[] data)
            {
                foreach (var d in Packer.ProtoUnPack<DOMData>(data))
                    Print(string.Format("dom {0} asks {1} | bids {2}", d.Symbol, string.Join(" ", d.Asks.Select(p => p.Price + "x" + p.Volume)), string.Join(" ", d.Bids.Select(p => p.Price + "x" + p.Volume))));
            }
            public void OnHistory(byte[] data, int id) { History = data; HistoryDone.Set(); }

            void Print(string line) { Lines.Enqueue(DateTime.Now.ToString("HH:mm:ss.fff ") + line); }
            public override object InitializeLifetimeService() { return null; }
        }

        public static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: bitfinex-server symbols | rt SYMBOL [SECONDS] | history SYMBOL tick|minute|day FROM TO | settings [NAME=VALUE ...]");
                return 2;
            }
            using (var proxy = new ServerProxy())
            {
                var server = proxy.Service;
                switch (args[0])
                {
                    case "symbols":
                        bool error; string message;
                        var symbols = server.MarketData.InstrumentsList(out error, out message);
                        Console.WriteLine("InstrumentsList: error {0} {1}; {2} symbols: {3}", error, message, symbols.Length, string.Join(", ", symbols));
                        return error ? 1 : 0;
                    case "rt":
                        return RealTime(server, args[1], args.Length > 2 ? int.Parse(args[2]) : 5);
                    case "history":
                        return History(server, args[1], args[2], Time(args[3]), Time(args[4]));
                    case "settings":
                        return Settings(server, args.Skip(1).ToArray());
                }
            }
            Console.WriteLine("Unknown job " + args[0]);
            return 2;
        }

        static DateTime Time(string text) { return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal); }

        static int RealTime(IBitfinexServer server, string symbol, int seconds)
        {
            var sink = new Sink();
            var requests = new[] { FieldType.Trade, FieldType.Ask, FieldType.Bid }.Select(f => new RTSymbolRequest(symbol, f)).ToArray();
            var line = new SymbolRequest(symbol);
            var dom = new DOMSymbolRequest(symbol, 3);
            Console.WriteLine("state {0}", server.Connection.State);
            server.Connection.ConnectionStateChanged += sink.OnState;
            foreach (var r in requests) server.MarketData.SubscribeToRT(r, sink.OnRealTime);
            server.MarketData.SubscribeSL(line, sink.OnStatusLine);
            server.MarketData.SubscribeDOM(dom, sink.OnDom);
            Thread.Sleep(seconds * 1000);
            foreach (var r in requests) server.MarketData.UnSubscribeFromRT(r, sink.OnRealTime);
            server.MarketData.UnSubscribeSL(line, sink.OnStatusLine);
            server.MarketData.UnSubscribeDOM(dom, sink.OnDom);
            Thread.Sleep(2500); // the server's 1 s timer drops the stream
            server.Connection.ConnectionStateChanged -= sink.OnState;
            var lines = sink.Lines.ToArray();
            foreach (var kind in new[] { "state", "tick", "status", "dom" })
            {
                var of = lines.Where(l => l.Substring(13).StartsWith(kind)).ToArray();
                Console.WriteLine("{0}: {1} callbacks", kind, of.Length);
                foreach (var l in kind == "state" ? of : of.Take(3).Concat(of.Skip(Math.Max(3, of.Length - 2)))) Console.WriteLine("  " + l);
            }
            return lines.Any(l => l.Contains("tick ")) ? 0 : 1;
        }

        static int History(IBitfinexServer server, string symbol, string resolution, DateTime from, DateTime to)
        {
            var res = resolution == "tick" ? Resolution.Tick : resolution == "day" ? Resolution.Day : Resolution.Minute;
            var sink = new Sink();
            server.MarketData.LoadData(new HDataRequest(symbol, FieldType.Trade, res, from, to, 1), sink.OnHistory);
            if (!sink.HistoryDone.WaitOne(120000))
            {
                Console.WriteLine("no answer");
                return 1;
            }
            var items = res == Resolution.Tick
                ? Packer.ProtoUnPack<RTTick>(sink.History)?.Select(t => t.ToString()).ToArray()
                : Packer.ProtoUnPack<HBar>(sink.History)?.Select(b => b.ToString()).ToArray();
            items = items ?? new string[0];
            Console.WriteLine("LoadData {0} {1} [{2:u}, {3:u}]: {4} items ({5} bytes)", symbol, res, from, to, items.Length, sink.History.Length);
            foreach (var item in items.Take(4).Concat(items.Skip(Math.Max(4, items.Length - 2)))) Console.WriteLine("  " + item);
            return 0;
        }

        static int Settings(IBitfinexServer server, string[] changes)
        {
            SettingsDataFeed settings; string error;
            if (!server.Settings.ShowProperties(out settings, out error))
            {
                Console.WriteLine("ShowProperties failed: " + error);
                return 1;
            }
            foreach (var change in changes.Select(c => c.Split('=')))
            {
                if (change[0] == "HTTicksBarOfMinute") settings.HTTicksBarOfMinute = bool.Parse(change[1]);
                else if (change[0] == "ShowMessageWarning") settings.IsShowMessageWarning = bool.Parse(change[1]);
                else settings.Symbols.First(s => s.Symbol == change[0]).VolumeFactor = decimal.Parse(change[1], CultureInfo.InvariantCulture);
            }
            if (changes.Length > 0)
            {
                server.Settings.SetProperties(settings);
                server.Settings.ShowProperties(out settings, out error);
            }
            Console.WriteLine("HTTicksBarOfMinute {0}, ResetRTOnPassive {1} ({2} s), ShowMessageWarning {3}, volume factors: {4}",
                settings.HTTicksBarOfMinute, settings.ResetRTOnPassive, settings.ResetRTOnPassiveSeconds, settings.IsShowMessageWarning,
                string.Join(", ", settings.Symbols.Select(s => s.Symbol + " " + s.VolumeFactor)));
            return 0;
        }
    }
}
