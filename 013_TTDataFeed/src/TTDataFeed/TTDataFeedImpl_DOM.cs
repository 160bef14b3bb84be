/*
 * Registers and drops depth-of-market subscriptions. Subscribing stores the caller's listener
 * under its transaction id and queues an advise request. Unsubscribing queues a matching unadvise
 * request, then drops the listener.
 */
using System.Collections.Generic;
using System.Diagnostics;

using IxteTo.DataFeeds;
using IxteTo.Resolvers;

namespace TTDataFeedImpl {
	partial
		class TTDataFeed {
		public void SubscribeDOM(object pSink, TTDataFeedInterop.SDOMRequest DOMRequest) {
			Trace.TraceInformation("Subscribe DOM: {0}({1}). Id = {2}", DOMRequest.SymbolName, DOMRequest.ExchangeName, DOMRequest.TransactionId);
			NeedStartConnect();

			m_DOM_listeners.Add(DOMRequest.TransactionId, (TTDataFeedInterop.ItsDOMListener)pSink);
			RealTimeRequest rt_req = new RealTimeRequest(DOMRequest.TransactionId, DOMRequest.SymbolName , DOMRequest.Description , (SymbolCategory)DOMRequest.Category , DOMRequest.ExchangeName, "DOM");
			m_inputQueue.Enqueue(rt_req);
		}

		public void UnsubscribeDOM(int TransactionId) {
			Trace.TraceInformation("Unsubscribe DOM: Id = {0}", TransactionId);

			RealTimeRequest rt_req = new RealTimeRequest(TransactionId, "", "",0, "", "DOM");
			// This request carries only the id and the "DOM" kind; clearing bAdvise is what sets
			// it apart from a subscribe.
			rt_req.bAdvise = false;
			m_inputQueue.Enqueue(rt_req);

			m_DOM_listeners.Remove(TransactionId);
		}
	}
}
