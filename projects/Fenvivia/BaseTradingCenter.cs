using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Fenvivia
{
    /// <summary>The trading center: algorithmic traders and their orders, the accounts of the broker connections, order
    /// events (submitted, filled, cancelled, rejected) for the plug-in shell, settings and logging.</summary>
    public abstract class BaseTradingCenter
    {
        public static readonly Dictionary<string, string> SymbolPriceScaleGroups = new Dictionary<string, string>();

        protected CommonSettings CommonSettings_;
        protected readonly string CommonRegKey;
        protected readonly string logPreFileName;
        protected readonly Icon Icon_;
        protected readonly string Caption_;
        protected string ArkLogonID_ = string.Empty;
        protected string DefAccount_ = string.Empty;
        protected bool dataFeedThredWorking;
        protected readonly List<string> removeSubscribeSymbol = new List<string>();
        protected readonly CheckOrdersDlg checkOrdersDlg_ = new CheckOrdersDlg();
        protected readonly SortedList<string, List<string>> ApSymbolToSymbolKeysMaps = new SortedList<string, List<string>>();
        readonly Control invoker_ = new Control();
        readonly SortedList<int, APTrader> traders_ = new SortedList<int, APTrader>();
        readonly Dictionary<string, TraderStrategy> strategies_ = new Dictionary<string, TraderStrategy>();
        static int nextAPOrderID_;
        readonly object logLock_ = new object();

        protected BaseTradingCenter(string commonRegKey, string defaultLogPath, string logPreFileName, Icon icon, string caption)
        {
            CommonRegKey = commonRegKey;
            this.logPreFileName = logPreFileName;
            Icon_ = icon;
            Caption_ = caption;
            CommonSettings_ = CommonSettings.Load(commonRegKey, defaultLogPath);
            AccRecs = new AccRecs();
            invoker_.CreateControl();
        }

        public CommonSettings CommonSettings { get { return CommonSettings_; } }
        public AccRecs AccRecs { get; private set; }
        public Control InvokerControl { get { return invoker_; } }
        public bool IsProfessional { get; private set; }
        public void SetProfessional() { IsProfessional = true; }
        public void UnSetProfessional() { IsProfessional = false; }
        public string LogFileName { get { return Path.Combine(CommonSettings_.LogPath, string.Format("{0}{1:yyyyMMdd}.log", logPreFileName, DateTime.Now)); } }

        #region log
        public virtual void WriteLogMsg(MessageLevel messageLevel, string text)
        {
            try
            {
                lock (logLock_)
                {
                    Directory.CreateDirectory(CommonSettings_.LogPath);
                    File.AppendAllText(LogFileName, string.Format("{0:HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, messageLevel, text, Environment.NewLine));
                }
            }
            catch (Exception) { }
        }

        public void WriteErrLogMsg(string text) { WriteLogMsg(MessageLevel.Critical, "ERROR " + text); }
        #endregion

        #region traders and orders
        public bool TryGetTrader(int apTraderID, out APTrader trader)
        {
            lock (traders_) return traders_.TryGetValue(apTraderID, out trader);
        }

        /// <summary>Creates the AP trader of an account ("branch-acc-sub" in the params) on a symbol; null with the reason when
        /// the account is unknown.</summary>
        public APTrader CreateTrader(int apTraderID, TraderAdditionalParams p, string apSymbolID, ref string msgReject)
        {
            string accKey = string.Format("{0}-{1}-{2}", p.BranchID, p.AcNo, p.SubAcNo);
            AccRec acc = AccRec.TryGetAccRec(accKey);
            if (acc == null || !AccRecs.Contains(acc))
            {
                msgReject = "帳號不存在: " + accKey;
                return null;
            }
            var t = new APTrader(this, apTraderID, p, apSymbolID, acc);
            lock (traders_) traders_[apTraderID] = t;
            return t;
        }

        public virtual void DeleteTrader(int apTraderID)
        {
            lock (traders_) traders_.Remove(apTraderID);
        }

        public int FetchAPOrderID() { return Interlocked.Increment(ref nextAPOrderID_); }

        /// <summary>The broker symbol key of a platform symbol name: "TXF1" style continuous names and "ROOT.YYYYMM" keys.</summary>
        protected virtual string GetBrokerSymbolKey(APTrader trader, string apSymbolID) { return apSymbolID; }

        /// <summary>Places an order of a trader: creates the AP order and the broker order (through the account's order
        /// creaters) and sends it. Returns the AP order id; msgReject tells why it was refused.</summary>
        public int PlaceOrder(APTrader trader, ref SNewOrder order, ref APOrder apOrder, ref string msgReject)
        {
            int id = FetchAPOrderID();
            if (trader == null) { msgReject = "交易模組不存在"; return id; }
            // a market order (also the wash machine's triggered one, WashOrderFlag set) has no price to wait for: it is sent;
            // so is the triggered stop-limit, a limit at its StopLimitPrice_ (a core's limit with WashOrderFlag has none)
            bool local = order.PType_ == OrderPType.Stop || order.PType_ == OrderPType.StopLimit || (order.WashOrderFlag && order.PType_ == OrderPType.Limit && order.StopLimitPrice_ == 0);
            var ap = new APOrder(trader, id, order, local ? APOrderType.OT_NORMAL_ALGO : (order.EType_ == OrderEType.OET_EXIT ? APOrderType.OT_EXIT : APOrderType.OT_ENTRY));
            trader.Add(ap);
            apOrder = ap;
            if (local)
                return id; // kept locally (wash machine) until its price triggers
            if (trader.SymbolKey_ == null) trader.SymbolKey_ = GetBrokerSymbolKey(trader, trader.APSymbolID);
            var bsymb = new BrokerSymbol(trader.SymbolKey_);
            if (trader.AccRec.OrderCreaters == null || trader.AccRec.BrokerConnection == null)
            {
                msgReject = "帳號無下單連線";
                ap.OrderStatus = APOrderStatus.REJECTED;
                return id;
            }
            CreateBrokerOrderResult result;
            int qty = order.Side_ == OrderSide.OS_BUY ? order.Quantity_ : -order.Quantity_;
            // a TAIFEX (no exchange) market order goes as AllLimit, the price type the Taiwanese futures orders send at market
            OrderPType ptype = order.PType_ != OrderPType.Market ? OrderPType.Limit : bsymb.Exchange == null ? OrderPType.AllLimit : OrderPType.Market;
            BrokerOrder bo = trader.AccRec.OrderCreaters.CreateBrokerOrder(ap, trader.AccRec, bsymb, ptype, order.Price_, qty, order.EType_, out result);
            if (bo == null)
            {
                msgReject = "無法建立委託: " + result;
                ap.OrderStatus = APOrderStatus.REJECTED;
                return id;
            }
            ap.BrokerOrder = bo;
            ap.OrderStatus = APOrderStatus.SENDING;
            string sendResult;
            if (!trader.AccRec.BrokerConnection.SendNewOrder(bo, out sendResult) && bo.ResultCode != 0)
            {
                msgReject = string.IsNullOrEmpty(bo.LastMessage) ? sendResult : bo.LastMessage;
                ap.OrderStatus = APOrderStatus.REJECTED;
            }
            WriteLogMsg(MessageLevel.Detail, string.Format("[{0}:{1}] PlaceOrder {2} {3} {4}x{5} -> {6}", trader.APTraderID, id, bsymb.SymbolKey, ptype, order.Price_, qty, sendResult));
            return id;
        }

        /// <summary>Cancels an AP order: a locally kept one at once, a working one at the broker.</summary>
        public BrokerCancelState CancelOrder(APTrader trader, int apOrderID)
        {
            APOrder ap = null;
            if (trader == null || !trader.TryGetAPOrder(apOrderID, ref ap)) return BrokerCancelState.NotFound;
            if (ap.BrokerOrder == null)
            {
                if (ap.OrderStatus == APOrderStatus.CANCELED || ap.OrderStatus == APOrderStatus.REJECTED) return BrokerCancelState.Finished;
                ap.OrderStatus = APOrderStatus.CANCELED;
                OnOrderCanceled(trader, true, ap, null, ap.OrigQuantity);
                return BrokerCancelState.Canceled;
            }
            if (!ap.BrokerOrder.IsWorkingOrder) return BrokerCancelState.Finished;
            trader.AccRec.BrokerConnection.SendCancel(ap.BrokerOrder);
            return BrokerCancelState.Canceling;
        }

        /// <summary>A broker order of an AP order changed: updates the AP order and raises the order event.</summary>
        internal void OnBrokerOrderChanged(APOrder ap, BrokerOrder bo, BrokerResultType type, int thisFilled, double amount, int canceled)
        {
            APTrader trader = (APTrader)ap.Owner;
            if (thisFilled > 0)
            {
                ap.AddFill(thisFilled, amount);
                ap.OrderStatus = ap.APFilledQuantity >= ap.OrigQuantity ? APOrderStatus.FILLED : APOrderStatus.PARTIALLY_FILLED;
                OnOrderFilled(trader, true, ap, bo, thisFilled, amount);
            }
            else if (canceled > 0)
            {
                ap.OrderStatus = APOrderStatus.CANCELED;
                OnOrderCanceled(trader, true, ap, bo, canceled);
            }
            // a refused request of a sent order (IsSent) is the broker's rejection; PlaceOrder reports a refusal while sending
            else if (bo.ResultCode != 0 && (type != BrokerResultType.Requested || bo.IsSent) || (type == BrokerResultType.ErrorResult && bo.ResultCode != 0))
            {
                ap.OrderStatus = APOrderStatus.REJECTED;
                ap.LastMessage = bo.LastMessage;
                OnOrderReject(trader, true, ap, bo);
            }
            else if (bo.ResultCode == 0 && !string.IsNullOrEmpty(bo.OrigOrderKey) && ap.OrderStatus < APOrderStatus.WORKING)
            {
                ap.OrderStatus = APOrderStatus.WORKING;
                OnOrderSubmitted(trader, true, ap, bo);
            }
        }

        public virtual void OnOrderReject(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border) { WriteLogMsg(MessageLevel.Detail, string.Format("[{0}] Reject {1}", apOrder.APOrderID, border.LastMessage)); }
        public virtual void OnOrderSubmitted(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border) { WriteLogMsg(MessageLevel.Detail, string.Format("[{0}] Submitted {1}", apOrder.APOrderID, border.OrigOrderKey)); }
        public virtual void OnOrderCanceled(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border, int thisCanceled) { WriteLogMsg(MessageLevel.Detail, string.Format("[{0}] Canceled {1}", apOrder.APOrderID, thisCanceled)); }
        public virtual void OnOrderFilled(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border, int thisFilled, double thisFilledAmount) { WriteLogMsg(MessageLevel.Detail, string.Format("[{0}] Filled {1} {2}", apOrder.APOrderID, thisFilled, thisFilledAmount)); }
        public virtual void OnOrderTDayChanged(APTrader trader, bool isAPOrderChanged, APOrder apOrder, BrokerOrder border, int thisWorkingQty) { }

        /// <summary>Maps a platform symbol to the broker symbol keys its orders used; true when the key is new.</summary>
        protected bool AddApSymbolToSymbolKeyMap(string apSymbolID, string symbolKey)
        {
            if (apSymbolID == null || symbolKey == null) return false;
            lock (ApSymbolToSymbolKeysMaps)
            {
                List<string> l;
                if (!ApSymbolToSymbolKeysMaps.TryGetValue(apSymbolID, out l)) ApSymbolToSymbolKeysMaps.Add(apSymbolID, l = new List<string>());
                if (l.Contains(symbolKey)) return false;
                l.Add(symbolKey);
                return true;
            }
        }
        #endregion

        #region hooks for the shell
        public virtual bool ChkForWM(int MCOrderID) { return true; }
        public virtual void AddSymbolPriceScale(string symbol, object range) { }
        public virtual bool GetGroupOPPrice(string GroupSymbolID, ref double ExitPrice, ref int EntryStep, ref int ExitrStep, ref int ExitPosition) { return false; }
        public virtual void AddInventoryOutsideOrd(AccRec accRec, BrokerSymbol bsymb, InventoryKind invKind, int quantity, double amount, bool isResetQty) { }
        public virtual void InventoryChange(AccRec accRec, BrokerSymbol oldbsym, BrokerSymbol newbsym, int quantity) { }
        public virtual double getSymbolMarketPrice(string Exchange, string Symbol) { return 0; }
        public virtual void DataFeedThreadAbort() { }
        public virtual void DataFeedThreadStart() { }
        public virtual void CleanWashMachineDisableOrders() { }
        public virtual void CleanWashMachineDisableOrders(string strMarket) { }
        protected virtual void OnAfterDisconnectClick() { }
        #endregion

        #region strategies and notices
        /// <summary>Loads the strategy profile the login stored (registry value strategyProfile: "name,flags;...").</summary>
        public void LoadStrategy()
        {
            strategies_.Clear();
            try
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CommonRegKey))
                {
                    string profile = k == null ? null : k.GetValue("strategyProfile") as string;
                    foreach (string item in (profile ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] f = item.Split(',');
                        var s = new TraderStrategy { Name = f[0] };
                        if (f.Length > 1) { s.IsSMSOrderSend = f[1].Contains("S"); s.IsMSNOrderSend = f[1].Contains("M"); }
                        strategies_[s.Name] = s;
                    }
                }
            }
            catch (Exception ex) { WriteLogMsg(MessageLevel.Detail, "LoadStrategy " + ex.Message); }
        }

        public bool TryGetStrategy(string name, ref TraderStrategy strategy)
        {
            TraderStrategy s;
            if (name == null || !strategies_.TryGetValue(name, out s)) return false;
            strategy = s;
            return true;
        }

        public void GetSymbolMaps() { }
        public void SendNotifySMS(TraderStrategy s, string msg) { WriteLogMsg(MessageLevel.Info, "SMS " + s.Name + ": " + msg); }
        public void SendNotifyMSN(TraderStrategy s, string msg) { WriteLogMsg(MessageLevel.Info, "MSN " + s.Name + ": " + msg); }
        public void SendAppMsg(APTrader trader, APOrder order, string msg) { WriteLogMsg(MessageLevel.Info, string.Format("App [{0}:{1}] {2}", trader.APTraderID, order.APOrderID, msg)); }
        public void StrategyLog(int apTraderID, string strategyName) { WriteLogMsg(MessageLevel.Detail, string.Format("[{0}] strategy {1}", apTraderID, strategyName)); }

        public string PlaceOrderNotifyMessage(int traderID, string strategyName, int orderID, ref SNewOrder order)
        {
            return string.Format("[{0}:{1}][{2}] {3} {4} {5}x{6} ", traderID, orderID, strategyName, order.Side_ == OrderSide.OS_BUY ? "B" : "S", order.PType_, order.Price_, order.Quantity_);
        }

        public string PlaceOrderNotifyMessage(APTrader trader, int orderID, ref SNewOrder order)
        {
            return PlaceOrderNotifyMessage(trader == null ? 0 : trader.APTraderID, trader == null ? "" : trader.StrategyName, orderID, ref order);
        }

        /// <summary>True when working orders remain at the brokers.</summary>
        protected bool checkOrders()
        {
            lock (traders_)
                foreach (APTrader t in traders_.Values)
                    foreach (APOrder o in t.APOrders)
                        if (o.BrokerOrder != null && o.BrokerOrder.IsWorkingOrder) return true;
            return false;
        }
        #endregion

        #region connection
        public abstract bool IsConnected { get; }
        public abstract void Connect();
        public abstract void Disconnect();
        public virtual void Initialize() { WriteLogMsg(MessageLevel.Detail, Caption_ + " Initialize"); }
        public virtual void Uninitialize() { Disconnect(); }
        protected virtual void SetConnectFail(string errmsg) { WriteLogMsg(MessageLevel.Msg_Warning, "連線失敗: " + errmsg); }
        protected virtual void SetConnectionState(BrokerConnectionState newstat) { WriteLogMsg(MessageLevel.Detail, "TradingCenter state " + newstat); }
        internal protected virtual void OnBrokerConnectionState(BrokerConnection conn, BrokerConnectionState state, string msg) { }
        internal protected virtual void OnAccReady(BrokerConnection conn, AccRecs accRecs)
        {
            foreach (AccRec a in accRecs)
                if (!AccRecs.Contains(a)) AccRecs.Add(a);
        }
        #endregion
    }
}
