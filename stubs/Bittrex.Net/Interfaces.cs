// Stand-in for the project-modified Bittrex.Net client library: the clients' interfaces.
using System;
using Bittrex.Net.Objects;
using BittrexServer.Interfaces;

namespace Bittrex.Net.Interfaces
{
    public interface IBittrexClient
    {
        BittrexApiResult<BittrexMarket[]> GetMarkets();
        BittrexApiResult<BittrexCandle[]> GetCandles(string market, TickInterval interval, IRequestsMonitoring monitor);
        BittrexApiResult<BittrexCandle[]> GetLatestCandle(string market, TickInterval interval, IRequestsMonitoring monitor);
    }

    public interface IBittrexSocketClient : IDisposable
    {
        event OrderBookUpdateCallBack OnOrderBookUpdateCallBack;
        event BittrexConnectStatus OnBittrexConnectStatus;
        bool IsStreamConnected { get; }
        bool CheckConnection(out string error);
        BittrexApiResult<bool> SubscribeToMarketDeltaStream(string marketName);
        void UnsubscribeFromStream(string marketName);
        void Disconnect();
    }
}
