/*
 * Keeps the latest price for each exchange and symbol key, and holds orders that fire when the
 * market crosses their price. On each tick, setCorrentPrice stores the price and chkOrderPrice
 * checks the held orders on that symbol. When an order's trigger condition holds and the tick lies
 * inside the allowed band, SendNewOrder cancels the order at the broker and places it again with a
 * converted price type. New orders from AddOrders and removals queued by RemoveOrder or
 * SendNewOrder reach WashOrderList only when ChkAddCancelList runs. WashOrder is the per-order
 * record of IDs, order content and state that all these methods read and change.
 */
using ATPluginInterface;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

namespace Fenvivia
{
    /// <summary>
    /// Deriving from Control gives the machine a window handle, so SendNewOrder can use
    /// InvokeRequired and BeginInvoke to move work onto the thread that owns that handle.
    /// </summary>
    public class WashMachine : Control
    {
        /// <summary>
        /// Supplies the settings, logging, trader lookup, and the cancel and place calls that every
        /// order action goes through.
        /// </summary>
        BaseTradingCenter TradingCenter;

        /// <summary>
        /// Named mutex, shared between processes under the name "McWashMachine". It is created
        /// without this process taking ownership of it.
        /// </summary>
        public static Mutex mut = new Mutex(false, "McWashMachine");
        
        /// <summary>
        /// Turns the broker symbol text into MC symbol info and joins exchange and name with an
        /// underscore: exchange "A" and name "B" give "A_B". WashOrder computes its BrokerSymbolKey
        /// with this same method, so a tick key and an order key match whenever both came from the
        /// same broker text.
        /// </summary>
        public static String GetBrokerSymbolKey(String BrokerSymbolName)
        {
            MTPA_MCSymbolInfo2 tmp = FENBEREL.FENBERELTools.StringConvert2MCSymbol(BrokerSymbolName);
            return String.Format("{0}_{1}", tmp.SymbolExchange, tmp.SymbolName);
        }

        /// <summary>
        /// Cache entry for one symbol. setCorrentPrice changes Price in place and does not replace
        /// the entry.
        /// </summary>
        public class SymbolPrice
        {
            public String SymbolKey;
            public String SymbolName;
            public double Price;

            public SymbolPrice(String symbolKey, String symbolname, double price)
            {
                SymbolKey = symbolKey;
                SymbolName = symbolname;
                Price = price;
            }
        }

        /// <summary>
        /// The range is a fraction, not a percentage: 0.5 means 50% either side of the order price,
        /// and the log in chkOrderPrice multiplies it by 100 for display. Any exception while
        /// reading the settings, including a null TradingCenter or CommonSettings, gives 0.5.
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
                    return ((double)0.5);
                }
            }
        }

        /// <summary>
        /// Falls back to true when the settings can't be read, so the price-range check stays on in
        /// that case.
        /// </summary>
        public Boolean isCheckWashPrice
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

        // 價格表
        public SortedList<String, SymbolPrice> SymbolPriceList = new SortedList<string, SymbolPrice>();

        // 觸價單
        public SortedList<int, WashOrder> WashOrderList = new SortedList<int, WashOrder>();
        /// <summary>
        /// Staging area for added orders, guarded by locking the list itself. AddOrders fills it
        /// and ChkAddCancelList empties it into WashOrderList.
        /// </summary>
        private List<WashOrder> NewOrders = new List<WashOrder>();
        /// <summary>
        /// MC order IDs waiting to leave WashOrderList, guarded by locking the list itself.
        /// ChkAddCancelList applies them and then clears the list.
        /// </summary>
        private List<int> FinishCanceledOrders = new List<int>();

        private SortedList<int, int> waitChangOrders = new SortedList<int, int>();

        /// <summary>
        /// True while chkOrderPrice or ChkAddCancelList is walking or changing WashOrderList.
        /// getCurrentOrders returns a busy message instead of a listing while it is set.
        /// </summary>
        private Boolean washOrderFlag = false;


        /// <summary>
        /// CreateHandle binds the window handle to the thread that constructs this object. Every
        /// later BeginInvoke or Invoke on this control runs on that thread.
        /// </summary>
        public WashMachine(BaseTradingCenter tradingCenter)
        {
            this.CreateHandle();
            this.TradingCenter = tradingCenter;
            System.GC.KeepAlive(mut);
        }

        private void WriteToLog(MessageLevel ML, String message)
        {
            TradingCenter.WriteLogMsg(ML, message);
        }

        /// <summary>
        /// Walks every held order in ascending MCOrderID order and looks only at live orders on the
        /// ticked symbol. For pt2契約 a buy fires when order price &gt;= market and a sell when order
        /// price &lt;= market. For pt1市價 and pt4範圍市價 it is the reverse: a buy at 100 fires on a
        /// tick of 100 or more, and a sell at 100 fires on 100 or less. A fired order is set to
        /// CancelSending and passed to SendNewOrder. Other price types are never fired.
        /// </summary>
        private void chkOrderPrice(String symbolkey, double price, DateTime ticktime)
        {
            try
            {
                washOrderFlag = true;
                for (int i = 0; i < WashOrderList.Count; i++)
                {
                    // "Live" depends on the declaration order of WashOrderStatus: any state
                    // declared before Canceled counts, while Canceled and every state after it are
                    // skipped.
                    if (WashOrderList.Values[i].washOrderState < WashOrderStatus.Canceled)
                    {
                        if (WashOrderList.Values[i].BrokerSymbolKey == symbolkey)
                        {
                            // An out-of-band tick is only logged and the order is left as it was,
                            // so it can still fire on a later tick that is inside the band.
                            if (checkPriceRange(price, WashOrderList.Values[i].SOrder.Price_) == false)
                            {
                                WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]市價【{2}】超出委託價格【{3}】上下【{4}%】範圍", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID, price, WashOrderList.Values[i].SOrder.Price_, WashPriceRange * 100));
                                continue;
                            }
                            switch (WashOrderList.Values[i].SOrder.PType_)
                            {
                                case OrderPType.pt2契約:
                                    if (WashOrderList.Values[i].SOrder.Side_ == OrderSide.osBuy && WashOrderList.Values[i].SOrder.Price_ >= price)
                                    {
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 委託修改中(B limit)，市價：{2}，OrderState：{3}，ticktime：{4}", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID, price, WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff")));
                                        if (WashOrderList.Values[i].washOrderState < WashOrderStatus.Canceled)
                                        {
                                            // CancelSending is written here before the send, and
                                            // SendNewOrder writes it again through StateChange.
                                            WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 洗價取消狀態設定", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                            SendNewOrder(WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 結束", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                    }
                                    else if (WashOrderList.Values[i].SOrder.Side_ == OrderSide.osSell && WashOrderList.Values[i].SOrder.Price_ <= price)
                                    {
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 委託修改中(S limit)，市價：{2}，OrderState：{3}，ticktime：{4}", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID, price, WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff")));
                                        if (WashOrderList.Values[i].washOrderState < WashOrderStatus.Canceled)
                                        {
                                            WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 洗價取消狀態設定", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                            SendNewOrder(WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 結束", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                    }
                                    break;
                                case OrderPType.pt1市價:
                                case OrderPType.pt4範圍市價:
                                    if (WashOrderList.Values[i].SOrder.Side_ == OrderSide.osBuy && WashOrderList.Values[i].SOrder.Price_ <= price)
                                    {
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 委託修改中(B stop/stoplimit)，市價：{2}，OrderState：{3}，ticktime：{4}", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID, price, WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff")));
                                        if (WashOrderList.Values[i].washOrderState < WashOrderStatus.Canceled)
                                        {
                                            WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 洗價取消狀態設定", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                            SendNewOrder(WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 結束", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                    }
                                    else if (WashOrderList.Values[i].SOrder.Side_ == OrderSide.osSell && WashOrderList.Values[i].SOrder.Price_ >= price)
                                    {
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 委託修改中(S stop/stoplimit)，市價：{2}，OrderState：{3}，ticktime：{4}", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID, price, WashOrderList.Values[i].washOrderState, ticktime.ToString("yyyy/MM/dd-HH:mm:ss.fff")));
                                        if (WashOrderList.Values[i].washOrderState < WashOrderStatus.Canceled)
                                        {
                                            WashOrderList.Values[i].washOrderState = WashOrderStatus.CancelSending;
                                            WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 洗價取消狀態設定", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                            SendNewOrder(WashOrderList.Values[i]);
                                        }
                                        WriteToLog(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market 結束", WashOrderList.Values[i].APTrderID, WashOrderList.Values[i].APOrderID));
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                washOrderFlag = false;
            }
            catch (Exception ee)
            {
                WriteToLog(MessageLevel.mlError, "檢查是否觸價exception=" + ee.Message + ":" + ee.StackTrace);
            }
        }

        /// <summary>
        /// When checking is off, every price passes. Otherwise the band is ordPrice*(1-range) to
        /// ordPrice*(1+range), ends included: with order price 100 and range 0.5, ticks from 50 to
        /// 150 pass, and 150.01 or 49.99 fail.
        /// </summary>
        private Boolean checkPriceRange(double mktPrice, double ordPrice)
        {
            if (isCheckWashPrice == false) return true;

            if (mktPrice > ordPrice * (1 + WashPriceRange) || mktPrice < ordPrice * (1 - WashPriceRange))
                return false;

            return true;
        }

        /// <summary>
        /// Applies the staged additions first and the queued removals second, each under its own
        /// lock. An ID that is both added and queued for removal before the same run therefore ends
        /// up removed.
        /// </summary>
        public void ChkAddCancelList()
        {
            try
            {
                washOrderFlag = true;
                lock (NewOrders)
                {
                    if (NewOrders.Count > 0)
                    {
                        foreach (WashOrder w in NewOrders)
                        {
                            // An ID that is already held is skipped and the existing WashOrder is
                            // kept; SortedList.Add would throw on a duplicate key.
                            if (!WashOrderList.ContainsKey(w.MCOrderID))
                            {
                                WashOrderList.Add(w.MCOrderID, w);
                            }
                        }
                        NewOrders.Clear();
                    }
                }

                lock (FinishCanceledOrders)
                {
                    if (FinishCanceledOrders.Count > 0)
                    {
                        foreach (int i in FinishCanceledOrders)
                        {
                            // An ID that is not held is ignored. The queue is cleared after the
                            // loop in either case.
                            if (WashOrderList.ContainsKey(i))
                            {
                                TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("WM 移除Order {0}", i));
                                WashOrderList.Remove(i);
                            }
                        }
                        FinishCanceledOrders.Clear();
                    }
                }
                washOrderFlag = false;
            }
            catch (Exception ee)
            {
                WriteToLog(MessageLevel.mlError, "ChkAddCancelList exception=" + ee.Message + ":" + ee.StackTrace);
            }
        }

        /// <summary>
        /// A null or empty name does nothing. Otherwise the price is cached whether or not any
        /// order waits on the symbol, and the same tick is then checked against the held orders.
        /// </summary>
        public void setCorrentPrice(String symbolname, double price, DateTime tickTime)
        {
            if (!String.IsNullOrEmpty(symbolname))
            {
                String symbolkey = GetBrokerSymbolKey(symbolname);
                SymbolPrice sp = null;
                if (SymbolPriceList.TryGetValue(symbolkey, out sp))
                {
                    sp.Price = price;
                }
                else
                {
                    // add symbol price
                    sp = new SymbolPrice(symbolkey, symbolname, price);
                    SymbolPriceList.Add(symbolkey, sp);
                }

                chkOrderPrice(symbolkey, price, tickTime);
            }
        }

        /// <summary>
        /// Returns 0 both for a missing or empty name and for a symbol with no cached price, so 0
        /// can't tell those apart from a real zero. The bool overload below can.
        /// </summary>
        public double GetCurrentPrice(String symbolname)
        {
            if (!String.IsNullOrEmpty(symbolname))
            {
                String symbolkey = GetBrokerSymbolKey(symbolname);
                SymbolPrice sp = null;
                if (SymbolPriceList.TryGetValue(symbolkey, out sp))
                {
                    return sp.Price;
                }
            }
            return 0;
        }

        /// <summary>
        /// On false, sp_ is null.
        /// </summary>
        public Boolean GetCurrentPrice(String symbolname, out SymbolPrice sp_)
        {
            SymbolPrice sp = null;
            if (!String.IsNullOrEmpty(symbolname))
            {
                String symbolkey = GetBrokerSymbolKey(symbolname);

                if (SymbolPriceList.TryGetValue(symbolkey, out sp))
                {
                    sp_ = sp;
                    return true;
                }
            }
            sp_ = sp;
            return false;
        }

        /// <summary>
        /// Builds the key directly, without the broker-string conversion. The exchange and name
        /// must already be in the form GetBrokerSymbolKey would produce, or nothing is found and 0
        /// is returned.
        /// </summary>
        public double getMarketPriceByExchangeSymbol(String SymbolExchange, String SymbolName)
        {
            String symbolkey = String.Format("{0}_{1}", SymbolExchange, SymbolName);
            SymbolPrice sp = null;
            if (SymbolPriceList.TryGetValue(symbolkey, out sp))
            {
                return sp.Price;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Drops only cached prices; held orders stay. Until new ticks arrive, price lookups return
        /// 0 or false.
        /// </summary>
        public void CleanPrice()
        {
            SymbolPriceList.Clear();
        }

        /// <summary>
        /// Only stages the order. chkOrderPrice and the lookup methods can't see it until
        /// ChkAddCancelList moves it into WashOrderList.
        /// </summary>
        public void AddOrders(WashOrder washOrder)
        {
            lock (NewOrders)
            {
                NewOrders.Add(washOrder);
            }
        }

        /// <summary>
        /// Queues removal only for an order that is already held and whose state is None, Canceled,
        /// FullFilled or Rejected. Orders in any other state, or orders still only staged, are left
        /// as they are.
        /// </summary>
        public void RemoveOrder(int MCOrderID)
        {
            WashOrder w;
            if (WashOrderList.TryGetValue(MCOrderID, out w))
            { 
                if (w.washOrderState == WashOrderStatus.None || w.washOrderState == WashOrderStatus.Canceled || w.washOrderState == WashOrderStatus.FullFilled || w.washOrderState == WashOrderStatus.Rejected)
                {
                    lock (FinishCanceledOrders)
                    {
                        FinishCanceledOrders.Add(MCOrderID);
                    }
                }
            }
        }

        public void chgMCOrderID(int oldMCOrderID, int newMCOrderID)
        {

        }

        /// <summary>
        /// Changes only the held order's APOrderID. An unknown MCOrderID is ignored.
        /// </summary>
        public void ChgAPOrderID(int MCOrderID , int newAPorderID , int oldAPOrderId)
        {
            WashOrder w = null;
            if (WashOrderList.TryGetValue(MCOrderID, out w)) {
                w.APOrderID = newAPorderID;
            }
        }

        /// <summary>
        /// ChkForWM acts as a gate: if it fails, the order is queued for removal and nothing is
        /// sent. Otherwise the price type is converted: pt1市價 and pt2契約 become pt0限價委託 at the same
        /// Price_, and pt4範圍市價 becomes pt2契約 at StopLimitPrice_. Next the current broker order is
        /// cancelled and the converted order placed. On success the new AP order ID is recorded and
        /// the state moves to NewOrderSending. On a reject message, a Rejected state is reported
        /// for the old AP order ID.
        /// </summary>
        public void SendNewOrder(WashOrder w)
        {
            APTrader trader;
            APOrder tmpOrder = default(APOrder);
            int id;
            String rejectMsg;
            try
            {
                if (!TradingCenter.ChkForWM(w.MCOrderID))
                {
                    TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][MCOrderID:{2}] 委託狀態異常，洗價不送單，從洗價機移除", w.APTrderID, w.APOrderID , w.MCOrderID));
                    lock (FinishCanceledOrders) { FinishCanceledOrders.Add(w.MCOrderID); }
                    return; 
                }

                TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}]Marker Preparation SendNewOrder傳送中1", w.APTrderID, w.APOrderID));
                // When called off the handle's thread, the same steps are queued with BeginInvoke
                // and this method returns at once. The closing log line then runs before the send
                // has happened.
                if (this.InvokeRequired)
                {
                    MethodInvoker invoker = delegate
                    {
                        // wt refers to the same WashOrder object as w, so every change made here
                        // lands on the held order.
                        WashOrder wt = w;
                        // The old ID is captured before PlaceOrder replaces it. changAPOrderID and
                        // the rejection report both need the ID of the order that was cancelled.
                        Int32 oldAPOrderID = wt.APOrderID;

                        // The conversion changes SOrder in place before the trader lookup, so the
                        // order stays converted even if no trader is found. Example: pt4範圍市價 with
                        // Price_ 100 and StopLimitPrice_ 102 becomes pt2契約 at 102.
                        switch (wt.SOrder.PType_)
                        {
                            case OrderPType.pt1市價:
                            case OrderPType.pt2契約:
                                wt.SOrder.PType_ = OrderPType.pt0限價委託;
                                break;
                            case OrderPType.pt4範圍市價:
                                wt.SOrder.PType_ = OrderPType.pt2契約;
                                wt.SOrder.Price_ = wt.SOrder.StopLimitPrice_;
                                break;
                            default:
                                break;
                        }

                        if (TradingCenter.TryGetTrader(wt.APTrderID, out trader))
                        {
                            wt.StateChange(WashOrderStatus.CancelSending);
                            TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}]MarketCancelOrder 傳送中1", wt.APTrderID, wt.APOrderID, trader.StrategyName));
                            BrokerCancelState RS = TradingCenter.CancelOrder(trader, wt.APOrderID);
                            // Only a Rejected cancel stops the flow. Any other result goes
                            // straight on to placing the new order, without waiting for the cancel
                            // to be confirmed.
                            if (RS == BrokerCancelState.Rejected)
                            {
                                TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}] 刪單被拒，洗價不送單，從洗價機移除", wt.APTrderID, wt.APOrderID, trader.StrategyName));
                                lock (FinishCanceledOrders) { FinishCanceledOrders.Add(wt.MCOrderID); }
                                return;
                            }
                            TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}]MarketSendNewOrder 傳送中1", wt.APTrderID, wt.APOrderID, trader.StrategyName));
                            wt.SOrder.WashOrderFlag = true;
                            id = TradingCenter.PlaceOrder(trader, ref wt.SOrder, out tmpOrder, out rejectMsg);
                            if (string.IsNullOrEmpty(rejectMsg))
                            {
                                ((FENBEREL.BaseImplFENBEREL)TradingCenter).changAPOrderID(wt.MCOrderID, id, oldAPOrderID);
                                wt.APOrderID = id;
                                wt.StateChange(WashOrderStatus.NewOrderSending);
                            }
                            else
                            {
                                // This code already runs on the handle's thread, so the new
                                // thread's Invoke has to wait until that thread is free again.
                                // OnOrderState therefore runs only after the current delegate has
                                // finished.
                                Thread th = new Thread(() =>
                                {
                                    this.Invoke(new MethodInvoker(() =>
                                    {
                                        ((FENBEREL.BaseImplFENBEREL)TradingCenter).OnOrderState(trader, wt.BrokerSymbolName, wt.Acccount, oldAPOrderID, MTPA_OrdrsStatus.eMTPA_OS_Rejected, 0, 0, 0, "", rejectMsg);
                                    }));
                                });
                                th.Start();
                            }

                            TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}] OldAPOrderID=[{2}]", wt.APTrderID, id, oldAPOrderID));
                        }
                        else
                        {
                            TradingCenter.WriteLogMsg(MessageLevel.mlWarning, "APTrader 不存在");
                        }
                    };
                    // The delegate runs later on the handle's thread. Exceptions thrown inside it
                    // are not caught by this method's try/catch.
                    this.BeginInvoke(invoker);
                }
                else
                {
                    // Same steps as the queued delegate, but run at once on the calling thread,
                    // which already owns the handle.
                    Int32 oldAPOrderID = w.APOrderID;
                    switch (w.SOrder.PType_)
                    {
                        case OrderPType.pt1市價:
                        case OrderPType.pt2契約:
                            w.SOrder.PType_ = OrderPType.pt0限價委託;
                            break;
                        case OrderPType.pt4範圍市價:
                            w.SOrder.PType_ = OrderPType.pt2契約;
                            w.SOrder.Price_ = w.SOrder.StopLimitPrice_;
                            break;
                        default:
                            break;
                    }

                    if (TradingCenter.TryGetTrader(w.APTrderID, out trader))
                    {
                        w.StateChange(WashOrderStatus.CancelSending);
                        TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}]MarkertCancelOrder 傳送中2", w.APTrderID, w.APOrderID, trader.StrategyName));
                        BrokerCancelState RS = TradingCenter.CancelOrder(trader, w.APOrderID);
                        if (RS == BrokerCancelState.Rejected)
                        {
                            TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}] 刪單被拒，洗價不送單，從洗價機移除", w.APTrderID, w.APOrderID, trader.StrategyName));
                            lock (FinishCanceledOrders) { FinishCanceledOrders.Add(w.MCOrderID); }
                            return;
                        }
                        TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}]MarkertSendNewOrder 傳送中2", w.APTrderID, w.APOrderID, trader.StrategyName));
                        w.SOrder.WashOrderFlag = true;
                        id = TradingCenter.PlaceOrder(trader, ref w.SOrder, out tmpOrder, out rejectMsg);
                        if (string.IsNullOrEmpty(rejectMsg))
                        {
                            ((FENBEREL.BaseImplFENBEREL)TradingCenter).changAPOrderID(w.MCOrderID, id, oldAPOrderID);
                            w.APOrderID = id;
                            w.StateChange(WashOrderStatus.NewOrderSending);
                        }
                        else
                        {
                            // The calling thread owns the handle, so this Invoke waits until the
                            // whole current call chain, including the loop in chkOrderPrice, has
                            // returned. The Rejected report comes after that.
                            Thread th = new Thread(() =>
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    ((FENBEREL.BaseImplFENBEREL)TradingCenter).OnOrderState(trader, w.BrokerSymbolName, w.Acccount, oldAPOrderID, MTPA_OrdrsStatus.eMTPA_OS_Rejected, 0, 0, 0, "", rejectMsg);
                                }));
                            });
                            th.Start();
                        }
                        TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}][{2}] OldAPOrderID=[{2}]", w.APTrderID, id, oldAPOrderID));
                    }
                    else
                    {
                        TradingCenter.WriteLogMsg(MessageLevel.mlWarning, "APTrader 不存在");
                    }
                }
                TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}]Marker SendNewOrder結束", w.APTrderID, w.APOrderID));
            }
            catch (Exception ee)
            {
                TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}]Market SendNewOrder Exception={2}", w.APTrderID, w.APOrderID, ee.Message + "_" + ee.StackTrace));
            }
        }

        /// <summary>
        /// Reports the state of a held order. For an unknown or only-staged ID it returns false
        /// with the state None.
        /// </summary>
        public Boolean chkDisableOrderState(Int32 MCOrderID , out WashOrderStatus state)
        {
            WashOrder w;
            if (WashOrderList.TryGetValue(MCOrderID, out w))
            {
                state = w.washOrderState;
                return true;
            }
            else
            {
                state = WashOrderStatus.None;
                return false;
            }
        }

        /// <summary>
        /// 給LMT檢查用
        /// </summary>
        /// <param name="MCOrderID"></param>
        /// <param name="state"></param>
        /// <param name="isMarket"></param>
        /// <returns></returns>
        public Boolean chkDisableOrderStateWithMarket(Int32 MCOrderID, out WashOrderStatus state, out Boolean isMarket)
        {
            // isMarket mirrors isSetMarlet, which WashOrder.setSOrder turns on when a modified
            // order arrives as pt0限價委託.
            WashOrder w;
            if (WashOrderList.TryGetValue(MCOrderID, out w))
            {
                state = w.washOrderState;
                isMarket = w.isSetMarlet;
                return true;
            }
            else
            {
                state = WashOrderStatus.None;
                isMarket = false;
                return false;
            }
        }

        /// <summary>
        /// 市價觸發 回補後不讓MC端直接刪單
        /// </summary>
        /// <param name="MCOrderID"></param>
        /// <returns></returns>
        public Boolean isAllowCancelByMC(Int32 MCOrderID)
        {
            // An ID that isn't held returns true. A held order returns CancelByMC, which starts as
            // false in WashOrder, so a held order refuses MC-side cancelling unless that flag has
            // been set.
            WashOrder w;
            if (WashOrderList.TryGetValue(MCOrderID, out w))
            {
                return w.CancelByMC;
            }
            else return true;
        }

        /// <summary>
        /// Only orders already at Canceled or a later state can be changed here. A change to
        /// FullFilled or Rejected also queues the order for removal, because RemoveOrder accepts
        /// both of those states.
        /// </summary>
        public void setDisableOrderState(Int32 MCOrderID, WashOrderStatus state)
        {
            WashOrder w;
            if (WashOrderList.TryGetValue(MCOrderID, out w))
            {
                if (w.washOrderState < WashOrderStatus.Canceled)
                {
                    // 鎖住委託單狀態不讓進行修改
                    return;
                }
                TradingCenter.WriteLogMsg(MessageLevel.mlWarning, String.Format("[{0}:{1}] WM 狀態修改 {2} to {3}", w.APTrderID, w.APOrderID, w.washOrderState, state));
                w.washOrderState = state;
                if (state == WashOrderStatus.FullFilled || state == WashOrderStatus.Rejected)
                {
                    RemoveOrder(MCOrderID);
                }
            }
        }

        /// <summary>
        /// 觸價單 同步更改訂單內容 fot 改價用
        /// </summary>
        /// <param name="MCOrderID"></param>
        /// <param name="newSOrder"></param>
        public void ModifyDisableOrder(Int32 MCOrderID, SNewOrder newSOrder) {
            // An unknown MCOrderID is ignored. For a held order, setSOrder swaps in the new order
            // content and may reset its state.
            WashOrder w;
            if (WashOrderList.TryGetValue(MCOrderID, out w))
            {
                w.setSOrder(newSOrder);
            }
        }

        /// <summary>
        /// For the two market strings, held orders are removed according to whether their trader's
        /// SymbolMarket text is one of the two Taiwan market names. Orders whose trader can't be
        /// found are kept. Any other string clears every held order. Staged additions and queued
        /// removals are not touched in either case.
        /// </summary>
        public void CleanDisableOrders(string strMarket)
        {
            if ((strMarket == "國內") || (strMarket == "國外"))
            {
                #region Clean Disable Order of HC/FX

                APTrader trader;
                // IDs are collected first and removed afterwards, because removing from a
                // SortedList while enumerating its Values throws InvalidOperationException.
                List<Int32> CleanAPOrderList = new List<int>();

                foreach (WashOrder w in WashOrderList.Values)
                {
                    if (TradingCenter.TryGetTrader(w.APTrderID, out trader))
                    {
                        String temp = trader.SymbolMarket.ToString();
                        if (
                            ((strMarket == "國內") && ((temp == "台灣期貨") || (temp == "台灣證券")))
                            ||
                            ((strMarket == "國外") && (!((temp == "台灣期貨") || (temp == "台灣證券"))))
                            || strMarket == "All"
                            )
                        {
                            CleanAPOrderList.Add(w.MCOrderID);
                        }
                    }
                }
                foreach (Int32 i in CleanAPOrderList)
                {
                    WashOrderList.Remove(i);
                }
                CleanAPOrderList.Clear();
                #endregion

            }
            else
            {
                WashOrderList.Clear();
            }
        }

        /// <summary>
        /// Builds one "[MCOrderID: state] | " entry per held order. While washOrderFlag is set it
        /// returns a busy message instead. On an exception it returns text with the flag and the
        /// exception message.
        /// </summary>
        public string getCurrentOrders()
        {
            try
            {
                if (!washOrderFlag)
                {
                    string s = "下單機洗價中的Orders：";

                    for (int i = 0; i < WashOrderList.Count; i++)
                    {
                        s = s + String.Format("[{0}: {1}] | ", WashOrderList.Values[i].MCOrderID, WashOrderList.Values[i].washOrderState);
                    }
                    return s;
                }
                else
                {
                    return "目前洗價Orders修改中";
                }
            }
            catch (Exception ee)
            {
                return string.Format("取得內容  disableOrderFlag:{0}, Exception:{1}", washOrderFlag, ee.Message);
            }
        }
    }

    /// <summary>
    /// Record for one held order: its trader and order IDs on both the MC and AP sides, the order
    /// content, the symbol key and the order's state. Trader IDs are fixed at construction, while
    /// order IDs can be set so the AP ID can follow replacement orders.
    /// </summary>
    public class WashOrder
    {
        private Int32 MCTrderID_;
        private Int32 APTrderID_;
        private Int32 MCOrderID_;
        private Int32 APOrderID_;

        public Int32 MCTrderID
        {
            get { return MCTrderID_; }
        }
        public Int32 APTrderID
        {
            get { return APTrderID_; }
        }

        public Int32 MCOrderID
        {
            get { return MCOrderID_; }
            set { MCOrderID_ = value; }
        }
        public Int32 APOrderID
        {
            get { return APOrderID_; }
            set { APOrderID_ = value; }
        }

        public SNewOrder SOrder;
        public Int32 Limit2MktSecs;
        public String BrokerSymbolName;
        public String BrokerSymbolKey;
        public String Acccount;

        public Boolean CancelByMC = false; // 表示本單是市價觸發，然後已經回補回去，刪單由MC來做
        public WashOrderStatus washOrderState = WashOrderStatus.None;
        public Boolean IsMCCancelRequest = false;
        public Boolean IsMcSendNewRequest = false;
        public Boolean CancelSend = false;
        /// <summary>
        /// Set by setSOrder and read through chkDisableOrderStateWithMarket.
        /// </summary>
        public Boolean isSetMarlet = false;

        /// <summary>
        /// BrokerSymbolKey is computed once, here, with the same method used for tick keys;
        /// changing BrokerSymbolName later does not update it.
        /// </summary>
        public WashOrder(Int32 mcTraderID, Int32 aptraderID, Int32 mcOrderID, Int32 aporderID, SNewOrder sorder, String SymbolName, string account)
        {
            MCTrderID_ = mcTraderID;
            APTrderID_ = aptraderID;

            MCOrderID_ = mcOrderID;
            APOrderID_ = aporderID;

            SOrder = sorder;
            BrokerSymbolName = SymbolName;
            Acccount = account;
            BrokerSymbolKey = WashMachine.GetBrokerSymbolKey(SymbolName);
        }

        /// <summary>
        /// A plain assignment; no transition between states is checked or refused.
        /// </summary>
        public void StateChange(WashOrderStatus newState)
        {
            washOrderState = newState;
        }

        /// <summary>
        /// 修改 MC訂單 時同步修改觸價單
        /// </summary>
        /// <param name="sorder"></param>
        public void setSOrder(SNewOrder sorder) {
            // If the new content is of any type other than pt0限價委託, only SOrder is replaced, and
            // the state and isSetMarlet stay as they were.
            SOrder = sorder;
            //Type of price wash : switch from market order to limit order
            if (SOrder.PType_ == OrderPType.pt0限價委託) {
                washOrderState = WashOrderStatus.Submitted;
                isSetMarlet = true;
                
                return;
            }
        }

        private delegate void DisableOrderStateChage(WashOrderStatus newState);
    }
}
