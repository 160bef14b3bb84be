/*
 * Read-only snapshot of the host: bar spacing, shift and scale, visible time range, calculation
 * and trading modes, user, window handle and the reason for the calculation.
 */
namespace PowerLanguage {
	public interface IApplicationInfo {
		double BarSpacing { get; }

		int ChartShiftBars { get; }
		int ChartShiftPcnt { get; }

		double HighestScaleValue { get; }
		double LowestScaleValue  { get; }

		System.DateTime LeftScreenTime  { get; }
		System.DateTime RightScreenTime { get; }

		bool Optimizing       { get; }
		bool IOGEnabled       { get; }
		bool IsRealTimeCalc   { get; }
		bool IsAutoTradingMode { get; }
		bool OrderConfirmationRequired { get; }

		long UserID { get; }

		System.Drawing.Color BGColor { get; }

		EApplicationCode ApplicationCode { get; }

		string UserName { get; }
		System.IntPtr ChartWindowHWND { get; }

		int ScannerRow {get; }

		/// <summary>
		/// Reports a CalculationReason, such as Timer or OrderFilled.
		/// </summary>
		CalculationReason CalcReason { get; }
	}
}
