/*
 * Describes a named schedule: a required name, repeated SessionDay and SessionHoliday lists, and
 * an optional is_primary flag that is left off the wire when false.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SessionSchedule")]
	public class SessionSchedule : IExtensible
	{
		private string _name;
		[ProtoMember(1, IsRequired = true, Name=@"name", DataFormat = DataFormat.Default)]
		public string name
		{
			get { return _name;}
			set { _name = value;}
		}
		
		/// <summary>
		/// Tag 2 can repeat on the wire. Every occurrence becomes one SessionDay appended to this
		/// list.
		/// </summary>
		private readonly List<SessionDay> _session_day = new List<SessionDay>();
		[ProtoMember(2, Name=@"session_day", DataFormat = DataFormat.Default)]
		public List<SessionDay> session_day
		{
			get { return _session_day; }
		}
		
		/// <summary>
		/// Holidays use tag 3 and stay separate from the day list. An empty list writes nothing.
		/// </summary>
		private readonly List<SessionHoliday> _session_holiday = new List<SessionHoliday>();
		[ProtoMember(3, Name=@"session_holiday", DataFormat = DataFormat.Default)]
		public List<SessionHoliday> session_holiday
		{
			get { return _session_holiday; }
		}
		/// <summary>
		/// The false initializer matches the DefaultValue, so a schedule without the flag reads
		/// back as not primary.
		/// </summary>
		private bool _is_primary = (bool)false;
		[global::System.ComponentModel.DefaultValue((bool)false)]
		[ProtoMember(4, IsRequired = false, Name=@"is_primary", DataFormat = DataFormat.Default)]
		public bool is_primary
		{
			get { return _is_primary;}
			set { _is_primary = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
