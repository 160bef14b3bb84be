/*
 * Read-only indexed list contracts; the Ex variant also gives out a List<T> through Items.
 */
namespace PowerLanguage {
	public interface IROList<T>: System.Collections.Generic.IEnumerable<T> {
		int Count { get; }
		T this[int idx] { get; }
	}

	public interface IROListObjectEx<T>: IROList<T> {
		System.Collections.Generic.List<T> Items { get; }
	}
}
