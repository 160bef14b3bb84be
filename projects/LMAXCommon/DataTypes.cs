// The LMAX server's data types (instruments, ticks, bars, depth, status line, market view, requests), made from the
// vendor API's events by the server and read by the proxy and the plug-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Com.Lmax.Api.MarketData;
using IxteTo.DataFeeds;
using ProtoBuf;
using ApiBook = Com.Lmax.Api.OrderBook;

namespace LMAX.Common
{
    public interface IBarBase
    {
        DateTime Time { get; }
        bool Valid { get; }
    }

    /// <summary>A price and its volume.</summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct TickData : IEquatable<TickData>
    {
        public double Price;
        public double Volume;

        public TickData(double _price, double _volume) { Price = _price; Volume = _volume; }
        public TickData(ApiBook.PricePoint _pp) : this((double)_pp.Price, (double)_pp.Quantity) { }

        public bool Equals(TickData other) { return Price.Equals(other.Price) && Volume.Equals(other.Volume); }
        public override bool Equals(object obj) { return obj is TickData && Equals((TickData)obj); }
        public override int GetHashCode() { return Price.GetHashCode() ^ Volume.GetHashCode(); }
        public static bool operator ==(TickData a, TickData b) { return a.Equals(b); }
        public static bool operator !=(TickData a, TickData b) { return !a.Equals(b); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", Price, Volume); }
    }

    /// <summary>One real-time or historic tick (a POD: packed by memcpy).</summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct RTTick : IBarBase
    {
        public FieldType Field;
        public DateTime TimeStamp;
        public TickData Data;
        public long InstrumentID;

        public RTTick(FieldType _field, ApiBook.PricePoint _pp, long _time_t, long _instrument_id)
            : this(_field, _time_t, (double)_pp.Price, (double)_pp.Quantity, _instrument_id) { }

        public RTTick(FieldType _field, long _time_t, double _price, double _volume, long _instrument_id)
        {
            Field = _field;
            TimeStamp = Utils.Time_t2DateTime(_time_t);
            Data = new TickData(_price, _volume);
            InstrumentID = _instrument_id;
        }

        public DateTime Time { get { return TimeStamp; } }
        public bool Valid { get { return Data.Price > 0 && TimeStamp > DateTime.MinValue; } }

        public STick2 AsSTick(bool _is_rt) { return Utils.RTTick2STick(this, _is_rt); }

        public override string ToString() { return string.Format("{0} {1:yyyy-MM-dd HH:mm:ss.fff} {2}", Field, TimeStamp, Data); }
    }

    /// <summary>One historic bar (a POD: packed by memcpy); TimeStamp is the bar's close.</summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Bar : IBarBase
    {
        public DateTime TimeStamp;
        public double Open, High, Low, Close;
        public double UpVolume, DownVolume, UnchangedVolume;
        public double UpTicks, DownTicks, UnchangedTicks;

        public DateTime Time { get { return TimeStamp; } }
        public bool Valid { get { return Open > 0 && High >= Low && TimeStamp > DateTime.MinValue; } }

        /// <summary>As the host's intraday bar record.</summary>
        public SBarEx2 AsSBar
        {
            get
            {
                return new SBarEx2
                {
                    Ticks = TimeStamp.Ticks, Open = Open, High = High, Low = Low, Close = Close,
                    UpVolume = (uint)UpVolume, DownVolume = (uint)DownVolume, UnchangedVolume = (uint)UnchangedVolume,
                    TotalVolume = (uint)(UpVolume + DownVolume + UnchangedVolume),
                    UpTicks = (uint)UpTicks, DownTicks = (uint)DownTicks, UnchangedTicks = (uint)UnchangedTicks,
                    TotalTicks = (uint)(UpTicks + DownTicks + UnchangedTicks),
                    Status = (int)(BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_HISTORICAL_DATA),
                };
            }
        }

        /// <summary>As the host's daily bar record.</summary>
        public SBarEx4 AsSBarEx
        {
            get
            {
                return new SBarEx4
                {
                    Ticks = TimeStamp.Ticks, Open = Open, High = High, Low = Low, Close = Close,
                    UpVolume = (ulong)UpVolume, DownVolume = (ulong)DownVolume, TotalVolume = (ulong)(UpVolume + DownVolume + UnchangedVolume),
                    UpTicks = (uint)UpTicks, DownTicks = (uint)DownTicks, TotalTicks = (uint)(UpTicks + DownTicks + UnchangedTicks),
                    Status = (int)(BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_HISTORICAL_DATA),
                };
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm} O={1} H={2} L={3} C={4}", TimeStamp, Open, High, Low, Close);
        }
    }

    /// <summary>Trading hours of an instrument (LMAX calendar).</summary>
    [Serializable]
    public sealed class InstrumentSessions
    {
        public InstrumentSessions(TimeSpan _open, TimeSpan _close, DayOfWeek[] _days) { Open = _open; Close = _close; TradingDays = _days; }
        public TimeSpan Open { get; private set; }
        public TimeSpan Close { get; private set; }
        public DayOfWeek[] TradingDays { get; private set; }
    }

    public static class Sessions
    {
        public static DayOfWeek Prev(DayOfWeek _day) { return Utils.Add(_day, 6); }
    }

    [Serializable]
    public sealed class Instrument : IEquatable<Instrument>, ICloneable<Instrument>, IEntity<Instrument>
    {
        public static readonly Instrument Empty = new Instrument(0);

        /// <summary>A key for looking an instrument up by its LMAX id.</summary>
        public Instrument(long _id)
        {
            MyID = _id;
            Name = Description = Root = Asset = Exchange = Currency = string.Empty;
            Sessions = new InstrumentSessions(TimeSpan.Zero, TimeSpan.Zero, new DayOfWeek[0]);
        }

        public Instrument(ApiBook.Instrument _instr)
        {
            MyID = _instr.Id;
            Name = _instr.Name;
            Description = _instr.Name;
            Root = _instr.Underlying.Symbol;
            Asset = _instr.Underlying.AssetClass;
            Exchange = "LMAX";
            Currency = _instr.Contract.Currency;
            PriceScale = _instr.OrderBook.PriceIncrement;
            BigPointValue = _instr.Contract.ContractSize;
            LotSize = _instr.Contract.ContractSize;
            MinMove = 1;
            Sessions = new InstrumentSessions(_instr.Calendar.Open, _instr.Calendar.Close, _instr.Calendar.TradingDays.ToArray());
        }

        public long MyID { get; private set; }
        public string ID { get { return MyID.ToString(CultureInfo.InvariantCulture); } }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Root { get; private set; }
        public string Asset { get; private set; }
        public string Exchange { get; private set; }
        public string Currency { get; private set; }
        /// <summary>The price increment.</summary>
        public decimal PriceScale { get; private set; }
        /// <summary>The value of one price unit of one LMAX lot.</summary>
        public decimal BigPointValue { get; private set; }
        public decimal LotSize { get; private set; }
        /// <summary>Minimum move in price increments.</summary>
        public double MinMove { get; private set; }
        public InstrumentSessions Sessions { get; private set; }

        public Instrument Clone() { return (Instrument)MemberwiseClone(); }
        public bool Equals(Instrument other) { return !ReferenceEquals(null, other) && MyID == other.MyID; }
        public override bool Equals(object obj) { return Equals(obj as Instrument); }
        public override int GetHashCode() { return MyID.GetHashCode(); }
        public static bool operator ==(Instrument a, Instrument b) { return ReferenceEquals(a, b) || (!ReferenceEquals(null, a) && a.Equals(b)); }
        public static bool operator !=(Instrument a, Instrument b) { return !(a == b); }
        public override string ToString() { return string.Format("{0} [{1}]", Name, MyID); }
    }

    [ProtoContract]
    public sealed class DOMLevel
    {
        [ProtoMember(1)] public double Price { get; set; }
        [ProtoMember(2)] public double Volume { get; set; }
    }

    /// <summary>Depth of market of one order book event (packed with protobuf-net).</summary>
    [ProtoContract]
    public sealed class DOMData
    {
        public DOMData() { Asks = new DOMLevel[0]; Bids = new DOMLevel[0]; }

        public DOMData(ApiBook.OrderBookEvent _ev)
        {
            InstrumentID = _ev.InstrumentId;
            TimeStamp = Utils.Time_t2DateTime(_ev.Timestamp);
            Asks = _ev.AskPrices.Select(p => new DOMLevel { Price = (double)p.Price, Volume = (double)p.Quantity }).ToArray();
            Bids = _ev.BidPrices.Select(p => new DOMLevel { Price = (double)p.Price, Volume = (double)p.Quantity }).ToArray();
        }

        [ProtoMember(1)] public long InstrumentID { get; set; }
        [ProtoMember(2)] public DateTime TimeStamp { get; set; }
        [ProtoMember(3)] public DOMLevel[] Asks { get; set; }
        [ProtoMember(4)] public DOMLevel[] Bids { get; set; }

        public int Depth { get { return (Asks == null ? 0 : Asks.Length) + (Bids == null ? 0 : Bids.Length); } }
    }

    /// <summary>Status line of an instrument: best prices, last trade, daily range.</summary>
    [Serializable]
    public struct StatusLine
    {
        public StatusLine(ApiBook.OrderBookEvent _ev) : this()
        {
            InstrumentID = _ev.InstrumentId;
            Time = Utils.Time_t2DateTime(_ev.Timestamp);
            if (_ev.BidPrices.Count > 0) BestBid = new TickData(_ev.BidPrices[0]);
            if (_ev.AskPrices.Count > 0) BestAsk = new TickData(_ev.AskPrices[0]);
            if (_ev.HasLastTradedPrice) Last = _ev.LastTradedPrice;
            if (_ev.HasDailyHighestTradedPrice) DailyHigh = _ev.DailyHighestTradedPrice;
            if (_ev.HasDailyLowestTradedPrice) DailyLow = _ev.DailyLowestTradedPrice;
            if (_ev.HasMarketClosePrice) PrevClose = _ev.MarketClosePrice;
        }

        public long InstrumentID;
        public DateTime Time;
        public TickData BestBid, BestAsk;
        public decimal Last, DailyHigh, DailyLow, PrevClose;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct MarketViewDataRaw
    {
        public long InstrumentID;
        public double Bid, Ask, Last;
        public long TimeTicks;
    }

    /// <summary>A row of the market view: the latest bid/ask of one instrument.</summary>
    [Serializable]
    public sealed class MarketViewData : IEquatable<MarketViewData>, ICloneable<MarketViewData>, IEntity<MarketViewData>
    {
        MarketViewDataRaw m_pod;

        public MarketViewData(long _instrument_id) { m_pod.InstrumentID = _instrument_id; }
        public MarketViewData(MarketViewDataRaw _pod) { m_pod = _pod; }

        public MarketViewDataRaw POD { get { return m_pod; } }
        public string ID { get { return m_pod.InstrumentID.ToString(CultureInfo.InvariantCulture); } }
        public double Bid { get { return m_pod.Bid; } }
        public double Ask { get { return m_pod.Ask; } }
        public DateTime Time { get { return new DateTime(m_pod.TimeTicks); } }

        /// <summary>Applies the tick to this row and returns it: the ticks of one batch all reach the collection's row
        /// before its queued change is stored, so each keeps the sides the others set.</summary>
        public MarketViewData Update(RTTick _tick)
        {
            switch (_tick.Field)
            {
                case FieldType.Bid: m_pod.Bid = _tick.Data.Price; break;
                case FieldType.Ask: m_pod.Ask = _tick.Data.Price; break;
                default: m_pod.Last = _tick.Data.Price; break;
            }
            m_pod.TimeTicks = _tick.TimeStamp.Ticks;
            return this;
        }

        public MarketViewData Clone() { return new MarketViewData(m_pod); }
        public bool Equals(MarketViewData other) { return !ReferenceEquals(null, other) && m_pod.Equals(other.m_pod); }
    }

    [Serializable]
    public sealed class RTDataRequest
    {
        public RTDataRequest(Instrument _instr, FieldType _field) { Instrument = _instr; Field = _field; }
        public Instrument Instrument { get; private set; }
        public FieldType Field { get; private set; }
        public override string ToString() { return string.Format("RT {0} {1}", Instrument, Field); }
    }

    [Serializable]
    public sealed class DomRequest
    {
        public DomRequest(Instrument _instr) { Instrument = _instr; }
        public Instrument Instrument { get; private set; }
    }

    [Serializable]
    public sealed class StatusLineRequest
    {
        public StatusLineRequest(Instrument _instr) { Instrument = _instr; }
        public Instrument Instrument { get; private set; }
    }

    /// <summary>A history request: ticks of a field, or minute/day bars, of one instrument over [From, To].</summary>
    [Serializable]
    public sealed class HDataRequest : IRequestInfo
    {
        public HDataRequest(Instrument _instr, FieldType _field, IxteTo.DataFeeds.Resolution _resolution, DateTime _from, DateTime _to,
            IxteTo.DataFeeds.Sessions _sessions, int _req_id, bool _is_reload)
        {
            Instrument = _instr;
            Field = _field;
            Resolution = _resolution;
            From = _from;
            To = _to;
            Sessions = _sessions;
            RequestID = _req_id;
            IsReload = _is_reload;
        }

        public Instrument Instrument { get; private set; }
        public FieldType Field { get; private set; }
        public IxteTo.DataFeeds.Resolution Resolution { get; private set; }
        public DateTime From { get; private set; }
        public DateTime To { get; private set; }
        public IxteTo.DataFeeds.Sessions Sessions { get; private set; }
        public int RequestID { get; private set; }
        public bool IsReload { get; private set; }

        public bool IsTickRequest { get { return IxteTo.DataFeeds.Resolution.eR_TICK == Resolution; } }
        public bool IsDaily { get { return IxteTo.DataFeeds.Resolution.eR_DAY == Resolution; } }
        /// <summary>The request reaches up to now (its data still grows).</summary>
        public bool ToIsNow { get { return To >= DateTime.UtcNow; } }

        /// <summary>Requests of one instrument, field and resolution share downloads.</summary>
        public string Hash { get { return string.Format("{0}|{1}|{2}|{3}", Instrument.MyID, Field, Resolution, IsReload); } }

        public bool IsSubInterval(HDataRequest _other)
        {
            return Hash == _other.Hash && From <= _other.From && _other.To <= To;
        }

        public bool IntervalHit(DateTime _time)
        {
            if (IsTickRequest) return Utils.IntervalHitForTicks(From, To, _time);
            if (IsDaily) return Utils.IntervalHitForDays(From, To, _time);
            return Utils.IntervalHitForMins(From, To, _time);
        }

        /// <summary>The vendor request: top of book for ticks, bid or ask bars for minutes and days.</summary>
        public IHistoricMarketDataRequest MakeRequest(long _id)
        {
            string id = _id.ToString(CultureInfo.InvariantCulture);
            if (IsTickRequest)
                return new TopOfBookHistoricMarketDataRequest(id, Instrument.MyID, From, To, Format.CSV);
            return new AggregateHistoricMarketDataRequest(id, Instrument.MyID, From, To, Utils.Resolution2Resolution(Resolution), Format.CSV, Utils.FieldType2Option(Field));
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} [{3:yyyy-MM-dd HH:mm:ss} - {4:yyyy-MM-dd HH:mm:ss}]{5}", Instrument, Field, Resolution, From, To, IsReload ? " reload" : "");
        }
    }
}
