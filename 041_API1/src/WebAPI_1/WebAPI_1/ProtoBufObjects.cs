/*
 * Defines protobuf-net message contracts for trades, strategy leg fills, hang records, compound
 * order trees, and the parameter blocks for strategy primary and secondary orders. Each class only
 * holds data. Callers set its properties, and the protobuf-net serializer reads the ProtoContract
 * and ProtoMember attributes to map each property to a numbered wire field with the encoding
 * given. No class here holds logic or shared state. The links between types are Trade embedding a
 * google.protobuf.Timestamp and CompoundOrderStructure and CompoundOrderStructureEntry nesting
 * each other to form a tree. Every class implements IExtensible, so fields with tags it doesn't
 * declare survive on the instance after deserialization.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using WebSocket4Net;

namespace WebAPI_1
{
    /// <summary>
    /// The Name values on the contract and its members are the names protobuf-net uses when it
    /// writes a .proto schema. The binary stream carries only tag numbers, so renumbering a
    /// ProtoMember breaks compatibility with existing data, while renaming a property does not.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"Trade")]
    public class Trade : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// protobuf-net builds each instance through this parameterless constructor before
        /// assigning decoded fields. Removing it, or adding only constructors with parameters,
        /// stops deserialization of Trade unless the serializer is set up otherwise.
        /// </summary>
        public Trade() { }

        private string _trade_id;
        /// <summary>
        /// IsRequired = true makes protobuf-net write this field even when it holds its type's
        /// default. There is no initializer, so a new Trade has null here until a caller assigns an
        /// id.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"trade_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string trade_id
        {
            get { return _trade_id; }
            set { _trade_id = value; }
        }

        private uint _contract_id;
        /// <summary>
        /// For a uint, TwosComplement is the plain varint. For example, 5 takes one byte and 300
        /// takes two, because each byte carries seven bits.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint contract_id
        {
            get { return _contract_id; }
            set { _contract_id = value; }
        }

        private long _statement_date;
        /// <summary>
        /// ZigZag maps signed values so that small magnitudes stay short: 0→0, -1→1, 1→2, -2→3. A
        /// negative date therefore costs about as much as a positive one.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public long statement_date
        {
            get { return _statement_date; }
            set { _statement_date = value; }
        }

        private long _trade_utc_time;
        /// <summary>
        /// This field is optional and marked Obsolete, so any code that reads or writes it gets a
        /// compiler warning. With DefaultValue 0, a zero is not written, and a message without tag
        /// 4 leaves the field at 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired=false, Name=@"trade_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.Obsolete]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long trade_utc_time
        {
            get { return _trade_utc_time; }
            set { _trade_utc_time = value; }
        }

        private google.protobuf.Timestamp _trade_utc_timestamp;
        /// <summary>
        /// This field has tag 12 but is declared between tags 4 and 5. Fields are matched by
        /// number, so where it sits in the class has no effect on the wire. It holds a nested
        /// Timestamp message rather than a scalar.
        /// </summary>
        [global::ProtoBuf.ProtoMember(12, IsRequired = true, Name = @"trade_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public google.protobuf.Timestamp trade_utc_timestamp
        {
            get { return _trade_utc_timestamp; }
            set { _trade_utc_timestamp = value; }
        }

        private long _trade_date;
        /// <summary>
        /// This field uses the same ZigZag encoding as statement_date, so both dates follow the
        /// same size rule for signed values.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"trade_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public long trade_date
        {
            get { return _trade_date; }
            set { _trade_date = value; }
        }

        private long _price;
        /// <summary>
        /// The integer price sits beside the double price_correct (tag 13). Nothing in this class
        /// derives one from the other, so whoever builds a Trade must set each one.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public long price
        {
            get { return _price; }
            set { _price = value; }
        }

        private double _price_correct;
        /// <summary>
        /// Both this field and price are required, so each is written even when it is zero.
        /// </summary>
        [global::ProtoBuf.ProtoMember(13, IsRequired = true, Name = @"price_correct", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double price_correct
        {
            get { return _price_correct; }
            set { _price_correct = value; }
        }

        private uint _side;
        /// <summary>
        /// This is a raw uint. No enum in this file defines its allowed values, so meaning is
        /// assigned outside these classes.
        /// </summary>
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name = @"side", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint side
        {
            get { return _side; }
            set { _side = value; }
        }

        private uint _qty;
        /// <summary>
        /// The trade quantity is unsigned here, while StrategyLegFill.qty is a double. Moving a
        /// value between them needs an explicit conversion.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name = @"qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint qty
        {
            get { return _qty; }
            set { _qty = value; }
        }

        private string _trade_counterparty = "";
        /// <summary>
        /// The "" initializer matches DefaultValue(""). An empty counterparty is not written, and a
        /// message without tag 9 yields "" rather than null.
        /// </summary>
        [global::ProtoBuf.ProtoMember(9, IsRequired=false, Name=@"trade_counterparty", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string trade_counterparty
        {
            get { return _trade_counterparty; }
            set { _trade_counterparty = value; }
        }

        private bool _is_aggressive;
        /// <summary>
        /// This field is optional with default false, so false is never written. After reading, an
        /// absent field and an explicit false look the same.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(bool))]
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"is_aggressive", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool is_aggressive
        {
            get { return _is_aggressive; }
            set { _is_aggressive = value; }
        }

        private string _leg_execution_id = "";
        /// <summary>
        /// This follows the same "" initializer and DefaultValue pattern as trade_counterparty.
        /// Unlike the required field of the same name in StrategyLegFill, it may be omitted.
        /// </summary>
        [global::ProtoBuf.ProtoMember(11, IsRequired=false, Name=@"leg_execution_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string leg_execution_id
        {
            get { return _leg_execution_id; }
            set { _leg_execution_id = value; }
        }

        private uint _open_close_effect;
        /// <summary>
        /// This uint is optional with default 0, so 0 is left off the wire and a missing tag 14
        /// reads back as 0.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"open_close_effect", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint open_close_effect
        {
            get { return _open_close_effect; }
            set { _open_close_effect = value; }
        }

        private uint _speculation_type;
        /// <summary>
        /// This field behaves like open_close_effect: zero is neither written nor distinguishable
        /// from absence after reading.
        /// </summary>
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"speculation_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint speculation_type
        {
            get { return _speculation_type; }
            set { _speculation_type = value; }
        }
        /// <summary>
        /// This holds data for tags the contract doesn't declare, captured by protobuf-net while
        /// decoding. It stays null until something asks for it to be created.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through
        /// IExtensible. It passes the field by ref to Extensible.GetExtensionObject, which
        /// allocates and stores the extension object when createIfMissing is true.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// This message has three required members, each always written. The two string ids have no
    /// initializer, so they start as null on a new instance.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"StrategyLegFill")]
    public class StrategyLegFill : global::ProtoBuf.IExtensible
    {
        public StrategyLegFill() { }

        private string _leg_order_id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"leg_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string leg_order_id
        {
            get { return _leg_order_id; }
            set { _leg_order_id = value; }
        }

        private string _leg_execution_id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"leg_execution_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string leg_execution_id
        {
            get { return _leg_execution_id; }
            set { _leg_execution_id = value; }
        }

        private double _qty;
        /// <summary>
        /// The quantity is a double here, so a fill can carry a fractional amount. The integer
        /// quantities in Trade and SyntheticHang cannot.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double qty
        {
            get { return _qty; }
            set { _qty = value; }
        }
        /// <summary>
        /// This has the same lazily created store for unknown fields as in Trade, so a round trip
        /// through this class keeps tags it doesn't declare.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// This message pairs an id and a quantity with a repeated list of order ids.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"SyntheticHang")]
    public class SyntheticHang : global::ProtoBuf.IExtensible
    {
        public SyntheticHang() { }

        private int _hang_id;
        /// <summary>
        /// This signed id uses ZigZag, so a negative id such as -3 encodes as 5 and stays one byte.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"hang_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int hang_id
        {
            get { return _hang_id; }
            set { _hang_id = value; }
        }

        private uint _hung_qty;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"hung_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint hung_qty
        {
            get { return _hung_qty; }
            set { _hung_qty = value; }
        }

        /// <summary>
        /// The list is created once and exposed without a setter. protobuf-net appends each decoded
        /// tag 3 string to it through the getter, and callers fill it in place. An empty list
        /// writes nothing, and duplicates are kept in order.
        /// </summary>
        private readonly List<string> _order_id = new List<string>();
        [global::ProtoBuf.ProtoMember(3, Name = @"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> order_id
        {
            get { return _order_id; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// This class and CompoundOrderStructureEntry refer to each other, so one structure can hold
    /// entries that contain further structures, forming a tree of any depth.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"CompoundOrderStructure")]
    public class CompoundOrderStructure : global::ProtoBuf.IExtensible
    {
        public CompoundOrderStructure() { }

        private uint _type;
        /// <summary>
        /// This is a required raw uint. No enum in this file names its values.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _cl_compound_id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"cl_compound_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string cl_compound_id
        {
            get { return _cl_compound_id; }
            set { _cl_compound_id = value; }
        }

        /// <summary>
        /// This is a repeated field of nested entry messages. Like order_id in SyntheticHang, it is
        /// a getter-only list that protobuf-net fills by adding to the existing instance.
        /// </summary>
        private readonly List<CompoundOrderStructureEntry> _compound_order_entry = new List<CompoundOrderStructureEntry>();
        [global::ProtoBuf.ProtoMember(3, Name = @"compound_order_entry", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<CompoundOrderStructureEntry> compound_order_entry
        {
            get { return _compound_order_entry; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"CompoundOrderStructureEntry")]
    public class CompoundOrderStructureEntry : global::ProtoBuf.IExtensible
    {
        public CompoundOrderStructureEntry() { }

        /// <summary>
        /// This defaults to "", matching DefaultValue(""), so an entry that carries only a nested
        /// structure doesn't write tag 1.
        /// </summary>
        private string _chain_order_id = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired=false, Name=@"chain_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string chain_order_id
        {
            get { return _chain_order_id; }
            set { _chain_order_id = value; }
        }

        private CompoundOrderStructure _compound_order_structure;
        /// <summary>
        /// DefaultValue(null) and the lack of an initializer mean a leaf entry writes no tag 2 and
        /// reads back null. Nothing here requires an entry to set exactly one of chain_order_id and
        /// compound_order_structure, so code walking the tree must handle both, either or neither.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(null)]
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"compound_order_structure", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public CompoundOrderStructure compound_order_structure
        {
            get { return _compound_order_structure; }
            set { _compound_order_structure = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Only node_index is required here. The other three members are optional and read back as 0
    /// when absent.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"StrategyOrderLegParameters")]
    public class StrategyOrderLegParameters : global::ProtoBuf.IExtensible
    {
        public StrategyOrderLegParameters() { }

        private uint _node_index;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"node_index", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint node_index
        {
            get { return _node_index; }
            set { _node_index = value; }
        }

        private int _account_id;
        /// <summary>
        /// This signed account id is optional and ZigZag encoded. An absent field and an account id
        /// of 0 cannot be told apart.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(int))]
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        private uint _open_close_instruction;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"open_close_instruction", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint open_close_instruction
        {
            get { return _open_close_instruction; }
            set { _open_close_instruction = value; }
        }

        private uint _speculation_type;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"speculation_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint speculation_type
        {
            get { return _speculation_type; }
            set { _speculation_type = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// This message pairs a required node index with one optional flag.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"StrategyMarketOrderParameters")]
    public class StrategyMarketOrderParameters : global::ProtoBuf.IExtensible
    {
        public StrategyMarketOrderParameters() { }

        private uint _node_index;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"node_index", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint node_index
        {
            get { return _node_index; }
            set { _node_index = value; }
        }

        private bool _replenish_on_primary_fill;
        /// <summary>
        /// This flag is optional with default false, so it is written only when set to true.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(bool))]
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"replenish_on_primary_fill", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool replenish_on_primary_fill
        {
            get { return _replenish_on_primary_fill; }
            set { _replenish_on_primary_fill = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// All seventeen members are optional with default 0 or false. A newly constructed instance
    /// therefore serializes to no field bytes at all, and any member left unset reads back as zero.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"PrimaryOrdersLimit")]
    public class PrimaryOrdersLimit : global::ProtoBuf.IExtensible
    {
        public PrimaryOrdersLimit() { }

        private uint _min_qty_increment;
        /// <summary>
        /// Each uint member in this class follows the same rule: DefaultValue 0 keeps zero off the
        /// wire, so a receiver cannot tell zero from unset.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"min_qty_increment", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint min_qty_increment
        {
            get { return _min_qty_increment; }
            set { _min_qty_increment = value; }
        }

        private uint _queue_holders_min_size;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"queue_holders_min_size", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint queue_holders_min_size
        {
            get { return _queue_holders_min_size; }
            set { _queue_holders_min_size = value; }
        }

        private uint _queue_holders_max_size;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"queue_holders_max_size", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint queue_holders_max_size
        {
            get { return _queue_holders_max_size; }
            set { _queue_holders_max_size = value; }
        }

        private uint _queue_holders_distance;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"queue_holders_distance", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint queue_holders_distance
        {
            get { return _queue_holders_distance; }
            set { _queue_holders_distance = value; }
        }

        private uint _order_size_restore_threshold;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"order_size_restore_threshold", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint order_size_restore_threshold
        {
            get { return _order_size_restore_threshold; }
            set { _order_size_restore_threshold = value; }
        }

        private uint _visible_qty;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint visible_qty
        {
            get { return _visible_qty; }
            set { _visible_qty = value; }
        }

        private uint _min_visible_qty;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint min_visible_qty
        {
            get { return _min_visible_qty; }
            set { _min_visible_qty = value; }
        }

        private uint _working_orders_price_range;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"working_orders_price_range", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint working_orders_price_range
        {
            get { return _working_orders_price_range; }
            set { _working_orders_price_range = value; }
        }

        private uint _min_price_change;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"min_price_change", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint min_price_change
        {
            get { return _min_price_change; }
            set { _min_price_change = value; }
        }

        private uint _primary_orders_fifo_queue_size;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"primary_orders_fifo_queue_size", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint primary_orders_fifo_queue_size
        {
            get { return _primary_orders_fifo_queue_size; }
            set { _primary_orders_fifo_queue_size = value; }
        }

        private uint _force_update_period;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"force_update_period", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint force_update_period
        {
            get { return _force_update_period; }
            set { _force_update_period = value; }
        }

        private bool _ignore_observed_markets;
        /// <summary>
        /// This is the only bool in the class. Like the uints, it is written only when it differs
        /// from its default, false.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(bool))]
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"ignore_observed_markets", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool ignore_observed_markets
        {
            get { return _ignore_observed_markets; }
            set { _ignore_observed_markets = value; }
        }

        private uint _max_dimming;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"max_dimming", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint max_dimming
        {
            get { return _max_dimming; }
            set { _max_dimming = value; }
        }

        private uint _far_from_market_mode;
        /// <summary>
        /// This holds a raw uint rather than the nested FarFromMarketMode enum, so callers cast.
        /// The default 0 matches no member of that enum, which runs from 1 to 3.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"far_from_market_mode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint far_from_market_mode
        {
            get { return _far_from_market_mode; }
            set { _far_from_market_mode = value; }
        }

        private int _ticks_away_to_work;
        /// <summary>
        /// This is the only signed member here. It uses TwosComplement rather than ZigZag, so a
        /// negative value such as -1 becomes a ten-byte varint, while small positive values stay
        /// one byte.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(int))]
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"ticks_away_to_work", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int ticks_away_to_work
        {
            get { return _ticks_away_to_work; }
            set { _ticks_away_to_work = value; }
        }

        private uint _dom_usage;
        /// <summary>
        /// This stores a value meant to match DOMUsageMode as a plain uint. Its unset value 0 falls
        /// outside the enum's range of 1 to 4.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = @"dom_usage", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint dom_usage
        {
            get { return _dom_usage; }
            set { _dom_usage = value; }
        }

        private uint _dom_multilevel_qty;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name = @"dom_multilevel_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint dom_multilevel_qty
        {
            get { return _dom_multilevel_qty; }
            set { _dom_multilevel_qty = value; }
        }
        /// <summary>
        /// This is the same extension store pattern as in the other contracts. It keeps unknown
        /// tags from newer senders when the message is read and written back.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        /// <summary>
        /// ProtoEnum Value sets the number written for each member. Here it equals the C# value, so
        /// casting dom_usage to this enum and back keeps the number unchanged.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"DOMUsageMode")]
        public enum DOMUsageMode
        {
            [global::ProtoBuf.ProtoEnum(Name = @"TOP_ONLY", Value = 1)]
            TOP_ONLY = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"MULTILEVELS", Value = 2)]
            MULTILEVELS = 2,
            [global::ProtoBuf.ProtoEnum(Name = @"FULL_SIZE_WORST_PRICE", Value = 3)]
            FULL_SIZE_WORST_PRICE = 3,
            [global::ProtoBuf.ProtoEnum(Name = @"FULL_SIZE_AVERAGE_PRICE", Value = 4)]
            FULL_SIZE_AVERAGE_PRICE = 4,
        }

        /// <summary>
        /// The wire values 1 to 3 equal the C# values. The property far_from_market_mode is not
        /// typed as this enum, so nothing stops out-of-range numbers from being stored.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"FarFromMarketMode")]
        public enum FarFromMarketMode
        {
            [global::ProtoBuf.ProtoEnum(Name = @"NO_ORDERS", Value = 1)]
            NO_ORDERS = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"MOVE_AWAY_ONLY", Value = 2)]
            MOVE_AWAY_ONLY = 2,
            [global::ProtoBuf.ProtoEnum(Name = @"DONT_MOVE", Value = 3)]
            DONT_MOVE = 3,
        }
    }

    /// <summary>
    /// The single required member leg_duration is always written, including when it is 0, which is
    /// not a LegDuration member.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"PrimaryOrdersSniper")]
    public class PrimaryOrdersSniper : global::ProtoBuf.IExtensible
    {
        public PrimaryOrdersSniper() { }

        private uint _leg_duration;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"leg_duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint leg_duration
        {
            get { return _leg_duration; }
            set { _leg_duration = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

        /// <summary>
        /// This nested enum gives names to the numbers stored in leg_duration. The ProtoEnum values
        /// match the C# values one to one.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"LegDuration")]
        public enum LegDuration
        {
            [global::ProtoBuf.ProtoEnum(Name = @"DAY", Value = 1)]
            DAY = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"FAK", Value = 2)]
            FAK = 2,
            [global::ProtoBuf.ProtoEnum(Name = @"FOK", Value = 3)]
            FOK = 3,
        }
    }

    /// <summary>
    /// This message has one optional double. When initial_offset is 0.0 it is omitted, so an
    /// instance left at its defaults serializes to an empty message.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"SecondaryOrdersLimit")]
    public class SecondaryOrdersLimit : global::ProtoBuf.IExtensible
    {
        public SecondaryOrdersLimit() { }

        private double _initial_offset;
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"initial_offset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double initial_offset
        {
            get { return _initial_offset; }
            set { _initial_offset = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// This message declares no members. Serialized, it holds nothing beyond any unknown fields
    /// kept in its extension object.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"SecondaryOrdersMarket")]
    public class SecondaryOrdersMarket : global::ProtoBuf.IExtensible
    {
        public SecondaryOrdersMarket() { }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// offset is the only required member. The condition thresholds and initial_offset are optional
    /// and read back as 0 when missing.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"SecondaryOrdersPayUp")]
    public class SecondaryOrdersPayUp : global::ProtoBuf.IExtensible
    {
        public SecondaryOrdersPayUp() { }

        private double _offset;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"offset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        private double _initial_offset;
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"initial_offset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double initial_offset
        {
            get { return _initial_offset; }
            set { _initial_offset = value; }
        }

        private uint _condition_timeout;
        /// <summary>
        /// This uint is optional with default 0. A timeout of 0 is not written and cannot be told
        /// apart from an absent one after reading.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"condition_timeout", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint condition_timeout
        {
            get { return _condition_timeout; }
            set { _condition_timeout = value; }
        }

        private uint _condition_absolute_volume;
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"condition_absolute_volume", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint condition_absolute_volume
        {
            get { return _condition_absolute_volume; }
            set { _condition_absolute_volume = value; }
        }

        private double _condition_opposite_volume_ratio;
        /// <summary>
        /// The ratio members are doubles with DefaultValue 0.0, so only non-zero ratios appear on
        /// the wire.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"condition_opposite_volume_ratio", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double condition_opposite_volume_ratio
        {
            get { return _condition_opposite_volume_ratio; }
            set { _condition_opposite_volume_ratio = value; }
        }

        private double _condition_bba_volume_ratio;
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"condition_bba_volume_ratio", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double condition_bba_volume_ratio
        {
            get { return _condition_bba_volume_ratio; }
            set { _condition_bba_volume_ratio = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// trailing_offset and trailing_peg are required and always written. The remaining five members
    /// are optional and default to zero.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"SecondaryOrdersTrailing")]
    public class SecondaryOrdersTrailing : global::ProtoBuf.IExtensible
    {
        public SecondaryOrdersTrailing() { }

        private double _trailing_offset;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"trailing_offset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double trailing_offset
        {
            get { return _trailing_offset; }
            set { _trailing_offset = value; }
        }

        private uint _trailing_peg;
        /// <summary>
        /// This is a raw uint. No enum in this file lists its values.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"trailing_peg", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint trailing_peg
        {
            get { return _trailing_peg; }
            set { _trailing_peg = value; }
        }

        private double _initial_offset;
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"initial_offset", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double initial_offset
        {
            get { return _initial_offset; }
            set { _initial_offset = value; }
        }

        private double _max_trail;
        /// <summary>
        /// This field is optional with default 0.0, so a zero max_trail is omitted and reads back
        /// as zero.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"max_trail", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double max_trail
        {
            get { return _max_trail; }
            set { _max_trail = value; }
        }

        private uint _condition_absolute_volume;
        /// <summary>
        /// These condition members mirror those in SecondaryOrdersPayUp but use different tag
        /// numbers (5 to 7 here, 4 to 6 there). Copying between the two classes must go by property
        /// name, not by tag.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(default(uint))]
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"condition_absolute_volume", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint condition_absolute_volume
        {
            get { return _condition_absolute_volume; }
            set { _condition_absolute_volume = value; }
        }

        private double _condition_opposite_volume_ratio;
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"condition_opposite_volume_ratio", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double condition_opposite_volume_ratio
        {
            get { return _condition_opposite_volume_ratio; }
            set { _condition_opposite_volume_ratio = value; }
        }

        private double _condition_bba_volume_ratio;
        [global::System.ComponentModel.DefaultValue(default(double))]
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"condition_bba_volume_ratio", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double condition_bba_volume_ratio
        {
            get { return _condition_bba_volume_ratio; }
            set { _condition_bba_volume_ratio = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
