// Stand-in for the LMAX .NET API (Com.Lmax.Api): entry point, login, session contract, callbacks and events.
// A login is checked against the simulated market's accounts (SimulatedMarket.cs); the session answers every request
// from that market and delivers its events on the thread that runs ISession.Start, as the vendor API does.
using System;
using System.Collections.Generic;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.OrderBook;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;

namespace Com.Lmax.Api
{
    public enum ProductType { CFD_LIVE, CFD_DEMO }

    public enum TimeInForce { FILL_OR_KILL, IMMEDIATE_FILL_OR_KILL, GOOD_FOR_DAY, GOOD_TILL_CANCELLATION, UNDEFINED }

    public delegate void OnSuccess();
    public delegate void OnFailure(FailureResponse failureResponse);
    public delegate void OnLogin(ISession session);
    public delegate void OnInstructionResponse(string instructionId);
    public delegate void OnSearchResponse(List<Instrument> instruments, bool hasMoreResults);
    public delegate void OnUriResponse(Uri uri, System.IO.BinaryReader reader);
    public delegate void OnException(Exception exception);
    public delegate void OnSessionDisconnected();
    public delegate void OnHeartbeatReceivedEvent(string token);
    public delegate void OnOrderBookEvent(OrderBookEvent orderBookEvent);
    public delegate void OnOrderBookStatusEvent(OrderBookStatusEvent orderBookStatusEvent);
    public delegate void OnPositionEvent(PositionEvent positionEvent);
    public delegate void OnExecutionEvent(Execution execution);
    public delegate void OnOrderEvent(Order.Order order);
    public delegate void OnRejectionEvent(InstructionRejectedEvent instructionRejected);
    public delegate void OnAccountStateEvent(AccountStateEvent accountState);
    public delegate void OnHistoricMarketDataEvent(string instructionId, List<Uri> uris);

    [Serializable]
    public class FailureResponse
    {
        public FailureResponse(bool isSystemFailure, string message) { IsSystemFailure = isSystemFailure; Message = message; }
        public bool IsSystemFailure { get; private set; }
        public string Message { get; private set; }
        public override string ToString() { return Message; }
    }

    public interface ISubscriptionRequest { }

    public class LmaxApiOptions
    {
        public LmaxApiOptions(string clientIdentifier) { ClientIdentifier = clientIdentifier; }
        public string ClientIdentifier { get; private set; }
        public int DefaultConnectionLimit { get; set; }
        public TimeSpan DefaultResponceTimeOut { get; set; }
    }

    public class LoginRequest
    {
        public LoginRequest(string username, string password, ProductType productType)
        {
            Username = username; Password = password; ProductType = productType;
        }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public ProductType ProductType { get; private set; }
    }

    public class LmaxApi
    {
        readonly string m_url;
        readonly LmaxApiOptions m_options;

        public LmaxApi(string url) : this(url, new LmaxApiOptions("")) { }

        public LmaxApi(string url, LmaxApiOptions options)
        {
            m_url = url;
            m_options = options;
        }

        /// <summary>Logs in to the simulated venue of the URL; success gives a session, else the failure callback.</summary>
        public void Login(LoginRequest loginRequest, OnLogin loginCallback, OnFailure failureCallback)
        {
            SimulatedMarket.Account account;
            string error = SimulatedMarket.Instance.Authenticate(m_url, loginRequest, out account);
            if (error != null)
            {
                failureCallback(new FailureResponse(false, error));
                return;
            }
            loginCallback(new SimulatedSession(SimulatedMarket.Instance, account, m_options.ClientIdentifier));
        }
    }

    public interface ISession
    {
        AccountDetails AccountDetails { get; }
        string Id { get; }
        string UserAgent { get; }

        event OnOrderBookEvent MarketDataChanged;
        event OnOrderBookStatusEvent OrderBookStatusChanged;
        event OnException EventStreamFailed;
        event OnSessionDisconnected EventStreamSessionDisconnected;
        event OnPositionEvent PositionChanged;
        event OnExecutionEvent OrderExecuted;
        event OnOrderEvent OrderChanged;
        event OnRejectionEvent InstructionRejected;
        event OnAccountStateEvent AccountStateUpdated;
        event OnHistoricMarketDataEvent HistoricMarketDataReceived;
        event OnHeartbeatReceivedEvent HeartbeatReceived;

        void Subscribe(ISubscriptionRequest subscriptionRequest, OnSuccess successCallback, OnFailure failureCallback);
        void PlaceMarketOrder(MarketOrderSpecification marketOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void PlaceLimitOrder(LimitOrderSpecification limitOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void PlaceClosingOrder(ClosingOrderSpecification closingOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void PlaceStopOrder(StopOrderSpecification stopOrderSpecification, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void CancelOrder(CancelOrderRequest cancelOrderRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void AmendStops(AmendStopLossProfitRequest amendStopLossProfitRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback);
        void RequestAccountState(AccountStateRequest accountStateRequest, OnSuccess successCallback, OnFailure failureCallback);
        void RequestHistoricMarketData(IHistoricMarketDataRequest historicMarketDataRequest, OnSuccess successCallback, OnFailure failureCallback);
        void RequestHeartbeat(HeartbeatRequest heartbeatRequest, OnSuccess successCallback, OnFailure failureCallback);
        void SearchInstruments(SearchRequest searchRequest, OnSearchResponse searchCallback, OnFailure onFailure);
        void OpenUri(Uri uri, OnUriResponse uriCallback, OnFailure onFailure);
        void Start();
        void Stop();
        void Logout(OnSuccess successCallback, OnFailure onFailure);
    }

    public class HeartbeatRequest
    {
        public HeartbeatRequest(string token) { Token = token; }
        public string Token { get; private set; }
    }

    public class SearchRequest
    {
        public SearchRequest(string queryString, long offsetInstrumentId) { QueryString = queryString; OffsetInstrumentId = offsetInstrumentId; }
        public string QueryString { get; private set; }
        public long OffsetInstrumentId { get; private set; }
    }
}
