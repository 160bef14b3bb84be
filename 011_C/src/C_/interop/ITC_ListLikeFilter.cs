/*
 * A dual COM interface of four methods. IsDefault takes a VARIANT and returns a bool. The other
 * three return nothing: SetCurrentAsDefault takes no arguments, and ResetEmptyFilter2Default and
 * SetAvoidDead each take a bool.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ATCenterProxy.interop
{
	[Guid("C23D8EE3-25E9-4B72-BA4D-604E82F1CA77")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ListLikeFilter
	{
		/// <summary>
		/// The dispatch IDs are 2, 4, 5 and 6, skipping 1 and 3, and late-bound callers must use
		/// these exact values.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		bool IsDefault(
			[In][MarshalAs(UnmanagedType.Struct)] object Val);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void SetCurrentAsDefault();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void ResetEmptyFilter2Default(
			[In] bool _val);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void SetAvoidDead(
			[In] bool _val);
	}
}
