/*
 * Wraps a COM list-like filter over accounts that keeps a default value, can restore it when the
 * filter is emptied and can skip dead entries, and that raises change events.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("EAA514E6-93F4-4679-92A1-73C4A760501D"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), ComImport]
    public class CListLikeFilterAccountsClass : ITC_ListLikeFilterContent, CListLikeFilterAccounts, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Val is marshaled as a VARIANT, so any boxed value the COM side accepts can be compared
        /// with the stored default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();
        /// <summary>
        /// The bool is marshaled in COM's default Boolean form, VARIANT_BOOL, with true sent as -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAvoidDead([In] bool _val);
    }
}
