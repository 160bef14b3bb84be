/*
 * Pairs a required session info id with a repeated list of SessionSegment messages. Each segment
 * is a nested message carrying its own schedules, trading days and holidays.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SessionInformationReport")]
	public class SessionInformationReport : IExtensible
	{
		private int _session_info_id;
		[ProtoMember(1, IsRequired = true, Name=@"session_info_id", DataFormat = DataFormat.ZigZag)]
		public int session_info_id
		{
			get { return _session_info_id;}
			set { _session_info_id = value;}
		}
		
		/// <summary>
		/// Readonly and getter-only. protobuf-net adds each decoded segment here in wire order, and
		/// an empty list writes nothing.
		/// </summary>
		private readonly List<SessionSegment> _session_segment = new List<SessionSegment>();
		[ProtoMember(2, Name=@"session_segment", DataFormat = DataFormat.Default)]
		public List<SessionSegment> session_segment
		{
			get { return _session_segment; }
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
