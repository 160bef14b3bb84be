/*
 * Carries a required session info id and two optional long time bounds. The bounds default to zero
 * and are omitted when zero.
 */
namespace WebAPI_1
{
	using System;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SessionInformationRequest")]
	public class SessionInformationRequest : IExtensible
	{
		private int _session_info_id;
		[ProtoMember(1, IsRequired = true, Name=@"session_info_id", DataFormat = DataFormat.ZigZag)]
		public int session_info_id
		{
			get { return _session_info_id;}
			set { _session_info_id = value;}
		}
		/// <summary>
		/// Because a zero value is skipped on write, a receiver sees the same message whether the
		/// caller set 0 or never set this bound.
		/// </summary>
		private long _from_utc_time = default(long);
		[ProtoMember(2, IsRequired = false, Name=@"from_utc_time", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long from_utc_time
		{
			get { return _from_utc_time;}
			set { _from_utc_time = value;}
		}
		/// <summary>
		/// This initializer must stay equal to the DefaultValue of zero, or an omitted bound would
		/// read back as a different value.
		/// </summary>
		private long _to_utc_time = default(long);
		[global::System.ComponentModel.DefaultValue(default(long))]
		[ProtoMember(3, IsRequired = false, Name=@"to_utc_time", DataFormat = DataFormat.ZigZag)]
		public long to_utc_time
		{
			get { return _to_utc_time;}
			set { _to_utc_time = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
