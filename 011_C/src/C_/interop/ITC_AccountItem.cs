/*
 * A dual COM interface of thirteen read-only account properties. Profile, AccountName and Currency
 * arrive as BSTRs converted to .NET strings. Balance, Equity, OpenPL, Margin, MarginAsPrcnt,
 * AvailableToTrade, ExtAttributes and LastUpdate arrive as VARIANTs boxed in object, so their
 * runtime type must be checked before casting. BalanceInPrcnt and EquityInPrcnt are plain flags.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("8D52ADAC-7086-45F7-AD73-E6A435330A8C")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_AccountItem
	{
		[DispId(1)]
		string Profile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(2)]
		string AccountName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// UnmanagedType.Struct on an object return marks a VARIANT. An empty VARIANT comes back as
		/// null, so test for null before unboxing.
		/// </summary>
		[DispId(3)]
		object Balance
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(4)]
		object Equity
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(5)]
		object OpenPL
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		/// <summary>
		/// On a COM interface a plain bool is marshaled as VARIANT_BOOL by default.
		/// </summary>
		[DispId(6)]
		bool BalanceInPrcnt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			get;
		}

		[DispId(7)]
		bool EquityInPrcnt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			get;
		}

		[DispId(8)]
		object Margin
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(9)]
		object MarginAsPrcnt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(10)]
		object AvailableToTrade
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(10)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		/// <summary>
		/// ExtAttributes is also a VARIANT, so the COM side decides what type it holds.
		/// </summary>
		[DispId(11)]
		object ExtAttributes
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(11)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(12)]
		string Currency
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// LastUpdate is a VARIANT rather than a DateTime, so whatever it holds arrives boxed and
		/// must be unboxed by the caller.
		/// </summary>
		[DispId(13)]
		object LastUpdate
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(13)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}
	}
}
