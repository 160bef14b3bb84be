/*
 * A contract that exposes one read-only bool Value.
 */
namespace PowerLanguage {
	public interface IBoolValueAttribute {
		bool Value { get; }
	}
}
