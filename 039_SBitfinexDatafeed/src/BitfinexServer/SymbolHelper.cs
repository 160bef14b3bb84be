/*
 * Keeps per-symbol market state for a Bitfinex feed (the last trade and an order book) and fans
 * out packed status-line, real-time tick and depth-of-market snapshots to registered subscriber
 * callbacks. Incoming trades and order book batches update that state under the static syncUpdate
 * lock and then call SendSL, SendRT and SendDOM, which pack the data with IxteTo.Packer and invoke
 * each sink through a _fire_impl overload. Subscriber lists, channel ids and the open flag are
 * guarded by the static syncObj lock. Each Send method copies the sinks under syncObj and calls
 * them outside it. Volumes are scaled by a per-symbol factor, persisted through RegHelpers, and
 * checked against size limits in VerifyVolumeMultiplierWarning, which may raise one-shot warning
 * messages. Trade corrections use a check-then-apply pair of calls coordinated by two flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BitfinexServerProxy;
using System.Threading;
using BrineLia;

namespace BitfinexServer.Model
{
    public class SymbolHelper : IDisposable
    {
        #region Member  

        public string Symbol { get; private set; }

        public bool IsShowMessageWarning { get; set; }

        private decimal? _m_VolumeFactor;
        /// <summary>
        /// Lazily loads the factor the first time it is read, under the RegMain key with Symbol as
        /// the value name and "10000" as the default, then caches it in _m_VolumeFactor so later
        /// reads don't touch storage. Setting it updates the cache and writes the new value back at
        /// once.
        /// </summary>
        public decimal m_VolumeFactor
        {
            get
            {
                if (!_m_VolumeFactor.HasValue)
                {
                    string mVolumeFactor = "10000";
                    RegHelpers.ReadRegistryString(RegMain, Symbol, ref mVolumeFactor, "10000");

                    decimal result = 10000;
                    decimal.TryParse(mVolumeFactor, out result);

                    _m_VolumeFactor = result;
                }

                return _m_VolumeFactor.Value;
            }
            set
            {
                _m_VolumeFactor = value;
                RegHelpers.SaveRegistryString(RegMain, Symbol, _m_VolumeFactor.Value.ToString());
            }
        }

        /// <summary>
        /// Local time of the last trade update, refreshed in UpdateTrade.
        /// </summary>
        public DateTime LastUpdateRT { get; set; }

        private bool _isOpen { get; set; }

        #endregion

        #region Privated Member

        /// <summary>
        /// Channel ids and their stream types registered for this symbol; guarded by syncObj.
        /// </summary>
        private List<SymbolStreamInfo> InfoStreams = new List<SymbolStreamInfo>();

        /// <summary>
        /// Holds one warning helper for each TypeWarningVolume that VerifyVolumeMultiplierWarning
        /// can raise. Each lookup there expects at most one match per type and resolution.
        /// </summary>
        private List<HMsgVolumeMultipliyer> HelperMessages = new List<HMsgVolumeMultipliyer>()
        {
            new HMsgVolumeMultipliyer(TypeWarningVolume.Exceeded),
            new HMsgVolumeMultipliyer(TypeWarningVolume.Deficiencyed)
        };

        /// <summary>
        /// Subscriber lists, one per request kind. Every access in this class is under syncObj,
        /// except the Any() checks at the top of SendSL, SendRT and SendDOM.
        /// </summary>
        private List<RequestSymbolHelper<RTSymbolRequest, TOnRealTime>> _refRT
            = new List<RequestSymbolHelper<RTSymbolRequest, TOnRealTime>>();
        private List<RequestSymbolHelper<SymbolRequest, TOnStatusLine>> _refSL
            = new List<RequestSymbolHelper<SymbolRequest, TOnStatusLine>>();
        private List<RequestSymbolHelper<DOMSymbolRequest, TOnDOM>> _refDOM
            = new List<RequestSymbolHelper<DOMSymbolRequest, TOnDOM>>();
        private List<RequestSymbolHelper<HDataRequest, TOnHistory>> _refHT
            = new List<RequestSymbolHelper<HDataRequest, TOnHistory>>();

        /// <summary>
        /// Static, so every symbol reads and writes its factor under the same key and tells symbols
        /// apart by value name.
        /// </summary>
        private static string RegMain = Properties.Resources.RegMain + @"\VolumeFactor";

        /// <summary>
        /// Current trade and order book state, changed only under syncUpdate. SetSubscribeStatus
        /// swaps the order book for a new one.
        /// </summary>
        private Trade _trade = new Trade();
        private OrderBook _orderBook = new OrderBook();
        /// <summary>
        /// Unix epoch in UTC; trade times are milliseconds since this point.
        /// </summary>
        private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// All three locks are static, so they are shared by every SymbolHelper instance. Updates
        /// for different symbols are therefore serialized against each other, not just per symbol.
        /// </summary>
        private static object syncObj = new object();
        private static object syncUpdate = new object();
        private static object syncWarningMessages = new object();
        /// <summary>
        /// Handshake flags for the sync-call variants of the correction checks. Each flag is set by
        /// an IsCall... method and cleared by the matching Update... or Clear... method.
        /// </summary>
        private bool _syncCallUpdateTradePrevCorrect;
        private bool _syncCallUpdateTradeCorrect;
        private volatile bool disposed;

        #endregion

        #region Constructor 

        public SymbolHelper(string symbol, bool isShowMessageWarning)
        {
            this.Symbol = symbol;
            this.IsShowMessageWarning = isShowMessageWarning;
        }

        #endregion

        #region Public

        public void UpdateTick(Ticker tick)
        {
            lock (syncUpdate)
            {
                throw new Exception("Not Release");
            }
        }

        /// <summary>
        /// Merges the trade into _trade, then pushes a status line, a Last tick and a depth
        /// snapshot to subscribers. The pushes run while syncUpdate is held, so sink callbacks run
        /// under that lock too.
        /// </summary>
        public void UpdateTrade(Trade trade)
        {
            lock (syncUpdate)
            {
                this._trade.Update(trade);
                this.LastUpdateRT = DateTime.Now;

                this.SendSL();
                this.SendRT(BitfinexServerProxy.FieldType.Last);
                this.SendDOM(null);
            }
        }

        /// <summary>
        /// Decides whether the previous-close correction is due: it is due when the stored
        /// correction date is earlier than the calendar date of the last trade. With isSyncCall,
        /// only one caller can claim the check until UpdateTradePrevCorrect or
        /// ClearSyncCallUpdateTradePrevCorrect releases it.
        /// </summary>
        public bool IsCallUpdateTradePrevCorrect(bool isSyncCall, out DateTime timeSpan)
        {
            lock (syncUpdate)
            {
                bool result = false;
                timeSpan = DateTime.MinValue;

                // A second sync caller gets false while a claim is held. Otherwise the flag is set
                // now, and at the end it is left set only if the result is true.
                if (isSyncCall)
                {
                    if (_syncCallUpdateTradePrevCorrect) return false;
                    else _syncCallUpdateTradePrevCorrect = true;
                }

                // Without a trade time, timeSpan stays DateTime.MinValue and the result is false,
                // which also releases a sync claim.
                if (_trade.TimeMilliseconds > 0)
                {
                    // Example: TimeMilliseconds 86,400,000 gives 1970-01-02 00:00 UTC, whose Date
                    // is compared with DT_PrevCloseCorrect.
                    timeSpan = epoch.Add(TimeSpan.FromMilliseconds(_trade.TimeMilliseconds));
                    result = _trade.DT_PrevCloseCorrect < timeSpan.Date;
                }

                // Keeps the claim only when a correction is actually needed, so
                // UpdateTradePrevCorrect will act on it.
                if (isSyncCall) _syncCallUpdateTradePrevCorrect = result;

                return result;
            }
        }

        /// <summary>
        /// Applies the previous-close correction using the data and trade time from
        /// IsCallUpdateTradePrevCorrect. With isSyncCall, it runs only if a claim is held and
        /// releases that claim first, so each claim is applied at most once.
        /// </summary>
        public void UpdateTradePrevCorrect(bool isSyncCall, ChartData data, DateTime timeSpan)
        {
            lock (syncUpdate)
            {
                if (isSyncCall)
                {
                    if (!_syncCallUpdateTradePrevCorrect) return;
                    else _syncCallUpdateTradePrevCorrect = false;
                }

                _trade.PrevCorrect(data, timeSpan);
            }
        }

        /// <summary>
        /// Releases a held previous-close claim without applying it, so the next sync check can run
        /// again.
        /// </summary>
        public void ClearSyncCallUpdateTradePrevCorrect()
        {
            lock (syncUpdate)
            {
                _syncCallUpdateTradePrevCorrect = false;
            }
        }

        /// <summary>
        /// Same handshake as IsCallUpdateTradePrevCorrect, but for the total-size correction. It is
        /// due whenever DT_TotalSizeCorrect is earlier than the current local time, and timeSpan is
        /// still returned as the UTC trade time.
        /// </summary>
        public bool IsCallUpdateTradeCorrect(bool isSyncCall, out DateTime timeSpan)
        {
            lock (syncUpdate)
            {
                bool result = false;
                timeSpan = DateTime.MinValue;

                if (isSyncCall)
                {
                    if (_syncCallUpdateTradeCorrect) return false;
                    else _syncCallUpdateTradeCorrect = true;
                }

                if (_trade.TimeMilliseconds > 0)
                {
                    timeSpan = epoch.Add(TimeSpan.FromMilliseconds(_trade.TimeMilliseconds));
                    result = _trade.DT_TotalSizeCorrect < DateTime.Now;
                }

                if (isSyncCall) _syncCallUpdateTradeCorrect = result;

                return result;
            }
        }

        /// <summary>
        /// Applies the total-size correction with argument 120. In the sync variant it needs a held
        /// claim and releases it, as in UpdateTradePrevCorrect.
        /// </summary>
        public void UpdateTradeCorrect(bool isSyncCall, ChartData data)
        {
            lock (syncUpdate)
            {
                if (isSyncCall)
                {
                    if (!_syncCallUpdateTradeCorrect) return;
                    else _syncCallUpdateTradeCorrect = false;
                }

                _trade.TradeCorrect(data, 120);
            }
        }

        /// <summary>
        /// Releases a held total-size claim without applying it.
        /// </summary>
        public void ClearSyncCallUpdateTradeCorrect()
        {
            lock (syncUpdate)
            {
                _syncCallUpdateTradeCorrect = false;
            }
        }

        /// <summary>
        /// The first item of each batch is applied as a snapshot and the rest as incremental
        /// changes, then the book is corrected. A null batch is ignored. An empty batch still runs
        /// Correct and may publish.
        /// </summary>
        public void UpdateOrderBook(OrderBookItem[] items)
        {
            lock (syncUpdate)
            {
                if (items == null) return;

                bool isSnapshot = true;
                foreach (var item in items)
                {
                    this._orderBook.Update(item, isSnapshot);
                    isSnapshot = false;
                }

                this._orderBook.Correct();

                // Publishes only when the book reports a real change. Ask and Bid ticks go out
                // separately, and only for the side that changed.
                if (this._orderBook.IsActualUpdate)
                {
                    this.SendSL();
                    if (this._orderBook.IsActualUpdateAsk) this.SendRT(BitfinexServerProxy.FieldType.Ask);
                    if (this._orderBook.IsActualUpdateBid) this.SendRT(BitfinexServerProxy.FieldType.Bid);
                    this.SendDOM(null);
                }
            }
        }

        /// <summary>
        /// Stores the subscription state. On close, the order book is replaced with an empty one so
        /// stale levels are not published after resubscribing. The two locks are taken one after
        /// the other, never nested.
        /// </summary>
        public void SetSubscribeStatus(bool isOpen)
        {
            lock (syncObj) { this._isOpen = isOpen; }

            if (!isOpen)
            {
                lock (syncUpdate)
                {
                    this._orderBook = new OrderBook();
                }
            }
        }

        public bool GetIsSubscribdedStatus()
        {
            bool isOpen = false;
            lock (syncObj) { isOpen = this._isOpen; }

            return isOpen;
        }

        /// <summary>
        /// Registers a subscriber by the runtime types of the request and the sink. A SymbolRequest
        /// paired with an unrecognized sink type adds nothing and does not throw; any other unknown
        /// pairing throws.
        /// </summary>
        public void AddRef<T1, T2>(T1 requestData, T2 sinkCallback)
        {
            TOnDOM sinkDOM = null;

            lock (syncObj)
            {
                if (requestData is RTSymbolRequest && sinkCallback is TOnRealTime)
                    this._refRT.Add(new RequestSymbolHelper<RTSymbolRequest, TOnRealTime>(requestData as RTSymbolRequest
                        , sinkCallback as TOnRealTime));
                else if (requestData is HDataRequest && sinkCallback is TOnHistory)
                    this._refHT.Add(new RequestSymbolHelper<HDataRequest, TOnHistory>(requestData as HDataRequest
                        , sinkCallback as TOnHistory));
                else if (requestData is SymbolRequest)
                {
                    if (sinkCallback is TOnStatusLine)
                        this._refSL.Add(new RequestSymbolHelper<SymbolRequest, TOnStatusLine>(requestData as SymbolRequest
                            , sinkCallback as TOnStatusLine));
                    else if (sinkCallback is TOnDOM)
                    {
                        sinkDOM = sinkCallback as TOnDOM;
                        this._refDOM.Add(new RequestSymbolHelper<DOMSymbolRequest, TOnDOM>(requestData as DOMSymbolRequest
                            , sinkDOM));
                    }
                }
                else throw new Exception("Unknown incoming request data");
            }

            // A new DOM subscriber gets the current depth at once on its own thread, after syncObj
            // is released. SendDOM filtered by this sink sends to it alone, and it waits for
            // syncUpdate like any other update.
            if (sinkDOM != null)
            {
                new Thread(() =>
                {
                    lock (syncUpdate) { SendDOM(sinkDOM); }
                }).Start();
            }
        }

        /// <summary>
        /// Counts only streaming subscribers (status line, real-time, DOM); pending history
        /// requests don't count.
        /// </summary>
        public bool GetIsContainsRefStream()
        {
            bool isContains = false;

            lock (syncObj)
            {
                isContains = this._refRT.Any()
                    || this._refSL.Any()
                    || this._refDOM.Any();
            }

            return isContains;
        }

        /// <summary>
        /// Looks up a history request by id. SingleOrDefault returns null when none matches and
        /// throws when two requests share the id.
        /// </summary>
        public RequestSymbolHelper<HDataRequest, TOnHistory> GetIsContainsRefHistory(int mReqId)
        {
            RequestSymbolHelper<HDataRequest, TOnHistory> result = null;

            lock (syncObj)
            {
                result = this._refHT.SingleOrDefault(s => s.RequestData.RequestID == mReqId);
            }
            return result;
        }

        /// <summary>
        /// Removes the first subscriber whose key fields and sink both equal the given ones, using
        /// the same type dispatch as AddRef. Real-time entries match on Field and Symbol, history
        /// entries on RequestID, and status-line and DOM entries on Symbol. A missing entry is
        /// ignored.
        /// </summary>
        public void RemoveRef<T1, T2>(T1 requestData, T2 sinkCallback)
        {
            lock (syncObj)
            {
                if (requestData is RTSymbolRequest && sinkCallback is TOnRealTime)
                {
                    var reqData = requestData as RTSymbolRequest;
                    var reqSink = sinkCallback as TOnRealTime;

                    var foundData = this._refRT.FirstOrDefault(r =>
                        r.RequestData.Field == reqData.Field
                        && r.RequestData.Symbol == reqData.Symbol
                        && r.SinkCallback == reqSink);

                    if (foundData != null) this._refRT.Remove(foundData);
                }
                else if (requestData is HDataRequest && sinkCallback is TOnHistory)
                {
                    var reqData = requestData as HDataRequest;
                    var reqSink = sinkCallback as TOnHistory;

                    var foundData = this._refHT.FirstOrDefault(r =>
                        r.RequestData.RequestID == reqData.RequestID
                        && r.SinkCallback == reqSink);

                    if (foundData != null) this._refHT.Remove(foundData);
                }
                else if (requestData is SymbolRequest)
                {
                    if (sinkCallback is TOnStatusLine)
                    {
                        var reqData = requestData as SymbolRequest;
                        var reqSink = sinkCallback as TOnStatusLine;

                        var foundData = this._refSL.FirstOrDefault(r =>
                            r.RequestData.Symbol == reqData.Symbol
                            && r.SinkCallback == reqSink);

                        if (foundData != null) this._refSL.Remove(foundData);
                    }
                    else if (sinkCallback is TOnDOM)
                    {
                        var reqData = requestData as DOMSymbolRequest;
                        var reqSink = sinkCallback as TOnDOM;

                        var foundData = this._refDOM.FirstOrDefault(r =>
                            r.RequestData.Symbol == reqData.Symbol
                            && r.SinkCallback == reqSink);

                        if (foundData != null) this._refDOM.Remove(foundData);
                    }
                }
                else throw new Exception("Unknown incoming request data");
            }
        }

        #endregion


        #region Intarface Group

        #region interface ISymbolInfo

        /// <summary>
        /// Adds the channel without checking for duplicates. The lookups below that use
        /// SingleOrDefault would throw if the same channel id were added twice.
        /// </summary>
        public void AddStreamInfo(ChanelStreamType type, string chanelId)
        {
            lock (syncObj)
            {
                this.InfoStreams.Add(new SymbolStreamInfo(type, chanelId));
            }
        }

        /// <summary>
        /// Returns a copy of the channel ids of one stream type, or an empty array when there are
        /// none.
        /// </summary>
        public string[] GetStreamInfo(ChanelStreamType type)
        {
            string[] result = new string[] { };
            lock (syncObj)
            {
                result = this.InfoStreams.Where(s => s.StreamType == type)
                    .Select(s => s.ChanelId).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Returns true and the stream type when the channel id is known; otherwise returns false
        /// and ChanelStreamType.None.
        /// </summary>
        public bool GetStreamTypeByChanelId(string chanelId, out ChanelStreamType type)
        {
            bool isResult = false;
            type = ChanelStreamType.None;

            lock (syncObj)
            {
                var result = this.InfoStreams.SingleOrDefault(s => s.ChanelId == chanelId);

                if (result != null)
                {
                    isResult = true;
                    type = result.StreamType;
                }
            }

            return isResult;
        }

        public string[] GetStreamInfo()
        {
            string[] result = new string[] { };
            lock (syncObj)
            {
                result = this.InfoStreams.Select(s => s.ChanelId).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Removes the channel if it is present; an unknown id is ignored.
        /// </summary>
        public void RemoveStreamInfo(string chanelId)
        {
            lock (syncObj)
            {
                var el = this.InfoStreams.SingleOrDefault(s => s.ChanelId == chanelId);
                if (el != null) this.InfoStreams.Remove(el);
            }
        }

        public void ClearStreamInfo()
        {
            lock (syncObj)
            {
                if (this.InfoStreams.Any()) this.InfoStreams.Clear();
            }
        }

        #endregion

        #endregion

        #region Privated


        /// <summary>
        /// Builds one status line from the best ask, best bid and last trade, each with scaled
        /// volume. Sides with no data are sent as PricePoint.Empty, and the last trade counts as
        /// missing when its price is 0 or below.
        /// </summary>
        private void SendSL()
        {
            if (this._refSL.Any())
            {
                var ask = _orderBook.Ask;
                var bid = _orderBook.Bid;
                var sAsk = PricePoint.Empty;
                var sBid = PricePoint.Empty;
                var sLast = PricePoint.Empty;

                if (ask != null)
                    sAsk = new PricePoint(ask.Price, Convert.ToDouble(
                        VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)ask.Amount)));

                if (bid != null)
                    sBid = new PricePoint(bid.Price, Convert.ToDouble(
                        VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)bid.Amount)));

                if (_trade.Price > 0)
                    sLast = new PricePoint(_trade.Price, Convert.ToDouble(
                        VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)_trade.Size)));

                // The day's total volume is checked at Hour resolution against the UInt64 limit.
                // When DT_TotalSizeCorrect is still MinValue (no total-size correction has run),
                // the check is verify-only, so no warning is raised for an uncorrected total.
                var dataStatusLine = IxteTo.Packer.ProtoPack(new[]
                    {
                        new StatusLine( Symbol
                            , _trade.LastActualTickTime, sAsk, sBid, sLast
                            , _trade.PrevClose, _trade.Open, _trade.High, _trade.Low
                            , VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Hour
                                , _trade.TotalSize
                                , _trade.DT_TotalSizeCorrect == DateTime.MinValue)
                        )
                    });

                // The sinks are copied under syncObj and invoked outside it, so a slow or
                // re-entrant callback cannot block AddRef or RemoveRef.
                TOnStatusLine[] listSinks = null;
                lock (syncObj)
                {
                    listSinks = this._refSL.Select(r => r.SinkCallback).ToArray();
                }

                if (listSinks != null)
                {
                    foreach (TOnStatusLine sink in listSinks)
                    {
                        this._fire_impl(sink, dataStatusLine);
                    }
                }
            }
        }

        /// <summary>
        /// Calls each delegate in the invocation list separately, so an exception from one handler
        /// is traced and the remaining handlers still get the data.
        /// </summary>
        public void _fire_impl(TOnStatusLine _delegate, Byte[] data)
        {
            if (object.ReferenceEquals(_delegate, null)) return;

            foreach (var del in _delegate.GetInvocationList())
            {
                TOnStatusLine current = (TOnStatusLine)(object)del;
                try
                {
                    current(data);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Sends one tick for the given field only when some real-time subscriber asked for that
        /// field. Last needs a positive trade price, and Ask or Bid needs a top level on that side;
        /// otherwise dataRT stays null and nothing is sent.
        /// </summary>
        private void SendRT(BitfinexServerProxy.FieldType field)
        {
            if (this._refRT.Any(s => s.RequestData.Field == field))
            {
                byte[] dataRT = null;
                PricePoint sData;

                switch (field)
                {
                    case BitfinexServerProxy.FieldType.Last:
                        if (_trade.Price > 0)
                        {
                            sData = new PricePoint(this._trade.Price
                              , Convert.ToDouble(
                                VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)_trade.Size))
                          );

                            dataRT = IxteTo.Packer.ProtoPack(new[]
                              {
                              new RTTick(field
                                        , sData
                                        , this._trade.LastActualTickTime
                                        , Symbol
                                    )
                          });
                        }
                        break;

                    case BitfinexServerProxy.FieldType.Ask:

                        var ask = _orderBook.Ask;

                        if (ask != null)
                        {
                            sData = new PricePoint(ask.Price
                              , Convert.ToDouble(
                                VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)ask.Amount))
                          );

                            dataRT = IxteTo.Packer.ProtoPack(new[]
                              {
                              new RTTick(field
                                        , sData
                                        , this._orderBook.LastActualTickAsk
                                        , Symbol
                                    )
                          });
                        }
                        break;

                    case BitfinexServerProxy.FieldType.Bid:
                        var bid = _orderBook.Bid;

                        if (bid != null)
                        {
                            sData = new PricePoint(bid.Price
                              , Convert.ToDouble(
                                VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)bid.Amount))
                          );

                            dataRT = IxteTo.Packer.ProtoPack(new[]
                              {
                              new RTTick(field
                                        , sData
                                        , this._orderBook.LastActualTickBid
                                        , Symbol
                                    )
                          });
                        }
                        break;
                }

                if (dataRT != null)
                {
                    TOnRealTime[] listSinks = null;
                    lock (syncObj)
                    {
                        // Only sinks subscribed to this field receive the tick.
                        listSinks = this._refRT.Where(r => r.RequestData.Field == field)
                            .Select(r => r.SinkCallback).ToArray();
                    }

                    if (listSinks != null)
                    {
                        foreach (TOnRealTime sink in listSinks)
                        {
                            this._fire_impl(sink, dataRT);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same per-handler isolation as the status-line overload, for real-time sinks.
        /// </summary>
        public void _fire_impl(TOnRealTime _delegate, Byte[] data)
        {
            if (object.ReferenceEquals(_delegate, null)) return;

            foreach (var del in _delegate.GetInvocationList())
            {
                TOnRealTime current = (TOnRealTime)(object)del;
                try
                {
                    current(data);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a depth snapshot as deep as the largest Count among DOM requests and sends it to
        /// all DOM sinks, or only to the given sink. Nothing is sent if either side of the book is
        /// empty.
        /// </summary>
        private void SendDOM(TOnDOM sink = null)
        {
            if (this._refDOM.Any())
            {
                // The default of 10 is always replaced inside the lock, and becomes 0 when the
                // last DOM subscriber left after the unlocked check above, which skips sending.
                int maxCount = 10;
                DateTime actDT = DateTime.MinValue;

                lock (syncObj)
                {
                    if (this._refDOM.Any())
                        maxCount = this._refDOM.Max(r => r.RequestData.Count);
                    else maxCount = 0;
                }

                if (maxCount > 0
                    && _orderBook.Sells != null && _orderBook.Sells.Any()
                    && _orderBook.Buys != null && _orderBook.Buys.Any())
                {
                    #region preparation PricePoint

                    // The last trade volume uses the UInt64 limit (isTickLong), unlike SendRT and
                    // SendSL.
                    var lastPrice = PricePoint.Empty;
                    if (this._trade.Price > 0)
                    {
                        lastPrice = new PricePoint(this._trade.Price, Convert.ToDouble(
                                this.VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick
                                    , (decimal)this._trade.Size, isTickLong: true
                                    , isCalcMultiplier: true)
                         ));

                        actDT = this._trade.LastActualTickTime;
                    }

                    // The snapshot time is the later of the last trade time and the last order
                    // book change.
                    if (actDT < _orderBook.LastActualTick) actDT = _orderBook.LastActualTick;

                    // Sells are sorted ascending and buys descending, so index 0 on each side is
                    // the best price.
                    double[] sells = _orderBook.Sells.Keys.OrderBy(v => v).ToArray();
                    double[] buys = _orderBook.Buys.Keys.OrderByDescending(v => v).ToArray();
                    // Both arrays are always maxCount long, and slots past the available levels
                    // stay null. Example: maxCount 5 with 3 sell levels fills ppsells[0..2] and
                    // leaves [3] and [4] null.
                    PricePoint[] ppsells = new PricePoint[maxCount];
                    PricePoint[] ppbuys = new PricePoint[maxCount];

                    for (int i = 0; i < maxCount; i++)
                    {
                        if (i < sells.Length)
                        {
                            var item = _orderBook.Sells[sells[i]];
                            ppsells[i] = new PricePoint(item.Price
                                  , Convert.ToDouble(
                                    VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)item.Amount, isTickLong: true))
                              );
                        }

                        if (i < buys.Length)
                        {
                            var item = _orderBook.Buys[buys[i]];
                            ppbuys[i] = new PricePoint(item.Price
                                  , Convert.ToDouble(
                                    VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution.Tick, (decimal)item.Amount, isTickLong: true))
                              );
                        }
                    }

                    #endregion

                    var dataDOM = IxteTo.Packer.ProtoPack(new[]
                    {
                        new DOMData(Symbol, ppsells, ppbuys
                          , lastPrice
                          , actDT
                      )
                    });

                    TOnDOM[] listSinks = null;
                    lock (syncObj)
                    {
                        // A null sink means broadcast to every DOM subscriber; otherwise only
                        // entries whose callback equals the given sink are included.
                        listSinks = this._refDOM.Where(r => sink == null || r.SinkCallback == sink)
                            .Select(r => r.SinkCallback).ToArray();
                    }

                    if (listSinks != null)
                    {
                        foreach (TOnDOM sinkValue in listSinks)
                        {
                            this._fire_impl(sinkValue, dataDOM);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same per-handler isolation as the other overloads, for DOM sinks.
        /// </summary>
        public void _fire_impl(TOnDOM _delegate, Byte[] data)
        {
            if (object.ReferenceEquals(_delegate, null)) return;

            foreach (var del in _delegate.GetInvocationList())
            {
                TOnDOM current = (TOnDOM)(object)del;
                try
                {
                    current(data);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Scales a raw volume by m_VolumeFactor (unless isCalcMultiplier is false) and checks it
        /// against the limit for the resolution. Ticks are capped at UInt32.MaxValue
        /// (4,294,967,295), or at UInt64.MaxValue when isTickLong is set. Minute and Hour use
        /// UInt64.MaxValue, and any other resolution is returned unscaled and unchecked.
        /// </summary>
        public decimal VerifyVolumeMultiplierWarning(IxteTo.DataFeeds.Resolution resolution, decimal value
            , bool isVerifyOnly = false, bool isTickLong = false, bool isCalcMultiplier = true)
        {
            decimal maxValue = new decimal(0);

            switch (resolution)
            {
                case IxteTo.DataFeeds.Resolution.Tick:
                    maxValue = isTickLong ? Convert.ToDecimal(UInt64.MaxValue) : Convert.ToDecimal(UInt32.MaxValue);
                    break;

                case IxteTo.DataFeeds.Resolution.Minute:
                case IxteTo.DataFeeds.Resolution.Hour:
                    maxValue = Convert.ToDecimal(UInt64.MaxValue);
                    break;

                default: return value;
            }

            // Example with factor 10000: 0.5 becomes 5000, which is within limits. 0.00005 becomes
            // 0.5, which is below 1 and is marked Deficiencyed but returned as 0.5. A tick of
            // 500,000 becomes 5,000,000,000, which is above UInt32.MaxValue and is clamped to
            // 4,294,967,295 as Exceeded.
            decimal result = isCalcMultiplier ? value * this.m_VolumeFactor : value;

            TypeWarningVolume type = TypeWarningVolume.None;

            if (result < 1) type = TypeWarningVolume.Deficiencyed;
            else if (result > maxValue)
            {
                result = maxValue;
                type = TypeWarningVolume.Exceeded;
            }


            // Warnings are skipped for verify-only calls, when warnings are turned off for this
            // symbol, or when the value is in range. In those cases the clamped or scaled value is
            // returned as is.
            if (isVerifyOnly || !this.IsShowMessageWarning || type == TypeWarningVolume.None) return result;
            else
            {
                lock (syncWarningMessages)
                {
                    // Warnings are skipped once every helper reports all its messages sent.
                    // Otherwise the one helper for this warning type that still allows sending at
                    // this resolution is asked to send, with the current factor and symbol.
                    if (this.HelperMessages.Any(m => m.IsAllSends == false))
                    {
                        //find messages grope and resolution
                        var message = this.HelperMessages.SingleOrDefault(m =>
                            m.WarningVolumeType == type && m.GetIsSendMessage(resolution));

                        if (message != null)
                        {
                            message.SendMessage(resolution, this.m_VolumeFactor, this.Symbol);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The disposed flag makes a repeat call return early. The four subscriber lists are
        /// emptied under a lock on the instance itself, not syncObj, and InfoStreams and the market
        /// state are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed) return;
            else this.disposed = true;

            lock (this)
            {
                this._refRT.Clear();
                this._refSL.Clear();
                this._refDOM.Clear();
                this._refHT.Clear();
            }
        }

        #endregion
    }

}
