/*
 * A dual COM interface of three read-only fields, each on its own dispatch ID: Symbol and
 * Resolution as BSTR strings and PriceScaleCode as an int.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("CD2CEBE6-2093-4699-96CB-3E814CE9B931")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_AlertItem2
	{
		[DispId(1)]
		string Symbol
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(2)]
		string Resolution
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// PriceScaleCode is returned as a raw int, with no conversion applied here.
		/// </summary>
		[DispId(3)]
		int PriceScaleCode
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
		}
	}
}
