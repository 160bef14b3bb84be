/*
 * Bar data for one instrument: IInstrument adds current-bar scalars, settings, status line,
 * sessions, depth of market and FullSymbolData to the per-bar series of ISeriesSymbolData.
 */
namespace PowerLanguage {
	public interface IInstrument: ISeriesSymbolData {
		int CurrentBar         { get; }
		IInstrumentSettings Info { get; }

		IStatusLine StatusLine { get; }

		/// <summary>
		/// Single values held beside the inherited series; volume and tick counts are double, as in
		/// the series.
		/// </summary>
		double HighValue  { get; }
		double LowValue   { get; }
		double OpenValue  { get; }
		double CloseValue { get; }
		double VolumeValue { get; }
		double TicksValue  { get; }
		double UpTicksValue { get; }
		double DownTicksValue { get; }
		double OpenIntValue { get; }
		System.DateTime TimeValue { get; }
		System.DateTime LastBarTime  { get; }
		bool LastBarOnChart  { get; }
		bool LastBarInSession  { get; }
		double Point         { get; }
		EBarState Status { get; }

		IROList<SessionObject> Sessions { get; }

		ISeriesSymbolDataRand FullSymbolData { get; }
		IDOMData DOM { get; }

		InstrumentDataRequest Request { get; }

		System.DateTime BarUpdateTime { get; }

		uint TickIDValue { get; }
	}

	public interface ISeriesSymbolData {
		ISeries<System.DateTime> Time      { get; }
		ISeries<double>          High      { get; }
		ISeries<double>          Low       { get; }
		ISeries<double>          Open      { get; }
		ISeries<double>          Close     { get; }
		ISeries<double>          Volume    { get; }
		ISeries<double>          Ticks     { get; }
		ISeries<double>          UpTicks   { get; }
		ISeries<double>          DownTicks { get; }
		ISeries<double>          OpenInt   { get; }
	}

	public interface ISeriesSymbolDataRand: ISeriesSymbolData {
		/// <summary>
		/// Adds a position and a count, so the whole series can be walked by index.
		/// </summary>
		int Current { get; }
		int Count { get; }
	}

	public interface ISeries<T> {
		T this[int barsAgo]{ get; }
		T Value           { get; }
	}
}
