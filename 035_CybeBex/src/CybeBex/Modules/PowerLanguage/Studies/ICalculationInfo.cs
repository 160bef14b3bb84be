/*
 * Calculation position info, where only MaxBarsBack can be set, plus control calls to abort,
 * recalculate, or recalculate the last bar after an interval.
 */
namespace PowerLanguage {
	public interface ICalculationInfo {
		int BaseDataNumber    { get; }
		int CurrentDataNumber { get; }
		int ExecOffset        { get; }
		int MaxBarsBack       { get; set; }
		int MaxBarsForward    { get; }
	}

	public interface ICalculationControl {
		void Abort();
		void Abort(string formatStr, params object[] _args);

		void Recalculate();
		void RecalcLastBarAfter(System.TimeSpan interval);
	}
}
