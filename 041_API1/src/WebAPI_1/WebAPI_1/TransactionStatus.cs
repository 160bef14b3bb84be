/*
 * Declares the protobuf-net contract for one transaction on an order, which OrderStatus carries as
 * a repeated nested message at its tag 15. It holds four required identity fields, many optional
 * scalars (most of them in prev_/current pairs), and nested Trade, StrategyLegFill and
 * SyntheticHang messages. Every optional member starts at the value its DefaultValue attribute
 * names. A freshly created instance therefore serializes to just the required fields plus any
 * non-empty lists, and a reader leaves absent fields at those same defaults. Tags 38–49 are
 * interleaved with the lower numbers in declaration order, but the wire layout is fixed by tag,
 * not by placement.
 */
#pragma warning disable 1591, 0612, 3021
namespace WebAPI_1
{

	/// <summary>
	/// Tag numbers here form their own numbering space, separate from OrderStatus. Tag 24 here and
	/// tag 24 there are unrelated fields.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"TransactionStatus")]
	public class TransactionStatus : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// The serializer builds instances through this constructor, then overwrites only the
		/// fields present in the input.
		/// </summary>
		public TransactionStatus() {}
		
		/// <summary>
		/// status, trans_id, cl_order_id and trans_utc_timestamp are the only IsRequired members,
		/// so they are written even when zero. Every other scalar is skipped on write whenever it
		/// equals its DefaultValue.
		/// </summary>
		private uint _status;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint status
		{
			get { return _status; }
			set { _status = value; }
		}
		/// <summary>
		/// A ulong with TwosComplement is an unsigned varint. Ids up to 127 take one byte, and the
		/// full 64-bit range takes up to ten.
		/// </summary>
		private ulong _trans_id;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"trans_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public ulong trans_id
		{
			get { return _trans_id; }
			set { _trans_id = value; }
		}
		/// <summary>
		/// This Obsolete ZigZag long and the required Timestamp at tag 40 are separate fields.
		/// Setting one does not change the other.
		/// </summary>
		private long _trans_utc_time;
		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"trans_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.Obsolete]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long trans_utc_time
		{
			get { return _trans_utc_time; }
			set { _trans_utc_time = value; }
		}
    	private google.protobuf.Timestamp _trans_utc_timestamp;
		[global::ProtoBuf.ProtoMember(40, IsRequired = true, Name = @"trans_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public google.protobuf.Timestamp trans_utc_timestamp
		{
			get { return _trans_utc_timestamp; }
			set { _trans_utc_timestamp = value; }
		}
		/// <summary>
		/// Zero is both the default and the skipped value. After a round trip, a reference of 0
		/// reads back the same as no reference at all.
		/// </summary>
		private ulong _ref_trans_id = default(ulong);
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"ref_trans_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(ulong))]
		public ulong ref_trans_id
		{
			get { return _ref_trans_id; }
			set { _ref_trans_id = value; }
		}
		/// <summary>
		/// The optional strings start as empty, matching DefaultValue(""). They are not null after
		/// construction, or after reading a message that lacks them, unless null is assigned.
		/// </summary>
		private string _orig_cl_order_id = "";
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string orig_cl_order_id
		{
			get { return _orig_cl_order_id; }
			set { _orig_cl_order_id = value; }
		}
		/// <summary>
		/// cl_order_id has no initializer, so unlike the optional strings it stays null until it is
		/// set or read from the wire.
		/// </summary>
		private string _cl_order_id;
		[global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string cl_order_id
		{
			get { return _cl_order_id; }
			set { _cl_order_id = value; }
		}
		/// <summary>
		/// Both fill fields default to zero, so a transaction without a fill writes neither of
		/// them.
		/// </summary>
		private uint _fill_qty = default(uint);
		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"fill_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint fill_qty
		{
			get { return _fill_qty; }
			set { _fill_qty = value; }
		}
		/// <summary>
		/// This price is signed and ZigZag-encoded. A value of -250 is written as 499 and fits in
		/// two bytes rather than ten.
		/// </summary>
		private long _fill_price = default(long);
		[global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"fill_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long fill_price
		{
			get { return _fill_price; }
			set { _fill_price = value; }
		}
		/// <summary>
		/// Each Trade is a length-delimited tag-9 entry. The read-only list is appended to during
		/// deserialization, so reading twice into the same instance accumulates entries.
		/// </summary>
		private readonly global::System.Collections.Generic.List<Trade> _trade = new global::System.Collections.Generic.List<Trade>();
		[global::ProtoBuf.ProtoMember(9, Name = @"trade", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<Trade> trade
		{
			get { return _trade; }
		}
  
		/// <summary>
		/// Declared with tag 38 between tags 9 and 10. Like the trade list, it is appended to on
		/// read and writes nothing when empty.
		/// </summary>
		private readonly global::System.Collections.Generic.List<StrategyLegFill> _strategy_leg_fills = new global::System.Collections.Generic.List<StrategyLegFill>();
		[global::ProtoBuf.ProtoMember(38, Name = @"strategy_leg_fills", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<StrategyLegFill> strategy_leg_fills
		{
			get { return _strategy_leg_fills; }
		}
		/// <summary>
		/// This optional nested message is omitted when null. When present, it is written as one
		/// length-delimited tag-39 entry.
		/// </summary>
		private SyntheticHang _synthetic_hang;
		[global::ProtoBuf.ProtoMember(39, IsRequired = false, Name = @"synthetic_hang", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public SyntheticHang synthetic_hang
		{
			get { return _synthetic_hang; }
			set { _synthetic_hang = value; }
		}
  
		/// <summary>
		/// This starts a run of prev_/current pairs (tags 10–29). Each half has its own tag and a
		/// zero default, so either half can be sent without the other. A zero on either side cannot
		/// be told apart from absent.
		/// </summary>
		private uint _prev_order_qty = default(uint);
		[global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"prev_order_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint prev_order_qty
		{
			get { return _prev_order_qty; }
			set { _prev_order_qty = value; }
		}
		private uint _order_qty = default(uint);
		[global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"order_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint order_qty
		{
			get { return _order_qty; }
			set { _order_qty = value; }
		}
		/// <summary>
		/// Prices in this run are signed longs sent as ZigZag, while quantities, order types and
		/// durations are uints sent as plain varints. Changing a DataFormat changes the bytes and
		/// breaks peers reading the old encoding.
		/// </summary>
		private long _prev_limit_price = default(long);
		[global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"prev_limit_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long prev_limit_price
		{
			get { return _prev_limit_price; }
			set { _prev_limit_price = value; }
		}
		private long _limit_price = default(long);
		[global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"limit_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long limit_price
		{
			get { return _limit_price; }
			set { _limit_price = value; }
		}
		private long _prev_stop_price = default(long);
		[global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"prev_stop_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long prev_stop_price
		{
			get { return _prev_stop_price; }
			set { _prev_stop_price = value; }
		}
		private long _stop_price = default(long);
		[global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"stop_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long stop_price
		{
			get { return _stop_price; }
			set { _stop_price = value; }
		}
		private uint _prev_visible_qty = default(uint);
		[global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = @"prev_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint prev_visible_qty
		{
			get { return _prev_visible_qty; }
			set { _prev_visible_qty = value; }
		}
		private uint _visible_qty = default(uint);
		[global::ProtoBuf.ProtoMember(17, IsRequired = false, Name = @"visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint visible_qty
		{
			get { return _visible_qty; }
			set { _visible_qty = value; }
		}
		private uint _prev_min_visible_qty = default(uint);
		[global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = @"prev_min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint prev_min_visible_qty
		{
			get { return _prev_min_visible_qty; }
			set { _prev_min_visible_qty = value; }
		}
		private uint _min_visible_qty = default(uint);
		[global::ProtoBuf.ProtoMember(19, IsRequired = false, Name = @"min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint min_visible_qty
		{
			get { return _min_visible_qty; }
			set { _min_visible_qty = value; }
		}
		/// <summary>
		/// prev_fill_qty and prev_fill_price form a pair with the fill_qty and fill_price fields at
		/// tags 7 and 8. Their tags (20 and 21) are not adjacent to those.
		/// </summary>
		private uint _prev_fill_qty = default(uint);
		[global::ProtoBuf.ProtoMember(20, IsRequired = false, Name = @"prev_fill_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint prev_fill_qty
		{
			get { return _prev_fill_qty; }
			set { _prev_fill_qty = value; }
		}
		private long _prev_fill_price = default(long);
		[global::ProtoBuf.ProtoMember(21, IsRequired = false, Name = @"prev_fill_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long prev_fill_price
		{
			get { return _prev_fill_price; }
			set { _prev_fill_price = value; }
		}
		private uint _prev_order_type = default(uint);
		[global::ProtoBuf.ProtoMember(22, IsRequired = false, Name = @"prev_order_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint prev_order_type
		{
			get { return _prev_order_type; }
			set { _prev_order_type = value; }
		}
		private uint _order_type = default(uint);
		[global::ProtoBuf.ProtoMember(23, IsRequired = false, Name = @"order_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint order_type
		{
			get { return _order_type; }
			set { _order_type = value; }
		}
		/// <summary>
		/// Both instruction lists are unpacked repeated uints: each value is written as its own
		/// tag-24 or tag-25 varint. An empty list writes nothing, so empty and absent read back the
		/// same.
		/// </summary>
		private readonly global::System.Collections.Generic.List<uint> _prev_exec_instruction = new global::System.Collections.Generic.List<uint>();
		[global::ProtoBuf.ProtoMember(24, Name = @"prev_exec_instruction", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public global::System.Collections.Generic.List<uint> prev_exec_instruction
		{
			get { return _prev_exec_instruction; }
		}

		private readonly global::System.Collections.Generic.List<uint> _exec_instruction = new global::System.Collections.Generic.List<uint>();
		[global::ProtoBuf.ProtoMember(25, Name = @"exec_instruction", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public global::System.Collections.Generic.List<uint> exec_instruction
		{
			get { return _exec_instruction; }
		}

		private uint _prev_duration = default(uint);
		[global::ProtoBuf.ProtoMember(26, IsRequired = false, Name = @"prev_duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint prev_duration
		{
			get { return _prev_duration; }
			set { _prev_duration = value; }
		}
		private uint _duration = default(uint);
		[global::ProtoBuf.ProtoMember(27, IsRequired = false, Name = @"duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint duration
		{
			get { return _duration; }
			set { _duration = value; }
		}
		/// <summary>
		/// The good-thru dates are ZigZag longs defaulting to zero, so a zero date is not sent.
		/// </summary>
		private long _prev_good_thru_date = default(long);
		[global::ProtoBuf.ProtoMember(28, IsRequired = false, Name = @"prev_good_thru_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long prev_good_thru_date
		{
			get { return _prev_good_thru_date; }
			set { _prev_good_thru_date = value; }
		}
		private long _good_thru_date = default(long);
		[global::ProtoBuf.ProtoMember(29, IsRequired = false, Name = @"good_thru_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long good_thru_date
		{
			get { return _good_thru_date; }
			set { _good_thru_date = value; }
		}
		/// <summary>
		/// reject_code, like the other optional uints, is skipped at zero. A reader sees 0 whether
		/// or not the sender set it.
		/// </summary>
		private uint _reject_code = default(uint);
		[global::ProtoBuf.ProtoMember(30, IsRequired = false, Name = @"reject_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint reject_code
		{
			get { return _reject_code; }
			set { _reject_code = value; }
		}
		private string _fill_counterparty = "";
		[global::ProtoBuf.ProtoMember(31, IsRequired = false, Name = @"fill_counterparty", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string fill_counterparty
		{
			get { return _fill_counterparty; }
			set { _fill_counterparty = value; }
		}
		private string _route_cl_order_id = "";
		[global::ProtoBuf.ProtoMember(32, IsRequired = false, Name = @"route_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string route_cl_order_id
		{
			get { return _route_cl_order_id; }
			set { _route_cl_order_id = value; }
		}
		private string _text_message = "";
		[global::ProtoBuf.ProtoMember(33, IsRequired = false, Name = @"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string text_message
		{
			get { return _text_message; }
			set { _text_message = value; }
		}

		/// <summary>
		/// The Obsolete longs at tags 34 and 35 are each followed by a Timestamp counterpart at
		/// tags 41 and 42. These are set independently, and nothing here converts between them.
		/// </summary>
		private long _prev_good_thru_utc_time;
        [global::ProtoBuf.ProtoMember(34, IsRequired = false, Name = @"prev_good_thru_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
		public long prev_good_thru_utc_time
		{
			get { return _prev_good_thru_utc_time; }
			set { _prev_good_thru_utc_time = value; }
		}
    	/// <summary>
    	/// This Timestamp is optional with DefaultValue null, unlike the required
    	/// trans_utc_timestamp, so a null here is left out of the message.
    	/// </summary>
    	private google.protobuf.Timestamp _prev_good_thru_utc_timestamp;
		[global::ProtoBuf.ProtoMember(41, IsRequired = false, Name = @"prev_good_thru_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public google.protobuf.Timestamp prev_good_thru_utc_timestamp
		{
			get { return _prev_good_thru_utc_timestamp; }
			set { _prev_good_thru_utc_timestamp = value; }
		}
		private long _good_thru_utc_time;
		[global::ProtoBuf.ProtoMember(35, IsRequired = false, Name = @"good_thru_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
		public long good_thru_utc_time
		{
			get { return _good_thru_utc_time; }
			set { _good_thru_utc_time = value; }
		}
    	private google.protobuf.Timestamp _good_thru_utc_timestamp;
		[global::ProtoBuf.ProtoMember(42, IsRequired = false, Name = @"good_thru_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public google.protobuf.Timestamp good_thru_utc_timestamp
		{
			get { return _good_thru_utc_timestamp; }
			set { _good_thru_utc_timestamp = value; }
		}
		/// <summary>
		/// The two regulatory algorithm ids are plain uint varints defaulting to zero, so an id of
		/// 0 is never written.
		/// </summary>
		private uint _client_regulatory_algorithm_id = default(uint);
		[global::ProtoBuf.ProtoMember(36, IsRequired = false, Name = @"client_regulatory_algorithm_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint client_regulatory_algorithm_id
		{
			get { return _client_regulatory_algorithm_id; }
			set { _client_regulatory_algorithm_id = value; }
		}
		private uint _effective_regulatory_algorithm_id = default(uint);
		[global::ProtoBuf.ProtoMember(37, IsRequired = false, Name = @"effective_regulatory_algorithm_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint effective_regulatory_algorithm_id
		{
			get { return _effective_regulatory_algorithm_id; }
			set { _effective_regulatory_algorithm_id = value; }
		}
		/// <summary>
		/// Tags 43–47 pair each algorithm id string with a uint type. The string and its type are
		/// separate fields, so either can be sent without the other.
		/// </summary>
		private string _mifid_algorithm_id = "";
		[global::ProtoBuf.ProtoMember(43, IsRequired = false, Name = @"mifid_algorithm_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string mifid_algorithm_id
		{
			get { return _mifid_algorithm_id; }
			set { _mifid_algorithm_id = value; }
		}
		private uint _mifid_algorithm_id_type = default(uint);
		[global::ProtoBuf.ProtoMember(44, IsRequired = false, Name = @"mifid_algorithm_id_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint mifid_algorithm_id_type
		{
			get { return _mifid_algorithm_id_type; }
			set { _mifid_algorithm_id_type = value; }
		}
		private string _mifid_applied_algorithm_id = "";
		[global::ProtoBuf.ProtoMember(45, IsRequired = false, Name = @"mifid_applied_algorithm_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string mifid_applied_algorithm_id
		{
			get { return _mifid_applied_algorithm_id; }
			set { _mifid_applied_algorithm_id = value; }
		}
		private uint _mifid_applied_algorithm_id_type = default(uint);
		[global::ProtoBuf.ProtoMember(46, IsRequired = false, Name = @"mifid_applied_algorithm_id_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint mifid_applied_algorithm_id_type
		{
			get { return _mifid_applied_algorithm_id_type; }
			set { _mifid_applied_algorithm_id_type = value; }
		}
		private string _mifid_execution_decision = "";
		[global::ProtoBuf.ProtoMember(47, IsRequired = false, Name = @"mifid_execution_decision", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string mifid_execution_decision
		{
			get { return _mifid_execution_decision; }
			set { _mifid_execution_decision = value; }
		}
		/// <summary>
		/// Tags 48 and 49 are the highest in this contract. Both are uints skipped at zero.
		/// </summary>
		private uint _open_close_effect = default(uint);
		[global::ProtoBuf.ProtoMember(48, IsRequired = false, Name = @"open_close_effect", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint open_close_effect
		{
			get { return _open_close_effect; }
			set { _open_close_effect = value; }
		}
		private uint _speculation_type = default(uint);
		[global::ProtoBuf.ProtoMember(49, IsRequired = false, Name = @"speculation_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint speculation_type
		{
			get { return _speculation_type; }
			set { _speculation_type = value; }
		}
		/// <summary>
		/// This object holds fields with undeclared tags, so they survive a read–write round trip.
		/// It is allocated only when GetExtensionObject is called with createIfMissing true.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
#pragma warning restore 1591, 0612, 3021
