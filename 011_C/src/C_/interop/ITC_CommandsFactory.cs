/*
 * A dual COM interface whose CreateCommand takes an ETM_Commands value and a VARIANT context and
 * returns a CmdBase interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("4B48F5DC-B7A1-46CB-BB02-9B5178596007")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_CommandsFactory
	{
		/// <summary>
		/// A null context is marshaled as an empty VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		CmdBase CreateCommand(
			[In] ETM_Commands _id,
			[In][MarshalAs(UnmanagedType.Struct)] object _context);
	}
}
