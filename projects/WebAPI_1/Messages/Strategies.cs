// Web API strategy and tick-size messages that ContractMetadata, OrderStatus and the strategy definition request carry.
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace WebAPI_1
{
    [global::System.Serializable, ProtoContract(Name = @"StrategyDefinition")]
    public class StrategyDefinition : IExtensible
    {
        [ProtoMember(1, IsRequired = false, Name = @"type", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string type { get; set; } = "";

        [ProtoMember(2, IsRequired = false, Name = @"user_description", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string user_description { get; set; } = "";

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"SyntheticStrategyProperties")]
    public class SyntheticStrategyProperties : IExtensible
    {
        [ProtoMember(1, IsRequired = false, Name = @"strategy_trading_parameters", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public StrategyTradingParameters strategy_trading_parameters { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"origin", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(uint))]
        public uint origin { get; set; }

        [ProtoMember(3, IsRequired = false, Name = @"root_order_id", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string root_order_id { get; set; } = "";

        [ProtoMember(4, IsRequired = false, Name = @"parent_order_id", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string parent_order_id { get; set; } = "";

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"TickSizeByPrice")]
    public class TickSizeByPrice : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"tick_size", DataFormat = DataFormat.Default)]
        public double tick_size { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"tick_value", DataFormat = DataFormat.Default)]
        public double tick_value { get; set; }

        [ProtoMember(3, IsRequired = true, Name = @"minimum_price", DataFormat = DataFormat.Default)]
        public double minimum_price { get; set; }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"TickSizeByDateTillExpiration")]
    public class TickSizeByDateTillExpiration : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public uint id { get; set; }

        private readonly List<TickSizeByPrice> _tick_sizes_by_price = new List<TickSizeByPrice>();
        [ProtoMember(2, Name = @"tick_sizes_by_price", DataFormat = DataFormat.Default)]
        public List<TickSizeByPrice> tick_sizes_by_price { get { return _tick_sizes_by_price; } }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
