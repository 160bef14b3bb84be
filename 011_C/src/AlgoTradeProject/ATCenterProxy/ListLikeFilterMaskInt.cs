/*
 * Wraps a COM list-like filter over integer mask values, sharing the default-value and dead-entry
 * controls of the other list-like filters and raising list and item change events.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("AD0333BC-D0A1-4CA0-9859-8DD3C798F7FB"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), ComImport]
    public class CListLikeFilterMaskIntClass : ITC_ListLikeFilterContent, CListLikeFilterMaskInt, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Val goes across as a VARIANT, and the COM object decides whether it matches the stored
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();
        /// <summary>
        /// The bool flags here and in SetAvoidDead are marshaled as VARIANT_BOOL, the COM default
        /// for Boolean parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAvoidDead([In] bool _val);
    }
}
