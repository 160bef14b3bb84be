/*
 * Depth-of-market snapshot: ask and bid price arrays plus a connection flag.
 */
namespace PowerLanguage {
	public interface IDOMData {
		DOMPrice[] Ask { get; }
		DOMPrice[] Bid { get; }
		bool Connected { get; }
	}
}
