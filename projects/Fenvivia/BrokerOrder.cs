using System;
using System.Collections.Generic;
using System.Globalization;

namespace Fenvivia
{
    /// <summary>Who an order reports to (an algorithmic trader's order, APOrder).</summary>
    public interface IBrokerOrderOwner
    {
        /// <summary>
        /// The quantities and amount are this report's change only, not totals, and are zero on
        /// result-only reports.
        /// </summary>
        void OnBrokerOrderChanged(BrokerOrder order, BrokerResultType resultType, int thisFilled, double thisFilledAmount, int thisCanceled);
    }

    /// <summary>
    /// The splitter is positioned after the restorer name, account key and symbol key, at the first
    /// base field.
    /// </summary>
    public delegate BrokerOrder BrokerOrderRestoreHandler(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, PersistentSplitter ps);

    /// <summary>An order at a broker: original request, result of sending, working/cancelled/filled quantities, and its
    /// persistent string (restored through the restorer registered under RestorerName).</summary>
    public abstract class BrokerOrder
    {
        static readonly Dictionary<string, BrokerOrderRestoreHandler> restorers_ = new Dictionary<string, BrokerOrderRestoreHandler>();

        public static void AddRestorer(string name, BrokerOrderRestoreHandler handler)
        {
            // A later registration under the same name replaces the earlier handler.
            lock (restorers_) restorers_[name] = handler;
        }

        /// <summary>Restores an order from "RestorerName\x02AccKey\x02SymbolKey\x02fields..." (PersistentString).</summary>
        public static BrokerOrder Restore(IBrokerOrderOwner owner, string persistent)
        {
            var ps = new PersistentSplitter(persistent);
            string name = ps.FetchStr();
            BrokerOrderRestoreHandler h;
            // An unknown restorer name gives null before the account and symbol fields are read.
            lock (restorers_)
                if (!restorers_.TryGetValue(name, out h)) return null;
            AccRec acc = AccRec.FetchAccRec(ps.FetchStr());
            return h(owner, acc, new BrokerSymbol(ps.FetchStr()), ps);
        }

        public IBrokerOrderOwner BrokerOrderOwner { get; private set; }
        public AccRec AccRec { get; private set; }
        public BrokerSymbol Symb_;
        public string BrokerSymbolKey { get { return Symb_.SymbolKey; } }
        public double OrigPrice { get; protected set; }
        public int OrigQuantity { get; protected set; }
        public OrderEType OrigEType { get; protected set; }
        public OrderPType OrigPType { get; protected set; }
        /// <summary>
        /// Alias of OrigPType, so setting it changes the original price type.
        /// </summary>
        public OrderPType ChgNewPtype { get { return OrigPType; } set { OrigPType = value; } }
        public string StrOrigBS { get; protected set; }
        protected string StrBSCode1_, StrBSCode2_;
        /// <summary>
        /// The explicit codes, when set, take precedence over the side derived from the signed
        /// quantity.
        /// </summary>
        public string StrBSCode1 { get { return StrBSCode1_ ?? StrOrigBS; } }
        /// <summary>
        /// For a two-leg symbol the second leg takes the opposite side, e.g. "B" gives "S"; with no
        /// second leg it is empty.
        /// </summary>
        public string StrBSCode2 { get { return StrBSCode2_ ?? (Symb_ != null && Symb_.HasLeg2 ? (StrOrigBS == "B" ? "S" : "B") : string.Empty); } }
        /// <summary>Limit price of a stop-limit (reverse) order.</summary>
        protected double StpLmtPrice { get; set; }
        public DateTime TimeCreated { get; protected set; }
        public string OrigOrderKey { get; set; }
        public string OrderNo { get; set; }
        public string AmendOrderKey { get; set; }
        public int TTime { get; set; }
        public string StrLastTime { get; set; }
        public int FDayYYYYMMDD { get; set; }
        public BrokerResultCode ResultCode { get; private set; }
        public BrokerResultType LastResultType { get; private set; }
        public string LastMessage { get; private set; }
        public int FilledQuantity { get; private set; }
        public double FilledAmount { get; private set; }
        public int CanceledQuantity { get; private set; }
        public bool IsSent { get; private set; }
        /// <summary>
        /// Clamped at zero. For example, 10 ordered, 4 filled and 3 cancelled leaves 3.
        /// </summary>
        public int LeavesQty { get { return Math.Max(0, OrigQuantity - FilledQuantity - CanceledQuantity); } }
        /// <summary>
        /// Working only while the last result code is zero and something is left.
        /// </summary>
        public bool IsWorkingOrder { get { return ResultCode == 0 && LeavesQty > 0; } }
        /// <summary>
        /// Zero with no fill avoids dividing by zero. For example, 3 filled for 300.6 averages
        /// 100.2.
        /// </summary>
        public double AvgFillPrice { get { return FilledQuantity == 0 ? 0 : FilledAmount / FilledQuantity; } }

        protected BrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, double pri, int qty, OrderEType etype)
        {
            BrokerOrderOwner = owner; AccRec = accRec; Symb_ = bsymb;
            // The sign picks the side and the stored quantity is unsigned, so -5 becomes 5 "S".
            OrigPrice = pri; OrigQuantity = Math.Abs(qty); StrOrigBS = qty >= 0 ? "B" : "S"; OrigEType = etype;
            OrigPType = OrderPType.Limit;
            TimeCreated = DateTime.Now;
            FDayYYYYMMDD = Tools.GetDateYYYYMMDD(TimeCreated);
            Register();
        }

        /// <summary>A market order of qty (positive buy, negative sell), e.g. a roll-over.</summary>
        protected BrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, int qty)
            : this(owner, accRec, bsymb, 0, qty, OrderEType.Auto)
        {
            // A market order keeps price 0 from the chained constructor.
            OrigPType = OrderPType.Market;
        }

        protected BrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, int qty, OrderEType etype)
            : this(owner, accRec, bsymb, 0, qty, etype)
        {
            OrigPType = OrderPType.Market;
        }

        /// <summary>Restores an order written by BuildPersistentString.</summary>
        protected BrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, PersistentSplitter ps)
        {
            BrokerOrderOwner = owner; AccRec = accRec; Symb_ = bsymb;
            OrigPrice = ps.FetchDouble();
            OrigQuantity = ps.FetchInt();
            StrOrigBS = ps.FetchStr();
            OrigEType = (OrderEType)ps.FetchInt();
            OrigPType = (OrderPType)ps.FetchInt();
            // Ticks are parsed invariantly, matching the long written by BuildPersistentString.
            TimeCreated = new DateTime(long.Parse(ps.FetchStr(), CultureInfo.InvariantCulture));
            FDayYYYYMMDD = ps.FetchInt();
            // Empty fields read back as null, so a key left unset stays unset.
            OrigOrderKey = NullIfEmpty(ps.FetchStr());
            OrderNo = NullIfEmpty(ps.FetchStr());
            AmendOrderKey = NullIfEmpty(ps.FetchStr());
            FilledQuantity = ps.FetchInt();
            FilledAmount = ps.FetchDouble();
            CanceledQuantity = ps.FetchInt();
            // Fields are read in exactly the order BuildPersistentString appends them; changing
            // one side breaks every stored order.
            Register();
        }

        static string NullIfEmpty(string s) { return string.IsNullOrEmpty(s) ? null : s; }

        void Register()
        {
            // An order without an account is never registered.
            if (AccRec == null) return;
            // Each construction, a restore included, adds a new entry under a fresh Guid, so
            // nothing is ever replaced.
            lock (AccRec.Orders) AccRec.Orders[Guid.NewGuid().ToString()] = this;
        }

        public abstract string RestorerName { get; }

        /// <summary>
        /// Subclass fields must come after these, because the restore constructor reads the base
        /// fields first.
        /// </summary>
        protected virtual void BuildPersistentString(PersistentBuilder sb)
        {
            sb.Append(OrigPrice); sb.Append(OrigQuantity); sb.Append(StrOrigBS); sb.Append((int)OrigEType); sb.Append((int)OrigPType);
            sb.Append(TimeCreated.Ticks); sb.Append(FDayYYYYMMDD); sb.Append(OrigOrderKey); sb.Append(OrderNo); sb.Append(AmendOrderKey);
            sb.Append(FilledQuantity); sb.Append(FilledAmount); sb.Append(CanceledQuantity);
        }

        /// <summary>"RestorerName\x02AccKey\x02SymbolKey\x02fields...", read back by Restore.</summary>
        public string PersistentString
        {
            get
            {
                var sb = new PersistentBuilder();
                // The header order must match Restore: restorer name, account key, symbol key.
                sb.Append(RestorerName); sb.Append(AccRec.AccKey); sb.Append(BrokerSymbolKey);
                BuildPersistentString(sb);
                return sb.ToString();
            }
        }

        /// <summary>An order for the rest of this one at another price type/price (price change = cancel + new).</summary>
        public abstract BrokerOrder CreateChgPriOrder(uint qty, OrderPType ptype, double newPri);

        public string SetUnknowBrokerOrder(string brokerName)
        {
            string msg = string.Format("|{0}|委託不屬於 {1}", (long)BrokerResultCode.UnknownBroker, brokerName);
            SetResult(BrokerResultCode.UnknownBroker, "委託不屬於 " + brokerName, BrokerResultType.ErrorResult);
            return msg;
        }

        public void SetResult(string code, string msg, BrokerResultType type)
        {
            long c;
            // A non-numeric code is recorded as SendFail.
            if (!long.TryParse(code, out c)) c = (long)BrokerResultCode.SendFail;
            SetResult((BrokerResultCode)c, msg, type);
        }

        public void SetResult(BrokerResultCode code, string msg, BrokerResultType type)
        {
            ResultCode = code; LastMessage = msg; LastResultType = type;
            // IsSent is set only by a successful Requested result, and nothing here clears it.
            if (type == BrokerResultType.Requested && code == 0) IsSent = true;
            Notify(type, 0, 0, 0);
        }

        public void SetTotalCanceledQuantity(int qty)
        {
            int before = CanceledQuantity;
            // Capped at what is not filled. For example, 10 ordered, 4 filled and 8 reported
            // cancelled gives 6.
            CanceledQuantity = Math.Min(qty, OrigQuantity - FilledQuantity);
            // The owner gets only the change in the cancelled quantity, and nothing when it is
            // unchanged.
            if (CanceledQuantity != before)
                Notify(BrokerResultType.Cancel, 0, 0, CanceledQuantity - before);
        }

        public void SetOrderMatch(int qty, double price, MatchRptType type)
        {
            // Zero or negative quantities are ignored.
            if (qty <= 0) return;
            FilledQuantity += qty;
            FilledAmount += qty * price;
            Notify(BrokerResultType.Result, qty, qty * price, 0);
        }

        /// <summary>Sets the cumulative fill (order query); reports only the part not known yet.</summary>
        public void SetOrderMatchSummary(string cumQty, string avgPri)
        {
            int q; double p;
            // An unparsable, equal or smaller cumulative quantity is ignored, so an older query
            // cannot undo fills.
            if (!int.TryParse(cumQty, out q) || q <= FilledQuantity) return;
            // An unparsable price leaves p at 0.
            double.TryParse(avgPri, NumberStyles.Float, CultureInfo.InvariantCulture, out p);
            int add = q - FilledQuantity;
            // For example, 2 are known for 200; cumulative 5 at 101 adds 3 for 505 - 200 = 305,
            // and the new total is 505.
            double addAmount = p * q - FilledAmount;
            FilledQuantity = q; FilledAmount = p * q;
            Notify(BrokerResultType.Result, add, addAmount, 0);
        }

        public static void CalcMatchAmount(string qtyS, string priS, out int qty, out double price)
        {
            // Unparsable text yields 0 for that output.
            int.TryParse(qtyS, out qty);
            double.TryParse(priS, NumberStyles.Float, CultureInfo.InvariantCulture, out price);
        }

        void Notify(BrokerResultType type, int filled, double amount, int canceled)
        {
            // Without an owner, changes are recorded but not reported.
            if (BrokerOrderOwner != null)
                BrokerOrderOwner.OnBrokerOrderChanged(this, type, filled, amount, canceled);
        }
    }

    /// <summary>A report the API gives before the order it belongs to is known; applied when the order maps.</summary>
    public class BrokerOrderUnmapped
    {
        public string RequestKey;
        public string OrderNo { get; set; }
        public string AmendOrderKey { get; set; }
        public int CanceledQuantity { get; set; }
        public int LeavesQty { get; set; }
        public int TTime { get; set; }
        internal readonly List<Action<BrokerOrder>> Pending = new List<Action<BrokerOrder>>();
        /// <summary>
        /// Set by AssignTo once the order is known; after that, reports go straight to it.
        /// </summary>
        internal BrokerOrder Mapped_;

        public void SetResult(BrokerResultCode code, string msg, BrokerResultType type) { AddPending(o => o.SetResult(code, msg, type)); }
        public void SetOrderMatch(int qty, double price, MatchRptType type) { AddPending(o => o.SetOrderMatch(qty, price, type)); }

        private void AddPending(Action<BrokerOrder> a)
        {
            BrokerOrder o;
            // The check and the queueing share AssignTo's lock, so a report is either drained
            // there or applied directly, never lost or run twice.
            lock (Pending)
            {
                o = Mapped_;
                if (o == null) { Pending.Add(a); return; }
            }
            // Run outside the lock, because the order notifies its owner.
            a(o);
        }
    }

    /// <summary>Orders by a key (request key).</summary>
    public class BrokerOrders
    {
        readonly Dictionary<string, BrokerOrder> orders_ = new Dictionary<string, BrokerOrder>();
        public void AddBrokerOrder(string key, BrokerOrder o) { lock (orders_) orders_[key] = o; }
        /// <summary>
        /// A null key gives null instead of reaching the dictionary.
        /// </summary>
        public BrokerOrder TryGetBrokerOrder(string key) { lock (orders_) { BrokerOrder o; return key != null && orders_.TryGetValue(key, out o) ? o : null; } }
        public BrokerOrder TryGetBrokerOrderAndRemove(string key)
        {
            lock (orders_) { BrokerOrder o; if (key == null || !orders_.TryGetValue(key, out o)) return null; orders_.Remove(key); return o; }
        }
        public void RemoveBrokerOrder(BrokerOrder order)
        {
            // The pairs are copied first, because entries cannot be removed while enumerating;
            // every key holding this order is removed.
            lock (orders_)
                foreach (var kv in new List<KeyValuePair<string, BrokerOrder>>(orders_))
                    if (kv.Value == order) orders_.Remove(kv.Key);
        }
        public int Count { get { lock (orders_) return orders_.Count; } }
        public List<BrokerOrder> ToList() { lock (orders_) return new List<BrokerOrder>(orders_.Values); }
        public void Clear() { lock (orders_) orders_.Clear(); }
    }

    /// <summary>Orders sent and waiting for their result, by the API's work id.</summary>
    public class BrokerApiSendingOrders<K, O> where O : BrokerOrder
    {
        readonly Dictionary<K, O> orders_ = new Dictionary<K, O>();
        public void AddBrokerOrder(K key, O order) { lock (orders_) orders_[key] = order; }
        public O TryGetBrokerOrderAndRemove(K key)
        {
            lock (orders_) { O o; if (key == null || !orders_.TryGetValue(key, out o)) return null; orders_.Remove(key); return o; }
        }
        public bool IsEmpty { get { lock (orders_) return orders_.Count == 0; } }
        public void Clear() { lock (orders_) orders_.Clear(); }
    }

    /// <summary>Reports whose order is not mapped yet (kept while orders are being sent), applied by AssignTo.</summary>
    public class BrokerApiUnmappedOrders
    {
        readonly Dictionary<string, BrokerOrderUnmapped> unmapped_ = new Dictionary<string, BrokerOrderUnmapped>();

        public void Clear() { lock (unmapped_) unmapped_.Clear(); }

        /// <summary>Puts a sent order into the working orders under its request key and applies the reports kept for it.</summary>
        public void AssignTo(BrokerOrders workingOrders, BrokerOrder order)
        {
            // Without a request key, nothing can be matched.
            if (string.IsNullOrEmpty(order.OrigOrderKey)) return;
            // Only a working or successfully sent order becomes working.
            if (order.IsWorkingOrder || order.ResultCode == 0)
                workingOrders.AddBrokerOrder(order.OrigOrderKey, order);
            BrokerOrderUnmapped u;
            lock (unmapped_)
            {
                // If no reports were kept for this key, there is nothing more to apply.
                if (!unmapped_.TryGetValue(order.OrigOrderKey, out u)) return;
                unmapped_.Remove(order.OrigOrderKey);
            }
            // The order number and amend key are copied together, and only when a report supplied
            // them.
            if (u.OrderNo != null) { order.OrderNo = u.OrderNo; order.AmendOrderKey = u.AmendOrderKey; }
            // Kept cancels are added to what the order already has and capped by
            // SetTotalCanceledQuantity.
            if (u.CanceledQuantity > 0) order.SetTotalCanceledQuantity(order.CanceledQuantity + u.CanceledQuantity);
            lock (u.Pending)
            {
                // Pending results and fills run in arrival order. Mapped_ is set inside the same
                // lock, so later reports skip the queue.
                foreach (var a in u.Pending) a(order);
                u.Pending.Clear();
                u.Mapped_ = order;
            }
        }

        /// <summary>The working order of a request key; when there is none while orders are still being sent, an unmapped
        /// record keeps the report. False when the report belongs to nothing.</summary>
        public bool TryGetWorkingOrder(BrokerOrders workingOrders, int ordDate, string requestKey, out BrokerOrder order, out BrokerOrderUnmapped unmapped, bool isSending)
        {
            unmapped = null;
            order = workingOrders.TryGetBrokerOrder(requestKey);
            if (order != null) return true;
            // Outside sending, an unknown key means the report belongs to nothing.
            if (!isSending) return false;
            lock (unmapped_)
            {
                // One record per request key, so repeated reports for it share one queue.
                if (!unmapped_.TryGetValue(requestKey, out unmapped))
                    unmapped_.Add(requestKey, unmapped = new BrokerOrderUnmapped { RequestKey = requestKey });
            }
            return true;
        }
    }

    /// <summary>Order keys seen per account and trading day.</summary>
    public class AccTDayOrderKeys
    {
        readonly HashSet<string> keys_ = new HashSet<string>();
        /// <summary>
        /// Keys combine account, trading day and order key with "|".
        /// </summary>
        public void AddOrderKey(AccRec acc, int fday, string key) { lock (keys_) keys_.Add(acc.AccKey + "|" + fday + "|" + key); }
        public bool Contains(AccRec acc, int fday, string key) { lock (keys_) return keys_.Contains(acc.AccKey + "|" + fday + "|" + key); }
    }

    /// <summary>Working orders of earlier days not yet confirmed by today's order query.</summary>
    public class TDayUnchangeWorkingOrders
    {
        readonly Dictionary<string, BrokerOrder> orders_ = new Dictionary<string, BrokerOrder>();
        /// <summary>
        /// Keyed by trading day and order key, so the same key on different days is kept apart.
        /// </summary>
        public void Add(int fday, string key, BrokerOrder o) { lock (orders_) orders_[fday + "|" + key] = o; }
        public BrokerOrder TryGetAndRemove(int fday, string key)
        {
            lock (orders_) { BrokerOrder o; string k = fday + "|" + key; if (!orders_.TryGetValue(k, out o)) return null; orders_.Remove(k); return o; }
        }
    }

    /// <summary>Creates the orders of one symbol market.</summary>
    public abstract class BrokerOrderCreater
    {
        protected BrokerOrderCreater(SymbolMarket market) { SymbolMarket = market; }
        public SymbolMarket SymbolMarket { get; private set; }
        public abstract BrokerOrder CreateBrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, OrderPType ptype, double pri, int qty, OrderEType etype, out CreateBrokerOrderResult result);
        public abstract BrokerOrder CreateRollOverOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, int newDeliveryYYYYMM, int qtyInventory, InventoryRollOverMethod method, OrderEType etype);
    }

    /// <summary>The order creaters of a broker, by symbol market.</summary>
    public class BrokerOrderCreaters
    {
        readonly List<BrokerOrderCreater> creaters_ = new List<BrokerOrderCreater>();
        protected void AddOrderCreater(BrokerOrderCreater c) { creaters_.Add(c); }
        public IList<BrokerOrderCreater> Creaters { get { return creaters_; } }

        /// <summary>The creaters an account with these markets may use.</summary>
        public BrokerOrderCreaters CreateAccCreaters(AccMarket accMarket)
        {
            var r = new BrokerOrderCreaters();
            foreach (var c in creaters_)
                if (c.SymbolMarket != null && c.SymbolMarket.HasAccMarket(accMarket)) r.AddOrderCreater(c);
            return r;
        }

        /// <summary>The creater of a symbol's market, or null.</summary>
        public BrokerOrderCreater GetCreater(BrokerSymbol bsymb)
        {
            SymbolMarket m = Almedor.PELRATOR.TW.MarketLoader.GetSymbolMarket(bsymb);
            // With no market for the symbol, there is no creater, even for the fallback below.
            if (m == null) return null;
            BrokerOrderCreater c = creaters_.Find(x => x.SymbolMarket == m);
            if (c == null && bsymb.Exchange != null)
                c = creaters_.Find(x => x.SymbolMarket != null && x.SymbolMarket.Name.StartsWith("FrFut"));
            return c;
        }

        public BrokerOrder CreateBrokerOrder(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, OrderPType ptype, double pri, int qty, OrderEType etype, out CreateBrokerOrderResult result)
        {
            BrokerOrderCreater c = GetCreater(bsymb);
            // With no creater, the result says so and no order is built.
            if (c == null) { result = CreateBrokerOrderResult.NoOrderCreater; return null; }
            return c.CreateBrokerOrder(owner, accRec, bsymb, ptype, pri, qty, etype, out result);
        }
    }
}
