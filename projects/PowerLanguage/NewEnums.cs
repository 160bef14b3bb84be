// Enumerations of the study API that the first commit's files use and nobody declares.
namespace PowerLanguage
{
	public enum RequestTimeZone
	{
		Local = 0,
		Exchange = 1,
		GMT = 2,
	}

	public enum RequestQuoteField
	{
		Trade = 0,
		Ask = 1,
		Bid = 2,
	}

	public enum SubscribeStatusLineMode
	{
		StatusLineOff = 0,
		StatusLineOn = 1,
	}

	public enum OptionType
	{
		Put = 0,
		Call = 1,
	}

	/// <summary>Whether a TPO resolution totals by day or by minute (the value Resolution.CreateTPOResolution stores).</summary>
	public enum TPOBase
	{
		NotTPOResolution = -1,
		DayBased = 0,
		MinuteBased = 1,
	}

	/// <summary>Keys of Resolution.Attributes.</summary>
	public enum AttribType
	{
		SESSION_BREAK = 0,
		DELTA_RESOLUTION = 1,
		DELTA_RES_DELTA_TYPE = 2,
		DELTA_RES_BREAKDOWN_TYPE = 3,
		TPO_BASE = 4,
		TPO_BLOCK = 5,
		TPO_BLOCK_TYPE = 6,
		TPO_SESSION = 7,
		TPO_SINCE_START = 8,
		TPO_BASE_TYPE = 9,
		TPO_BASE_SIZE = 10,
	}

	public enum KagiReversalType
	{
		FixedPrice = 0,
		Percent = 1,
	}

	public enum RenkoBasis
	{
		Close = 0,
		HighLow = 1,
	}

	public enum PointAndFigureBasis
	{
		Close = 0,
		HighLow = 1,
	}

	public enum PlotAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	public enum PlotFormat
	{
		SameAsInstrument = 0,
		Decimal = 1,
	}
}
