/*
 * Turns market-depth quotations for one symbol into order-book rows and hands them to a DOM
 * listener. doStart subscribes to a top-five quotation feed through DatafeedCenter.Guide. Each
 * accepted change event goes to MakeDOMSData, which rebuilds the rows into the shared doms field
 * under lock(this). doOne later takes that snapshot under the same lock and passes it to the sink
 * held by DOMParameter. Only the latest snapshot is kept, so rebuilds that arrive before doOne
 * replace one another; a clearing session state can move the subscription to a newly resolved
 * symbol.
 */
using kwFendetroProxyInterop;
using System;
using MdcCSApi;

namespace DataFeed
{
    /// <summary>
    /// Bundles the listener that receives DOM rows with the request that opened the transaction;
    /// TransactionDOM reads it back through its Parameter property.
    /// </summary>
    public class DOMParameter
    {
        public ItsDOMListener pSink { get; private set; }
        public SDOMRequest DOMRequest { get; private set; }

        public DOMParameter(object psink, SDOMRequest domRequest)
        {
            // The sink arrives as object and is cast here, so a value that is not an
            // ItsDOMListener fails at construction rather than at the first UpdateDOM call; null
            // passes the cast and stays null.
            pSink = (ItsDOMListener)psink;
            DOMRequest = domRequest;
        }
        
        public override string ToString()
        {
            return string.Format("NumRows={0}", DOMRequest.NumRows);
        }
    }

    public class TransactionDOM : TransactionBase
    {
        /// <summary>
        /// Live quotation subscription; non-null means subscribed, and the start, stop and
        /// subscribe paths test it before acting.
        /// </summary>
        private SvcGuide.SubscribeProxy sub_proxy_ = null;

        /// <summary>
        /// Pending snapshot written by MakeDOMSData and taken by doOne, both under lock(this); null
        /// means nothing new to deliver.
        /// </summary>
        private SDOMRow[] doms = null;
        
        public TransactionDOM(DatafeedCenter dfc, int viewId, int id, Symbol symb, DOMParameter parameter)
            : base(dfc, viewId, id, symb, TransactionMode.DOM, parameter)
        {
        }

        public DOMParameter Parameter
        {
            get { return (DOMParameter)m_Parameter; }
        }

        /// <summary>
        /// Session not ready or no symbol gives NotWork. An existing or newly created subscription
        /// gives Working. An exception during lookup or subscribe gives CancelWork after logging. A
        /// subscribe call that returns false leaves State unchanged.
        /// </summary>
        protected override void doStart()
        {
            if (Symbol != null && DatafeedCenter.Guide.SessionReady(Symbol.Exchange.Name))
            {
                // A repeated start keeps the existing subscription instead of opening a second
                // one.
                if (null != sub_proxy_)
                {
                    State = WorkState.Working;
                    return;
                }
                string errMsg = string.Empty;
                try
                {
                    SvcGuide.MiddSymbol msymb = this.TryGetMdcInfo(true);
                    // Only symbols whose MdcField is MDC_UNKNOWN are subscribed; any other value
                    // throws, so the catch below logs it and the transaction is cancelled.
                    if (SvcGuide.DataField.MDC_UNKNOWN != msymb.MdcField)
                    {
                        throw new Exception("[C003]不支援使用虛擬商品");
                    }

                    //沒有分現貨/期貨
                    if (doDOMSubscribe_(msymb))
                    {
                        State = WorkState.Working;
                    }
                    return;
                }
                catch (Exception ex)
                {
                    errMsg = "ERR=" + ex.Message;
                }

                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork
                        , string.Format("CANCEL!!!! DOM {0} {1}"
                        , errMsg, this.ToString()));
                }
                State = WorkState.CancelWork;
            }
            else
            {
                State = WorkState.NotWork;
            }
        }

        /// <summary>
        /// Reaches Done only when a subscription existed and was released; with no subscription, or
        /// if disposal threw, State is left as it was.
        /// </summary>
        protected override void doStop()
        {
            if (Symbol != null && null != sub_proxy_)
            {
                if (doDOMUnsubscribe_())
                {
                    State = WorkState.Done;
                    return;
                }
            }
            return;
        }

        //取得無窮五筆 / 得知是現貨/期貨
        private bool doDOMSubscribe_(SvcGuide.MiddSymbol msymb)
        {
            if (null != sub_proxy_) return true;

            sub_proxy_ = DatafeedCenter.Guide.Subscribe(msymb, MdcCSApi.QuotationType.QT_TOP_5,
                                                            this.sub_proxy_Change);
            if (null != sub_proxy_)
            {
                // When the proxy already holds a quotation, rows are built from it at once, so the
                // listener gets a book without waiting for the next change event.
                if (sub_proxy_.CommodityItem.ExistLast)
                {
                    MakeDOMSData(sub_proxy_.CommodityItem.LastQuotation);
                }
                return true;
            }
            return false;
        }

        private bool doDOMUnsubscribe_()
        {
            try
            {
                if (null != sub_proxy_)
                {
                    // The handler is detached before Dispose, so the Change event no longer calls
                    // into this transaction.
                    sub_proxy_.Change -= this.sub_proxy_Change;
                    sub_proxy_.Dispose();
                    sub_proxy_ = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false, which keeps doStop from marking the
                // transaction Done.
                Log.Write(ex);
            }
            return false;
        }

        /// <summary>
        /// An initial quotation always rebuilds the book. Later ones rebuild only when a bid or ask
        /// price or volume on levels 1 to 10 changed, or the deal's total volume changed; levels 6
        /// to 10 can trigger a rebuild although _MakeDOMData reads only levels 1 to 5. The
        /// session-state check runs after either path, and exceptions are logged rather than
        /// propagated.
        /// </summary>
        private void sub_proxy_Change(object sender, Mdcs_Quotation Quotation, QuotationState State)
        {
            try
            {
                if ((QuotationState.QS_INITIAL & State) == QuotationState.QS_INITIAL)
                {
                    MakeDOMSData(Quotation);
                }
                else
                {
                    //主機傳過來的底盤報價
                    if (Quotation.Depth._flag.IsUpdateSome(QuotColumnDepth.BidPrice1 | QuotColumnDepth.BidVolume1 | QuotColumnDepth.AskPrice1 | QuotColumnDepth.AskVolume1
                                                            | QuotColumnDepth.BidPrice2 | QuotColumnDepth.BidVolume2 | QuotColumnDepth.AskPrice2 | QuotColumnDepth.AskVolume2
                                                            | QuotColumnDepth.BidPrice3 | QuotColumnDepth.BidVolume3 | QuotColumnDepth.AskPrice3 | QuotColumnDepth.AskVolume3
                                                            | QuotColumnDepth.BidPrice4 | QuotColumnDepth.BidVolume4 | QuotColumnDepth.AskPrice4 | QuotColumnDepth.AskVolume4
                                                            | QuotColumnDepth.BidPrice5 | QuotColumnDepth.BidVolume5 | QuotColumnDepth.AskPrice5 | QuotColumnDepth.AskVolume5
                                                            | QuotColumnDepth.BidPrice6 | QuotColumnDepth.BidVolume6 | QuotColumnDepth.AskPrice6 | QuotColumnDepth.AskVolume6
                                                            | QuotColumnDepth.BidPrice7 | QuotColumnDepth.BidVolume7 | QuotColumnDepth.AskPrice7 | QuotColumnDepth.AskVolume7
                                                            | QuotColumnDepth.BidPrice8 | QuotColumnDepth.BidVolume8 | QuotColumnDepth.AskPrice8 | QuotColumnDepth.AskVolume8
                                                            | QuotColumnDepth.BidPrice9 | QuotColumnDepth.BidVolume9 | QuotColumnDepth.AskPrice9 | QuotColumnDepth.AskVolume9
                                                            | QuotColumnDepth.BidPrice10 | QuotColumnDepth.BidVolume10 | QuotColumnDepth.AskPrice10 | QuotColumnDepth.AskVolume10))
                    {
                        MakeDOMSData(Quotation);
                    }
                    else if (Quotation.Deal._flag.IsUpdateSome(QuotColumnDeal.TotalVolume))
                    {
                        MakeDOMSData(Quotation);
                    }
                }
                //Clear Before
                if (Quotation.Basic._flag.IsUpdateSome(QuotColumnBasic.TsState))
                {
                    // Either clearing state hands off to OnClearBefore, which may move the
                    // subscription to a different symbol.
                    if (Quotation.Basic.TsState == TradeSessionState.TS_CLEARBEFORE ||
                        Quotation.Basic.TsState == TradeSessionState.TS_CLEARING)
                    {
                        OnClearBefore();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogFlag.PublicWork, string.Format("sub_proxy_Change error, msg = {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Resubscribes only when the re-resolved symbol reports C_CLEARBEFORE and names a
        /// different MDC symbol than the current proxy. The old proxy is released through
        /// Guide.UnSubscribe, and the new one is not seeded from LastQuotation, so rows resume with
        /// its first change event. If Subscribe throws, the failure is logged, sub_proxy_ stays
        /// null and State is not changed.
        /// </summary>
        private void OnClearBefore()
        {
            SvcGuide.MiddSymbol msymb = this.TryGetMdcInfo(true);
            if (Condition.C_CLEARBEFORE == msymb.MdcCondition && sub_proxy_.Symbol.MdcName != msymb.MdcName)
            {
                if (null != sub_proxy_)
                {
                    Log.Write(LogFlag.PublicWork, string.Format("TranDOM Unsubscribe Id = {0:X}, Symbol = {1}({2})",
                        this.Id, this.Symbol.Name, this.sub_proxy_.Symbol.MdcName));
                    this.DatafeedCenter.Guide.UnSubscribe(sub_proxy_);
                    sub_proxy_ = null;
                }
                try
                {
                    sub_proxy_ = DatafeedCenter.Guide.Subscribe(msymb, MdcCSApi.QuotationType.QT_TOP_5, this.sub_proxy_Change);
                    Log.Write(LogFlag.PublicWork, string.Format("TranDOM Subscribe Id = {0:X}, Symbol = {1}({2})",
                        this.Id, this.Symbol.Name, this.sub_proxy_.Symbol.MdcName));
                }
                catch (Exception ex)
                {
                    Log.Write(LogFlag.PublicWork, string.Format("TranDOM Subscribe Fail Id = {0:X}, Symbol = {1}({2}), msg = {3}",
                        this.Id, this.Symbol.Name, msymb.MdcName, ex.Message));
                }
            }
        }

        private void MakeDOMSData(Mdcs_Quotation Quotation)
        {
            try
            {
                // Any incoming quotation marks the transaction Working, whatever state it was in,
                // so doOne will deliver the result.
                State = WorkState.Working;

                lock (this)
                {
                    // A new snapshot replaces any that doOne has not yet taken; a null result also
                    // clears the pending one.
                    doms = _MakeDOMData( Quotation );
                }
                pleaseDoOne();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Levels are checked from 5 down to 1, and the first level with any of its four fields
        /// present sizes the array, so its length equals the deepest such level; later checks only
        /// fill their own slot. For example, with levels 1 to 3 present, the level-3 check creates
        /// three rows and slots 2, 1 and 0 are filled. If level 5 is present but level 4 is not,
        /// slot 3 keeps default values. Returns null when no level exists, or on any exception.
        /// </summary>
        private static SDOMRow[] _MakeDOMData(Mdcs_Quotation Quotation)
        {
            try
            {
                // 倒數五檔有值，回傳五檔
                SDOMRow[] aryDOMRow = null;
                // One depth timestamp serves as both bid and ask time on every row.
                DateTime time = Quotation.Depth.DateTime;
                if (Quotation.Depth._flag.IsExistSome(
                    QuotColumnDepth.BidPrice5 | QuotColumnDepth.BidVolume5
                    | QuotColumnDepth.AskPrice5 | QuotColumnDepth.AskVolume5))
                {
                    if (null == aryDOMRow)
                    {
                        aryDOMRow = new SDOMRow[5];
                    }
                    // Fields are set directly on array slots, which depends on SDOMRow being a
                    // value type whose slots start as default rows.
                    aryDOMRow[4].Bid = Quotation.Depth.BidPrice5;
                    aryDOMRow[4].BidSize = (float)Quotation.Depth.BidVolume5;
                    aryDOMRow[4].BidTime = time;
                    aryDOMRow[4].Ask = Quotation.Depth.AskPrice5;
                    aryDOMRow[4].AskSize = (float)Quotation.Depth.AskVolume5;
                    aryDOMRow[4].AskTime = time;
                }

                // 倒數四檔有值，回傳四檔
                if (Quotation.Depth._flag.IsExistSome(
                    QuotColumnDepth.BidPrice4 | QuotColumnDepth.BidVolume4
                    | QuotColumnDepth.AskPrice4 | QuotColumnDepth.AskVolume4))
                {
                    if (null == aryDOMRow)
                    {
                        aryDOMRow = new SDOMRow[4];
                    }
                    aryDOMRow[3].Bid = Quotation.Depth.BidPrice4;
                    aryDOMRow[3].BidSize = (float)Quotation.Depth.BidVolume4;
                    aryDOMRow[3].BidTime = time;
                    aryDOMRow[3].Ask = Quotation.Depth.AskPrice4;
                    aryDOMRow[3].AskSize = (float)Quotation.Depth.AskVolume4;
                    aryDOMRow[3].AskTime = time;
                }

                // 倒數三檔有值，回傳三檔
                if (Quotation.Depth._flag.IsExistSome(
                    QuotColumnDepth.BidPrice3 | QuotColumnDepth.BidVolume3
                    | QuotColumnDepth.AskPrice3 | QuotColumnDepth.AskVolume3))
                {
                    if (null == aryDOMRow)
                    {
                        aryDOMRow = new SDOMRow[3];
                    }
                    aryDOMRow[2].Bid = Quotation.Depth.BidPrice3;
                    aryDOMRow[2].BidSize = (float)Quotation.Depth.BidVolume3;
                    aryDOMRow[2].BidTime = time;
                    aryDOMRow[2].Ask = Quotation.Depth.AskPrice3;
                    aryDOMRow[2].AskSize = (float)Quotation.Depth.AskVolume3;
                    aryDOMRow[2].AskTime = time;
                }

                // 倒數二檔有值，回傳二檔
                if (Quotation.Depth._flag.IsExistSome(
                    QuotColumnDepth.BidPrice2 | QuotColumnDepth.BidVolume2
                    | QuotColumnDepth.AskPrice2 | QuotColumnDepth.AskVolume2))
                {
                    if (null == aryDOMRow)
                    {
                        aryDOMRow = new SDOMRow[2];
                    }
                    aryDOMRow[1].Bid = Quotation.Depth.BidPrice2;
                    aryDOMRow[1].BidSize = (float)Quotation.Depth.BidVolume2;
                    aryDOMRow[1].BidTime = time;
                    aryDOMRow[1].Ask = Quotation.Depth.AskPrice2;
                    aryDOMRow[1].AskSize = (float)Quotation.Depth.AskVolume2;
                    aryDOMRow[1].AskTime = time;
                }

                // 單檔有值，回傳單檔
                if (Quotation.Depth._flag.IsExistSome(
                    QuotColumnDepth.BidPrice1 | QuotColumnDepth.BidVolume1
                    | QuotColumnDepth.AskPrice1 | QuotColumnDepth.AskVolume1))
                {
                    if (null == aryDOMRow)
                    {
                        aryDOMRow = new SDOMRow[1];
                    }
                    aryDOMRow[0].Bid = Quotation.Depth.BidPrice1;
                    aryDOMRow[0].BidSize = (float)Quotation.Depth.BidVolume1;
                    aryDOMRow[0].BidTime = time;
                    aryDOMRow[0].Ask = Quotation.Depth.AskPrice1;
                    aryDOMRow[0].AskSize = (float)Quotation.Depth.AskVolume1;
                    aryDOMRow[0].AskTime = time;
                }


                if (null != aryDOMRow)
                {
                    IxteTo.DataFeeds.E_DOMFlag Flags = IxteTo.DataFeeds.E_DOMFlag.eDOM_Bid |
                                                          IxteTo.DataFeeds.E_DOMFlag.eDOM_Ask |
                                                          IxteTo.DataFeeds.E_DOMFlag.eDOM_BestBidAsk |
                                                          IxteTo.DataFeeds.E_DOMFlag.eDOM_MarketMaker;
                    for (int i = 0; i < aryDOMRow.Length; ++i)
                    {
                        aryDOMRow[i].Id = i;
                        // Every row carries the level-1 prices as best bid and best ask, including
                        // rows whose own level was absent.
                        aryDOMRow[i].BestBid = Quotation.Depth.BidPrice1;
                        aryDOMRow[i].BestAsk = Quotation.Depth.AskPrice1;
                        // Last-trade values and their two flags are added only when both LastPrice
                        // and TotalVolume exist; the size comes from Deal.Volume, not TotalVolume.
                        if (Quotation.Deal._flag.IsExistAll(QuotColumnDeal.LastPrice | QuotColumnDeal.TotalVolume))
                        {
                            aryDOMRow[i].Last = Quotation.Deal.LastPrice;
                            aryDOMRow[i].LastSize = (float)Quotation.Deal.Volume;
                            aryDOMRow[i].Flags = (int)Flags | (int)IxteTo.DataFeeds.E_DOMFlag.eDOM_LastTrade | (int)IxteTo.DataFeeds.E_DOMFlag.eDOM_LastTradeSize;
                        }
                        else
                        {
                            aryDOMRow[i].Flags = (int)Flags;
                        }
                    }
                    return aryDOMRow;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return null;
        }

        /// <summary>
        /// Delivers only in the Working state. UpdateDOM runs while lock(this) is held, so
        /// MakeDOMSData waits for the sink to return before it stores a newer snapshot. Clearing
        /// doms afterwards keeps the same rows from being sent twice.
        /// </summary>
        protected override void doOne()
        {
            if (this.State == TransactionBase.WorkState.Working)
            {
                lock (this)
                {
                    if (null != doms)
                    {
                        Parameter.pSink.UpdateDOM(Id, doms);
                        doms = null;
                    }
                }
            }
        }
    }
}
