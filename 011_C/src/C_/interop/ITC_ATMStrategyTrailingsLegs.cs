/*
 * Declares a dual COM interface that exposes a strategy leg's state through four read-only
 * properties: the IsActive and IsExecuted flags, a profit-target level typed ITC_ATM_Level and a
 * stop-loss level typed ITC_ATM_Level2.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("6D0B3D71-88E8-4BBD-900B-E7305BC65E43")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ATMStrategyTrailingsLegs
	{
		[DispId(1)]
		bool IsActive
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
		}

		[DispId(2)]
		bool IsExecuted
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
		}

		[DispId(3)]
		ITC_ATM_Level ProfitTargetLevel
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The stop loss uses ITC_ATM_Level2 and the profit target uses ITC_ATM_Level, so the two
		/// legs are read through different members.
		/// </summary>
		[DispId(4)]
		ITC_ATM_Level2 StopLossLevel
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
