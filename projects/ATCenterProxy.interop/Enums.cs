// Enumerations of the platform core's ATCenterProxy type library (written as tlbimp imports them), for the members
// the 011 interop declarations and 035's trade-manager models use.
namespace ATCenterProxy.interop
{
	public enum ETM_ChangeTypeOfEvent
	{
		ETM_ItemsAdded = 0,
		ETM_ItemsRemoved = 1,
		ETM_ItemsChanged = 2,
		ETM_ListReset = 3,
	}

	public enum ETM_ATMStrategyType
	{
		ETM_ATM_Brackets = 0,
		ETM_ATM_StopLoss = 1,
		ETM_ATM_ProfitTarget = 2,
		ETM_ATM_BreakEven = 3,
		ETM_ATM_TrailingStop = 4,
		ETM_ATM_BreakOut = 5,
		ETM_ATM_BreakOutFade = 6,
		ETM_ATM_Fade = 7,
	}

	public enum ETM_Commands
	{
		ETM_CMD_OrderPriceModify = 0,
		ETM_CMD_AttachATMStrategy = 1,
	}

	public enum ETM_MessageCategory
	{
		ETM_Information = 0,
		ETM_Warning = 1,
		ETM_Error = 2,
	}

	public enum ETM_OrderAction
	{
		ETM_OrderBuy = 0,
		ETM_OrderSell = 1,
	}

	public enum ETM_OrderState
	{
		ETM_OrderSaved = 0,
		ETM_OrderSent = 1,
		ETM_OrderSubmitted = 2,
		ETM_OrderPartiallyFilled = 3,
		ETM_OrderFilled = 4,
		ETM_OrderPreCancelled = 5,
		ETM_OrderCancelled = 6,
		ETM_OrderPreModified = 7,
		ETM_OrderRejected = 8,
		ETM_OrderIgnored = 9,
		ETM_OrderReactivating = 10,
	}

	public enum ETM_OrderCategory
	{
		ETM_OrderMarket = 0,
		ETM_OrderLimit = 1,
		ETM_OrderStop = 2,
		ETM_OrderStopLimit = 3,
		ETM_OrderMarketRange = 4,
		ETM_OrderUnsupported = 5,
	}

	public enum ETM_OrderTIF
	{
		ETM_TIFUnsupported = -1,
		ETM_TIFUnspecified = 0,
		ETM_TIF_DAY = 1,
		ETM_TIF_GTC = 2,
		ETM_TIF_GTD = 3,
		ETM_TIF_IOC = 4,
		ETM_TIF_FOK = 5,
		ETM_TIF_AON = 6,
	}

	public enum EATM_OffsetType
	{
		EATM_OffsetTicks = 0,
		EATM_OffsetPoints = 1,
		EATM_OffsetPercent = 2,
	}

	public enum MTPA_OrdrActn
	{
		MTPA_ORACT_BUY = 0,
		MTPA_ORACT_SELL = 1,
	}

	public enum MTPA_OrdrCtgry
	{
		MTPA_ORCAT_MARKET = 0,
		MTPA_ORCAT_LIMIT = 1,
		MTPA_ORCAT_STOP = 2,
		MTPA_ORCAT_STOPLIMIT = 3,
	}

	public enum MTPA_OrdrTimeInForce
	{
		MTPA_TIF_DAY = 0,
		MTPA_TIF_GTC = 1,
		MTPA_TIF_GTD = 2,
		MTPA_TIF_IOC = 3,
		MTPA_TIF_FOK = 4,
	}

	/// <summary>Symbol category; the numbering is the core's (PowerLanguage.ESymbolCategory has the same values).</summary>
	public enum MTPA_MCSymbolCategories
	{
		mcFutures = 0,
		mcFutureOptions = 1,
		mcStocks = 2,
		mcStockOptions = 3,
		mcIndex = 4,
		mcCurrencyOptions = 5,
		mcIndexOptions = 8,
		mcCash = 9,
		mcBonds = 10,
		mcSpread = 11,
		mcForex = 12,
		mcFutureRollover = 18,
		mcCommodity = 19,
		mcCrypto = 20,
		mcNone = 254,
	}

	public enum MTPA_MCSymbolCurrency
	{
		MTPA_SymbolCodeNone = 0,
		MTPA_SymbolUSD = 1,
		MTPA_SymbolEUR = 2,
		MTPA_SymbolGBP = 3,
		MTPA_SymbolJPY = 4,
		MTPA_SymbolCHF = 5,
		MTPA_SymbolCAD = 6,
		MTPA_SymbolAUD = 7,
		MTPA_SymbolNZD = 8,
	}
}
