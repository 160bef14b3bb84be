using System;
using System.Collections.Generic;
using ATPluginInterface;

namespace Fenvivia
{
    /// <summary>An order of an algorithmic trader: the platform's request and the broker orders sent for it.</summary>
    public class APOrder : IBrokerOrderOwner
    {
        internal APOrder(APOrderOwner owner, int id, SNewOrder order, APOrderType type)
        {
            Owner = owner; APOrderID = id; OrigOrder = order; APOrderType = type;
            OrigPType = order.PType_; OrigQuantity = order.Quantity_; OrderStatus = APOrderStatus.NEW;
        }

        public APOrderOwner Owner { get; private set; }
        public int APOrderID { get; private set; }
        public SNewOrder OrigOrder { get; private set; }
        public OrderPType OrigPType { get; private set; }
        public int OrigQuantity { get; private set; }
        public APOrderType APOrderType { get; internal set; }
        public APOrderStatus OrderStatus { get; internal set; }
        public string APSymbolID { get { return Owner.APSymbolID; } }
        public int APFilledQuantity { get; private set; }
        public double FilledAmount { get; private set; }
        public double AvgFillPrice { get { return APFilledQuantity == 0 ? 0 : FilledAmount / APFilledQuantity; } }
        public double LastFillPrice { get; private set; }
        public string LastMessage { get; internal set; }
        public bool isRptSubmitted { get; internal set; }
        public BrokerOrder BrokerOrder { get; internal set; }
        public int WorkLeavesQty { get { return BrokerOrder == null ? 0 : BrokerOrder.LeavesQty; } }
        public SNewOrder AfterChgSOrder { get; private set; }
        public int AfterChgQty { get; private set; }

        /// <summary>Changes price/type of the order still to be sent (the wash machine's triggered stop-limit).</summary>
        public void ChgPri(SNewOrder newOrder) { OrigOrder = newOrder; OrigPType = newOrder.PType_; }

        /// <summary>Remembers the replacement sent once the working order is cancelled.</summary>
        public void ChgOrder(SNewOrder newOrder, int originQty) { AfterChgSOrder = newOrder; AfterChgQty = originQty; }

        void IBrokerOrderOwner.OnBrokerOrderChanged(BrokerOrder order, BrokerResultType type, int thisFilled, double amount, int canceled)
        {
            Owner.TradingCenter.OnBrokerOrderChanged(this, order, type, thisFilled, amount, canceled);
        }

        internal void AddFill(int qty, double amount)
        {
            APFilledQuantity += qty; FilledAmount += amount;
            if (qty > 0) LastFillPrice = amount / qty;
        }
    }

    /// <summary>Something that owns AP orders: an algorithmic trader on one symbol and account.</summary>
    public class APOrderOwner
    {
        protected readonly SortedList<int, APOrder> Orders_ = new SortedList<int, APOrder>();
        internal APOrderOwner(BaseTradingCenter tc, int id) { TradingCenter = tc; APTraderID = id; }
        public BaseTradingCenter TradingCenter { get; private set; }
        public int APTraderID { get; private set; }
        public string APSymbolID { get; internal set; }
        public bool TryGetAPOrder(int apOrderID, ref APOrder order)
        {
            lock (Orders_) { APOrder o; if (!Orders_.TryGetValue(apOrderID, out o)) return false; order = o; return true; }
        }
        internal void Add(APOrder o) { lock (Orders_) Orders_[o.APOrderID] = o; }
        public IList<APOrder> APOrders { get { lock (Orders_) return new List<APOrder>(Orders_.Values); } }
    }

    /// <summary>An algorithmic trader: account, symbol, strategy; places and cancels its orders through the trading center.</summary>
    public class APTrader : APOrderOwner
    {
        internal APTrader(BaseTradingCenter tc, int id, TraderAdditionalParams p, string apSymbolID, AccRec acc) : base(tc, id)
        {
            Params = p; APSymbolID = apSymbolID; AccRec = acc; StrategyName = p.StrategyName;
        }
        public TraderAdditionalParams Params { get; private set; }
        public AccRec AccRec { get; private set; }
        public string StrategyName { get; private set; }
        public string SymbolKey_ { get; internal set; }
        public bool IsMCSet2MktOrder { get; set; }

        /// <summary>Name of the trader's market: 台灣期貨, 台灣證券 or 國外期貨.</summary>
        public string SymbolMarket
        {
            get
            {
                var s = new BrokerSymbol(SymbolKey_ ?? APSymbolID ?? "");
                if (s.Kind1 == BrokerSymbolKind.Stock) return "台灣證券";
                return s.Exchange == null ? "台灣期貨" : "國外期貨";
            }
        }

        public int PlaceOrder(ref SNewOrder order, ref APOrder apOrder, ref string msgReject)
        {
            return TradingCenter.PlaceOrder(this, ref order, ref apOrder, ref msgReject);
        }

        public BrokerCancelState CancelOrder(int apOrderID) { return TradingCenter.CancelOrder(this, apOrderID); }
    }

    /// <summary>The platform's trader (MC trader id) and the AP traders (account/strategy/symbol) it uses.</summary>
    public class MCTrader
    {
        public MCTrader(int id) { MCTraderID = id; }
        public int MCTraderID { get; private set; }
        public bool isWorking;
        public SortedList<int, ApTraderInfo> APTraderInfos = new SortedList<int, ApTraderInfo>();
        public Dictionary<int, int> MCOrderID2APTrderIDs = new Dictionary<int, int>();
        static int nextAPTraderID_ = 1000;
        static readonly Dictionary<string, int> ids_ = new Dictionary<string, int>();

        /// <summary>The AP trader of an account/strategy/symbol (the same one each time).</summary>
        public int tryGetAPTraderID(int mcTraderID, string account, string strategy, string symbol)
        {
            string key = string.Join("|", mcTraderID, account, strategy, symbol);
            int id;
            lock (ids_)
                if (!ids_.TryGetValue(key, out id)) ids_.Add(key, id = ++nextAPTraderID_);
            if (!APTraderInfos.ContainsKey(id))
                APTraderInfos.Add(id, new ApTraderInfo { APTrderID = id, Account = account });
            return id;
        }

        public int GetAPTraderIDbyOrderID(int mcOrderID)
        {
            int id; return MCOrderID2APTrderIDs.TryGetValue(mcOrderID, out id) ? id : 0;
        }

        public void SaveAPOrder(int apTraderID, int mcOrderID, string brokerSymbolName, string apSymbolID, string symbolKey)
        {
            MCOrderID2APTrderIDs[mcOrderID] = apTraderID;
            ApTraderInfo info;
            if (APTraderInfos.TryGetValue(apTraderID, out info))
            {
                info.MCOrderIDstoSymbol[mcOrderID] = brokerSymbolName;
                info.ApSymbolKey = symbolKey;
            }
        }
    }

    public class ApTraderInfo
    {
        public int APTrderID;
        public string Account;
        public string ApSymbolKey;
        public SortedList<string, PositionInfo> PositionInfos = new SortedList<string, PositionInfo>();
        public Dictionary<int, string> MCOrderIDstoSymbol = new Dictionary<int, string>();
    }

    /// <summary>An order state that arrived before the platform's order id was mapped; reported once it is.</summary>
    public class WaitingMCOrder
    {
        public APTrader trader_; public string BrokerSymbolName_, Account_; public int APOrderID_; public MTPA_OrdrsStatus Status_;
        public int FilledContracts_; public double AvgFillPrice_, LastFillPrice_; public string _broker_specific_order_id_, _error_msg_;
        public WaitingMCOrder(APTrader trader, string brokerSymbolName, string account, int apOrderID, MTPA_OrdrsStatus status, int filled,
            double avgFillPrice, double lastFillPrice, string brokerOrderID, string errorMsg)
        {
            trader_ = trader; BrokerSymbolName_ = brokerSymbolName; Account_ = account; APOrderID_ = apOrderID; Status_ = status;
            FilledContracts_ = filled; AvgFillPrice_ = avgFillPrice; LastFillPrice_ = lastFillPrice; _broker_specific_order_id_ = brokerOrderID; _error_msg_ = errorMsg;
        }
    }
}
