/*
 * Describes one trading day rule: a repeated list of DayOfWeek values and an optional signed start
 * offset that is omitted when zero.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"TradingDay")]
	public class TradingDay : IExtensible
	{
		
		/// <summary>
		/// Each entry is written under tag 1 with FixedSize. Reading adds to this existing list
		/// rather than replacing it.
		/// </summary>
		private readonly List<DayOfWeek> _day_of_week = new List<DayOfWeek>();
		[ProtoMember(1, Name=@"day_of_week", DataFormat = DataFormat.FixedSize)]
		public List<DayOfWeek> day_of_week
		{
			get { return _day_of_week; }
		}
		/// <summary>
		/// ZigZag keeps negative offsets short: -1 becomes 1. The initializer must match the
		/// DefaultValue, since a zero offset is never sent.
		/// </summary>
		private long _start_offset = default(long);
		[ProtoMember(2, IsRequired = false, Name=@"start_offset", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long start_offset
		{
			get { return _start_offset;}
			set { _start_offset = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
