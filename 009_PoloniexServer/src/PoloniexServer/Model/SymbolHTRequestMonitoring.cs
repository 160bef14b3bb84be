/*
 * Reports whether a history request is cancelled, which becomes true once the symbol holds no
 * history reference for the request ID.
 */
using PoloniexServer.Interfaces;

namespace PoloniexServer.Model
{
	public class SymbolHTRequestMonitoring : IRequestsMonitoring
	{
		private SymbolHelper _symbol;
		private int _requestID;
		private bool _isCancel;

		public SymbolHTRequestMonitoring(SymbolHelper symbol, int requestID) {
			_symbol = symbol;
			_requestID = requestID;
		}

		public bool GetIsRequestCancel() {
			if (!_isCancel) {
				// Latched: after a null lookup, later calls return true without querying the
				// symbol again.
				_isCancel = _symbol.GetIsContainsRefHistory(_requestID) == null ? true : false;
			}

			return _isCancel;
		}
	}
}
