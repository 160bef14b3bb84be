/*
 * Wraps a COM list-like filter over integer values, with a stored default that can be set from the
 * current state, tested, and restored when the filter is emptied.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), ClassInterface(ClassInterfaceType.None), ComImport, Guid("13D214A0-B15F-400E-9BFA-C27C5DB56487")]
    public class CListLikeFilterIntClass : ITC_ListLikeFilterContent, CListLikeFilterInt, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// The object argument crosses as a VARIANT, so the boxed integer or other value is passed
        /// to COM unchanged in type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);
        /// <summary>
        /// SetCurrentAsDefault takes no arguments, so the COM object uses its own current state as
        /// the new default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAvoidDead([In] bool _val);
    }
}
