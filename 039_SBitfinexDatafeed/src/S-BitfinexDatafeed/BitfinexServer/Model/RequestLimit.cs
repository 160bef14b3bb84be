/*
 * Decides whether one more request of a single RequestType may go out, counting calls in a fixed
 * window of rateBySeconds that starts at the call which opened it. The per-minute limit for the
 * type comes from GetRequestLimitToMinute and is cached on first use. CallLimitError pushes the
 * window start into the future, which blocks further calls. objSync is static, so every
 * RequestLimit shares one lock.
 */
using System;

namespace BitfinexServer.Model
{
    /// <summary>
    /// Ограничение запросов. 
    /// Reference: https://www.bitfinex.com/posts/188
    /// </summary>
    public class RequestLimit
    {
        private RequestType _requestType;

        private int? _callLimit;
        /// <summary>
        /// A type missing from the switch gets 0, so within a window it can only go out as the call
        /// that opens it.
        /// </summary>
        private int CallLimit
        {
            get 
            { 
                if(!_callLimit.HasValue)
                    _callLimit = GetRequestLimitToMinute(_requestType);

                return _callLimit.Value; 
            }
        }

        private int _callCount = 0;

        /// <summary>
        /// Set a minute back, so a first call made any time later sees more than 60 seconds elapsed
        /// and opens a new window.
        /// </summary>
        private DateTime _dateTimeCall = DateTime.Now.AddMinutes(-1);
        private double rateBySeconds = 60;

        public static int GetRequestLimitToMinute(RequestType requestType)
        {
            switch (requestType)
            {
                case RequestType.V1_Ticker:         return 30;
                case RequestType.V1_Stats:          return 10;
                case RequestType.V1_Fundingbook:    return 45;
                case RequestType.V1_Orderbook:      return 60;
                case RequestType.V1_Trades:         return 10;
                case RequestType.V1_Lends:          return 60;
                case RequestType.V1_Symbols:        return 5;
                case RequestType.V1_SymbolsDetails: return 5;

                case RequestType.V2_Tickers:        return 30;
                case RequestType.V2_Ticker:         return 30;
                case RequestType.V2_Trades:         return 10;
                case RequestType.V2_Books:          return 60;
                case RequestType.V2_Stats:          return 10;
                case RequestType.V2_Candles:        return 45;
            }
            return 0;
        }


        private static readonly object objSync = new object();

        public bool IsCallRequest()
        {
            DateTime dt = DateTime.Now;
            bool result = false;

            lock (objSync)
            {

                // With a limit of 10, the opening call resets the count to 0 and passes, the next
                // nine raise it to 1 through 9 and pass, and the tenth makes it 10 and is refused
                // until 60 seconds after the opening call.
                if ((dt - _dateTimeCall).TotalSeconds > rateBySeconds)
                {
                    _callCount = 0;
                    _dateTimeCall = dt;
                    result = true;
                }
                else
                {
                    _callCount++;
                    result = _callCount < CallLimit;
                }
            }

            return result;
        }

        /// <summary>
        /// Reports the count, then pins it at the limit and moves the window start 61 seconds
        /// ahead, so calls are refused until 121 seconds from now.
        /// </summary>
        public void CallLimitError(out int callCount)
        {
            callCount = _callCount;
            _callCount = CallLimit;
            _dateTimeCall = DateTime.Now.AddSeconds(rateBySeconds + 1);
        }

        public RequestLimit(RequestType requestType)
        {
            _requestType = requestType;
        }
    }
}
