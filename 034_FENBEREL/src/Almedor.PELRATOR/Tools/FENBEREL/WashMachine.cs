/*
 * Watches resting orders against incoming ticks. When a tick crosses an order's price, it cancels
 * that order at the broker and places a replacement: a market order, or a limit order at the
 * stop-limit price. Callers queue orders with AddOrders and flag finished ones with
 * setDisableOrderState or RemoveOrder. Both queues are lock-guarded, and only ChkAddCancelList
 * merges them into WashOrderList or removes them from it. setCorrentPrice stores each tick under
 * an exchange_symbol key, then scans the watched orders, and SendNewOrder performs the
 * cancel-and-replace on the thread that owns this control's handle.
 */
namespace Fenvivia
{
    using ATPluginInterface;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using FENBEREL;
    using System.Diagnostics;

    /// <summary>
    /// Derives from Control only to own a window handle, so that BeginInvoke and Invoke can marshal
    /// broker calls onto the thread that constructed it.
    /// </summary>
    public class WashMachine : Control
    {
        /// <summary>
        /// MCOrderIDs waiting to leave WashOrderList; filled under its own lock by RemoveOrder and
        /// SendNewOrder, drained by ChkAddCancelList.
        /// </summary>
        private List<int> FinishCanceledOrders = new List<int>();
        /// <summary>
        /// Named system mutex, created without initial ownership; the name makes it reachable from
        /// other processes as well as this one.
        /// </summary>
        public static Mutex mut = new Mutex(false, "McWashMachine");
        /// <summary>
        /// Staging queue for orders added from any thread; nothing here watches them until
        /// ChkAddCancelList moves them into WashOrderList.
        /// </summary>
        private List<WashOrder> NewOrders = new List<WashOrder>();
        /// <summary>
        /// Last known price per symbol key, where the key is the exchange and symbol name joined by
        /// an underscore; entries are updated in place on each tick.
        /// </summary>
        public SortedList<string, SymbolPrice> SymbolPriceList = new SortedList<string, SymbolPrice>();
        private BaseTradingCenter TradingCenter;
        /// <summary>
        /// Set to true while WashOrderList is being scanned or rebuilt, so that getCurrentOrders
        /// reports a busy message instead of enumerating.
        /// </summary>
        private bool washOrderFlag;
        /// <summary>
        /// Orders currently being watched, keyed by MCOrderID; a duplicate key is ignored when
        /// staged orders are merged.
        /// </summary>
        public SortedList<int, WashOrder> WashOrderList = new SortedList<int, WashOrder>();
        private SortedList<int, int> waitChangOrders = new SortedList<int, int>();

        /// <summary>
        /// The handle is created before anything else so that InvokeRequired and BeginInvoke work
        /// immediately for SendNewOrder.
        /// </summary>
        public WashMachine(BaseTradingCenter tradingCenter)
        {
            base.CreateHandle();
            this.TradingCenter = tradingCenter;
            GC.KeepAlive(mut);
        }

        private void WriteToLog(MessageLevel ML, string message)
        {
            this.TradingCenter.WriteLogMsg(ML, message);
        }

        /// <summary>
        /// Only stages the order; it is not checked against prices until the next ChkAddCancelList
        /// call.
        /// </summary>
        public void AddOrders(WashOrder washOrder)
        {
            lock (this.NewOrders)
                this.NewOrders.Add(washOrder);
        }

        /// <summary>
        /// Updates the broker-side id on a watched order; an unknown MCOrderID is ignored.
        /// </summary>
        public void ChgAPOrderID(int MCOrderID, int newAPorderID, int oldAPOrderId)
        {
            WashOrder washOrder = null;
            if (this.WashOrderList.TryGetValue(MCOrderID, out washOrder))
                washOrder.APOrderID = newAPorderID;
        }

        public void chgMCOrderID(int oldMCOrderID, int newMCOrderID)
        {
        }

        /// <summary>
        /// Called after each tick is stored. It walks every watched order for this symbol key that
        /// is still below NewOrderSending and triggers those whose price the tick has crossed.
        /// </summary>
        private void chkOrderPrice(string symbolkey, double price, DateTime ticktime)
        {
            try
            {
                // Marks the scan as in progress for getCurrentOrders; the flag is cleared only
                // when the loop finishes normally.
                washOrderFlag = true;
                for (int i = 0; i < this.WashOrderList.Count; i++)
                {
                    // Orders at or past NewOrderSending have already been resubmitted, so they are
                    // skipped; this keeps one order from being replaced twice.
                    if (this.WashOrderList.Values[i].washOrderState < WashOrderStatus.NewOrderSending && this.WashOrderList.Values[i].BrokerSymbolKey == symbolkey)
                    {
                        // When range checking is on, a tick too far from the order price is only
                        // logged and the order stays watched; see CheckPriceRange for the bounds.
                        if (CheckPriceRange(price, this.WashOrderList.Values[i].SOrder.Price_))
                        {
                            // Order types other than Limit, Stop and StopLimit fall through the
                            // switch untouched.
                            OrderPType pType_ = this.WashOrderList.Values[i].SOrder.PType_;
                            switch (pType_)
                            {
                                case OrderPType.Limit:
                                    // A buy limit triggers once the market is at or below its
                                    // price; for example, a buy at 100 triggers on a tick of 99.5
                                    // but not on 100.5.
                                    if ((this.WashOrderList.Values[i].SOrder.Side_ == OrderSide.OT_Buy) && (this.WashOrderList.Values[i].SOrder.Price_ >= price))
                                    {
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 委託修改中(B limit)，市價：{2}，OrderState：{3}，ticktime：{4}", new object[] { this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID, price, this.WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff") }));

                                        if (this.WashOrderList.Values[i].washOrderState < WashOrderStatus.NewOrderSending)
                                        {
                                            // The state is set before SendNewOrder runs, which
                                            // sets CancelSending again and then NewOrderSending on
                                            // success.
                                            this.WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 洗價取消狀態設定", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                            this.SendNewOrder(this.WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 結束", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                        continue;
                                    }
                                    // A sell limit triggers once the market is at or above its
                                    // price; for example, a sell at 50 triggers on 50 or 50.2.
                                    if ((this.WashOrderList.Values[i].SOrder.Side_ == OrderSide.OT_Sell) && (this.WashOrderList.Values[i].SOrder.Price_ <= price))
                                    {
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 委託修改中(S limit)，市價：{2}，OrderState：{3}，ticktime：{4}", new object[] { this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID, price, this.WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff") }));
                                        if (this.WashOrderList.Values[i].washOrderState < WashOrderStatus.NewOrderSending)
                                        {
                                            this.WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 洗價取消狀態設定", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                            this.SendNewOrder(this.WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 結束", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                    }
                                    continue;

                                case OrderPType.Stop:
                                case OrderPType.StopLimit:
                                    // A buy stop or stop-limit triggers once the market reaches or
                                    // exceeds the stop; for example, a stop at 100 triggers on
                                    // 100.2.
                                    if ((this.WashOrderList.Values[i].SOrder.Side_ == OrderSide.OT_Buy) && (this.WashOrderList.Values[i].SOrder.Price_ <= price))
                                    {
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 委託修改中(B stop/stoplimit)，市價：{2}，OrderState：{3}，ticktime：{4}", new object[] { this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID, price, this.WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff") }));
                                        if (this.WashOrderList.Values[i].washOrderState < WashOrderStatus.NewOrderSending)
                                        {
                                            this.WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 洗價取消狀態設定", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                            this.SendNewOrder(this.WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 結束", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                        continue;
                                    }
                                    // A sell stop or stop-limit triggers once the market falls to
                                    // or below the stop; for example, a stop at 50 triggers on
                                    // 49.9.
                                    if ((this.WashOrderList.Values[i].SOrder.Side_ == OrderSide.OT_Sell) && (this.WashOrderList.Values[i].SOrder.Price_ >= price))
                                    {
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 委託修改中(S stop/stoplimit)，市價：{2}，OrderState：{3}，ticktime：{4}", new object[] { this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID, price, this.WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff") }));
                                        if (this.WashOrderList.Values[i].washOrderState < WashOrderStatus.NewOrderSending)
                                        {
                                            this.WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 洗價取消狀態設定", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                            this.SendNewOrder(this.WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market 結束", this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID));
                                    }
                                    continue;
                            }
                            continue;
                        }
                        // Reached only when the range check fails; the percentage shown is
                        // WashPriceRange times 100.
                        WriteToLog(MessageLevel.msg_Normal, string.Format("[{0}:{1}]市價【{2}】超出委託價格【{3}】上下【{4}%】範圍", new object[] { this.WashOrderList.Values[i].APTrderID, this.WashOrderList.Values[i].APOrderID, price, this.WashOrderList.Values[i].SOrder.Price_, WashPriceRange * 100 }));
                    }
                }
                washOrderFlag = false;
            }
            catch (Exception ex)
            {
                WriteToLog(MessageLevel.msg_Error, "檢查是否觸價exception=" + ex.Message + ":" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves staged orders into WashOrderList and drops finished ones. Additions are processed
        /// before removals, so an id that is both staged and marked finished ends up removed.
        /// </summary>
        public void ChkAddCancelList()
        {
            try
            {
                washOrderFlag = true;
                // The staging list is locked for the whole merge so that AddOrders cannot change
                // it during the foreach.
                lock (this.NewOrders)
                {
                    if (this.NewOrders.Count > 0)
                    {
                        foreach (WashOrder washOrder in this.NewOrders)
                        {
                            if (!this.WashOrderList.ContainsKey(washOrder.MCOrderID))
                                this.WashOrderList.Add(washOrder.MCOrderID, washOrder);
                        }
                        this.NewOrders.Clear();
                    }
                }
                // An id marked finished that is not in WashOrderList is silently discarded when
                // the queue is cleared.
                lock (this.FinishCanceledOrders)
                {
                    if (this.FinishCanceledOrders.Count > 0)
                    {
                        foreach (int num in this.FinishCanceledOrders)
                        {
                            if (this.WashOrderList.ContainsKey(num))
                            {
                                this.TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("WM 移除Order {0}", num));
                                this.WashOrderList.Remove(num);
                            }
                        }
                        this.FinishCanceledOrders.Clear();
                    }
                }
                washOrderFlag = false;
            }
            catch (Exception ex)
            {
                WriteToLog(MessageLevel.msg_Error, "ChkAddCancelList exception=" + ex.Message + ":" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns false with state None for an MCOrderID that is not being watched.
        /// </summary>
        public bool chkDisableOrderState(int MCOrderID, out WashOrderStatus state)
        {
            WashOrder wo;
            if (this.WashOrderList.TryGetValue(MCOrderID, out wo))
            {
                state = wo.washOrderState;
                return true;
            }
            state = WashOrderStatus.None;
            return false;
        }

        /// <summary>
        /// Same as chkDisableOrderState, but also returns the order's isSetMarlet flag, which is
        /// false when the order is not found.
        /// </summary>
        public bool chkDisableOrderStateWithMarket(int MCOrderID, out WashOrderStatus state, out bool isMarket)
        {
            WashOrder wo;
            if (this.WashOrderList.TryGetValue(MCOrderID, out wo))
            {
                state = wo.washOrderState;
                isMarket = wo.isSetMarlet;
                return true;
            }
            state = WashOrderStatus.None;
            isMarket = false;
            return false;
        }

        /// <summary>
        /// Returns true, meaning the tick may trigger, when checking is disabled or mktPrice lies
        /// within ordPrice times (1 plus or minus WashPriceRange), bounds included. With a range of
        /// 0.05 and an order at 100, ticks from 95 to 105 pass and 106 fails.
        /// </summary>
        private bool CheckPriceRange(double mktPrice, double ordPrice)
        {
            if (this.isCheckWashPrice == false) return true;

            if ((mktPrice > (ordPrice * (1 + this.WashPriceRange))) ||
                (mktPrice < (ordPrice * (1 - this.WashPriceRange))))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Any market string other than the two literals in the test clears every watched order.
        /// Otherwise, only orders whose trader's market falls in the named group are removed.
        /// </summary>
        public void CleanDisableOrders(string strMarket)
        {
            if ((strMarket != "國內") && (strMarket != "國外"))
            {
                this.WashOrderList.Clear();
            }
            else
            {
                APTrader trader;
                List<int> list = new List<int>();
                // Ids are collected first and removed afterwards, because removing from the
                // SortedList while enumerating its Values would throw.
                foreach (WashOrder washOrder in this.WashOrderList.Values)
                {
                    // Orders whose trader can no longer be found are kept.
                    if (this.TradingCenter.TryGetTrader(washOrder.APTrderID, out trader))
                    {
                        string str = trader.SymbolMarket.ToString();
                        // The first literal matches traders whose market is one of the two listed
                        // strings; the second matches every other market.
                        if ((((strMarket == "國內") && ((str == "台灣期貨") || (str == "台灣證券"))) || ((strMarket == "國外") && !(((str == "台灣期貨") || (str == "台灣證券"))))) || (strMarket == "All"))
                        {
                            list.Add(washOrder.MCOrderID);
                        }
                    }
                }
                foreach (int num in list)
                {
                    this.WashOrderList.Remove(num);
                }
                list.Clear();
            }
        }

        public void CleanPrice()
        {
            this.SymbolPriceList.Clear();
        }

        /// <summary>
        /// For a watched order, returns that order's CancelByMC flag; for any untracked id, it
        /// returns true.
        /// </summary>
        public bool isAllowCancelByMC(int MCOrderID)
        {
            WashOrder wo;
            if (this.WashOrderList.TryGetValue(MCOrderID, out wo))
            {
                return wo.CancelByMC;
            }
            return true;
        }

        /// <summary>
        /// Replaces the stored order details of a watched order; an unknown id is ignored.
        /// </summary>
        public void ModifyDisableOrder(int MCOrderID, SNewOrder newSOrder)
        {
            WashOrder wo;
            if (this.WashOrderList.TryGetValue(MCOrderID, out wo))
            {
                wo.setSOrder(newSOrder);
            }
        }

        /// <summary>
        /// Only an order in the Rejected, FullFilled or Canceled state is queued for removal; other
        /// states leave it watched. Actual removal waits for ChkAddCancelList.
        /// </summary>
        public void RemoveOrder(int MCOrderID)
        {
            WashOrder washOrder;
            if (this.WashOrderList.TryGetValue(MCOrderID, out washOrder))
            {
                if ((washOrder.washOrderState == WashOrderStatus.Rejected) || (washOrder.washOrderState == WashOrderStatus.FullFilled) || (washOrder.washOrderState == WashOrderStatus.Canceled))
                {
                    lock (this.FinishCanceledOrders)
                        this.FinishCanceledOrders.Add(MCOrderID);
                }
            }
        }

        /// <summary>
        /// Cancels the watched order at the broker and places its converted replacement. The work
        /// runs on the handle's thread: it is posted with BeginInvoke from other threads and run
        /// inline otherwise.
        /// </summary>
        public void SendNewOrder(WashOrder w)
        {
            try
            {
                // If the trading center refuses the id, no order is sent and the id is queued for
                // removal instead.
                if (!this.TradingCenter.ChkForWM(w.MCOrderID))
                {
                    this.TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}][MCOrderID:{2}] 委託狀態異常，洗價不送單，從洗價機移除", w.APTrderID, w.APOrderID, w.MCOrderID));
                    lock (this.FinishCanceledOrders)
                        this.FinishCanceledOrders.Add(w.MCOrderID);
                }
                else
                {
                    this.TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Marker Preparation SendNewOrder傳送中1", w.APTrderID, w.APOrderID));
                    // BeginInvoke returns at once, so the final log line below can run before the
                    // posted work does.
                    if (base.InvokeRequired)
                    {
                        base.BeginInvoke(new MethodInvoker(() =>
                        {
                            // The old broker id is captured before the cancel so that id mapping
                            // and rejection reporting can refer to it after w.APOrderID changes.
                            int oldAPOrderID = w.APOrderID;
                            // Stop and Limit orders become Market orders; a StopLimit becomes a
                            // Limit at StopLimitPrice_. For example, a sell StopLimit with a stop
                            // of 50 and StopLimitPrice_ 49.8 is replaced by a sell Limit at 49.8.
                            switch (w.SOrder.PType_)
                            {
                                case OrderPType.Stop:
                                case OrderPType.Limit:
                                    w.SOrder.PType_ = OrderPType.Market;
                                    break;
                                case OrderPType.StopLimit:
                                    w.SOrder.PType_ = OrderPType.Limit;
                                    w.SOrder.Price_ = w.SOrder.StopLimitPrice_;
                                    break;
                            }

                            APTrader trader;
                            APOrder errOrder = default(APOrder);
                            string rejectMsg = null;
                            if (this.TradingCenter.TryGetTrader(w.APTrderID, out trader))
                            {
                                // The cancel for the old id is issued before the replacement is
                                // placed, and w moves to CancelSending first.
                                w.StateChange(WashOrderStatus.CancelSending);
                                TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}][{2}]MarketCancelOrder 傳送中1", w.APTrderID, w.APOrderID, trader.StrategyName));
                                this.TradingCenter.CancelOrder(trader, w.APOrderID);
                                TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}][{2}]MarketSendNewOrder 傳送中1", w.APTrderID, w.APOrderID, trader.StrategyName));
                                // Marks the replacement so that it is distinguishable as a wash
                                // order when placed.
                                w.SOrder.WashOrderFlag = true;
                                int newAPOrderID = this.TradingCenter.PlaceOrder(trader, ref w.SOrder, ref errOrder, ref rejectMsg);
                                // An empty rejectMsg counts as success: the id mapping is updated,
                                // w takes the new id, and w advances to NewOrderSending, which
                                // keeps later ticks from triggering it again.
                                if (string.IsNullOrEmpty(rejectMsg))
                                {
                                    ((BaseImplFENBEREL)TradingCenter).changAPOrderID(w.MCOrderID, newAPOrderID, oldAPOrderID, false);

                                    w.APOrderID = newAPOrderID;
                                    w.StateChange(WashOrderStatus.NewOrderSending);
                                }
                                else
                                {
                                    // A rejection is reported as ordRejected against the old id.
                                    // The report goes through a new thread that Invokes back, so
                                    // it runs on the handle's thread only after this call returns
                                    // to the message loop, not nested inside it.
                                    new Thread((ThreadStart)delegate
                                    {
                                        this.Invoke(new MethodInvoker(() =>
                                        {
                                            ((BaseImplFENBEREL)TradingCenter).OnOrderState(trader, w.BrokerSymbolName, w.Acccount, oldAPOrderID, MTPA_OrdrsStatus.ordRejected, 0, 0, 0, "", rejectMsg);
                                        }));
                                    }).Start();
                                }
                                TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}][{2}] OldAPOrderID=[{2}]", w.APTrderID, newAPOrderID, oldAPOrderID));
                            }
                            else
                            {
                                this.TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, "APTrader 不存在");
                            }
                        }));
                    }
                    else
                    {
                        // Same steps as the posted branch, run directly because the caller is
                        // already on the handle's thread.
                        int oldAPOrderID = w.APOrderID;
                        switch (w.SOrder.PType_)
                        {
                            case OrderPType.Stop:
                            case OrderPType.Limit:
                                w.SOrder.PType_ = OrderPType.Market;
                                break;
                            case OrderPType.StopLimit:
                                w.SOrder.PType_ = OrderPType.Limit;
                                w.SOrder.Price_ = w.SOrder.StopLimitPrice_;
                                break;
                        }
                        APTrader trader;
                        APOrder errOrder = default(APOrder);
                        string rejectMsg = null;
                        if (this.TradingCenter.TryGetTrader(w.APTrderID, out trader))
                        {
                            w.StateChange(WashOrderStatus.CancelSending);
                            TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}][{2}]MarkertCancelOrder 傳送中2", w.APTrderID, w.APOrderID, trader.StrategyName));
                            this.TradingCenter.CancelOrder(trader, w.APOrderID);
                            TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}][{2}]MarkertSendNewOrder 傳送中2", w.APTrderID, w.APOrderID, trader.StrategyName));
                            w.SOrder.WashOrderFlag = true;
                            int newAPOrderID = this.TradingCenter.PlaceOrder(trader, ref w.SOrder, ref errOrder, ref rejectMsg);
                            if (string.IsNullOrEmpty(rejectMsg))
                            {
                                ((BaseImplFENBEREL)TradingCenter).changAPOrderID(w.MCOrderID, newAPOrderID, oldAPOrderID, false);

                                w.APOrderID = newAPOrderID;
                                w.StateChange(WashOrderStatus.NewOrderSending);
                            }
                            else
                            {
                                new Thread((ThreadStart)delegate
                                {
                                    this.Invoke(new MethodInvoker(() =>
                                    {
                                        ((BaseImplFENBEREL)TradingCenter).OnOrderState(trader, w.BrokerSymbolName, w.Acccount, oldAPOrderID, MTPA_OrdrsStatus.ordRejected, 0, 0, 0, "", rejectMsg);
                                    }));
                                }).Start();
                            }
                            TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}][{2}] OldAPOrderID=[{2}]", w.APTrderID, newAPOrderID, oldAPOrderID));
                        }
                        else
                        {
                            this.TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, "APTrader 不存在");
                        }
                    }
                    // In the posted branch this logs before the replacement is sent, so
                    // w.APOrderID here may still be the old id.
                    TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Marker SendNewOrder結束", w.APTrderID, w.APOrderID));
                }
            }
            catch (Exception ex)
            {
                this.TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}]Market SendNewOrder Exception={2}", w.APTrderID, w.APOrderID, ex.Message + "_" + ex.StackTrace));
            }
        }


        /// <summary>
        /// Ignores a null or empty symbol name. Otherwise it stores the tick under the broker key
        /// and then runs the trigger scan, so price lookups made during the scan already see the
        /// new price.
        /// </summary>
        public void setCorrentPrice(string symbolname, double price, DateTime tickTime)
        {
            if (!string.IsNullOrEmpty(symbolname))
            {
                string brokerSymbolKey = GetBrokerSymbolKey(symbolname);
                SymbolPrice price2 = null;
                if (this.SymbolPriceList.TryGetValue(brokerSymbolKey, out price2))
                {
                    price2.Price = price;
                }
                else
                {
                    price2 = new SymbolPrice(brokerSymbolKey, symbolname, price);
                    this.SymbolPriceList.Add(brokerSymbolKey, price2);
                }
                this.chkOrderPrice(brokerSymbolKey, price, tickTime);
            }
        }

        /// <summary>
        /// Ignores updates while a watched order is still below NewOrderSending, so broker reports
        /// cannot overwrite the watching state before the replacement goes out.
        /// </summary>
        public void setDisableOrderState(int MCOrderID, WashOrderStatus state)
        {
            WashOrder wo;
            if (this.WashOrderList.TryGetValue(MCOrderID, out wo))
            {
                if (wo.washOrderState < WashOrderStatus.NewOrderSending) return;
                TradingCenter.WriteLogMsg(MessageLevel.msg_Normal, string.Format("[{0}:{1}] WM 狀態修改 {2} to {3}", wo.APTrderID, wo.APOrderID,wo.washOrderState,state));
                wo.washOrderState = state;
                // FullFilled and Rejected queue the order for removal; other states, Canceled
                // included, are stored without removing it.
                if ((state == WashOrderStatus.FullFilled) || (state == WashOrderStatus.Rejected))
                {
                    this.RemoveOrder(MCOrderID);
                }
            }
        }

        /// <summary>
        /// Builds a list of watched orders as "[MCOrderID: state] | " pairs, or returns a busy
        /// message while a scan or merge has washOrderFlag set.
        /// </summary>
        public string getCurrentOrders()
        {
            try
            {
                if (!washOrderFlag)
                {
                    string orders = "下單機洗價中的Orders：";

                    for (int i = 0; i < WashOrderList.Count; i++)
                    {
                        orders += string.Format("[{0}: {1}] | ", WashOrderList.Values[i].MCOrderID, WashOrderList.Values[i].washOrderState);
                    }
                    return orders;
                }
                else
                {
                    return "目前洗價Orders修改中";
                }
            }
            catch (Exception ex)
            {
                return string.Format("取得內容  disableOrderFlag:{0}, Exception:{1}", washOrderFlag, ex.Message);
            }
        }

        /// <summary>
        /// Builds the key directly from exchange and name, matching the form GetBrokerSymbolKey
        /// produces; returns 0 when no tick has been stored.
        /// </summary>
        public double getMarketPriceByExchangeSymbol(string SymbolExchange, string SymbolName)
        {
            string symbolkey = string.Format("{0}_{1}", SymbolExchange, SymbolName);
            SymbolPrice counter = null;
            if (this.SymbolPriceList.TryGetValue(symbolkey, out counter))
            {
                return counter.Price;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 for an empty name or an unseen symbol, so a missing price is indistinguishable
        /// from a real zero price.
        /// </summary>
        public double GetCurrentPrice(string symbolname)
        {
            if (!string.IsNullOrEmpty(symbolname))
            {
                string brokerSymbolKey = GetBrokerSymbolKey(symbolname);
                SymbolPrice price2 = null;
                if (this.SymbolPriceList.TryGetValue(brokerSymbolKey, out price2))
                {
                    return price2.Price;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unlike the overload above, it signals a miss by returning false and setting sp_ to null.
        /// </summary>
        public bool GetCurrentPrice(string symbolname, out SymbolPrice sp_)
        {
            SymbolPrice price2 = null;
            if (!string.IsNullOrEmpty(symbolname))
            {
                string brokerSymbolKey = GetBrokerSymbolKey(symbolname);
                if (this.SymbolPriceList.TryGetValue(brokerSymbolKey, out price2))
                {
                    sp_ = price2;
                    return true;
                }
            }
            sp_ = price2;
            return false;
        }

        /// <summary>
        /// Converts a broker symbol name and joins its exchange and symbol name with an underscore;
        /// all price-list keys come from this format.
        /// </summary>
        public static string GetBrokerSymbolKey(string BrokerSymbolName)
        {
            MTPA_MCSymbolInfo2 mcsymbolinfo = FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName);
            return string.Format("{0}_{1}", mcsymbolinfo.SymbolExchange, mcsymbolinfo.SymbolName);
        }

        /// <summary>
        /// Fraction used by CheckPriceRange; it falls back to 0.5 (plus or minus 50%) if reading
        /// the settings throws.
        /// </summary>
        public double WashPriceRange
        {
            get
            {
                try
                {
                    return TradingCenter.CommonSettings.WashPriceRange;
                }
                catch
                {
                    return 0.5;
                }
            }
        }

        /// <summary>
        /// Falls back to true, so range checking stays enabled, if reading the settings throws.
        /// </summary>
        public bool isCheckWashPrice
        {
            get
            {
                try
                {
                    return TradingCenter.CommonSettings.IsCheckWashPrice;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// One price-list entry: the derived key, the raw broker symbol name, and the last price,
        /// which setCorrentPrice overwrites in place.
        /// </summary>
        public class SymbolPrice
        {
            public string SymbolKey;
            public string SymbolName;
            public double Price;
            public SymbolPrice(string symbolKey, string symbolname, double price)
            {
                this.SymbolKey = symbolKey;
                this.SymbolName = symbolname;
                this.Price = price;
            }
        }
    }
}
