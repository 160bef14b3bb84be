/*
 * Contracts a study or strategy runs against: IStudy gives instruments by data stream, output,
 * drawing containers and run info, IStrategy adds trade statistics and positions, and the plot
 * interfaces set values, colours and widths per bar.
 */
namespace PowerLanguage
{
	public interface IStudyControl
	{
		Indexator GetIndexer(int dataStream);

		/// <summary>
		/// Variables are registered against a data-stream number, while functions are added without
		/// one.
		/// </summary>
		void AddVariable(IVariablesControl var, int dataStream);

		void AddFunction(IFunctionAbstract func);

		int StudyDataNumber { get; }
	}

	public interface IStudy {
		string Name { get; }

		IInstrument Bars { get; }
		/// <summary>
		/// Bars and TPOBars have variants that take a stream number; IsExist takes the same number.
		/// </summary>
		IInstrument BarsOfData(int dataStream);
		IInstrumentTPO TPOBars { get; }
		IInstrumentTPO TPOBarsOfData(int dataStream);
		int MaxDataStream { get; }
		bool IsExist(int dataStream);

		// output
		IOutput               Output           { get; }
		IAlert                Alerts           { get; }

		// drawing
		ITextContainer        DrwText          { get; }
		ITrendLineContainer   DrwTrendLine     { get; }
		IArrowContainer       DrwArrow         { get; }

		// info
		IStrategyPerformance  StrategyInfo     { get; }
		ICalculationInfo      ExecInfo         { get; }
		ICalculationControl   ExecControl      { get; }
		IApplicationInfo      Environment      { get; }
		IExpertCommentary     ExpertCommentary { get; }
	}

	public interface IStrategy: IStudy {
		/// <summary>
		/// PositionSide is an int here, while CurrentPosition.Side is an EMarketPositionSide.
		/// </summary>
		int PositionSide { get; }

		double AvgBarsEvenTrade { get; }
		double AvgBarsLosTrade { get; }
		double AvgBarsWinTrade { get; }
		double GrossLoss { get; }
		double GrossProfit { get; }
		double LargestLosTrade { get; }
		double LargestWinTrade { get; }
		int MaxConsecLosers { get; }
		int MaxConsecWinners { get; }
		int MaxLotsHeld { get; }
		double MaxDrawDown { get; }
		int NumEvenTrades { get; }
		int NumLosTrades { get; }
		int NumWinTrades { get; }
		double PercentProfit { get; }
		int TotalBarsEvenTrades { get; }
		int TotalBarsLosTrades { get; }
		int TotalBarsWinTrades { get; }
		int TotalTrades { get; }
		/// <summary>
		/// Portfolio, CurrentPosition and Positions link the strategy to the performance and
		/// position contracts.
		/// </summary>
		IPortfolioPerformance Portfolio { get; }
		IMarketPosition CurrentPosition { get; }
		IROList<IMarketPosition> Positions { get; }
		double Commission { get; }
		double Slippage { get; }
		double InitialCapital { get; }
		double InterestRate { get; }
		ATCenterProxy.interop.MTPA_MCSymbolCurrency StrategyCurrencyCode { get; }
	}

	public interface IPlotObjectBase<T> {
		void Set(T val);
		/// <summary>
		/// The colour overloads accept either a Color or a KnownColor.
		/// </summary>
		void Set(T val, System.Drawing.Color color);
		void Set(T val, System.Drawing.KnownColor color);

		void Reset();

		string Name { get; }
		System.Drawing.Color BGColor { get; set; }
	}

	public interface IPlotAttributesArray<T>: ISeries<T> {
		/// <summary>
		/// The new keyword redeclares the indexer with a setter and hides the get-only one from
		/// ISeries&lt;T&gt;, so values can be written by barsAgo.
		/// </summary>
		new T this[int barsAgo] { get; set; }
	}

	public interface IPlotObject: IPlotObjectBase<double> {
		void Set(double val, System.Drawing.Color color, int width);
		void Set(double val, System.Drawing.KnownColor color, int width);

		/// <summary>
		/// These repeat the base Set overloads with a leading barsAgo offset.
		/// </summary>
		void Set(int barsAgo, double val);
		void Set(int barsAgo, double val, System.Drawing.Color color);
		void Set(int barsAgo, double val, System.Drawing.KnownColor color);
		void Set(int barsAgo, double val, System.Drawing.Color color, int width);
		void Set(int barsAgo, double val, System.Drawing.KnownColor color, int width);

		void Reset (int barsAgo);

		/// <summary>
		/// Values, Colors and Widths give the three per-bar attributes as writable series.
		/// </summary>
		IPlotAttributesArray<double> Values { get; }
		IPlotAttributesArray<System.Drawing.Color> Colors { get; }
		IPlotAttributesArray<int> Widths { get; }
	}

	public interface IStrategyPerformance {
		double AvgEntryPrice { get; }
		double OpenEquity    { get; }
		double ClosedEquity  { get; }

		int MarketPosition  { get; }
		int MarketPositionAtBroker  { get; }
		int MarketPositionAtBrokerForTheStrategy  { get; }

		double AvgEntryPriceAtBroker { get; }
		double AvgEntryPriceAtBrokerForTheStrategy { get; }

		IStrategy[] Signals { get; }

		/// <summary>
		/// GetPlotValue and SetPlotValue address the same plot by number.
		/// </summary>
		double GetPlotValue( int plot_num );
		void   SetPlotValue( int plot_num, double value );

		double ConvertCurrency( System.DateTime when, ATCenterProxy.interop.MTPA_MCSymbolCurrency from, ATCenterProxy.interop.MTPA_MCSymbolCurrency to, double value );
	}
}
