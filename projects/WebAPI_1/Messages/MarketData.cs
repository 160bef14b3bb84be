// Web API market-data messages (market_data_1 / historical_1): real-time data, quotes, market values,
// subscriptions and their status, time-bar and time-and-sales requests.
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace WebAPI_1
{
    [global::System.Serializable, ProtoContract(Name = @"MarketDataSubscription")]
    public class MarketDataSubscription : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
        public uint contract_id { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"level", DataFormat = DataFormat.TwosComplement)]
        public uint level { get; set; }

        [ProtoContract(Name = @"Level")]
        public enum Level
        {
            [ProtoEnum(Name = @"NONE", Value = 0)] NONE = 0,
            [ProtoEnum(Name = @"TRADES", Value = 1)] TRADES = 1,
            [ProtoEnum(Name = @"TRADES_BBA", Value = 2)] TRADES_BBA = 2,
            [ProtoEnum(Name = @"TRADES_BBA_VOLUMES", Value = 3)] TRADES_BBA_VOLUMES = 3,
            [ProtoEnum(Name = @"TRADES_BBA_DOM", Value = 4)] TRADES_BBA_DOM = 4
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"MarketDataSubscriptionStatus")]
    public class MarketDataSubscriptionStatus : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
        public uint contract_id { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"status_code", DataFormat = DataFormat.TwosComplement)]
        public uint status_code { get; set; }

        [ProtoMember(3, IsRequired = true, Name = @"level", DataFormat = DataFormat.TwosComplement)]
        public uint level { get; set; }

        [ProtoMember(4, IsRequired = false, Name = @"text_message", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string text_message { get; set; } = "";

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"RealTimeMarketData")]
    public class RealTimeMarketData : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
        public uint contract_id { get; set; }

        private readonly List<Quote> _quote = new List<Quote>();
        [ProtoMember(2, Name = @"quote", DataFormat = DataFormat.Default)]
        public List<Quote> quote { get { return _quote; } }

        [ProtoMember(3, IsRequired = false, Name = @"is_snapshot", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool is_snapshot { get; set; }

        private readonly List<MarketValues> _market_values = new List<MarketValues>();
        [ProtoMember(4, Name = @"market_values", DataFormat = DataFormat.Default)]
        public List<MarketValues> market_values { get { return _market_values; } }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"Quote")]
    public class Quote : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public uint type { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"quote_utc_time", DataFormat = DataFormat.ZigZag)]
        public long quote_utc_time { get; set; }

        [ProtoMember(3, IsRequired = true, Name = @"price", DataFormat = DataFormat.ZigZag)]
        public int price { get; set; }

        [ProtoMember(4, IsRequired = false, Name = @"volume", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(ulong))]
        public ulong volume { get; set; }

        private readonly List<uint> _indicator = new List<uint>();
        [ProtoMember(5, Name = @"indicator", DataFormat = DataFormat.TwosComplement)]
        public List<uint> indicator { get { return _indicator; } }

        [ProtoContract(Name = @"Type")]
        public enum Type
        {
            [ProtoEnum(Name = @"TRADE", Value = 0)] TRADE = 0,
            [ProtoEnum(Name = @"BESTBID", Value = 1)] BESTBID = 1,
            [ProtoEnum(Name = @"BESTASK", Value = 2)] BESTASK = 2,
            [ProtoEnum(Name = @"BID", Value = 3)] BID = 3,
            [ProtoEnum(Name = @"ASK", Value = 4)] ASK = 4,
            [ProtoEnum(Name = @"SETTLEMENT", Value = 5)] SETTLEMENT = 5
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"MarketValues")]
    public class MarketValues : IExtensible
    {
        [ProtoMember(1, IsRequired = false, Name = @"open_price", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int open_price { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"high_price", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int high_price { get; set; }

        [ProtoMember(3, IsRequired = false, Name = @"low_price", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int low_price { get; set; }

        [ProtoMember(4, IsRequired = false, Name = @"close_price", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int close_price { get; set; }

        [ProtoMember(5, IsRequired = false, Name = @"yesterday_settlement", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int yesterday_settlement { get; set; }

        [ProtoMember(6, IsRequired = false, Name = @"total_volume", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint total_volume { get; set; }

        [ProtoMember(7, IsRequired = false, Name = @"yesterday_close", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int yesterday_close { get; set; }

        [ProtoMember(8, IsRequired = false, Name = @"indicative_open", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int indicative_open { get; set; }

        [ProtoMember(9, IsRequired = false, Name = @"open_interest", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint open_interest { get; set; }

        [ProtoMember(10, IsRequired = false, Name = @"day_index", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int day_index { get; set; }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"ContinuationParameters")]
    public class ContinuationParameters : IExtensible
    {
        [ProtoMember(1, IsRequired = false, Name = @"continuation_type", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint continuation_type { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"equalize", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool equalize { get; set; }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"TimeBarParameters")]
    public class TimeBarParameters : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
        public uint contract_id { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"bar_unit", DataFormat = DataFormat.TwosComplement)]
        public uint bar_unit { get; set; }

        [ProtoMember(3, IsRequired = false, Name = @"units_number", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint units_number { get; set; }

        [ProtoMember(4, IsRequired = true, Name = @"from_utc_time", DataFormat = DataFormat.ZigZag)]
        public long from_utc_time { get; set; }

        [ProtoMember(5, IsRequired = false, Name = @"to_utc_time", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long to_utc_time { get; set; }

        [ProtoMember(6, IsRequired = false, Name = @"continuation_parameters", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public ContinuationParameters continuation_parameters { get; set; }

        [ProtoMember(7, IsRequired = false, Name = @"use_settlements", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool use_settlements { get; set; }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"TimeBarRequest")]
    public class TimeBarRequest : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
        public uint request_id { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"time_bar_parameters", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public TimeBarParameters time_bar_parameters { get; set; }

        [ProtoMember(3, IsRequired = false, Name = @"request_type", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint request_type { get; set; }

        [ProtoContract(Name = @"RequestType")]
        public enum RequestType
        {
            [ProtoEnum(Name = @"GET", Value = 1)] GET = 1,
            [ProtoEnum(Name = @"SUBSCRIBE", Value = 2)] SUBSCRIBE = 2,
            [ProtoEnum(Name = @"DROP", Value = 3)] DROP = 3
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"TimeAndSalesParameters")]
    public class TimeAndSalesParameters : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
        public uint contract_id { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"level", DataFormat = DataFormat.TwosComplement)]
        public uint level { get; set; }

        [ProtoMember(3, IsRequired = true, Name = @"from_utc_time", DataFormat = DataFormat.ZigZag)]
        public long from_utc_time { get; set; }

        [ProtoMember(4, IsRequired = false, Name = @"to_utc_time", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long to_utc_time { get; set; }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"TimeAndSalesRequest")]
    public class TimeAndSalesRequest : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
        public uint request_id { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"time_and_sales_parameters", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public TimeAndSalesParameters time_and_sales_parameters { get; set; }

        [ProtoMember(3, IsRequired = false, Name = @"request_type", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint request_type { get; set; }

        [ProtoContract(Name = @"RequestType")]
        public enum RequestType
        {
            [ProtoEnum(Name = @"GET", Value = 1)] GET = 1,
            [ProtoEnum(Name = @"DROP", Value = 3)] DROP = 3
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"TimeAndSalesReport")]
    public class TimeAndSalesReport : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
        public uint request_id { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"result_code", DataFormat = DataFormat.TwosComplement)]
        public uint result_code { get; set; }

        private readonly List<Quote> _quote = new List<Quote>();
        [ProtoMember(3, Name = @"quote", DataFormat = DataFormat.Default)]
        public List<Quote> quote { get { return _quote; } }

        [ProtoMember(5, IsRequired = false, Name = @"is_report_complete", DataFormat = DataFormat.Default)]
        [DefaultValue(true)]
        public bool is_report_complete { get; set; } = true;

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
