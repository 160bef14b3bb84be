/*
 * A dual COM interface with one integer value, TogglePause, read and written through explicit get
 * and set methods.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("D436CDA8-1FA8-4D0E-A9AD-A720BCDEEC12")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ATMTradingContext
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(3)]
		int get_TogglePause();

		/// <summary>
		/// Both methods share dispatch ID 3, forming one property; the setter takes the int by
		/// reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(3)]
		void set_TogglePause(
			[In] ref int _val);
	}
}
