/*
 * Holds one holiday as a required long date value and a required name string. Both are always
 * written.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SessionHoliday")]
	public class SessionHoliday : IExtensible
	{
		private long _holiday_date;
		/// <summary>
		/// ZigZag-encoded, so a negative value still takes few bytes. The unit of the value is not
		/// fixed by this class.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name=@"holiday_date", DataFormat = DataFormat.ZigZag)]
		public long holiday_date
		{
			get { return _holiday_date;}
			set { _holiday_date = value;}
		}
		private string _holiday_name;
		[ProtoMember(2, IsRequired = true, Name=@"holiday_name", DataFormat = DataFormat.Default)]
		public string holiday_name
		{
			get { return _holiday_name;}
			set { _holiday_name = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
