/*
 * Shared enumerations for symbol kinds, bar state, resolutions, drawing, plotting, orders and data
 * events; implicit values count up from the previous explicit one.
 */
namespace PowerLanguage {
	public enum ESymbolCategory {
		/// <summary>
		/// None is 254, not 0, so default(ESymbolCategory) is Future rather than None.
		/// </summary>
		None          = 254,
		Future        = 0,
		FutureOption  = 1,
		Stock         = 2,
		StockOption   = 3,
		Index         = 4,
		CurrOption    = 5,
		IndexOption   = 8,
		Cash          = 9,
		Bond          = 10,
		Spread        = 11,
		Forex         = 12,
		FutureRolover = 18,
		Commodity     = 19,
		Crypto        = 20,
	}

	public enum EBarState {
		/// <summary>
		/// None is -1, and the implicit members follow as Open 0, Inside 1, Close 2.
		/// </summary>
		None = -1,
		Open = 0,
		Inside,
		Close,
	}

	public enum EResolution {
		Tick    = 1,
		Minute  = 2,
		Hour    = 3,
		Day     = 4,
		Week    = 5,
		Month   = 6,
		Year    = 7,
		Volume  = 8,
		Second  = 9,
		Quarter = 10,
		Points  = 11,
		Change  = 12,
		OrigPoints = 13,

		/// <summary>
		/// Each custom member is its base resolution plus 1000; for example CustomMinute is 1002,
		/// and subtracting 1000 from a value above 1000 gives back the base.
		/// </summary>
		CustomTick   = 1000 + Tick,
		CustomVolume = 1000 + Volume,
		CustomSecond = 1000 + Second,
		CustomMinute = 1000 + Minute,
		CustomHour   = 1000 + Hour,
		CustomDay    = 1000 + Day,
		CustomWeek   = 1000 + Week,
		CustomMonth  = 1000 + Month,
		CustomYear   = 1000 + Year,
		CustomQuarter= 1000 + Quarter,
		CustomPoints = 1000 + Points,
		CustomChange = 1000 + Change,
		CustomOrigPoints = 1000 + OrigPoints,
	}

	public enum EDrawPhases {
		AfterBGFill    = 0,
		BeforeBGShapes = 1,
		BeforeSeries   = 2,
		BeforeFGShapes = 3,
		Final          = 4,
	}

	public enum EApplicationCode {
		Unknown   = 0,
		Charting  = 1,
		Scanner   = 2,
		Portfolio = 10,
	}

	/// <summary>
	/// Numbering continues across the blank line: Timer is 3, MarketPositionChange 4, OrderFilled 5
	/// and OrderRejected 6.
	/// </summary>
	public enum CalculationReason {
		Default = 0,
		LeftMouseClick,
		RightMouseClick,

		Timer,
		MarketPositionChange,
		OrderFilled,
		OrderRejected,
	}

	public enum ETextStyleH {
		/// <summary>
		/// Right is 0, so default(ETextStyleH) is Right.
		/// </summary>
		Right = 0,
		Left,
		Center,
	}

	public enum ETextStyleV {
		Below = 0,
		Above,
		Center,
	}

	public enum ERectPattern {
		Solid      = 0,
		Hollow     = 1,
		Horizontal = 2,
		Vertical   = 3,
		FDiagonal  = 4,
		BDiagonal  = 5,
		Cross      = 6,
		DiagCross  = 7,
	}

	public enum ETLStyle {
		ToolSolid   = 1,
		ToolDashed  = 2,
		ToolDotted  = 3,
		ToolDashed2 = 4,
		ToolDashed3 = 5,
	}

	public enum EPlotShapes {
		Line         = 0,
		Histogram    = 1,
		Point        = 2,
		Cross        = 3,
		BarHigh      = 4,
		BarLow       = 5,
		LeftTick     = 6,
		RightTick    = 7,
	}

	public enum EPlotStyle {
		Solid       = 0,
		Dash        = 1,
		Dot         = 2,
		DashDot     = 3,
		DashDotDot  = 4,
		Invisible   = 5,
	}

	public enum EAlertType {
		Disabled         = 0,
		BreakoutIntrabar = 1,
		BreakoutOnClose  = 2,
	}

	public enum EMarketPositionSide {
		Flat  = 0,
		Long  = 1,
		/// <summary>
		/// Long is 1 and Short is -1, so the int value of a side is the sign of the position.
		/// </summary>
		Short = -1,
	}

	public enum EOrderAction {
		Buy         = 0,
		Sell        = 1,
		SellShort   = 2,
		BuyToCover  = 3,
	}

	public enum EArrowForms {
		/// <summary>
		/// ArrowForm0 through ArrowForm13 take the values 0 to 13 in order.
		/// </summary>
		ArrowForm0 = 0,
		ArrowForm1,
		ArrowForm2,
		ArrowForm3,
		ArrowForm4,
		ArrowForm5,
		ArrowForm6,
		ArrowForm7,
		ArrowForm8,
		ArrowForm9,
		ArrowForm10,
		ArrowForm11,
		ArrowForm12,
		ArrowForm13,
	}

	public enum EDrawingSource {
		CurrentTech             = 1,
		NotCurrentTechOrManual  = 2,
		AnyTechOrManual         = 3,
		CurrentTechOrManual     = 4,
		NotCurrentTech          = 5,
		AnyTech                 = 6,
		Manual                  = 7,
	}

	public enum ETickTradedSide {
		Undefined  = 0,
		AskTraded  = 1,
		BidTraded  = 2,
	}

	public enum ETickTradedSideEx {
		Undefined     = 0,
		AboveAsk      = 1,
		Ask           = 2,
		Bid           = 3,
		BellowBid     = 4,
		BetweenAskBid = 5,
	}

	/// <summary>
	/// Counts up from None 0: History 1, RTUpdateLastBar 2, RTNewBar 3, StatusLine 4.
	/// </summary>
	public enum DataLoadedEvent {
		None = 0,
		History,
		RTUpdateLastBar,
		RTNewBar,
		StatusLine,
	}
}
