/*
 * A dual COM interface with one parameterless Execute method. It can be called late-bound through
 * dispatch ID 3 or early-bound through its vtable slot.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("AED45ACC-7115-4D23-9D59-EF329E6D2842")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_Command
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void Execute();
	}
}
