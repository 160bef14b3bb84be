// Records of the platform core's ATCenterProxy type library (as tlbimp imports them).
namespace ATCenterProxy.interop
{
	using System;
	using System.Runtime.InteropServices;
	using IxteTo.GuidsDefinitions;

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct MTPA_MCSymbolInfo2
	{
		[MarshalAs(UnmanagedType.BStr)] public string SymbolName;
		[MarshalAs(UnmanagedType.BStr)] public string SymbolRoot;
		[MarshalAs(UnmanagedType.BStr)] public string SymbolDescription;
		[MarshalAs(UnmanagedType.BStr)] public string SymbolExchange;
		public double BigPointValue;
		public int MinMove;
		public double PriceScale;
		public double StrikePrice;
		public int PutOrCall;
		public DateTime SymbolExpiry;
		public MTPA_MCSymbolCategories SymbolCategory;
		public MTPA_MCSymbolCurrency SymbolCurrency;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct MTPA_SOrder3
	{
		public MTPA_OrdrActn Action;
		public MTPA_OrdrCtgry Category;
		public int Quantity;
		public double LimitPrice;
		public double StopPrice;
		public MTPA_OrdrTimeInForce TIFType;
		public DateTime TIFGTDDate;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8), Guid(GUIDS._DEFINE_ATM_Offset_GUID_)]
	public struct ATM_Offset
	{
		public EATM_OffsetType Type;
		public double Value;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8), Guid(GUIDS._DEFINE_ATM_Quantity_GUID_)]
	public struct ATM_Quantity
	{
		public int Value;
		public bool InPercent;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8), Guid(GUIDS._DEFINE_StopLossOrderParams_GUID_)]
	public struct ATM_SLOrderParams
	{
		public MTPA_OrdrCtgry Category;
		public ATM_Offset LimitOffset;
	}
}
