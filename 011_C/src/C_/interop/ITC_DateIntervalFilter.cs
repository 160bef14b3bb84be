/*
 * A dual COM interface for a date filter. It has read-write integer from and to values, a set-only
 * indexer named Interval, and IntervalGMT, which returns two DateTimes through out parameters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("BAFDF9EB-C440-45DA-8F3F-C9A5182DFCC4")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_DateIntervalFilter
	{
		[DispId(1)]
		int from
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			set;
		}

		[DispId(2)]
		int to
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			set;
		}

		/// <summary>
		/// The indexer appears as Interval. Writing filter[a] = b sends a as _from and b as the
		/// assigned value to dispatch ID 3, and the value cannot be read back.
		/// </summary>
		[IndexerName("Interval")]
		[DispId(3)]
		DateTime this[[In] DateTime _from]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void IntervalGMT(
			out DateTime _from, 
			out DateTime _to);
	}
}
