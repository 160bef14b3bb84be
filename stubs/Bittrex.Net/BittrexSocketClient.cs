// Stand-in for the project-modified Bittrex.Net client library: the SignalR socket client of the market delta
// stream. CheckConnection opens the (simulated) connection; a subscribed market first gets its whole book, then each
// simulated trade with the changed book levels.
using System;
using System.Collections.Generic;
using Bittrex.Net.Interfaces;
using Bittrex.Net.Logging;
using Bittrex.Net.Objects;
using BittrexDataFeed.Bittrex.Net.Objects;
using Microsoft.AspNet.SignalR.Client;

namespace Bittrex.Net
{
    public delegate void OrderBookUpdateCallBack(string marketName, BittrexStreamOrderBook orderBook);

    public delegate void BittrexConnectStatus(bool isError, string error, ConnectionState state);

    public class BittrexSocketClient : IBittrexSocketClient
    {
        readonly HashSet<string> m_markets = new HashSet<string>();
        volatile bool m_connected;

        public event OrderBookUpdateCallBack OnOrderBookUpdateCallBack;
        public event BittrexConnectStatus OnBittrexConnectStatus;

        public bool IsStreamConnected { get { return m_connected; } }

        /// <summary>Connects if not connected; true when connected.</summary>
        public bool CheckConnection(out string error)
        {
            error = string.Empty;
            if (!m_connected)
            {
                Status(false, string.Empty, ConnectionState.Connecting);
                SimulatedMarket.Instance.Delta += OnDelta;
                m_connected = true;
                Log.Write("stream connected");
                Status(false, string.Empty, ConnectionState.Connected);
            }
            return m_connected;
        }

        public BittrexApiResult<bool> SubscribeToMarketDeltaStream(string marketName)
        {
            if (!m_connected) return BittrexApiResult<bool>.Fail("Not connected");
            if (!SimulatedMarket.Instance.HasMarket(marketName)) return BittrexApiResult<bool>.Fail("INVALID_MARKET");
            lock (m_markets) m_markets.Add(marketName);
            Log.Write("subscribed {0}", marketName);
            Raise(marketName, SimulatedMarket.Instance.Snapshot(marketName));
            return BittrexApiResult<bool>.Ok(true);
        }

        public void UnsubscribeFromStream(string marketName)
        {
            lock (m_markets) m_markets.Remove(marketName);
            Log.Write("unsubscribed {0}", marketName);
        }

        public void Disconnect()
        {
            if (!m_connected) return;
            m_connected = false;
            SimulatedMarket.Instance.Delta -= OnDelta;
            lock (m_markets) m_markets.Clear();
            Log.Write("stream disconnected");
            Status(true, "Connection closed", ConnectionState.Disconnected);
        }

        public void Dispose()
        {
            Disconnect();
        }

        void OnDelta(string marketName, BittrexStreamOrderBook message)
        {
            bool subscribed;
            lock (m_markets) subscribed = m_markets.Contains(marketName);
            if (subscribed) Raise(marketName, message);
        }

        void Raise(string marketName, BittrexStreamOrderBook message)
        {
            var handler = OnOrderBookUpdateCallBack;
            if (handler != null) handler(marketName, message);
        }

        void Status(bool isError, string error, ConnectionState state)
        {
            var handler = OnBittrexConnectStatus;
            if (handler != null) handler(isError, error, state);
        }
    }
}
