/*
 * Wraps a COM list-like filter over symbols that supports default handling and the skipping of
 * dead entries, and that raises list and item change events for managed subscribers.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid is the CLSID, so creating this class with new makes the runtime create the matching
    /// registered COM object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("F769CB2B-8F09-4237-979E-ED227FCA2D01"), ComImport, ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CListLikeFilterSymbolsClass : ITC_ListLikeFilterContent, CListLikeFilterSymbols, ITC_ListItemsChanged_Event, ITC_ListLikeFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// IsDefault returns the COM object's answer as a managed bool after marshaling Val as a
        /// VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsDefault([In, MarshalAs(UnmanagedType.Struct)] object Val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetCurrentAsDefault();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetEmptyFilter2Default([In] bool _val);
        /// <summary>
        /// SetAvoidDead sends a Boolean flag to the COM object; how dead entries are then treated
        /// is decided there.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetAvoidDead([In] bool _val);
    }
}
