/*
 * Runs one chart data job for a symbol. In history mode it sends a single request to the market
 * data guide, converts the reply (ticks, candlesticks or depth quotes) into packed tick or bar
 * arrays, and passes them to the datafeed listener, followed by a sentence-ending event. In
 * realtime mode it asks for the latest bar window, subscribes to live quotations, and arms a
 * one-shot timer that later sends the completion event. Every incoming record goes through
 * PushTick_ or PushBar_, which fill a cyclic tick queue or a candlestick list and set
 * chart_changed; the cdt2/cdb2 converters drain those buffers, and doOne sends what has built up.
 * While a realtime backfill request is outstanding, live ticks are parked in chart_datas_queue_
 * and replayed after its response or error, so they land after the backfill.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using IxteTo.DataFeeds;

namespace DataFeed
{
    public class TransactionCharts : TransactionBase
    {
        /// <summary>
        /// Two separate timing loggers. m_FindDelay follows the live quotation path in
        /// sub_proxy_Change and PushTick_, and m_FindDelay2 follows the packing path in doOne, so
        /// the two threads' steps are not mixed in one log.
        /// </summary>
        public FindDelay m_FindDelay, m_FindDelay2 = null;
        /// <summary>
        /// One-shot timer armed or re-armed by setCompleteWork; its callback sends
        /// TS_SUPPLIER_SENTENCE_ENDING for this transaction. doStop disposes it, and it stays null
        /// in history mode and when setCompleteWork returns early.
        /// </summary>
        private System.Threading.Timer tmComplete;
        #region private fields
        /// <summary>
        /// Proxy of the latest history or backfill request. doStart and ReloadQuotation replace it,
        /// its Response and Error events lead to chart_Response and chart_Error, and in realtime
        /// mode doStop detaches both events and disposes it.
        /// </summary>
        private SvcGuide.RequestProxy chart_;
        /// <summary>
        /// Resolved market data symbol for the request. Its McCate decides whether tick volume is
        /// taken from Amount (index category), and its MdcField decides whether history volumes are
        /// zeroed. OnClearBefore may switch it to a newly resolved symbol.
        /// </summary>
        private SvcGuide.MiddSymbol ChartSymb_;
        /// <summary>
        /// Dirty flag shared by the push, close and response paths. doOne only packs and sends data
        /// while it is true, and clears it after a successful send.
        /// </summary>
        private bool chart_changed;
        /// <summary>
        /// Data field of the resolved symbol. In history mode it picks the request branch in
        /// doStart, and in both modes it tells GetDatetimePriceVolume which value to read from
        /// depth records.
        /// </summary>
        private SvcGuide.DataField field_;
        /// <summary>
        /// Live quotation subscription. While it is non-null doStart does not subscribe again, and
        /// its TypeFlag picks the trade, depth or extra branch in sub_proxy_Change.
        /// </summary>
        private SvcGuide.SubscribeProxy sub_proxy_;
        /// <summary>
        /// Non-null only while a realtime backfill request is pending. PushTick_ calls with
        /// realtime=true append here instead of updating the chart, and the response or error
        /// handler swaps it to null and replays its contents.
        /// </summary>
        private List<TickData> chart_datas_queue_;
        /// <summary>
        /// Cyclic queue of pending TickData for tick resolution; cdt2STick2s drains it completely
        /// on each call.
        /// </summary>
        private SvcGuide.CycleQueue chart_datas__tick_;
        /// <summary>
        /// Capacity of the tick queue, reused as the batch size when history replies are converted
        /// piece by piece.
        /// </summary>
        private int chart_datas__tick_count_;
        /// <summary>
        /// Working candlestick list for minute and day resolution. It is locked on the list object
        /// itself, and after each conversion at most the still-open last bar remains in it.
        /// </summary>
        private List<CandlestickData> chart_datas__bar_;
        /// <summary>
        /// Last trading session state seen on the subscription; sub_proxy_Change compares against
        /// it to notice session transitions.
        /// </summary>
        private MdcCSApi.TradeSessionState tsState = MdcCSApi.TradeSessionState.eTsNone;
        /// <summary>
        /// Timestamp of the latest live quote handled; MinValue means none yet. ReloadQuotation
        /// uses it as its request start, and OnClearBefore resets it.
        /// </summary>
        DateTime lastQuotationTime = DateTime.MinValue;
        #endregion

        /// <summary>
        /// Passes TransactionMode.Charts to the base and prepares empty buffers; no request is sent
        /// until doStart runs.
        /// </summary>
        public TransactionCharts(DatafeedCenter dfc, int viewId, int id, Symbol symb, ChartsParameter parameter)
            : base(dfc, viewId, id, symb, TransactionMode.Charts, parameter)
        {
            // 1024 * 20 = 20480 entries. History conversion pushes at most this many ticks before
            // draining, so each batch fits in the queue before cdt2STick2s empties it.
            this.chart_datas__tick_count_ = 1024 * 20;
            this.chart_datas__tick_ = new SvcGuide.CycleQueue(this.chart_datas__tick_count_);
            this.chart_datas__bar_ = new List<CandlestickData>();
            m_FindDelay = new FindDelay("");
            m_FindDelay2 = new FindDelay("");
        }

        /// <summary>
        /// Casts the base m_Parameter; the constructor always passes a ChartsParameter, so the cast
        /// holds for objects built here.
        /// </summary>
        public ChartsParameter Parameter { get { return (ChartsParameter)this.m_Parameter; } }

        /// <summary>
        /// Starts the job according to Parameter.Mode and leaves State as WorkRequest (reply
        /// pending), Working (subscribed only), Done (nothing to fetch), CancelWork (request
        /// failed) or NotWork. Every path that returns early sets its own state; a null symbol or
        /// exchange, a mode not handled by the switch, or an exception caught by the outer handler
        /// reaches the final line and ends as NotWork.
        /// </summary>
        protected override void doStart()
        {
            try
            {
                if (this.Symbol != null && this.Symbol.Exchange != null)
                {
                    if (!this.DatafeedCenter.Guide.SessionReady(this.Symbol.Exchange.Name))
                    {
                        this.State = WorkState.NotWork;
                        Log.Write(LogFlag.PublicWork, string.Format("CANCEL!!!! Can't find Exchange({0})"
                            , this.Symbol.Exchange.Name));
                    }

                    // Only history and realtime modes are handled; any other mode skips both
                    // blocks and ends as NotWork.
                    RequestMode mode = this.Parameter.Mode;
                    switch (mode)
                    {
                        case RequestMode.eRM_History:
                            {
                                string sError = string.Empty;

                                // The do/while(false) runs its body once. Success paths return
                                // from inside the try, so control only reaches the cancel logging
                                // below when an exception was caught and its text stored in
                                // sError.
                                do
                                {
                                    try
                                    {
                                        // Resolves the symbol for history use; an exception here,
                                        // for example from an unknown symbol, leads to the cancel
                                        // path.
                                        SvcGuide.MiddSymbol ChartSymb = TryGetMdcInfo(true, true, Parameter.Mode);
                                        this.ChartSymb_ = ChartSymb;
                                        this.field_ = ChartSymb.MdcField;

                                        DateTime start = this.Parameter.Start, finish = this.Parameter.Finish;
                                        // Start and finish are narrowed by reference to fit the
                                        // symbol before any branch uses them.
                                        this.Symbol.AdjustStartFinish(ref start, ref finish);

                                        MdcCSApi.Condition condition = ChartSymb.MdcCondition;

                                        // Three request shapes: scalar fields and the enum's zero
                                        // value ask for MdcNameForHistory with the symbol's own
                                        // condition, OHLC asks for candlesticks by MdcName in
                                        // ascending time order, and depth levels ask for level
                                        // data over a clamped window. A field listed in none of
                                        // these sends no request, and State then only changes if
                                        // chart_ already held a proxy.
                                        switch (this.field_)
                                        {
                                            case default(SvcGuide.DataField):
                                            case SvcGuide.DataField.AVERAGE:
                                            case SvcGuide.DataField.CHANGE:
                                            case SvcGuide.DataField.CHANGE_RATE:
                                            case SvcGuide.DataField.HIGH:
                                            case SvcGuide.DataField.LAST:
                                            case SvcGuide.DataField.LOW:
                                            case SvcGuide.DataField.OPEN:
                                            case SvcGuide.DataField.VOLUME:
                                            {
                                                // Dock mode follows the guide's IsTWMinute setting
                                                // (eDmTw when set, eDmUtc otherwise); the same
                                                // choice is made in PushTick_ and PushBar_ so bar
                                                // times line up.
                                                this.chart_ = DatafeedCenter.Guide.Request(
                                                    ChartSymb.MdcExch
                                                    , ChartSymb.MdcNameForHistory
                                                    , MdcDataType(ChartSymb, Parameter.Resolution)
                                                    , DatafeedCenter.Guide.Params.IsTWMinute
                                                        ? MdcCSApi.DockMode.eDmTw
                                                        : MdcCSApi.DockMode.eDmUtc
                                                    , false
                                                    , start
                                                    , finish
                                                    , 1
                                                    , condition
                                                    , new SvcGuide.RequestProxy.ResponseEvent(this.chart_Response)
                                                    , new SvcGuide.RequestProxy.ErrorEvent(this.chart_Error)
                                                );
                                                break;
                                            }
                                            // dataType = Bar
                                            case SvcGuide.DataField.OHLC:
                                            {
                                                // For OHLC the condition is fixed to eCdKeepTmAscd
                                                // rather than taken from the symbol.
                                                this.chart_ = DatafeedCenter.Guide.Request(
                                                    ChartSymb.MdcExch
                                                    , ChartSymb.MdcName
                                                    , MdcDataType(ChartSymb, Parameter.Resolution)
                                                    , DatafeedCenter.Guide.Params.IsTWMinute
                                                        ? MdcCSApi.DockMode.eDmTw
                                                        : MdcCSApi.DockMode.eDmUtc
                                                    , false
                                                    , start
                                                    , finish
                                                    , 1
                                                    , MdcCSApi.Condition.eCdKeepTmAscd
                                                    , new SvcGuide.RequestProxy.ResponseEvent(this.chart_Response)
                                                    , new SvcGuide.RequestProxy.ErrorEvent(this.chart_Error)
                                                );
                                                break;
                                            }
                                            case SvcGuide.DataField.BEST_BID1:
                                            case SvcGuide.DataField.BEST_BID2:
                                            case SvcGuide.DataField.BEST_BID3:
                                            case SvcGuide.DataField.BEST_BID4:
                                            case SvcGuide.DataField.BEST_BID5:
                                            case SvcGuide.DataField.BEST_ASK1:
                                            case SvcGuide.DataField.BEST_ASK2:
                                            case SvcGuide.DataField.BEST_ASK3:
                                            case SvcGuide.DataField.BEST_ASK4:
                                            case SvcGuide.DataField.BEST_ASK5:
                                            {
                                                // Depth history is limited in length: minute
                                                // resolution starts no earlier than 30 days before
                                                // now and day resolution no earlier than 2 days
                                                // before now, each then moved into a trading
                                                // session. For example, a minute request starting 90
                                                // days ago becomes now minus 30 days, adjusted by
                                                // AdjustInSession. Tick resolution is not limited
                                                // here.
                                                switch (this.Parameter.Resolution)
                                                {
                                                    case Resolution.eR_MINUTE:
                                                        if (start < DateTime.Now - new TimeSpan(30, 0, 0, 0))
                                                        {
                                                            start = DateTime.Now - new TimeSpan(30, 0, 0, 0);
                                                            Sessions.StateEnum state;
                                                            start = this.Symbol.AdjustInSession(this.Parameter.Resolution, start, out state);
                                                        }
                                                        break;
                                                    case Resolution.eR_DAY:
                                                        if (start < DateTime.Now - new TimeSpan(2, 0, 0, 0))
                                                        {
                                                            start = DateTime.Now - new TimeSpan(2, 0, 0, 0);
                                                            Sessions.StateEnum state;
                                                            start = this.Symbol.AdjustInSession(this.Parameter.Resolution, start, out state);
                                                        }
                                                        break;
                                                }

                                                // After limiting, a window that is empty or reversed
                                                // is marked with MinValue so the check below ends
                                                // the job without a request.
                                                if (finish <= start)
                                                {
                                                    start = DateTime.MinValue;
                                                }

                                                // MinValue start means nothing to fetch. The
                                                // consumer gets a sentence-ending event at once and
                                                // the job is Done; sError is still empty here, so
                                                // the PASS log line carries no error text.
                                                if (start == DateTime.MinValue)
                                                {
                                                    if (Log.IsLog(LogFlag.PublicWork))
                                                    {
                                                        Log.Write(LogFlag.PublicWork, string.Format("PASS!!!! History {0} {1}", sError, this.ToString()));
                                                    }

                                                    this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id, kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_SENTENCE_ENDING, null);
                                                    this.State = WorkState.Done;
                                                    return;
                                                }

                                                // Depth levels always use UTC docking, whatever
                                                // IsTWMinute says, and the data type comes from
                                                // toDataTypeFoDepth.
                                                this.chart_ = DatafeedCenter.Guide.Request(
                                                    ChartSymb.MdcExch
                                                    , ChartSymb.MdcName
                                                    , toDataTypeFoDepth(this.field_)
                                                    , MdcCSApi.DockMode.eDmUtc
                                                    , false
                                                    , start
                                                    , finish
                                                    , 1
                                                    , condition
                                                    , new SvcGuide.RequestProxy.ResponseEvent(this.chart_Response)
                                                    , new SvcGuide.RequestProxy.ErrorEvent(this.chart_Error)
                                                );
                                                break;
                                            }
                                        }

                                        // WorkRequest is set only when the guide returned a proxy;
                                        // chart_Response__History later moves the state to Working
                                        // and then Done.
                                        if (this.chart_ != null)
                                        {
                                            this.State = WorkState.WorkRequest;
                                        }

                                        return;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Keeps only the exception text so the cancel log below
                                        // can show why the request failed.
                                        sError = "ERR=" + ex.Message;
                                    }
                                }
                                while (false);

                                if (Log.IsLog(LogFlag.PublicWork))
                                {
                                    Log.Write(LogFlag.PublicWork, string.Format("CANCEL!!!! History {0} {1}", sError, this.ToString()));
                                }

                                // The sentence-ending event tells the consumer no data will come,
                                // so it stops waiting before the job is marked CancelWork.
                                this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id, kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_SENTENCE_ENDING, null);

                                this.State = WorkState.CancelWork;

                                return;
                            }
                        case RequestMode.eRM_RealTime:
                            {
                                // The completion timer is armed before any request, so it is
                                // scheduled even if the request or the subscription below throws.
                                this.setCompleteWork();

                                string sError = string.Empty;

                                do
                                {
                                    try
                                    {
                                        // Request for last candlestick or last deal.
                                        switch (this.Parameter.Resolution)
                                        {
                                            case Resolution.eR_MINUTE:
                                            case Resolution.eR_DAY:
                                            {
                                                SvcGuide.MiddSymbol ChartSymb = TryGetMdcInfo(true, true, RequestMode.eRM_RealTime);
                                                this.ChartSymb_ = ChartSymb;

                                                // Backfill window: minute resolution uses Start to
                                                // Start+5 minutes, day resolution uses midnight of
                                                // Start's date to the next midnight. For example,
                                                // Start 09:03:20 gives 09:03:20–09:08:20 for minutes
                                                // and 00:00 of that day to 00:00 of the next for
                                                // days.
                                                DateTime reqStartTime = Parameter.Start;
                                                DateTime reqEndTime = reqStartTime.AddMinutes(5);
                                                if (this.Parameter.Resolution == Resolution.eR_DAY)
                                                {
                                                    reqStartTime = Parameter.Start.Date;
                                                    reqEndTime = reqStartTime.AddDays(1);
                                                }
                                                Log.Write(string.Format("[TranChart] doStart(realtime) : Request {0}[{1}], time[{2} - {3}]"
                                                    , ChartSymb.MdcNameForHistory, MdcDataType(ChartSymb, Parameter.Resolution), reqStartTime, reqEndTime));

                                                // Uses the default condition, not the symbol's, and
                                                // the same dock-mode choice as history requests.
                                                this.chart_ = DatafeedCenter.Guide.Request(
                                                    ChartSymb.MdcExch
                                                    , ChartSymb.MdcNameForHistory
                                                    , MdcDataType(ChartSymb, Parameter.Resolution)
                                                    , DatafeedCenter.Guide.Params.IsTWMinute
                                                        ? MdcCSApi.DockMode.eDmTw
                                                        : MdcCSApi.DockMode.eDmUtc
                                                    , false
                                                    , reqStartTime
                                                    , reqEndTime
                                                    , 1
                                                    , default(MdcCSApi.Condition)
                                                    , new SvcGuide.RequestProxy.ResponseEvent(this.chart_Response)
                                                    , new SvcGuide.RequestProxy.ErrorEvent(this.chart_Error)
                                                );
                                                // The parking queue is created only when the
                                                // backfill was actually sent, so live ticks arriving
                                                // before its reply are held back and replayed after
                                                // it.
                                                if (this.chart_ != null)
                                                {
                                                    this.State = WorkState.WorkRequest;
                                                    this.chart_datas_queue_ = new List<TickData>();
                                                }
                                                break;
                                            }
                                        }
                                        // Subscribe for realtime
                                        if (this.sub_proxy_ == null)
                                        {
                                            // Resolves the symbol again for realtime use; field_
                                            // is set here and then chosen by the realtime path in
                                            // PushTick_ and GetDatetimePriceVolume.
                                            SvcGuide.MiddSymbol ChartSymb = TryGetMdcInfo(true, true, RequestMode.eRM_RealTime);
                                            this.ChartSymb_ = ChartSymb;

                                            this.field_ = ChartSymb.MdcField;
                                            // MdcField2Type turns the field into the subscription
                                            // type flags that sub_proxy_Change later tests against
                                            // MdcTypeTrade, MdcTypeTen and the extra variants.
                                            this.sub_proxy_ = DatafeedCenter.Guide.Subscribe(
                                                ChartSymb
                                                , MdcField2Type(this.field_)
                                                , new SvcGuide.SubscribeProxy.ChangeEvent(this.sub_proxy_Change)
                                            );
                                            if (this.sub_proxy_ != null)
                                            {
                                                // A pending backfill keeps State at WorkRequest; the
                                                // reply handler moves it to Working. Without a
                                                // backfill the job is Working at once.
                                                if (this.State != WorkState.WorkRequest)
                                                {
                                                    this.State = WorkState.Working;
                                                }
                                            }
                                        }

                                        return;
                                    }
                                    catch (Exception ex)
                                    {
                                        sError = "ERR=" + ex.Message;
                                    }
                                }
                                while (false);

                                if (Log.IsLog(LogFlag.PublicWork))
                                {
                                    Log.Write(LogFlag.PublicWork, string.Format("CANCEL!!!! Realtime {0} {1}", sError, this.ToString()));
                                }

                                // A realtime failure sends no sentence-ending event here; the
                                // event comes only from the completion timer armed earlier.
                                this.State = WorkState.CancelWork;

                                return;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the inner single-pass blocks are logged and the job ends as
                // NotWork.
                Log.Write(ex);
            }
            this.State = WorkState.NotWork;
        }

        /// <summary>
        /// Maps BEST_ASK1..5 and BEST_BID1..5 to the matching level data types; level 1 maps to the
        /// unnumbered eAsk and eBid. Any other field yields eBase, though doStart only calls this
        /// for the ten depth fields.
        /// </summary>
        private MdcCSApi.DataType toDataTypeFoDepth(SvcGuide.DataField field)
        {
            switch (field)
            {
                case SvcGuide.DataField.BEST_ASK1:
                    return MdcCSApi.DataType.eAsk;
                case SvcGuide.DataField.BEST_ASK2:
                    return MdcCSApi.DataType.eAsk2;
                case SvcGuide.DataField.BEST_ASK3:
                    return MdcCSApi.DataType.eAsk3;
                case SvcGuide.DataField.BEST_ASK4:
                    return MdcCSApi.DataType.eAsk4;
                case SvcGuide.DataField.BEST_ASK5:
                    return MdcCSApi.DataType.eAsk5;
                case SvcGuide.DataField.BEST_BID1:
                    return MdcCSApi.DataType.eBid;
                case SvcGuide.DataField.BEST_BID2:
                    return MdcCSApi.DataType.eBid2;
                case SvcGuide.DataField.BEST_BID3:
                    return MdcCSApi.DataType.eBid3;
                case SvcGuide.DataField.BEST_BID4:
                    return MdcCSApi.DataType.eBid4;
                case SvcGuide.DataField.BEST_BID5:
                    return MdcCSApi.DataType.eBid5;
                default:
                    return MdcCSApi.DataType.eBase;
            }
        }

        /// <summary>
        /// History mode only marks the job Done. Realtime mode releases both proxies: each field is
        /// copied to a local and set to null first, its events are detached so later callbacks no
        /// longer reach this object, and it is then disposed. The completion timer is disposed in
        /// every case.
        /// </summary>
        protected override void doStop()
        {
            if (this.Symbol != null)
            {
                RequestMode mode = this.Parameter.Mode;
                switch (mode)
                {
                    case RequestMode.eRM_History:
                        this.State = WorkState.Done;
                        break;
                    case RequestMode.eRM_RealTime:
                        {
                            SvcGuide.RequestProxy proxy = this.chart_;
                            this.chart_ = null;
                            if (proxy != null)
                            {
                                try
                                {
                                    proxy.Response -= new SvcGuide.RequestProxy.ResponseEvent(this.chart_Response);
                                    proxy.Error -= new SvcGuide.RequestProxy.ErrorEvent(this.chart_Error);
                                    proxy.Dispose();
                                }
                                catch (Exception ex)
                                {
                                    // A failing Dispose is only logged, so the subscription below
                                    // is still released and State still becomes Done.
                                    Log.Write(ex, "proxy.Dispose()");
                                }
                            }

                            SvcGuide.SubscribeProxy proxy2 = this.sub_proxy_;
                            this.sub_proxy_ = null;
                            // The guard also covers a start where the subscription was never
                            // created, for example tick resolution after a failed resolve.
                            if (proxy2 != null)
                            {
                                try
                                {
                                    proxy2.Change -= new SvcGuide.SubscribeProxy.ChangeEvent(sub_proxy_Change);
                                    proxy2.Dispose();
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(ex, "proxy2.Dispose()");
                                }
                            }

                            this.State = WorkState.Done;

                            break;
                        }
                }
            }

            // The null-conditional covers history mode and the case where setCompleteWork returned
            // before creating the timer.
            tmComplete?.Dispose();
        }

        /// <summary>
        /// Called by the base when pleaseDoOne asks for work. In realtime mode with pending changes
        /// it drains the buffer for the current resolution into a packed array, sends it as
        /// TS_SUPPLIER_EVENT_APPEND, then always sends TS_SUPPLIER_EVENT_UPDATE. Holding lock(this)
        /// keeps it from interleaving with chart_Response, chart_Error and the completion callback,
        /// which take the same lock.
        /// </summary>
        protected override void doOne()
        {
            this.m_FindDelay2.BeginWrite("In doOne()");
            lock (this)
            {
                try
                {
                    RequestMode mode = this.Parameter.Mode;
                    // History data is never sent from here; chart_Response__History sends it
                    // directly, so this method acts only for realtime jobs.
                    if (mode == RequestMode.eRM_RealTime && this.chart_changed)
                    {
                        byte[] buffer = null;
                        switch (this.Parameter.Resolution)
                        {
                            case Resolution.eR_TICK:
                                // Each live tick is sent as a complete bar, so every stick carries
                                // both the open and close flags plus the realtime and MKS time
                                // flags; the tick's own PriceInDepth flags are ORed in by
                                // cdt2STick2s.
                                STick2[] sticks =
                                    this.cdt2STick2s(this.Symbol
                                        , BarStatus.eBS_BAR_OPEN
                                            | BarStatus.eBS_BAR_CLOSE
                                            | BarStatus.eBS_REAL_TIME_DATA
                                            | BarStatus.eBS_BAR_TIME_WITH_MKS
                                    )
                                ;
                                // Writes the drained count and each tick's time, price and volume
                                // to the m_FindDelay2 log.
                                if (this.m_FindDelay2.m_strLogPath != "")
                                {
                                    m_FindDelay2.Write(string.Format("st2s.Length = {0}", sticks.Length));

                                    foreach (STick2 s in sticks)
                                    {
                                        m_FindDelay2.Write(s.AsDateTime, string.Format("Time = {0}, Price = {1}, Volume = {2}"
                                            , s.AsDateTime.ToString("hh:mm:ss.fff"), s.Price, s.Volume));
                                    }
                                }

                                if (sticks != null)
                                {
                                    if (Log.IsLog(LogFlag.DetailWork))
                                    {
                                        for (int i = 0; i < sticks.Length; ++i)
                                        {
                                            Log.Write(LogFlag.DetailWork, string.Format("Realtime tick View={0:X} [{1}] {2}"
                                                , this.View.Id, i + 1, S2LogString(Symbol, sticks[i])));
                                        }
                                    }
                                    // Packs the array into the byte buffer handed to the listener;
                                    // the local is then dropped.
                                    buffer = BarsPack.Bars2Bytes(sticks, 0, -1);
                                    sticks = null;
                                }

                                break;
                            case Resolution.eR_MINUTE:
                                // Only the realtime flag is added; the open and close flags come
                                // from each bar's own Status as kept by PushTick_, PushBar_ and
                                // CloseBar_.
                                SBar2[] bars =
                                    this.cdb2SBar2s(this.Symbol
                                        , BarStatus.eBS_REAL_TIME_DATA
                                    )
                                ;

                                if (bars != null)
                                {
                                    if (Log.IsLog(LogFlag.DetailWork))
                                    {
                                        for (int i = 0; i < bars.Length; ++i)
                                        {
                                            Log.Write(LogFlag.DetailWork, string.Format("Realtime minute View={0:X} [{1}] {2}"
                                                , this.View.Id, i + 1, S2LogString(Symbol, bars[i])));
                                        }
                                    }
                                    buffer = BarsPack.Bars2Bytes(bars, 0, -1);
                                    bars = null;
                                }
                                break;
                            case Resolution.eR_DAY:
                                // Day resolution uses the extended struct, which also carries open
                                // interest.
                                SBarEx2[] barexs =
                                    this.cdb2SBarEx2s(this.Symbol
                                        , BarStatus.eBS_REAL_TIME_DATA
                                    )
                                ;
                                if (barexs!=null)
                                {
                                    if (Log.IsLog(LogFlag.DetailWork))
                                    {
                                        for (int i = 0; i < barexs.Length; ++i)
                                        {
                                            Log.Write(LogFlag.DetailWork, string.Format("Realtime View={0:X} [{1}] {2}"
                                                , this.View.Id, i + 1, S2LogString(Symbol, barexs[i])));
                                        }
                                    }
                                    buffer = BarsPack.Bars2Bytes(barexs, 0, -1);
                                    barexs = null;
                                }
                                break;
                        }

                        // Append is sent only when a buffer was built, which needs the drained
                        // buffer to be non-empty.
                        if (buffer != null)
                        {
                            this.m_FindDelay2.Write("doOne : ItsSupplierListener2_OnEvent()");
                            this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id
                                , kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_EVENT_APPEND
                                , buffer
                            );
                            this.m_FindDelay2.Write("doOne : ItsSupplierListener2_OnEvent() Finish");
                            buffer = null;
                        }

                        this.m_FindDelay2.Write("doOne : ItsSupplierListener2_OnEvent(TS_SUPPLIER_EVENT_UPDATE)");
                        // The update event is sent even with no appended data, for example after
                        // CloseBar_ changed only the status of a bar already sent.
                        this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id
                            , kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_EVENT_UPDATE
                            , null
                        );
                        this.m_FindDelay2.Write("doOne : ItsSupplierListener2_OnEvent(TS_SUPPLIER_EVENT_UPDATE) finish");
                        
                        // Cleared only after both events succeed; an exception skips this line, so
                        // the flag stays set and a later doOne runs again.
                        this.chart_changed = false;
                    }
                }
                catch (Exception ex)
                {
                    // LastMessage of the timing log shows the last step reached before the
                    // failure.
                    Log.Write(ex, this.m_FindDelay2.LastMessage);
                }
            }
            m_FindDelay2.EndWrite("Out doOne()");
        }

        /// <summary>
        /// History jobs always report true; realtime jobs defer to the base rule.
        /// </summary>
        protected override bool RealtimeWork
        {
            get
            {
                if (this.Parameter.Mode == RequestMode.eRM_History)
                    return true;

                return base.RealtimeWork;
            }
        }

        /// <summary>
        /// Schedules the job's completion event. A Finish at least one month ahead skips scheduling
        /// altogether. Otherwise a random 300–899 second offset (Random.Next excludes the upper
        /// bound) is drawn and a one-shot timer is armed at a time derived from Start, Finish and
        /// the next session open, so many charts do not all complete at the same moment.
        /// </summary>
        protected void setCompleteWork()
        {
            var end = this.Parameter.Finish;
            if (end >= DateTime.Now.AddMonths(1))
                return;

            // 取隨機時間 - 避免同時發出大量要求
            var random = new Random();
            var waitSec = random.Next(300, 900);

            // Both times are compared in the symbol's local time: nextOpen follows Finish, and the
            // current UTC time is converted with ToLocal.
            var nextOpen = this.Symbol.Sessions.GetNextOpenTime(Parameter.Finish);
            var now = DateTime.UtcNow;
            var nowLocal = this.Symbol.ToLocal(now);

            TimeSpan waitTime;
            // Wait rules in order: if Start lies more than waitSec ahead, fire waitSec before
            // Start; if Finish is itself the next open, fire at that open; if the next open minus
            // waitSec is still ahead, fire then; else fire waitSec from now. Example with
            // waitSec=600 and local now 08:00: Start 08:30 gives 08:20−08:00 = 20 minutes; Start
            // already past and next open 08:45 gives 08:35−08:00 = 35 minutes.
            if (Parameter.Start > nowLocal.AddSeconds(waitSec))
                waitTime = Parameter.Start.AddSeconds(-waitSec) - nowLocal;
            else if (nextOpen == this.Parameter.Finish)
                waitTime = nextOpen - nowLocal;
            else if (nextOpen.AddSeconds(-waitSec) > nowLocal)
                waitTime = nextOpen.AddSeconds(-waitSec) - nowLocal;
            else
                waitTime = new TimeSpan(0, 0, waitSec);

            try
            {
                // Log formatting and time conversion sit in a try with an empty catch, so a
                // logging failure cannot stop the timer from being armed.
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork,
                              string.Format(
                                  "[TranChart] Estimate Complete Session... Symbol:{0} at {1:yyyy/M/d HH:mm:ss} (TW: {2:yyyy/M/d HH:mm:ss}), Next Session Open on {3:yyyy/M/d HH:mm:ss} (TW: {4:yyyy/M/d HH:mm:ss})",
                                  this.Symbol.Name, nowLocal + waitTime,
                                  this.Symbol.ToUTC(nowLocal + waitTime).AddHours(8), nextOpen,
                                  this.Symbol.ToUTC(nextOpen).AddHours(8)));
                }
            }
            catch (Exception)
            {
            }

            // The callback takes lock(this) so the completion event cannot interleave with doOne
            // or a history reply marking the job Done; a failing listener call is logged with the
            // view and job ids.
            var callback = new System.Threading.TimerCallback(status =>
            {
                try
                {
                    lock (this) // Avoid to conflict with Done
                    {
                        Log.Write(LogFlag.PublicWork,
                                  string.Format("[TranChart] COMPLETE Id = {0:X}-{1:X}, Symbol = {2}({3})",
                                                this.View.Id, Id, this.Symbol.Name, this.sub_proxy_?.Symbol.MdcName));
                        Parameter.Datafeed.ItsSupplierListener2_OnEvent(Id,
                                                                        kwFendetroProxyInterop.tagSupplierEvent
                                                                            .TS_SUPPLIER_SENTENCE_ENDING, null);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogFlag.PublicWork,
                            string.Format(
                                "[TranChart] ItsSupplierListener2_OnEvent fail COMPLETE Id = {0:X}-{1:X}, Symbol = {2}({3}), msg = {4}",
                                this.View.Id, Id, this.Symbol.Name, this.sub_proxy_?.Symbol.MdcName, ex.Message));
                }
            });
            // The first call creates the timer and later calls move its due time; a period of -1
            // ms disables repeats, so the event fires once per arming.
            lock (this)
            {
                if (this.tmComplete == null)
                {
                    try
                    {
                        // The state object passed to the timer is not read by the callback.
                        this.tmComplete = new Timer(callback, true, waitTime, TimeSpan.FromMilliseconds(-1));
                    }
                    catch (Exception ex)
                    {
                        // Creation failures are logged with the computed wait so a bad schedule
                        // can be traced; no retry follows.
                        Log.Write(LogFlag.PublicWork, string.Format("setCompleteWork fail dtComplete {0}  tmComplete {1}, msg = {2}", waitTime, this.tmComplete, ex.Message));
                    }
                }
                else
                {
                    try
                    {
                        this.tmComplete.Change(waitTime, TimeSpan.FromMilliseconds(-1));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogFlag.PublicWork, string.Format("setCompleteWork fail dtComplete {0}  tmComplete {1}, msg = {2}", waitTime, this.tmComplete, ex.Message));
                    }
                }
            }
        }

        #region Event of chart_
        /// <summary>
        /// Request replies arrive on the proxy's thread; the lock serializes them with doOne and
        /// the error handler, and the mode decides whether the data is sent at once (history) or
        /// merged into the live chart (realtime).
        /// </summary>
        private void chart_Response(
            object sender
            , MdcCSApi.RequestArgument Argument
            , MdcCSApi.HistoryResponse Response)
        {
            lock (this)
            {
                if (this.Parameter.Mode == RequestMode.eRM_RealTime)
                {
                    chart_Response__Realtime(
                        sender, Argument, Response.RespDataType, (List<object>)Response.Datas);
                }
                else
                {
                    chart_Response__History(
                        sender, Argument, Response.RespDataType, (List<object>)Response.Datas);
                }
            }
        }

        /// <summary>
        /// Converts one history reply and sends it. State becomes Working on entry; the reply is
        /// packed per response type and resolution and appended once; then, after the try and even
        /// when it fails or is empty, a sentence-ending event is sent and the job is Done.
        /// </summary>
        private void chart_Response__History(
            object sender
            , MdcCSApi.RequestArgument Argument
            , MdcCSApi.ResponseDataType RespDataType
            , System.Collections.Generic.List<object> Datas)
        {
            try
            {
                this.State = WorkState.Working;

                byte[] buffer = null;

                // An empty reply only logs; buffer stays null, so nothing is appended but the
                // sentence-ending event below still goes out.
                if (Datas.Count == 0)
                {
                    if (Log.IsLog(LogFlag.PublicWork))
                    {
                        Log.Write(LogFlag.PublicWork, string.Format("[TranChart] History Response Count=0 {0}"
                            , this.ToString()));
                    }
                }
                else
                {
                    switch (RespDataType)
                    {
                        case MdcCSApi.ResponseDataType.eTickData:
                            {
                                STick2[] sticks = new STick2[Datas.Count];
                                int sticksLen = 0;
                                // Ticks are converted in batches of chart_datas__tick_count_: each
                                // batch is pushed into the cyclic queue and drained into sticks
                                // before the next. For example, 50000 ticks run as 0–20479,
                                // 20480–40959 and 40960–49999, three drains in all.
                                for (int i = 0; i < Datas.Count;)
                                {
                                    for (int j = i; j < Datas.Count && j < i + this.chart_datas__tick_count_; ++j)
                                    {
                                        MdcCSApi.Mdcs_Tick tick = (MdcCSApi.Mdcs_Tick)Datas[j];
                                        // Index-category symbols take tick volume from Amount
                                        // instead of Volume.
                                        uint volume = (uint)tick.Volume;
                                        if (this.ChartSymb_ != null
                                            && this.ChartSymb_.McCate == (int)SymbolCategory.eSC_INDEX)
                                        {
                                            volume = (uint)tick.Amount;
                                        }

                                        // This check runs after the index substitution, so for
                                        // these fields volume ends at zero whatever the category.
                                        if (this.ChartSymb_ != null)
                                        {
                                            //將Index的tick volume設為0
                                            if (this.ChartSymb_.MdcField == SvcGuide.DataField.AVERAGE
                                                || this.ChartSymb_.MdcField == SvcGuide.DataField.CHANGE
                                                || this.ChartSymb_.MdcField == SvcGuide.DataField.CHANGE_RATE
                                                || this.ChartSymb_.MdcField == SvcGuide.DataField.HIGH
                                                || this.ChartSymb_.MdcField == SvcGuide.DataField.LAST
                                                || this.ChartSymb_.MdcField == SvcGuide.DataField.LOW
                                                || this.ChartSymb_.MdcField == SvcGuide.DataField.OPEN
                                                || this.ChartSymb_.MdcField == SvcGuide.DataField.VOLUME)
                                            {
                                                volume = 0;
                                            }
                                        }

                                        // realtime=false sends the tick straight into the buffers,
                                        // never into the parking queue.
                                        this.PushTick_(new TickData(
                                            tick.DateTime
                                            , tick.Price
                                            , volume
                                            , (uint)tick.Amount
                                            , PriceInDepth2BarStatus(tick.PriceInDepth)
                                        ), false);
                                    }

                                    STick2[] s_sticks =
                                        this.cdt2STick2s(
                                            this.Symbol
                                            , BarStatus.eBS_BAR_OPEN
                                                | BarStatus.eBS_BAR_CLOSE
                                                | BarStatus.eBS_HISTORICAL_DATA
                                                | BarStatus.eBS_BAR_TIME_WITH_MKS
                                        );

                                    if (s_sticks != null)
                                    {
                                        // sticks is sized to the reply count; ticks dropped as
                                        // outside a session make sticksLen smaller, and the resize
                                        // below trims the unused tail.
                                        s_sticks.CopyTo(sticks, sticksLen);
                                        sticksLen += s_sticks.Length;
                                    }

                                    i += this.chart_datas__tick_count_;
                                } // for
                                Array.Resize<STick2>(ref sticks, sticksLen);

                                if (Log.IsLog(LogFlag.PublicWork))
                                {
                                    Log.Write(LogFlag.PublicWork, string.Format("[TranChart] History Response 轉換st2s格式 Tick Count={0} {1}"
                                        , sticks.Length, this.ToString()));
                                }

                                if (Log.IsLog(LogFlag.DetailWork))
                                {
                                    for (int i = 0; i < sticks.Length; ++i)
                                    {
                                        Log.Write(LogFlag.DetailWork
                                            , string.Format("[TranChart] History View={0:X} [{1}] {2}"
                                                , this.View.Id, i + 1, S2LogString(Symbol, sticks[i])));
                                    }
                                }

                                buffer = BarsPack.Bars2Bytes(sticks, 0, -1);

                            }// case MdcCSApi.ResponseDataType.eTickData:

                            break;
                        case MdcCSApi.ResponseDataType.eCandlestickData:
                            {
                                // Each candlestick passes through PushBar_, which merges bars that
                                // dock to the same time.
                                for (int j = 0; j < Datas.Count; ++j)
                                {
                                    MdcCSApi.Mdcs_Candlestick tick = (MdcCSApi.Mdcs_Candlestick)Datas[j];
                                    //將Index的tick volume設為0
                                    if (this.ChartSymb_ != null)
                                    {
                                        if (this.ChartSymb_.MdcField == SvcGuide.DataField.AVERAGE
                                            || this.ChartSymb_.MdcField == SvcGuide.DataField.CHANGE
                                            || this.ChartSymb_.MdcField == SvcGuide.DataField.CHANGE_RATE
                                            || this.ChartSymb_.MdcField == SvcGuide.DataField.HIGH
                                            || this.ChartSymb_.MdcField == SvcGuide.DataField.LAST
                                            || this.ChartSymb_.MdcField == SvcGuide.DataField.LOW
                                            || this.ChartSymb_.MdcField == SvcGuide.DataField.OPEN
                                            || this.ChartSymb_.MdcField == SvcGuide.DataField.VOLUME)
                                        {
                                            // Zeroes every volume bucket of the bar, so the bar's
                                            // total volume computed later is also zero.
                                            tick.TotalVolume = 0;
                                            tick.UnchangedVolume = 0;
                                            tick.UpVolume = 0;
                                            tick.DownVolume = 0;
                                        }
                                    }

                                    this.PushBar_(new CandlestickData(tick));
                                } // end for
                                // Marking the last bar closed makes the converter below clear the
                                // whole list, so no history bar is left behind for later calls.
                                this.CloseBar_();

                                // Only minute and day resolutions produce bars; for any other
                                // resolution buffer stays null and nothing is appended.
                                switch (this.Parameter.Resolution)
                                {
                                    // ======================================================================================================
                                    case Resolution.eR_MINUTE:
                                        {
                                            SBar2[] bars =
                                                this.cdb2SBar2s(
                                                    this.Symbol
                                                    , BarStatus.eBS_BAR_OPEN
                                                        | BarStatus.eBS_BAR_CLOSE
                                                        | BarStatus.eBS_HISTORICAL_DATA
                                                );

                                            // A null result means the bar list was empty, for
                                            // example when every candlestick fell outside a
                                            // session.
                                            if (bars == null)
                                            {
                                                if (Log.IsLog(LogFlag.PublicWork))
                                                {
                                                    Log.Write(LogFlag.PublicWork, string.Format("[TranChart] History Response Bar 轉換sb2s失敗 Count=0 {0}"
                                                        , this.ToString()));
                                                }
                                            }
                                            else
                                            {
                                                if (Log.IsLog(LogFlag.PublicWork))
                                                {
                                                    Log.Write(LogFlag.PublicWork,
                                                        string.Format("[TranChart] History Response Bar 轉換sb2s格式 Count={0} {1}"
                                                            , bars.Length, this.ToString()));
                                                }

                                                if (Log.IsLog(LogFlag.DetailWork))
                                                {
                                                    for (int i = 0; i < bars.Length; ++i)
                                                    {
                                                        Log.Write(LogFlag.DetailWork, string.Format("[TranChart] History View={0:X} [{1}] {2}", this.View.Id, i + 1, S2LogString(Symbol, bars[i])));
                                                    }
                                                }
                                                buffer = BarsPack.Bars2Bytes(bars, 0, -1);
                                            }

                                            break;
                                        }

                                    case Resolution.eR_DAY:
                                        {
                                            SBarEx2[] barexs =
                                                this.cdb2SBarEx2s(this.Symbol
                                                    , BarStatus.eBS_BAR_OPEN
                                                        | BarStatus.eBS_BAR_CLOSE
                                                        | BarStatus.eBS_HISTORICAL_DATA
                                            );

                                            if (barexs == null)
                                            {
                                                if (Log.IsLog(LogFlag.PublicWork))
                                                {
                                                    Log.Write(LogFlag.PublicWork, string.Format("[TranChart] History Response Bar Count=0 {0}"
                                                        , this.ToString()));
                                                }
                                            }
                                            else
                                            {
                                                if (Log.IsLog(LogFlag.PublicWork))
                                                {
                                                    Log.Write(LogFlag.PublicWork, string.Format("History Response Bar Count={0} {1}"
                                                        , barexs.Length, this.ToString()));
                                                }

                                                if (Log.IsLog(LogFlag.DetailWork))
                                                {
                                                    for (int i = 0; i < barexs.Length; ++i)
                                                    {
                                                        Log.Write(LogFlag.DetailWork, string.Format("History View={0:X} [{1}] {2}"
                                                            , this.View.Id, i + 1, S2LogString(Symbol, barexs[i])));
                                                    }
                                                }
                                                buffer = BarsPack.Bars2Bytes(barexs, 0, -1);
                                            }

                                            break;
                                        }
                                }//end switch

                            }// case MdcCSApi.ResponseDataType.eCandlestickData

                            break;
                        case MdcCSApi.ResponseDataType.eBase:
                        case MdcCSApi.ResponseDataType.eTenDepth:
                        case MdcCSApi.ResponseDataType.eDeep:
                        case MdcCSApi.ResponseDataType.eTenDepthMbp:
                        case MdcCSApi.ResponseDataType.eDeepMbp:
                        case MdcCSApi.ResponseDataType.ePriceLine:
                        case MdcCSApi.ResponseDataType.eMarketDepth:
                        case MdcCSApi.ResponseDataType.ePriceLineTAIFEX:
                        case MdcCSApi.ResponseDataType.eRequestRightsLimit:
                        case MdcCSApi.ResponseDataType.ePxLvPxUpDown:
                        case MdcCSApi.ResponseDataType.eTotal:
                            {
                                // Depth replies are reduced to one price and volume per record;
                                // the output array matching the resolution is sized to the reply
                                // count as an upper bound.
                                System.DateTime dateTime;
                                double price;
                                uint volume;
                                STick2[] sticks = null;
                                int sticksLen = 0;
                                SBar2[] bars = null;
                                int barsLen = 0;
                                SBarEx2[] barsEx = null;
                                int barsExLen = 0;

                                switch (this.Parameter.Resolution)
                                {
                                    case Resolution.eR_TICK:
                                        sticks = new STick2[Datas.Count];
                                        break;
                                    case Resolution.eR_MINUTE:
                                        bars = new SBar2[Datas.Count];
                                        break;
                                    case Resolution.eR_DAY:
                                        barsEx = new SBarEx2[Datas.Count];
                                        break;
                                }

                                // Same batching as the tick case, so the tick queue is drained
                                // before it reaches its capacity.
                                for (int i = 0; i < Datas.Count; i += this.chart_datas__tick_count_)
                                {
                                    for (int j = i; j < Datas.Count && j < i + this.chart_datas__tick_count_; ++j)
                                    {
                                        MdcCSApi.Mdcs_Depth d = (MdcCSApi.Mdcs_Depth)Datas[j];
                                        // GetDatetimePriceVolume reads the value chosen by field_;
                                        // a false result skips the record.
                                        if (GetDatetimePriceVolume(ref d
                                                , this.field_
                                                , out dateTime
                                                , out price
                                                , out volume))
                                        {
                                            this.PushTick_(new TickData(
                                                dateTime
                                                , price
                                                , volume
                                                , 0
                                                , BarStatus.eBS_BAR_TRADE_BETWEEN_ASK_BID
                                            ), false);
                                        }
                                    } // for

                                    // 最後一次Push才要平Bar
                                    if ((i + this.chart_datas__tick_count_) > Datas.Count)
                                    {
                                        // For example, with 50000 records the batch starting at
                                        // 40960 ends past the count, so only that last batch
                                        // closes the open bar.
                                        this.CloseBar_();
                                    }

                                    switch (this.Parameter.Resolution)
                                    {
                                        case Resolution.eR_TICK:
                                            {
                                                // Tick resolution drains the queue after every batch
                                                // and appends the sticks after those already
                                                // collected.
                                                STick2[] s_sticks = this.cdt2STick2s(
                                                    this.Symbol
                                                    , BarStatus.eBS_BAR_OPEN
                                                        | BarStatus.eBS_BAR_CLOSE
                                                        | BarStatus.eBS_HISTORICAL_DATA
                                                        | BarStatus.eBS_BAR_TIME_WITH_MKS
                                                );
                                                if (s_sticks != null)
                                                {
                                                    s_sticks.CopyTo(sticks, sticksLen);
                                                    sticksLen += s_sticks.Length;
                                                }
                                                break;
                                            }
                                        case Resolution.eR_MINUTE:
                                            {
                                                {
                                                    // Minute resolution converts after every batch. The
                                                    // unclosed last bar stays in the list and is emitted
                                                    // again by the next conversion, so when the previous
                                                    // batch's last bar has the same date as this batch's
                                                    // first, barsLen steps back one and the new copy
                                                    // overwrites it.
                                                    SBar2[] s_bars = this.cdb2SBar2s(
                                                        this.Symbol
                                                        , BarStatus.eBS_BAR_OPEN
                                                            | BarStatus.eBS_BAR_CLOSE
                                                            | BarStatus.eBS_HISTORICAL_DATA);
                                                    // A null result means no bars in this batch; the
                                                    // break ends this case, and the batch adds nothing.
                                                    if (s_bars == null) break;

                                                    if (barsLen != 0)
                                                    {
                                                        if (bars[barsLen - 1].AsDateTime.Date == s_bars[0].AsDateTime.Date)
                                                        {
                                                            --barsLen;
                                                        }
                                                    }

                                                    s_bars.CopyTo(bars, barsLen);
                                                    barsLen += s_bars.Length;
                                                }
                                                break;
                                            }
                                        case Resolution.eR_DAY:
                                            {
                                                #region Arrange barsExLen

                                                // Same overwrite rule as the minute branch, applied
                                                // to the extended bars.
                                                SBarEx2[] s_barsEx = this.cdb2SBarEx2s(
                                                    this.Symbol
                                                    , BarStatus.eBS_BAR_OPEN
                                                        | BarStatus.eBS_BAR_CLOSE
                                                        | BarStatus.eBS_HISTORICAL_DATA);
                                                if (s_barsEx == null) break;

                                                if (barsExLen != 0)
                                                {
                                                    if (barsEx[barsExLen - 1].AsDateTime.Date == s_barsEx[0].AsDateTime.Date)
                                                    {
                                                        --barsExLen;
                                                    }
                                                }
                                                s_barsEx.CopyTo(barsEx, barsExLen);
                                                barsExLen += s_barsEx.Length;

                                                #endregion

                                                break;
                                            }
                                    } // end switch
                                } // end for

                                // The arrays were sized to the reply count; each is trimmed to the
                                // length actually filled before packing.
                                switch (this.Parameter.Resolution)
                                {
                                    // ======================================================================================================
                                    case Resolution.eR_TICK:
                                        {
                                            Array.Resize<STick2>(ref sticks, sticksLen);
                                            if (Log.IsLog(LogFlag.PublicWork))
                                            {
                                                Log.Write(LogFlag.PublicWork,
                                                    string.Format("History Response Tick Count={0} {1}"
                                                    , sticks.Length, this.ToString()));
                                            }

                                            if (Log.IsLog(LogFlag.DetailWork))
                                            {
                                                for (int i = 0; i < sticks.Length; ++i)
                                                {
                                                    Log.Write(LogFlag.DetailWork, string.Format("History View={0:X} [{1}] {2}", this.View.Id, i + 1, S2LogString(Symbol, sticks[i])));
                                                }
                                            }
                                            buffer = BarsPack.Bars2Bytes(sticks, 0, -1);
                                            break;
                                        }
                                    // ======================================================================================================
                                    case Resolution.eR_MINUTE:
                                        {
                                            Array.Resize<SBar2>(ref bars, barsLen);

                                            if (Log.IsLog(LogFlag.PublicWork))
                                            {
                                                Log.Write(LogFlag.PublicWork,
                                                    string.Format("[TranChart] History Response Bar(Depth) Count={0} {1}"
                                                        , bars.Length, this.ToString()));

                                            }

                                            if (Log.IsLog(LogFlag.DetailWork))
                                            {
                                                for (int i = 0; i < bars.Length; ++i)
                                                {
                                                    Log.Write(LogFlag.DetailWork, string.Format("[TranChart] History(Depth) View={0:X} [{1}] {2}", this.View.Id, i + 1, S2LogString(Symbol, bars[i])));
                                                }
                                            }
                                            buffer = BarsPack.Bars2Bytes(bars, 0, -1);
                                            break;
                                        }
                                    case Resolution.eR_DAY:
                                        {
                                            Array.Resize<SBarEx2>(ref barsEx, barsExLen);
                                            if (Log.IsLog(LogFlag.PublicWork))
                                            {
                                                Log.Write(LogFlag.PublicWork, string.Format("[TranChart] History Response Bar(Depth) Count={0} {1}"
                                                    , barsEx.Length, this.ToString()));
                                            }

                                            if (Log.IsLog(LogFlag.DetailWork))
                                            {
                                                for (int i = 0; i < barsEx.Length; ++i)
                                                {
                                                    Log.Write(LogFlag.DetailWork, string.Format("History View={0:X} [{1}] {2}"
                                                        , this.View.Id, i + 1, S2LogString(Symbol, barsEx[i])));
                                                }
                                            }
                                            buffer = BarsPack.Bars2Bytes(barsEx, 0, -1);
                                            break;
                                        }
                                }
                            }
                            break;
                    }
                }

                // A single append carries the whole reply.
                if (buffer != null)
                {
                    this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id
                        , kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_EVENT_APPEND
                        , buffer
                    );
                    buffer = null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            // Sent even after an exception or an empty reply, so the consumer always learns that
            // the history request has ended.
            this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id
                , kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_SENTENCE_ENDING
                , null
            );

            this.State = WorkState.Done;
        }

        /// <summary>
        /// Merges a realtime backfill reply into the live buffers with realtime=false, so it is
        /// applied directly rather than parked. Afterwards the job is Working, parked live ticks
        /// are replayed in arrival order, and doOne is asked to send the result. Parse failures are
        /// logged and the replay still runs.
        /// </summary>
        private void chart_Response__Realtime(
            object sender
            , MdcCSApi.RequestArgument Argument
            , MdcCSApi.ResponseDataType RespDataType
            , System.Collections.Generic.List<object> Datas)
        {
            try
            {
                if (Datas.Count > 0)
                {
                    switch (RespDataType)
                    {
                        case MdcCSApi.ResponseDataType.eTickData:
                            {
                                for (int i = 0; i < Datas.Count; ++i)
                                {
                                    MdcCSApi.Mdcs_Tick tick = (MdcCSApi.Mdcs_Tick)Datas[i];

                                    // As in history, index-category symbols use Amount as volume;
                                    // no field-based zeroing is done for realtime data.
                                    uint volume = (uint)tick.Volume;
                                    if (this.ChartSymb_ != null
                                        && this.ChartSymb_.McCate == (int)SymbolCategory.eSC_INDEX)
                                    {
                                        volume = (uint)tick.Amount;
                                    }

                                    this.PushTick_(new TickData(
                                        tick.DateTime
                                        , tick.Price
                                        , volume
                                        , (uint)tick.Amount
                                        , PriceInDepth2BarStatus(tick.PriceInDepth)
                                    ), false);
                                }
                            }
                            break;
                        case MdcCSApi.ResponseDataType.eCandlestickData:
                            {
                                for (int i = 0; i < Datas.Count; ++i)
                                {
                                    MdcCSApi.Mdcs_Candlestick bar = (MdcCSApi.Mdcs_Candlestick)Datas[i];
                                    this.PushBar_(new CandlestickData(bar));
                                }
                            }
                            break;
                        case MdcCSApi.ResponseDataType.eBase:
                        case MdcCSApi.ResponseDataType.eTenDepth:
                        case MdcCSApi.ResponseDataType.eDeep:
                        case MdcCSApi.ResponseDataType.eTenDepthMbp:
                        case MdcCSApi.ResponseDataType.eDeepMbp:
                        case MdcCSApi.ResponseDataType.ePriceLine:
                        case MdcCSApi.ResponseDataType.eMarketDepth:
                        case MdcCSApi.ResponseDataType.ePriceLineTAIFEX:
                        case MdcCSApi.ResponseDataType.eRequestRightsLimit:
                        case MdcCSApi.ResponseDataType.ePxLvPxUpDown:
                        case MdcCSApi.ResponseDataType.eTotal:
                            {
                                for (int i = 0; i < Datas.Count; ++i)
                                {
                                    System.DateTime dateTime;
                                    double price;
                                    uint volume;
                                    MdcCSApi.Mdcs_Depth s = (MdcCSApi.Mdcs_Depth)Datas[i];

                                    if (GetDatetimePriceVolume(ref s
                                            , this.field_
                                            , out dateTime
                                            , out price
                                            , out volume))
                                    {
                                        this.PushTick_(new TickData(
                                            dateTime
                                            , price
                                            , volume
                                            , 0
                                            , BarStatus.eBS_BAR_TRADE_BETWEEN_ASK_BID
                                        ), false);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }


            this.State = WorkState.Working;

            if (this.chart_datas_queue_ != null)
            {
                // The field is set to null before replaying, so ticks arriving from now on are
                // applied directly rather than parked.
                List<TickData> cdq = this.chart_datas_queue_;
                this.chart_datas_queue_ = null;
                foreach (TickData cd in cdq)
                {
                    this.PushTick_(cd, false);
                }
            }
            // The flag is forced on so doOne sends at least an update event after the backfill.
            this.chart_changed = true;
            if (this.chart_changed)
            {
                this.pleaseDoOne();
            }
        }

        /// <summary>
        /// Request errors are serialized with replies by the same lock and dispatched by mode.
        /// </summary>
        private void chart_Error(object sender, MdcCSApi.RequestArgument Argument, int error_code, string error_message)
        {
            lock (this)
            {
                if (this.Parameter.Mode == RequestMode.eRM_RealTime)
                {
                    chart_Error__Realtime(sender, Argument, error_code, error_message);
                }
                else
                {
                    chart_Error__History(sender, Argument, error_code, error_message);
                }
            }
        }

        /// <summary>
        /// A failed history request is logged and the consumer gets the sentence-ending event;
        /// State is left unchanged here.
        /// </summary>
        private void chart_Error__History(object sender, MdcCSApi.RequestArgument Argument, int error_code, string error_message)
        {
            if (Log.IsLog(LogFlag.PublicWork))
            {
                Log.Write(LogFlag.PublicWork, string.Format("CANCEL!!!! History ErrCode={0} ErrMsg={1} {2}"
                    , error_code, error_message, this.ToString()));
            }
            this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id
                , kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_SENTENCE_ENDING, null);
        }

        /// <summary>
        /// A failed backfill does not stop the realtime job: it goes on as Working, replays parked
        /// ticks and asks doOne to send them, just as a successful reply would.
        /// </summary>
        private void chart_Error__Realtime(object sender, MdcCSApi.RequestArgument Argument, int error_code, string error_message)
        {
            if (Log.IsLog(LogFlag.PublicWork))
            {
                Log.Write(LogFlag.PublicWork, string.Format("PASS INITIAL!!!! Realtime ErrCode={0} ErrMsg={1} {2}"
                    , error_code, error_message, this.ToString()));
            }
            this.State = WorkState.Working;

            if (this.chart_datas_queue_ != null)
            {
                List<TickData> cdq = this.chart_datas_queue_;
                this.chart_datas_queue_ = null;
                foreach (TickData td in cdq)
                {

                    this.PushTick_(td, false);
                }
            }
            this.chart_changed = true;
            if (this.chart_changed)
            {
                this.pleaseDoOne();
            }
        }
        #endregion

        #region Event of sub_proxy_

        /// <summary>
        /// Handles live quotation updates without taking lock(this). Session-state changes are
        /// tracked first, and a move into the before-open or completed state may switch the
        /// subscription. Then, when the depth bit is set in the update state, one tick is built
        /// from the part of the quote matching the subscription type and pushed with realtime=true,
        /// so it is parked while a backfill is pending.
        /// </summary>
        private void sub_proxy_Change(
            object sender
            , MdcCSApi.Mdcs_Quotation Quotation
            , MdcCSApi.QuotationState State)
        {
            m_FindDelay.BeginWrite("In sub_proxy_Change()");

            // Waiting notifications carry no data and return at once, before the timing log is
            // closed.
            if (State == MdcCSApi.QuotationState.eMdQsWaited)
                return;

            // Enters session tracking either for a basic snapshot (Basic bit set) or when the
            // basic part reports a trading-state update.
            if (((int)State & (int)MdcCSApi.QuotationState.eMdQsBasic) == (int)MdcCSApi.QuotationState.eMdQsBasic
                || Quotation.Basic._flag.IsUpdateSome(MdcCSApi.QuotColumnBasic.eMdQcbState))            
            {

                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("Trading state change Commodity= {0}, State= {1}->{2}"
                        , Quotation.Commodity, this.tsState, Quotation.Basic.TsState));
                }

                // Only an incremental update that really changes the state can start a clear; the
                // initial basic snapshot just records the state. For example, a move from trading
                // to eTsCompleted calls OnClearBefore, while a snapshot already showing
                // eTsCompleted does not.
                if (((int)State & (int)MdcCSApi.QuotationState.eMdQsBasic) != (int)MdcCSApi.QuotationState.eMdQsBasic
                    && this.tsState != Quotation.Basic.TsState)
                {
                    if (Quotation.Basic.TsState == MdcCSApi.TradeSessionState.eTsBefore
                        || Quotation.Basic.TsState == MdcCSApi.TradeSessionState.eTsCompleted)
                    {
                        if (Log.IsLog(LogFlag.PublicWork))
                            Log.Write(LogFlag.PublicWork, string.Format("Do ClearBefore Commodity={0}"
                                , Quotation.Commodity));

                        this.OnClearBefore();
                    }
                }
                // The new state is recorded in either case so the next update is compared against
                // it.
                this.tsState = Quotation.Basic.TsState;
            }

            m_FindDelay.Write("sub_proxy_Change : Begin");
            if ((State & MdcCSApi.QuotationState.eMdQsDepth) == MdcCSApi.QuotationState.eMdQsDepth)
            {
                // An update that sets the whole state column to the default value closes the
                // current bar instead of adding a tick.
                if (Quotation.Basic._flag.IsUpdateAll(MdcCSApi.QuotColumnBasic.eMdQcbState)
                    && Quotation.Basic.TsState == default(MdcCSApi.TradeSessionState))
                {
                    this.CloseBar_();
                }
                else if (((int)this.sub_proxy_.TypeFlag & (int)TransactionBase.MdcTypeTrade) == (int)TransactionBase.MdcTypeTrade)
                {
                    this.m_FindDelay.Write("sub_proxy_Change : Is Deal working");

                    // Index-category subscriptions take deal volume from Amount, matching the
                    // history and backfill paths.
                    uint volume = (uint)Quotation.Deal.Volume;
                    if (this.sub_proxy_.Symbol.McCate == (int)SymbolCategory.eSC_INDEX)
                    {
                        volume = (uint)Quotation.Deal.Amount;
                    }

                    // A tick is pushed when the deal's time was updated; an index whose commodity
                    // name has a hyphen after its first character is pushed even without a time
                    // update.
                    if (Quotation.Deal._flag.IsUpdateSome(MdcCSApi.QuotColumnDeal.eMdQcdDatetime))
                    {
                        this.m_FindDelay.Write("sub_proxy_Change : PushTick_()");

                        PushTick_(
                            new TickData(Quotation.Deal.DateTime, Quotation.Deal.LastPrice, volume
                                , (uint)Quotation.Deal.Amount
                                , PriceInDepth2BarStatus(Quotation.Deal.PriceInDepth)
                            ), true
                        );
                        this.m_FindDelay.Write("sub_proxy_Change : PushTick_() finish");

                        // 每次報價時s出時、分、秒、微秒
                        m_FindDelay.Write(Quotation.Deal.DateTime
                            , string.Format("sub_proxy_Change : Time = {0}, Price = {1}, Volume = {2}"
                                , Quotation.Deal.DateTime.ToString("hh:mm:ss:fff")
                                , Quotation.Deal.LastPrice
                                , Quotation.Deal.TotalVolume));
                    }
                    else if (this.sub_proxy_.Symbol.McCate == (int)SymbolCategory.eSC_INDEX
                        && Quotation.Commodity.IndexOf("-") > 0)
                    {
                        PushTick_(
                            new TickData(Quotation.Deal.DateTime
                                , Quotation.Deal.LastPrice
                                , volume
                                , (uint)Quotation.Deal.Amount
                                , PriceInDepth2BarStatus(Quotation.Deal.PriceInDepth))
                            , true
                        );
                    }
                    // Recorded for every trade update in this branch, pushed or not, and used as
                    // the start of ReloadQuotation.
                    lastQuotationTime = Quotation.Deal.DateTime;

                    this.m_FindDelay.Write("sub_proxy_Change : Index Symbol change volume finish");
                }
                else if (((int)this.sub_proxy_.TypeFlag & (int)TransactionBase.MdcTypeTen) != 0)
                {
                    // 排除開盤前及舊資料
                    this.m_FindDelay.Write("sub_proxy_Change : is Depth working");
                    // Depth updates count only once the session has left the none and before
                    // states and all depth groups were updated.
                    if (Quotation.Basic.TsState != MdcCSApi.TradeSessionState.eTsBefore
                        && Quotation.Basic.TsState != MdcCSApi.TradeSessionState.eTsNone
                        && Quotation.Depth._flag.IsUpdateSome(MdcCSApi.QuotColumnDepth.eMdQcdDgAll))
                    {
                        DateTime dateTime;
                        double price;
                        uint volume;
                        // Depth values are read with the subscribed symbol rather than field_, and
                        // a false result pushes nothing.
                        if (GetDatetimePriceVolume(ref Quotation
                                , this.sub_proxy_.Symbol
                                , out dateTime
                                , out price
                                , out volume))
                        {
                            this.m_FindDelay.Write("sub_proxy_Change : PuhTick_()");
                            this.PushTick_(new TickData(
                                dateTime
                                , price
                                , volume
                                , 0
                                , BarStatus.eBS_BAR_TRADE_BETWEEN_ASK_BID
                            ), true);
                            this.m_FindDelay.Write("sub_proxy_Change : PuhTick_() Finish");
                        }
                        // Depth time is recorded only for accepted updates, unlike the trade
                        // branch.
                        lastQuotationTime = Quotation.Depth.DateTime;
                        this.m_FindDelay.Write("sub_proxy_Change : Depth work finish");
                    }
                }
                else if (((int)this.sub_proxy_.TypeFlag & (int)TransactionBase.MdcTypeTradeExtra) == (int)TransactionBase.MdcTypeTradeExtra)
                {
                    // Extra trade updates count when the last price changed;
                    // GetDatetimePriceVolume supplies the time.
                    if (Quotation.Deal_Extra._flag.IsUpdateSome(MdcCSApi.QuotColumnDealExtra.eMdQcdPrLast))// 無時間
                    {
                        DateTime dateTime;
                        double price;
                        uint volume;
                        if (GetDatetimePriceVolume(ref Quotation
                                , this.sub_proxy_.Symbol
                                , out dateTime
                                , out price
                                , out volume))
                        {
                            PushTick_(
                                new TickData(dateTime
                                    , price
                                    , volume
                                    , 0
                                    , BarStatus.eBS_BAR_TRADE_BETWEEN_ASK_BID)
                                , true
                            );
                        }
                        lastQuotationTime = Quotation.Deal_Extra.DateTime;
                    }
                }
                else if (((int)this.sub_proxy_.TypeFlag & (int)TransactionBase.MdcTypeTenExtra) == (int)TransactionBase.MdcTypeTenExtra)
                {
                    // Extra depth updates count when all depth groups changed, reading values the
                    // same way as the extra trade branch.
                    if (Quotation.Depth_Extra._flag.IsUpdateSome(MdcCSApi.QuotColumnDepthExtra.eMdQcdDgAll))// 無時間
                    {
                        DateTime dateTime;
                        double price;
                        uint volume;
                        if (GetDatetimePriceVolume(ref Quotation
                                , this.sub_proxy_.Symbol
                                , out dateTime
                                , out price
                                , out volume))
                        {
                            PushTick_(
                                new TickData(dateTime
                                    , price
                                    , volume
                                    , 0
                                    , BarStatus.eBS_BAR_TRADE_BETWEEN_ASK_BID)
                                , true
                            );
                        }
                        lastQuotationTime = Quotation.Depth_Extra.DateTime;
                    }
                }
            }// endif (State & MdcCSApi.QuotationState.eMdQsDepth) == MdcCSApi.QuotationState.eMdQsDepth
            this.m_FindDelay.Write("sub_proxy_Change : pleaseDoOne");
            // doOne is asked for only when a push or close above set the flag, or an earlier
            // change is still unsent.
            if (this.chart_changed)
            {
                this.pleaseDoOne();
            }
            m_FindDelay.EndWrite("Out sub_proxy_Change()");
        }

        /// <summary>
        /// Requests again everything from the last live quote time up to now and parks live ticks
        /// until that reply arrives. With no recorded quote time it sends no request and only opens
        /// the parking queue when a request proxy already exists.
        /// </summary>
        void ReloadQuotation()
        {
            if (lastQuotationTime != DateTime.MinValue)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("Reload quotation commodity={0} start time={1}", ChartSymb_.MdcNameForHistory, lastQuotationTime.ToShortTimeString()));
                }
                // Same request shape as the realtime backfill in doStart, but starting at
                // lastQuotationTime and ending now.
                this.chart_ = DatafeedCenter.Guide.Request(
                    ChartSymb_.MdcExch
                    , ChartSymb_.MdcNameForHistory
                    , MdcDataType(ChartSymb_, Parameter.Resolution)
                    , DatafeedCenter.Guide.Params.IsTWMinute
                        ? MdcCSApi.DockMode.eDmTw
                        : MdcCSApi.DockMode.eDmUtc
                    , false
                    , lastQuotationTime
                    , DateTime.Now
                    , 1
                    , default(MdcCSApi.Condition)
                    , new SvcGuide.RequestProxy.ResponseEvent(this.chart_Response)
                    , new SvcGuide.RequestProxy.ErrorEvent(this.chart_Error)
                );
                if (this.chart_ != null)
                {
                    this.State = WorkState.WorkRequest;
                    this.chart_datas_queue_ = new List<TickData>();
                }
            }
            else
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("Not reload quotation commodity={0} start time=NULL", ChartSymb_.MdcNameForHistory));
                }
                if (this.chart_ != null)
                {
                    this.chart_datas_queue_ = new List<TickData>();
                }
            }
        }
        #endregion

        #region Bar functions
        /// <summary>
        /// Single entry point for ticks. With realtime=true and a pending backfill the tick is
        /// parked. Otherwise its time is moved into a session (ticks outside any session are
        /// dropped) and then queued for tick resolution or merged into the candlestick list for
        /// minute and day resolution; chart_changed is set in both cases.
        /// </summary>
        private void PushTick_(
            TickData tick
            , bool realtime)
        {
            // Backfill and history ticks pass realtime=false, so they are never parked behind the
            // queue they are meant to come before.
            if (realtime && this.chart_datas_queue_ != null)
            {
                this.chart_datas_queue_.Add(tick);
                return;
            }

            DateTime dt = tick.DateTime;
            Sessions.StateEnum state;
            // AdjustInSession may move the time, for example to a session edge; SE_NOOPEN means
            // the tick lies outside any session and is ignored.
            dt = this.Symbol.AdjustInSession(this.Parameter.Resolution, dt, out state);
            if (state == Sessions.StateEnum.SE_NOOPEN)
            {
                return;
            }

            bool isnew = false;

            switch (this.Parameter.Resolution)
            {
                case Resolution.eR_TICK:
                    {
                        // Tick resolution keeps the session-adjusted time on the tick itself
                        // before queuing.
                        if (dt != tick.DateTime)
                        {
                            tick.DateTime = dt;
                        }
                        this.chart_datas__tick_.Enqueue(tick);
                        this.chart_changed = true;
                        break;
                    }
                case Resolution.eR_MINUTE:
                case Resolution.eR_DAY:
                    {
                        List<CandlestickData> tmpBars = this.chart_datas__bar_;
                        lock (tmpBars)
                        {
                            // Docks the time to the start of its bar using the same dock-mode
                            // choice as the requests, so ticks in one minute or day share a key.
                            DateTime dockDt = this.Symbol.DockDateTime(
                                this.Parameter.Resolution
                                , this.DatafeedCenter.Guide.Params.IsTWMinute
                                    ? MdcCSApi.DockMode.eDmTw
                                    : MdcCSApi.DockMode.eDmUtc
                                , dt
                            );

                            if (this.chart_datas__bar_.Count == 0)
                            {
                                isnew = true;
                            }
                            else
                            {
                                CandlestickData last1 = this.chart_datas__bar_[this.chart_datas__bar_.Count - 1];
                                // A tick in the current bar updates high, low and close, and
                                // counts its volume by direction against the previous close. For
                                // example, close 100 and a tick at 101 with volume 5 gives Close
                                // 101, UpTicks+1, UpVolume+5; a tick at 100 adds to the unchanged
                                // counters instead.
                                if (last1.DateTime == dockDt)
                                {
                                    if (tick.Price > last1.High)
                                    {
                                        last1.High = tick.Price;
                                    }

                                    if (tick.Price < last1.Low)
                                    {
                                        last1.Low = tick.Price;
                                    }

                                    double lastClose = last1.Close;
                                    last1.Close = tick.Price;

                                    if (last1.Close > lastClose)
                                    {
                                        ++last1.UpTicks;
                                        last1.UpVolume += tick.Volume;
                                    }
                                    else if (last1.Close < lastClose)
                                    {
                                        ++last1.DownTicks;
                                        last1.DownVolume += tick.Volume;
                                    }
                                    else
                                    {
                                        ++last1.UnchangedTicks;
                                        last1.UnchangedVolume += tick.Volume;
                                    }
                                    last1.TotalAmount += tick.Amount;
                                }
                                else
                                {
                                    // A tick in a different bar closes the previous one and starts
                                    // a new bar after it; the list is only appended to, so bars
                                    // follow arrival order.
                                    last1.Status |= BarStatus.eBS_BAR_CLOSE;
                                    isnew = true;
                                }
                            }

                            if (isnew)
                            {
                                // A new bar starts with all four prices at the tick price and the
                                // tick counted once as unchanged, flagged open so the converter
                                // reports it as a new bar.
                                var newest1 = new CandlestickData(dockDt, tick.Price, volume: tick.Volume, amt: tick.Amount);
                                newest1.Status = BarStatus.eBS_BAR_OPEN;
                                this.chart_datas__bar_.Add(newest1);
                            }

                            this.chart_changed = true;
                        }
                        break;
                    }
            }
            m_FindDelay.Write("Out PushTick_()");
        }


        /// <summary>
        /// Merges a whole candlestick into the bar list. The time is moved into a session and
        /// dropped when outside one; docking is applied only when IsTWMinute is set. A bar with the
        /// same docked time as the last one is merged into it, and any other bar closes the last
        /// one and is appended. Tick resolution leaves the list untouched.
        /// </summary>
        private void PushBar_(CandlestickData bar)
        {
            DateTime dt = bar.DateTime;
            Sessions.StateEnum state;
            // Both dt and dockDt take the session-adjusted time; dockDt is docked again below only
            // in TW mode.
            DateTime dockDt = dt = this.Symbol.AdjustInSession(this.Parameter.Resolution, dt, out state);
            bool isnew = false;
            if (state == Sessions.StateEnum.SE_NOOPEN)
            {
                return;
            }

            switch (this.Parameter.Resolution)
            {
                // ======================================================================================================
                case Resolution.eR_MINUTE:
                case Resolution.eR_DAY:
                    {
                        List<CandlestickData> tmpBars = this.chart_datas__bar_;
                        lock (tmpBars)
                        {
                            if (this.DatafeedCenter.Guide.Params.IsTWMinute)
                            {
                                dockDt = this.Symbol.DockDateTime(
                                    this.Parameter.Resolution
                                    , this.DatafeedCenter.Guide.Params.IsTWMinute
                                        ? MdcCSApi.DockMode.eDmTw
                                        : MdcCSApi.DockMode.eDmUtc
                                    , dockDt
                                );
                            }

                            if (this.chart_datas__bar_.Count == 0)
                            {
                                isnew = true;
                            }
                            else
                            {
                                CandlestickData last1 = this.chart_datas__bar_[this.chart_datas__bar_.Count - 1];
                                // Merging keeps the existing open, widens high and low, takes the
                                // newer close and open interest, and adds the tick, volume and
                                // amount counters.
                                if (last1.DateTime == dockDt)
                                {
                                    if (bar.High > last1.High)
                                        last1.High = bar.High;

                                    if (bar.Low < last1.Low)
                                        last1.Low = bar.Low;

                                    last1.Close = bar.Close;
                                    last1.UpTicks += bar.UpTicks;
                                    last1.UpVolume += bar.UpVolume;
                                    last1.UnchangedTicks += bar.UnchangedTicks;
                                    last1.UnchangedVolume += bar.UnchangedVolume;
                                    last1.DownTicks += bar.DownTicks;
                                    last1.DownVolume += bar.DownVolume;
                                    last1.TotalAmount += bar.TotalAmount;
                                    last1.OpenInterest = bar.OpenInterest;
                                }
                                else
                                {
                                    last1.Status |= BarStatus.eBS_BAR_CLOSE;
                                    isnew = true;
                                }
                            }

                            if (isnew)
                            {
                                // The incoming object itself is stored, with its time replaced by
                                // the docked time and its status reset to open.
                                bar.DateTime = dockDt;
                                bar.Status = BarStatus.eBS_BAR_OPEN;
                                this.chart_datas__bar_.Add(bar);
                            }

                            this.chart_changed = true;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Marks the last bar closed so the next conversion clears the list. chart_changed is set
        /// even when the list is empty, which still makes doOne send an update event.
        /// </summary>
        private void CloseBar_()
        {
            List<CandlestickData> bars = this.chart_datas__bar_;
            lock (bars)
            {
                if (this.chart_datas__bar_.Count > 0)
                {
                    this.chart_datas__bar_[this.chart_datas__bar_.Count - 1].Status |= BarStatus.eBS_BAR_CLOSE;
                }

                this.chart_changed = true;
            }
        }

        /// <summary>
        /// Called when the session moves into the before-open or completed state. When the newly
        /// resolved symbol uses eCdKeepTmDescStart, has a different MdcName and the job is
        /// realtime, the old subscription is dropped and a new one is made for the new symbol. In
        /// every case lastQuotationTime is reset, so a later reload has no stale start time.
        /// </summary>
        private void OnClearBefore()
        {
            SvcGuide.MiddSymbol newind = TryGetMdcInfo(true, true, RequestMode.eRM_RealTime);

            if (MdcCSApi.Condition.eCdKeepTmDescStart == newind.MdcCondition
                && this.ChartSymb_.MdcName != newind.MdcName
                && this.Parameter.Mode == RequestMode.eRM_RealTime)
            {
                if (this.sub_proxy_ != null)
                {
                    Log.Write(LogFlag.PublicWork, string.Format("TranChart Unsubscribe Id = {0:X}, Symbol = {1}({2})"
                        , this.Id, this.sub_proxy_.Symbol.McName, this.sub_proxy_.Symbol.MdcName));
                    DatafeedCenter.Guide.UnSubscribe(this.sub_proxy_);
                }

                // The symbol and field are swapped before subscribing, so GetDatetimePriceVolume
                // and the volume rules follow the new symbol.
                this.ChartSymb_ = newind;
                this.field_ = newind.MdcField;

                try
                {
                    this.sub_proxy_ = DatafeedCenter.Guide.Subscribe(
                        newind
                        , MdcField2Type(this.field_)
                        , new SvcGuide.SubscribeProxy.ChangeEvent(this.sub_proxy_Change)
                    );
                    Log.Write(LogFlag.PublicWork, string.Format("TranChart Subscribe Id = {0:X}, Symbol = {1}({2})"
                        , this.Id, this.sub_proxy_.Symbol.McName, this.sub_proxy_.Symbol.MdcName));
                }
                catch (Exception ex)
                {
                    // A failed subscribe is only logged with the new symbol's name.
                    Log.Write(LogFlag.PublicWork, string.Format("TranChart Subscribe Fail Id = {0:X}, Symbol = {1}({2}), msg = {3}", Id, this.Symbol.Name, newind.MdcName, ex.Message));
                }

            }

            // Reset even when no switch happened.
            lastQuotationTime = DateTime.MinValue;
        }

        /// <summary>
        /// Logs completion and sends the sentence-ending event directly, like the timer callback;
        /// sub_proxy_ must be non-null for the log line.
        /// </summary>
        private void OnStopBefore()
        {
            Log.Write(LogFlag.PublicWork, string.Format("TranChart COMPLETE Id = {0:X}-{1:X}, Symbol = {2}({3})"
                , View.Id, Id, Symbol.Name, sub_proxy_.Symbol.MdcName));
            this.Parameter.Datafeed.ItsSupplierListener2_OnEvent(this.Id
                , kwFendetroProxyInterop.tagSupplierEvent.TS_SUPPLIER_SENTENCE_ENDING
                , null);
        }

        #endregion
        #region Convert

        /// <summary>
        /// Drains the tick queue completely, converting each tick's time to UTC ticks and ORing the
        /// given flags with the tick's PriceInDepth flags. An empty queue returns null, not an
        /// empty array, so callers check for null.
        /// </summary>
        private STick2[] cdt2STick2s(Symbol symb, BarStatus Status)
        {
            STick2[] ret = null;

            int count = this.chart_datas__tick_.Count;
            if (count > 0)
            {
                ret = new STick2[count];

                for (int i = 0; i < count; ++i)
                {
                    TickData td = (TickData)this.chart_datas__tick_.Dequeue();
                    ret[i].Ticks = symb.ToUTC(td.DateTime).Ticks;
                    ret[i].Price = td.Price;
                    ret[i].Volume = td.Volume;
                    ret[i].Status = (int)Status | (int)td.PriceInDepth;
                }
            }

            return ret;
        }

        /// <summary>
        /// Converts the UTC time back to symbol-local time so log lines read in exchange time.
        /// </summary>
        private static string S2LogString(Symbol symb, STick2 stick)
        {
            return string.Format("DT={0} P={1} V={2} S={3}"
                , DateTimeKit.toYMDHmSs(symb.ToLocal(stick.AsDateTime)), stick.Price, stick.Volume, stick.Status);
        }

        /// <summary>
        /// Snapshots every buffered bar into SBar2, then trims the list. If the last bar is closed
        /// the list is cleared; otherwise only that bar is kept and its open flag is cleared, so
        /// the next snapshot sends it as an update rather than a new bar. Example: [A closed, B
        /// closed, C open] yields three bars and leaves [C] without the open flag. An empty list
        /// returns null.
        /// </summary>
        private SBar2[] cdb2SBar2s(Symbol symb, BarStatus Status)
        {
            List<CandlestickData> bars = this.chart_datas__bar_;
            lock (bars)
            {
                SBar2[] sbars = null;

                if (this.chart_datas__bar_.Count > 0)
                {
                    sbars = new SBar2[this.chart_datas__bar_.Count];

                    int i = 0;
                    foreach (CandlestickData bar in this.chart_datas__bar_)
                    {
                        sbars[i] = new SBar2();
                        sbars[i].Ticks = symb.ToUTC(bar.DateTime).Ticks;
                        sbars[i].Open = bar.Open;
                        sbars[i].High = bar.High;
                        sbars[i].Low = bar.Low;
                        sbars[i].Close = bar.Close;
                        sbars[i].UpTicks = bar.UpTicks;
                        sbars[i].UpVolume = bar.UpVolume;
                        sbars[i].UnchangedTicks = bar.UnchangedTicks;
                        sbars[i].UnchangedVolume = bar.UnchangedVolume;
                        sbars[i].DownTicks = bar.DownTicks;
                        sbars[i].DownVolume = bar.DownVolume;
                        // Total ticks and volume are derived from the up, unchanged and down
                        // buckets already copied above.
                        sbars[i].CalcTotalTicks();
                        sbars[i].CalcTotalVolume();
                        
                        // For index-category symbols the traded amount replaces the computed total
                        // volume; the check uses this.Symbol rather than the symb argument.
                        if ( SymbolCategory.eSC_INDEX == this.Symbol.Category)
                        {
                            sbars[i].TotalVolume = bar.TotalAmount;
                        }
                        
                        sbars[i].Status = (int)Status | (int)bar.Status;

                        ++i;
                    }

                    CandlestickData last1 = this.chart_datas__bar_[this.chart_datas__bar_.Count - 1];
                    if ((last1.Status & BarStatus.eBS_BAR_CLOSE) == BarStatus.eBS_BAR_CLOSE)
                    {
                        this.chart_datas__bar_.Clear();
                    }
                    else
                    {
                        this.chart_datas__bar_.RemoveRange(0, this.chart_datas__bar_.Count - 1);
                        // The flag is cleared with XOR only after checking that it is set, so the
                        // XOR cannot turn it back on.
                        if ((this.chart_datas__bar_[0].Status & BarStatus.eBS_BAR_OPEN) == BarStatus.eBS_BAR_OPEN)
                        {
                            this.chart_datas__bar_[0].Status ^= BarStatus.eBS_BAR_OPEN;
                        }
                    }
                }

                return sbars;
            }
        }

        /// <summary>
        /// Logs every bar field, with the time shown in symbol-local form.
        /// </summary>
        private static string S2LogString(Symbol symb, SBar2 sbar)
        {
            return string.Format("T={0} O={1} H={2} L={3} C={4} TV={5} TT={6} UV={7} UT={8} NV={9} NT={10} DV={11} DT={12} S={13}"
                , DateTimeKit.toYMDHmSs(symb.ToLocal(sbar.AsDateTime))
                , sbar.Open, sbar.High, sbar.Low, sbar.Close
                , sbar.TotalVolume, sbar.TotalTicks
                , sbar.UpVolume, sbar.UpTicks
                , sbar.UnchangedVolume, sbar.UnchangedTicks
                , sbar.DownVolume, sbar.DownTicks
                , sbar.Status
            );
        }

        /// <summary>
        /// Same snapshot-and-trim rules as cdb2SBar2s, but fills SBarEx2 with open interest and has
        /// no index-amount substitution for total volume.
        /// </summary>
        private SBarEx2[] cdb2SBarEx2s(Symbol symb, BarStatus Status)
        {
            List<CandlestickData> bars = this.chart_datas__bar_;
            lock (bars)
            {
                SBarEx2[] sbars = null;

                if (this.chart_datas__bar_.Count > 0)
                {
                    sbars = new SBarEx2[this.chart_datas__bar_.Count];

                    int i = 0;
                    foreach (CandlestickData bar in this.chart_datas__bar_)
                    {
                        sbars[i] = new SBarEx2();
                        sbars[i].Ticks = symb.ToUTC(bar.DateTime).Ticks;
                        sbars[i].Open = bar.Open;
                        sbars[i].High = bar.High;
                        sbars[i].Low = bar.Low;
                        sbars[i].Close = bar.Close;
                        sbars[i].UpTicks = bar.UpTicks;
                        sbars[i].UpVolume = bar.UpVolume;
                        sbars[i].UnchangedTicks = bar.UnchangedTicks;
                        sbars[i].UnchangedVolume = bar.UnchangedVolume;
                        sbars[i].DownTicks = bar.DownTicks;
                        sbars[i].DownVolume = bar.DownVolume;
                        sbars[i].CalcTotalTicks();
                        sbars[i].CalcTotalVolume();
                        sbars[i].OpenInterest = bar.OpenInterest;
                        sbars[i].Status = (int)Status | (int)bar.Status;

                        ++i;
                    }

                    CandlestickData last1 = this.chart_datas__bar_[this.chart_datas__bar_.Count - 1];
                    if ((last1.Status & BarStatus.eBS_BAR_CLOSE) == BarStatus.eBS_BAR_CLOSE)
                    {
                        this.chart_datas__bar_.Clear();
                    }
                    else
                    {
                        this.chart_datas__bar_.RemoveRange(0, this.chart_datas__bar_.Count - 1);
                        if ((this.chart_datas__bar_[0].Status & BarStatus.eBS_BAR_OPEN) == BarStatus.eBS_BAR_OPEN)
                        {
                            this.chart_datas__bar_[0].Status ^= BarStatus.eBS_BAR_OPEN;
                        }
                    }
                }

                return sbars;
            }
        }

        /// <summary>
        /// Same layout as the SBar2 log line, plus open interest.
        /// </summary>
        private static string S2LogString(Symbol symb, SBarEx2 sbar)
        {
            return string.Format("T={0} O={1} H={2} L={3} C={4} TV={5} TT={6} OI={7} UV={8} UT={9} NV={10} NT={11} DV={12} DT={13} S={14}"
                , DateTimeKit.toYMDHmSs(symb.ToLocal(sbar.AsDateTime))
                , sbar.Open, sbar.High, sbar.Low, sbar.Close
                , sbar.TotalVolume, sbar.TotalTicks
                , sbar.OpenInterest
                , sbar.UpVolume, sbar.UpTicks
                , sbar.UnchangedVolume, sbar.UnchangedTicks
                , sbar.DownVolume, sbar.DownTicks
                , sbar.Status
            );
        }

        #endregion

        #region class TickData
        /// <summary>
        /// Mutable tick record shared by the queue, the parking list and the converters; PushTick_
        /// may rewrite DateTime in place to its session-adjusted value.
        /// </summary>
        internal class TickData
        {
            public DateTime DateTime;
            public double Price;
            public uint Volume;
            public uint Amount;
            public BarStatus PriceInDepth;

            public TickData(
                DateTime dateTime
                , double price
                , uint volume
                , uint amt
                , BarStatus priceInDepth)
            {
                this.DateTime = dateTime;
                this.Price = price;
                this.Volume = volume;
                this.PriceInDepth = priceInDepth;
                this.Amount = amt;
            }
        }

        /// <summary>
        /// Mutable bar under construction; PushTick_ and PushBar_ change fields in place while it
        /// is the last bar in the list.
        /// </summary>
        internal class CandlestickData
        {
            public DateTime DateTime;
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public uint UpVolume;
            public uint DownVolume;
            public uint UnchangedVolume;
            public uint TotalAmount = 0;
            public uint UpTicks;
            public uint DownTicks;
            public uint UnchangedTicks;
            public System.Single OpenInterest;
            public BarStatus Status;

            /// <summary>
            /// Builds a one-tick bar: all prices equal the tick price and the single tick counts as
            /// unchanged. For example, price 50 and volume 3 gives O=H=L=C=50, UnchangedTicks 1,
            /// UnchangedVolume 3, TotalVolume 3.
            /// </summary>
            public CandlestickData(
                DateTime dateTime
                , double price
                , uint volume
                , uint amt)
            {
                this.DateTime = dateTime;
                this.Open = price;
                this.High = price;
                this.Low = price;
                this.Close = price;
                this.UpTicks = 0;
                this.UpVolume = 0;
                this.UnchangedTicks = 1;
                this.UnchangedVolume = volume;
                this.TotalAmount = amt;
                this.DownTicks = 0;
                this.DownVolume = 0;
                this.OpenInterest = 0;
                this.Status = BarStatus.eBS_BAR_INSIDE;
            }

            /// <summary>
            /// Copies a received candlestick, narrowing volumes and amount to uint and open
            /// interest to float; status starts as inside until a push path sets open or close.
            /// </summary>
            public CandlestickData(MdcCSApi.Mdcs_Candlestick tick)
            {
                this.DateTime = tick.DateTime;
                this.Open = tick.OpenPrice;
                this.High = tick.HighestPrice;
                this.Low = tick.LowestPrice;
                this.Close = tick.ClosePrice;
                this.UpTicks = tick.UpTicks;
                this.UpVolume = (uint)tick.UpVolume;
                this.UnchangedTicks = tick.UnchangedTicks;
                this.UnchangedVolume = (uint)tick.UnchangedVolume;
                this.DownTicks = tick.DownTicks;
                this.DownVolume = (uint)tick.DownVolume;
                this.TotalAmount = (uint)tick.TotalAmount;
                this.OpenInterest = (float)tick.OpenInterest;
                this.Status = BarStatus.eBS_BAR_INSIDE;
            }

            /// <summary>
            /// Total volume is the sum of the three direction buckets, so zeroing the buckets in
            /// history also zeroes the total.
            /// </summary>
            public uint TotalVolume
            {
                get
                {
                    return this.UpVolume + this.UnchangedVolume + this.DownVolume;
                }
            }
            /// <summary>
            /// Total ticks is the sum of the up, unchanged and down tick counts, so a one-tick bar
            /// from the price constructor reports 1.
            /// </summary>
            public uint TotalTicks
            {
                get
                {
                    return this.UpTicks + this.UnchangedTicks + this.DownTicks;
                }
            }
        }
        #endregion
    }
}
