/*
 * Builds status-line snapshots for one symbol (open, high, low, close, volumes, bid and ask,
 * change) and pushes them to the datafeed's status-line listener. doStart subscribes through
 * DatafeedCenter.Guide with a quotation type chosen by MdcField2Type. Every change event goes
 * through MakeStatusLineData, which stores a StatusLineData in sl_data_ under lock(this) and calls
 * pleaseDoOne. doOne takes the pending snapshot under the same lock, lays it out as a two-row
 * object array and calls ItsStatusLineListener_StatusLine. Index quotation types derive a
 * per-update volume from successive volume values, and a move into a clearing session state can
 * resubscribe to a newly resolved symbol.
 */
using kwFendetroProxyInterop;
using System;
using MdcCSApi;
using System.Windows.Forms;
using SvcGuide;
using System.Diagnostics;

namespace DataFeed
{
    /// <summary>
    /// Adds nothing to ParameterBase; it gives status-line transactions their own parameter type,
    /// which the Parameter property casts back to.
    /// </summary>
    public class StatusLineParameter : ParameterBase
    {
        public StatusLineParameter(Fenvivia64V2 datafeed, int resolutionSize, IxteTo.DataFeeds.Resolution resolution, IxteTo.DataFeeds.Field field)
            : base(datafeed, resolutionSize, resolution, field)
        {}
    }

    public class TransactionStatusLine : TransactionBase
    {
        private SvcGuide.SubscribeProxy sub_proxy_ = null;
        /// <summary>
        /// Pending snapshot handed from MakeStatusLineData to doOne under lock(this); null means
        /// nothing to send.
        /// </summary>
        private StatusLineData sl_data_ = null;
        /// <summary>
        /// Close of the most recent non-null snapshot; only the trace line in doOne reads it.
        /// </summary>
        private double LastPrice = 0;
        /// <summary>
        /// Reference price carried across quotations. It is updated whenever a quotation has any
        /// basic field and is kept otherwise; zero means none has been seen.
        /// </summary>
        private double m_RefPrice = 0;

        /// <summary>
        /// Volume from the previous index-type snapshot, subtracted from the next one to size the
        /// latest update; it starts at 0, so the first update reports the whole volume.
        /// </summary>
        private uint uRefVol = 0;

        //for Debug;
        private FindDelay m_FindDelay;
        /// <summary>
        /// m_FindDelay2 traces doOne, while m_FindDelay traces MakeStatusLineData and
        /// _MakeStatusLineData.
        /// </summary>
        private FindDelay m_FindDelay2;

        public TransactionStatusLine(DatafeedCenter dfc, int viewId, int id, Symbol symb, StatusLineParameter parameter)
            : base(dfc, viewId, id, symb, TransactionMode.StatusLine, parameter)
        {
            m_FindDelay = new FindDelay("");
            m_FindDelay2 = new FindDelay("");
        }

        public StatusLineParameter Parameter
        {
            get { return (StatusLineParameter)m_Parameter; }
        }

        /// <summary>
        /// Ends in Working when a subscription exists or is created, and NotWork when the symbol or
        /// session is unavailable. It ends in CancelWork, after logging, when the lookup or
        /// subscribe throws; a subscribe that returns false leaves State unchanged. Any MdcField is
        /// accepted here, since it only selects the quotation type.
        /// </summary>
        protected override void doStart()
        {
            if (this.Symbol != null && DatafeedCenter.Guide.SessionReady(Symbol.Exchange.Name))
            {
                if (null != sub_proxy_)
                {
                    State = WorkState.Working;
                    return;
                }
                if (null == this.Symbol || null == this.Symbol.Exchange || !DatafeedCenter.Guide.SessionReady(Symbol.Exchange.Name))
                {
                    State = TransactionBase.WorkState.NotWork;
                    return;
                }

                string errMsg = string.Empty;
                try
                {
                    SvcGuide.MiddSymbol msymb = this.TryGetMdcInfo(true);
                    
                    //沒有分現貨/期貨
                    if (doSubscribe_(msymb))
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
                        , string.Format("CANCEL!!!! StatusLine {0} {1}"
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
        /// Reaches Done only when a subscription was present and was released without an exception.
        /// </summary>
        protected override void doStop()
        {
            if (Symbol != null && null != sub_proxy_)
            {
                if (doUnsubscribe_())
                {
                    State = WorkState.Done;
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// The pending snapshot is swapped out under the lock and formatted outside it, so
        /// MakeStatusLineData can store the next one while this call is still talking to the
        /// listener.
        /// </summary>
        protected override void doOne()
        {
            m_FindDelay2.Write("In doOne");
            try
            {
                if (State == WorkState.Working)
                {
                    StatusLineData sl_dataTemp = null;
                    lock (this)
                    {
                        sl_dataTemp = sl_data_;
                        this.sl_data_ = null;
                    }
                    if (sl_dataTemp != null)
                    {
                        //處理日期
                        DateTime DealDateTime = this.Symbol.ToUTC(sl_dataTemp.DateTime);


                        // Row 0 holds 18 bit constants and row 1 the value for each in the same
                        // column; the value columns follow the field order of ProvideStatusLine.
                        // Column 0 is the whole-day part of the OLE Automation date, because the
                        // int cast drops the time fraction. Column 1 is seconds since midnight, so
                        // 09:30:15 gives 34215.
                        object[,] bars = new object[,] { { (int)0x0001, 0x0002,     0x0004,    0x0008,    0x0010,    0x0020,    0x0040,      0x0080,     0x0100,   0x0200,           0x0400,        0x0800,     0x1000,    0x2000,    0x10000,     0x20000,         0x40000,       0x80000},
                                                                     {(int)DealDateTime.ToOADate(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null}};
                        bars[1, 1] = (int)DealDateTime.TimeOfDay.TotalSeconds;
                        bars[1, 2] = (double)sl_dataTemp.Open;
                        bars[1, 3] = (double)sl_dataTemp.High;
                        bars[1, 4] = (double)sl_dataTemp.Low;
                        bars[1, 5] = (double)sl_dataTemp.Close;
                        bars[1, 6] = (double)sl_dataTemp.TotalVolume;                
                        bars[1, 7] = (double)sl_dataTemp.Ask;
                        bars[1, 8] = (double)sl_dataTemp.Bid;
                        bars[1, 9] = (double)sl_dataTemp.Prev;
                        bars[1, 10] = (double)sl_dataTemp.OpenInterest;
                        bars[1, 11] = (double)sl_dataTemp.Last;
                        // Size columns are boxed as int and price columns as double, and the
                        // listener receives exactly these element types.
                        bars[1, 12] = (int)sl_dataTemp.AskSize;
                        bars[1, 13] = (int)sl_dataTemp.BidSize;
                        bars[1, 14] = (double)sl_dataTemp.Change;
                        bars[1, 15] = (double)sl_dataTemp.PercentChange;
                        bars[1, 16] = (int)sl_dataTemp.LastSize;
                        bars[1, 17] = DealDateTime;

                        this.m_FindDelay2.Write(sl_dataTemp.DateTime, string.Format("doOne : Time = {0}, Price = {1}, Volume = {2}",
                            sl_dataTemp.DateTime.ToString("hh:mm:ss.fff"), LastPrice, sl_dataTemp.TotalVolume));
                        m_FindDelay2.Write("doOne : ItsStatusLineListener_StatusLine()");
                        this.Parameter.Datafeed.ItsStatusLineListener_StatusLine(this.Id, bars);
                        m_FindDelay2.Write("doOne : ItsStatusLineListener_StatusLine() finish");
                    }
                }
                m_FindDelay2.EndWrite("Out doOne");
            }
            catch (Exception e)
            {
                // The snapshot already taken is dropped on failure, not put back for a later
                // doOne.
                Log.Write(e);
                m_FindDelay2.EndWrite("doOne Catch ex=" + e.Message);
            }
        }

        /// <summary>
        /// An existing proxy counts as success. A snapshot seeded from LastQuotation is marked
        /// non-realtime, while change events pass isRealtime true.
        /// </summary>
        private bool doSubscribe_(SvcGuide.MiddSymbol msymb)
        {
            if (null != sub_proxy_) return true;

            sub_proxy_ = DatafeedCenter.Guide.Subscribe(msymb, MdcField2Type(msymb.MdcField),
                                                            this.sub_proxy_Change);
            if (null != sub_proxy_)
            {
                if (sub_proxy_.CommodityItem.ExistLast)
                {
                    MakeStatusLineData(sub_proxy_.CommodityItem.LastQuotation, false);
                }
                return true;
            }
            return false;
        }

        private bool doUnsubscribe_()
        {
            try
            {
                if (null != sub_proxy_)
                {
                    // Detaching before Dispose stops the Change event from calling back into this
                    // transaction.
                    sub_proxy_.Change -= this.sub_proxy_Change;
                    sub_proxy_.Dispose();
                    sub_proxy_ = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A logged failure returns false, so doStop leaves State unchanged.
                Log.Write(ex);
            }
            return false;
        }

        /// <summary>
        /// Every change, initial or not, rebuilds and queues a snapshot. The session branch reacts
        /// only to a non-initial update whose TsState differs from the last one recorded. For
        /// example, an initial TS_CLEARBEFORE is only recorded, and a later update that repeats it
        /// does nothing.
        /// </summary>
        private void sub_proxy_Change(object sender, Mdcs_Quotation Quotation, QuotationState State)
        {
            MakeStatusLineData(Quotation, true);
            //主機傳過來的揭示價 報價
            if (Quotation.Basic._flag.IsUpdateSome(QuotColumnBasic.TsState))
            {
                if (((QuotationState.QS_INITIAL & State) != QuotationState.QS_INITIAL) &&
                        Quotation.Basic.TsState != m_tsState)
                {
                    if (Quotation.Basic.TsState == TradeSessionState.TS_CLEARBEFORE ||
                        Quotation.Basic.TsState == TradeSessionState.TS_CLEARING)
                    {
                        this.OnClearBefore();
                    }
                }
                // Recorded on every TsState update, initial ones included, so the next comparison
                // is made against the latest state.
                m_tsState = Quotation.Basic.TsState;
            }
        }
        /// <summary>
        /// Last trade-session state seen from the feed; TS_UNKNOWN until the first TsState update
        /// arrives.
        /// </summary>
        private TradeSessionState m_tsState = TradeSessionState.TS_UNKNOWN;

        /// <summary>
        /// Resubscribes only when the re-resolved symbol reports C_CLEARBEFORE and names a
        /// different MDC symbol than the current proxy; the old proxy is released through
        /// Guide.UnSubscribe. The new subscription is not seeded from LastQuotation. If subscribing
        /// throws, sub_proxy_ stays null and the transaction is set to CancelWork.
        /// </summary>
        private void OnClearBefore()
        {
            SvcGuide.MiddSymbol msymb = this.TryGetMdcInfo(true);
            if (Condition.C_CLEARBEFORE == msymb.MdcCondition && sub_proxy_.Symbol.MdcName != msymb.MdcName)
            {
                if (null != sub_proxy_)
                {
                    Log.Write(LogFlag.PublicWork, string.Format("TranStatusLine Unsubscribe Id = {0:X}, Symbol = {1}({2})",
                        this.Id, this.Symbol.Name, this.sub_proxy_.Symbol.MdcName));
                    this.DatafeedCenter.Guide.UnSubscribe(sub_proxy_);
                    this.sub_proxy_ = null;
                }
                try
                {
                    // The quotation type is computed again from the newly resolved symbol's
                    // MdcField.
                    this.sub_proxy_ = DatafeedCenter.Guide.Subscribe(msymb, MdcField2Type(msymb.MdcField), this.sub_proxy_Change);
                    Log.Write(LogFlag.PublicWork, string.Format("TranStatusLine Subscribe Id = {0:X}, Symbol = {1}({2})",
                        this.Id, this.Symbol.Name, sub_proxy_.Symbol.MdcName));
                }
                catch (Exception ex)
                {
                    Log.Write(LogFlag.PublicWork, string.Format("TranStatusLine Subscribe Fail Id = {0:X}, Symbol = {1}({2}), msg = {3}",
                        this.Id, this.Symbol.Name, msymb.MdcName, ex.Message));
                    State = WorkState.CancelWork;
                }
            }
        }

        
        private void MakeStatusLineData(Mdcs_Quotation Quotation, bool isRealtime)
        {
            try
            {
                m_FindDelay.BeginWrite("In MakeStatusLineData()");
                // Any quotation sets State to Working, whatever it was before.
                State = WorkState.Working;
                lock (this)
                {
                    // This overwrites any snapshot doOne has not taken yet. A null result also
                    // clears it, so a quotation that yields no data discards the pending one;
                    // LastPrice changes only for a non-null result.
                    this.sl_data_ = _MakeStatusLineData( Quotation, isRealtime );
                    if (sl_data_ != null) LastPrice = this.sl_data_.Close;
                }
                m_FindDelay.Write(Quotation.Deal.DateTime, string.Format("doOne : Time = {0}, Price = {1}, Volume = {2}",
                     Quotation.Deal.DateTime.ToString("hh:mm:ss.fff"), Quotation.Deal.LastPrice, Quotation.Deal.TotalVolume));
                
                m_FindDelay.Write("MakeStatusLineData: pleaseDoOne()");
                // Called after the lock is released; doOne then collects sl_data_.
                pleaseDoOne();
                m_FindDelay.EndWrite("Out MakeStatusLineData()");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private StatusLineData _MakeStatusLineData(Mdcs_Quotation Quotation, bool isRealtime)
        {
            m_FindDelay.Write("In _MakeStatusLineData()");
            // Any existing basic field refreshes the reference price, even to zero, and a zero
            // value switches prev to the open price below.
            if (Quotation.Basic._flag.Exist != 0)
            {
                m_RefPrice = Quotation.Basic.ReferencePrice;
            }

            double openInterest = 0;
            if (Quotation.Deal._flag.IsExistAll(QuotColumnDeal.OpenInterest))
            {
                openInterest = Quotation.Deal.OpenInterest;
            }

            double prev;
            // Prev falls back to the deal's open price until a nonzero reference price is known.
            if (0 == m_RefPrice)
            {
                prev = Quotation.Deal.OpenPrice;
            }
            else
            {
                prev = m_RefPrice;
            }
            
            m_FindDelay.Write("In _MakeStatusLineData1");
            DateTime dateTime;
            double last;
            uint volume;
            double prev1;
            // A false result from GetDatetimePriceVolume drops this quotation, and the caller then
            // stores null.
            if (!GetDatetimePriceVolume(ref Quotation, this.sub_proxy_.Symbol, out dateTime, out last, out volume, out prev1))
                return null ;

            // Symbols in the index category report the deal's TotalAmount as total volume instead
            // of TotalVolume.
            Int64 totalVolume = (Int64)Quotation.Deal.TotalVolume;
            if (null != Symbol && IxteTo.DataFeeds.SymbolCategory.eSC_INDEX == Symbol.Category)
                totalVolume = (Int64)Quotation.Deal.TotalAmount;

            m_FindDelay.Write("In _MakeStatusLineData2");
            // For index quotation types, open, low and prev take prev1, and high and close take
            // last. Ask, bid and their sizes are zero, and total volume is volume rather than the
            // total computed above.
            if (sub_proxy_.TypeFlag == QuotationType.QT_INDEX
                    || sub_proxy_.TypeFlag == QuotationType.QT_STOCK_INDEX)
            {
                // Per-update volume is the difference from the previous value: 1200 then 1500
                // gives a LastSize of 300, and uRefVol becomes 1500.
                uint lastVolume = volume - uRefVol;
                uRefVol = volume;
                // PercentChange is the change divided by prev1, as a fraction rather than times
                // 100: last 105 and prev1 100 give a change of 5 and 0.05. A zero prev1 yields 0
                // for both instead of dividing by zero.
                return new StatusLineData(isRealtime, dateTime, prev1, last, prev1
                                        , last, (Int64)volume, 0, 0, prev1, openInterest,
                                        0, 0, (prev1 != 0) ? last - prev1 : 0, (prev1 != 0) ? (last - prev1) / prev1 : 0, lastVolume);
            }
            else
            {
                // Other types take open, high, low, bid, ask and the two sizes from the deal and
                // measure change against prev; LastSize is the volume returned by
                // GetDatetimePriceVolume.
                return new StatusLineData(isRealtime, dateTime, Quotation.Deal.OpenPrice, Quotation.Deal.HighestPrice,
                                            Quotation.Deal.LowestPrice, last, (Int64)totalVolume, Quotation.Deal.AskPrice,
                                            Quotation.Deal.BidPrice, prev, openInterest, (Int64)Quotation.Deal.AskVolume, (Int64)Quotation.Deal.BidVolume,
                                            (prev != 0) ? last - prev : 0, (prev != 0) ? (last - prev) / prev : 0, volume );
            }
        }
        /// <summary>
        /// Lists the 18 status-line fields this transaction fills; their order matches the value
        /// columns that doOne builds.
        /// </summary>
        public static IxteTo.DataFeeds.StatusLineFields ProvideStatusLine =
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_DATE |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_TIME |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_OPEN |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_HIGH |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_LOW |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_CLOSE |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_TOTAL_VOLUME |// 總量
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_ASK |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_BID |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_PREV |//參考價
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_OPEN_INTEREST |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_LAST |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_ASK_SIZE |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_BID_SIZE |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_CHANGE |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_PERCENT_CHANGE |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_LAST_SIZE |
            IxteTo.DataFeeds.StatusLineFields.TS_STATUS_LINE_TIMESTAMP;
    }

    /// <summary>
    /// Value holder passed from MakeStatusLineData to doOne; here IsRealtime is false only for the
    /// snapshot seeded at subscribe time.
    /// </summary>
    internal class StatusLineData
    {
        public bool IsRealtime;
        public DateTime DateTime;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public Int64 TotalVolume;
        public double Ask;
        public double Bid;
        public double Prev;
        public double OpenInterest;
        public double Last;
        public Int64 AskSize;
        public Int64 BidSize;
        public double Change;
        public double PercentChange;
        public Int64 LastSize;

        public StatusLineData( bool isRealtime, DateTime dateTime, double open, double high, double low, double close, Int64 totalVolume, double ask, double bid,
                               double RefPrev, double openInterest, Int64 askSize, Int64 bidSize, double change, double percentChange, Int64 lastSize)
        {
            this.IsRealtime = isRealtime;
            this.DateTime = dateTime;
            this.Open = open;
            this.High = high;
            this.Low = low;
            this.Close = close;
            this.TotalVolume = totalVolume;
            this.Ask = ask;
            this.Bid = bid;
            this.Prev = RefPrev;
            this.OpenInterest = openInterest;
            // Last is copied from close, so the two fields always hold the same value.
            this.Last = close;
            this.AskSize = askSize;
            this.BidSize = bidSize;
            this.Change = change;
            this.PercentChange = percentChange;
            this.LastSize = lastSize;
        }

        ~StatusLineData()
        {

        }

    }
}
