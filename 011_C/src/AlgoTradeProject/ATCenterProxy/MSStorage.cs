/*
 * Wraps a COM store of ATM strategy items kept in numbered slots and grouped by strategy type.
 * Items are read with GetItems, built from an existing item as a pattern, then added, changed or
 * deleted; AddSync returns the stored item. The class also carries the data-change and
 * trading-data-change interfaces, whose On methods pass notifications such as additions, removals,
 * pauses and auto-apply changes to the COM object. Only the item-change source interface is
 * listed, so managed subscribers get item events but no list events here.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("01667794-4CCC-4EE7-8ADE-B954CBF64C70"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CATMSStorageClass : ITC_ATMStrategiesStorage, CATMSStorage, ITC_ItemsChanged_Event, ITS_DataChanged, ITC_ATMTradingDataChange
    {
        /// <summary>
        /// The result is marshaled from a SAFEARRAY of VARIANTs into an object array, so each
        /// element must be cast to the expected item interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern object[] GetItems([In] int _slot, [In] ETM_ATMStrategyType _type);
        /// <summary>
        /// CreateFrom returns a new item interface built from the given pattern; it is not stored
        /// until Add, AddSync or CreateFromAndAdd is used.
        /// </summary>
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ITC_ATMStrategyItem CreateFrom([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _pattern);
        /// <summary>
        /// Add, Change and Delete pass the item as a COM interface pointer and return nothing to
        /// the caller.
        /// </summary>
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Add([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Change([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
        [DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Delete([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
        /// <summary>
        /// CreateFromAndAdd combines CreateFrom and Add in one call, taking the target slot and a
        /// description string marshaled as a BSTR.
        /// </summary>
        [DispId(14), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateFromAndAdd([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _pattern, [In] int _slot, [In, MarshalAs(UnmanagedType.BStr)] string _desc);
        /// <summary>
        /// SetAutoApply takes the item and a flag marshaled as VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        public virtual extern void SetAutoApply([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _Item, [In] bool _val);
        /// <summary>
        /// DispId 0x10 is 16, continuing the sequence after SetAutoApply; unlike Add, AddSync hands
        /// back an item interface to the caller.
        /// </summary>
        [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ITC_ATMStrategyItem AddSync([In, MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
        /// <summary>
        /// OnAdded, OnRemoved and OnChanged take their data as a VARIANT, so the payload type is
        /// set by the sender.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAdded([In, MarshalAs(UnmanagedType.Struct)] object _data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnRemoved([In, MarshalAs(UnmanagedType.Struct)] object _data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnChanged([In, MarshalAs(UnmanagedType.Struct)] object _data);
        /// <summary>
        /// The paused state arrives as an int rather than a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnPaused([In] int _bPaused);
        /// <summary>
        /// The new defaults arrive as a VARIANT whose content is defined by the COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAutoAppliedAdd([In, MarshalAs(UnmanagedType.Struct)] object _new_defaults);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAutoAppliedRemoved([In, MarshalAs(UnmanagedType.Struct)] object _new_defaults);
        /// <summary>
        /// These three notifications each carry a single integer with the new value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnSymbolCategoryChanged([In] int _new_val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAACountChanged([In] int _new_val);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OnAAStateChanged([In] int _new_val);
    }
}
