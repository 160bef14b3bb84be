/*
 * Wraps a COM collection of active ATM entries that can be filtered like a position list and
 * cleared, and that raises list and item change events.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComSourceInterfaces takes names separated by single nulls and ended by a double null, so
    /// managed sinks can subscribe to both change interfaces.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComImport, ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), Guid("9D3C1369-BCC4-478E-B9A7-757FE3A50714")]
    public class CActiveATMsCollClass : ITC_ActiveATMsList, CActiveATMsColl, ITC_ListItemsChanged_Event, ITC_PositionListFilter, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Apply, ApplySync and Clear have no managed body; each call is forwarded to the COM
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
    }
}
