/*
 * Reports whether a real-time request is cancelled, which becomes true once the symbol is no
 * longer subscribed.
 */
using PoloniexServer.Interfaces;

namespace PoloniexServer.Model
{
	public class SymbolRTRequestMonitoring : IRequestsMonitoring
	{
		private SymbolHelper _symbol;
		private bool _isCancel;

		public SymbolRTRequestMonitoring(SymbolHelper symbol) {
			_symbol = symbol;
		}

		public bool GetIsRequestCancel() {
			if (!_isCancel) {
				// Latched: after one unsubscribed check, later calls return true without asking
				// the symbol.
				_isCancel = !_symbol.GetIsSubscribdedStatus() ? true : false;
			}

			return _isCancel;
		}
	}
}
