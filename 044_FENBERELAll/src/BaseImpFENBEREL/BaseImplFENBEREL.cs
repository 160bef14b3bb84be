using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Drawing;
using System.Management;

using System.Reflection;


using Fenvivia;
using Fenvivia.Gw;

using ATPluginInterface;
using SvcGuide;
using MdcCSApi;
namespace FENBEREL
{
    /// <summary>
    /// Abstract plugin base: a subclass supplies PropertyWindowCLSID and the brokerage-specific
    /// constructor arguments. It is marked ComVisible so the host can reach it through COM. The
    /// explicit MTPA_ interface members further down are the calls that come from the host. The
    /// public overrides are callbacks from the inherited trading center, and they turn broker order
    /// events into host order states.
    /// </summary>
    [ComVisible(true)]
    public abstract class BaseImplFENBEREL : Fenvivia.BrokerConnectionsTradingCenter,
    ////////////////////////////////
    // 版本資訊
    MTPA_ITradingPluginInfo
    // ITradingPlugin

    , MTPA_ITradingPlugin
    ////////////////////////////////
    // MTPA_ITradingPlugin3
    , MTPA_ITradingPlugin3
    ////////////////////////////////
    // ITPSerializable
    , MTPA_ITPSerializable
    /////////////////////////////////
    // MTPA_ITradingPluginInfo2
    , MTPA_ITradingPluginInfo2
    ////////////////////////////////
    // MTPA_ITradingPluginSymbology
    , MTPA_ITradingPluginSymbology
    ////////////////////////////////
    // MTPA_ITradingPluginSymbology2
    , MTPA_ITradingPluginSymbology2
    ////////////////////////////////
    // MTPA_ITradingPluginSymbology3

    , MTPA_ITradingPluginSymbology3
    ////////////////////////////////
    // MTPA_ITradingPluginOrdersModify
    , MTPA_ITradingPluginOrdersModify
    ////////////////////////////////
    // MTPA_ITradingPluginOrders3Modify
    , MTPA_ITradingPluginOrders3Modify
    ////////////////////////////////
    // MTPA_ITraderPropertiesInfo
    , MTPA_ITraderPropertiesInfo
    , IDisposable
    {

        /// <summary>
        /// Holds the one-shot resubscribe timer that OnChange creates when a quote arrives with
        /// session state 10. A later state-10 event replaces it, so only the newest pending
        /// resubscribe is referenced from here.
        /// </summary>
        System.Threading.Timer subscribetimer;
        /// <summary>
        /// In this class m_timer is only disposed, in Uninitialize. It is protected so a subclass
        /// can create it.
        /// </summary>
        protected System.Threading.Timer m_timer;

        /// <summary>
        /// Records the newest tick time seen for one broker symbol. checkTickTime compares each
        /// incoming tick against it to drop ticks that arrive too late.
        /// </summary>
        private class SymbolTimeObj
        {
            public string symbol;
            public DateTime currentdt;
            public SymbolTimeObj(string s, DateTime d) { 
                this.symbol = s;
                this.currentdt = d;
            }
        }
        /// <summary>
        /// Keyed by the broker symbol carried in strTick[0]. Only tickParse reaches it, through
        /// checkTickTime, so it is read and written only on washTread.
        /// </summary>
        private SortedDictionary<string, SymbolTimeObj> SymbolTimeList = new SortedDictionary<string, SymbolTimeObj>();

        /// <summary>
        /// Three-letter commodity prefixes. When IsOnlyTradeT is on, OnChange drops TAIFEX ticks
        /// for these prefixes before 7:00 or after 17:59 local time.
        /// </summary>
        private List<string> grpA = new List<string>() { "RTF", "RHF", "RHO", "RTO", "XEF", "XJF", "TGF", "GDF", "TGO", "TJF" };

        // ADVISER 物件.
        protected MTPA_HOST_ITradingPluginEvents Adviser_;
        /// <summary>
        /// Set from the same host object as Adviser_ in Initialize and cleared in Uninitialize.
        /// Order, account, position and connection reports go through Adviser3_. Real-time prices
        /// and log messages go through Adviser_.
        /// </summary>
        protected MTPA_HOST_ITradingPluginEvents3 Adviser3_;

        /// <summary>
        /// The host-side half of the connection status. The IsConnected property reports it
        /// combined with the inherited IsConnected. It becomes true on the Connected state or when
        /// Connect finds the link already up. Disconnect paths set it back to false.
        /// </summary>
        private bool MCIsConnected_ = false;
        public abstract string PropertyWindowCLSID { get; }

        /// <summary>
        /// Shown by PlaceOrder when an AP trader cannot be created. The constructor gives it the
        /// plugin icon.
        /// </summary>
        APMessageForm MCNotifyMessageForm_ = new APMessageForm();

        #region BAse 
        string logPreFileName_ = "";
        /// <summary>
        /// Set by MTPA_ITradingPlugin.Connect. While it is true, SetConnectionState forwards every
        /// broker state to the host. It is cleared when Connected or one of the disconnect states
        /// arrives, and after that only disconnect states are forwarded.
        /// </summary>
        bool isMCConnectChgCall = false;
        /// <summary>
        /// A hidden control whose handle is created in the constructor. Invoke and BeginInvoke on
        /// it therefore run delegates on the constructing thread. Worker threads use it to deliver
        /// order reports to the host. It is disposed as the last step of Uninitialize.
        /// </summary>
        System.Windows.Forms.Control m_InvokeControl = new System.Windows.Forms.Control();
        /// <summary>
        /// Convenience constructor: it passes default(EnBrokerage) to the full constructor, so
        /// MCDfGuide is built for the default brokerage value.
        /// </summary>
        public BaseImplFENBEREL(
            string commonRegKey,
            string defaultLogPath,
            string logPreFileName,
            Icon icon,
            string caption, bool checkWebVer)
            : this(commonRegKey, defaultLogPath, logPreFileName, icon, caption, checkWebVer, default(EnBrokerage))
        {
        }

        /// <summary>
        /// Builds the feed and wash machinery but starts none of it. The guide, the feed thread,
        /// the report timer and the watchdog all wait for MTPA_ITradingPlugin.Initialize.
        /// </summary>
        public BaseImplFENBEREL(
            string commonRegKey,
            string defaultLogPath,
            string logPreFileName,
            Icon icon,
            string caption, bool checkWebVer, EnBrokerage brok)
            : base(commonRegKey, defaultLogPath, logPreFileName, icon, caption, checkWebVer)
        {
            MCNotifyMessageForm_.Icon = icon;
            // Forces the handle to be created now, which binds m_InvokeControl to this thread.
            // Without a handle, the Invoke calls used for asynchronous order reports would have no
            // thread to marshal to.
            m_InvokeControl.CreateControl();
            logPreFileName_ = logPreFileName;
            // WM has to exist before VerionLog and before any tick or order handler runs, because
            // those paths call it without checking.
            WM = new WashMachine(this);
            VerionLog();
            // The handlers are attached here, before Initialize calls mcdfGuide.Start. This
            // ensures the first guide state and the first quote are not missed.
            mcdfGuide = new MCDfGuide(brok);
            mcdfGuide.evGuideMessage += new ConnectionGuideMessage(mcdfGuide_evGuideMessage);
            mcdfGuide.evOnChange += new ArkOnChange(OnChange);
            mcdfGuide.OnLog += new ConnectGuide.OnLogEvent(mcdfGuide_OnLog);
            // A timer built with only a callback does not fire until Change is called. Initialize
            // arms it at 10 s and then every 30 s, and Uninitialize disarms it with -1.
            WashThreadCheckTimer = new System.Threading.Timer(new TimerCallback(checkWashTread));
            // The thread is created but not started. DataFeedThreadStart starts it. If this thread
            // has died, checkWashTread replaces it with a fresh one.
            washTread = new Thread(new ThreadStart(DataFeed_ThreadProcess));
            GC.KeepAlive(washTread);
            // A WinForms timer, so Tick runs on the thread that created it, through that thread's
            // message loop. The 1000 ms interval sets how often each report key can reach the
            // host: at most once per second.
            TickTimer = new System.Windows.Forms.Timer();
            TickTimer.Interval = 1000;
            TickTimer.Tick += new EventHandler(TickTimer_Tick);
        }

        // AP--TraderId--MC
        SortedList<int, MCTrader> MCTraderList = new SortedList<int, MCTrader>();
        /// <summary>
        /// Maps an AP trader ID to its host trader ID. PlaceOrder also uses it as a marker: an AP
        /// trader found here is already listed in Acccout2Traders and BrokerSymbol2Traders.
        /// DeleteAPTraders removes entries from it.
        /// </summary>
        SortedList<int, int> APTrder2MCTrader = new SortedList<int, int>();
        /// <summary>
        /// Maps an MC order ID to whether a modify is in progress. ModifyOrder2 sets it to true.
        /// OnOrderCanceled, OnOrderFilled and OnOrderSubmitted read it to decide whether a broker
        /// event is the cancel half of a modify. ModifyStateChange clears it.
        /// </summary>
        SortedList<int, bool> ModifyOrderState = new SortedList<int, bool>();

        /// <summary>
        /// Static, so every plugin instance in the process shares it. It holds the host's
        /// MTPA_SOrder3 by order ID text. OnOrderState and OnOrderFilled read the order side and
        /// prices from it. Uninitialize clears it.
        /// </summary>
        private static readonly SortedList<string, MTPA_SOrder3> m_orders = new SortedList<string, MTPA_SOrder3>();
        /// <summary>
        /// Maps an OCO group ID to the first AP OCO group ID. In this class it is only cleared in
        /// Uninitialize.
        /// </summary>
        private static readonly Dictionary<int, int> OCOGroup_IDs = new Dictionary<int, int>();// Key TD's OCO GroupId. Value = 1st AP_OCO_GrpID.


        //群組帳號
        AccGroupMods AccGroupMods_ = new AccGroupMods();
        /// <summary>
        /// Positions that come from broker inventory rather than from orders placed here. Every
        /// position report adds them in, grouped under the same "account,symbol" keys.
        /// </summary>
        OutsideOrdPosInfo OutsideOrderPos = new OutsideOrdPosInfo();
        /// <summary>
        /// Nothing in this class changes it from true, so account lists always add the group
        /// modules as "[-name-]" entries.
        /// </summary>
        Boolean isLoadGroupAccount = true;
        //洗價機
        private WashMachine WM;
        /// <summary>
        /// Maps an MC symbol name to the broker symbol name that first subscribed it. A later
        /// subscription with the same symbol name does not overwrite it. tickParse ignores any tick
        /// whose symbol is not a value here, and checkRemoveSymbol deletes entries from it.
        /// </summary>
        protected readonly Dictionary<string, string> m_rt_symbols = new Dictionary<string, string>();
        private System.Windows.Forms.Timer TickTimer;
        /// <summary>
        /// Holds only the latest value per key. Keys are "brokerSymbol,Trade", "brokerSymbol,Bid"
        /// and "brokerSymbol,Ask" for prices, "account,brokerSymbol" for positions, and the bare
        /// account key for account P&amp;L.
        /// </summary>
        private SortedDictionary<string, RptObject> TickRptObjects = new SortedDictionary<string, RptObject>();
        enum RptType { OnAccount, OnPositionUpdates, OnRealTimeTrade, OnRealTimeBid, OnRealTimeAsk }
        /// <summary>
        /// One pending report. IsRenew marks that the value changed since the last TickTimer flush.
        /// The flush clears it, so an unchanged key is not sent again.
        /// </summary>
        private class RptObject
        {
            public RptType Type;
            public string Key;
            public double Value;
            public bool IsRenew;
            public int Position = 0;
            public double Avgprice = 0;
        }
        /// <summary>
        /// Serializes TickTimerUpdateRptObj calls made from different threads, such as washTread
        /// and order callbacks. Each call waits at most 2 s for it.
        /// </summary>
        System.Threading.Mutex tickMutex = new Mutex();


        List<SubscribeProxy> subs = new List<SubscribeProxy>();
        /// <summary>
        /// Keyed by MC symbol name. Each item holds the live SubscribeProxy and the broker symbol
        /// names whose ticks are fanned out from that one quote stream.
        /// </summary>
        SortedDictionary<string, ArkSubscribeProxyItem> ArkSubScribeProxyItems = new SortedDictionary<string, ArkSubscribeProxyItem>();

        /// <summary>
        /// Broker symbols requested while the guide is not logged on. The LogonSuccess handler
        /// subscribes and clears them. Every access locks the list itself.
        /// </summary>
        List<string> SubscribeWaitList = new List<string>();
        /// <summary>
        /// Carries ticks from the quote callback in OnChange to washTread. It is constructed with a
        /// size argument of 10000.
        /// </summary>
        CycleQueue tickQueue = new CycleQueue(10000);
        /// <summary>
        /// One queued tick. strTick is {broker symbol, "T" or "B" or "A", price text}, and tickTime
        /// is the quote's deal time, which checkTickTime compares.
        /// </summary>
        private class tickObj
        {
            string[] tick;
            DateTime time;

            public string[] strTick
            {
                get { return tick; }
                set { tick = value; }
            }
            public DateTime tickTime
            {
                get { return time; }
                set { time = value; }
            }
        }

        protected string m_ComSmybolPath = @"C:\\ProgramData\\IxteTo\\BraraVex64\\MAPX\";
        /// <summary>
        /// Maps an AP symbol (the MC symbol name) to the broker symbol name built by
        /// MTPA_ITradingPluginSymbology3.get_BrokerSymbolName. OnOrderSubmitted uses it to bind
        /// outside-inventory positions to a broker symbol.
        /// </summary>
        Dictionary<string, string> ApSymbol2BrokerSymbolNameMap = new Dictionary<string, string>();
        private readonly Dictionary<string, MTPA_MCSymbolInfo2> m_sym_cache = new Dictionary<string, MTPA_MCSymbolInfo2>();
        #region Traders
        /// <summary>
        /// Maps a broker symbol to entries of the form "mcTraderID|apTraderID", built by
        /// Add2Traders. PositionUpdata, RTUpdate and checkIsClose split each entry on '|' to find
        /// the positions of a symbol.
        /// </summary>
        public SortedList<string, List<string>> BrokerSymbol2Traders = new SortedList<string, List<string>>();
        /// <summary>
        /// Maps an account to the same "mcTraderID|apTraderID" entries. AccoutUpdata uses it to add
        /// up open P&amp;L per account.
        /// </summary>
        public SortedList<string, List<string>> Acccout2Traders = new SortedList<string, List<string>>();
        /// <summary>
        /// Order reports that OnOrderState could not send yet, because the AP order had no MC
        /// mapping or no broker symbol. Each dictionary is keyed by AP order ID and is flushed by
        /// changAPOrderID once the new AP order ID is mapped.
        /// </summary>
        SortedDictionary<int, WaitingMCOrder> waittingSummittedDict = new SortedDictionary<int, WaitingMCOrder>();
        SortedDictionary<int, WaitingMCOrder> waittingCanceledDict = new SortedDictionary<int, WaitingMCOrder>();
        SortedDictionary<int, WaitingMCOrder> waittingFilledDict = new SortedDictionary<int, WaitingMCOrder>();


        /// <summary>
        /// A snapshot of every AP trader's positions, taken in Connect just before the broker
        /// connection starts. RemoveDuplicatePosition subtracts it from each later aggregate with
        /// the same "account,symbol" key.
        /// </summary>
        private SortedList<string, PositionInfo> MCPositionsBeforeConnected = new SortedList<string, PositionInfo>();
        /// <summary>
        /// PlaceOrder seeds both maps with the same ID in both directions. A modify that re-places
        /// an order points MC→AP at the new AP order and adds new-AP→MC. The old AP entry stays in
        /// APOrder2MCOrder, so ChkForWM is the check that an entry is the current one.
        /// </summary>
        private SortedList<int, int> MCOrder2APOrder = new SortedList<int, int>();
        private SortedList<int, int> APOrder2MCOrder = new SortedList<int, int>();
        /// <summary>
        /// Private and only read here, so PlaceOrder always posts the SUBMITTED report for
        /// non-preset algo orders.
        /// </summary>
        private bool ocoChang = false;

        #endregion

        #endregion Base


        #region 行情訂閱

        /// <summary>
        /// Returns TryGetValue's default value when the ID is not in m_orders.
        /// </summary>
        private MTPA_SOrder3 getOrder(string id)
        {
            MTPA_SOrder3 order;
            m_orders.TryGetValue(id, out order);
            return order;
        }

        /// <summary>
        /// Converts a host order into a broker SNewOrder in the same way PlaceOrder does, but
        /// without the tag or trigger handling. A market order needs a reference price, so the code
        /// tries, in order, the stop price, the limit price, the WM price and finally the limit
        /// price again. For example, a market order with stop 0, limit 0 and a WM price of 101 gets
        /// Price_ 101.
        /// </summary>
        public SNewOrder SOrder3ConventToSNewOrder(MTPA_SOrder3 Order, string BrokerSymbolName)
        {
            SNewOrder newOrder = new SNewOrder();
            newOrder.EType_ = Order.Type == MTPA_OrdrType.MTPA_ENTRY ? OrderEType.OET_ENTRY : OrderEType.OET_EXIT;
            newOrder.FromEntryAPOrderID_ = Order.FromEntryID;
            MTPA_MCSymbolInfo2 mcSymbol = FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName);
            WashMachine.SymbolPrice cp = null;
            // GetCurrentPrice returns false when WM has no price yet for this broker symbol. In
            // that case the market branch has to fall back to the order's own prices.
            bool getPrice = WM.GetCurrentPrice(BrokerSymbolName, out cp);
            double marketPrice = 0;
            if (getPrice)
            {
                marketPrice = cp.Price;
            }
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("市價:{0}", marketPrice));
            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.MTPA_MARKET:
                    newOrder.PType_ = OrderPType.OPT_MARKET;
                    if (Order.StopPrice != 0)
                    {
                        newOrder.Price_ = Order.StopPrice;
                    }
                    else if (Order.LimitPrice != 0)
                    {
                        newOrder.Price_ = Order.LimitPrice;
                    }
                    else if (getPrice)
                    {
                        newOrder.Price_ = marketPrice;
                    }
                    else
                    {
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "市價單委託無法取得參考價");
                        // This branch is reached only when the limit price is 0, so the reference
                        // price stays 0.
                        newOrder.Price_ = Order.LimitPrice;
                    }
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("市價單委託參考價:{0}", newOrder.Price_));
                    break;
                case MTPA_OrdrCtgry.MTPA_STOP:
                    newOrder.PType_ = OrderPType.OPT_STOP;
                    newOrder.Price_ = Order.StopPrice;
                    break;
                case MTPA_OrdrCtgry.MTPA_STOP_LIMIT:
                    newOrder.PType_ = OrderPType.OPT_STOP_LIMIT;
                    newOrder.Price_ = Order.StopPrice;
                    newOrder.StopLimitPrice_ = Order.LimitPrice;
                    break;
                // A stop-market order is sent as a market order. The limit price becomes Price_,
                // and the stop price moves to StopLimitPrice_.
                case MTPA_OrdrCtgry.MTPA_STOP_MARKET:
                    newOrder.PType_ = OrderPType.OPT_MARKET;
                    newOrder.Price_ = Order.LimitPrice;
                    newOrder.StopLimitPrice_ = Order.StopPrice;
                    break;
                default:
                    newOrder.PType_ = OrderPType.OPT_LIMIT;
                    newOrder.Price_ = Order.LimitPrice;
                    break;
            }
            newOrder.Quantity_ = Order.Quantity;
            return newOrder;
        }

        /// <summary>
        /// Subscribes one broker symbol to quotes. Before logon the symbol is only queued, without
        /// duplicates, and the LogonSuccess handler subscribes it later. After logon the symbol is
        /// registered in m_rt_symbols and ArkSubScribeProxyItems, and its price-scale group is
        /// recorded. An existing live proxy is reused as it is. A disposed proxy is re-subscribed
        /// and replaced.
        /// </summary>
        private void SubscribeData(string BrokerSymbolName)
        {
            if (mcdfGuide.GuideState != GuideState.LogonSuccess)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, "SubscribeData AddWaitLis:" + BrokerSymbolName);
                // The lock matches the flush in the LogonSuccess handler, so a symbol is either
                // added before the flush or subscribed directly after logon.
                lock (SubscribeWaitList)
                {
                    if (!SubscribeWaitList.Contains(BrokerSymbolName))
                        SubscribeWaitList.Add(BrokerSymbolName);
                }
            }
            else
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, "SubscribeData:" + BrokerSymbolName);
                if (string.IsNullOrEmpty(BrokerSymbolName))
                    return;

                // StringConvert2MCSymbol splits the broker symbol into an exchange and an MC
                // symbol name. The symbol name is the key for both m_rt_symbols and
                // ArkSubScribeProxyItems.
                MTPA_MCSymbolInfo2 mcSymbol = FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName);
                string rtSymbol = string.Empty;
                // The whole subscription step runs under the m_rt_symbols lock, so two callers
                // cannot create two proxies for the same symbol name.
                lock (m_rt_symbols)
                {
                    if (!m_rt_symbols.TryGetValue(mcSymbol.SymbolName, out rtSymbol))
                    {
                        m_rt_symbols.Add(mcSymbol.SymbolName, BrokerSymbolName);
                    }
                    string exchange = mcSymbol.SymbolExchange;
                    string symbol = mcSymbol.SymbolName;
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "Ark Subscribe Symbol:" + symbol);
                    ArkSubscribeProxyItem proxyItem;
                    // An existing item whose proxy is still alive is left untouched. Only a
                    // disposed proxy triggers proxyItem.Subscribe and a new guide subscription.
                    if (ArkSubScribeProxyItems.TryGetValue(symbol, out proxyItem))
                    {
                        if (proxyItem.SP.IsDisposed)
                        {
                            proxyItem.Subscribe(BrokerSymbolName);
                            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("Ark ReSubscribe {0}", symbol));
                            SubscribeProxy proxy = mcdfGuide.Subscribe(exchange, symbol, (QuotationType)1, new SubscribeProxy.ChangeEvent(ChangeEvent));
                            // Swapping in the new proxy keeps the item, and the broker names
                            // listed in it, under the same key.
                            proxyItem.SP = proxy;
                        }
                    }
                    else
                    {
                        SubscribeProxy proxy = mcdfGuide.Subscribe(exchange, symbol, (QuotationType)1, new SubscribeProxy.ChangeEvent(ChangeEvent));
                        // A null proxy means the guide refused the subscription. Returning here
                        // skips adding the item and the price-scale step, and leaves only the
                        // m_rt_symbols entry behind.
                        if (proxy == null)
                        {
                            WriteLogMsg(MessageLevel.Msg_DEBUG, "Ark Subscribe Symbol Fail:" + symbol);
                            return;
                        }
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("Ark Subscribe new Proxy:{0}", symbol));
                        proxyItem = new ArkSubscribeProxyItem(BrokerSymbolName, proxy);
                        ArkSubScribeProxyItems.Add(symbol, proxyItem);
                    }

                    // TAISE symbols get their scale group from the guide, once per symbol. TAIFEX
                    // symbols are registered under their first three characters, mapped to the
                    // same text. This requires the symbol name to be at least 3 characters long.
                    if (mcSymbol.SymbolExchange == "TAISE")
                    {
                        if (!BaseTradingCenter.SymbolPriceScaleGroups.ContainsKey(symbol))
                        {
                            ConnectGuide.EPriceScaleGroup priceScale = mcdfGuide.GetPriceScaleGroup(symbol);
                            AddSymbolPriceScale(symbol, priceScale);
                        }
                    }
                    else if (mcSymbol.SymbolExchange == "TAIFEX")
                    {
                        if (!BaseTradingCenter.SymbolPriceScaleGroups.ContainsKey(symbol.Substring(0, 3)))
                            BaseTradingCenter.SymbolPriceScaleGroups.Add(symbol.Substring(0, 3), symbol.Substring(0, 3));
                    }
                }
            }
        }

        /// <summary>
        /// Releases one subscriber of a proxy item. When UnSubscribe() returns true, the change
        /// handler is detached, the proxy is disposed if it is still alive, and the item is removed
        /// by the symbol name read from the proxy. Otherwise the item stays and only a decrement is
        /// logged. Exceptions are logged and not rethrown.
        /// </summary>
        private void UnSubscribeDate(ArkSubscribeProxyItem Proxy)
        {
            string symbol = string.Empty;
            try
            {
                if (Proxy.SP != null)
                    symbol = Proxy.SP.Symbol.McName;
                if (Proxy.UnSubscribe())
                {
                    if (!Proxy.SP.IsDisposed)
                    {
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "Ark UnSubscribe Symbol:" + symbol);
                        Proxy.SP.Change -= new SubscribeProxy.ChangeEvent(ChangeEvent);
                        Proxy.SP.Dispose();
                    }
                    ArkSubScribeProxyItems.Remove(symbol);
                }
                else
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "Ark Subscribe Symbol num-1:" + symbol);
                }
            }
            catch (Exception e)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("Ark UnSubscribe Symbol Exception:{0}-{1}", e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// The SubscribeProxy change handler. It ignores sender and State and passes the quotation
        /// to OnChange, which is also wired directly to mcdfGuide.evOnChange.
        /// </summary>
        public void ChangeEvent(object sender, Mdcs_Quotation Quotation, QuotationState State)
        {
            OnChange(Quotation);
        }

        /// <summary>
        /// Decides whether a tick is fresh enough to process. A tick more than 3 s older than the
        /// newest time seen for its symbol is rejected. Any other tick is accepted, and a newer
        /// time moves the mark forward. For example, with a mark of 10:00:05, a tick at 10:00:01 is
        /// -4 s and is dropped, while a tick at 10:00:03 is -2 s and passes without moving the
        /// mark. The first tick for a symbol always passes and sets the mark.
        /// </summary>
        private bool checkTickTime(string symbol, DateTime tickDt)
        {
            SymbolTimeObj symbolTime = null;
            if (SymbolTimeList.TryGetValue(symbol, out symbolTime))
            {
                if ((tickDt - symbolTime.currentdt).TotalSeconds < -3 && tickDt < symbolTime.currentdt)
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("checkTickTime Error_OutTimeTick{0}:{1}-{2} {3}s", new object[]{
                                    symbol,
                                    symbolTime.currentdt.ToString("hh:mm:ss.fff"),
                                    tickDt.ToString("HH:mm:ss.fff"),
                                    (tickDt - symbolTime.currentdt).TotalSeconds}));
                    return false;
                }
                if (tickDt > symbolTime.currentdt)
                    symbolTime.currentdt = tickDt;
                return true;
            }
            symbolTime = new SymbolTimeObj(symbol, tickDt);
            SymbolTimeList.Add(symbol, symbolTime);
            return true;
        }

        /// <summary>
        /// Quote callback. It filters quotations by update flags, session state and trading hours.
        /// States 10 and 9 tear the proxy down and schedule a resubscribe. Any other quotation is
        /// turned into up to three ticks (T, B, A) for each broker symbol fed by that proxy and
        /// queued for washTread. It runs on the guide's callback thread, and exceptions are written
        /// to the error log and not rethrown.
        /// </summary>
        private void OnChange(Mdcs_Quotation quotation)
        {
            try
            {
                RTLog("OnChange");
                Mdcs_Quotation q = (Mdcs_Quotation)quotation;
                string strSymbol = q.Commodity;
                RTLog(string.Format("OnChange:{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}_{8}", new object[]{
                                    q.Commodity,
                                    q.Deal._flag.Update,
                                    q.Basic.TsState,
                                    q.Deal.DateTime,
                                    q.Deal.LastPrice,
                                    q.Deal.AskPrice,
                                    q.Deal.BidPrice,
                                    q.Deal.TotalVolume,
                                    q.Basic.TsState}));
                // The update flags are matched as text. A quote that changed neither LastPrice nor
                // TotalVolume is ignored, unless its session state is 9, which still has to reach
                // the teardown below.
                string update = q.Deal._flag.Update.ToString();
                if (!update.Contains("LastPrice") && !update.Contains("TotalVolume") && (int)q.Basic.TsState != 9)
                    return;
                RTLog(string.Format("TickQueue:{0}", tickQueue.Count));
                if ((int)q.Basic.TsState == 0)
                    return;
                if ((int)q.Basic.TsState == 10)
                {
                    // This copy of the broker symbols is not read afterwards.
                    string[] symbols = new string[m_rt_symbols.Count];
                    m_rt_symbols.Values.CopyTo(symbols, 0);
                    try
                    {
                        MTPA_MCSymbolInfo2 mcSymbol = FENBERELTools.StringConvert2MCSymbol(strSymbol);
                        ArkSubscribeProxyItem proxyItem;
                        // The lookup uses the commodity, and the removal uses the parsed symbol
                        // name; the two are expected to be the same key. An item whose proxy is
                        // already disposed means the teardown has already happened, so the method
                        // returns without scheduling another resubscribe.
                        if (ArkSubScribeProxyItems.TryGetValue(strSymbol, out proxyItem))
                        {
                            if (!proxyItem.SP.IsDisposed)
                            {
                                ArkSubScribeProxyItems.Remove(mcSymbol.SymbolName);
                                mcdfGuide.UnSubscribe(proxyItem.SP);
                                proxyItem.Dispose();
                            }
                            else
                                return;
                        }
                    }
                    catch (Exception ex)
                    {
                        base.WriteErrLogMsg("MdcCSApi.TradeSessionState.NoConnect exception" + ex.Message);
                    }
                    try
                    {
                        string brokersymbol = string.Empty;
                        m_rt_symbols.TryGetValue(strSymbol, out brokersymbol);
                        // A one-shot timer: with period 0, Change(5000, 0) fires the callback
                        // once, 5 s later. The callback reads m_rt_symbols again at that moment,
                        // so a symbol removed in the meantime is not resubscribed.
                        subscribetimer = new System.Threading.Timer(new TimerCallback(delegate(object state)
                        {
                            if (m_rt_symbols.TryGetValue(strSymbol, out brokersymbol))
                            {
                                WriteLogMsg(MessageLevel.Msg_DEBUG, "NoConnect ReSubcribe:" + brokersymbol);
                                SubscribeData(brokersymbol);
                            }
                        }));
                        subscribetimer.Change(5000, 0);
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "NoConnect ReSubcribe after 5sec:" + strSymbol);
                    }
                    catch (Exception ex)
                    {
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "MdcCSApi.TradeSessionState.NoConnect ReSubcribe exception" + ex.Message);
                    }
                    return;
                }
                // When only this trading session is wanted, TAIFEX ticks outside local hours are
                // dropped. grpA prefixes are cut before 7 or after 17. Every prefix except I5F is
                // also cut before 7 or after 14, so for example an RTF tick at 16:00 passes the
                // first test but is dropped by the second.
                if (CommonSettings_.IsOnlyTradeT && q.Exchange == "TAIFEX")
                {
                    if (grpA.Contains(q.Commodity.Substring(0, 3)) && (DateTime.Now.Hour < 7 || DateTime.Now.Hour > 17))
                        return;
                    if (q.Commodity.Substring(0, 3) != "I5F")
                    {
                        if (DateTime.Now.Hour < 7 || DateTime.Now.Hour > 14)
                            return;
                    }
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}:{1}", q.Exchange, q.Commodity);
                tickObj tick = null;
                string symbolKey = q.Commodity;
                if (string.IsNullOrEmpty(symbolKey))
                {
                    try
                    {
                        if (CommonSettings_.LogDetailFlag >= PluginLogDetailFlag.No_DEEP_LOG)
                            WriteLogMsg(MessageLevel.Msg_Warning, string.Format("mcdfGuide.MdcName2Mc Error Exchange {0} Commodity{1}", q.Exchange, q.Commodity));
                    }
                    catch
                    { }
                    symbolKey = q.Commodity;
                }

                ArkSubscribeProxyItem item;
                if (ArkSubScribeProxyItems.TryGetValue(symbolKey, out item))
                {
                    // State 9 replaces the proxy. The item is removed and disposed, and 1 s later
                    // every broker symbol it fed is subscribed again through SubscribeData. That
                    // rebuilds the item with a new proxy.
                    if ((int)q.Basic.TsState == 9)
                    {
                        try
                        {
                            WriteLogMsg(MessageLevel.Msg_DEBUG, "TradeSessionState.Remove:" + q.Commodity);
                            // The broker-name list is captured before Dispose, so the delayed
                            // resubscribe still knows which symbols to restore.
                            List<string> mcSymbols = item.MCSymbolName;
                            ArkSubScribeProxyItems.Remove(symbolKey);
                            item.SP.Change -= new SubscribeProxy.ChangeEvent(ChangeEvent);
                            item.Dispose();
                            System.Threading.Timer resubscribeTimer = new System.Threading.Timer(new TimerCallback(delegate(object state)
                            {
                                foreach (string mcSymbol in mcSymbols)
                                    SubscribeData(mcSymbol);
                            }));
                            resubscribeTimer.Change(1000, 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogMsg(MessageLevel.Msg_DEBUG, "On Change Remove Exception:" + ex.Message + "_" + ex.StackTrace);
                        }
                        return;
                    }

                    // One quote is fanned out to every broker symbol sharing this MC symbol name.
                    // Each gets its own ticks, so tickParse and WM work per broker symbol.
                    foreach (string mcSymbolName in item.MCSymbolName)
                    {
                        // A trade tick needs a positive LastPrice. Bid and ask ticks below also
                        // need LastPrice to be among the update flags, so a quote that only
                        // changed TotalVolume produces at most the trade tick.
                        if (q.Deal.LastPrice > 0)
                        {
                            sb.AppendFormat("  LastPrice: {0}", q.Deal.LastPrice);
                            tick = new tickObj();
                            tick.strTick = new string[] { mcSymbolName, "T", q.Deal.LastPrice.ToString() };
                            tick.tickTime = q.Deal.DateTime;
                        }
                        if (tick != null)
                            tickQueue.Enqueue(tick);
                        tick = null;

                        if (q.Deal.BidPrice > 0 && update.Contains("LastPrice"))
                        {
                            sb.AppendFormat("  BidPrice: {0}", q.Deal.BidPrice);
                            tick = new tickObj();
                            tick.strTick = new string[] { mcSymbolName, "B", q.Deal.BidPrice.ToString() };
                            tick.tickTime = q.Deal.DateTime;
                        }
                        if (tick != null)
                            tickQueue.Enqueue(tick);
                        tick = null;

                        if (q.Deal.AskPrice > 0 && update.Contains("LastPrice"))
                        {
                            sb.AppendFormat("  AskPrice: {0}", q.Deal.AskPrice);
                            tick = new tickObj();
                            tick.strTick = new string[] { mcSymbolName, "A", q.Deal.AskPrice.ToString() };
                            tick.tickTime = q.Deal.DateTime;
                        }
                        if (tick != null)
                            tickQueue.Enqueue(tick);
                        tick = null;
                    }
                }
                RTLog("OnChange end");
            }
            catch (Exception ex)
            {
                WriteErrlog(string.Format("OnChangeException {0}:{1} ", ex.Message, ex.StackTrace));
            }
        }

        public override void AddSymbolPriceScale(string symbol, object range)
        {
            int scaleGroup = (int)(ConnectGuide.EPriceScaleGroup)range;
            string scale = string.Empty;
            if (scaleGroup >= 1 && scaleGroup <= 7)
                scale = "R" + scaleGroup;
            if (!string.IsNullOrEmpty(scale) && !BaseTradingCenter.SymbolPriceScaleGroups.ContainsKey(symbol))
                BaseTradingCenter.SymbolPriceScaleGroups.Add(symbol, scale);
        }

        #endregion







        #region  LOG與重要函式


        /// <summary>
        /// Appends one line to a daily file, named BaseImp plus the year and the two-digit month
        /// and day, in a fixed folder. The folder is created when it is missing. Any I/O error is
        /// swallowed, so logging can never throw into a caller.
        /// </summary>
        public static void Writelog(string message)
        {
            try
            {
                string strFilePath = @"C:\BaseImp\";
                DateTime dtNow = DateTime.Now;
                string LogFileName = string.Format("{0}BaseImp{1}{2:00}{3:00}.log", strFilePath, dtNow.Year, dtNow.Month, dtNow.Day);
                string LogMessage = dtNow.Date.ToShortDateString() +
                    " " + dtNow.TimeOfDay + " 訊息:" + message + "";

                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);
                }

                using (StreamWriter ff = new StreamWriter(LogFileName, true))
                {
                    ff.WriteLine(LogMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as Writelog, but writes to a daily BaseImpError file. OnChange, tickParse paths,
        /// DataFeedThreadAbort and Uninitialize use it for exceptions.
        /// </summary>
        public static void WriteErrlog(string message)
        {
            try
            {
                string strFilePath = @"C:\BaseImp\";
                DateTime dtNow = DateTime.Now;
                string LogFileName = string.Format("{0}BaseImpError{1}{2:00}{3:00}.log", strFilePath, dtNow.Year, dtNow.Month, dtNow.Day);
                string LogMessage = dtNow.Date.ToShortDateString() +
                    " " + dtNow.TimeOfDay + " 訊息:" + message + "";

                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);
                }

                using (StreamWriter ff = new StreamWriter(LogFileName, true))
                {
                    ff.WriteLine(LogMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        private bool isSubscribeByOrderSymbol
        {
            get { return CommonSettings_.IsWashByOrderSymbol; }
        }

        
        private MCDfGuide mcdfGuide;
        private Thread washTread;
        /// <summary>
        /// Body of washTread. It loops while dataFeedThredWorking is true, dequeues one tick at a
        /// time and parses it, and sleeps 1 ms when the queue is empty. Every pass also calls
        /// WM.ChkAddCancelList, so the wash machine keeps working even without ticks. An exception
        /// ends the loop, and checkWashTread later starts a new thread.
        /// </summary>
        private void DataFeed_ThreadProcess()//使用WindowsMessage
        {
            try
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, "DataFeedThread 啟動");
                while (dataFeedThredWorking)
                {
                    if (tickQueue.Count != 0)
                    {
                        
                        RTLog("DataFeedThread DoWork Dequeue:" + tickQueue.Count);
                        tickObj tick = (tickObj)tickQueue.Dequeue();

                        try
                        {
                            // This logging is wrapped in its own try so that a malformed tick
                            // cannot stop it being passed to tickParse.
                            if (tick != null)
                                RTLog("DataFeedThread DoWork Dequeue:" + tick.strTick[0] + "_" + tick.strTick[1] + "_" + tick.strTick[2] + "_" + tick.tickTime.ToString("hh:mm:ss"));
                        }
                        catch
                        { }

                        if (tick != null)
                            tickParse(tick);
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }

                    WM.ChkAddCancelList();
                }
                WriteLogMsg(MessageLevel.Msg_DEBUG, "DataFeedThread 結束");
            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, "DataFeedThread Exception_" + ex.ToString());
            }
           
        }


        /// <summary>
        /// Applies one tick. Stale ticks, symbols no longer in m_rt_symbols, and any tick before
        /// the host callbacks exist are dropped. A trade tick updates open P&amp;L (RTUpdate), the
        /// WM price, account P&amp;L and the trade report, in that order. Bid and ask ticks only
        /// update their report keys. Exceptions are logged as warnings.
        /// </summary>
        private void tickParse(object o)
        {
            try
            {
                if (o == null) return;
                tickObj tick = (tickObj)o;
                string[] strTick = tick.strTick;

                if (!checkTickTime(tick.strTick[0], tick.tickTime))
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("tickParse TickError_OutTimeTick:{0} {1} {2} {3}", new object[]{
                                    tick.strTick[0],
                                    tick.strTick[1],
                                    tick.strTick[2],
                                    tick.tickTime.ToString("yyyy/MM/dd HH:mm:ss")})
                            );
                    return;
                }
                if (strTick.Length>2)
                    RTLog(string.Format("tickParse{0} {1} {2} {3}:", new object[]{
                                    tick.strTick[0],
                                    tick.strTick[1],
                                    tick.strTick[2],
                                    tick.tickTime.ToString("yyyy/MM/dd HH:mm:ss")})
                            );
                else RTLog("tickParse lenth<2");
                if (strTick != null)
                {
                    RTLog(string.Format("tickParse m_rt_symbols.ContainsValue"));
                    // m_rt_symbols values are broker symbol names, the same text that OnChange
                    // puts in strTick[0]. This check is what stops ticks for symbols removed by
                    // checkRemoveSymbol.
                    if (!m_rt_symbols.ContainsValue(strTick[0]))
                        return;
                    if (Adviser_ != null)
                    {
                        double px = 0;
                        if (strTick.Length > 2)
                        {
                            if (strTick[1] == "T" && double.TryParse(strTick[2], out px))
                            {
                                RTLog(string.Format("tickParse RTUpdate"));
                                // RTUpdate runs before WM.setCorrentPrice, so the position P&L
                                // uses the tick price directly rather than reading it back from
                                // WM.
                                RTUpdate(strTick[0], px);
                                RTLog(string.Format("tickParse  WM.setCorrentPrice"));
                                WM.setCorrentPrice(strTick[0], px, tick.tickTime);
                                RTLog(string.Format("tickParse  AccoutUpdata"));
                                AccoutUpdata();
                                RTLog(string.Format("TickTimerUpdateRptObj {0}商品更新,價格Trade{1}", strTick[0], px));
                                TickTimerUpdateRptObj(strTick[0] + ",Trade", RptType.OnRealTimeTrade, px);
                            }
                            else if (strTick[1] == "B")
                            {
                                if (double.TryParse(strTick[2], out px))
                                {
                                    RTLog(string.Format("TickTimerUpdateRptObj {0}商品更新,價格Bid{1}", strTick[0], px));
                                    TickTimerUpdateRptObj(strTick[0] + ",Bid", RptType.OnRealTimeBid, px);
                                }
                            }
                            else if (strTick[1] == "A")
                            {
                                if (double.TryParse(strTick[2], out px))
                                {
                                    RTLog(string.Format("TickTimerUpdateRptObj {0}商品更新,價格Ask{1}", strTick[0], px));
                                    TickTimerUpdateRptObj(strTick[0] + ",Ask", RptType.OnRealTimeAsk, px);
                                }
                            }
                        }
                        RTLog(string.Format("TickTimerUpdateRptObj {0}商品更新價格結束", strTick[0]));
                    }

                }
            }
            catch (Exception e)
            {
                WriteLogMsg(MessageLevel.Msg_Warning, "tickParse Exception： " + e.Message + "|" + e.StackTrace);
            }
        }

        /// <summary>
        /// Watchdog callback, run on a thread-pool thread every 30 s after Initialize. When
        /// washTread has ended, for example after an exception, it starts a replacement thread
        /// running DataFeed_ThreadProcess, which resumes draining tickQueue.
        /// </summary>
        private void checkWashTread(object obj)
        {
            if (!washTread.IsAlive)
            {
                RTLog("washTread Stop");
                washTread = new Thread(new ThreadStart(DataFeed_ThreadProcess));
                washTread.Start();
                RTLog("washTread reStart");
            }

        }

        System.Threading.Timer WashThreadCheckTimer;

        /// <summary>
        /// Reacts to guide connection states. A connect failure moves every subscribed broker
        /// symbol back onto SubscribeWaitList. A logon success switches to professional mode and
        /// subscribes the waiting symbols. A pipe connection starts the login. A logon failure
        /// outside professional mode, or a kick-out, stops the guide. The list work runs on new
        /// threads so this callback returns at once.
        /// </summary>
        void mcdfGuide_evGuideMessage(GuideState state, string Msg)
        {
            System.Threading.Thread subsThread;

            System.Threading.Thread subsThreadNolock;

            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("mcdfGuide state[{0}],[{1}]", state.ToString(), Msg));
            switch (state)
            {
                case GuideState.ConnectFail:
                    System.Threading.ThreadStart subsFailThreadStart = delegate
                    {
                        // m_rt_symbols is read without its lock here. Each broker symbol is added
                        // once, so the next LogonSuccess subscribes it again.
                        foreach (var item in m_rt_symbols)
                        {
                            lock (SubscribeWaitList)
                            {
                                if (!SubscribeWaitList.Contains(item.Value))
                                {
                                    SubscribeWaitList.Add(item.Value);
                                }
                            }
                        }
                    };
                    subsThread = new Thread(subsFailThreadStart);
                    subsThread.Start();
                    break;
                case GuideState.LogonSuccess:
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "設定為專業版(v2)");
                    // SetProfessional comes before the subscribe thread starts, and PlaceOrder
                    // reads IsProfessional to pick a default strategy name.
                    SetProfessional();

                    System.Threading.ThreadStart subsThreadStart = delegate
                    {
                        // The whole flush holds the list lock. A concurrent SubscribeData call for
                        // a new symbol therefore waits until the queued ones are subscribed and
                        // the list is cleared.
                        lock (SubscribeWaitList)
                        {
                            try
                            {
                                if (SubscribeWaitList.Count > 0)
                                {
                                    foreach (string item in SubscribeWaitList)
                                    {
                                        SubscribeData(item);
                                    }
                                    SubscribeWaitList.Clear();
                                }
                            }
                            catch (Exception e)
                            {
                                WriteLogMsg(MessageLevel.Msg_DEBUG, "LononSuccess 訂閱Exception:" + e.Message);
                            }
                        }
                    };
                    subsThreadNolock = new Thread(subsThreadStart);
                    subsThreadNolock.Start();
                    break;
                case GuideState.PipeConnectFail:

                    break;
                case GuideState.PipeConnectOK:
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "GuideState.ConnectSuccess(v2)");
                    // The login uses ArkLogonID_. Its result comes back through this same handler
                    // as LogonSuccess or LogonFail.
                    mcdfGuide.DoLogin(ArkLogonID_);
                    break;
                case GuideState.LogonFail:
                    // In professional mode a logon failure leaves the guide running. Otherwise the
                    // mode is reset and the guide stopped.
                    if (!IsProfessional)
                    {
                        UnSetProfessional();
                        mcdfGuide.Stop();
                    }
                    break;
                case GuideState.KickOut:
                    UnSetProfessional();
                    mcdfGuide.Stop();
                    break;
                case GuideState.Logoning:
                    break;
                case GuideState.PipeDisconnect:

                    break;
                default:
                    break;
            }
        }

       
        private void mcdfGuide_OnLog(string log)
        {
            WriteLogMsg(MessageLevel.Msg_DEBUG, "SvcGuide_Log:" + log);
        }


        /// <summary>
        /// Detaches the guide handlers and drops the guide. After this, any member that touches
        /// mcdfGuide, such as SubscribeData or Initialize, would dereference null.
        /// </summary>
        public void Dispose()
        {
            mcdfGuide.evGuideMessage -= new ConnectionGuideMessage(mcdfGuide_evGuideMessage);
            mcdfGuide.evOnChange -= new ArkOnChange(OnChange);
            mcdfGuide = null;
        }

        /// <summary>
        /// 記錄APTrder對應Account,Symbol之涵數
        /// </summary>
        /// <param name="apTraderID_"></param>
        public void Add2Traders(int apTraderID_, string key, int mcTraderID_, SortedList<string, List<string>> T)
        {
            // Links an AP trader to a key (an account or a broker symbol) as the entry
            // "mcTraderID|apTraderID". For example, host trader -3 with AP trader 1001 gives
            // "-3|1001". An empty key is ignored and a duplicate entry is skipped, so calling this
            // again for the same pair changes nothing.
            List<string> l = null;
            if (string.IsNullOrEmpty(key))
                return;
            string apMcTrader = string.Format("{0}|{1}", mcTraderID_, apTraderID_);
            if (T.TryGetValue(key, out l))
            {
                if (!l.Contains(apMcTrader))
                {
                    l.Add(apMcTrader);
                }
            }
            else
            {
                l = new List<string>();
                l.Add(apMcTrader);
                T.Add(key, l);
            }
        }
        #endregion







        #region CallBackFunctions

        #region ArkWash
        /// <summary>
        /// Goes from an AP order to its MC order through APOrder2MCOrder, then reads that MC
        /// order's modify flag. If either lookup misses, it returns false. MCOrderID is then 0 when
        /// the AP order is unmapped.
        /// </summary>
        public bool chkIsModifyChgOrder(int apOrderID, out int MCOrderID)
        {
            int MCOrderID1 = 0;
            bool IsModifyChgOrder = false;
            if (APOrder2MCOrder.TryGetValue(apOrderID, out MCOrderID1))
            {
                ModifyOrderState.TryGetValue(MCOrderID1, out IsModifyChgOrder);
            }

            MCOrderID = MCOrderID1;
            return IsModifyChgOrder;

        }
        /// <summary>
        /// The order callbacks use this to decide whether an event belongs to a modify. Such events
        /// are reported even when isAPOrderChanged is false.
        /// </summary>
        public bool chkIsChgOrder(int apOrderID)
        {
            int MCOrderID = 0;
            return chkIsModifyChgOrder(apOrderID, out MCOrderID);
        }
        /// <summary>
        /// True only when the MC order maps to an AP order that maps back to the same MC order. For
        /// example, MC 5 → AP 7 and AP 7 → 5 returns true. If AP 7 pointed to another MC order, or
        /// MC 5 had no entry, the result is false.
        /// </summary>
        public override bool ChkForWM(int MCOrderID)
        {
            int apOrderid = 0;
            int chkmcOrderid = 0;
            if (MCOrder2APOrder.TryGetValue(MCOrderID, out apOrderid))
            {
                APOrder2MCOrder.TryGetValue(apOrderid, out chkmcOrderid);
                if (MCOrderID != chkmcOrderid)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves an MC order to a re-placed AP order. It adds the new AP→MC entry, replaces MC→AP,
        /// optionally renames the order inside WM, and then sends any reports parked under the new
        /// AP order ID in OnOrderState: submitted first, then canceled, then filled.
        /// APOrder2MCOrder.Add throws if the new ID is already mapped.
        /// </summary>
        public void changAPOrderID(int MCOrderID, int NewAPOrderID, int OldAPOrderID, bool chgWMaporderID)
        {
            APOrder2MCOrder.Add(NewAPOrderID, MCOrderID);
            if (MCOrder2APOrder.ContainsKey(MCOrderID))
            {
                MCOrder2APOrder.Remove(MCOrderID);
                MCOrder2APOrder.Add(MCOrderID, NewAPOrderID);
            }
            else
            {
                MCOrder2APOrder.Add(MCOrderID, NewAPOrderID);
            }

            if (chgWMaporderID)
            {
                WM.ChgAPOrderID(MCOrderID, NewAPOrderID, OldAPOrderID);
            }
            WaitingMCOrder MCOrder;
            // The parked reports are replayed through OnOrderState. Because the mapping added
            // above now exists, they reach the host instead of being parked again.
            if (waittingSummittedDict.TryGetValue(NewAPOrderID, out MCOrder))
            {
                OnOrderState(MCOrder.trader_, MCOrder.BrokerSymbolName_, MCOrder.Account_, MCOrder.APOrderID_, MCOrder.Status_,
                             MCOrder.FilledContracts_, MCOrder.AvgFillPrice_, MCOrder.LastFillPrice_, MCOrder._broker_specific_order_id_, MCOrder._error_msg_);
                waittingSummittedDict.Remove(NewAPOrderID);
            }
            //處理在中途已經被刪除的狀況
            if (waittingCanceledDict.TryGetValue(NewAPOrderID, out MCOrder))
            {
                OnOrderState(MCOrder.trader_, MCOrder.BrokerSymbolName_, MCOrder.Account_, MCOrder.APOrderID_, MCOrder.Status_,
             MCOrder.FilledContracts_, MCOrder.AvgFillPrice_, MCOrder.LastFillPrice_, MCOrder._broker_specific_order_id_, MCOrder._error_msg_);
                waittingCanceledDict.Remove(NewAPOrderID);
            }
            if (waittingFilledDict.TryGetValue(NewAPOrderID, out MCOrder))
            {
                OnOrderState(MCOrder.trader_, MCOrder.BrokerSymbolName_, MCOrder.Account_, MCOrder.APOrderID_, MCOrder.Status_,
          MCOrder.FilledContracts_, MCOrder.AvgFillPrice_, MCOrder.LastFillPrice_, MCOrder._broker_specific_order_id_, MCOrder._error_msg_);
                waittingFilledDict.Remove(NewAPOrderID);
            }


        }


        #endregion



        #endregion


        #region 在自訂Class實作的共用funtion

        /// <summary>
        /// Logs the assembly name and version, plus a build time derived from the version number.
        /// Build counts days from the fixed base date in the code and Revision counts two-second
        /// steps, so Build 1 with Revision 30 means one day and 60 seconds after that base.
        /// </summary>
        protected void VerionLog()
        {
            AssemblyName Asmb = Assembly.GetExecutingAssembly().GetName();
            System.Version ver = Asmb.Version;
            DateTime dt;
            DateTime newDt = new DateTime(2000, 1, 1);
            newDt = newDt.AddDays(ver.Build);
            dt = newDt.AddSeconds((ver.Revision * 2));

            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("版本: {0} {1} {2} Build @ {3}", Asmb.Name, ver, "Release", dt));

        }

        /// <summary>
        /// Price-report overload: no position and no average price.
        /// </summary>
        private void TickTimerUpdateRptObj(string key, RptType type, double value)
        {
            TickTimerUpdateRptObj(key, type, value, 0, 0);
        }

        /// <summary>
        /// Stores the latest value for a report key and marks it as changed. The type is set only
        /// when the key is first created, so a key keeps its first RptType. Repeated updates
        /// between timer ticks overwrite each other. For example, trade prices 100, 101 and 102
        /// within one second reach the host as 102 only.
        /// </summary>
        private void TickTimerUpdateRptObj(string key, RptType type, double value, int position, double avgprice)
        {
            RTLog(string.Format("TickTimerUpdateRptObj{0}-{1}-{2}-{3}-{4}", key, type, value, position, avgprice));
            tickMutex.WaitOne(2000);
            RptObject ob;
            if (TickRptObjects.TryGetValue(key, out ob))
            {
                ob.Value = value;
                ob.Position = position;
                ob.Avgprice = avgprice;
                ob.IsRenew = true;
            }
            else
            {
                ob = new RptObject();
                ob.Key = key;
                ob.Type = type;
                ob.Value = value;
                ob.Position = position;
                ob.Avgprice = avgprice;
                ob.IsRenew = true;
                // Adding a key takes the same lock that TickTimer_Tick holds while it enumerates.
                // An insert during a flush therefore waits until the flush ends instead of
                // breaking the enumeration.
                lock (TickRptObjects)
                {
                    TickRptObjects.Add(key, ob);
                }
            }
            tickMutex.ReleaseMutex();
            RTLog(string.Format("TickTimerUpdateRptObj end"));
        }
        /// <summary>
        /// Runs on the UI thread once a second and sends each changed report to the host. Position
        /// keys split into account (tmp[0]) and symbol (tmp[1]), and send both the market position
        /// and the open P&amp;L. Price keys send tmp[0] as the symbol. Account P&amp;L goes out as
        /// available funds. A failure anywhere in the loop is logged, and the remaining keys wait
        /// for the next tick.
        /// </summary>
        private void TickTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                lock (TickRptObjects)
                {
                    foreach (var item in TickRptObjects)
                    {
                        if (item.Value.IsRenew)
                        {
                            string[] tmp = item.Key.Split(',');
                            switch (item.Value.Type)
                            {
                                case RptType.OnAccount:
                                    Adviser3_.OnAccountUpdates(item.Value.Key, MTPA_AccountAttribites.MTPA_AC_AVAILABLE_FUNDS, item.Value.Value);
                                    break;
                                case RptType.OnPositionUpdates:
                                    Adviser3_.OnMarketPosition(tmp[1], tmp[0], item.Value.Position, item.Value.Avgprice);
                                    Adviser3_.OnPositionUpdates(tmp[1], tmp[0], MTPA_PositionAttribites.MTPA_PA_OPENPL, item.Value.Value);
                                    break;
                                case RptType.OnRealTimeAsk:
                                    Adviser_.OnRealTime(tmp[0], MTPA_RTPriceType.MTPA_RT_ASK, item.Value.Value);
                                    break;
                                case RptType.OnRealTimeBid:
                                    Adviser_.OnRealTime(tmp[0], MTPA_RTPriceType.MTPA_RT_BID, item.Value.Value);
                                    break;
                                case RptType.OnRealTimeTrade:
                                    Adviser_.OnRealTime(tmp[0], MTPA_RTPriceType.MTPA_RT_TRADE, item.Value.Value);
                                    break;
                                default:
                                    break;
                            }
                            item.Value.IsRenew = false;
                        }
                    }
                }
            }
            catch (Exception ex) { WriteLogMsg(MessageLevel.Msg_DEBUG, " TickTimer_Tick exception_" + ex.ToString()); }
        }


        private void TickTimerRepot(object obj)
        {

        }
        /// <summary>
        /// Drops from m_rt_symbols each symbol listed in removeSubscribeSymbol, which makes
        /// tickParse ignore their ticks. Live proxies are left as they are. Connect calls this
        /// before connecting.
        /// </summary>
        protected void checkRemoveSymbol()
        {
            try
            {
                foreach (var item in removeSubscribeSymbol)
                {
                    m_rt_symbols.Remove(item);
                }
            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, "清除舊的訂閱商品()Exception" + ex.ToString());
            }
        }

        /// <summary>
        /// Debug logging for the real-time path. It writes only when LogDetailFlag is above
        /// No_RT_LOG, so the per-tick messages cost no file I/O at lower levels.
        /// </summary>
        private void RTLog(string message)
        {
            if (CommonSettings.LogDetailFlag > PluginLogDetailFlag.No_RT_LOG)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, message);
            }
        }

        /// <summary>
        /// First clears the wash machine's held orders. Then it deletes, from the base, every AP
        /// trader still present in APTrder2MCTrader, removing the mapping as it goes. MCTraderList
        /// and the position data are kept, so the same host traders can map to new AP traders after
        /// a reconnect.
        /// </summary>
        private void DeleteAPTraders()
        {
            CleanWashMachineDisableOrders();

            foreach (var item in MCTraderList)
            {
                foreach (var ap in item.Value.APTraderInfos)
                {
                    if (APTrder2MCTrader.ContainsKey(ap.Value.APTrderID))
                    {
                        APTrder2MCTrader.Remove(ap.Value.APTrderID);
                        base.DeleteTrader(ap.Value.APTrderID);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the modify flag for an MC order, replacing any earlier value. ModifyOrder2 sets it
        /// to true before cancelling. OnOrderCanceled and CancelOrder set it to false once the
        /// modify has been re-placed or given up.
        /// </summary>
        private void ModifyStateChange(int traderID, int MCOrderID, bool State)
        {
            bool oldstate = false;
            if (ModifyOrderState.TryGetValue(MCOrderID, out oldstate))
            {
                ModifyOrderState.Remove(MCOrderID);
                ModifyOrderState.Add(MCOrderID, State);
            }
            else
            {
                oldstate = State;
                ModifyOrderState.Add(MCOrderID, State);
            }
            WriteLogMsg(MessageLevel.Msg_DEBUG, String.Format("[{0}:{1}]ModifyOrderStateChange:{2}", traderID, MCOrderID, State));
        }

        /// <summary>
        /// Writes every message to the base log, and also forwards some levels to the host
        /// according to their numeric bits. With bit 32 set, 33 becomes an error, 34 a warning and
        /// anything else debug. Otherwise, with bit 16 set, 16 becomes debug and 17, 18 and 19
        /// become warnings with different error codes. A level with neither bit stays in the log
        /// only. Only these flagged levels call Adviser_.
        /// </summary>
        public override void WriteLogMsg(MessageLevel messageLevel, string Text)
        {
            base.WriteLogMsg(messageLevel, Text);
            int level = (int)messageLevel;
            // The 32 test comes first, so a value carrying both bits, such as 48, is sent as debug
            // by the first switch and never reaches the 16 branch.
            if ((level & 32) == 32)
            {
                MTPA_MessageType messageType;
                switch (level)
                {
                    case 33:
                        messageType = MTPA_MessageType.MTPA_MSG_ERROR;
                        break;
                    case 34:
                        messageType = MTPA_MessageType.MTPA_MSG_WARNING;
                        break;
                    default:
                        messageType = MTPA_MessageType.MTPA_MSG_DEBUG;
                        break;
                }
                Adviser_.OnMessage(messageType, MTPA_ErrorCodes.MTPA_ERR_NO_ERROR, Text);
            }
            else if ((level & 16) == 16)
            {
                switch (level)
                {
                    case 16:
                        Adviser_.OnMessage(MTPA_MessageType.MTPA_MSG_DEBUG,
                                                            MTPA_ErrorCodes.MTPA_ERR_NO_ERROR, Text);
                        break;
                    case 17:
                        Adviser_.OnMessage(MTPA_MessageType.MTPA_MSG_WARNING,
                                                            MTPA_ErrorCodes.MTPA_ERR_TO_BE_DONE, Text);
                        break;
                    case 18:
                        Adviser_.OnMessage(MTPA_MessageType.MTPA_MSG_WARNING,
                                                            MTPA_ErrorCodes.MTPA_ERR_UNDEFINED, Text);
                        break;
                    case 19:
                        Adviser_.OnMessage(MTPA_MessageType.MTPA_MSG_WARNING,
                                                            MTPA_ErrorCodes.MTPA_ERR_NO_ERROR, Text);
                        break;
                }
            }
        }

        // 取得群組組合物件部位
        public override bool GetGroupOPPrice(string GroupSymbolID, ref double ExitPrice, ref int EntryStep, ref int ExitrStep, ref int ExitPosition)
        {
            // Asks UseGvData for the position data of the strategy bound to this group symbol. On
            // success it copies the exit price, the entry and exit step adjustments and the exit
            // position into the ref arguments and returns true. On failure it zeroes all four and
            // returns false.
            string MCStrategyName = string.Empty;
            double PosPrice = 0;
            int EntryStepTime = 0;
            int ExitrStepTime = 0;
            int ExitPositionT = 0;

            if (UseGvData.GetStrategyPosition(GroupSymbolID, ref MCStrategyName, ref PosPrice, ref EntryStepTime, ref ExitrStepTime, ref ExitPositionT))
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("從MC策略【{0}】取得資料：出場價位【{1}】 進場檔次調整【{2}】 出場檔次調整【{3}】出場部位【{4}】", MCStrategyName, PosPrice, EntryStepTime, ExitrStepTime, ExitPositionT));
                ExitPrice = PosPrice;
                EntryStep = EntryStepTime;
                ExitrStep = ExitrStepTime;
                ExitPosition = ExitPositionT;
                return true;
            }
            else
            {
                WriteLogMsg(MessageLevel.Msg_Warning, "GV查無資料：" + MCStrategyName);
                ExitPrice = 0;
                EntryStep = 0;
                ExitrStep = 0;
                ExitPosition = 0;
                return false;
            }
        }

        /// <summary>
        /// The trading center's disconnect button: AP traders are deleted before the host flag is
        /// cleared and before the base disconnect runs.
        /// </summary>
        protected override void OnAfterDisconnectClick()
        {
            DeleteAPTraders();
            MCIsConnected_ = false;
            base.OnAfterDisconnectClick();
        }

        /// <summary>
        /// The base records the inventory change first. The same quantity is then added to
        /// OutsideOrderPos, which can reset instead of add when isResetQty is set. A position
        /// report is sent only when the outside position already has a broker symbol name. Until
        /// then, OnOrderSubmitted or get_BrokerSymbolName sets the name and triggers the report.
        /// </summary>
        public override void AddInventoryOutsideOrd(AccRec accRec, BrokerSymbol bsymb, InventoryKind invKind, int quantity, double amount, bool isResetQty)
        {
            base.AddInventoryOutsideOrd(accRec, bsymb, invKind, quantity, amount, isResetQty);
            PositionInfo p = OutsideOrderPos.AddPosition(accRec, bsymb.SymbolKey, quantity, isResetQty);
            if (p.BrokerSymbolName != null)
                PositionUpdata(p.BrokerSymbolName);
        }

        /// <summary>
        /// A broker symbol key changed for an account. Every non-zero position of the AP traders on
        /// the old key for that account is zeroed, amount included. Each affected broker symbol is
        /// then re-reported once per zeroed position, followed by account P&amp;L.
        /// </summary>
        public override void InventoryChange(AccRec accRec, BrokerSymbol oldbsym, BrokerSymbol newbsym, int quantity)
        {
            List<string> Trdours = new List<string>();

            foreach (MCTrader item in MCTraderList.Values)
            {
                foreach (ApTraderInfo item2 in item.APTraderInfos.Values)
                {
                    if (item2.ApSymbolKey == oldbsym.SymbolKey && item2.Account == accRec.AccKey)
                    {
                        foreach (PositionInfo item3 in item2.PositionInfos.Values)
                        {
                            if (item3.Position != 0)
                            {
                                item3.Position = 0;
                                item3.totalAmount_ = 0;
                                Trdours.Add(item3.BrokerSymbolName);
                            }
                        }
                    }
                }
            }

            foreach (string item in Trdours)
            {
                PositionUpdata(item);
            }

            AccoutUpdata();
        }

        /// <summary>
        /// Returns 0 when WM does not exist.
        /// </summary>
        public override double getSymbolMarketPrice(string Exchange, string Symbol)
        {
            if (WM != null)
            {
                return WM.getMarketPriceByExchangeSymbol(Exchange, Symbol);
            }

            return 0;
        }



        /// <summary>
        /// Aborts washTread and then clears the loop flag. A replacement thread started later by
        /// checkWashTread would therefore leave its loop at once. Failures are written to the error
        /// log.
        /// </summary>
        public override void DataFeedThreadAbort()
        {
            try
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, " DataFeedThreadAbort");
                washTread.Abort();
                dataFeedThredWorking = false;
              
            }
            catch (Exception ex)
            {
                WriteErrlog("DataFeedThreadAbort Exception:" + ex.Message);
            }

        }


        /// <summary>
        /// The flag is set before the thread starts, so the loop condition is already true on its
        /// first check. washTread must be a thread that has not been started yet.
        /// </summary>
        public override void DataFeedThreadStart()
        {
 
            WriteLogMsg(MessageLevel.Msg_DEBUG, " DataFeedThreadStart");
            dataFeedThredWorking = true;
            washTread.Start();
          

        }




        #endregion

        #region 取出的FUNtion

        public override void Connect()
        {
            base.Connect();
        }

        /// <summary>
        /// The host is told the connection is down before the base handles the failure.
        /// </summary>
        protected override void SetConnectFail(string errmsg)
        {
            Adviser3_.OnConnectionState(MTPA_ConnectionState.MTPA_CON_DISCONNECTED, errmsg);
            base.SetConnectFail(errmsg);
        }

        /// <summary>
        /// Maps broker connection states to host connection states. The mapping runs later on the
        /// InvokerControl thread through BeginInvoke, while the base update below runs at once, so
        /// the host may hear about a state after the base has moved on. While isMCConnectChgCall is
        /// set, every state is forwarded. Afterwards, only the disconnect states are forwarded, and
        /// they also clear MCIsConnected_.
        /// </summary>
        protected override void SetConnectionState(BrokerConnectionState newstat)
        {

            InvokerControl.BeginInvoke(new MethodInvoker(delegate()
            {
                MTPA_ConnectionState MTPAStat;
                string MTPAMsg;
                if (CommonSettings_.LogDetailFlag >= PluginLogDetailFlag.No_DEEP_LOG)
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "SetConnectionState isMCConnectChgCall:" + isMCConnectChgCall);
                if (isMCConnectChgCall)
                {
                    switch (newstat)
                    {
                        case BrokerConnectionState.Initializing:
                        case BrokerConnectionState.ConnectionLost:
                        case BrokerConnectionState.WaitingForReconnect:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_DISCONNECTED;
                            MTPAMsg = "連線中斷";
                            isMCConnectChgCall = false;
                            break;
                        case BrokerConnectionState.Connecting:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_CONNECTING;
                            MTPAMsg = "連線建立中";
                            break;
                        case BrokerConnectionState.Connected:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_CONNECTED;
                            MTPAMsg = "連線完成、可以下單了";
                            MCIsConnected_ = true;
                            isMCConnectChgCall = false;
                            break;
                        case BrokerConnectionState.Reconnecting:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_CONNECTING;
                            MTPAMsg = "重新連線中";
                            break;
                        case BrokerConnectionState.Disconnecting:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_CONNECTING;
                            MTPAMsg = "等待中斷連線中";
                            break;
                        // An account-level connect reports CONNECTING and publishes the account
                        // list: broker accounts plus group modules as "[-name-]". Cash balance,
                        // unrealized P&L and available funds start at 0 for each account, until
                        // AccoutUpdata fills in P&L.
                        case BrokerConnectionState.eConnected:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_CONNECTING;
                            List<string> l = new List<string>();
                            foreach (AccRec AR in AccRecs)
                                l.Add(AR.AccKey);

                            if (isLoadGroupAccount)
                            {
                                AccGroupMods_.Load(CommonRegKey);
                                foreach (var item in AccGroupMods_.ModNames)
                                    l.Add(String.Format("[-{0}-]", item));
                            }
                            Adviser3_.OnAccountListChanged(l.ToArray());

                            foreach (string acc in l)
                            {
                                Adviser3_.OnAccountUpdates(acc, ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_CASH_BALANCE, 0);
                                Adviser3_.OnAccountUpdates(acc, ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_UNREALIZED_PL, 0);
                                Adviser3_.OnAccountUpdates(acc, ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_AVAILABLE_FUNDS, 0);
                            }
                            MTPAMsg = "";
                            break;
                        case BrokerConnectionState.eConnectionLost:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_DISCONNECTED;
                            MTPAMsg = "連線中斷,等待重新連線中";
                            break;
                        default:
                            MTPAStat = MTPA_ConnectionState.MTPA_CON_DISCONNECTED;
                            MTPAMsg = "";
                            break;
                    }
                    Adviser3_.OnConnectionState(MTPAStat, MTPAMsg);
                }
                else
                {
                    if (newstat == BrokerConnectionState.Initializing
                        || newstat == BrokerConnectionState.ConnectionLost
                        || newstat == BrokerConnectionState.WaitingForReconnect)
                    {
                        MTPAStat = MTPA_ConnectionState.MTPA_CON_DISCONNECTED;
                        MTPAMsg = "連線中斷";
                        isMCConnectChgCall = false;
                        Adviser3_.OnConnectionState(MTPAStat, MTPAMsg);
                        MCIsConnected_ = false;
                    }
                }
            }));
            base.SetConnectionState(newstat);
        }

        /// <summary>
        /// A rejection is reported to the host only when the AP order changed or the order is in a
        /// modify. The base is always told afterwards.
        /// </summary>
        public override void OnOrderReject(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border)
        {
            bool IsChgOrder = chkIsChgOrder(apOrder.APOrderID);
            if (isAPOrderChanged || IsChgOrder)
                OnOrderState(trader, apOrder.APSymbolID, border.AccRec.AccKey, apOrder.APOrderID, MTPA_OrdrsStatus.MTPA_OS_REJECTED,
              apOrder.APFilledQuantity, apOrder.AvgFillPrice, apOrder.LastFillPrice, border.OrderNo, border.LastMessage);
            base.OnOrderReject(trader, isAPOrderChanged, apOrder, border);
        }

        /// <summary>
        /// Reports SUBMITTED under the same rule as rejections and marks the WM entry as submitted.
        /// It then records the broker symbol key for the trader's AP symbol. When that AP symbol
        /// resolves to exactly one key and a broker symbol name is known for it, outside positions
        /// are bound to that name and re-reported.
        /// </summary>
        public override void OnOrderSubmitted(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border)
        {
            try
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]OnOrderSubmited", ((APOrderOwner)trader).APTraderID, apOrder.APOrderID));
                bool IsChgOrder = chkIsChgOrder(apOrder.APOrderID);
                if (isAPOrderChanged || IsChgOrder)
                {
                    OnOrderState(trader, apOrder.APSymbolID, border.AccRec.AccKey, apOrder.APOrderID, MTPA_OrdrsStatus.MTPA_OS_SUBMITTED,
                 apOrder.APFilledQuantity, apOrder.AvgFillPrice, apOrder.LastFillPrice, border.OrderNo, border.LastMessage);
                }

                int MCOrderID = 0;
                APOrder2MCOrder.TryGetValue(apOrder.APOrderID, out MCOrderID);
                // An unmapped AP order gives MCOrderID 0. WM is still told, with 0 as the ID.
                WM.setDisableOrderState(MCOrderID, WashOrderStatus.Submitted);
                base.OnOrderSubmitted(trader, isAPOrderChanged, apOrder, border);
            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]OnOrderSubmitted Exception={2}", ((APOrderOwner)trader).APTraderID, apOrder.APOrderID, ex.Message));
            }


            //將可確認的SymbolKey存入群組帳號
            string appid = trader.APSymbolID;
            // base.AddApSymbolToSymbolKeyMap returns true when the mapping is new, so the binding
            // below runs once per new key rather than on every submission.
            if (base.AddApSymbolToSymbolKeyMap(appid, border.BrokerSymbolKey))
            {
                List<string> SymbolKeys;
                if (ApSymbolToSymbolKeysMaps.TryGetValue(appid, out SymbolKeys))
                {
                    if (SymbolKeys.Count == 1)
                    {
                        string _sym;
                        if (ApSymbol2BrokerSymbolNameMap.TryGetValue(appid, out _sym))
                        {
                            OutsideOrderPos.SetBrokerSymbolName(SymbolKeys[0], _sym);
                            PositionUpdata(_sym);
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Handles a broker cancel. A plain cancel is reported to the host as CANCELLED, or as
        /// FILLED when some quantity had filled. When the cancel is the first half of a modify, the
        /// order is instead re-placed with apOrder.AfterChgSOrder and the MC↔AP maps are moved to
        /// the new AP order. The WM state decides whether a report has already been made or still
        /// has to be made.
        /// </summary>
        public override void OnOrderCanceled(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border, int thisCanceled)
        {
            int APOrderID = apOrder.APOrderID;

            int MCOrderID = 0;
            bool IsModifyChgOrder = false;
            APOrder2MCOrder.TryGetValue(APOrderID, out MCOrderID);
            ModifyOrderState.TryGetValue(MCOrderID, out IsModifyChgOrder);
            WashOrderStatus workOrderSate;
            WM.chkDisableOrderState(MCOrderID, out workOrderSate);
            // The wash state is compared by its numeric value: below 1 or at least 3 allows the
            // normal report. Values 1 and 2 leave the report to the branches further down.
            bool checkhasDo = (int)workOrderSate >= 3 || (int)workOrderSate < 1;
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]Is ModifyOrder={2} | DisableOrderState={3} ",
                                                                ((APOrderOwner)trader).APTraderID, apOrder.APOrderID, IsModifyChgOrder,
                                                                workOrderSate.ToString()));

            if (isAPOrderChanged && !IsModifyChgOrder && checkhasDo)
                OnOrderState(trader, apOrder.APSymbolID, border == null ? "" : border.AccRec.AccKey, apOrder.APOrderID,
                            (apOrder.APFilledQuantity != 0) ? MTPA_OrdrsStatus.MTPA_OS_FILLED : MTPA_OrdrsStatus.MTPA_OS_CANCELLED,
                             apOrder.APFilledQuantity,
                             apOrder.AvgFillPrice,
                             apOrder.LastFillPrice,
                             border == null ? "" : border.OrderNo,
                             border == null ? "" : border.LastMessage);

            WM.setDisableOrderState(MCOrderID, WashOrderStatus.Canceled);
            base.OnOrderCanceled(trader, isAPOrderChanged, apOrder, border, thisCanceled);
            WriteLogMsg(MessageLevel.Msg_DEBUG, String.Format("[{0}:{1}] isAPOrderChanged:{2} | this Canceled x{3} | APOrder WorkedLeaveQty x{4} | ",
                                                                new object[]{apOrder.Owner.APTraderID, 
                                                                             MCOrderID,
                                                                             isAPOrderChanged.ToString(), 
                                                                             thisCanceled, 
                                                                             apOrder.WorkLeavesQty}));

            // Re-place path. It needs a mapped MC order, a modify in progress, a WM state value
            // below 5 and a changed AP order. A cancel that still leaves working quantity returns
            // early for APOrderType values other than 17, and leaves the modify flag set for the
            // next cancel event.
            if (MCOrder2APOrder.ContainsKey(MCOrderID) && IsModifyChgOrder != false && (int)workOrderSate < 5 && isAPOrderChanged)
            {
                ThreadStart delegateTread = null;

                if (apOrder.WorkLeavesQty > 0 && (int)apOrder.APOrderType != 17)
                    return;

                var aporder = apOrder;
                var chgSOrder = apOrder.AfterChgSOrder;

                // A positive AfterChgQty overrides the quantity in the stored new order.
                if (apOrder.AfterChgQty > 0)
                    chgSOrder.Quantity_ = apOrder.AfterChgQty;

                string strErrMsg = "";
                // The trader assigns the new AP order ID and fills apOrder with the new order.
                int newOrderID = trader.PlaceOrder(ref chgSOrder, ref apOrder, ref strErrMsg);//等理論上出來的apOrderID給，不可自己給
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}][{2}]ModifyOrder SendNewOrder:MCOrderID={3},OldAPOrderID={2},newAPOrderID={1}",
                                                                    ((APOrderOwner)trader).APTraderID, newOrderID, APOrderID, MCOrderID));
                if (string.IsNullOrEmpty(strErrMsg))
                {
                    //改量模式
                    if (MCOrderID != 0)
                    {
                        APOrder2MCOrder.Add(newOrderID, MCOrderID);
                        int oldAPOrderID;
                        if (MCOrder2APOrder.TryGetValue(MCOrderID, out oldAPOrderID))
                        {
                            MCOrder2APOrder.Remove(MCOrderID);
                            MCOrder2APOrder.Add(MCOrderID, newOrderID);
                        }
                        else
                        {
                            MCOrder2APOrder.Add(MCOrderID, newOrderID);
                        }
                    }
                        //單純取消模式
                    else
                    {
                        APOrder2MCOrder.Add(newOrderID, newOrderID);
                    }


                }
                //改完價，送出失敗，等洗價機來操作
                else
                {
                    // When the re-place fails, the host is told the order ended, as CANCELLED or
                    // as FILLED if some quantity had filled. The report runs on a new thread that
                    // marshals onto m_InvokeControl, so this broker callback does not block on the
                    // UI thread.
                    if (delegateTread == null)
                        delegateTread = delegate { m_InvokeControl.Invoke(new MethodInvoker(delegate() { OnOrderState(trader, aporder.APSymbolID, border == null ? "" : border.AccRec.AccKey, aporder.APOrderID, (aporder.APFilledQuantity != 0) ? MTPA_OrdrsStatus.MTPA_OS_FILLED : MTPA_OrdrsStatus.MTPA_OS_CANCELLED, aporder.APFilledQuantity, aporder.AvgFillPrice, aporder.LastFillPrice, border == null ? "" : border.OrderNo, border == null ? "" : border.LastMessage); })); };
                    Thread thr = new Thread(delegateTread);
                    thr.Start();
                }
                // Clearing the flag here ends the modify, whether the re-place succeeded or
                // failed.
                ModifyStateChange(((APOrderOwner)trader).APTraderID, MCOrderID, false);
            }
            else if (workOrderSate == WashOrderStatus.Submitted)
            {
                if (!IsModifyChgOrder)
                    OnOrderState(trader, apOrder.APSymbolID, border == null ? "" : border.AccRec.AccKey, apOrder.APOrderID, (apOrder.APFilledQuantity != 0) ? MTPA_OrdrsStatus.MTPA_OS_FILLED : MTPA_OrdrsStatus.MTPA_OS_CANCELLED, apOrder.APFilledQuantity, apOrder.AvgFillPrice, apOrder.LastFillPrice, border == null ? "" : border.OrderNo, border == null ? "" : border.LastMessage);
                if (IsModifyChgOrder)
                    ModifyStateChange(((APOrderOwner)trader).APTraderID, MCOrderID, false);
            }
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("洗價機中的委託： {0}", WM.getCurrentOrders()));
        }

        /// <summary>
        /// Handles a broker fill. It marks the WM entry, repairs missing fill prices from WM's
        /// current price, reports FILLED or PARTIAL_FILLED, and updates the AP trader's position
        /// and cost for the symbol. It then re-reports that symbol's positions and account P&amp;L.
        /// The base receives the original fill amount.
        /// </summary>
        public override void OnOrderFilled(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border, int thisFilled, double thisFilledAmount)
        {
            int MCOrderID = 0;
            bool IsModifyChgOrder = chkIsModifyChgOrder(apOrder.APOrderID, out MCOrderID);
            string brokerSymbol = "";
            string acc = "";
            double fille_amount = thisFilledAmount;
            WM.setDisableOrderState(MCOrderID, apOrder.OrderStatus == APOrderStatus.ERROR_MODIFIED_BUT_NORMALLY_FILLED ? WashOrderStatus.ChgOrderFilled : WashOrderStatus.Filled);
         
            #region 某些狀況下AP的APLastFillPrice、APAvgFillPrice會為0，這邊要特別處理
            double APLastFillPrice = 0;
            double APAvgFillPrice = 0;
            // A fill price of 0 is replaced by WM's current price for the symbol. This applies to
            // the last price, and to the average price for driven orders. For example, last 0,
            // average 101.5 and a current price of 102 give last 102 and average 101.5. Without a
            // WM price, both stay as the AP order reports them.
            if (apOrder.LastFillPrice == 0 || ((apOrder.AvgFillPrice == 0) && apOrder.APOrderType == APOrderType.OT_DRIVEN))
            {
                WashMachine.SymbolPrice cp = null;
                string _sym = "";
                if (m_rt_symbols.TryGetValue(apOrder.APSymbolID, out _sym))
                {
                    // Only the part before the first comma of the stored broker symbol is used to
                    // look up the WM price.
                    string[] tick = _sym.Split(',');
                    if (WM.GetCurrentPrice(tick[0], out cp))
                    {
                        APLastFillPrice = (apOrder.LastFillPrice == 0) ? cp.Price : apOrder.LastFillPrice;
                        APAvgFillPrice = (apOrder.AvgFillPrice == 0) ? cp.Price : apOrder.AvgFillPrice;
                    }
                    else
                    {
                        APLastFillPrice = apOrder.LastFillPrice;
                        APAvgFillPrice = apOrder.AvgFillPrice;
                    }
                }
                else
                {
                    APLastFillPrice = apOrder.LastFillPrice;
                    APAvgFillPrice = apOrder.AvgFillPrice;
                }
            }
            else
            {
                APLastFillPrice = apOrder.LastFillPrice;
                APAvgFillPrice = apOrder.AvgFillPrice;
            }
            #endregion

            WriteLogMsg(MessageLevel.Msg_DEBUG, String.Format("[{0}:{1}] isAPOrderChanged:{2} | this Filledx{3} | APOrder WorkedLeaveQtyx{4} | ",
             new object[]{apOrder.Owner.APTraderID,
                          MCOrderID,
                          isAPOrderChanged.ToString(), 
                          thisFilled, 
                          apOrder.WorkLeavesQty}));
            // The position bookkeeping below runs only for fills that are reported to the host.
            // Other fills change nothing here except the WM state and the base.
            if (isAPOrderChanged || IsModifyChgOrder)
            {
                OnOrderState(trader, apOrder.APSymbolID, border.AccRec.AccKey, apOrder.APOrderID,
                                    apOrder.APFilledQuantity < apOrder.OrigQuantity ? MTPA_OrdrsStatus.MTPA_OS_PARTIAL_FILLED : MTPA_OrdrsStatus.MTPA_OS_FILLED,
                                    apOrder.APFilledQuantity,
                          APAvgFillPrice,
                                    APLastFillPrice,
                                    border.OrderNo,
                                    border.LastMessage);
                #region 平倉處理
                int traderApId = 0;
                MCTrader mcTrader = null;
                APTrder2MCTrader.TryGetValue(((APOrderOwner)trader).APTraderID, out traderApId);
                try
                {
                    if (MCTraderList.TryGetValue(traderApId, out mcTrader))
                    {

                        ApTraderInfo apTraderInfo = null;
                        if (mcTrader.APTraderInfos.TryGetValue(((APOrderOwner)trader).APTraderID, out apTraderInfo))
                        {
                            acc = apTraderInfo.Account;
                            // The order's broker symbol comes from the AP trader's MC-order map.
                            // An order placed under another AP trader finds nothing, and no
                            // position is updated.
                            if (apTraderInfo.MCOrderIDstoSymbol.TryGetValue(MCOrderID, out brokerSymbol))
                            {
                                PositionInfo p;
                                if (!apTraderInfo.PositionInfos.TryGetValue(brokerSymbol, out p))
                                {
                                    p = new PositionInfo();
                                    p.BrokerSymbolName = brokerSymbol;
                                    p.CurrentPrice = (apOrder.AvgFillPrice == 0) ? APAvgFillPrice : apOrder.AvgFillPrice;
                                    apTraderInfo.PositionInfos.Add(brokerSymbol, p);
                                }

                                if (p != null)
                                {
                                    MTPA_SOrder3 sOrder;
                                    m_orders.TryGetValue(MCOrderID.ToString(), out sOrder);

                                    int bak_marketPos = p.Position;
                                    p.CurrentPrice = (apOrder.AvgFillPrice == 0) ? APAvgFillPrice : apOrder.AvgFillPrice;
                                    // Exit orders move the position by this fill. Other orders
                                    // move it by the whole original quantity. BUY_OPEN counts as
                                    // positive and every other action as negative.
                                    if ((apOrder.APOrderType & APOrderType.OT_EXIT) == APOrderType.OT_EXIT)
                                    {
                                        p.Position += (sOrder.Action == MTPA_OrdrActn.MTPA_BUY_OPEN ? thisFilled : -thisFilled);
                                    }
                                    else
                                    {
                                        p.Position += (sOrder.Action == MTPA_OrdrActn.MTPA_BUY_OPEN ? apOrder.OrigOrder.Quantity_ : -apOrder.OrigOrder.Quantity_);
                                    }



                                    //反轉
                                    if (bak_marketPos * p.Position <= 0)
                                    {
                                        p.totalAmount_ = 0;
                                        thisFilledAmount = (thisFilledAmount * Math.Abs(p.Position)) / thisFilled;
                                    }

                                    p.totalAmount_ += sOrder.Action == MTPA_OrdrActn.MTPA_BUY_OPEN ? thisFilledAmount : -thisFilledAmount;
                                }
                            }
                        }
                    }
                    else
                    {
                        string str = String.Format("[{0}:{1}]MCTrader({2}) is Null:{3},", ((APOrderOwner)trader).APTraderID, apOrder.APOrderID, traderApId, mcTrader == null);
                        WriteLogMsg(MessageLevel.Msg_DEBUG, str);

                    }
                    if (!string.IsNullOrEmpty(brokerSymbol))
                    {
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}] OnOrderFill PositionUpdata", ((APOrderOwner)trader).APTraderID, apOrder.APOrderID));

                        PositionUpdata(brokerSymbol);
                        AccoutUpdata();
                    }
                    else
                    {
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}] OnOrderFill PositionUpdata fail,BrokerSymbolName is null", ((APOrderOwner)trader).APTraderID, apOrder.APOrderID));
                    }
                }
                catch (Exception ex)
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "OnOrderFilled excetion" + ex.Message);

                }
                #endregion
            }
            // The original fill amount is passed on, not the reversal-adjusted one.
            base.OnOrderFilled(trader, isAPOrderChanged, apOrder, border, thisFilled, fille_amount);
        }

        /// <summary>
        /// At a trading-day change, an order that still has working quantity is reported as
        /// CANCELLED when its AP order changed.
        /// </summary>
        public override void OnOrderTDayChanged(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border, int thisWorkingQty)
        {
            if (isAPOrderChanged && thisWorkingQty > 0)
            {
                OnOrderState(trader, apOrder.APSymbolID, border.AccRec.AccKey, apOrder.APOrderID, MTPA_OrdrsStatus.MTPA_OS_CANCELLED,
                apOrder.APFilledQuantity, apOrder.AvgFillPrice, apOrder.LastFillPrice, border.OrderNo, border.LastMessage);
            }
            base.OnOrderTDayChanged(trader, isAPOrderChanged, apOrder, border, thisWorkingQty);
        }
        /// <summary>
        /// The single place that sends order states to the host. It resolves the MC order ID, the
        /// stored host order and the account. When the MC order or its broker symbol is unknown,
        /// the report is parked by AP order ID in a waiting dictionary chosen by status, for
        /// changAPOrderID to replay later. Otherwise the state goes to Adviser3_ under the MC order
        /// ID.
        /// </summary>
        public void OnOrderState(APTrader trader, string BrokerSymbolName, string Account, int APOrderID, MTPA_OrdrsStatus Status, int FilledContracts,
                            double AvgFillPrice, double LastFillPrice, string _broker_specific_order_id, String _error_msg)
        {

            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]回報MC委託狀態更新：{2}_ThreadID:{3}", ((APOrderOwner)trader).APTraderID, APOrderID, Status, Thread.CurrentThread.ManagedThreadId));
            int MCOrderID = 0;
            APOrder2MCOrder.TryGetValue(APOrderID, out MCOrderID);

            string brokerSymbol = BrokerSymbolName;
            MTPA_SOrder3 sOrder = new MTPA_SOrder3();
            m_orders.TryGetValue(MCOrderID.ToString(), out sOrder);

            //帳號驗證
            string AccName = "";

            int traderApId = 0;
            MCTrader mcTrader = null;
            if (APTrder2MCTrader.TryGetValue(((APOrderOwner)trader).APTraderID, out traderApId))
            {
                if (MCTraderList.TryGetValue(traderApId, out mcTrader))
                {
                    ApTraderInfo apTraderInfo = null;
                    if (mcTrader.APTraderInfos.TryGetValue(((APOrderOwner)trader).APTraderID, out apTraderInfo))
                    {
                        // When the AP trader is found but its map lacks this MC order, TryGetValue
                        // sets brokerSymbol to null. That sends the report to the waiting
                        // dictionaries instead of the host.
                        if (apTraderInfo.MCOrderIDstoSymbol.TryGetValue(MCOrderID, out brokerSymbol))
                        {
                            AccName = apTraderInfo.Account;
                        }
                    }
                }
            }
            // The account from the AP trader takes precedence. The caller's account is used only
            // when none was found.
            AccName = string.IsNullOrEmpty(AccName) ? Account : AccName;

            if (MCOrderID == 0 || string.IsNullOrEmpty(brokerSymbol))//Order APID與MC的IDmapping之前
            {
                WaitingMCOrder waittingMCData = new WaitingMCOrder(trader, BrokerSymbolName, Account, APOrderID, Status,
                                                                    FilledContracts, AvgFillPrice, LastFillPrice,
                                                                    _broker_specific_order_id, _error_msg);
                try
                {
                    switch (Status)
                    {
                        case MTPA_OrdrsStatus.MTPA_OS_SUBMITTED:
                            // Submitted, cancelled and rejected reports use Add, so a second
                            // report for the same AP order throws. The catch below logs it and
                            // keeps the first one.
                            waittingSummittedDict.Add(APOrderID, waittingMCData);
                            break;
                        case MTPA_OrdrsStatus.MTPA_OS_CANCELLED:
                        case MTPA_OrdrsStatus.MTPA_OS_REJECTED:
                            waittingCanceledDict.Add(APOrderID, waittingMCData);
                            break;
                        case MTPA_OrdrsStatus.MTPA_OS_FILLED:
                        case MTPA_OrdrsStatus.MTPA_OS_PARTIAL_FILLED:
                            // Fills replace any earlier parked fill for the same order, so only
                            // the latest average price, quantity and status are replayed.
                            if (waittingFilledDict.TryGetValue(APOrderID, out waittingMCData))
                            {
                                waittingMCData.AvgFillPrice_ = AvgFillPrice;
                                waittingMCData.FilledContracts_ = FilledContracts;
                                waittingMCData.Status_ = Status;
                                waittingFilledDict.Remove(APOrderID);
                                waittingFilledDict.Add(APOrderID, waittingMCData);
                            }
                            else
                            {
                                waittingFilledDict.Add(APOrderID, waittingMCData);
                            }
                            break;

                    }
                }
                catch (Exception ex)
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "OnOrderStateWaitExceptionl：" + ex.ToString());
                }
            }
            else
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, String.Format("@{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}/{9}",
                                                                new object[]{brokerSymbol,
                                                                             AccName,
                                                                             MCOrderID,
                        sOrder.LimitPrice,
                        sOrder.StopPrice,
                        Status,
                        FilledContracts,
                        AvgFillPrice,
                        LastFillPrice,
                        _broker_specific_order_id,
                        _error_msg}));

                Adviser3_.OnOrderState(brokerSymbol,
                                        AccName,
                                        MCOrderID,
                                        sOrder,
                                        Status,
                                        FilledContracts,
                                        AvgFillPrice,
                                        LastFillPrice,
                                        _broker_specific_order_id,
                                        _error_msg
                    );
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]回報MC結束", ((APOrderOwner)trader).APTraderID, APOrderID));
            }
        }
        //委託後，若APOrderID與MC的IDmapping之前，則將此Order Info保存，APOrderID=>key，等待mapping後再回報，

        #endregion

        #region MT台功能，必要時以實作override

        public override void CleanWashMachineDisableOrders()
        {
            // "All" is the market name passed through to WM.CleanDisableOrders. Uninitialize
            // instead clears the domestic and foreign markets by name.
            CleanWashMachineDisableOrders("All");
        }
        public override void CleanWashMachineDisableOrders(String strMarket)
        {
            WriteLogMsg(MessageLevel.Msg_DEBUG, "清除洗價機委託(FENBEREL_)" + strMarket);
            if (WM != null)
            {

                WM.CleanDisableOrders(strMarket);
            }
        }
        #endregion




        #region MultiTrader


        /// <summary>
        /// For each broker account, adds up the OpenPL of every position of every AP trader linked
        /// to that account in Acccout2Traders, and queues the sum as an account report. For
        /// example, positions at +150 and -50 queue 100. The host receives it on the next TickTimer
        /// flush as available funds. Without host callbacks it does nothing.
        /// </summary>
        public void AccoutUpdata()
        {
            RTLog("AccoutUpdata start");
            if (Adviser3_ == null)
            {
                return;
            }
            foreach (AccRec AR in AccRecs)
            {
                double upl = 0;
                List<string> tradeIds = null;
                RTLog("AccoutUpdata Adviser3_.OnAccountUpdates_2");
                if (Acccout2Traders.TryGetValue(AR.AccKey, out tradeIds))
                {
                    if (tradeIds != null)
                    {
                        foreach (string traderId in tradeIds)
                        {
                            string[] tmp = traderId.Split('|');
                            MCTrader mcTraders = null;
                            if (MCTraderList.TryGetValue(int.Parse(tmp[0]), out mcTraders))
                            {
                                ApTraderInfo apTraderInfo = null;
                                if (mcTraders.APTraderInfos.TryGetValue(int.Parse(tmp[1]), out apTraderInfo))
                                {
                                    foreach (PositionInfo record1 in apTraderInfo.PositionInfos.Values)
                                    {
                                        upl += record1.OpenPL;
                                    }
                                }
                            }
                        }
                    }
                }
  
                RTLog("AccoutUpdata Adviser3_.OnAccountUpdates_3_" + AR.AccKey + upl);
                TickTimerUpdateRptObj(AR.AccKey, RptType.OnAccount, upl);
            }
            RTLog("AccoutUpdata end");
        }

        /// <summary>
        /// Sums the positions of every AP trader into one entry per "account,brokerSymbol" key. A
        /// new entry takes the symbol's BigPointValue before the first AddPosition, so P&amp;L uses
        /// the right multiplier.
        /// </summary>
        private void GetMCPositions(ref SortedList<string, PositionInfo> Positions)
        {
            PositionInfo sumPosition;
            string key;
            foreach (MCTrader mtrader in MCTraderList.Values)
            {
                foreach (ApTraderInfo apTrader in mtrader.APTraderInfos.Values)
                {
                    foreach (KeyValuePair<string, PositionInfo> record in apTrader.PositionInfos)
                    {
                        key = string.Format("{0},{1}", apTrader.Account, record.Key);
                        if (!Positions.TryGetValue(key, out sumPosition))
                        {
                            sumPosition = new PositionInfo();
                            sumPosition.BrokerSymbolName = record.Key;
                            sumPosition.BigPointValue = record.Value.BigPointValue;
                            Positions.Add(key, sumPosition);
                        }
                        sumPosition.AddPosition(record.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Overload that leaves the position's current price unchanged.
        /// </summary>
        private void GetMCPositions(ref SortedList<string, PositionInfo> Positions, string mcTraderID, string apTraderID, string brokerSymbolName)
        {
            GetMCPositions(ref Positions, mcTraderID, apTraderID, brokerSymbolName, null);
        }

        /// <summary>
        /// Adds a single AP trader's position in one broker symbol to the aggregate. When
        /// currentPrice is given, the stored position's current price is updated first, so the
        /// OpenPL read later uses that price. The IDs are decimal text from BrokerSymbol2Traders
        /// entries, and int.Parse throws on anything else.
        /// </summary>
        private void GetMCPositions(ref SortedList<string, PositionInfo> Positions, string mcTraderID, string apTraderID, string brokerSymbolName, object currentPrice)
        {
            RTLog("GetMCPositions Start");
            MCTrader mcTrader = null;
            if (MCTraderList.TryGetValue(int.Parse(mcTraderID), out mcTrader))
            {
                ApTraderInfo apTrader = null;
                if (mcTrader.APTraderInfos.TryGetValue(int.Parse(apTraderID), out apTrader))
                {
                    PositionInfo position;
                    if (apTrader.PositionInfos.TryGetValue(brokerSymbolName, out position))
                    {
                        RTLog("GetMCPositions set CurrentPrice");
                        if (currentPrice != null)
                            position.CurrentPrice = (double)currentPrice;
                        PositionInfo sumPosition;
                        string key = string.Format("{0},{1}", apTrader.Account, brokerSymbolName);
                        if (!Positions.TryGetValue(key, out sumPosition))
                        {
                            sumPosition = new PositionInfo();
                            sumPosition.BrokerSymbolName = brokerSymbolName;
                            sumPosition.BigPointValue = position.BigPointValue;
                            Positions.Add(key, sumPosition);
                        }
                        RTLog("GetMCPositions position.AddPosition");
                        sumPosition.AddPosition(position);
                    }
                }
            }
            RTLog("GetMCPositions end");
        }

        /// <summary>
        /// Adds every outside-inventory position under "account,brokerSymbol", using the account
        /// that OutsideOrderPos keeps for each position.
        /// </summary>
        private void GetOutsideOrderPositions(ref SortedList<string, PositionInfo> Positions)
        {
            foreach (PositionInfo outOuderPos in OutsideOrderPos.Postions)
            {
                string acc = OutsideOrderPos.GetAccKey(outOuderPos);
                string key = string.Format("{0},{1}", acc, outOuderPos.BrokerSymbolName);
                PositionInfo sumPosition;
                if (!Positions.TryGetValue(key, out sumPosition))
                {
                    sumPosition = new PositionInfo();
                    sumPosition.BrokerSymbolName = outOuderPos.BrokerSymbolName;
                    sumPosition.BigPointValue = outOuderPos.BigPointValue;
                    Positions.Add(key, sumPosition);
                }
                sumPosition.AddPosition(outOuderPos);
            }
        }

        private void GetOutsideOrderPositions(ref SortedList<string, PositionInfo> Positions, String brokerSymbolName)
        {
            GetOutsideOrderPositions(ref Positions, brokerSymbolName, 0);
        }

        /// <summary>
        /// Adds the outside positions for one broker symbol. A price of 0 means leave the current
        /// price as it is. If OutsideOrderPos has no list for the symbol, nothing is added.
        /// </summary>
        private void GetOutsideOrderPositions(ref SortedList<string, PositionInfo> Positions, String brokerSymbolName, double currentPrice)
        {
            List<PositionInfo> outOuderPositions = OutsideOrderPos.GetPositionByBrokerSymbolName(brokerSymbolName);
            if (outOuderPositions == null) return;
            foreach (PositionInfo outOuderPos in outOuderPositions)
            {
                if (currentPrice != 0)
                    outOuderPos.CurrentPrice = currentPrice;
                string acc = OutsideOrderPos.GetAccKey(outOuderPos);
                string key = string.Format("{0},{1}", acc, brokerSymbolName);
                PositionInfo sumPosition;
                if (!Positions.TryGetValue(key, out sumPosition))
                {
                    sumPosition = new PositionInfo();
                    sumPosition.BrokerSymbolName = brokerSymbolName;
                    Positions.Add(key, sumPosition);
                }
                sumPosition.AddPosition(outOuderPos);
            }
        }

        /// <summary>
        /// Takes the snapshot that RemoveDuplicatePosition subtracts from later aggregates. Connect
        /// takes it just before a new broker connection.
        /// </summary>
        private void KeepMCPositions()
        {
            MCPositionsBeforeConnected.Clear();
            GetMCPositions(ref MCPositionsBeforeConnected);
        }

        /// <summary>
        /// For every key that is also in the snapshot, the snapshot position is removed from the
        /// aggregate. Keys missing from the snapshot are left untouched.
        /// </summary>
        private void RemoveDuplicatePosition(ref SortedList<string, PositionInfo> Positions)
        {
            PositionInfo position;
            foreach (KeyValuePair<string, PositionInfo> record in Positions)
            {
                if (MCPositionsBeforeConnected.TryGetValue(record.Key, out position))
                    record.Value.RemovePosition(position);
            }
        }

        /// <summary>
        /// Queues each "account,symbol" aggregate as a position report with open P&amp;L, size and
        /// average price. A key without a comma is skipped, because TickTimer_Tick needs both
        /// parts.
        /// </summary>
        private void OnPositionUpdates(SortedList<string, PositionInfo> Positions)
        {
            string[] tmp;
            foreach (KeyValuePair<string, PositionInfo> record in Positions)
            {
                tmp = record.Key.Split(',');
                if (tmp.Length < 2)
                    continue;
                TickTimerUpdateRptObj(record.Key, RptType.OnPositionUpdates, record.Value.OpenPL, record.Value.Position, record.Value.AvgPrice);
            }
        }

        /// <summary>
        /// Full refresh: every AP trader position plus every outside position, minus the snapshot.
        /// RequestUpdates uses it when the host asks for positions.
        /// </summary>
        public void PositionUpdata()
        {
            SortedList<string, PositionInfo> position = new SortedList<string, PositionInfo>();

            GetMCPositions(ref position);
            GetOutsideOrderPositions(ref position);
            RemoveDuplicatePosition(ref position);
            OnPositionUpdates(position);
        }

        /// <summary>
        /// Refresh for one broker symbol: the AP traders linked to it in BrokerSymbol2Traders plus
        /// the outside positions in it, minus the snapshot.
        /// </summary>
        public void PositionUpdata(string _sym)
        {
            SortedList<string, PositionInfo> position = new SortedList<string, PositionInfo>();
            List<string> apTrader = null;
            BrokerSymbol2Traders.TryGetValue(_sym, out apTrader);
            if (apTrader != null)
            {
                string[] tmp;
                foreach (string apMCTrader in apTrader)
                {
                    tmp = apMCTrader.Split('|');
                    GetMCPositions(ref position, tmp[0], tmp[1], _sym);
                }
            }

            GetOutsideOrderPositions(ref position, _sym);
            RemoveDuplicatePosition(ref position);
            OnPositionUpdates(position);
        }

        /// <summary>
        /// Same as PositionUpdata for one symbol, except that the tick price is pushed into each AP
        /// and outside position first, so the queued OpenPL reflects the new price. It does nothing
        /// before the host callbacks exist.
        /// </summary>
        public void RTUpdate(string _sym, double _price)
        {
            RTLog(string.Format("RTUpdate:{0}_{1}_1", _sym, _price));
            if (Adviser3_ == null)
            {
                return;
            }
            RTLog(string.Format("RTUpdate:{0}_{1}_2", _sym, _price));
            SortedList<string, PositionInfo> position = new SortedList<string, PositionInfo>();
            List<string> apTrader = null;
            BrokerSymbol2Traders.TryGetValue(_sym, out apTrader);
            if (apTrader != null)
            {
                string[] tmp;
                foreach (string apMCTrader in apTrader)
                {
                    tmp = apMCTrader.Split('|');
                    GetMCPositions(ref position, tmp[0], tmp[1], _sym, _price);
                }
            }

            GetOutsideOrderPositions(ref position, _sym, _price);
            RemoveDuplicatePosition(ref position);
            RTLog(string.Format("RTUpdate:{0}_{1}_3", _sym, position.Count));
            string[] tmp2;
            foreach (KeyValuePair<string, PositionInfo> record in position)
            {
                tmp2 = record.Key.Split(',');
                if (tmp2.Length < 2)
                    continue;
                TickTimerUpdateRptObj(record.Key, RptType.OnPositionUpdates, record.Value.OpenPL, record.Value.Position, record.Value.AvgPrice);
                RTLog(string.Format("RTUpdate:{0}_{1}_Position={2}_AvgPrice={3}_OpenPL={4}_CurrPrice={5}", tmp2[1], tmp2[0], record.Value.Position, record.Value.AvgPrice, record.Value.OpenPL, record.Value.CurrentPrice));
            }
            RTLog(string.Format("RTUpdate:{0}_End_4", _sym));
        }
        #endregion

        #region //// 實作 MTPA_ITradingPluginInfo.MTPA_ITradingPluginInfo 介面'

        MTPA_OrdrsProcessingBasis ATPluginInterface.MTPA_ITradingPluginInfo.OrdresProcessingBasis
        {
            get
            {
                // The host is told to process orders per trader, which matches the
                // host-trader-keyed MCTraderList used throughout.
                return MTPA_OrdrsProcessingBasis.MTPA_PROCESS_PER_TRADER;
            }
        }
        #endregion


        #region MTPA_ITradingPlugin

        #region Plugin
        /// <summary>
        /// The host's first call. It stores both callback interfaces, initializes the base, starts
        /// the guide when no session is ready yet, and then starts the feed thread, the report
        /// timer and the watchdog. The cast to the events3 interface throws if the host object does
        /// not provide it.
        /// </summary>
        void MTPA_ITradingPlugin.Initialize(MTPA_HOST_ITradingPluginEvents Host)
        {
            Adviser_ = Host;
            Adviser3_ = (ATPluginInterface.MTPA_HOST_ITradingPluginEvents3)Adviser_;
            WriteLogMsg(MessageLevel.Msg_DEBUG, "MTPA Plugin Initialize() 插件建立中...:" + Thread.CurrentThread.ManagedThreadId);

            base.Initialize();
            if (!mcdfGuide.SessionReadyAnyOne)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, " mcdfGuide.Start...:" + Thread.CurrentThread.ManagedThreadId);
                mcdfGuide.Start(false, false);
            }
            DataFeedThreadStart();
            TickTimer.Start();
            WashThreadCheckTimer.Change(10000, 30000);

        }
        /// <summary>
        /// Tears down in order: timers first, then the guide handlers, the feed thread, the base,
        /// the host COM references, the order and trader state, the wash orders, and finally the
        /// quote subscriptions of every subscribed symbol. An exception stops the remaining steps,
        /// and the invoke control is disposed in every case.
        /// </summary>
        void MTPA_ITradingPlugin.Uninitialize()
        {
            try
            {
                WashThreadCheckTimer.Change(-1, -1);
                TickTimer.Stop();
                if (TickTimer != null)
                    TickTimer.Dispose();
                WriteLogMsg(MessageLevel.Msg_DEBUG, "MTPA Plugin Uninitialize() 插件結束中...");
                mcdfGuide.evOnChange -= new ArkOnChange(OnChange);
                mcdfGuide.evGuideMessage -= new ConnectionGuideMessage(mcdfGuide_evGuideMessage);
                DataFeedThreadAbort();
                base.Uninitialize();
                Object obj = Adviser_;
                Object obj3 = Adviser3_;
                if (m_timer != null) m_timer.Dispose();

                Adviser_ = null;
                Adviser3_ = null;
                // Host COM objects are released explicitly here, after the fields are cleared, so
                // nothing here uses them again.
                if (obj != null && obj.GetType().IsCOMObject)
                    Marshal.ReleaseComObject(obj);
                if (obj3 != null && obj3.GetType().IsCOMObject)
                    Marshal.ReleaseComObject(obj3);
                m_orders.Clear();
                OCOGroup_IDs.Clear();
                MCTraderList.Clear();
                APTrder2MCTrader.Clear();
                WM.CleanDisableOrders("國內");
                WM.CleanDisableOrders("國外");

                ArkSubscribeProxyItem[] subProxyArray = new ArkSubscribeProxyItem[ArkSubScribeProxyItems.Count];
                // Each broker symbol's proxy is found by its MC symbol name. A disposed proxy is
                // just removed. A live one is detached, unsubscribed from the guide, removed and
                // disposed.
                foreach (string symbol in m_rt_symbols.Values)
                {
                    var mCSymbol = FENBERELTools.StringConvert2MCSymbol(symbol);
                    ArkSubscribeProxyItem subProxy;
                    if (ArkSubScribeProxyItems.TryGetValue(mCSymbol.SymbolName, out subProxy))
                    {
                        if (subProxy.SP.IsDisposed)
                        {
                            ArkSubScribeProxyItems.Remove(mCSymbol.SymbolName);
                        }
                        else
                        {
                            subProxy.SP.Change -= new SubscribeProxy.ChangeEvent(ChangeEvent);
                            mcdfGuide.UnSubscribe(subProxy.SP);
                            ArkSubScribeProxyItems.Remove(mCSymbol.SymbolName);
                            subProxy.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrlog("Uninitial Exception:" + ex.Message + "|" + ex.StackTrace);
            }
            try
            {
            }
            catch (Exception e)
            {
                WriteErrlog("Uninitial Exception2:" + e.Message + "|" + e.StackTrace);
            }

            m_InvokeControl.Dispose();
        }
        #endregion Plugin


        /// <summary>
        /// Subscribes the trader's symbol and makes sure a host trader entry exists and is marked
        /// working. A subscription error is logged without stopping the trader from being created.
        /// </summary>
        void MTPA_ITradingPlugin.CreateTrader(string BrokerSymbolName, int TraderID)
        {
            try
            {
                SubscribeData(BrokerSymbolName);

            }
            catch (Exception e)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, "CreaterTrader 訂閱行情Excetion：" + e.Message);
            }
            MCTrader mcTrader;
            if (!MCTraderList.TryGetValue(TraderID, out mcTrader))
            {
                mcTrader = new MCTrader(TraderID);
                MCTraderList.Add(TraderID, mcTrader);
            }
            mcTrader.isWorking = true;

        }

        /// <summary>
        /// Marks the trader as not working and removes each of its orders from WM. The trader stays
        /// in MCTraderList, so its positions keep counting in reports.
        /// </summary>
        void MTPA_ITradingPlugin.DeleteTrader(int TraderID)
        {
            WriteLogMsg(MessageLevel.Msg_DEBUG, "DeleteTrader:" + TraderID);
            MCTrader mcTrader;
            if (MCTraderList.TryGetValue(TraderID, out mcTrader))
            {
                mcTrader.isWorking = false;
                foreach (KeyValuePair<int, int> item in mcTrader.MCOrderID2APTrderIDs)
                {
                    WM.RemoveOrder(item.Key);
                }
            }
        }

        [Obsolete("改用 MTPA_ITradingPlugin3.PlaceOrder", false)]
        int MTPA_ITradingPlugin.PlaceOrder(int TraderID, string BrokerSymbolName, object AdditionalParams, MTPA_SOrder Order)
        {
           // Always returns 0. Orders from the host go through MTPA_ITradingPlugin3.PlaceOrder.
           return 0;
        }

        /// <summary>
        /// Cancels a host order. An order that WM has already triggered (state value above 0) is
        /// not cancelled unless the trader passes checkIsMTrade. The owning AP trader is found
        /// through the given trader, or failing that by searching all traders. The AP order ID
        /// comes from MCOrder2APOrder or defaults to the same number. The order is always removed
        /// from WM at the end, except when the AP order has already been reported as submitted.
        /// </summary>
        void MTPA_ITradingPlugin.CancelOrder(int TraderID, int OrderID)
        {
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]Braravex CancelOrder傳送中...", TraderID, OrderID));
            //確認委託尚未觸價
            WashOrderStatus workOrderSate;
            WM.chkDisableOrderState(OrderID, out workOrderSate);
            if ((int)workOrderSate > 0 && !checkIsMTrade(TraderID))
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]委託(不預掛)已觸價無法取消", TraderID, OrderID));
                return;
            }

            int aptraderId = 0;
            int apOrderid = 0;
            MCTrader mcTrader = null;
            if (MCTraderList.TryGetValue(TraderID, out mcTrader))
            {
                aptraderId = mcTrader.GetAPTraderIDbyOrderID(OrderID);
            }
            if (aptraderId == 0)
            {
                foreach (MCTrader item in MCTraderList.Values)
                {
                    aptraderId = item.GetAPTraderIDbyOrderID(OrderID);
                    if (aptraderId != 0)
                    {
                        mcTrader = item;
                        break;
                    }
                }
            }

            if (!MCOrder2APOrder.TryGetValue(OrderID, out apOrderid))
            {

                apOrderid = OrderID;
            }

            APTrader trader;
            if (TryGetTrader(aptraderId, out trader))
            {
                // The modify flag is cleared first, so the resulting OnOrderCanceled treats this
                // as a plain cancel and not as the first half of a modify.
                ModifyStateChange(aptraderId, OrderID, false);
                APOrder apOrder = null;
                if (((APOrderOwner)trader).TryGetAPOrder(apOrderid, ref apOrder))
                {
                    if (apOrder.isRptSubmitted)
                        return;
                }
                BrokerCancelState re = CancelOrder(trader, apOrderid);
                // For an algo order, the host gets CANCELLED directly, posted to InvokerControl,
                // using the account and symbol from the AP trader info.
                if (apOrder != null && apOrder.APOrderType == APOrderType.OT_NORMAL_ALGO)
                {
                    InvokerControl.BeginInvoke(new MethodInvoker(delegate()
                    {
                        MCTrader cancelMCTrader;
                        if (MCTraderList.TryGetValue(TraderID, out cancelMCTrader))
                        {
                            ApTraderInfo apTraderInfo = null;
                            if (cancelMCTrader.APTraderInfos.TryGetValue(aptraderId, out apTraderInfo))
                            {
                                string brokerSymbol = string.Empty;
                                apTraderInfo.MCOrderIDstoSymbol.TryGetValue(OrderID, out brokerSymbol);
                                OnOrderState(trader, brokerSymbol, apTraderInfo.Account, OrderID, MTPA_OrdrsStatus.MTPA_OS_CANCELLED, 0, 0, 0, "", "");
                            }
                        }
                    }));
                }
            }
            else WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]CancelOrder() APTraderID not found!", TraderID, OrderID));
            WM.RemoveOrder(OrderID);
        }

        /// <summary>
        /// Loads strategies and symbol maps and prunes removed symbols before connecting. It then
        /// sets isMCConnectChgCall, so the states that follow are forwarded to the host. If the
        /// link is already up, the host is told CONNECTED synchronously. Otherwise outside
        /// positions are cleared and the current AP positions are snapshotted before the base
        /// connects.
        /// </summary>
        void MTPA_ITradingPlugin.Connect(object ConnectionParams)
        {
            LoadStrategy();
            this.GetSymbolMaps();
            checkRemoveSymbol();
            isMCConnectChgCall = true;
            if (IsConnected)
            {
                m_InvokeControl.Invoke(new MethodInvoker(delegate()
                {
                    Adviser3_.OnConnectionState(MTPA_ConnectionState.MTPA_CON_CONNECTED, "已連線");
                    MCIsConnected_ = true;
                    isMCConnectChgCall = false;
                }));
            }
            else
            {
                OutsideOrderPos.ClearPosition();
                KeepMCPositions();
                try
                {
                    base.Connect();
                }
                catch (Exception e)
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, "TC連線Exception:" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes AP traders before the base disconnects, so the base does not keep traders whose
        /// mapping is gone. The host is told explicitly only when IsDisconnectDeny is set. The host
        /// flag is cleared even when an exception occurs.
        /// </summary>
        void MTPA_ITradingPlugin.Disconnect()
        {
            try
            {
                if (checkOrders())
                {
                }
                DeleteAPTraders();
                Disconnect();
                if (CommonSettings_.IsDisconnectDeny)
                {
                    Adviser3_.OnConnectionState(MTPA_ConnectionState.MTPA_CON_DISCONNECTED, "MC斷線");
                }
                MCIsConnected_ = false;

            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Msg_Warning, "DisconnectException:" + ex.Message);
                MCIsConnected_ = false;
            }
        }

        bool MTPA_ITradingPlugin.IsConnected
        {
            get
            {
                // Both sides have to be up: the host connect sequence completed (MCIsConnected_)
                // and the broker link itself.
                return MCIsConnected_ && IsConnected;
            }
        }

        #endregion MTPA_ITradingPlugin

        #region MTPA_ITradingPlugin3

        /// <summary>
        /// Places a host order. In order, it may ask the user to confirm a closing order, rejects
        /// when no quote has arrived yet, maps the price and trigger mode, resolves the account and
        /// an AP trader (creating one if needed), places the order, and records the order in the ID
        /// maps and m_orders. The returned value is used as the host order ID. Every rejection
        /// before placement still fetches a new AP order ID and reports REJECTED under it.
        /// </summary>
        int MTPA_ITradingPlugin3.PlaceOrder(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order)
        {
            #region Base
            WriteLogMsg(MessageLevel.Msg_Success, string.Format("Order Price {0}/{1}", Order.LimitPrice, Order.StopPrice));
            TraderStrategy strategyInfo = new TraderStrategy();
            SNewOrder jpOrder = new SNewOrder();
            jpOrder.EType_ = Order.Type == MTPA_OrdrType.MTPA_ENTRY ? OrderEType.OET_ENTRY : OrderEType.OET_EXIT;
            jpOrder.FromEntryAPOrderID_ = Order.FromEntryID;
            bool isTriggerOrder = false;//是否為觸價單
            #endregion

            #region 是否為平倉單

            // The close check applies only to market orders from traders that pass checkIsMTrade,
            // and only when IsCheckCloseOrder is on. A result of 1 (closing) or 2 (reversing) asks
            // checkOrdersDlg_ for confirmation, and a refusal rejects the order.
            if (checkIsMTrade(TraderId) && CommonSettings_.IsCheckCloseOrder && Order.Category == MTPA_OrdrCtgry.MTPA_MARKET)
            {

                int isClose = checkIsClose(BrokerSymbolName, Account, Order.Action == MTPA_OrdrActn.MTPA_BUY_OPEN ? Order.Quantity : -Order.Quantity);
                bool isCloseOrder = false;//是否為平倉單
                string orderType = String.Empty;
                string obeject = (Order.Action == MTPA_OrdrActn.MTPA_BUY_OPEN) ? "買進" : "賣出";
                switch (isClose)
                {
                    case 0:
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "一般單委託");
                        orderType = "一般單";
                        break;
                    case 1:
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "平倉單委託");
                        orderType = "平倉單";
                        isCloseOrder = true;
                        break;
                    case 2:
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "反轉單委託");
                        orderType = "反轉單";
                        isCloseOrder = true;
                        break;
                    default:
                        break;
                }

                if (isCloseOrder)
                {
                    if (checkOrdersDlg_.ExcuteCloseOrder(Account, obeject, orderType, Order.Quantity) == false)
                    {
                        int APOrderID = FetchAPOrderID();
                        string msg = string.Format("[{0}:{1}]使用者取消委託", TraderId, APOrderID);
                        WriteLogMsg(MessageLevel.Msg_DEBUG, msg);
                        Adviser3_.OnMessage(TraderId, MTPA_MessageType.MTPA_MSG_ERROR, MTPA_ErrorCodes.MTPA_ERR_NO_ERROR, msg);
                        Adviser3_.OnOrderState(BrokerSymbolName, Account, APOrderID, Order, MTPA_OrdrsStatus.MTPA_OS_REJECTED, 0, 0, 0, string.Empty, msg);
                        return APOrderID;
                    }
                }
            }
            #endregion

            #region 商品資訊
            MTPA_MCSymbolInfo2 mSymb = FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName);
         
            #endregion

            #region 該商品未訂閱
            WashMachine.SymbolPrice cp = null;
            bool getPrice = WM.GetCurrentPrice(BrokerSymbolName, out cp);
            // With IsOrderWaitDataFeed on, a checkIsMTrade trader cannot place orders on a symbol
            // WM has no price for. The user sees a message and the host receives REJECTED.
            if (CommonSettings_.IsOrderWaitDataFeed && !getPrice && checkIsMTrade(TraderId))
            {
                int APOrderID = FetchAPOrderID();
                string msg = string.Format("[{0}:{1}]委託拒絕，尚未收到商品({2})行情資料", TraderId, APOrderID, mSymb.SymbolName);
                WriteLogMsg(MessageLevel.Msg_DEBUG, msg);
                checkOrdersDlg_.ExcuteShowMessage(msg);
                Adviser3_.OnMessage(TraderId, MTPA_MessageType.MTPA_MSG_ERROR, MTPA_ErrorCodes.MTPA_ERR_NO_ERROR, msg);
                Adviser3_.OnOrderState(BrokerSymbolName, Account, APOrderID, Order, MTPA_OrdrsStatus.MTPA_OS_REJECTED, 0, 0, 0, string.Empty, msg);
                return APOrderID;
            }
            #endregion
            double marketPrice = 0;
            if (getPrice)
            {
                marketPrice = cp.Price;
            }
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}] 市價:{1}", TraderId, marketPrice));
            #region Order Price

            switch (Order.Category)
            {
                case MTPA_OrdrCtgry.MTPA_MARKET:
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}]MC_SOrderPrice(Stop//Limit//Tag):{1}//{2}//{3}", TraderId, Order.StopPrice, Order.LimitPrice, Order.tag));
                    jpOrder.PType_ = OrderPType.OPT_MARKET;
                    // Market orders with a positive tag use the stop price as reference, and
                    // switch to the limit price, marked as a trigger order, when a limit is also
                    // given. For example, tag 1, stop 100 and limit 99 give Price_ 99 with
                    // isTriggerOrder true. Without a tag, the WM price is used, or else the limit
                    // price.
                    if (Order.tag > 0 && Order.StopPrice != 0)
                    {
                        jpOrder.Price_ = Order.StopPrice; //市價以Stop Price為主。
                        if (Order.LimitPrice != 0)//並可以設Limit Price進終止當沖。
                        {
                            isTriggerOrder = true;
                            jpOrder.Price_ = Order.LimitPrice;
                        }
                    }
                    else if (Order.tag > 0 && Order.LimitPrice != 0)
                    {
                        isTriggerOrder = true;
                        jpOrder.Price_ = Order.LimitPrice;
                    }
                    else if (getPrice)//市價報價。
                    {
                        jpOrder.Price_ = marketPrice;
                    }
                    else
                    {
                        WriteLogMsg(MessageLevel.Msg_DEBUG, "市價單委託無法取得參考價");
                        jpOrder.Price_ = Order.LimitPrice;
                    }
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}]市價單委託參考價:{1}", TraderId, jpOrder.Price_));
                    break;

                case MTPA_OrdrCtgry.MTPA_STOP:
                    isTriggerOrder = true;
                    jpOrder.PType_ = OrderPType.OPT_STOP;
                    jpOrder.Price_ = Order.StopPrice;
                    break;

                case MTPA_OrdrCtgry.MTPA_STOP_LIMIT:
                    isTriggerOrder = true;
                    jpOrder.PType_ = OrderPType.OPT_STOP_LIMIT;
                    jpOrder.Price_ = Order.StopPrice;
                    jpOrder.StopLimitPrice_ = Order.LimitPrice;
                    break;

                case MTPA_OrdrCtgry.MTPA_STOP_MARKET:
                    jpOrder.PType_ = OrderPType.OPT_MARKET;
                    jpOrder.Price_ = Order.LimitPrice;
                    jpOrder.StopLimitPrice_ = Order.StopPrice;//stop price轉回stop limit價位=>price
                    break;

                // A limit order with a positive tag is also treated as a trigger order, and the
                // broker order gets WashOrderFlag.
                default:
                    if (Order.tag > 0)
                    {
                        isTriggerOrder = true;
                        jpOrder.WashOrderFlag = true;
                    }
                    jpOrder.PType_ = OrderPType.OPT_LIMIT;
                    jpOrder.Price_ = Order.LimitPrice;
                    break;
            }

            jpOrder.Quantity_ = Order.Quantity;
            // Only BUY_OPEN maps to buy. Every other host action is sent as a sell.
            jpOrder.Side_ = Order.Action == MTPA_OrdrActn.MTPA_BUY_OPEN ? OrderSide.OS_BUY : OrderSide.OS_SELL;
            #endregion
            #region 取得SubAccount,確認帳號是否存在

            int aptraderID = 0;
            string brokerAccount = Account;
            TraderAdditionalParams jpParams;
            if (!string.IsNullOrEmpty(brokerAccount))
            {
                jpParams = AdditionalParams as TraderAdditionalParams;
                // A non-empty account is expected as "branch-account-subaccount". Three or more
                // dash-separated parts overwrite the trader parameters, and fewer parts leave them
                // as they are. With no account, the account text is built from the parameters in
                // the same format.
                string[] tmpAcc = brokerAccount.Split('-');
                if (tmpAcc.Length >= 3)
                {
                    jpParams.BranchID = tmpAcc[0]; //分公司代號
                    jpParams.AcNo = tmpAcc[1]; //帳號
                    jpParams.SubAcNo = tmpAcc[2]; //子帳號
                }
            }
            else
            {
                jpParams = AdditionalParams as TraderAdditionalParams;
                brokerAccount = string.Format("{0}-{1}-{2}", jpParams.BranchID, jpParams.AcNo, jpParams.SubAcNo);
            }

            #endregion

            #region BraraVex TraderId mapping to APTraderID
            MCTrader mcTrader = null;
            if (!MCTraderList.TryGetValue(TraderId, out mcTrader))
            {
                mcTrader = new MCTrader(TraderId);
                MCTraderList.Add(TraderId, mcTrader);
            }

            //Strategy為空的時候不要指入ap
            if (string.IsNullOrEmpty(jpParams.StrategyName))
            {
                if (IsProfessional)
                {
                    jpParams.StrategyName = "專業版預設交易模組";
                }
                else
                {
                    jpParams.StrategyName = "大眾版預設交易模組";
                }
            }
            // The AP trader is chosen by host trader, account, strategy and symbol. The first time
            // an AP trader appears, it is listed under its account and its broker symbol, which
            // AccoutUpdata and the position reports depend on.
            aptraderID = mcTrader.tryGetAPTraderID(TraderId, brokerAccount, jpParams.StrategyName, mSymb.SymbolName);
            if (!APTrder2MCTrader.ContainsKey(aptraderID) && aptraderID != 0)
            {
                Add2Traders(aptraderID, brokerAccount, TraderId, Acccout2Traders);
                Add2Traders(aptraderID, BrokerSymbolName, TraderId, BrokerSymbol2Traders);
                APTrder2MCTrader.Add(aptraderID, TraderId);
            }

            #endregion
            APTrader trader;
            string ApTraderKey = "";
            string msgReject = null;
            if (!TryGetTrader(aptraderID, out trader))
            {
                // A trader that cannot be created makes this and every later order for it fail.
                // The user is notified, the host receives REJECTED under a new AP order ID, and
                // SMS or MSN notifications go out if the strategy asks for them.
                trader = CreateTrader(aptraderID, jpParams, mSymb.SymbolName, ref msgReject);
                if (trader == null)
                {
                    MCNotifyMessageForm_.Execute(msgReject + "\n\n" + "自動交易建立失敗! 此自動交易的委託都將被拒!", "CreateTrader", false);
                    int MCOrderID1 = FetchAPOrderID();
                    string msg = PlaceOrderNotifyMessage(TraderId,
                                                         jpParams.StrategyName,
                                                         MCOrderID1,
                                                         ref jpOrder) + "交易模組參數錯誤: " + msgReject;
                    WriteLogMsg(MessageLevel.Msg_Success, msg);
                    Adviser3_.OnMessage(TraderId, MTPA_MessageType.MTPA_MSG_ERROR, MTPA_ErrorCodes.MTPA_ERR_NO_ERROR, msgReject);
                    Adviser3_.OnOrderState(BrokerSymbolName, brokerAccount, MCOrderID1, Order, MTPA_OrdrsStatus.MTPA_OS_REJECTED, 0, 0, 0, string.Empty, msgReject);
                    if (TryGetStrategy(jpParams.StrategyName, ref strategyInfo))
                    {
                        if (strategyInfo.IsSMSOrderSend || strategyInfo.IsSMSOrderRpt)
                            SendNotifySMS(strategyInfo, msg);
                        if (strategyInfo.IsMSNOrderSend || strategyInfo.IsMSNOrderRpt)
                            SendNotifyMSN(strategyInfo, msg);
                    }
                    return MCOrderID1;
                }
                else
                {
                    StrategyLog(aptraderID, jpParams.StrategyName);
                }
            }
            else
            {
                ApTraderKey = trader.SymbolKey_;
            }
            jpOrder.APSymbolID_ = trader.APSymbolID;

            // IsMCSet2MktOrder carries the trigger mode only during PlaceOrder. It is set back to
            // true afterwards.
            if(trader!=null)
            trader.IsMCSet2MktOrder = isTriggerOrder;
            APOrder apOrder = null;
            int MCOrderID = PlaceOrder(trader, ref jpOrder, ref apOrder, ref msgReject);//等理論上出來的apOrderID給，不可自己給
            // A placement error is reported as REJECTED from a new thread through m_InvokeControl,
            // so this host call returns its ID before the host sees the rejection.
            if (!String.IsNullOrEmpty(msgReject))
            {
                ThreadStart placErrordelegate = null;
                var message = msgReject;
                var mcOrder = MCOrderID;

                if (placErrordelegate == null)
                    placErrordelegate = delegate
                    {
                        m_InvokeControl.Invoke(new MethodInvoker(delegate() { Adviser3_.OnOrderState(BrokerSymbolName, brokerAccount, mcOrder, Order, MTPA_OrdrsStatus.MTPA_OS_REJECTED, 0, 0, 0, string.Empty, message); }));
                    };
                Thread placErrordelThread = new Thread(placErrordelegate);
                placErrordelThread.Start();
                WriteErrLogMsg(PlaceOrderNotifyMessage(trader, MCOrderID, ref jpOrder) + "Reject: " + msgReject);
            }
            else
            {
                // Algo limit, stop and stop-limit orders are tracked by WM when OrderReplacing is
                // on. Their SUBMITTED report is posted at once, because the broker order is not
                // sent yet at this point.
                if (apOrder.APOrderType == APOrderType.OT_NORMAL_ALGO && (jpOrder.PType_ == OrderPType.OPT_LIMIT || jpOrder.PType_ == OrderPType.OPT_STOP || jpOrder.PType_ == OrderPType.OPT_STOP_LIMIT))
                {
                    if (CommonSettings_.OrderReplacing)
                    {
                        WashOrder order = new WashOrder(TraderId, ((APOrderOwner)trader).APTraderID, MCOrderID, MCOrderID, jpOrder, BrokerSymbolName, brokerAccount);
                        WM.AddOrders(order);
                    }

                    if (!ocoChang)
                    {
                        m_InvokeControl.BeginInvoke(new MethodInvoker(delegate()
                        {
                       
                            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]不預掛單回報MC委託成功", aptraderID, MCOrderID));
                            OnOrderState(trader, BrokerSymbolName, brokerAccount, MCOrderID,
                                                 MTPA_OrdrsStatus.MTPA_OS_SUBMITTED,
                                                 apOrder.APFilledQuantity,
                                                 apOrder.AvgFillPrice,
                                                 apOrder.LastFillPrice, "", apOrder.LastMessage);
                        }));
                    }
                }
            }
            // Recorded even after a rejection. The returned ID serves as both the MC and the AP
            // order ID, which is why both maps start with the same ID in each direction. A
            // duplicate ID makes these Add calls throw.
            mcTrader.SaveAPOrder(aptraderID, MCOrderID, BrokerSymbolName, trader.APSymbolID, trader.SymbolKey_);
            m_orders.Add(apOrder == null ? MCOrderID.ToString() : apOrder.APOrderID.ToString(), Order);
            APOrder2MCOrder.Add(MCOrderID, MCOrderID);
            MCOrder2APOrder.Add(MCOrderID, MCOrderID);

            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{1}:{2}]NewOrder： MCTraderId[{0}], APTraderID[{1}], MCOrderID[{2}]", TraderId, aptraderID, MCOrderID));
            if(trader!=null)
            trader.IsMCSet2MktOrder = true;
            return MCOrderID;
        }


        /// <summary>
        /// Accounts are re-sent with zero balances, for broker accounts and group modules alike.
        /// Positions trigger a full PositionUpdata. Order requests are not answered.
        /// </summary>
        void MTPA_ITradingPlugin3.RequestUpdates(MTPA_UpdatableItems _update_cat)
        {
            switch (_update_cat)
            {
                case MTPA_UpdatableItems.MTPA_UI_ACCOUNTS:
                    foreach (AccRec AR in AccRecs)
                    {
                        Adviser3_.OnAccountUpdates(AR.AccKey,
                        ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_CASH_BALANCE, 0);
                        Adviser3_.OnAccountUpdates(AR.AccKey,
                        ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_UNREALIZED_PL, 0);
                        Adviser3_.OnAccountUpdates(AR.AccKey,
                ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_AVAILABLE_FUNDS, 0);
                    }
                    if (isLoadGroupAccount)
                    {
                        foreach (var item in AccGroupMods_.ModNames)
                        {
                            Adviser3_.OnAccountUpdates(String.Format("[-{0}-]", item),
                                ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_CASH_BALANCE, 0);
                            Adviser3_.OnAccountUpdates(String.Format("[-{0}-]", item),
                                ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_UNREALIZED_PL, 0);
                            Adviser3_.OnAccountUpdates(String.Format("[-{0}-]", item),
                    ATPluginInterface.MTPA_AccountAttribites.MTPA_AC_AVAILABLE_FUNDS, 0);
                        }
                    }

                    break;
                case MTPA_UpdatableItems.MTPA_UI_ORDERS:
                    break;

                case MTPA_UpdatableItems.MTPA_UI_POSITIONS:
                    PositionUpdata();
                    break;

                default:

                    break;
            }
        }

        #endregion MTPA_ITradingPlugin3

        #region 功能模組
        /// <summary>
        /// Classifies an order against the account's current net position in the symbol: 1 when it
        /// exactly closes it, 2 when it is twice the position and reverses it, 0 otherwise.
        /// orderQty is signed positive for buys. For example, a position of +2 with an order of -2
        /// gives 1, and with -4 gives 2. The ratio uses integer division. Any exception counts as
        /// 0.
        /// </summary>
        private int checkIsClose(string _sym, string account, int orderQty)
        {
            try
            {
                SortedList<string, PositionInfo> position = new SortedList<string, PositionInfo>();
                List<string> apTrader = null;
                BrokerSymbol2Traders.TryGetValue(_sym, out apTrader);
                if (apTrader != null)
                {
                    string[] tmp;
                    MCTrader mcTrader1 = null;
                    ApTraderInfo apTraderInfo = null;
                    PositionInfo position1 = null;
                    foreach (string apMCTrader in apTrader)
                    {
                        tmp = apMCTrader.Split('|');

                        if (MCTraderList.TryGetValue(int.Parse(tmp[0]), out mcTrader1))
                        {
                            if (mcTrader1.APTraderInfos.TryGetValue(int.Parse(tmp[1]), out apTraderInfo))
                            {
                                if (apTraderInfo.Account == account)
                                {
                                    if (apTraderInfo.PositionInfos.TryGetValue(_sym, out position1))
                                    {
                                        string key;
                                        PositionInfo sumPosition;
                                        key = string.Format("{0},{1}", apTraderInfo.Account, _sym);
                                        if (!position.TryGetValue(key, out sumPosition))
                                        {
                                            sumPosition = new PositionInfo();
                                            sumPosition.BrokerSymbolName = _sym;
                                            sumPosition.BigPointValue = position1.BigPointValue;
                                            position.Add(key, sumPosition);
                                        }
                                        sumPosition.Position += position1.Position;
                                        sumPosition.totalAmount_ += position1.totalAmount_;
                                        sumPosition.CurrentPrice = position1.CurrentPrice;
                                    }
                                }
                            }
                        }
                    }

                }
                PositionInfo finalP = null;
                if (position.TryGetValue(String.Format("{0},{1}", account, _sym), out finalP))
                {
                    if (finalP.Position != 0)
                    {
                        if ((Math.Sign(orderQty) != Math.Sign(finalP.Position)))
                        {
                            if (Math.Abs(orderQty / finalP.Position) == 1)
                            {
                                return 1;
                            }
                            else if (Math.Abs(orderQty / finalP.Position) == 2)
                            {
                                return 2;
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("平倉單檢查Exception：{0}", ex.Message));
                return 0;
            }
        }

        /// <summary>
        /// True for trader IDs from -99 to -1. CancelOrder, PlaceOrder's close and data-feed checks
        /// all branch on it.
        /// </summary>
        private bool checkIsMTrade(int MCTraderID)
        {
            if (MCTraderID > -100 && MCTraderID <= -1) return true; else return false;
        }
        #endregion 功能模組















        #region ITPSerializable impl.

        //// 連線參數.
        public virtual byte[] SerializeConnectionParams(object Val)
        {
            // A null value serializes to null. Otherwise the value is cast and serialized, and the
            // cast throws for any other type.
            if (Val != null)
            {
                return Tools.SerializeImpl<BrokerConnectionParam>((BrokerConnectionParam)Val);
            }
            return null;
        }

        public virtual object DeSerializeConnectionParams(byte[] Stream)
        {
            return Tools.DeSerializeImpl<BrokerConnectionParams>(Stream);
        }

        //// 交易模組參數.
        byte[] MTPA_ITPSerializable.SerializeTraderAdditionalParams(object Val)
        {
            // The trader parameters have to be TraderAdditionalParams, or the cast throws.
            return Tools.SerializeImpl<TraderAdditionalParams>((TraderAdditionalParams)Val);
        }

        object MTPA_ITPSerializable.DeSerializeTraderAdditionalParams(byte[] Stream)
        {
            return Tools.DeSerializeImpl<TraderAdditionalParams>(Stream);
        }

        #endregion ITPSerializable impl.






        #region MTPA_ITradingPluginInfo2

        /// <summary>
        /// Broker account keys without duplicates, followed by the group modules as "[-name-]".
        /// AccGroupMods_ is reloaded from the registry key on every read, so new modules appear
        /// without a reconnect.
        /// </summary>
        string[] MTPA_ITradingPluginInfo2.AccountNames
        {
            get
            {
                List<string> l = new List<string>();
                foreach (AccRec AR in AccRecs)
                {
                    if (!l.Contains(AR.AccKey))
                    {
                        l.Add(AR.AccKey);
                    }
                }

                if (isLoadGroupAccount)
                {
                    AccGroupMods_.Load(CommonRegKey);

                    foreach (var item in AccGroupMods_.ModNames)
                        l.Add(String.Format("[-{0}-]", item));
                }

                return l.ToArray();
            }
        }

        /// <summary>
        /// Returns the same list as AccountNames, built the same way.
        /// </summary>
        string[] MTPA_ITradingPluginInfo2.Accounts
        {
            get
            {
                List<string> l = new List<string>();
                foreach (AccRec AR in AccRecs)
                {
                    if (!l.Contains(AR.AccKey))
                    {
                        l.Add(AR.AccKey);
                    }
                }

                if (isLoadGroupAccount)
                {
                    AccGroupMods_.Load(CommonRegKey);

                    foreach (var item in AccGroupMods_.ModNames)
                        l.Add(String.Format("[-{0}-]", item));
                }

                return l.ToArray();
            }
        }

        #endregion MTPA_ITradingPluginInfo2


        #region MTPA_ITradingPluginSymbology

        /// <summary>
        /// The category comes from parsing the broker symbol name, the same parse used for
        /// subscriptions.
        /// </summary>
        MTPA_MCSymbolCategories MTPA_ITradingPluginSymbology2.get_SymbolCategory(string BrokerSymbolName)
        {
            WriteLogMsg(MessageLevel.Msg_DEBUG, "MTPA_ITradingPluginSymbology2.get_SymbolCategory:" + BrokerSymbolName);
            return FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName).SymbolCategory;
        }

        string MTPA_ITradingPluginSymbology.get_BrokerSymbolName(MTPA_MCSymbolInfo MCSymbolInfo)
        {
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("Symbol:{0}, Root:{1},Exchange:{2},Expiry{3}",
                                            MCSymbolInfo.SymbolName,
                                            MCSymbolInfo.SymbolRoot,
                                            MCSymbolInfo.SymbolCategory,
                                            MCSymbolInfo.SymbolExchange,
                                            MCSymbolInfo.SymbolExpiry));

            // Builds the broker symbol name from the MC symbol info. The ref call lets
            // MakeMCSymbolID adjust the info it is given.
            return FENBERELTools.MakeMCSymbolID(ref MCSymbolInfo);
        }

        [Obsolete("目前版本不支援", false)]
        void MTPA_ITradingPluginSymbology.RequestMarketPosition(string BrokerSymbolName)
        {
        }

        /// <summary>
        /// Subscription errors are logged and not passed to the host.
        /// </summary>
        void MTPA_ITradingPluginSymbology.SubscribeToRT(string BrokerSymbolName)
        {
            try
            {
                SubscribeData(BrokerSymbolName);
            }
            catch (Exception e)
            {
                WriteLogMsg(MessageLevel.Msg_DEBUG, "商品訂閱Exception：" + e.Message);
            }
        }



        /// <summary>
        /// Removes only a pending subscription from SubscribeWaitList. An active proxy and its
        /// m_rt_symbols entry stay in place, so ticks for the symbol keep flowing.
        /// </summary>
        void MTPA_ITradingPluginSymbology.UnsubscribeFromRT(string BrokerSymbolName)
        {
            MTPA_MCSymbolInfo2 mcSymbol = FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName);
            lock (SubscribeWaitList)
            {
                if (SubscribeWaitList.Contains(BrokerSymbolName))
                    SubscribeWaitList.Remove(BrokerSymbolName);
            }
        }

        /// <summary>
        /// Builds the broker symbol name and remembers it per AP symbol. When the name is new or
        /// has changed, and the AP symbol resolves to exactly one symbol key, outside positions are
        /// bound to the name and re-reported. An unchanged name returns at once without that work.
        /// </summary>
        string MTPA_ITradingPluginSymbology3.get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            var bidName = FENBERELTools.MakeMCSymbolID(ref MCSymbolInfo);
            var apSymbolID = MCSymbolInfo.SymbolName;

            string brsymbol;
            if (!ApSymbol2BrokerSymbolNameMap.TryGetValue(apSymbolID, out brsymbol))
                ApSymbol2BrokerSymbolNameMap.Add(apSymbolID, bidName);
            else if (brsymbol != bidName)
                ApSymbol2BrokerSymbolNameMap[apSymbolID] = bidName;
            else
                return bidName;


            List<string> SymbolKeys;
            //將可確認的SymbolKey存入群組帳號
            if (ApSymbolToSymbolKeysMaps.TryGetValue(apSymbolID, out SymbolKeys))
            {
                if (SymbolKeys.Count == 1)
                {
                    OutsideOrderPos.SetBrokerSymbolName(SymbolKeys[0], bidName);
                    PositionUpdata(bidName);
                }
            }
            return bidName;
        }

        MTPA_MCSymbolInfo2 MTPA_ITradingPluginSymbology3.get_MCSymbolInfo(string BrokerSymbolName)
        {
            return FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName);
        }

        #endregion MTPA_ITradingPluginSymbology

        #region MTPA_ITradingPluginOrdersModify

        MTPA_ModifiableOrderFields MTPA_ITradingPluginOrdersModify.ModifiableFields
        {
            get
            {
                // Only send and cancel are reported as modifiable; ModifyOrder2 performs a modify
                // as a cancel followed by a new order.
                return MTPA_ModifiableOrderFields.MTPA_MOF_SEND_ORDER | MTPA_ModifiableOrderFields.MTPA_MOF_CANCEL_ORDER;
            }
        }


        [Obsolete("改用 MTPA_ITradePluginOrders3Modify.ModifyOrder()", false)]
        void MTPA_ITradingPluginOrdersModify.ModifyOrder(
            int TraderId,
            int OrderID,
            string BrokerSymbolName,
            string Account,
            object AdditionalParams,
            MTPA_SOrder Order,
            MTPA_ModifiableOrderFields fFields)
        {
        }
        #endregion

        #region MTPA_ITradingPluginOrders3Modify

        /// <summary>
        /// Points an MC order at a new AP order and adds the reverse entry, replacing any earlier
        /// reverse entry for the new ID. When the MC order had no entry, both are added, and an
        /// existing reverse entry then makes Add throw.
        /// </summary>
        private void SetOrderID(int MCOrderID, int NewAPOrderID)
        {
            int APOrderID = 0;
            if (MCOrder2APOrder.TryGetValue(MCOrderID, out APOrderID))
            {
                MCOrder2APOrder.Remove(MCOrderID);
                MCOrder2APOrder.Add(MCOrderID, NewAPOrderID);
                if (APOrder2MCOrder.ContainsKey(NewAPOrderID))
                {
                    APOrder2MCOrder.Remove(NewAPOrderID);
                }
                APOrder2MCOrder.Add(NewAPOrderID, MCOrderID);
            }
            else
            {
                MCOrder2APOrder.Add(MCOrderID, NewAPOrderID);
                APOrder2MCOrder.Add(NewAPOrderID, MCOrderID);
            }
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("APOrderID[{0}] to MCOrderID[{1}]", NewAPOrderID, MCOrderID));

        }
        /// <summary>
        /// Logs the modify with the AP trader and AP order IDs when they are known, falling back to
        /// the host IDs, along with the current WM price. Then it hands off to ModifyOrder2.
        /// </summary>
        void MTPA_ITradingPluginOrders3Modify.ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields fFields)
        {
            int aptraderId = 0;
            int apOrderId = 0;
            MCTrader mcTrader = null;
            if (MCTraderList.TryGetValue(TraderId, out mcTrader))
            {
                aptraderId = mcTrader.GetAPTraderIDbyOrderID(OrderID);
            }
            double curprice = WM.GetCurrentPrice(BrokerSymbolName);
            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]Modify Order 傳送中...市價{2}", aptraderId == 0 ? TraderId : aptraderId, MCOrder2APOrder.TryGetValue(OrderID, out apOrderId) ? apOrderId : OrderID, curprice));
            ModifyOrder2(TraderId, OrderID, BrokerSymbolName, Account, AdditionalParams, Order, fFields);
        }

        /// <summary>
        /// Applies a host modify. Algo limit, stop and stop-limit orders still held by WM are
        /// changed in WM and reported as SUBMITTED. A change to market cancels and re-places at
        /// once. An order already triggered in WM cannot be changed, except that a stop-limit turns
        /// into a limit at its limit price. Anything else sets the modify flag and cancels, and
        /// OnOrderCanceled re-places it with the changed order.
        /// </summary>
        private void ModifyOrder2(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields Fields)
        {
            // Enum.GetName returns null for a value that is not a single named field. In that case
            // the absolute value is taken, so -2 becomes 2, while a positive combined value is
            // left as it is. Fields is only logged afterwards.
            if (String.IsNullOrEmpty(Enum.GetName(typeof(MTPA_ModifiableOrderFields), Fields)))
            {
                Fields = (MTPA_ModifiableOrderFields)Math.Abs((int)Fields);
            }

            // The stored host order is replaced, so later reports for this MC order show the new
            // prices.
            m_orders.Remove(OrderID.ToString());
            m_orders.Add(OrderID.ToString(), Order);
            SNewOrder newSOrder;
            APOrder apOrder = null;
            APTrader trader = null;
            OrderPType prevOrderType;
            //轉換定義
            int apOrderID = 0;
            bool found = false;
            int aptraderId = 0;
            found = MCOrder2APOrder.TryGetValue(OrderID, out apOrderID);

            MCTrader mcTrader = null;
            if (MCTraderList.TryGetValue(TraderId, out mcTrader))
            {
                aptraderId = mcTrader.GetAPTraderIDbyOrderID(OrderID);
            }
            if (aptraderId == 0)
            {
                foreach (MCTrader item in MCTraderList.Values)
                {
                    foreach (ApTraderInfo item2 in item.APTraderInfos.Values)
                    {
                        if (item2.MCOrderIDstoSymbol.ContainsKey(OrderID))
                        {
                            aptraderId = item2.APTrderID;
                            break;
                        }
                    }
                }
            }
            if (TryGetTrader(aptraderId, out trader))
            {
                // A missing AP order ends the modify silently for the host. Only a debug line is
                // written.
                if (!((APOrderOwner)trader).TryGetAPOrder(apOrderID, ref apOrder) || apOrder == null)
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]ModifyOrder APOrder not found!", aptraderId, apOrderID));
                    return;
                }
                newSOrder = apOrder.OrigOrder;
                prevOrderType = apOrder.OrigPType;

                string strPrevOrder = string.Empty;
                string strOrder = string.Empty;
                int originQ = 0;
                switch (Order.Category)
                {
                    case MTPA_OrdrCtgry.MTPA_MARKET:
                        newSOrder.PType_ = OrderPType.OPT_MARKET;
                        if (Order.StopPrice != 0)
                        {
                            newSOrder.Price_ = Order.StopPrice;
                        }
                        else
                        {
                            newSOrder.Price_ = Order.LimitPrice;
                        }
                        strPrevOrder = "Market";
                        strOrder = "市價";
                        break;
                    case MTPA_OrdrCtgry.MTPA_STOP:
                        newSOrder.PType_ = OrderPType.OPT_STOP;
                        newSOrder.Price_ = Order.StopPrice;
                        strPrevOrder = "停止";
                        strOrder = Order.StopPrice.ToString();
                        break;
                    // The price becomes the stop price, and the limit price moves to
                    // StopLimitPrice_.
                    case MTPA_OrdrCtgry.MTPA_STOP_LIMIT:
                        newSOrder.PType_ = OrderPType.OPT_STOP_LIMIT;
                        newSOrder.Price_ = newSOrder.PType_ == OrderPType.OPT_LIMIT ? Order.LimitPrice : Order.StopPrice;
                        newSOrder.StopLimitPrice_ = Order.LimitPrice;
                        strPrevOrder = "停止限價";
                        strOrder = Order.StopPrice.ToString() + "/" + Order.LimitPrice.ToString();
                        break;
                    case MTPA_OrdrCtgry.MTPA_STOP_MARKET:
                        newSOrder.PType_ = OrderPType.OPT_MARKET;
                        newSOrder.Price_ = Order.LimitPrice;
                        newSOrder.StopLimitPrice_ = Order.StopPrice;
                        break;
                    default:
                        newSOrder.PType_ = OrderPType.OPT_LIMIT;
                        newSOrder.Price_ = Order.LimitPrice;
                        strPrevOrder = "限價";
                        strOrder = Order.LimitPrice.ToString();
                        break;
                }

                newSOrder.Quantity_ = Order.Quantity;

                // For a partly filled order, originQ is the unfilled rest, for example 5 ordered
                // with 2 filled gives 3. Otherwise it stays 0. Only ChgOrder below uses it.
                if (apOrder.OrderStatus == APOrderStatus.PARTIALLY_FILLED)
                {
                    originQ = apOrder.OrigQuantity - apOrder.APFilledQuantity;
                }
                string msg = string.Format("[{0}:{1}]ModifyOrder({2}  ${4}{3}x{5} {6} ModifyFields:{7})",
                                                       aptraderId,
                                                       apOrderID,
                                                       Order.Action == MTPA_OrdrActn.MTPA_BUY_OPEN ? "B" : "S",
                                                       strOrder,
                                                       strPrevOrder,
                                                       Order.Quantity,
                                                       Order.Type == MTPA_OrdrType.MTPA_ENTRY ? "Entry" : "Exit",
                                                       (int)Fields);
                WriteLogMsg(MessageLevel.Msg_DEBUG, msg);
                // WM is updated first, so an order WM still holds triggers at the new price even
                // when no broker order is re-sent.
                WM.ModifyDisableOrder(OrderID, newSOrder);

                if (apOrder.APOrderType == APOrderType.OT_NORMAL_ALGO && newSOrder.PType_ != OrderPType.OPT_MARKET)
                {
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]MC Modify Submitted ", aptraderId, apOrderID));
                    OnOrderState(trader, BrokerSymbolName, Account, OrderID,
                            MTPA_OrdrsStatus.MTPA_OS_SUBMITTED,
                              apOrder.APFilledQuantity,
                              apOrder.AvgFillPrice,
                              apOrder.LastFillPrice, "", apOrder.LastMessage);
                    if (CommonSettings_.IsSendAppMsg)
                        SendAppMsg(trader, apOrder, null);
                }
                else
                {
                    // An order unknown to MCOrder2APOrder is mapped to itself, so the cancel
                    // callbacks can find it through ChkForWM and the modify flag.
                    if (!found)
                    {
                        apOrderID = OrderID;
                        MCOrder2APOrder.Add(OrderID, OrderID);
                    }
                    WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}] 委託狀態:{2},prevType{3}", aptraderId, apOrderID, apOrder.OrderStatus, prevOrderType));

                    // Set before the cancel, so OnOrderCanceled sees a modify and re-places the
                    // order instead of reporting it cancelled.
                    ModifyStateChange(aptraderId, OrderID, true); //MC的Modify狀態設立

                    WashOrderStatus workOrderSate;
                    bool checkhasWM = WM.chkDisableOrderState(OrderID, out workOrderSate);
                    if (newSOrder.PType_ == OrderPType.OPT_MARKET && apOrder.APOrderType == APOrderType.OT_NORMAL_ALGO)//已改為市價，需要先取消再重下市價
                    {
                        string msg2 = string.Empty;
                        int oldOrder = apOrder.APOrderID;
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]ModifyCancel", aptraderId, apOrderID));
                        // The cancel has to finish before the market order is placed, and WM must
                        // drop the order so it does not trigger it as well. On success,
                        // changAPOrderID moves the maps, renames the order in WM and replays any
                        // parked reports.
                        BrokerCancelState cancelOrderState = CancelOrder(trader, apOrderID);//進ap的取消，強制進行委託取消後才可進行，為同步方法
                        WM.RemoveOrder(OrderID);
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]Modify Order CancelOrderState:{2}", aptraderId, apOrderID, cancelOrderState.ToString()));

                        ////改回市價
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}][{2}]ModifySendMarketOrder 傳送中", aptraderId, apOrderID, trader.StrategyName));
                        int reApOrderID = PlaceOrder(trader, ref newSOrder, ref apOrder, ref msg2);//等理論上出來的apOrderID給，不可自己給
                        if (string.IsNullOrEmpty(msg2))
                        {
                            changAPOrderID(OrderID, reApOrderID, oldOrder, true);
                            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}][{2}] OldAPOrderID=[{2}]", aptraderId, reApOrderID, oldOrder));
                        }
                    }
                    else if (workOrderSate >= WashOrderStatus.Triggered)
                    {
                        if (newSOrder.PType_ != OrderPType.OPT_STOP_LIMIT)
                            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}] 委託已觸價或原委託為市價單，無法修改", aptraderId, apOrderID));
                        ModifyStateChange(aptraderId, OrderID, false);
                        if (newSOrder.PType_ == OrderPType.OPT_STOP_LIMIT)
                        {
                            WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]洗價機觸價後改價", aptraderId, apOrderID));
                            newSOrder.Price_ = newSOrder.StopLimitPrice_;
                            newSOrder.PType_ = OrderPType.OPT_LIMIT;
                            apOrder.ChgPri(newSOrder);
                            ModifyStateChange(apOrder.Owner.APTraderID, OrderID, true);
                        }
                    }
                    else
                    {
                        // ChgOrder stores the changed order and remaining quantity on the AP
                        // order, and the trader's cancel follows. The re-place happens later in
                        // OnOrderCanceled from apOrder.AfterChgSOrder, while the modify flag is
                        // still true.
                        apOrder.ChgOrder(newSOrder, originQ);
                        //強制取消後重下
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]ModifyCancel", aptraderId, apOrderID));
                        BrokerCancelState cancelOrderState = trader.CancelOrder(apOrderID);//進ap的取消，強制進行委託取消後才可進行，為同步方法
                        WriteLogMsg(MessageLevel.Msg_DEBUG, string.Format("[{0}:{1}]Modify Order CancelOrderState:{2}", aptraderId, apOrderID, cancelOrderState.ToString()));
                    }
                }
            }
        }

        #endregion MTPA_ITradingPluginOrders3Modify

        #region MTPA_ITraderPropertiesInfo

        /// <summary>
        /// Answers host property queries. Only the account property is supported, and every other
        /// property throws NotSupportedException.
        /// </summary>
        object MTPA_ITraderPropertiesInfo.get_Property(int TraderId, object _additional_params, MTPA_TraderProperties _property)
        {
            TraderAdditionalParams JPParams = (TraderAdditionalParams)_additional_params;
            MTPA_TraderProperties prop = _property;
            switch (prop)
            {
                // 群組帳號名稱 = AccountName , 個別帳號 = "分公司-帳號-次帳號"
                case MTPA_TraderProperties.MTPA_TRADER_PROP_ACCOUNT:
                    // Empty branch, account and subaccount fields fall back to DefAccount_ when
                    // one is set. Otherwise the three fields are joined with dashes, so all-empty
                    // fields with no default give "--".
                    if (string.IsNullOrEmpty(JPParams.BranchID) && string.IsNullOrEmpty(JPParams.AcNo) &&
                    string.IsNullOrEmpty(JPParams.SubAcNo) && !string.IsNullOrEmpty(DefAccount_))
                    {
                        return DefAccount_;
                    }
                    return JPParams.BranchID + "-" + JPParams.AcNo + "-" + JPParams.SubAcNo;
            }
            throw new System.NotSupportedException("Unsupported property " + _property);

        }

        #endregion MTPA_ITraderPropertiesInfo
    }
}
