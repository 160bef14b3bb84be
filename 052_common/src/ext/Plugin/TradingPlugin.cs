/*
 * Bridges a COM trading host to a paper-trading broker engine. Initialize stores the host
 * callbacks and creates the broker and its persistent-data proxy. Connect parses the connection
 * parameters, connects the broker and attaches handlers. From then on, broker quote, order,
 * position and account events are forwarded to the host, and host order calls are forwarded to the
 * broker. Initialize must run before Connect, and IsConnected gates order placement and
 * modification. Shared state is the per-symbol position cache, the list of stopped-out accounts
 * and the last forwarded quote of each type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using ATPluginInterfaceInterop;
using PaperTrading;
using BugSlayerClientNET;

namespace PaperTrading.Plugin
{
    /// <summary>
    /// COM exposes this class under the fixed ProgId and Guid, which the host uses to find it;
    /// changing either changes its registration identity.
    /// </summary>
    [Serializable]
    [ProgId("MCx86.PaperTradingPlugin.1")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("DB728E67-9FD7-4D27-8376-BD70D216C942")]
    public class TradingPlugin : 
        MTPA_ITradingPlugin,
        MTPA_ITradingPlugin3,
        MTPA_ITradingPluginOrdersModify,
        MTPA_ITradingPluginOrders3Modify,
        MTPA_ITradingPluginInfo,
        MTPA_ITradingPluginInfo2,
        MTPA_ITradingPluginInfo3,
        MTPA_ITradingPluginSymbology,
        MTPA_ITradingPluginSymbology2,
        MTPA_ITradingPluginSymbology3,
        MTPA_IPluginPropertiesInfo,
        MTPA_ITraderPropertiesInfo,
        MTPA_ITPSerializable,
        IPluginNativeChannel,
        IDataFeedProvider
    {
        /// <summary>
        /// Host callback interface; only the real-time quote handlers use it.
        /// </summary>
        private MTPA_HOST_ITradingPluginEvents m_adviser;
        /// <summary>
        /// Obtained with an 'as' cast, so it is null when the host lacks the third interface;
        /// Connect, Disconnect and every order, position and account handler call it without a
        /// check, so they require a host that implements it.
        /// </summary>
        private MTPA_HOST_ITradingPluginEvents3 m_adviser3;
        private IBroker m_broker;
        private ConnectionParams m_conn_params;
        private PersistantDataProxy m_persist_data;
        /// <summary>
        /// IDs of accounts already passed to stop-out. Accounts_Changed reads and writes it under a
        /// lock on the list itself.
        /// </summary>
        private List<string> StopAccounts = new List<string>();
        /// <summary>
        /// Last nonzero market position per symbol and account. Flat positions are removed, so a
        /// missing key means a previous position of zero.
        /// </summary>
        private readonly Dictionary<PositionKey, long> m_positions = new Dictionary<PositionKey, long>();
        /// <summary>
        /// The three cached prices start at NaN and the three cached symbols start at null, so the
        /// first quote of each type is forwarded. NonSerialized keeps them out of binary
        /// serialization.
        /// </summary>
        [NonSerialized]
        private double lastTrade = double.NaN;
        [NonSerialized]
        private double lastAsk = double.NaN;
        [NonSerialized]
        private double lastBid = double.NaN;
        [NonSerialized]
        private string lastTradeSymbol;
        [NonSerialized]
        private string lastAskSymbol;
        [NonSerialized]
        private string lastBidSymbol;

        /// <summary>
        /// Only clears the connection flag; the broker and host links are set later by Initialize.
        /// </summary>
        public TradingPlugin()
        {
            IsConnected = false;           
        }
        
        #region MTPA_ITradingPlugin

        /// <summary>
        /// Passes this plugin to EngineWrapper.CreateBroker, then wraps the broker in the
        /// persistent-data proxy that Accounts and getPersistentData read. Only stop and limit
        /// prices are declared modifiable.
        /// </summary>
        public void Initialize(MTPA_HOST_ITradingPluginEvents Host)
        {
            BugSlayerClientNET.BSClientNET.Activate();
            m_adviser = Host;
            m_adviser3 = Host as MTPA_HOST_ITradingPluginEvents3;
            m_broker   = EngineWrapper.CreateBroker(this);
            m_persist_data = new PersistantDataProxy(m_broker);
            ModifiableFields = MTPA_ModifiableOrderFields.ModifyStopPrice | MTPA_ModifiableOrderFields.ModifyLimitPrice;
        }

        /// <summary>
        /// Releases both host references and disposes the broker. Because m_broker is then null,
        /// this must be the last call on the plugin.
        /// </summary>
        public void Uninitialize()
        {
            Utils.FinalReleaseComRef(ref m_adviser);
            Utils.FinalReleaseComRef(ref m_adviser3);
            m_broker.Dispose();
            m_broker = null;
        }

        /// <summary>
        /// The PluginConnectionParams assignment must come first, because m_broker.Connect reads
        /// DataID from the m_conn_params it sets. Disconnect detaches the same handlers.
        /// </summary>
        public void Connect(object Params)
        { 
            PluginConnectionParams = Params;
            m_broker.Connect(m_conn_params.DataID); 
            m_broker.SymbolDataProvider.OnAsk   += SymbolDataProvider_OnAsk;
            m_broker.SymbolDataProvider.OnBid   += SymbolDataProvider_OnBid;
            m_broker.SymbolDataProvider.OnTrade += SymbolDataProvider_OnTrade;
            m_broker.Orders.OnMessage += Orders_Message;
            m_broker.Orders.Changed   += Orders_Changed;
            m_broker.Orders.OnOrderState += Order_Changed;
            m_broker.Positions.Changed   += Positions_Changed;
            m_broker.Accounts.Changed    += Accounts_Changed;
            IsConnected = true;
            m_adviser3.OnConnectionState(MTPA_ConnectionState.csProviderConnectionSuccessful, "Connected to Paper Trading");
        }

        /// <summary>
        /// Marks the plugin disconnected and drops every quote subscription. Orders_Message calls
        /// it before the full Disconnect.
        /// </summary>
        private void OnConnectionLost(string msg)
        {
            IsConnected = false;
            m_broker.SymbolDataProvider.UnsubscribeAll();
        }

        /// <summary>
        /// Every broker message reaches the host as a trader message. A lost-connection code also
        /// clears subscriptions and then runs Disconnect, which notifies the host and detaches all
        /// handlers.
        /// </summary>
        void Orders_Message(int trader_id, string msg, MTPA_ErrorCodes err_code)
        {
            m_adviser3.OnMessage(trader_id, MTPA_MessageType.mtTrader, err_code, msg);
            if (MTPA_ErrorCodes.ecTwsLostConnection == err_code)
            {
                OnConnectionLost(msg);
                Disconnect();
            }
        }

        /// <summary>
        /// For each account, pushes the raw values and a hidden simulation flag, then checks for
        /// stop-out. Example: FreeMargin -50 with FreezeCapital 200 adds the account and calls
        /// StopOut. A later update with the same values is skipped while the broker still holds a
        /// market order for that account. Once free margin is positive or no capital is frozen, the
        /// account is removed from the list.
        /// </summary>
        void Accounts_Changed(params Account[] _items)
        {
            foreach (Account account in _items)
            {
                m_adviser3.OnAccountUpdatesEx(account.ID, "#hidden:isSim", "true");
                m_adviser3.OnAccountUpdatesEx(account.ID, "Margin", account.FreezeCapital.ToString(CultureInfo.InvariantCulture) );
                m_adviser3.OnAccountUpdatesEx(account.ID, "Free Margin", account.FreeMargin.ToString(CultureInfo.InvariantCulture) );
                m_adviser3.OnAccountUpdates  (account.ID, MTPA_AccountAttribites.aaAvailFunds, account.AvailableCapital);
                m_adviser3.OnAccountUpdates  (account.ID, MTPA_AccountAttribites.aaEquityWithLoanValue,   account.Equity);
                m_adviser3.OnAccountUpdates  (account.ID, MTPA_AccountAttribites.aaTotalPositionsPNL, account.OpenPL);
                
                m_adviser3.OnAccountUpdatesEx(account.ID, "Currency",       account.Currency);
                lock (StopAccounts)
                {
                    if (account.FreeMargin <= 0 && account.FreezeCapital > 0)
                    {
                        if (StopAccounts.Contains(account.ID) && m_broker.Orders.ContainMarketOrder(account.ID))
                            continue;
                        StopAccounts.Add(account.ID);
                        ProcessStopOut(account);
                    }
                    else
                        StopAccounts.Remove(account.ID);
                }
            }
        }

        /// <summary>
        /// Delegates the stop-out to the broker.
        /// </summary>
        private void ProcessStopOut(Account account)
        {
            m_broker.StopOut(account);
        }

        /// <summary>
        /// Realized PnL is sent only when the position shrank or changed sign; otherwise 0 is sent.
        /// Because &amp;&amp; binds tighter than ||, the sign test applies only when the previous
        /// position was nonzero. Examples: 5 to 2 shrinks, -3 to 2 flips, 0 to 4 sends 0. The
        /// market position is sent only when it changed, open PnL is always sent, and the cache is
        /// updated last.
        /// </summary>
        void Positions_Changed(params Position[] _items)
        {
            foreach (Position pos in _items)
            {
                string symbol = pos.Symbol.Info.asString();
                long   prev_mp = 0;
                PositionKey key = new PositionKey
                                      {
                                          Symbol = symbol,
                                          Account = pos.AccountName
                                      };
                m_positions.TryGetValue(key, out prev_mp);

                if (Math.Abs(prev_mp) > Math.Abs(pos.MP) || prev_mp != 0 && Math.Sign(prev_mp) != Math.Sign(pos.MP))
                {
                    m_adviser3.OnPositionUpdates2(symbol, pos.AccountName, MTPA_PositionAttribites.paRealizedPNL, pos.RealizedPL,
                                          CurrencyCodeToString(pos.Symbol.Info.SymbolCurrency));
                }
                else
                    m_adviser3.OnPositionUpdates2(symbol, pos.AccountName, MTPA_PositionAttribites.paRealizedPNL,0.0d,
                        CurrencyCodeToString(pos.Symbol.Info.SymbolCurrency));
                    

                if (prev_mp != pos.MP)
                {
                    m_adviser3.OnMarketPosition(symbol, pos.AccountName, pos.MP, pos.AvgPrice);
                    Trace.TraceInformation("Positions_Changed symbol={0}, Acc={1}, MP={2}, Avg={3}", symbol, pos.AccountName, pos.MP, pos.AvgPrice);
                }
                m_adviser3.OnPositionUpdates2(symbol, pos.AccountName, MTPA_PositionAttribites.paOpenPNL, pos.OpenPL,
                                                CurrencyCodeToString(pos.Symbol.Info.SymbolCurrency));
                if (pos.MP != 0)
                    m_positions[key] =(long) pos.MP;
                else
                    m_positions.Remove(key);
            }
        }
        /// <summary>
        /// Delegates to Utils so that every position update uses the same currency text.
        /// </summary>
        private string CurrencyCodeToString(MTPA_MCSymbolCurrency code)
        {
            return Utils.CurrencyCodeToString(code);
        }

        /// <summary>
        /// Forwards the order's full state to the host, with a null error message sent as an empty
        /// string, then traces the same values.
        /// </summary>
        void Order_Changed(Order _order)
        {
            m_adviser3.OnOrderState(_order.Symbol.Info.asString(),
                                    _order.AccountName,
                                    _order.OrderID,
                                    _order.Info,
                                    _order.Status,
                                    _order.FilledContracts,
                                    _order.AvgFillPrice,
                                    _order.LastFillPrice,
                                    _order.ID,
                                    string.IsNullOrEmpty(_order.ErrMsg)?"":_order.ErrMsg);

            Trace.TraceInformation(
                               "Orders_Changed Sym={0} Acc={1} OrderId={2} Order={3} Status={4} Filled={5} Avg={6} Last={7} ID={8} Msg={9}",
                               _order.Symbol.Info.asString(),
                               _order.AccountName,
                               _order.OrderID,
                               _order.Info.Type.ToString()+_order.Info.Action.ToString() + " " +
                               _order.Info.Category.ToString(),
                               _order.Status,
                               _order.FilledContracts,
                               _order.AvgFillPrice,
                               _order.LastFillPrice,
                               _order.ID,
                               string.IsNullOrEmpty(_order.ErrMsg)?"":_order.ErrMsg);
        }

        /// <summary>
        /// Subscribed in Connect, but it ignores the batches; the host hears about each order
        /// through Order_Changed.
        /// </summary>
        void Orders_Changed(params Order[] _items)
        {            
        }


        /// <summary>
        /// Notifies the host before the broker disconnects, then detaches the handlers. The
        /// position cache is cleared, so after a reconnect each position's first report is compared
        /// with a previous position of zero.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
            m_adviser3.OnConnectionState(MTPA_ConnectionState.csProviderDisconnected, "Disconnected from Paper Trading");
            m_broker.Disconnect();
            m_broker.Accounts.Changed     -= Accounts_Changed;
            m_broker.Positions.Changed    -= Positions_Changed;
            m_broker.Orders.Changed    -= Orders_Changed;
            m_broker.Orders.OnOrderState-= Order_Changed;
            m_broker.Orders.OnMessage     -= Orders_Message;
            m_broker.SymbolDataProvider.OnAsk         -= SymbolDataProvider_OnAsk;
            m_broker.SymbolDataProvider.OnBid         -= SymbolDataProvider_OnBid;
            m_broker.SymbolDataProvider.OnTrade       -= SymbolDataProvider_OnTrade;
            m_positions.Clear();
        }

        public void CreateTrader(string BrokerSymbolName, int _TraderID)//ITradingPlugin
		{
		}
		public void DeleteTrader(int _TraderID)//ITradingPlugin
		{
		}

        //obsolete
        public int PlaceOrder(
            int TraderId,
            string BrokerSymbolName,
            object AdditionalParams,
            MTPA_SOrder Order)
        {
            // The MTPA_SOrder overload is refused; orders go through the MTPA_SOrder3 overload
            // below.
            throw new NotSupportedException();
        }

		/// <summary>
		/// Only the order id reaches the broker; TraderId is ignored.
		/// </summary>
		public void CancelOrder(int TraderId, int OrderID)//ITradingPlugin
		{
            m_broker.CancelOrder(OrderID);
		}

        #endregion

        /// <summary>
        /// Set by Connect and cleared by Disconnect and OnConnectionLost. PlaceOrder and
        /// ModifyOrder return early while it is false.
        /// </summary>
        public bool IsConnected
        {
            get;
            private set;
        }


        /// <summary>
        /// Non-null parameters are parsed as an AdditionalParams string and their DefaultAccount is
        /// returned, even when empty. Null parameters fall back to the first stored account; with
        /// no stored accounts, indexing [0] throws IndexOutOfRangeException.
        /// </summary>
        private string AccountFromAddParams(object _add_params)
        {
            if (_add_params != null)
            {
                var par = AdditionalParams.FromString((string)_add_params);
                return par.DefaultAccount;
            }
            return Accounts[0];
        }

        /// <summary>
        /// Returns -1 without contacting the broker while disconnected. Otherwise it returns the
        /// broker's result. An empty Account argument is replaced from the additional parameters,
        /// but the trace logs the original argument.
        /// </summary>
        public int PlaceOrder(    
            int    TraderId,
            string BrokerSymbolName,
            string Account,
            object _add_params,
            MTPA_SOrder3 Order)
        {
            if (!IsConnected) return -1;

            string acc_id = Account;
            if (string.IsNullOrEmpty(Account))
                acc_id = AccountFromAddParams(_add_params);
            int res = m_broker.PlaceOrder(new PaperTrading.Instrument(BrokerSymbolName.asStruct()), acc_id,
                                 Order);
            Trace.TraceInformation(
                               "PlaceOrder Sym={0} Acc={1} Order={2}, Res={3}",
                               BrokerSymbolName,
                               Account,
                               Order.Type.ToString() + Order.Action.ToString() + " " +
                               Order.Category.ToString() + Order.Quantity.ToString() + "@(" + Order.StopPrice.ToString() + "," + Order.LimitPrice.ToString(),
                               res);

            return res;
        }

        /// <summary>
        /// Categories other than the three listed are only traced.
        /// </summary>
        public void RequestUpdates(MTPA_UpdatableItems _update_cat)
        {
            switch (_update_cat)
            {
                case MTPA_UpdatableItems.uiAccounts:
                    m_broker.Accounts.RequestUpdates();
                    break;
                case MTPA_UpdatableItems.uiMarketPosition:
                    m_broker.Positions.RequestUpdates();
                    break;
                case MTPA_UpdatableItems.uiOrders:
                    m_broker.Orders.RequestUpdates();
                    break;
            }
            Trace.TraceInformation("RequestUpdates {0}", _update_cat);

        }

        public void ModifyOrder(
            int TraderId, 
            int OrderID, 
            string BrokerSymbolName, 
            string Account,
            object AdditionalParams, 
            MTPA_SOrder Order, 
            MTPA_ModifiableOrderFields fFields)
        {
            // The MTPA_SOrder overload is refused; modifications go through the MTPA_SOrder3
            // overload.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Set once in Initialize to stop price plus limit price.
        /// </summary>
        public MTPA_ModifiableOrderFields ModifiableFields
        {
            get; private set;
        }
        
        /// <summary>
        /// Returns silently while disconnected. Only the order id, the order and the field mask
        /// reach the broker; the symbol, account and parameters are only logged.
        /// </summary>
        public void ModifyOrder(
            int TraderId, 
            int OrderID, 
            string BrokerSymbolName, 
            string Account,
            object AdditionalParams, 
            MTPA_SOrder3 Order,
            MTPA_ModifiableOrderFields fFields)
        {
            if (!IsConnected) return;
            Trace.TraceInformation(
                               "ModifyOrder Sym={0} Acc={1} Order={2}, OrderID={3}",
                               BrokerSymbolName,
                               Account,
                               Order.Type.ToString() + Order.Action.ToString() + " " +
                               Order.Category.ToString() + Order.Quantity.ToString() + "@(" + Order.StopPrice.ToString() + "," + Order.LimitPrice.ToString(),
                               OrderID);

            m_broker.ModifyOrder(OrderID, Order, fFields);
        }


        public MTPA_OrdrsProcessingBasis OrdresProcessingBasis
        {
            get { return MTPA_OrdrsProcessingBasis.obRealtime; }
        }

        /// <summary>
        /// Fixed class id returned to the host as the property window identifier.
        /// </summary>
        public string PropertyWindowCLSID
        {
            get { return "{80409103-d4df-4ea6-8c5b-cacb1c5e9d3d}"; }
        }

        public void RequestMarketPosition(string BrokerSymbolName)
        {
        }

        /// <summary>
        /// Subscribes on the broker; the resulting quotes come back through the three
        /// SymbolDataProvider handlers below.
        /// </summary>
        public void SubscribeToRT(string BrokerSymbolName)
        {
            Trace.TraceInformation("SubscribeToRT {0}", BrokerSymbolName);
            m_broker.SymbolDataProvider.Subscribe(BrokerSymbolName);
        }

        

        /// <summary>
        /// A trade is dropped when both price and symbol match the last one forwarded. Because one
        /// cache is shared by all symbols, interleaved ticks at the same price are all forwarded.
        /// Example: ES 100.5, then NQ 100.5, then ES 100.5 are all forwarded.
        /// </summary>
        void SymbolDataProvider_OnTrade(string symbol, double value)
        {
            if (lastTrade.Equals(value) && symbol == lastTradeSymbol)
                return;
            lastTrade = value;
            lastTradeSymbol = symbol;
            m_adviser.OnRealTime(symbol, MTPA_RTPriceType.rtLast, value);
        }

        /// <summary>
        /// Same de-duplication as trades, using the bid cache.
        /// </summary>
        void SymbolDataProvider_OnBid(string symbol, double value)
        {
            if (lastBid.Equals(value) && symbol == lastBidSymbol)
                return;
            lastBid = value;
            lastBidSymbol = symbol;
            m_adviser.OnRealTime(symbol, MTPA_RTPriceType.rtBid, value);
        }

        /// <summary>
        /// Same de-duplication as trades, using the ask cache.
        /// </summary>
        void SymbolDataProvider_OnAsk(string symbol, double value)
        {
            if (lastAsk.Equals(value) && symbol == lastAskSymbol)
                return;
            lastAsk = value;
            lastAskSymbol = symbol;
            m_adviser.OnRealTime(symbol, MTPA_RTPriceType.rtAsk, value);
        }


        /// <summary>
        /// Drops the broker subscription for this one symbol; OnConnectionLost drops all of them at
        /// once.
        /// </summary>
        public void UnsubscribeFromRT(string BrokerSymbolName)
        {
            Trace.TraceInformation("UnsubscribeFromRT {0}", BrokerSymbolName);
            m_broker.SymbolDataProvider.Unsubscribe(BrokerSymbolName);
        }

        #region MTPA_ITradingPluginSymbology

        /// <summary>
        /// Only the MTPA_MCSymbolInfo2 overload converts symbols; this one throws.
        /// </summary>
        public string get_BrokerSymbolName(MTPA_MCSymbolInfo MCSymbolInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Parses the broker name into its symbol struct and takes its category.
        /// </summary>
        public MTPA_MCSymbolCategories get_SymbolCategory(string BrokerSymbolName)
        {
            return BrokerSymbolName.asStruct().SymbolCategory;
        }

        #endregion

        #region MTPA_ITradingPluginInfo3
        /// <summary>
        /// The two MTPA_MCSymbolInfo2 conversions are inverses through the asStruct and asString
        /// extensions.
        /// </summary>
        public MTPA_MCSymbolInfo2 get_MCSymbolInfo(string BrokerSymbolName)
        {
            return BrokerSymbolName.asStruct();
        }

        public string get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolName)
        {
            return MCSymbolName.asString();
        }
        #endregion

        #region MTPA_ITPSerializable

        /// <summary>
        /// Stores the parameters as UTF-16 text, using the default parameters when the value is
        /// null.
        /// </summary>
        public byte[] SerializeConnectionParams(object Val)
        {
            return Encoding.Unicode.GetBytes(Val == null
                ? ConnectionParams.DEFAULT.ToString()
                : Val.ToString()
                );
        }

        /// <summary>
        /// Returns a string, except for a null stream, which returns the ConnectionParams.DEFAULT
        /// object. The PluginConnectionParams setter accepts both because it calls ToString before
        /// parsing.
        /// </summary>
        public object DeSerializeConnectionParams(byte[] Stream)
        {
            if (Stream == null)
                return ConnectionParams.DEFAULT;
            return Encoding.Unicode.GetString(Stream);
        }

        /// <summary>
        /// Null becomes the text of a freshly constructed AdditionalParams, encoded as UTF-16.
        /// </summary>
        public byte[] SerializeTraderAdditionalParams(object Val)
        {
            if (Val == null)
                return Encoding.Unicode.GetBytes(new AdditionalParams().AsString());
            return Encoding.Unicode.GetBytes(Val.ToString());
        }

        /// <summary>
        /// A null stream yields the text of a new AdditionalParams, so callers always receive a
        /// string.
        /// </summary>
        public object DeSerializeTraderAdditionalParams(byte[] Stream)
        {
            if (Stream == null)
                return new AdditionalParams().AsString();
            return Encoding.Unicode.GetString(Stream);
        }

        #endregion

        /// <summary>
        /// Re-deserialized from persistent data on every read, keeping the stored order. Returns an
        /// empty array before Initialize has created the proxy.
        /// </summary>
        public string[] Accounts
        {
            get
            {
                var ret = new List<string>();
                if (m_persist_data != null)
                {
                    var accs = AccountsInfoSerializer.Deserialize(m_persist_data.AccountData);                    
                    foreach (var account in accs)
                    {
                        ret.Add(account.Name);
                    }
                }
                return ret.ToArray();
            }
        }

        /// <summary>
        /// Alias that returns the same array as Accounts.
        /// </summary>
        public string[] AccountNames
        {
            get
            {
                return Accounts;
            }
        }

        /// <summary>
        /// Only the data-feed property is answered; every other property gives null.
        /// </summary>
        public object get_Property(MTPA_PluginProperties _property)
        {
            if (_property == MTPA_PluginProperties.pDataFeed)
                return DataFeed;
            return null;
        }

        /// <summary>
        /// Write-only. Null selects the defaults; any other value is parsed from its ToString text.
        /// </summary>
        public object PluginConnectionParams
        {
            set
            {
                if (value == null)
                    m_conn_params = ConnectionParams.DEFAULT;
                else
                    m_conn_params = ConnectionParams.FromString(value.ToString());
            }
        }

        public object TraderAdditionalParams
        {
            get; set;
        }

        /// <summary>
        /// Opens the requested data set on the single shared proxy and returns that same instance,
        /// so every caller sees the most recently opened DataID.
        /// </summary>
        public IPersistentDataProxy getPersistentData(string DataID)
        {
            m_persist_data.Open(DataID, false);
            return m_persist_data;                
        }

        /// <summary>
        /// Empty until connection parameters have been set.
        /// </summary>
        public string DataFeed
        {
            get { return m_conn_params == null ? "" : m_conn_params.DataSource; }
        }

        /// <summary>
        /// For the account property, an empty default account falls back to the first stored
        /// account. Unlike AccountFromAddParams, null parameters give an empty string here.
        /// </summary>
        public object get_Property(int TraderId, object _additional_params, MTPA_TraderProperties _property)
        {
            if (_property == MTPA_TraderProperties.tpAccount)
            {
                if (_additional_params != null)
                {
                    var par = AdditionalParams.FromString((string) _additional_params);
                    if (String.IsNullOrEmpty(par.DefaultAccount))
                        return Accounts[0];
                    return par.DefaultAccount;
                }
                return "";
                
            }

            return null;
        }


        /// <summary>
        /// Day is the only time-in-force offered, whatever the order category.
        /// </summary>
        public int[] get_SupportedTIFs(MTPA_OrdrCtgry OrderCategory)
        {
            return new []{(int)MTPA_TimeInForce.tifDay};
        }


        /// <summary>
        /// Dictionary key for m_positions. As a struct, it compares field by field, so equal symbol
        /// and account strings find the same entry.
        /// </summary>
        private struct PositionKey
        {
            public string Symbol;
            public string Account;
        }


    }
}
