/*
 * An IUnknown-only COM callback interface whose OnItemChanged receives an ETM_ChangeTypeOfEvent
 * value and an array of objects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("9C96EB4B-399E-4695-8D1E-0A040AE98C60")]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface ITC_ItemsChanged
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnItemChanged(
			[In] ETM_ChangeTypeOfEvent kind_of_changes,
			[In] object[] _items);
	}
}
