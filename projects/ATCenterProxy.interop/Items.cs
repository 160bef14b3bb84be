// Item interfaces of the platform core's ATCenterProxy type library (as tlbimp imports them): the order, position
// and log items the core's trade-center lists hold, with the members 035's trade-manager models read.
namespace ATCenterProxy.interop
{
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using IxteTo.GuidsDefinitions;

	[Guid(GUIDS._DEFINE_ITC_Order_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_OrderItem
	{
		[DispId(1)] long OrderTicket { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(2)] string OrderTicketEx { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(3)] object BrokerOrderID { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(4)] string OCOGroupID { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(5)] object Birthday { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(6)] object Deathday { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(7)] ETM_OrderState State { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(8)] ETM_OrderAction Action { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(9)] ETM_OrderCategory Category { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(10)] int QuantityTotal { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(11)] object QuantityFilled { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(12)] object StopPrice { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(13)] object LimitPrice { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(14)] object AvgFillPrice { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(15)] ETM_OrderTIF TIF { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(16)] object TIFDate { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
	}

	[Guid(GUIDS._DEFINE_ITC_OrderEx_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_OrderItemEx : ITC_OrderItem
	{
	}

	/// <summary>Binding of an order or position to its profile, account, symbol and strategy.</summary>
	[Guid(GUIDS._DEFINE_ITC_StrategyInfo_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_StrategyInfo
	{
		[DispId(1)] string BrokerName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(2)] string Account { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(3)] string Symbol { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(4)] string BrokerSymbol { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(5)] string Resolution { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(6)] string StrategyName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(7)] string Workspace { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(8)] bool IsManual { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(9)] double PriceScale { [MethodImpl(MethodImplOptions.InternalCall)] get; }
	}

	[Guid(GUIDS._DEFINE_ITC_StrategyOrder_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_StrategyOrder
	{
		[DispId(1)] string OrderName { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
	}

	[Guid(GUIDS._DEFINE_ITC_Position_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_PositionItem
	{
		[DispId(1)] int BrokerMP { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(2)] double AvgFillPrice { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(3)] double BrokerOpenProfit { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(4)] string CurrencyCode { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
	}

	[Guid(GUIDS._DEFINE_ITC_LogItem_UUID_)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ITC_LogItem
	{
		[DispId(1)] long ID { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(2)] object Time { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
		[DispId(3)] string Symbol { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(4)] string Broker { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(5)] string Message { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(6)] ETM_MessageCategory Category { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[DispId(7)] string Source { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
	}
}
