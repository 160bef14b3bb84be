/*
 * Two IRequestsMonitoring implementations that say whether a running request should stop, by
 * asking the SymbolHelper. Once a check reports cancellation the result is latched and the helper
 * is no longer asked.
 */
using IxteTo.DataFeeds;
using BitfinexServer.Interfaces;

namespace BitfinexServer.Model
{
    public class SymbolHTRequestMonitoring:IRequestsMonitoring
    {
        public SymbolHTRequestMonitoring(SymbolHelper symbol, int requestID)
        {
            _symbol = symbol;
            _requestID = requestID;
        }

        private SymbolHelper _symbol;
        private int _requestID;
        private bool _isCancel = false;

        /// <summary>
        /// A history request counts as cancelled when the helper returns null for its request id.
        /// </summary>
        public bool GetIsRequestCancel()
        {
            if (!_isCancel)
                _isCancel = _symbol.GetIsContainsRefHistory(_requestID) == null;

            return _isCancel;
        }
    }

    public class SymbolRTRequestMonitoring:IRequestsMonitoring
    {
        public SymbolRTRequestMonitoring(SymbolHelper symbol)
        {
            _symbol = symbol;
        }
        SymbolHelper _symbol;
        bool _isCancel = false;

        /// <summary>
        /// A real-time request counts as cancelled once the symbol reports it is no longer
        /// subscribed.
        /// </summary>
        public bool GetIsRequestCancel()
        {
            if (!_isCancel)
                _isCancel = !_symbol.GetIsSubscribdedStatus();

            return _isCancel;
        }
    }
}
