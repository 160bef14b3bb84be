/*
 * A dual COM interface with a single parameterless Clear method on dispatch ID 1.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("F456A811-1D57-486E-8A5A-13BAB2086E1D")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_Clearable
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void Clear();
	}
}
