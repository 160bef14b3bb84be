/*
 * Holds one balance row as a protobuf-net message: two int ids, a long date value, a currency
 * string and eight doubles. All twelve fields are required, so every one is written even when it
 * is zero. Each double uses FixedSize, protobuf's eight-byte encoding for doubles.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"Balance")]
	public class Balance : IExtensible
	{
		private int _id;
		/// <summary>
		/// ZigZag keeps small signed ids short: 0 becomes 0, -1 becomes 1 and 1 becomes 2 before
		/// varint encoding.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = DataFormat.ZigZag)]
		public int id
		{
			get { return _id;}
			set { _id = value;}
		}
		private int _account_id;
		[ProtoMember(2, IsRequired = true, Name=@"account_id", DataFormat = DataFormat.ZigZag)]
		public int account_id
		{
			get { return _account_id;}
			set { _account_id = value;}
		}
		private long _statement_date;
		[ProtoMember(3, IsRequired = true, Name=@"statement_date", DataFormat = DataFormat.ZigZag)]
		public long statement_date
		{
			get { return _statement_date;}
			set { _statement_date = value;}
		}
		private string _currency;
		[ProtoMember(4, IsRequired = true, Name=@"currency", DataFormat = DataFormat.Default)]
		public string currency
		{
			get { return _currency;}
			set { _currency = value;}
		}
		private double _balance;
		/// <summary>
		/// Each double goes out as a one-byte key plus eight raw bytes. For tag 5 the key is (5
		/// &lt;&lt; 3) | 1 = 41, so the field costs nine bytes whether the value is 0 or 1e9.
		/// </summary>
		[ProtoMember(5, IsRequired = true, Name=@"balance", DataFormat = DataFormat.FixedSize)]
		public double balance
		{
			get { return _balance;}
			set { _balance = value;}
		}
		private double _total_value;
		[ProtoMember(6, IsRequired = true, Name=@"total_value", DataFormat = DataFormat.FixedSize)]
		public double total_value
		{
			get { return _total_value;}
			set { _total_value = value;}
		}
		private double _ote;
		[ProtoMember(7, IsRequired = true, Name=@"ote", DataFormat = DataFormat.FixedSize)]
		public double ote
		{
			get { return _ote;}
			set { _ote = value;}
		}
		private double _upl;
		[ProtoMember(8, IsRequired = true, Name=@"upl", DataFormat = DataFormat.FixedSize)]
		public double upl
		{
			get { return _upl;}
			set { _upl = value;}
		}
		private double _mvo;
		[ProtoMember(9, IsRequired = true, Name=@"mvo", DataFormat = DataFormat.FixedSize)]
		public double mvo
		{
			get { return _mvo;}
			set { _mvo = value;}
		}
		private double _cash_excess;
		/// <summary>
		/// Tags 10 to 12 still fit a one-byte key: (10 &lt;&lt; 3) | 1 = 81, which is below 128.
		/// Tags above 15 would need two bytes.
		/// </summary>
		[ProtoMember(10, IsRequired = true, Name=@"cash_excess", DataFormat = DataFormat.FixedSize)]
		public double cash_excess
		{
			get { return _cash_excess;}
			set { _cash_excess = value;}
		}
		private double _collateral;
		[ProtoMember(11, IsRequired = true, Name=@"collateral", DataFormat = DataFormat.FixedSize)]
		public double collateral
		{
			get { return _collateral;}
			set { _collateral = value;}
		}
		private double _initial_margin;
		[ProtoMember(12, IsRequired = true, Name=@"initial_margin", DataFormat = DataFormat.FixedSize)]
		public double initial_margin
		{
			get { return _initial_margin;}
			set { _initial_margin = value;}
		}
		/// <summary>
		/// Keeps fields with unknown tags, so a message read and written again does not lose them.
		/// </summary>
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
