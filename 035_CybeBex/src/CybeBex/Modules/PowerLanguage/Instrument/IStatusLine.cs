/*
 * Read-only quote snapshot: time, OHLC, previous close, ask and bid with sizes, last price, and
 * volume and open-interest figures.
 */
namespace PowerLanguage {
	public interface IStatusLine {
		System.DateTime Time { get; }

		double High  { get; }
		double Low   { get; }
		double Open  { get; }
		double Close { get; }

		double PrevClose { get; }

		double Ask { get; }
		double Bid { get; }

		double AskSize { get; }
		double BidSize { get; }

		double Last { get; }

		double TotalVolume { get; }
		double OpenInt { get; }
		double DailyVolume { get; }
		double LastVolume  { get; }
	}
}
