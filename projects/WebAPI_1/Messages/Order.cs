// Web API order message (trading_1 Order) and the user attribute it carries.
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace WebAPI_1
{
    [global::System.Serializable, ProtoContract(Name = @"Order")]
    public class Order : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"account_id", DataFormat = DataFormat.ZigZag)]
        public int account_id { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"when_utc_time", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long when_utc_time { get; set; }

        [ProtoMember(3, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
        public uint contract_id { get; set; }

        [ProtoMember(4, IsRequired = true, Name = @"cl_order_id", DataFormat = DataFormat.Default)]
        public string cl_order_id { get; set; }

        [ProtoMember(5, IsRequired = true, Name = @"order_type", DataFormat = DataFormat.TwosComplement)]
        public uint order_type { get; set; }

        [ProtoMember(7, IsRequired = true, Name = @"duration", DataFormat = DataFormat.TwosComplement)]
        public uint duration { get; set; }

        [ProtoMember(8, IsRequired = false, Name = @"good_thru_date", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long good_thru_date { get; set; }

        [ProtoMember(9, IsRequired = true, Name = @"side", DataFormat = DataFormat.TwosComplement)]
        public uint side { get; set; }

        [ProtoMember(10, IsRequired = false, Name = @"limit_price", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long limit_price { get; set; }

        [ProtoMember(11, IsRequired = false, Name = @"stop_price", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(long))]
        public long stop_price { get; set; }

        [ProtoMember(12, IsRequired = true, Name = @"qty", DataFormat = DataFormat.TwosComplement)]
        public uint qty { get; set; }

        [ProtoMember(15, IsRequired = false, Name = @"is_manual", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool is_manual { get; set; }

        private readonly List<UserAttribute> _user_attribute = new List<UserAttribute>();
        [ProtoMember(18, Name = @"user_attribute", DataFormat = DataFormat.Default)]
        public List<UserAttribute> user_attribute { get { return _user_attribute; } }

        [ProtoContract(Name = @"Side")]
        public enum Side
        {
            [ProtoEnum(Name = @"BUY", Value = 1)] BUY = 1,
            [ProtoEnum(Name = @"SELL", Value = 2)] SELL = 2
        }

        [ProtoContract(Name = @"OrderType")]
        public enum OrderType
        {
            [ProtoEnum(Name = @"MKT", Value = 1)] MKT = 1,
            [ProtoEnum(Name = @"LMT", Value = 2)] LMT = 2,
            [ProtoEnum(Name = @"STP", Value = 3)] STP = 3,
            [ProtoEnum(Name = @"STL", Value = 4)] STL = 4
        }

        [ProtoContract(Name = @"Duration")]
        public enum Duration
        {
            [ProtoEnum(Name = @"DAY", Value = 1)] DAY = 1,
            [ProtoEnum(Name = @"GTC", Value = 2)] GTC = 2,
            [ProtoEnum(Name = @"GTD", Value = 3)] GTD = 3,
            [ProtoEnum(Name = @"GTT", Value = 4)] GTT = 4,
            [ProtoEnum(Name = @"FAK", Value = 5)] FAK = 5,
            [ProtoEnum(Name = @"FOK", Value = 6)] FOK = 6
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"UserAttribute")]
    public class UserAttribute : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"name", DataFormat = DataFormat.Default)]
        public string name { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"value", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string value { get; set; } = "";

        [ProtoMember(3, IsRequired = false, Name = @"is_included_in_algo", DataFormat = DataFormat.Default)]
        [DefaultValue(default(bool))]
        public bool is_included_in_algo { get; set; }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
