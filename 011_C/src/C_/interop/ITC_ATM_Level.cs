/*
 * A dual COM interface for a level. It has a read-write offset, price and enabled flag, read-only
 * active, executed and action values, and a ConvertTo method taking an EATM_OffsetType.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("26679A70-CD89-4344-B844-1DB2F74DC595")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ATM_Level
	{
		/// <summary>
		/// Offset, Price and Enabled each pair a getter and a setter on one dispatch ID, making
		/// them COM get/put properties; the other three are get-only.
		/// </summary>
		[DispId(1)]
		ATM_Offset Offset
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			set;
		}

		/// <summary>
		/// Returns nothing, so no result comes back from the call itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void ConvertTo(
			[In] EATM_OffsetType Val);

		[DispId(3)]
		double Price
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In]
			set;
		}

		[DispId(4)]
		bool Enabled
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[param: In]
			set;
		}

		[DispId(5)]
		bool IsActive
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			get;
		}

		[DispId(6)]
		bool IsExecuted
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			get;
		}

		[DispId(7)]
		MTPA_OrdrActn Action
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			get;
		}
	}
}
