using System;
using System.Diagnostics;
using Com.Lmax.Api;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Position;
using LMAX.Common;
using static LMAX.Common.Utils;

namespace LMAX.Server
{
    /// <summary>
    /// Order instructions and the account's trading data (ITrading, ITradingData) over the core's session: places
    /// market, limit and stop orders with a new instruction id (tracked in Orders until the venue reports them),
    /// cancels them, and passes on the account's position and account-state events while logged in.
    /// </summary>
    sealed class Trading : MarshalByRefObjectInfiniteLifeTime, ITrading, ITradingData, IDisposable
    {
        readonly ServerCoreImplSingleton.ServerCoreImpl m_ctx;
        readonly Orders m_orders;
        volatile bool disposed;

        public Trading(ServerCoreImplSingleton.ServerCoreImpl _ctx)
        {
            m_ctx = _ctx;
            m_orders = new Orders(_ctx);
            m_ctx.ConnectionStateChanged += _ConnectionStateChanged;
        }

        void _ConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
        {
            switch (_new_state)
            {
                case ConnectionState.Login:
                    m_ctx.Session.PositionChanged += _PositionChanged;
                    m_ctx.Session.AccountStateUpdated += _AccountStateUpdated;
                    break;
                case ConnectionState.Logout:
                case ConnectionState.Connecting:
                    if (_old_state == ConnectionState.Login)
                    {
                        m_ctx.Session.PositionChanged -= _PositionChanged;
                        m_ctx.Session.AccountStateUpdated -= _AccountStateUpdated;
                    }
                    break;
            }
        }

        void _PositionChanged(PositionEvent _position)
        {
            var h = PositionChanged;
            if (null != h) m_ctx.Async(() => h(_position));
        }

        void _AccountStateUpdated(AccountStateEvent _state)
        {
            var h = AccountStateUpdated;
            if (null != h) m_ctx.Async(() => h(_state));
        }

        #region ITradingData

        public AccountDetails Account
        {
            get
            {
                if (!m_ctx.IsLoggedIn) throw new NotLoggedException("account");
                return m_ctx.Session.AccountDetails;
            }
        }

        public IOrders Orders { get { return m_orders; } }

        public event OnPositionEvent PositionChanged;
        public event OnAccountStateEvent AccountStateUpdated;

        #endregion

        #region ITrading

        public string PlaceOrder(OrderPlaceParams _params)
        {
            if (!m_ctx.IsLoggedIn) throw new NotLoggedException("place order");

            string id = RequestIDGenStr;
            decimal qty = _params.SignedQuantity;
            m_orders.Add(_params, id);
            try
            {
                OnInstructionResponse ok = _id => Trace.TraceInformation("order {0} accepted", _id);
                switch (_params.Category)
                {
                    case OrderCategory.Market:
                        m_ctx.Session.PlaceMarketOrder(new MarketOrderSpecification(id, _params.InstrumentID, qty, _params.TIF), ok, FailureCallback("place market order"));
                        break;
                    case OrderCategory.Limit:
                        m_ctx.Session.PlaceLimitOrder(new LimitOrderSpecification(id, _params.InstrumentID, (decimal)_params.Price, qty, _params.TIF), ok, FailureCallback("place limit order"));
                        break;
                    case OrderCategory.Stop:
                        m_ctx.Session.PlaceStopOrder(new StopOrderSpecification(id, _params.InstrumentID, (decimal)_params.Price, qty, _params.TIF), ok, FailureCallback("place stop order"));
                        break;
                }
            }
            catch (LMAXException e)
            {
                m_orders.Remove(_params, id, e.Message);
                throw;
            }
            return id;
        }

        public void CancelOrder(long _instrument_id, string _order_id)
        {
            if (!m_ctx.IsLoggedIn) throw new NotLoggedException("cancel order");
            m_ctx.Session.CancelOrder(new CancelOrderRequest(RequestIDGenStr, _instrument_id, _order_id),
                _id => Trace.TraceInformation("cancel {0} of {1} accepted", _id, _order_id), FailureCallback("cancel order " + _order_id));
        }

        public void RequestAccountState()
        {
            if (!m_ctx.IsLoggedIn) throw new NotLoggedException("account state");
            m_ctx.Session.RequestAccountState(new AccountStateRequest(), () => { }, FailureCallback("account state"));
        }

        #endregion

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            m_ctx.ConnectionStateChanged -= _ConnectionStateChanged;
            m_orders.Dispose();
        }
    }
}
