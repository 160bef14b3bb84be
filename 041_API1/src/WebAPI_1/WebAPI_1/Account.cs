/*
 * Carries one account record as a protobuf-net message, and protobuf-net reads and writes it
 * through the public properties. Tags 1 to 4 are marked required, so they are written even when
 * they hold zero or their default. Tags 5 to 7 are optional, so a value equal to its default is
 * left off the wire. Fields with tags this class does not declare are kept in the extension
 * object, so they survive a read followed by a write.
 */
namespace WebAPI_1
{
	using System;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"Account")]
	public class Account : IExtensible
	{
		private int _account_id;
		/// <summary>
		/// ZigZag maps signed values to small unsigned varints: -1 is sent as 1 and 1 as 2, so a
		/// small negative id takes one byte rather than the ten a plain varint needs.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name=@"account_id", DataFormat = DataFormat.ZigZag)]
		public int account_id
		{
			get { return _account_id;}
			set { _account_id = value;}
		}
		private string _brokerage_account_id;
		[ProtoMember(2, IsRequired = true, Name=@"brokerage_account_id", DataFormat = DataFormat.Default)]
		public string brokerage_account_id
		{
			get { return _brokerage_account_id;}
			set { _brokerage_account_id = value;}
		}
		private string _name;
		[ProtoMember(3, IsRequired = true, Name=@"name", DataFormat = DataFormat.Default)]
		public string name
		{
			get { return _name;}
			set { _name = value;}
		}
		private long _last_statement_date;
		[ProtoMember(4, IsRequired = true, Name=@"last_statement_date", DataFormat = DataFormat.ZigZag)]
		public long last_statement_date
		{
			get { return _last_statement_date;}
			set { _last_statement_date = value;}
		}
		/// <summary>
		/// The initializer has to match the DefaultValue below. A false value is not written, and
		/// when the field is absent on read the property keeps this initial value.
		/// </summary>
		private bool _is_view_only = (bool)false;
		[global::System.ComponentModel.DefaultValue((bool)false)]
		[ProtoMember(5, IsRequired = false, Name=@"is_view_only", DataFormat = DataFormat.Default)]
		public bool is_view_only
		{
			get { return _is_view_only;}
			set { _is_view_only = value;}
		}
		private bool _is_unauthorized = (bool)false;
		[ProtoMember(6, IsRequired = false, Name=@"is_unauthorized", DataFormat = DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue((bool)false)]
		public bool is_unauthorized
		{
			get { return _is_unauthorized;}
			set { _is_unauthorized = value;}
		}
		private long _account_cluster_id = default(long);
		[ProtoMember(7, IsRequired = false, Name=@"account_cluster_id", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long account_cluster_id
		{
			get { return _account_cluster_id;}
			set { _account_cluster_id = value;}
		}
		/// <summary>
		/// Stores fields whose tags are unknown here so that re-serializing writes them back.
		/// Extensible.GetExtensionObject creates it only when createIfMissing is true.
		/// </summary>
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
