/*
 * Read-only portfolio metrics plus two hooks that change behaviour: a write-only entry-priority
 * callback and a setter for the potential loss per contract.
 */
namespace PowerLanguage {
	public interface IPortfolioPerformance {
		int CurrentEntries { get; }
		double GrossLoss { get; }
		double GrossProfit { get; }
		double InvestedCapital { get; }
		int LossTradesNumber { get; }
		double MarginPerContract { get; }
		double MaxIDDrawdown { get; }
		double MaxOpenPositionPotentialLoss { get; }
		double MaxPotentialLossPerContract { get; }
		double MaxRiskEquityPerPosPercent { get; }
		double NetProfit { get; }
		double OpenPositionProfit { get; }
		int ProfitTradesNumber { get; }
		double PercentProfit { get; }
		/// <summary>
		/// Write-only: the assigned GetLambda&lt;double&gt; gets a bars-back offset and returns a
		/// priority, and it cannot be read back.
		/// </summary>
		GetLambda<double> PortfolioEntriesPriority { set; }
		double StrategyDrawdown { get; }
		double TotalMaxRiskEquityPercent { get; }
		int TotalTrades { get; }

		/// <summary>
		/// Each shorter overload drops a trailing argument, first price and then contracts.
		/// </summary>
		double CalcMaxPotentialLossForEntry(int side, int contracts, double price);
		double CalcMaxPotentialLossForEntry(int side, int contracts);
		double CalcMaxPotentialLossForEntry(int side);
		bool SetMaxPotentialLossPerContract(double newValue);

		double InterestRate { get; }
		double MinAcceptableRate { get; }
	}
}
