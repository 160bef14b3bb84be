/*
 * A dual COM interface of four read-only properties: the IsReal and HaveContent flags, an
 * MTPA_SOrder3 value and an ITC_OrderItemEx interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("93084CFE-1E54-40C3-9680-993CCA5805E3")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ATM_Level2
	{
		[DispId(1)]
		bool IsReal
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
		}

		[DispId(2)]
		MTPA_SOrder3 PotentialOrder
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
		}

		/// <summary>
		/// RealOrder is marshaled as an interface pointer, while PotentialOrder arrives as a value.
		/// </summary>
		[DispId(3)]
		ITC_OrderItemEx RealOrder
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(4)]
		bool HaveContent
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			get;
		}
	}
}
