/*
 * A dual COM interface with four properties: ATMs as an object array, AttachedATM as a read-write
 * IDispatch object, and ATMStorage and TargetObject as read-only IUnknown objects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("FB658D9B-AC6D-4F19-BBFF-CCE73D4A34B7")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_AttachATMStrategyCommand
	{
		/// <summary>
		/// With no MarshalAs, the object array uses the default COM array marshaling, a SAFEARRAY
		/// of VARIANTs.
		/// </summary>
		[DispId(1)]
		object[] ATMs
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
		}

		/// <summary>
		/// AttachedATM is the only settable member, and the assigned object is passed across as an
		/// IDispatch pointer.
		/// </summary>
		[DispId(2)]
		object AttachedATM
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			[param: MarshalAs(UnmanagedType.IDispatch)]
			set;
		}

		[DispId(3)]
		object ATMStorage
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.IUnknown)]
			get;
		}

		[DispId(4)]
		object TargetObject
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.IUnknown)]
			get;
		}
	}
}
