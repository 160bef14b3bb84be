/*
 * A dual COM interface with two read-write DateTime properties, FromV2 and ToV2, each a get/put
 * pair on one dispatch ID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("79CC5B59-9BDA-4169-B63F-9582DDA41307")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_DateIntervalFilter2
	{
		/// <summary>
		/// DateTime is marshaled as an OLE Automation DATE on this interface.
		/// </summary>
		[DispId(1)]
		DateTime FromV2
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
		DateTime ToV2
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			set;
		}
	}
}
