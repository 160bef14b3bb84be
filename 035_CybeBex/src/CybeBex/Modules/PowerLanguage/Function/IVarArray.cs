/*
 * Per-bar array series: indexing by barsAgo returns a whole 1D or 2D array, and DefaultValue is
 * write-only.
 */
namespace PowerLanguage {
	public interface IArraySeries<T> {
		T[] this[int barsAgo] { get; }
		int Length { get; }
	}

	public interface IArraySeries2D<T> {
		T[,] this[int barsAgo] { get; }
		int Length1 { get; }
		int Length2 { get; }
	}

	public interface IArray<T>: IArraySeries<T> {
		T DefaultValue { set; }
	}

	public interface IArray2D<T>: IArraySeries2D<T> {
		T DefaultValue { set; }
	}
}
