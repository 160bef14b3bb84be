/*
 * An IUnknown-only COM callback interface with one parameterless OnChange method. It is called
 * through its vtable slot rather than through IDispatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("F1C5A90E-F1A1-4460-9578-A24439CCCA68")]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface ITC_CommandChanged
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnChange();
	}
}
