// Stand-in for the Taiwanese quote service behind SvcGuide (the broker's "Ark" quote servers): a small simulated
// market of a few TAIFEX futures and TWSE stocks whose prices move by random ticks while anybody subscribes, with a
// five-level book around the last price, and history (ticks, minute and day bars) generated from a seeded walk.
using System;
using System.Collections.Generic;
using System.Threading;
using MdcCSApi;

namespace SvcGuide
{
    /// <summary>One simulated instrument: its symbol record, its last quotation and the walk that moves it.</summary>
    internal class SimInstrument
    {
        public MiddSymbol Symbol;
        public double Tick;
        public double BasePrice;
        public Mdcs_Quotation Quotation;
        public Random Random;

        public SimInstrument(MiddSymbol symbol, double basePrice, double tick)
        {
            Symbol = symbol;
            BasePrice = basePrice;
            Tick = tick;
            Random = new Random(symbol.MdcName.GetHashCode());
            Quotation.Exchange = symbol.MdcExch;
            Quotation.Commodity = symbol.McName;
            Quotation.Basic.TsState = TradeSessionState.eTsTrading;
            Quotation.Basic.ReferencePrice = basePrice;
            Quotation.Basic._flag.Set(QuotColumnBasic.TsState | QuotColumnBasic.ReferencePrice);
            Quotation.Deal.OpenPrice = Quotation.Deal.HighestPrice = Quotation.Deal.LowestPrice = Quotation.Deal.LastPrice = basePrice;
            Quotation.Deal.DateTime = SimMarket.Now;
            Quotation.Deal.OpenInterest = 50000;
            Quotation.Deal._flag.Set(QuotColumnDeal.Time | QuotColumnDeal.LastPrice | QuotColumnDeal.OpenPrice | QuotColumnDeal.HighestPrice
                | QuotColumnDeal.LowestPrice | QuotColumnDeal.OpenInterest | QuotColumnDeal.TotalVolume);
            Book(SimMarket.Now);
        }

        /// <summary>A trade: the price moves by -2..+2 ticks, the volume is 1..5, the book follows.</summary>
        public void Trade(DateTime now)
        {
            double price = Math.Round(Quotation.Deal.LastPrice + Tick * (Random.Next(5) - 2), 2);
            if (price <= Tick) price = Tick;
            int volume = 1 + Random.Next(5);
            var d = Quotation.Deal;
            d.PriceInDepth = price >= d.AskPrice ? PriceInDepth.GeAsk : price <= d.BidPrice ? PriceInDepth.LeBid : PriceInDepth.BidToAsk;
            d.DateTime = now;
            d.LastPrice = price;
            d.Volume = volume;
            d.Amount = (long)(price * volume);
            d.TotalVolume += volume;
            d.TotalAmount += d.Amount;
            d.HighestPrice = Math.Max(d.HighestPrice, price);
            d.LowestPrice = Math.Min(d.LowestPrice, price);
            d._flag.ClearUpdate();
            d._flag.Set(QuotColumnDeal.Time | QuotColumnDeal.LastPrice | QuotColumnDeal.Volume | QuotColumnDeal.TotalVolume
                | QuotColumnDeal.HighestPrice | QuotColumnDeal.LowestPrice | QuotColumnDeal.BidPrice | QuotColumnDeal.AskPrice);
            Quotation.Deal = d;
            Quotation.Basic._flag.ClearUpdate();
            Book(now);
        }

        void Book(DateTime now)
        {
            var b = Quotation.Depth;
            double last = Quotation.Deal.LastPrice;
            b.DateTime = now;
            b.BidPrice1 = last - Tick; b.BidPrice2 = last - 2 * Tick; b.BidPrice3 = last - 3 * Tick; b.BidPrice4 = last - 4 * Tick; b.BidPrice5 = last - 5 * Tick;
            b.AskPrice1 = last + Tick; b.AskPrice2 = last + 2 * Tick; b.AskPrice3 = last + 3 * Tick; b.AskPrice4 = last + 4 * Tick; b.AskPrice5 = last + 5 * Tick;
            b.BidVolume1 = (uint)(1 + Random.Next(20)); b.BidVolume2 = (uint)(1 + Random.Next(20)); b.BidVolume3 = (uint)(1 + Random.Next(20));
            b.BidVolume4 = (uint)(1 + Random.Next(20)); b.BidVolume5 = (uint)(1 + Random.Next(20));
            b.AskVolume1 = (uint)(1 + Random.Next(20)); b.AskVolume2 = (uint)(1 + Random.Next(20)); b.AskVolume3 = (uint)(1 + Random.Next(20));
            b.AskVolume4 = (uint)(1 + Random.Next(20)); b.AskVolume5 = (uint)(1 + Random.Next(20));
            b._flag.ClearUpdate();
            b._flag.Set(QuotColumnDepth.Time | QuotColumnDepth.Price
                | QuotColumnDepth.BidPrice1 | QuotColumnDepth.BidVolume1 | QuotColumnDepth.AskPrice1 | QuotColumnDepth.AskVolume1
                | QuotColumnDepth.BidPrice2 | QuotColumnDepth.BidVolume2 | QuotColumnDepth.AskPrice2 | QuotColumnDepth.AskVolume2
                | QuotColumnDepth.BidPrice3 | QuotColumnDepth.BidVolume3 | QuotColumnDepth.AskPrice3 | QuotColumnDepth.AskVolume3
                | QuotColumnDepth.BidPrice4 | QuotColumnDepth.BidVolume4 | QuotColumnDepth.AskPrice4 | QuotColumnDepth.AskVolume4
                | QuotColumnDepth.BidPrice5 | QuotColumnDepth.BidVolume5 | QuotColumnDepth.AskPrice5 | QuotColumnDepth.AskVolume5);
            Quotation.Depth = b;
            var q = Quotation.Deal;
            q.BidPrice = b.BidPrice1; q.BidVolume = b.BidVolume1; q.AskPrice = b.AskPrice1; q.AskVolume = b.AskVolume1;
            Quotation.Deal = q;
        }

        /// <summary>History price at a time: a walk seeded by the symbol and the minute, so every request sees the same past.</summary>
        public double PriceAt(DateTime t, int step)
        {
            var r = new Random(Symbol.MdcName.GetHashCode() ^ (int)(t.Ticks / TimeSpan.TicksPerMinute) ^ step);
            long minutes = t.Ticks / TimeSpan.TicksPerMinute;
            double wave = Math.Sin(minutes / 37.0) * 20 + Math.Sin(minutes / 7.0) * 5;
            return Math.Round(BasePrice + Math.Round(wave + r.Next(-3, 4)) * Tick, 2);
        }
    }

    /// <summary>The simulated market all guides of the process share.</summary>
    internal static class SimMarket
    {
        public static readonly Dictionary<string, SimInstrument> Instruments = new Dictionary<string, SimInstrument>();
        public static readonly List<SubscribeProxy> Subscriptions = new List<SubscribeProxy>();
        static Timer timer_;
        /// <summary>Milliseconds between two simulated trades of each subscribed instrument.</summary>
        public static int TradeIntervalMs = 500;
        /// <summary>The quote service's clock: Taipei time (UTC+8, no daylight saving), whatever the machine's time zone.</summary>
        public static DateTime Now { get { return DateTime.SpecifyKind(DateTime.UtcNow.AddHours(8), DateTimeKind.Unspecified); } }

        static SimMarket()
        {
            DateTime today = Now;
            string month = today.ToString("yyyyMM");
            string next = today.AddMonths(1).ToString("yyyyMM");
            int expire = int.Parse(month) * 100 + 15;
            Add(new MiddSymbol("TAIFEX", "TXF1", "台指期近月", "TXF", -1, "TAIFEX", "TXF" + month, DataField.MDC_UNKNOWN, 0, Condition.None, "TWD", 0, "") { MdcExpire = expire }, 17500, 1);
            Add(new MiddSymbol("TAIFEX", "TXF2", "台指期次月", "TXF", -1, "TAIFEX", "TXF" + next, DataField.MDC_UNKNOWN, 0, Condition.None, "TWD", 0, ""), 17520, 1);
            Add(new MiddSymbol("TAIFEX", "MXF1", "小型台指近月", "MXF", -1, "TAIFEX", "MXF" + month, DataField.MDC_UNKNOWN, 0, Condition.None, "TWD", 0, "") { MdcExpire = expire }, 17500, 1);
            Add(new MiddSymbol("TWSE", "2330", "台積電", "2330", -1, "TWSE", "2330", DataField.MDC_UNKNOWN, 2, Condition.None, "TWD", 0, ""), 580, 1);
            Add(new MiddSymbol("TWSE", "2317", "鴻海", "2317", -1, "TWSE", "2317", DataField.MDC_UNKNOWN, 2, Condition.None, "TWD", 0, ""), 105, 0.5);
        }

        static void Add(MiddSymbol s, double price, double tick)
        {
            Instruments[s.MdcName] = new SimInstrument(s, price, tick);
        }

        public static SimInstrument Find(string exchange, string mdcName)
        {
            lock (Instruments)
            {
                SimInstrument i;
                if (Instruments.TryGetValue(mdcName ?? "", out i))
                    return i;
                foreach (var x in Instruments.Values)
                    if (x.Symbol.McName == mdcName && (exchange == null || x.Symbol.McExch == exchange || x.Symbol.MdcExch == exchange))
                        return x;
                return null;
            }
        }

        public static void Subscribe(SubscribeProxy proxy)
        {
            lock (Subscriptions)
            {
                Subscriptions.Add(proxy);
                if (timer_ == null)
                    timer_ = new Timer(OnTimer, null, TradeIntervalMs, TradeIntervalMs);
            }
        }

        public static void Unsubscribe(SubscribeProxy proxy)
        {
            lock (Subscriptions)
                Subscriptions.Remove(proxy);
        }

        static void OnTimer(object state)
        {
            List<SubscribeProxy> subs;
            lock (Subscriptions)
                subs = new List<SubscribeProxy>(Subscriptions);
            var moved = new HashSet<SimInstrument>();
            DateTime now = Now;
            foreach (var p in subs)
                if (moved.Add(p.Instrument))
                    lock (p.Instrument) p.Instrument.Trade(now);
            foreach (var p in subs)
            {
                Mdcs_Quotation q;
                lock (p.Instrument) q = p.Instrument.Quotation;
                p.Fire(q, QuotationState.eMdQsDepth);
            }
        }

        /// <summary>Answers a history request from the seeded walk: ticks every 10 s, minute or day bars, at most 5000 records.</summary>
        public static HistoryResponse History(SimInstrument inst, RequestArgument arg)
        {
            var resp = new HistoryResponse();
            DateTime now = Now, start = arg.Start, end = arg.End > now ? now : arg.End;
            switch (arg.DataType)
            {
                case DataType.Last:
                    resp.RespDataType = ResponseDataType.eTickData;
                    for (DateTime t = Align(start, TimeSpan.FromSeconds(10)); t <= end && resp.Datas.Count < 5000; t = t.AddSeconds(10))
                    {
                        double p = inst.PriceAt(t, t.Second);
                        resp.Datas.Add(new Mdcs_Tick { DateTime = t, Price = p, Volume = 1 + (t.Second / 10) % 5, Amount = (long)p, PriceInDepth = PriceInDepth.BidToAsk });
                    }
                    break;
                case DataType.MinuteBar:
                case DataType.DayBar:
                    resp.RespDataType = ResponseDataType.eCandlestickData;
                    TimeSpan step = arg.DataType == DataType.DayBar ? TimeSpan.FromDays(1) : TimeSpan.FromMinutes(1);
                    for (DateTime t = Align(start, step); t <= end && resp.Datas.Count < 5000; t += step)
                    {
                        double o = inst.PriceAt(t, 1), c = inst.PriceAt(t, 2), x = inst.PriceAt(t, 3), y = inst.PriceAt(t, 4);
                        resp.Datas.Add(new Mdcs_Candlestick
                        {
                            DateTime = t, OpenPrice = o, ClosePrice = c,
                            HighestPrice = Math.Max(Math.Max(o, c), Math.Max(x, y)), LowestPrice = Math.Min(Math.Min(o, c), Math.Min(x, y)),
                            UpTicks = 3, DownTicks = 2, UnchangedTicks = 1, UpVolume = 12, DownVolume = 8, UnchangedVolume = 2, TotalVolume = 22,
                            TotalAmount = (long)(c * 22), OpenInterest = 50000,
                        });
                    }
                    break;
                default:
                    resp.RespDataType = ResponseDataType.eBase;
                    for (DateTime t = Align(start, TimeSpan.FromMinutes(1)); t <= end && resp.Datas.Count < 5000; t = t.AddMinutes(1))
                    {
                        double p = inst.PriceAt(t, 0);
                        resp.Datas.Add(new Mdcs_Depth
                        {
                            DateTime = t, BidPrice1 = p - inst.Tick, AskPrice1 = p + inst.Tick, BidVolume1 = 5, AskVolume1 = 5,
                            BidPrice2 = p - 2 * inst.Tick, AskPrice2 = p + 2 * inst.Tick, BidVolume2 = 8, AskVolume2 = 8,
                            BidPrice3 = p - 3 * inst.Tick, AskPrice3 = p + 3 * inst.Tick, BidVolume3 = 10, AskVolume3 = 10,
                            BidPrice4 = p - 4 * inst.Tick, AskPrice4 = p + 4 * inst.Tick, BidVolume4 = 12, AskVolume4 = 12,
                            BidPrice5 = p - 5 * inst.Tick, AskPrice5 = p + 5 * inst.Tick, BidVolume5 = 15, AskVolume5 = 15,
                        });
                    }
                    break;
            }
            if (arg.Condition == Condition.eCdKeepTmDescStart)
                resp.Datas.Reverse();
            return resp;
        }

        static DateTime Align(DateTime t, TimeSpan step)
        {
            long r = t.Ticks % step.Ticks;
            return r == 0 ? t : new DateTime(t.Ticks - r + step.Ticks, t.Kind);
        }
    }
}
