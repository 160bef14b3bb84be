/*
 * Series that redeclares Value next to the IFunctionAbstract contract.
 */
namespace PowerLanguage {
	public interface IFunctionObject<T>: ISeries<T>, IFunctionAbstract {
		T Value { get; }
	}
}
