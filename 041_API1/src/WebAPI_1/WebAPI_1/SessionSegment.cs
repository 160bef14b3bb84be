/*
 * Represents one session segment: a required long id, an optional deleted flag, two optional time
 * bounds and three repeated lists of nested messages. Optional fields equal to their default
 * (false or zero) are not written. The lists are readonly, getter-only and filled in wire order,
 * so a segment is built by adding to them rather than assigning new ones.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SessionSegment")]
	public class SessionSegment : IExtensible
	{
		/// <summary>
		/// Required and ZigZag-encoded: always present on the wire, and compact for small negative
		/// ids.
		/// </summary>
		private long _session_segment_id;
		[ProtoMember(1, IsRequired = true, Name=@"session_segment_id", DataFormat = DataFormat.ZigZag)]
		public long session_segment_id
		{
			get { return _session_segment_id;}
			set { _session_segment_id = value;}
		}
		/// <summary>
		/// Omitted when false. A segment read without this field keeps the false initializer.
		/// </summary>
		private bool _deleted = (bool)false;
		[ProtoMember(2, IsRequired = false, Name=@"deleted", DataFormat = DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue((bool)false)]
		public bool deleted
		{
			get { return _deleted;}
			set { _deleted = value;}
		}
		/// <summary>
		/// The two time bounds default to zero and are skipped when zero, so an unset bound and a
		/// zero bound look the same to a reader.
		/// </summary>
		private long _from_utc_time = default(long);
		[ProtoMember(3, IsRequired = false, Name=@"from_utc_time", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long from_utc_time
		{
			get { return _from_utc_time;}
			set { _from_utc_time = value;}
		}
		private long _to_utc_time = default(long);
		[ProtoMember(4, IsRequired = false, Name=@"to_utc_time", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(long))]
		public long to_utc_time
		{
			get { return _to_utc_time;}
			set { _to_utc_time = value;}
		}
		
		/// <summary>
		/// Nested schedules, each with its own day and holiday lists. They are appended here on
		/// read.
		/// </summary>
		private readonly List<SessionSchedule> _session_schedule = new List<SessionSchedule>();
		[ProtoMember(5, Name=@"session_schedule", DataFormat = DataFormat.Default)]
		public List<SessionSchedule> session_schedule
		{
			get { return _session_schedule; }
		}
		
		private readonly List<TradingDay> _trading_day = new List<TradingDay>();
		[ProtoMember(6, Name=@"trading_day", DataFormat = DataFormat.Default)]
		public List<TradingDay> trading_day
		{
			get { return _trading_day; }
		}
		
		/// <summary>
		/// Uses the same SessionHoliday type as the schedule holidays but a separate tag, 7, so the
		/// two lists never mix.
		/// </summary>
		private readonly List<SessionHoliday> _daily_holiday = new List<SessionHoliday>();
		[ProtoMember(7, Name=@"daily_holiday", DataFormat = DataFormat.Default)]
		public List<SessionHoliday> daily_holiday
		{
			get { return _daily_holiday; }
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
