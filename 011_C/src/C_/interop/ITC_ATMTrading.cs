/*
 * A dual COM interface with five methods that pass order and strategy objects to the COM side.
 * They place an MTPA_SOrder3 order or a strategy item, attach a strategy to an order or to a
 * position, and signal that a strategy was placed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("F5969644-E75A-4278-813F-E311793A8A7C")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ATMTrading
	{
		/// <summary>
		/// The runtime maps members to vtable slots in the order they are declared here, so
		/// reordering members breaks early-bound calls. The order is passed in as an MTPA_SOrder3
		/// value, not as an interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void PlaceOrder(
			[In] MTPA_SOrder3 _order);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void PlaceATM(
			[In][MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void AttachATM2Order(
			[In][MarshalAs(UnmanagedType.Interface)] ITC_OrderItem _order, 
			[In][MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void AttachATM2Position(
			[In][MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void OnATMPlaced(
			[In][MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);
	}
}
