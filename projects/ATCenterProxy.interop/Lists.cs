// List, filter, notification and coclass interfaces of the platform core's ATCenterProxy type library (as tlbimp
// imports them). Their members are those the 011 coclass declarations implement: a coclass must implement every
// member of its interfaces, and the 011 declarations list no more (the trade-center lists and filters are reached by
// nothing else in this repository).
namespace ATCenterProxy.interop
{
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using IxteTo.GuidsDefinitions;

	[Guid(GUIDS._DEFINE_ITC_ItemContent_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ItemContent
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ListLikeFilterContent_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ListLikeFilterContent
	{
	}

	[Guid(GUIDS._DEFINE_ITC_AccountList_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_AccountList
	{
	}

	[Guid(GUIDS._DEFINE_ITC_OrderS_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_OrderList
	{
	}

	[Guid(GUIDS._DEFINE_ITC_OpenPositionS_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_OpenPositionList
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ActiveATMsList_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_ActiveATMsList
	{
	}

	[Guid(GUIDS._DEFINE_ITC_AlertList_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_AlertList
	{
	}

	[Guid(GUIDS._DEFINE_ITC_Log_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_LogList
	{
		[DispId(3), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_Symbol([In] int index);
		[DispId(4), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_Broker([In] int index);
		[DispId(5), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_Message([In] int index);
		[DispId(6), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
		ETM_MessageCategory get_Category([In] int index);
		[DispId(7), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_Source([In] int index);
		[DispId(8), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_BrokerSymbol([In] int index);
		[DispId(10), SpecialName, MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ITC_LogItem get_Item([In] int index);
	}

	[Guid(GUIDS._DEFINE_ITC_LogFilter_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_LogListFilter
	{
		[DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
		void Apply();
		[DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
		void ApplySync();
	}

	[Guid(GUIDS._DEFINE_ITC_OrderSFilter_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_OrderListFilter
	{
		[DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
		void Apply();
		[DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
		void ApplySync();
	}

	[Guid(GUIDS._DEFINE_ITC_PositionsFilter_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_PositionListFilter
	{
		[DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
		void Apply();
		[DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
		void ApplySync();
	}

	[Guid("4CE327A9-CCDB-59EB-A125-1DE620E12C5B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation)]
	[ComImport]
	public interface ITS_DataChanged
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAdded([In, MarshalAs(UnmanagedType.Struct)] object _data);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnRemoved([In, MarshalAs(UnmanagedType.Struct)] object _data);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnChanged([In, MarshalAs(UnmanagedType.Struct)] object _data);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnPaused([In] int _bPaused);
	}

	/// <summary>Command object the commands factory creates (coclass interface of the default ITC_Command).</summary>
	[Guid("AED45ACC-7115-4D23-9D59-EF329E6D2842")]
	[ComImport]
	public interface CmdBase : ITC_Command
	{
	}

	// tlbimp's event interfaces of the source interfaces. The 011 coclasses implement no add_/remove_ accessors,
	// so these carry no members here; a client advises ITC_ListItemsChanged / ITC_ItemsChanged sinks instead.
	[ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
	public interface ITC_ListItemsChanged_Event
	{
	}

	[ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
	public interface ITC_ItemsChanged_Event
	{
	}

	// Coclass interfaces: `new CAccountsColl()` creates the core's class.
	[Guid(GUIDS._DEFINE_ITC_AccountList_UUID_), CoClass(typeof(CAccountsCollClass))]
	[ComImport]
	public interface CAccountsColl : ITC_AccountList, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_OrderS_UUID_), CoClass(typeof(COrdersCollClass))]
	[ComImport]
	public interface COrdersColl : ITC_OrderList, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_OpenPositionS_UUID_), CoClass(typeof(CPositionsCollClass))]
	[ComImport]
	public interface CPositionsColl : ITC_OpenPositionList, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_OpenPositionS_UUID_), CoClass(typeof(CPositionsHistoryCollClass))]
	[ComImport]
	public interface CPositionsHistoryColl : ITC_OpenPositionList, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ActiveATMsList_UUID_), CoClass(typeof(CActiveATMsCollClass))]
	[ComImport]
	public interface CActiveATMsColl : ITC_ActiveATMsList, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_AlertList_UUID_), CoClass(typeof(CAlertsCollClass))]
	[ComImport]
	public interface CAlertsColl : ITC_AlertList, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_Log_UUID_), CoClass(typeof(CLogsCollClass))]
	[ComImport]
	public interface CLogsColl : ITC_LogList, ITC_ListItemsChanged_Event
	{
	}

	[Guid("F09792DC-B3BA-48BC-B0A3-A5D429C27320"), CoClass(typeof(CATMSStorageClass))]
	[ComImport]
	public interface CATMSStorage : ITC_ATMStrategiesStorage, ITC_ItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ListLikeFilterContent_UUID_), CoClass(typeof(CListLikeFilterAccountsClass))]
	[ComImport]
	public interface CListLikeFilterAccounts : ITC_ListLikeFilterContent, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ListLikeFilterContent_UUID_), CoClass(typeof(CListLikeFilterIntClass))]
	[ComImport]
	public interface CListLikeFilterInt : ITC_ListLikeFilterContent, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ListLikeFilterContent_UUID_), CoClass(typeof(CListLikeFilterMaskIntClass))]
	[ComImport]
	public interface CListLikeFilterMaskInt : ITC_ListLikeFilterContent, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ListLikeFilterContent_UUID_), CoClass(typeof(CListLikeFilterStringsClass))]
	[ComImport]
	public interface CListLikeFilterStrings : ITC_ListLikeFilterContent, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ListLikeFilterContent_UUID_), CoClass(typeof(CListLikeFilterSymbolsClass))]
	[ComImport]
	public interface CListLikeFilterSymbols : ITC_ListLikeFilterContent, ITC_ListItemsChanged_Event
	{
	}

	[Guid(GUIDS._DEFINE_ITC_ListLikeFilterContent_UUID_), CoClass(typeof(CListLikeFilterZerroClass))]
	[ComImport]
	public interface CListLikeFilterZerro : ITC_ListLikeFilterContent, ITC_ListItemsChanged_Event
	{
	}

}
