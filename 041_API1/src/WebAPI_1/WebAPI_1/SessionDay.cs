/*
 * Describes one session day pattern: a repeated list of DayOfWeek values and four optional signed
 * long offsets. Each offset defaults to zero and is left off the wire when it is zero, so a reader
 * sees zero for any offset that was not sent. The offsets are ZigZag-encoded, so negative values
 * stay compact.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SessionDay")]
	public class SessionDay : IExtensible
	{
		
		/// <summary>
		/// Each element is written with its own tag 1 key under FixedSize. The list only grows on
		/// read, so reading into an object that already holds days adds to them.
		/// </summary>
		private readonly List<DayOfWeek> _day_of_week = new List<DayOfWeek>();
		[ProtoMember(1, Name=@"day_of_week", DataFormat = DataFormat.FixedSize)]
		public List<DayOfWeek> day_of_week
		{
			get { return _day_of_week; }
		}
		/// <summary>
		/// A negative offset such as -60 is ZigZag-encoded as 119, a one-byte varint. The
		/// initializer must stay equal to the DefaultValue of zero so that an omitted offset reads
		/// back unchanged.
		/// </summary>
		private long _pre_open_offset = default(long);
		[ProtoMember(2, IsRequired = false, Name=@"pre_open_offset", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long pre_open_offset
		{
			get { return _pre_open_offset;}
			set { _pre_open_offset = value;}
		}
		private long _open_offset = default(long);
		[ProtoMember(3, IsRequired = false, Name=@"open_offset", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long open_offset
		{
			get { return _open_offset;}
			set { _open_offset = value;}
		}
		private long _close_offset = default(long);
		/// <summary>
		/// A close offset of zero is not distinguishable on the wire from one that was never set.
		/// </summary>
		[ProtoMember(4, IsRequired = false, Name=@"close_offset", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long close_offset
		{
			get { return _close_offset;}
			set { _close_offset = value;}
		}
		private long _post_close_offset = default(long);
		[ProtoMember(5, IsRequired = false, Name=@"post_close_offset", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long post_close_offset
		{
			get { return _post_close_offset;}
			set { _post_close_offset = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
