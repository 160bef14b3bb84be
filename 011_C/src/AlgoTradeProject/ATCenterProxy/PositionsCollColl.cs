/*
 * Wraps a COM collection of open positions that can be filtered with the position list filter,
 * applied, cleared, and that raises list and item change events.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ClassInterfaceType.None means callers reach these members only through the interfaces this
    /// class implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComImport, ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0"), Guid("0F667142-D3D4-460F-90E8-63CF1E1124A1")]
    public class CPositionsCollClass : ITC_OpenPositionList, CPositionsColl, ITC_ListItemsChanged_Event, ITC_PositionListFilter, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Apply, ApplySync and Clear have no managed body; every call is forwarded to the COM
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
