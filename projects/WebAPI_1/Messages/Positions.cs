// Web API position messages the PositionStatus carries: purchase-and-sales groups and their matched trades.
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace WebAPI_1
{
    [global::System.Serializable, ProtoContract(Name = @"PurchaseAndSalesGroup")]
    public class PurchaseAndSalesGroup : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.ZigZag)]
        public long id { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"realized_profit_loss", DataFormat = DataFormat.Default)]
        public double realized_profit_loss { get; set; }

        private readonly List<MatchedTrade> _matched_trade = new List<MatchedTrade>();
        [ProtoMember(3, Name = @"matched_trade", DataFormat = DataFormat.Default)]
        public List<MatchedTrade> matched_trade { get { return _matched_trade; } }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"MatchedTrade")]
    public class MatchedTrade : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"qty", DataFormat = DataFormat.TwosComplement)]
        public uint qty { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"is_short", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool is_short { get; set; }

        [ProtoMember(3, IsRequired = true, Name = @"price", DataFormat = DataFormat.Default)]
        public double price { get; set; }

        [ProtoMember(4, IsRequired = false, Name = @"trade_utc_time", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long trade_utc_time { get; set; }

        [ProtoMember(5, IsRequired = false, Name = @"statement_date", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long statement_date { get; set; }

        [ProtoMember(6, IsRequired = false, Name = @"is_aggregated", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool is_aggregated { get; set; }

        [ProtoMember(7, IsRequired = false, Name = @"is_yesterday", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool is_yesterday { get; set; }

        [ProtoMember(8, IsRequired = false, Name = @"trade_utc_timestamp", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public global::google.protobuf.Timestamp trade_utc_timestamp { get; set; }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
