/*
 * An IUnknown-only COM callback interface whose OnDataChanged receives, through its vtable slot,
 * an ETM_ChangeTypeOfEvent value and two integers named from and to.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation)]
	[Guid("67ACBEFA-C1DB-4A48-ACC7-CFC785EFF8FC")]
	[ComImport]
	public interface ITC_ListItemsChanged
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnDataChanged(
			[In] ETM_ChangeTypeOfEvent kind_of_changes, 
			[In] int from, 
			[In] int to);
	}
}
