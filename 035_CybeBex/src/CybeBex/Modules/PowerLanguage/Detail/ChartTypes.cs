/*
 * Enums of chart-building codes, each member with an explicit value, so stored and compared
 * numbers do not depend on declaration order.
 */
namespace PowerLanguage {
	public enum BoxSizeType {
		FIXEDPRICE = 0,
		PERCENT    = 1,
		POINTS     = 2,
	}

	public enum BreakdownType {
		AskBid = 1,
		UpDown = 2,
	}

	public enum BuildVolumeOn {
		TickCount = 324,
		Volume    = 249,
	}

	/// <summary>
	/// Values skip 1 to 3 and 9, so casting an arbitrary integer can give a ChartType with no named
	/// member.
	/// </summary>
	public enum ChartType {
		Regular          = 0,
		PointAndFigure   = 4,
		Kagi             = 5,
		Renko            = 6,
		LineBreak        = 7,
		HeikinAshi       = 8,
		FootPrint        = 10,
		CumulativeDelta  = 11,
		TPO              = 12,
		CustomResolution = 13,
		FlexRenko        = 14,
		ReversalBar      = 15,
	}

	public enum ChartTypeCommonOptions {
		BREAK_ON_SESSION = 1098,
	}

	public enum CumulativeDeltaAttributes {
		CHART_TYPE = 1130,
	}

	public enum CumulativeDeltaChartType {
		NOTHING                 = 0,
		ASK_TRADE_BID_TRADE     = 1,
		DELTA_UP_TICK_DOWN_TICK = 2,
	}

	/// <summary>
	/// Declared out of numeric order: FromTo is 276 while DaysBack is 274.
	/// </summary>
	public enum DataRequestType {
		FromTo   = 276,
		DaysBack = 274,
		BarsBack = 275,
	}

	public enum DeltaAttributes {
		SHOW_DELTA       = 1127,
		DELTA_TYPE       = 1129,
		/// <summary>
		/// Shares the number 1130 with CumulativeDeltaAttributes.CHART_TYPE, so the raw number
		/// alone does not tell which enum it came from.
		/// </summary>
		BREAKDOWN_TYPE   = 1130,
		DELTA_RESOLUTION = 1133,
	}

	public enum DeltaType {
		None       = 0,
		Volume     = 1,
		Cumulative = 2,
	}

	public enum FootPrintAttributes {
		CHART_TYPE         = 1120,
		PRINT_SHOW_PERCENT = 1122,
	}

	public enum FootPrintChartType {
		BID_ASK_VOL       = 0,
		TOTAL_VOL         = 1,
		DELTA_ASK_BID_VOL = 2,
	}
}
