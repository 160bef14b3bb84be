/*
 * A dual COM interface of four read-only fields: Time as a VARIANT, Message and Source as BSTR
 * strings, and Price as a double.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("12A79A62-3B4A-467C-9C4B-1AB3E99F8889")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_AlertItem
	{
		/// <summary>
		/// Time comes back boxed in object, not as a DateTime, so check its type before casting.
		/// </summary>
		[DispId(1)]
		object Time
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(2)]
		string Message
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(3)]
		double Price
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
		}

		[DispId(4)]
		string Source
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
