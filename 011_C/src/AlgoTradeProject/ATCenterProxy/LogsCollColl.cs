/*
 * Wraps a COM log collection whose entries are read by index, each field through its own accessor,
 * and which can be filtered, applied and cleared. A caller reads one entry either field by field
 * through the get_ accessors or whole through get_Item, and change events arrive through the two
 * COM source interfaces listed in the attributes.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("8D760946-FFD4-4BF6-8581-B74BDC67845E"), ClassInterface(ClassInterfaceType.None), ComImport, ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CLogsCollClass : ITC_LogList, CLogsColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_LogListFilter, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// SpecialName with the get_ prefix marks these members as property getters, and the DispId
        /// fixes the dispatch identifier used for late-bound calls.
        /// </summary>
        [SpecialName, MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Symbol([In] int index);
        /// <summary>
        /// Each accessor takes the entry index and asks the COM object for that one field; the COM
        /// object defines the valid range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4), SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Broker([In] int index);
        [DispId(5), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Message([In] int index);
        /// <summary>
        /// Category comes back as the ETM_MessageCategory enumeration instead of a string, so no
        /// BSTR marshaling is applied.
        /// </summary>
        [DispId(6), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ETM_MessageCategory get_Category([In] int index);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7), SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Source([In] int index);
        [DispId(8), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_BrokerSymbol([In] int index);
        /// <summary>
        /// get_Item returns the whole entry as an ITC_LogItem COM interface instead of one field at
        /// a time.
        /// </summary>
        [SpecialName, MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ITC_LogItem get_Item([In] int index);
        /// <summary>
        /// Clear, Apply and ApplySync are forwarded to the COM object without a managed body.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Apply();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ApplySync();
    }
}
