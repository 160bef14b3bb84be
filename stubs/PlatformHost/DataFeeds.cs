// Stand-in for what the platform core does with a data-feed plug-in (the data-feed type library, any of its imports):
// create it by CLSID, advise the core's sink (transaction, status-line, connection, symbol-list and DOM listener, log
// writer), ask for symbols, real-time ticks, history, depth of market and the status line, and print what comes back.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PlatformHost
{
    /// <summary>The core's listener for data feeds: every listener interface of the data-feed type library.</summary>
    public class FeedSink : CoreSink
    {
        // Record layouts of the core's data formats: TS_SUPPLIER_EVENT_DATA_CHANGED_V3 carries STick2, _V4 SBarEx4 (Pack 1).
        const int STick2Size = 8 + 8 + 4 + 4 + 4;
        const int SBarEx4Size = 8 + 4 * 8 + 3 * 8 + 3 * 4 + 4 + 8;

        string m_log = "";

        public FeedSink() : base("ItsSupplierListener", "ItsSupplierListener2", "ItsStatusLineListener", "ItsConnectionsListener",
            "ItsSymbolListSupplierListener", "ItsDOMListener", "ILogWriter", "IqmAddingSymbol")
        {
        }

        protected override object OnCall(MethodInfo method, object[] args)
        {
            string iface = method.DeclaringType.Name;
            switch (iface + "." + method.Name)
            {
                case "ItsSupplierListener2.OnEvent":
                    Print(string.Format("OnEvent #{0} {1}{2}", args[0], Format(args[1]), FormatData(Format(args[1]), args[2])));
                    break;
                case "ItsSupplierListener.Status":
                    Print(string.Format("Status #{0} mode={1} at {2} status={3}", args[0], (int)args[1] == 1 ? "realtime" : "history", FormatDateTime((int)args[2], (int)args[3]), args[4]));
                    break;
                case "ItsConnectionsListener.Status":
                    Print(string.Format("Connection {0} status={1} (date={2} time={3})", args[2], args[3], args[0], args[1]));
                    break;
                case "ItsStatusLineListener.StatusLine":
                    Print(string.Format("StatusLine #{0} {1}", args[0], FormatStatusLine(method, args[1])));
                    break;
                case "ItsSupplierListener.StatusLine":
                    Print(string.Format("StatusLine #{0} {1} valid=0x{2:X}", args[0], Format(args[1]), args[2]));
                    break;
                case "ItsDOMListener.UpdateDOM":
                    Print(string.Format("UpdateDOM #{0} {1}", args[0], FormatDOM((Array)args[1])));
                    break;
                case "ILogWriter.Initialize":
                    m_log = args[0] + "/" + args[1];
                    break;
                case "ILogWriter.LogText":
                    Print("log " + m_log + ": " + args[0]);
                    break;
                default:
                    Print(FormatCall(method, args));
                    break;
            }
            return null;
        }

        static string FormatDateTime(int date, int seconds)
        {
            return Format(DateTime.FromOADate(date).AddSeconds(seconds));
        }

        /// <summary>Data of an OnEvent: STick2 records for _V3, SBarEx4 records for _V4, else its size.</summary>
        public static string FormatData(string eventName, object data)
        {
            var bytes = data as byte[];
            if (bytes == null)
                return data == null ? "" : " " + Format(data);
            var text = new StringBuilder(" byte[" + bytes.Length + "]");
            if (eventName.EndsWith("_V3") && bytes.Length % STick2Size == 0)
            {
                for (int i = 0; i < bytes.Length; i += STick2Size)
                    text.AppendFormat(CultureInfo.InvariantCulture, "{0}  tick {1} price={2} volume={3} status={4}", Environment.NewLine,
                        FormatTicks(BitConverter.ToInt64(bytes, i)), BitConverter.ToDouble(bytes, i + 8), BitConverter.ToUInt32(bytes, i + 16), BitConverter.ToInt32(bytes, i + 20));
            }
            else if (eventName.EndsWith("_V4") && bytes.Length % SBarEx4Size == 0)
            {
                for (int i = 0; i < bytes.Length; i += SBarEx4Size)
                    text.AppendFormat(CultureInfo.InvariantCulture, "{0}  bar {1} O={2} H={3} L={4} C={5} volume={6} ticks={7} status={8}", Environment.NewLine,
                        FormatTicks(BitConverter.ToInt64(bytes, i)), BitConverter.ToDouble(bytes, i + 8), BitConverter.ToDouble(bytes, i + 16),
                        BitConverter.ToDouble(bytes, i + 24), BitConverter.ToDouble(bytes, i + 32), BitConverter.ToUInt64(bytes, i + 56),
                        BitConverter.ToUInt32(bytes, i + 72), BitConverter.ToInt32(bytes, i + 76));
            }
            return text.ToString();
        }

        static string FormatTicks(long ticks)
        {
            return ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks ? Format(new DateTime(ticks)) : ticks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>object[2, n] of (field code, value), the codes named by the type library's Constants.FIELD_*.</summary>
        static string FormatStatusLine(MethodInfo method, object data)
        {
            var table = data as object[,];
            if (table == null)
                return Format(data);
            Type names = method.DeclaringType.Assembly.GetType(method.DeclaringType.Namespace + ".Constants");
            return string.Join(" ", Enumerable.Range(0, table.GetLength(1)).Select(i =>
            {
                int code = Convert.ToInt32(table[0, i], CultureInfo.InvariantCulture);
                string name = names != null && Enum.IsDefined(names, code) ? Enum.GetName(names, code).Replace("FIELD_", "") : "0x" + code.ToString("X");
                return name + "=" + Format(table[1, i]);
            }));
        }

        /// <summary>SDOMRow[]: one line per row with the fields its Flags say are valid (flag bits of EDOMDataFlags).</summary>
        public static string FormatDOM(Array rows)
        {
            var text = new StringBuilder(rows.Length + " rows");
            foreach (object row in rows)
            {
                Func<string, object> f = name => row.GetType().GetField(name).GetValue(row);
                int flags = (int)f("Flags");
                text.AppendFormat("{0}  [{1}] {2}", Environment.NewLine, f("Id"), Format(f("Operation")));
                if ((flags & 0x1) != 0) text.Append(" ask=" + Format(f("Ask")));
                if ((flags & 0x2) != 0) text.Append(" x" + Format(f("AskSize")));
                if ((flags & 0x8) != 0) text.Append(" bid=" + Format(f("Bid")));
                if ((flags & 0x10) != 0) text.Append(" x" + Format(f("BidSize")));
                if ((flags & 0x80) != 0) text.Append(" bestAsk=" + Format(f("BestAsk")));
                if ((flags & 0x100) != 0) text.Append(" bestBid=" + Format(f("BestBid")));
                if ((flags & 0x200) != 0) text.Append(" last=" + Format(f("Last")));
                if ((flags & 0x400) != 0) text.Append(" x" + Format(f("LastSize")));
            }
            return text.ToString();
        }
    }

    /// <summary>The PlatformHost commands for data-feed plug-ins.</summary>
    public static class DataFeeds
    {
        const int DatafeedId = 1;
        const int SymbolId = 1;
        const int TransactionId = 1;

        /// <summary>feed-info CLSID: what the feed says of itself.</summary>
        public static int Info(string[] args)
        {
            if (args.Length < 1) return Usage("feed-info CLSID");
            object feed = Program.CreateComObject(args[0]);
            Console.WriteLine("Interfaces: " + string.Join(", ", feed.GetType().GetInterfaces().Select(i => i.Name).Where(n => n.StartsWith("Its"))));
            foreach (string property in new[] { "Name", "ShortName", "Description", "Version", "Vendor", "ConnectionsNumber", "ProvideStatusLine", "IsAscDataFeed" })
                ComCall.Show(property, () => ComCall.Get(feed, "ItsSupplier", property));
            ComCall.Show("ConnectionName[0]", () => ComCall.Call(feed, "ItsSupplier", "get_ConnectionName", 0));
            for (int mode = 1; mode >= 0; mode--)
            {
                string m = mode == 1 ? "realtime" : "history";
                ComCall.Show("GetResolutions(" + m + ")", () => Out(feed, "GetResolutions", mode, DatafeedId, SymbolId, "", "", 0, 0, "", null));
                ComCall.Show("GetFields(" + m + ")", () => Out(feed, "GetFields", mode, DatafeedId, SymbolId, "", "", 0, 1, 1, 0, "", null));
                ComCall.Show("IsProvide(" + m + ")", () => string.Join(" ",
                    from resolution in new[] { 1, 2, 3, 4 }
                    from field in new[] { 201, 200, 202 }
                    where (int)Out(feed, "IsProvide", mode, SymbolId, 0, 1, resolution, field, null) != 0
                    select ResolutionName(resolution) + "/" + FieldName(field)));
            }
            return 0;
        }

        /// <summary>feed-symbols CLSID MASK [EXCHANGE] [CATEGORY] [SECONDS]: symbol lookup for the core's symbol list.</summary>
        public static int Symbols(string[] args)
        {
            if (args.Length < 2) return Usage("feed-symbols CLSID MASK [EXCHANGE|EMPTY_VALUE] [CATEGORY] [SECONDS]");
            return Session(args[0], Arg(args, 4, 5), (feed, sink) =>
            {
                ComCall.Try("AdviseSymbolList", () => ComCall.Call(feed, "ItsSymbolListSupplier", "AdviseSymbolList", sink.Object));
                var fields = new[] { "SYMBOL_NAME", "EXCHANGE", "SEC_TYPE" };
                var values = new[] { args[1], args.Length > 2 ? args[2] : "EMPTY_VALUE", args.Length > 3 ? args[3] : "" };
                ComCall.Try("AdviseSymbolListTransaction", () => ComCall.Call(feed, "ItsSymbolListSupplier", "AdviseSymbolListTransaction", TransactionId, fields, values));
            }, feed =>
            {
                ComCall.Try("UnadviseSymbolListTransaction", () => ComCall.Call(feed, "ItsSymbolListSupplier", "UnadviseSymbolListTransaction", TransactionId));
                ComCall.Try("UnadviseSymbolList", () => ComCall.Call(feed, "ItsSymbolListSupplier", "UnadviseSymbolList"));
            });
        }

        /// <summary>feed-rt CLSID SYMBOL [FIELD] [SECONDS]: real-time ticks of a symbol.</summary>
        public static int RealTime(string[] args)
        {
            if (args.Length < 2) return Usage("feed-rt CLSID SYMBOL[|DESCRIPTION[|EXCHANGE[|SESSIONS[|TIMEZONE]]]] [trade|bid|ask|FIELD] [SECONDS]");
            DateTime finish = DateTime.Now.AddDays(1);
            return Transaction(args[0], args[1], 1, ParseField(Arg(args, 2, "trade")), DateTime.Now, finish, Arg(args, 3, 10));
        }

        /// <summary>feed-history CLSID SYMBOL RESOLUTION FROM TO [FIELD] [SECONDS]: history backfill.</summary>
        public static int History(string[] args)
        {
            if (args.Length < 5) return Usage("feed-history CLSID SYMBOL[|DESCRIPTION[|EXCHANGE[|SESSIONS[|TIMEZONE]]]] tick|minute|hour|day|N FROM TO (yyyy-MM-dd[THH:mm]) [trade|bid|ask|FIELD] [SECONDS]");
            return Transaction(args[0], args[1], ParseResolution(args[2]), ParseField(Arg(args, 5, "trade")),
                DateTime.Parse(args[3], CultureInfo.InvariantCulture), DateTime.Parse(args[4], CultureInfo.InvariantCulture), Arg(args, 6, 10));
        }

        /// <summary>feed-dom CLSID SYMBOL [ROWS] [SECONDS]: depth of market.</summary>
        public static int Dom(string[] args)
        {
            if (args.Length < 2) return Usage("feed-dom CLSID SYMBOL[|DESCRIPTION[|EXCHANGE[|SESSIONS[|TIMEZONE]]]] [ROWS] [SECONDS]");
            Symbol symbol = new Symbol(args[1]);
            return Session(args[0], Arg(args, 3, 10), (feed, sink) =>
            {
                object request = ComCall.NewStruct(ComCall.ParameterType(feed, "ItsSupplierDOM", "SubscribeDOM", 1),
                    "TransactionId", TransactionId, "SymbolName", symbol.Name, "Description", symbol.Description,
                    "ExchangeName", symbol.Exchange, "ExchangeTimeZoneInformation", symbol.TimeZone, "NumRows", Arg(args, 2, 10));
                ComCall.Try("SubscribeDOM", () => ComCall.Call(feed, "ItsSupplierDOM", "SubscribeDOM", sink.Object, request));
            }, feed => ComCall.Try("UnsubscribeDOM", () => ComCall.Call(feed, "ItsSupplierDOM", "UnsubscribeDOM", TransactionId)));
        }

        /// <summary>feed-statusline CLSID SYMBOL [SECONDS]: the status line (last, bid, ask, daily values) of a symbol.</summary>
        public static int StatusLine(string[] args)
        {
            if (args.Length < 2) return Usage("feed-statusline CLSID SYMBOL[|DESCRIPTION[|EXCHANGE[|SESSIONS[|TIMEZONE]]]] [SECONDS]");
            Symbol symbol = new Symbol(args[1]);
            return Session(args[0], Arg(args, 2, 10), (feed, sink) =>
                ComCall.Try("AdviseStatusLine", () => ComCall.Call(feed, "ItsSupplier", "AdviseStatusLine", TransactionId, DatafeedId, SymbolId,
                    symbol.Name, symbol.Description, 0, 1, 1, 201, 1, symbol.Exchange, symbol.Sessions, symbol.TimeZone)),
                feed => ComCall.Try("UnadviseStatusLine", () => ComCall.Call(feed, "ItsSupplier", "UnadviseStatusLine", TransactionId)));
        }

        /// <summary>A real-time or history transaction: ItsSupplierEx where the feed has it, else ItsSupplier.AdviseTransaction.</summary>
        static int Transaction(string clsid, string symbolText, int resolution, int field, DateTime from, DateTime to, int seconds)
        {
            Symbol symbol = new Symbol(symbolText);
            bool realtime = to > DateTime.Now;
            int fromDate = (int)from.ToOADate(), fromTime = (int)from.TimeOfDay.TotalSeconds;
            int toDate = (int)to.ToOADate(), toTime = (int)to.TimeOfDay.TotalSeconds;
            Console.WriteLine(string.Format("{0} {1} {2} {3} {4} .. {5}", realtime ? "Real time" : "History", symbol.Name, ResolutionName(resolution), FieldName(field), Format(from), Format(to)));
            return Session(clsid, seconds, (feed, sink) =>
            {
                if (!ComCall.Implements(feed, "ItsSupplierEx"))
                    ComCall.Try("AdviseTransaction", () => ComCall.Call(feed, "ItsSupplier", "AdviseTransaction", TransactionId, DatafeedId, SymbolId, symbol.Name, symbol.Description,
                        0, 1, resolution, field, 1, symbol.Exchange, fromDate, fromTime, toDate, toTime, symbol.Sessions, symbol.TimeZone, symbol.TimeZone));
                else if (realtime)
                    ComCall.Try("AdviseRealtime", () => ComCall.Call(feed, "ItsSupplierEx", "AdviseRealtime", TransactionId, TransactionId, DatafeedId, SymbolId, symbol.Name, symbol.Description,
                        0, 1, resolution, field, 1, symbol.Exchange, toDate, toTime, symbol.Sessions, symbol.TimeZone, symbol.TimeZone));
                else
                    ComCall.Try("AdviseHistory", () => ComCall.Call(feed, "ItsSupplierEx", "AdviseHistory", TransactionId, TransactionId, DatafeedId, SymbolId, symbol.Name, symbol.Description,
                        0, 1, resolution, field, 1, symbol.Exchange, fromDate, fromTime, toDate, toTime, symbol.Sessions, symbol.TimeZone, symbol.TimeZone));
            }, feed => ComCall.Try("UnadviseTransaction", () => ComCall.Call(feed, "ItsSupplier", "UnadviseTransaction", TransactionId)));
        }

        /// <summary>Creates the feed, advises the core's sink, runs the job, lets the feed answer for a while and unadvises.</summary>
        static int Session(string clsid, int seconds, Action<object, FeedSink> start, Action<object> stop)
        {
            object feed = Program.CreateComObject(clsid);
            var sink = new FeedSink();
            Console.WriteLine("Created " + feed.GetType().FullName);
            ComCall.Try("Advise", () => ComCall.Call(feed, "ItsSupplier", "Advise", sink.Object));
            ComCall.Try("AdviseConnectionsStatus", () => ComCall.Call(feed, "ItsSupplier", "AdviseConnectionsStatus", DatafeedId, sink.Object));
            start(feed, sink);
            Wait(seconds);
            stop(feed);
            ComCall.Try("UnadviseConnectionsStatus", () => ComCall.Call(feed, "ItsSupplier", "UnadviseConnectionsStatus", DatafeedId, sink.Object));
            ComCall.Try("Unadvise", () => ComCall.Call(feed, "ItsSupplier", "Unadvise"));
            return 0;
        }

        static bool s_messageLoop = true;

        /// <summary>Waits, running the WinForms message loop (feeds post work to window messages and timers).</summary>
        public static void Wait(int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (s_messageLoop)
                {
                    try { System.Windows.Forms.Application.DoEvents(); }
                    catch (TypeInitializationException) { s_messageLoop = false; } // no display: plain waiting
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>Calls an ItsSupplier member whose last parameter is out and returns that value.</summary>
        static object Out(object feed, string name, params object[] args)
        {
            ComCall.Call(feed, "ItsSupplier", name, args);
            return args[args.Length - 1];
        }

        /// <summary>NAME[|DESCRIPTION[|EXCHANGE]] as the core knows a symbol.</summary>
        class Symbol
        {
            public readonly string Name, Description, Exchange;
            /// <summary>The symbol's sessions and exchange time zone as the core passes them (4th and 5th part, else empty).</summary>
            public readonly string Sessions, TimeZone;

            public Symbol(string text)
            {
                string[] parts = text.Split('|');
                Name = parts[0];
                Description = parts.Length > 1 ? parts[1] : parts[0];
                Exchange = parts.Length > 2 ? parts[2] : "";
                Sessions = parts.Length > 3 ? parts[3] : "";
                TimeZone = parts.Length > 4 ? parts[4] : "";
            }
        }

        static readonly string[] Resolutions = { "", "tick", "minute", "hour", "day", "week", "month" };

        static int ParseResolution(string text)
        {
            int index = Array.IndexOf(Resolutions, text.ToLowerInvariant());
            return index > 0 ? index : int.Parse(text, CultureInfo.InvariantCulture);
        }

        static string ResolutionName(int resolution)
        {
            return resolution > 0 && resolution < Resolutions.Length ? Resolutions[resolution] : resolution.ToString(CultureInfo.InvariantCulture);
        }

        static int ParseField(string text)
        {
            switch (text.ToLowerInvariant())
            {
                case "bid": return 200;
                case "trade": return 201;
                case "ask": return 202;
                default: return int.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        static string FieldName(int field)
        {
            return field == 200 ? "bid" : field == 201 ? "trade" : field == 202 ? "ask" : field.ToString(CultureInfo.InvariantCulture);
        }

        static string Format(DateTime value)
        {
            return CoreSink.Format(value);
        }

        static T Arg<T>(string[] args, int index, T otherwise)
        {
            return args.Length > index ? (T)Convert.ChangeType(args[index], typeof(T), CultureInfo.InvariantCulture) : otherwise;
        }

        static int Usage(string usage)
        {
            Console.WriteLine("Usage: PlatformHost " + usage);
            return 2;
        }
    }
}
