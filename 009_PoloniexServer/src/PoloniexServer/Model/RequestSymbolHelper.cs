/*
 * Pairs a request payload with its sink callback, both generic and settable after construction.
 */
namespace PoloniexServer.Model
{
	public class RequestSymbolHelper<T1, T2>
	{
		public RequestSymbolHelper(T1 requestData, T2 sinkCallback) {
			RequestData = requestData;
			SinkCallback = sinkCallback;
		}

		public T1 RequestData { get; set; }

		public T2 SinkCallback { get; set; }
	}
}
