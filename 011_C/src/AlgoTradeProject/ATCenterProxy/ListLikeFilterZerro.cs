/*
 * Wraps a COM list-like filter with the same default-value and dead-entry members as the other
 * list-like filters, exposed through its own CListLikeFilterZerro interface.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Both event source interfaces are listed, so managed handlers for list changes and for item
    /// changes can attach to this filter.
    /// </summary>
    [ComImport, ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), ClassInterface(ClassInterfaceType.None), Guid("DA37BE16-70D5-45D2-8F0F-A00D33EA2D5D")]
    public class CListLikeFilterZerroClass : ITC_ListLikeFilterContent, CListLikeFilterZerro, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Val crosses as a VARIANT, so the value's boxed type matters for the comparison made on
        /// the COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();
        /// <summary>
        /// The Boolean parameter here and in SetAvoidDead is marshaled as VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAvoidDead([In] bool _val);
    }
}
