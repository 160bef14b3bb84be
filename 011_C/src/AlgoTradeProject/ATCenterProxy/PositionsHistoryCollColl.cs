/*
 * Wraps a COM collection of position history exposed through the same open-position list and
 * position filter interfaces as CPositionsCollClass, so code written against those interfaces can
 * take either collection.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The separate Guid makes new create a different COM object from the open-positions
    /// collection.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("CFEC8235-5BB2-45D8-AED6-DD25E925E05A"), ComImport, ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CPositionsHistoryCollClass : ITC_OpenPositionList, CPositionsHistoryColl, ITC_ListItemsChanged_Event, ITC_PositionListFilter, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Apply, ApplySync and Clear are forwarded to the COM object, which defines their effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
    }
}
