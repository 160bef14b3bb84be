// Stand-in for the LMAX .NET API's session: answers each request from the simulated market (SimulatedMarket.cs) and
// delivers the event stream (market data, orders, executions, positions, account state, history URIs, heartbeats,
// rejections) on the thread that runs Start, until Stop or Logout.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.OrderBook;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;

namespace Com.Lmax.Api
{
    internal sealed class SimulatedSession : ISession
    {
        readonly SimulatedMarket m_market;
        readonly BlockingCollection<Action> m_events = new BlockingCollection<Action>();
        readonly HashSet<long> m_books = new HashSet<long>();
        volatile bool m_logged_out;

        internal readonly SimulatedMarket.Account Account;

        public SimulatedSession(SimulatedMarket market, SimulatedMarket.Account account, string clientIdentifier)
        {
            m_market = market;
            Account = account;
            AccountDetails = new AccountDetails(account.Id, account.Username, account.Currency);
            Id = "JSESSIONID=" + Guid.NewGuid().ToString("N");
            UserAgent = "LMAX .NET API stand-in (" + clientIdentifier + ")";
            m_market.Attach(this);
        }

        public AccountDetails AccountDetails { get; private set; }
        public string Id { get; private set; }
        public string UserAgent { get; private set; }

        public event OnOrderBookEvent MarketDataChanged;
        public event OnOrderBookStatusEvent OrderBookStatusChanged;
        public event OnException EventStreamFailed;
        public event OnSessionDisconnected EventStreamSessionDisconnected;
        public event OnPositionEvent PositionChanged;
        public event OnExecutionEvent OrderExecuted;
        public event OnOrderEvent OrderChanged;
        public event OnRejectionEvent InstructionRejected;
        public event OnAccountStateEvent AccountStateUpdated;
        public event OnHistoricMarketDataEvent HistoricMarketDataReceived;
        public event OnHeartbeatReceivedEvent HeartbeatReceived;

        internal long[] BookSubscriptions { get { lock (m_books) return m_books.ToArray(); } }

        internal void Post(Action action)
        {
            if (!m_events.IsAddingCompleted)
                try { m_events.Add(action); } catch (InvalidOperationException) { }
        }

        internal void RaiseMarketData(OrderBookEvent e) { var h = MarketDataChanged; if (h != null) h(e); }
        internal void RaiseOrder(Order.Order o) { var h = OrderChanged; if (h != null) h(o); }
        internal void RaiseExecution(Execution e) { var h = OrderExecuted; if (h != null) h(e); }
        internal void RaisePosition(PositionEvent p) { var h = PositionChanged; if (h != null) h(p); }
        internal void RaiseAccountState(AccountStateEvent a) { var h = AccountStateUpdated; if (h != null) h(a); }
        internal void RaiseRejected(InstructionRejectedEvent r) { var h = InstructionRejected; if (h != null) h(r); }

        bool Check(OnFailure failure)
        {
            if (!m_logged_out) return true;
            failure(new FailureResponse(true, "Session is logged out"));
            return false;
        }

        public void Subscribe(ISubscriptionRequest subscriptionRequest, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!Check(failureCallback)) return;
            var book = subscriptionRequest as OrderBookSubscriptionRequest;
            if (book != null)
            {
                if (!m_market.Exists(book.InstrumentId))
                {
                    failureCallback(new FailureResponse(false, "Unknown instrument " + book.InstrumentId));
                    return;
                }
                lock (m_books) m_books.Add(book.InstrumentId);
                Post(() => { var h = OrderBookStatusChanged; if (h != null) h(new OrderBookStatusEvent(book.InstrumentId, OrderBookStatus.Opened)); });
            }
            successCallback();
        }

        void Place(OrderSpecification spec, OrderType type, decimal? limit, decimal? stop, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            if (!Check(failureCallback)) return;
            instructionCallback(spec.InstructionId);
            m_market.Place(Account, spec, type, limit, stop);
        }

        public void PlaceMarketOrder(MarketOrderSpecification spec, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(spec, OrderType.MARKET, null, null, instructionCallback, failureCallback);
        }

        public void PlaceLimitOrder(LimitOrderSpecification spec, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(spec, OrderType.LIMIT, spec.Price, null, instructionCallback, failureCallback);
        }

        public void PlaceClosingOrder(ClosingOrderSpecification spec, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(spec, OrderType.CLOSE, null, null, instructionCallback, failureCallback);
        }

        public void PlaceStopOrder(StopOrderSpecification spec, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            Place(spec, OrderType.STOP, null, spec.StopPrice, instructionCallback, failureCallback);
        }

        public void CancelOrder(CancelOrderRequest cancelOrderRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            if (!Check(failureCallback)) return;
            instructionCallback(cancelOrderRequest.InstructionId);
            m_market.CancelOrder(Account, cancelOrderRequest);
        }

        public void AmendStops(AmendStopLossProfitRequest amendStopLossProfitRequest, OnInstructionResponse instructionCallback, OnFailure failureCallback)
        {
            if (!Check(failureCallback)) return;
            failureCallback(new FailureResponse(false, "Stop loss/profit offsets are not supported by this venue"));
        }

        public void RequestAccountState(AccountStateRequest accountStateRequest, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!Check(failureCallback)) return;
            var state = m_market.AccountState(Account);
            var positions = m_market.PositionsOf(Account);
            successCallback();
            Post(() => RaiseAccountState(state));
            foreach (var p in positions)
                Post(() => RaisePosition(p));
        }

        public void RequestHistoricMarketData(IHistoricMarketDataRequest request, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!Check(failureCallback)) return;
            List<Uri> uris;
            try { uris = m_market.History(request); }
            catch (ArgumentException e)
            {
                failureCallback(new FailureResponse(false, e.Message));
                return;
            }
            successCallback();
            Post(() => { var h = HistoricMarketDataReceived; if (h != null) h(request.InstructionId, uris); });
        }

        public void RequestHeartbeat(HeartbeatRequest heartbeatRequest, OnSuccess successCallback, OnFailure failureCallback)
        {
            if (!Check(failureCallback)) return;
            successCallback();
            Post(() => { var h = HeartbeatReceived; if (h != null) h(heartbeatRequest.Token); });
        }

        public void SearchInstruments(SearchRequest searchRequest, OnSearchResponse searchCallback, OnFailure onFailure)
        {
            if (!Check(onFailure)) return;
            bool more;
            var found = m_market.Search(searchRequest.QueryString, searchRequest.OffsetInstrumentId, out more);
            searchCallback(found, more);
        }

        public void OpenUri(Uri uri, OnUriResponse uriCallback, OnFailure onFailure)
        {
            if (!Check(onFailure)) return;
            using (var reader = new BinaryReader(File.OpenRead(uri.LocalPath)))
                uriCallback(uri, reader);
        }

        /// <summary>Runs the event stream on the calling thread until Stop or Logout.</summary>
        public void Start()
        {
            foreach (var action in m_events.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    var h = EventStreamFailed;
                    if (h != null) h(e);
                }
            }
        }

        public void Stop()
        {
            m_market.Detach(this);
            m_events.CompleteAdding();
        }

        public void Logout(OnSuccess successCallback, OnFailure onFailure)
        {
            m_logged_out = true;
            m_market.Detach(this);
            successCallback();
        }
    }
}
