/*
 * A dual COM interface with two parameterless methods, Apply and ApplySync. Late-bound callers
 * must use their exact dispatch IDs, 10 and 12.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("BDDEE1B6-19C7-400F-B3EB-5DF1D2EA3F8F")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_AlertListFilter
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		void Apply();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		void ApplySync();
	}
}
