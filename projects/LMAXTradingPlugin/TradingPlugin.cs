using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ATPluginInterfaceInterop;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.Position;
using LMAX.Common;
using LMAX.Server.Proxy;
using LMAX.TradingPlugin;

namespace DORSANIX.TradingPlugin
{
    /// <summary>
    /// The LMAX trading plug-in the platform core creates (its settings window is TradingPluginPropWnd): connects to
    /// the LMAX server through LMAXServerProxy with the connection parameters the window stored, lists the account,
    /// maps symbols, passes real-time prices, places and cancels orders, modifies them by cancel and re-place
    /// (OrderTable/SActiveOrder), and reports order states, positions and account values to the core.
    /// </summary>
    [ComVisible(true)]
    [Guid("d31a4ce9-c34e-48aa-90d3-07b986fb1ec8")]
    [ProgId("PS64.LMAXTradingPlugin.1")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class TradingPlugin : Utils.MarshalByRefObjectInfiniteLifeTime,
        MTPA_ITradingPlugin3, MTPA_ITradingPluginInfo2, MTPA_ITradingPluginSymbology3, MTPA_ITradingPluginOrders3Modify
    {
        const string c_ctx = "Trading";

        readonly object m_sync = new object();
        readonly OrderTable m_orders;
        readonly Dictionary<int, string> m_traders = new Dictionary<int, string>();
        readonly Dictionary<string, RTDataRequest> m_rt = new Dictionary<string, RTDataRequest>();
        MTPA_HOST_ITradingPluginEvents3 m_host;
        LMAXServerProxy m_proxy;

        public TradingPlugin()
        {
            m_orders = new OrderTable(this);
        }

        ILMAXServer Service
        {
            get
            {
                if (null == m_proxy || !m_proxy.Service.Connection.IsLoggedIn)
                    throw new COMException("Not connected to LMAX", 1);
                return m_proxy.Service;
            }
        }

        #region MTPA_ITradingPlugin

        public void Initialize(MTPA_HOST_ITradingPluginEvents Host)
        {
            m_host = (MTPA_HOST_ITradingPluginEvents3)Host;
        }

        public void Uninitialize()
        {
            Disconnect();
            m_host = null;
        }

        public void Connect(object ConnectionParams)
        {
            LoginParams lp;
            try { lp = ConnectionParams.ToString().FromString<LoginParams>(); }
            catch (SystemException) { lp = ParamsStorage.Load(c_ctx); }

            Disconnect();
            m_host.OnConnectionState(MTPA_ConnectionState.csConnecting, lp.Url);
            var proxy = new LMAXServerProxy(lp);
            if (!proxy.Service.Connection.IsLoggedIn)
            {
                string reason = string.IsNullOrEmpty(proxy.LogoutReason) ? "Can't connect to " + lp.Url : proxy.LogoutReason;
                proxy.Dispose();
                m_host.OnConnectionState(MTPA_ConnectionState.csProblems, reason);
                return;
            }

            m_proxy = proxy;
            var server = m_proxy.Service;
            server.Connection.ConnectionStateChanged += OnConnectionStateChanged;
            server.TradingData.Orders.Added += OnOrders;
            server.TradingData.Orders.Changed += OnOrders;
            server.TradingData.PositionChanged += OnPosition;
            server.TradingData.AccountStateUpdated += OnAccountState;
            m_host.OnConnectionState(MTPA_ConnectionState.csConnected, server.Connection.LoggedInUserName);
        }

        public void Disconnect()
        {
            var proxy = m_proxy;
            m_proxy = null;
            if (null == proxy) return;

            var server = proxy.Service;
            server.Connection.ConnectionStateChanged -= OnConnectionStateChanged;
            server.TradingData.Orders.Added -= OnOrders;
            server.TradingData.Orders.Changed -= OnOrders;
            server.TradingData.PositionChanged -= OnPosition;
            server.TradingData.AccountStateUpdated -= OnAccountState;
            foreach (var rq in m_rt.Values)
                server.Symbology.RT.UnSubscribeFromRT(rq, OnRealTime);
            m_rt.Clear();
            proxy.Dispose();
            if (null != m_host) m_host.OnConnectionState(MTPA_ConnectionState.csDisconnected, "");
        }

        public bool IsConnected
        {
            get { return null != m_proxy && m_proxy.Service.Connection.IsLoggedIn; }
        }

        public void CreateTrader(string BrokerSymbolName, int TraderID)
        {
            lock (m_traders) m_traders[TraderID] = BrokerSymbolName;
        }

        public void DeleteTrader(int TraderID)
        {
            lock (m_traders) m_traders.Remove(TraderID);
        }

        public int PlaceOrder(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order)
        {
            var instr = Instrument(BrokerSymbolName);
            string account = string.IsNullOrEmpty(Account) ? DefaultAccount : Account;
            var ao = new SActiveOrder(Order, BrokerSymbolName, account, instr.MyID);
            if (!ao.IsSupportedOrder())
                throw new COMException("Unsupported order category " + Order.Category, 1);
            lock (m_sync)
            {
                string id = Place(ao);
                return m_orders.OnNewActiveOrder(id, ao);
            }
        }

        public void CancelOrder(int TraderID, int OrderID)
        {
            var ao = m_orders.ActiveOrder(OrderID);
            if (null == ao)
                throw new COMException("Unknown order " + OrderID, 1);
            Cancel(ao);
        }

        public void RequestUpdates(MTPA_UpdatableItems UpdateCategory)
        {
            if ((UpdateCategory & (MTPA_UpdatableItems.uiAccountSummary | MTPA_UpdatableItems.uiPositions)) != 0)
                Service.Trading.RequestAccountState();
            if ((UpdateCategory & MTPA_UpdatableItems.uiOrders) != 0)
                OnOrders(Service.TradingData.Orders.Items);
        }

        #endregion

        #region MTPA_ITradingPluginInfo2

        public MTPA_OrdrsProcessingBasis OrdresProcessingBasis
        {
            get { return MTPA_OrdrsProcessingBasis.MTPA_PROCESS_PER_TRADER; }
        }

        public string PropertyWindowCLSID
        {
            get { return "{" + TradingPluginPropWnd.my_clsid + "}"; }
        }

        public string[] Accounts
        {
            get { return new[] { DefaultAccount }; }
        }

        public string[] AccountNames
        {
            get { return new[] { Service.TradingData.Account.Username }; }
        }

        string DefaultAccount
        {
            get { return Service.TradingData.Account.AccountId.ToString(CultureInfo.InvariantCulture); }
        }

        #endregion

        #region MTPA_ITradingPluginSymbology3

        public string get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            var instr = Service.SymbolFinder.GetByName(MCSymbolInfo.SymbolName);
            return instr == LMAX.Common.Instrument.Empty ? string.Empty : instr.Name;
        }

        public MTPA_MCSymbolInfo2 get_MCSymbolInfo(string BrokerSymbolName)
        {
            var instr = Service.SymbolFinder.GetByName(BrokerSymbolName);
            return instr == LMAX.Common.Instrument.Empty ? SymbolUtils.DefaultMCSymbol(BrokerSymbolName) : SymbolUtils.MTPA_MCSymbolInfo2FromInstrument(instr);
        }

        public void SubscribeToRT(string BrokerSymbolName)
        {
            var instr = Instrument(BrokerSymbolName);
            lock (m_rt)
            {
                if (m_rt.ContainsKey(BrokerSymbolName)) return;
                var rq = new RTDataRequest(instr, FieldType.AskBid);
                m_rt[BrokerSymbolName] = rq;
                Service.Symbology.RT.SubscribeToRT(rq, OnRealTime);
            }
        }

        public void UnsubscribeFromRT(string BrokerSymbolName)
        {
            lock (m_rt)
            {
                RTDataRequest rq;
                if (!m_rt.TryGetValue(BrokerSymbolName, out rq)) return;
                m_rt.Remove(BrokerSymbolName);
                Service.Symbology.RT.UnSubscribeFromRT(rq, OnRealTime);
            }
        }

        #endregion

        #region MTPA_ITradingPluginOrders3Modify

        public MTPA_ModifiableOrderFields ModifiableFields
        {
            get { return MTPA_ModifiableOrderFields.MOF_PRICE | MTPA_ModifiableOrderFields.MOF_QTY; }
        }

        /// <summary>Modifies by cancelling the working order; the order is placed again with the new values once
        /// the venue reports it cancelled (OnOrders).</summary>
        public void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields fFields)
        {
            var old = m_orders.ActiveOrder(OrderID);
            if (null == old)
                throw new COMException("Unknown order " + OrderID, 1);
            var ao = new SActiveOrder(Order, old.Symbol, old.Account, old.SymbolID) { MC_ID = OrderID };
            lock (m_sync)
            {
                if (SActiveOrder.eModeAction.eOMCancel == m_orders.ModifyOrder(ao, fFields))
                    Cancel(m_orders.ActiveOrder(OrderID));
            }
        }

        #endregion

        #region the order book-keeping

        /// <summary>The broker symbol of an LMAX instrument id (SActiveOrder of orders the platform did not place).</summary>
        internal string BrokerSymbol(long _instrument_id)
        {
            LMAX.Common.Instrument instr;
            return Service.Symbology.TryGetByID(_instrument_id.ToString(CultureInfo.InvariantCulture), out instr) ? instr.Name : string.Empty;
        }

        LMAX.Common.Instrument Instrument(string _name)
        {
            var instr = Service.SymbolFinder.GetByName(_name);
            if (instr == LMAX.Common.Instrument.Empty)
                throw new COMException("Unknown symbol " + _name, 1);
            return instr;
        }

        string Place(SActiveOrder _ao)
        {
            try
            {
                return Service.Trading.PlaceOrder(_ao.OrderPlaceParams);
            }
            catch (LMAXException e)
            {
                throw new COMException(e.Message, 1);
            }
        }

        void Cancel(SActiveOrder _ao)
        {
            try
            {
                Service.Trading.CancelOrder(_ao.SymbolID, _ao.BrokerID);
            }
            catch (LMAXException e)
            {
                throw new COMException(e.Message, 1);
            }
        }

        void OnOrders(Order[] _orders)
        {
            lock (m_sync)
            {
                foreach (var order in _orders)
                {
                    try
                    {
                        OnOrder(order);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(e.ToString());
                    }
                }
            }
        }

        void OnOrder(Order _order)
        {
            SActiveOrder.eModeAction action;
            int mc_id = m_orders.OnAOState(_order, out action);
            if (SActiveOrder.eModeAction.eOASkip == action)
                return;

            var ao = m_orders.ActiveOrder(mc_id);
            if (SActiveOrder.eModeAction.eOMPlace == action)
            {
                // cancelled for a modification (or its re-placement rejected): place it with the new (or old) values
                m_orders.AddFinalizedBroker(ao.BrokerID);
                string id;
                try { id = Place(ao); }
                catch (COMException e)
                {
                    Report(ao, e.Message);
                    m_orders.FinalizeOrder(mc_id);
                    return;
                }
                m_orders.OnNewActiveOrder(mc_id, id, ao);
                return;
            }

            Report(ao, _order.RejectReason);
            if (ao.is_final)
                m_orders.FinalizeOrder(mc_id);
        }

        void Report(SActiveOrder _ao, string _message)
        {
            var host = m_host;
            if (null == host) return;
            host.OnOrderState(_ao.Symbol, _ao.Account, _ao.MC_ID, _ao.Order3, _ao.State, _ao.Filled, _ao.FilledPriceD, _ao.FilledPriceD,
                _ao.BrokerSpecificID ?? string.Empty, _message ?? string.Empty);
        }

        #endregion

        #region prices, positions, account

        void OnRealTime(RTTick[] _ticks)
        {
            var host = m_host;
            if (null == host) return;
            foreach (var tick in _ticks)
            {
                string symbol = BrokerSymbol(tick.InstrumentID);
                host.OnRealTime(symbol, SymbolUtils.MCTickType(tick.Field), tick.Data.Price);
            }
        }

        void OnPosition(PositionEvent _position)
        {
            var host = m_host;
            if (null == host || null == m_proxy) return;
            LMAX.Common.Instrument instr;
            if (!m_proxy.Service.Symbology.TryGetByID(_position.InstrumentId.ToString(CultureInfo.InvariantCulture), out instr)) return;
            host.OnMarketPosition(instr.Name, _position.AccountId.ToString(CultureInfo.InvariantCulture), (int)_position.OpenQuantity, Utils.AvgPrice(_position, instr));
        }

        void OnAccountState(AccountStateEvent _state)
        {
            var host = m_host;
            if (null == host) return;
            string account = _state.AccountId.ToString(CultureInfo.InvariantCulture);
            host.OnAccountUpdates(account, MTPA_AccountAttribites.MTPA_AC_CASH_BALANCE, (double)_state.Balance);
            host.OnAccountUpdates(account, MTPA_AccountAttribites.MTPA_AC_AVAILABLE_FUNDS, (double)_state.AvailableFunds);
            host.OnAccountUpdates(account, MTPA_AccountAttribites.MTPA_AC_UNREALIZED_PL, (double)_state.UnrealisedProfitAndLoss);
        }

        void OnConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state)
        {
            var host = m_host;
            if (null == host) return;
            switch (_new_state)
            {
                case ConnectionState.Login: host.OnConnectionState(MTPA_ConnectionState.csConnected, ""); break;
                case ConnectionState.Connecting: host.OnConnectionState(MTPA_ConnectionState.csConnecting, "Reconnecting"); break;
                case ConnectionState.Logout: host.OnConnectionState(MTPA_ConnectionState.csDisconnected, ""); break;
            }
        }

        #endregion
    }
}
