/*
 * A position's side, profit figures and lot counts, with its open and closed trades as read-only
 * lists.
 */
namespace PowerLanguage {
	public interface IMarketPosition {
		EMarketPositionSide Side { get; }
		double Profit        { get; }
		double ProfitPerContract { get; }
		double OpenProfit    { get; }
		double MaxDrawDown   { get; }
		double MaxRunUp      { get; }
		int    OpenLots      { get; }
		int    Value         { get; }
		IROList<ITrade> OpenTrades { get; }
		IROList<ITrade> ClosedTrades { get; }
	}
}
