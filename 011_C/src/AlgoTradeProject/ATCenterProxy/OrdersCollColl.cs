/*
 * Wraps a COM order collection that can be cleared, filtered and applied, and that reports list
 * and item changes to managed subscribers through two COM event interfaces.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Creating this class with new asks the runtime to create the registered COM object whose
    /// CLSID is this Guid.
    /// </summary>
    [Guid("48B1BC0D-7780-4145-94C3-5946F89C1755"), ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), ClassInterface(ClassInterfaceType.None), ComImport]
    public class COrdersCollClass : ITC_OrderList, COrdersColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_OrderListFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Clear, Apply and ApplySync are forwarded to the COM object, which decides what each one
        /// does.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();
    }
}
