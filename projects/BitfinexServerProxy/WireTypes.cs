// The Bitfinex server's wire types (packed with protobuf into byte[] for the TOn* callbacks, or passed by value over
// .NET Remoting) and the remoting/packing helpers: the members 039 uses of 002 PoloniexServerProxy.cs, in namespace
// BitfinexServerProxy.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using IxteTo.DataFeeds;

namespace BitfinexServerProxy
{
    /// <summary>Price Point - pair of price &amp; volume</summary>
    [ProtoBuf.ProtoContract]
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PricePoint
    {
        [ProtoBuf.ProtoMember(1)]
        private readonly double _price;

        [ProtoBuf.ProtoMember(2)]
        private readonly double _volume;

        public PricePoint(double price, double volume)
        {
            _price = price;
            _volume = volume;
        }

        public static PricePoint Empty { get { return new PricePoint(); } }

        public double Price { get { return _price; } }

        public double Volume { get { return _volume; } }

        public override string ToString() { return string.Format("Price: {0}, Volume: {1}", _price, _volume); }
    }

    /// <summary>Tick data based on the type: Bid\Ask\Trade and price and volume</summary>
    [ProtoBuf.ProtoContract]
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Tick
    {
        [ProtoBuf.ProtoMember(1)]
        public readonly PricePoint PPoint;

        [ProtoBuf.ProtoMember(2)]
        public readonly FieldType Field;

        public Tick(FieldType field, PricePoint point)
        {
            Field = field;
            PPoint = point;
        }

        public override string ToString() { return string.Format("{0}, Field: {1}", PPoint, Field); }
    }

    /// <summary>Real-Time data entity</summary>
    [ProtoBuf.ProtoContract]
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RTTick
    {
        [ProtoBuf.ProtoMember(1)]
        public readonly Tick Data;

        [ProtoBuf.ProtoMember(2)]
        public readonly DateTime TimeStamp;

        [ProtoBuf.ProtoMember(3)]
        public readonly string Symbol;

        public RTTick(FieldType field, PricePoint point, DateTime timeStamp, string symbol)
        {
            Data = new Tick(field, point);
            TimeStamp = timeStamp;
            Symbol = symbol;
        }

        public RTTick(FieldType field, double price, double volume, DateTime timeStamp, string symbol)
            : this(field, new PricePoint(price, volume), timeStamp, symbol) { }

        public override string ToString() { return string.Format("{0} {1:yyyy-MM-dd HH:mm:ss.fff} {2}", Symbol, TimeStamp, Data); }
    }

    /// <summary>Status line</summary>
    [ProtoBuf.ProtoContract]
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StatusLine
    {
        [ProtoBuf.ProtoMember(1)] public readonly string Symbol;
        [ProtoBuf.ProtoMember(2)] public readonly DateTime Time;
        [ProtoBuf.ProtoMember(3)] public readonly PricePoint BestAsk;
        [ProtoBuf.ProtoMember(4)] public readonly PricePoint BestBid;
        [ProtoBuf.ProtoMember(5)] public readonly PricePoint LastTrade;
        [ProtoBuf.ProtoMember(6)] public readonly double PrevClose;
        [ProtoBuf.ProtoMember(7)] public readonly double DailyOpen;
        [ProtoBuf.ProtoMember(8)] public readonly double DailyHigh;
        [ProtoBuf.ProtoMember(9)] public readonly double DailyLow;
        [ProtoBuf.ProtoMember(10)] public readonly decimal TotalSize;

        public StatusLine(string symbol, DateTime time, PricePoint bestAsk, PricePoint bestBid, PricePoint lastTrade,
            double prevClose, double dailyOpen, double dailyHigh, double dailyLow, decimal totalSize)
        {
            Symbol = symbol;
            Time = time;
            BestAsk = bestAsk;
            BestBid = bestBid;
            LastTrade = lastTrade;
            PrevClose = prevClose;
            DailyOpen = dailyOpen;
            DailyHigh = dailyHigh;
            DailyLow = dailyLow;
            TotalSize = totalSize;
        }

        public override string ToString()
        {
            return string.Format("{0} Ask [{1}] Bid [{2}] Last [{3}] PrevClose {4} O {5} H {6} L {7} TotalSize {8}",
                Symbol, BestAsk, BestBid, LastTrade, PrevClose, DailyOpen, DailyHigh, DailyLow, TotalSize);
        }
    }

    /// <summary>Depth of market data response</summary>
    [ProtoBuf.ProtoContract]
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DOMData
    {
        [ProtoBuf.ProtoMember(1)] public readonly string Symbol;
        [ProtoBuf.ProtoMember(2)] public readonly PricePoint[] Asks;
        [ProtoBuf.ProtoMember(3)] public readonly PricePoint[] Bids;
        [ProtoBuf.ProtoMember(4)] public readonly PricePoint LastTrade;
        [ProtoBuf.ProtoMember(5)] public readonly DateTime TimeStamp;

        public DOMData(string symbol, PricePoint[] asks, PricePoint[] bids, PricePoint lastTrade, DateTime timeStamp)
        {
            Symbol = symbol;
            Asks = asks;
            Bids = bids;
            LastTrade = lastTrade;
            TimeStamp = timeStamp;
        }
    }

    /// <summary>Units of history data</summary>
    [ProtoBuf.ProtoContract]
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HBar
    {
        [ProtoBuf.ProtoMember(1)] public readonly DateTime TimeStamp;
        [ProtoBuf.ProtoMember(2)] public readonly double Open;
        [ProtoBuf.ProtoMember(3)] public readonly double High;
        [ProtoBuf.ProtoMember(4)] public readonly double Low;
        [ProtoBuf.ProtoMember(5)] public readonly double Close;
        [ProtoBuf.ProtoMember(6)] public readonly double TotalVolume;

        public HBar(DateTime timeStamp, double open, double high, double low, double close, double totalVolume)
        {
            TimeStamp = timeStamp;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            TotalVolume = totalVolume;
        }

        public override string ToString()
        {
            return string.Format("{0:yyyy-MM-dd HH:mm} O {1} H {2} L {3} C {4} V {5}", TimeStamp, Open, High, Low, Close, TotalVolume);
        }
    }

    /// <summary>Instrument request containing instrument</summary>
    [Serializable]
    public class SymbolRequest : ICloneable<SymbolRequest>
    {
        public SymbolRequest(string symbol) { Symbol = symbol; }

        public string Symbol { get; set; }

        public SymbolRequest Clone() { return new SymbolRequest(Symbol); }

        object ICloneable.Clone() { return Clone(); }
    }

    /// <summary>Request for real-time market data</summary>
    [Serializable]
    public class RTSymbolRequest : SymbolRequest, ICloneable<RTSymbolRequest>
    {
        public RTSymbolRequest(string symbol, FieldType field) : base(symbol) { Field = field; }

        public FieldType Field { get; set; }

        public new RTSymbolRequest Clone() { return new RTSymbolRequest(Symbol, Field); }
    }

    /// <summary>Request for depth of market data</summary>
    [Serializable]
    public class DOMSymbolRequest : SymbolRequest, ICloneable<DOMSymbolRequest>
    {
        public DOMSymbolRequest(string symbol, int count) : base(symbol) { Count = count; }

        /// <summary>Number of Ask and Bid pairs</summary>
        public int Count { get; set; }

        public new DOMSymbolRequest Clone() { return new DOMSymbolRequest(Symbol, Count); }
    }

    /// <summary>Request for history data</summary>
    [Serializable]
    public class HDataRequest : RTSymbolRequest
    {
        public HDataRequest(string symbol, FieldType field, Resolution resolution, DateTime from, DateTime to, int mReqId) : base(symbol, field)
        {
            From = from;
            To = to;
            Resolution = resolution;
            RequestID = mReqId;
        }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public Resolution Resolution { get; set; }

        public int RequestID { get; private set; }
    }

    /// <summary>Login information</summary>
    [Serializable]
    public sealed class LoginParams : IEquatable<LoginParams>
    {
        public LoginParams(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool Equals(LoginParams other)
        {
            if (ReferenceEquals(null, other)) return false;
            return string.Equals(UserName, other.UserName) && string.Equals(Password, other.Password);
        }

        public override bool Equals(object obj) { return Equals(obj as LoginParams); }

        public override int GetHashCode()
        {
            unchecked { return ((UserName != null ? UserName.GetHashCode() : 0) * 397) ^ (Password != null ? Password.GetHashCode() : 0); }
        }
    }

    [Serializable]
    public sealed class SettingsSymbol
    {
        public string Symbol { get; set; }

        public decimal VolumeFactor { get; set; }

        public SettingsSymbol(string symbol, decimal volumeFactor)
        {
            Symbol = symbol;
            VolumeFactor = volumeFactor;
        }
    }

    [Serializable]
    public sealed class SettingsDataFeed
    {
        /// <summary>History ticks made of 1-minute bars (4 ticks each)</summary>
        public bool HTTicksBarOfMinute { get; set; }

        public SettingsSymbol[] Symbols { get; set; }

        /// <summary>Reset Real-Time on passive stream</summary>
        public bool ResetRTOnPassive { get; set; }

        public int ResetRTOnPassiveSeconds { get; set; }

        public bool IsShowMessageWarning { get; set; }

        public SettingsDataFeed(bool htTicksBarOfMinute, SettingsSymbol[] symbols, bool resetRTOnPassive, int resetRTOnPassiveSeconds, bool isShowMessageWarning)
        {
            HTTicksBarOfMinute = htTicksBarOfMinute;
            Symbols = symbols;
            ResetRTOnPassive = resetRTOnPassive;
            ResetRTOnPassiveSeconds = resetRTOnPassiveSeconds;
            IsShowMessageWarning = isShowMessageWarning;
        }
    }
}

namespace IxteTo
{
    public sealed class Utils
    {
        public static FileInfo CreateClientCfgFile(string _content)
        {
            var tmppath = Path.GetTempFileName();
            File.WriteAllText(tmppath, _content);
            return new FileInfo(tmppath);
        }

        [ComVisible(true)]
        public class MarshalByRefObjectInfiniteLifeTime : MarshalByRefObject
        {
            public override object InitializeLifetimeService()
            {
                ILease lease = (ILease)base.InitializeLifetimeService();
                lease.InitialLeaseTime = TimeSpan.Zero;
                return lease;
            }
        }
    }

    /// <summary>Serialization helper for server</summary>
    public static class Packer
    {
        public static byte[] ProtoPack<T>(params T[] _items)
        {
            using (var ms = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(ms, _items);
                return ms.ToArray();
            }
        }

        public static T[] ProtoUnPack<T>(byte[] _data)
        {
            using (var ms = new MemoryStream(_data))
            {
                return ProtoBuf.Serializer.Deserialize<T[]>(ms);
            }
        }
    }

    public static class ServerSide
    {
        public static bool Value = default(bool);
    }
}
