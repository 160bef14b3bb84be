#pragma warning disable 1591, 0612, 3021
namespace WebAPI_1
{

	/// <summary>
	/// Only tag numbers identify fields on the wire. A property can be renamed freely, but changing
	/// a ProtoMember number breaks compatibility with data already written and with peers that use
	/// the old numbering.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"OrderStatus")]
	public class OrderStatus : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// protobuf-net creates the instance through this parameterless constructor before it reads
		/// any field. The field initializers below are therefore the values a member keeps when its
		/// tag is absent from the input.
		/// </summary>
		public OrderStatus() {}
		
		/// <summary>
		/// The list is read-only with no setter, so the deserializer appends each incoming element
		/// to this same instance. Reading into an already populated object adds to its contents
		/// rather than replacing them. With no IsPacked setting, each uint is written as its own
		/// tag-1 varint entry.
		/// </summary>
		private readonly global::System.Collections.Generic.List<uint> _subscription_id = new global::System.Collections.Generic.List<uint>();
		[global::ProtoBuf.ProtoMember(1, Name = @"subscription_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public global::System.Collections.Generic.List<uint> subscription_id
		{
			get { return _subscription_id; }
		}
  
		/// <summary>
		/// This field is optional with DefaultValue false, so false is never written and a reader
		/// cannot tell false from absent. Only true appears on the wire.
		/// </summary>
		private bool _is_snapshot;
		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"is_snapshot", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(default(bool))]
		public bool is_snapshot
		{
			get { return _is_snapshot; }
			set { _is_snapshot = value; }
		}
		/// <summary>
		/// IsRequired members are written even when they hold zero. TwosComplement on a uint is a
		/// plain varint: 5 takes one byte and 300 takes two.
		/// </summary>
		private uint _status;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint status
		{
			get { return _status; }
			set { _status = value; }
		}
		private string _order_id;
		[global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string order_id
		{
			get { return _order_id; }
			set { _order_id = value; }
		}
		private string _chain_order_id;
		[global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"chain_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string chain_order_id
		{
			get { return _chain_order_id; }
			set { _chain_order_id = value; }
		}
		/// <summary>
		/// The initializer matches DefaultValue(""), so an empty value is skipped on write. A
		/// message without tag 6 leaves this field empty rather than null, unlike order_id and
		/// chain_order_id, which have no initializer and stay null until set.
		/// </summary>
		private string _exec_order_id = "";
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"exec_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string exec_order_id
		{
			get { return _exec_order_id; }
			set { _exec_order_id = value; }
		}
		/// <summary>
		/// ZigZag maps signed values to small unsigned ones (0→0, -1→1, 1→2, -2→3), so small
		/// negatives take one byte instead of the ten a plain varint needs. This Obsolete long and
		/// the Timestamp at tag 24 are independent fields, and nothing here converts one into the
		/// other.
		/// </summary>
		private long _status_utc_time;
		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"status_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
		public long status_utc_time
		{
			get { return _status_utc_time; }
			set { _status_utc_time = value; }
		}
    	/// <summary>
    	/// Tag 24 sits next to the long at tag 7 rather than in numeric order. The serializer
    	/// orders by tag, so the placement only groups related members.
    	/// </summary>
    	private google.protobuf.Timestamp _status_utc_timestamp;
		[global::ProtoBuf.ProtoMember(24, IsRequired = true, Name = @"status_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public google.protobuf.Timestamp status_utc_timestamp
		{
			get { return _status_utc_timestamp; }
			set { _status_utc_timestamp = value; }
		}
		private long _submission_utc_time;
		[global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"submission_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		[global::System.Obsolete]
		public long submission_utc_time
		{
			get { return _submission_utc_time; }
			set { _submission_utc_time = value; }
		}
    	private google.protobuf.Timestamp _submission_utc_timestamp;
		[global::ProtoBuf.ProtoMember(25, IsRequired = true, Name = @"submission_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public google.protobuf.Timestamp submission_utc_timestamp
		{
			get { return _submission_utc_timestamp; }
			set { _submission_utc_timestamp = value; }
		}
		private uint _fill_qty;
		[global::ProtoBuf.ProtoMember(9, IsRequired = true, Name = @"fill_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint fill_qty
		{
			get { return _fill_qty; }
			set { _fill_qty = value; }
		}
		private uint _fill_cnt;
		[global::ProtoBuf.ProtoMember(10, IsRequired = true, Name = @"fill_cnt", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint fill_cnt
		{
			get { return _fill_cnt; }
			set { _fill_cnt = value; }
		}
		/// <summary>
		/// Tag 11 carries a ZigZag long, while tag 27 below carries a double. They are stored
		/// separately, and nothing in this class keeps them consistent.
		/// </summary>
		private long _avg_fill_price;
		[global::ProtoBuf.ProtoMember(11, IsRequired = true, Name = @"avg_fill_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long avg_fill_price
		{
			get { return _avg_fill_price; }
			set { _avg_fill_price = value; }
		}
		private double _avg_fill_price_correct;
		[global::ProtoBuf.ProtoMember(27, IsRequired = true, Name = @"avg_fill_price_correct", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double avg_fill_price_correct
		{
			get { return _avg_fill_price_correct; }
			set { _avg_fill_price_correct = value; }
		}
		private long _active_at_utc_time;
		[global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"active_at_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		[global::System.Obsolete]
		public long active_at_utc_time
		{
			get { return _active_at_utc_time; }
			set { _active_at_utc_time = value; }
		}
    	/// <summary>
    	/// Unlike the required status and submission timestamps, this one is optional with
    	/// DefaultValue null, so a null reference is simply omitted.
    	/// </summary>
    	private google.protobuf.Timestamp _active_at_utc_timestamp;
		[global::ProtoBuf.ProtoMember(26, IsRequired = false, Name = @"active_at_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public google.protobuf.Timestamp active_at_utc_timestamp
		{
			get { return _active_at_utc_timestamp; }
			set { _active_at_utc_timestamp = value; }
		}
		private uint _remaining_qty;
		[global::ProtoBuf.ProtoMember(13, IsRequired = true, Name = @"remaining_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint remaining_qty
		{
			get { return _remaining_qty; }
			set { _remaining_qty = value; }
		}
		private Order _order;
		[global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"order", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public Order order
		{
			get { return _order; }
			set { _order = value; }
		}
		/// <summary>
		/// Each TransactionStatus is written as its own length-delimited tag-15 entry, and list
		/// order is preserved on read.
		/// </summary>
		private readonly global::System.Collections.Generic.List<TransactionStatus> _transaction_status = new global::System.Collections.Generic.List<TransactionStatus>();
		[global::ProtoBuf.ProtoMember(15, Name = @"transaction_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<TransactionStatus> transaction_status
		{
			get { return _transaction_status; }
		}

		private string _entered_by_user;
		[global::ProtoBuf.ProtoMember(16, IsRequired = true, Name = @"entered_by_user", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string entered_by_user
		{
			get { return _entered_by_user; }
			set { _entered_by_user = value; }
		}
		/// <summary>
		/// This date is required, so zero is still sent. last_statement_date below is optional and
		/// is omitted at zero.
		/// </summary>
		private long _first_statement_date;
		[global::ProtoBuf.ProtoMember(17, IsRequired = true, Name = @"first_statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public long first_statement_date
		{
			get { return _first_statement_date; }
			set { _first_statement_date = value; }
		}
		private long _last_statement_date;
		[global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = @"last_statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long last_statement_date
		{
			get { return _last_statement_date; }
			set { _last_statement_date = value; }
		}
		private readonly global::System.Collections.Generic.List<ContractMetadata> _contract_metadata = new global::System.Collections.Generic.List<ContractMetadata>();
		[global::ProtoBuf.ProtoMember(19, Name = @"contract_metadata", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<ContractMetadata> contract_metadata
		{
			get { return _contract_metadata; }
		}

		/// <summary>
		/// account_id is a signed int with ZigZag encoding. For example, -3 is written as 5 and
		/// fits in one byte.
		/// </summary>
		private int _account_id;
		[global::ProtoBuf.ProtoMember(20, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
		public int account_id
		{
			get { return _account_id; }
			set { _account_id = value; }
		}
		private CompoundOrderStructure _compound_order_structure = null;
		[global::ProtoBuf.ProtoMember(21, IsRequired = false, Name = @"compound_order_structure", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public CompoundOrderStructure compound_order_structure
		{
			get { return _compound_order_structure; }
			set { _compound_order_structure = value; }
		}
		private uint _hang_count;
		[global::ProtoBuf.ProtoMember(22, IsRequired = false, Name = @"hang_count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[global::System.ComponentModel.DefaultValue(default(uint))]
		public uint hang_count
		{
			get { return _hang_count; }
			set { _hang_count = value; }
		}
		private SyntheticStrategyProperties _strategy_properties;
		[global::ProtoBuf.ProtoMember(23, IsRequired = false, Name = @"strategy_properties", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public SyntheticStrategyProperties strategy_properties
		{
			get { return _strategy_properties; }
			set { _strategy_properties = value; }
		}
		/// <summary>
		/// This object stores fields whose tags the contract doesn't declare. GetExtensionObject
		/// with createIfMissing false may return null; with true, it allocates the store on first
		/// use.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
#pragma warning restore 1591, 0612, 3021
