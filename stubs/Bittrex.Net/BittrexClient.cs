// Stand-in for the project-modified Bittrex.Net client library: the REST client (markets and candles), answering
// from the simulated market (SimulatedMarket). Calls keep to CallLimitPerSecond (0 = no limit); a call waiting for
// its turn gives up when its monitor reports the request cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bittrex.Net.Interfaces;
using Bittrex.Net.Logging;
using Bittrex.Net.Objects;
using BittrexServer.Interfaces;

namespace Bittrex.Net
{
    public class BittrexClient : IBittrexClient
    {
        static readonly Queue<DateTime> s_calls = new Queue<DateTime>();

        /// <summary>Most REST calls per second of all clients (0: no limit).</summary>
        public static int CallLimitPerSecond { get; set; }

        public BittrexApiResult<BittrexMarket[]> GetMarkets()
        {
            WaitTurn(null);
            Log.Write("GetMarkets");
            return BittrexApiResult<BittrexMarket[]>.Ok(SimulatedMarket.Instance.MarketNames
                .Select(n => new BittrexMarket { MarketName = n, BaseCurrency = n.Split('-')[0], MarketCurrency = n.Split('-')[1] })
                .ToArray());
        }

        /// <summary>All candles the exchange keeps for the market at the interval, oldest first.</summary>
        public BittrexApiResult<BittrexCandle[]> GetCandles(string market, TickInterval interval, IRequestsMonitoring monitor)
        {
            if (!WaitTurn(monitor)) return BittrexApiResult<BittrexCandle[]>.Fail("Request cancelled");
            Log.Write("GetCandles {0} {1}", market, interval);
            if (!SimulatedMarket.Instance.HasMarket(market)) return BittrexApiResult<BittrexCandle[]>.Fail("INVALID_MARKET");
            if (interval != TickInterval.OneMinute && interval != TickInterval.OneDay)
                return BittrexApiResult<BittrexCandle[]>.Fail("INVALID_TICK_INTERVAL");
            return BittrexApiResult<BittrexCandle[]>.Ok(SimulatedMarket.Instance.Candles(market, interval));
        }

        /// <summary>The newest (still open) candle, as an array of one.</summary>
        public BittrexApiResult<BittrexCandle[]> GetLatestCandle(string market, TickInterval interval, IRequestsMonitoring monitor)
        {
            var all = GetCandles(market, interval, monitor);
            if (!all.Success) return all;
            return BittrexApiResult<BittrexCandle[]>.Ok(all.Result.Skip(Math.Max(0, all.Result.Length - 1)).ToArray());
        }

        static bool WaitTurn(IRequestsMonitoring monitor)
        {
            while (true)
            {
                if (monitor != null && monitor.GetIsRequestCancel()) return false;
                lock (s_calls)
                {
                    var now = DateTime.UtcNow;
                    while (s_calls.Count > 0 && (now - s_calls.Peek()).TotalSeconds >= 1) s_calls.Dequeue();
                    if (CallLimitPerSecond <= 0 || s_calls.Count < CallLimitPerSecond)
                    {
                        s_calls.Enqueue(now);
                        return true;
                    }
                }
                Thread.Sleep(50);
            }
        }
    }
}
