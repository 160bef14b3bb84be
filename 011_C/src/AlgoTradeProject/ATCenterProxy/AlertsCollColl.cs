/*
 * Wraps a COM alert collection that can be cleared, filtered and applied, and that reports list
 * and item changes through two COM event interfaces.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ClassInterfaceType.None means no class interface is generated, so callers reach these
    /// members only through the implemented interfaces.
    /// </summary>
    [Guid("18237AB5-1B39-46F5-B196-6FC9A5875C95"), ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), ComImport, ClassInterface(ClassInterfaceType.None)]
    public class CAlertsCollClass : ITC_AlertList, CAlertsColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_AlertListFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Clear, Apply and ApplySync are forwarded to the COM object, which defines what each one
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
