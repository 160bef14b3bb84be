/*
 * Wraps a COM list-like filter over strings, whose default can be recorded, tested and restored on
 * an empty filter, and which reports changes through two event interfaces.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), ClassInterface(ClassInterfaceType.None), Guid("F9A45B89-C5C4-49BD-A102-051E452BC9CE"), ComImport]
    public class CListLikeFilterStringsClass : ITC_ListLikeFilterContent, CListLikeFilterStrings, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// A managed string passed as Val is boxed into a VARIANT holding a BSTR before the COM
        /// object compares it with the default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();
        /// <summary>
        /// Passing true or false sets a flag on the COM object; the effect of that flag is decided
        /// on the COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAvoidDead([In] bool _val);
    }
}
