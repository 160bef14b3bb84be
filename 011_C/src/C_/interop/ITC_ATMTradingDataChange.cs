/*
 * An IUnknown-only COM callback interface: calls go through vtable slots in declaration order,
 * never through IDispatch. Its five methods carry either a VARIANT payload or a new integer value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("0F06894D-CD94-4BA4-9012-A8483E22B620")]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface ITC_ATMTradingDataChange
	{
		/// <summary>
		/// UnmanagedType.Struct on an object parameter marshals it as a VARIANT, and the same
		/// applies to OnAutoAppliedRemoved.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAutoAppliedAdd(
			[In][MarshalAs(UnmanagedType.Struct)] object _new_defaults);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAutoAppliedRemoved(
			[In][MarshalAs(UnmanagedType.Struct)] object _new_defaults);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnSymbolCategoryChanged(
			[In] int _new_val);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAACountChanged(
			[In] int _new_val);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAAStateChanged(
			[In] int _new_val);
	}
}
