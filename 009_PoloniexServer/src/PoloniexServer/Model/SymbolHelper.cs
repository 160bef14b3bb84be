/*
 * Caches the latest trade and order book for one exchange symbol and pushes them, packed with
 * Packer.ProtoPack, to the status-line, real-time tick and depth-of-market callbacks registered
 * through AddRef, while also keeping history subscriptions for lookup by request id. Each
 * UpdateTrade, UpdateOrderBook or UpdateOrderBookItem call changes the cache under the static
 * syncUpdate lock and then runs SendSL, SendRT and SendDOM. Those methods copy the matching
 * callbacks under the static syncObj lock and invoke them outside it. Every volume sent passes
 * through VerifyVolumeMultiplierWarning, which multiplies it by a per-symbol factor read from the
 * registry, bounds it to an integer range and may raise a warning message. Because the three locks
 * are static, every instance shares them, so updates for different symbols run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PoloniexServerProxy;
using PoloniexServer.Properties;
using BrineLia;
using IxteTo;
using IxteTo.DataFeeds;

namespace PoloniexServer.Model
{
    /// <summary>
    /// Вспомогательный класс данных для отдачи сообщений из временных кэш данных в соответствии с подпиской
    /// </summary>
    public class SymbolHelper : IDisposable
    {
        #region Volume Factors
        /// <summary>
        /// Registry key for volume factors: each symbol's multiplier is stored under this subkey of
        /// the main key, as a value named after SymbolJob.
        /// </summary>
        private static string RegMain = PoloniexServer.Properties.Resources.RegMain + "\\VolumeFactor";
        /// <summary>
        /// Static cache for the inversion flag, shared by all instances; it stays null until the
        /// first read of m_SymbolsInvert loads it from the registry.
        /// </summary>
        private static Nullable<bool> _m_SymbolsInvert = null;
        public string SymbolOriginal { get; private set; }
        /// <summary>
        /// Swaps the two underscore-separated halves of SymbolOriginal, recomputed on each read.
        /// </summary>
        public string SymbolInvert
        {
            get
            {
                return this.InvertSymbol(this.SymbolOriginal);
            }
        }
        /// <summary>
        /// Name used in every outgoing packet, in ToString and as the registry value name for the
        /// volume factor; it depends on the static inversion flag, so changing that flag changes it
        /// for all instances at once.
        /// </summary>
        public string SymbolJob
        {
            get
            {
                if (!m_SymbolsInvert)
                    return this.SymbolOriginal;
                else
                    return this.SymbolInvert;
            }
        }

        public long SymbolId { get; private set; }
        public bool IsShowMessageWarning { get; set; }
        /// <summary>
        /// Process-wide switch between original and inverted symbol names; the getter reads the
        /// registry once and caches the result, and the setter updates the cache and writes the
        /// registry immediately.
        /// </summary>
        public static bool m_SymbolsInvert
        {
            get
            {
                if (!_m_SymbolsInvert.HasValue)
                {
                    String value = "True";
                    RegHelpers.ReadRegistryString(Resources.RegMain, "SymbolsInvert", ref value, "True");
                    bool inv = true;
                    // Text that bool.TryParse cannot parse sets inv to false, because TryParse
                    // writes false to its out parameter on failure, overriding the initial true.
                    bool.TryParse(value, out inv);
                    _m_SymbolsInvert = inv;
                }
                return _m_SymbolsInvert.Value;
            }
            set
            {
                _m_SymbolsInvert = value;
                RegHelpers.SaveRegistryString(Resources.RegMain, "SymbolsInvert", _m_SymbolsInvert.Value.ToString());
            }
        }
        /// <summary>
        /// Per-instance cache of the volume factor, filled lazily on the first read of
        /// m_VolumeFactor.
        /// </summary>
        private Nullable<decimal> _m_VolumeFactor = null;
        public decimal m_VolumeFactor
        {
            get
            {
                if (!_m_VolumeFactor.HasValue)
                {
                    String volumeFactorStr = "10000";
                    // The value is read under the SymbolJob name current at first read; after that
                    // the cached value is kept even if the inversion flag changes, while the
                    // setter writes under whatever SymbolJob is at that moment.
                    RegHelpers.ReadRegistryString(RegMain, SymbolJob, ref volumeFactorStr, "10000");
                    decimal volumeFactorDecimal = 10000;
                    // Unparsable text leaves the factor at 0, since decimal.TryParse writes 0 to
                    // its out parameter on failure; every scaled volume then becomes 0 and counts
                    // as deficient in VerifyVolumeMultiplierWarning.
                    decimal.TryParse(volumeFactorStr, out volumeFactorDecimal);
                    _m_VolumeFactor = volumeFactorDecimal;
                }
                return _m_VolumeFactor.Value;
            }
            set
            {
                _m_VolumeFactor = value;
                RegHelpers.SaveRegistryString(RegMain, SymbolJob, _m_VolumeFactor.Value.ToString());
            }
        }
        #endregion

        #region Fields & private properties
        /// <summary>
        /// Stamped with local time by UpdateTrade and UpdateOrderBookItem, but not by
        /// UpdateOrderBook.
        /// </summary>
        public DateTime LastUpdateRT { get; set; }
        /// <summary>
        /// Subscription status, set and read only under syncObj through SetSubscribeStatus and
        /// GetIsSubscribdedStatus; nothing in the sending path reads it.
        /// </summary>
        private Boolean _isOpen { get; set; }
        //Collection warning message
        private List<HMsgVolumeMultipliyer> HelperMessages = new List<HMsgVolumeMultipliyer>()
        {
            new HMsgVolumeMultipliyer(TypeWarningVolume.Exceeded), 
            new HMsgVolumeMultipliyer(TypeWarningVolume.Deficiencyed)
        };
        /// <summary>
        /// Subscriber lists, one per request kind; each entry pairs a request with its callback and
        /// duplicates are allowed. Reads and changes go through syncObj, except the Any checks at
        /// the start of the Send methods and the clearing in Dispose.
        /// </summary>
        private List<RequestSymbolHelper<RTSymbolRequest, TOnRealTime>> _refRT = new List<RequestSymbolHelper<RTSymbolRequest, TOnRealTime>>();
        private List<RequestSymbolHelper<SymbolRequest, TOnStatusLine>> _refSL = new List<RequestSymbolHelper<SymbolRequest, TOnStatusLine>>();
        private List<RequestSymbolHelper<DOMSymbolRequest, TOnDOM>> _refDOM = new List<RequestSymbolHelper<DOMSymbolRequest, TOnDOM>>();
        private List<RequestSymbolHelper<HDataRequest, TOnHistory>> _refHT = new List<RequestSymbolHelper<HDataRequest, TOnHistory>>();

        /// <summary>
        /// Cached state starts as empty objects so the Send methods can read it before the first
        /// update arrives.
        /// </summary>
        Trade _trade = new Trade();
        OrderBook _orderBook = new OrderBook();
        #endregion

        #region Create & Dispose
        /// <summary>
        /// Stores only the identity and the warning switch; the volume factor and the inversion
        /// flag are loaded on first use.
        /// </summary>
        public SymbolHelper(String symbol, Int64 symbolId, bool isShowMessageWarning)
        {
            this.SymbolOriginal = symbol;
            this.SymbolId = symbolId;
            this.IsShowMessageWarning = isShowMessageWarning;
        }
        #endregion

        #region Publick methods
        /// <summary>
        /// Обновление вспомогательного кэш класса данных.
        /// </summary>
        /// <param name="trade">Данные Tick.</param>
        public void UpdateTrade(Trade trade)
        {
            // Merges the tick into the cached trade, then notifies status-line subscribers,
            // LAST_TRADE real-time subscribers and DOM subscribers, in that order. All of this
            // runs while syncUpdate is held, so no other update can change the cache mid-send.
            lock (syncUpdate)
            {
                _trade.Update(trade);
                LastUpdateRT = DateTime.Now;
                SendSL();
                SendRT(FieldType.LAST_TRADE);
                SendDOM();
            }
        }

        private bool _syncCallUpdateTradePrevCorrect = false;
        /// <summary>
        /// First half of a two-step handshake with UpdateTradePrevCorrect. With isSyncCall true the
        /// flag acts as a claim: a check made while a claim is pending returns false, a check that
        /// finds no correction needed releases the claim, and a check returning true keeps it until
        /// UpdateTradePrevCorrect or ClearSyncCallUpdateTradePrevCorrect clears it. timeSpan
        /// returns the cached trade's UTC time, or DateTime.MinValue when no trade time is known.
        /// </summary>
        public bool IsCallUpdateTradePrevCorrect(bool isSyncCall, out DateTime timeSpan)
        {
            bool result = false;
            lock (syncUpdate)
            {
                timeSpan = DateTime.MinValue;
                if (isSyncCall)
                {
                    if (_syncCallUpdateTradePrevCorrect)
                        return false;
                    else
                        _syncCallUpdateTradePrevCorrect = true;
                }
                if (_trade.UnixTime > 0)
                {
                    // UnixTime counts seconds since the UTC epoch; a value of 90 gives a time 90
                    // seconds past it, whose Date is the epoch day itself. The result is true when
                    // the previous-close correction is dated before that day.
                    timeSpan = epoch.Add(TimeSpan.FromSeconds(_trade.UnixTime));
                    result = _trade.DT_PrevCloseCorrect < timeSpan.Date;
                }
                // Stores the result, so a false check frees the claim at once and only a true
                // check leaves it set.
                if (isSyncCall)
                    _syncCallUpdateTradePrevCorrect = result;
            }
            return result;
        }
        /// <summary>
        /// Second half of the handshake: with isSyncCall true it runs only after a matching check
        /// returned true, and it clears the claim before applying the chart data, so each
        /// successful check allows at most one correction.
        /// </summary>
        public void UpdateTradePrevCorrect(bool isSyncCall, ChartData data, DateTime timeSpan)
        {
            lock (syncUpdate)
            {
                if (isSyncCall)
                {
                    if (!_syncCallUpdateTradePrevCorrect)
                        return;
                    else
                        _syncCallUpdateTradePrevCorrect = false;
                }
                _trade.PrevCorrect(data, timeSpan);
            }
        }
        /// <summary>
        /// Releases a claim left by IsCallUpdateTradePrevCorrect when the caller will not go on to
        /// UpdateTradePrevCorrect; without this, every later synchronized check would return false.
        /// </summary>
        public void ClearSyncCallUpdateTradePrevCorrect()
        {
            lock (syncUpdate)
            {
                _syncCallUpdateTradePrevCorrect = false;
            }
        }

        private bool _syncCallUpdateTradeCorrect = false;
        /// <summary>
        /// Uses the same claim pattern as IsCallUpdateTradePrevCorrect, with its own flag, for the
        /// total-size correction. It still needs a known trade time, but the condition is that the
        /// last total-size correction is earlier than the current local time.
        /// </summary>
        public bool IsCallUpdateTradeCorrect(bool isSyncCall, out DateTime timeSpan)
        {
            bool result = false;
            lock (syncUpdate)
            {
                timeSpan = DateTime.MinValue;
                if (isSyncCall)
                {
                    if (_syncCallUpdateTradeCorrect)
                        return false;
                    else
                        _syncCallUpdateTradeCorrect = true;
                }
                if (_trade.UnixTime > 0)
                {
                    timeSpan = epoch.Add(TimeSpan.FromSeconds(_trade.UnixTime));
                    result = _trade.DT_TotalSizeCorrect < DateTime.Now;
                }
                if (isSyncCall)
                    _syncCallUpdateTradeCorrect = result;
            }
            return result;
        }
        /// <summary>
        /// Runs the total-size correction under the claim taken by IsCallUpdateTradeCorrect; with
        /// isSyncCall false it applies unconditionally.
        /// </summary>
        public void UpdateTradeCorrect(bool isSyncCall, ChartData data)
        {
            lock (syncUpdate)
            {
                if (isSyncCall)
                {
                    if (!_syncCallUpdateTradeCorrect)
                        return;
                    else
                        _syncCallUpdateTradeCorrect = false;
                }
                _trade.TradeCorrect(data, 120);
            }
        }
        /// <summary>
        /// Releases the total-size claim when the correction step will not follow.
        /// </summary>
        public void ClearSyncCallUpdateTradeCorrect()
        {
            lock (syncUpdate)
            {
                _syncCallUpdateTradeCorrect = false;
            }
        }

        /// <summary>
        /// Обновление вспомогательного кэш класса данных.
        /// </summary>
        /// <param name="book">Данные стакана цен.</param>
        public void UpdateOrderBook(OrderBook book)
        {
            lock (syncUpdate)
            {
                // Replaces the cached book with the one passed instead of merging into it; ask and
                // bid ticks are then both sent, without the change checks used by
                // UpdateOrderBookItem.
                _orderBook = book;

                SendSL();
                SendRT(FieldType.ASK);
                SendRT(FieldType.BID);
                SendDOM();
            }
        }
        /// <summary>
        /// Обновление вспомогательного кэш класса данных.
        /// </summary>
        /// <param name="item">Данные единичной позиции в стакане цен.</param>
        public void UpdateOrderBookItem(OrderBookItem item)
        {
            lock (syncUpdate)
            {
                _orderBook.Update(item);
                LastUpdateRT = DateTime.Now;
                // Nothing is sent when the book reports the item changed nothing relevant; ask and
                // bid ticks go out only for the side that changed.
                if (_orderBook.IsActualUpdate)
                {
                    SendSL();
                    if (_orderBook.IsActualUpdateAsk)
                        SendRT(FieldType.ASK);
                    if (_orderBook.IsActualUpdateBid)
                        SendRT(FieldType.BID);
                    SendDOM();
                }
            }
        }

        /// <summary>
        /// Установка статуса подписанности симола для данного помошника
        /// </summary>
        /// <param name="isOpen"></param>
        public void SetSubscribeStatus(Boolean isOpen)
        {
            // Uses the static syncObj, so it contends with subscription changes on every instance.
            lock (syncObj)
            {
                _isOpen = isOpen;
            }
        }
        /// <summary>
        /// Получение статуса подписанности симвла для данного помошника.
        /// </summary>
        /// <returns></returns>
        public Boolean GetIsSubscribdedStatus()
        {
            Boolean temp = false;
            lock (syncObj)
            {
                temp = _isOpen;
            }
            return temp;
        }

        /// <summary>
        /// Сохранение во вспомогательном классе информации (отитранированной с подпиской - RequestID) 
        /// для последуещей рассылки данных из временных кэш данных
        /// </summary>
        /// <typeparam name="T1">Преобразуется к типу запроса (RTSymbolRequest, HDataRequest или SymbolRequest)</typeparam>
        /// <typeparam name="T2">Преобразуется в типу обратного вызова (TOnRealTime, TOnHistory, TOnStatusLine или TOnDOM)</typeparam>
        /// <param name="requestData">Тип запроса</param>
        /// <param name="sinkCallback">Тип обратного вызова</param>
        /// <see cref="RTSymbolRequest"/>
        /// <see cref="TOnRealTime"/>
        public void AddRef<T1, T2>(T1 requestData, T2 sinkCallback)
        {
            // Dispatches on the runtime types of the request and the callback, not on T1 and T2. A
            // SymbolRequest paired with a callback that is neither TOnStatusLine nor TOnDOM is
            // ignored without error, while any other unmatched request type throws. Adding the
            // same pair twice adds two entries, so that callback is called twice per send.
            TOnDOM sinkDom = null;
            lock (syncObj)
            {
                if (requestData is RTSymbolRequest && sinkCallback is TOnRealTime)
                {
                    _refRT.Add(new RequestSymbolHelper<RTSymbolRequest, TOnRealTime>(requestData as RTSymbolRequest, sinkCallback as TOnRealTime));
                }
                else
                    if(requestData is HDataRequest && sinkCallback is TOnHistory)
                    {
                        _refHT.Add(new RequestSymbolHelper<HDataRequest, TOnHistory>(requestData as HDataRequest, sinkCallback as TOnHistory));
                    }
                    else
                        if (requestData is SymbolRequest)
                        {
                            if (sinkCallback is TOnStatusLine)
                            {
                                _refSL.Add(new RequestSymbolHelper<SymbolRequest, TOnStatusLine>(requestData as SymbolRequest, sinkCallback as TOnStatusLine));
                            }
                            else
                                if (sinkCallback is TOnDOM)
                                {
                                    sinkDom = sinkCallback as TOnDOM;
                                    // A new DOM subscriber is remembered so it can get a snapshot
                                    // of the current book at once instead of waiting for the next
                                    // update.
                                    _refDOM.Add(new RequestSymbolHelper<DOMSymbolRequest, TOnDOM>(requestData as DOMSymbolRequest, sinkDom));
                                }
                        }
                        else
                            throw new Exception("Unknown incoming request data");
            }
            // The snapshot runs on a new thread after syncObj is released, so the caller returns
            // without waiting for syncUpdate. SendDOM with this sink sends only to entries holding
            // it, at the largest depth any DOM subscriber asked for.
            if (sinkDom != null)
                new System.Threading.Thread(new System.Threading.ThreadStart(() => { lock (syncUpdate) { this.SendDOM(sinkDom); } })).Start();
        }
        /// <summary>
        /// Проверка - есть ли ссылки (подписанные) на поставщика?
        /// </summary>
        /// <returns>Возвращает true - если есть хотя бы одна ссылка на поставщика</returns>
        public Boolean GetIsContainsRefStream()
        {
            // History subscriptions are not counted, so only real-time, status-line or DOM entries
            // make this true.
            Boolean temp = false;
            lock (syncObj)
            {
                temp = _refRT.Any() || _refSL.Any() || _refDOM.Any();
            }
            return temp;
        }
        /// <summary>
        /// Получение соответствия в данном экземпляре класса. Сохранение транслируемой ссылки
        /// с подпиской (RequestID), для последующей отдачи клиенту запрашиваемой информации.
        /// </summary>
        /// <param name="mReqId">RequestId со стороны клиента</param>
        /// <returns></returns>
        public RequestSymbolHelper<HDataRequest, TOnHistory> GetIsContainsRefHistory(Int32 mReqId)
        {
            RequestSymbolHelper<HDataRequest, TOnHistory> result = null;
            lock (syncObj)
            {
                // Returns null when no history entry has this id; SingleOrDefault throws
                // InvalidOperationException if two entries share it.
                result = _refHT.SingleOrDefault(s => s.RequestData.RequestID == mReqId);
            }
            return result;
        }
        /// <summary>
        /// Удаление ссылки на поставщика (подписанного). 
        /// </summary>
        /// <param name="requestData">Тип запроса</param>
        /// <param name="sinkCallback">Тип обратного вызова</param>
        public void RemoveRef<T1, T2>(T1 requestData, T2 sinkCallback)
        {
            lock (syncObj)
            {
                // Each branch removes only the first entry matching the request keys and the
                // callback, compared with delegate equality; with duplicates registered, one call
                // removes one of them. A missing entry is ignored.
                if (requestData is RTSymbolRequest && sinkCallback is TOnRealTime)
                {
                    RTSymbolRequest reqData = requestData as RTSymbolRequest;
                    TOnRealTime reqSink = sinkCallback as TOnRealTime;

                    // Real-time entries match on field, symbol and callback, so a callback
                    // subscribed to several fields stays registered for the others.
                    var item = _refRT.FirstOrDefault(r => r.RequestData.Field == reqData.Field && r.RequestData.Symbol == reqData.Symbol && r.SinkCallback == reqSink);
                    if (item != null)
                        _refRT.Remove(item);
                }
                else
                    if (requestData is HDataRequest && sinkCallback is TOnHistory)
                    {
                        HDataRequest reqData = requestData as HDataRequest;
                        TOnHistory reqSink = sinkCallback as TOnHistory;

                        // History entries match on request id and callback.
                        var item = _refHT.FirstOrDefault(r => r.RequestData.RequestID == reqData.RequestID && r.SinkCallback == reqSink);
                        if (item != null)
                            _refHT.Remove(item);
                    }
                    else
                        if (requestData is SymbolRequest)
                        {
                            if (sinkCallback is TOnStatusLine)
                            {
                                SymbolRequest reqData = requestData as SymbolRequest;
                                TOnStatusLine reqSink = sinkCallback as TOnStatusLine;

                                // Status-line entries, and DOM entries below, match only on symbol
                                // and callback; other request settings play no part.
                                var item = _refSL.FirstOrDefault(r => r.RequestData.Symbol == reqData.Symbol && r.SinkCallback == reqSink);
                                if (item != null)
                                    _refSL.Remove(item);

                            }
                            else
                                if (sinkCallback is TOnDOM)
                                {
                                    DOMSymbolRequest reqData = requestData as DOMSymbolRequest;
                                    TOnDOM reqSink = sinkCallback as TOnDOM;

                                    var item = _refDOM.FirstOrDefault(r => r.RequestData.Symbol == reqData.Symbol && r.SinkCallback == reqSink);
                                    if (item != null)
                                        _refDOM.Remove(item);
                                }
                        }
                        else
                            throw new Exception("Unknown incoming request data");
            }
        }
        #endregion

        #region Sending private methods
        /// <summary>
        /// Отдача подписанным на статус лайн информации из временных данных. 
        /// </summary>
        void SendSL()
        {
            // Called with syncUpdate held. The Any check runs without syncObj as a quick skip, and
            // the callback list is copied under syncObj later.
            if (_refSL.Any())
            {
                OrderBookItem orderBookItemAsk = _orderBook.Ask;
                OrderBookItem orderBookItemBid = _orderBook.Bid;

                // Best ask and bid are sent with scaled tick volumes; a missing side, or a last
                // trade price of zero or below, is sent as PricePoint.Empty.
                PoloniexServerProxy.PricePoint priceAsk = PoloniexServerProxy.PricePoint.Empty;
                if (orderBookItemAsk != null)
                    priceAsk = new PoloniexServerProxy.PricePoint(orderBookItemAsk.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)orderBookItemAsk.Amount)));

                PoloniexServerProxy.PricePoint priceBid = PoloniexServerProxy.PricePoint.Empty;
                if (orderBookItemBid != null)
                    priceBid = new PoloniexServerProxy.PricePoint(orderBookItemBid.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)orderBookItemBid.Amount)));

                PoloniexServerProxy.PricePoint pricePoint = PoloniexServerProxy.PricePoint.Empty;
                if (_trade.Price > 0)
                    pricePoint = new PoloniexServerProxy.PricePoint(_trade.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)_trade.Size)));

                // Packs one StatusLine with the total size scaled at day resolution. While
                // DT_TotalSizeCorrect is still DateTime.MinValue, the scaling runs in verify-only
                // mode, so no warning is raised for a total that has not been corrected yet.
                byte[] data = Packer.ProtoPack(
                    new StatusLine[] { 
                        new StatusLine(this.SymbolJob,
                            _trade.LastActualTickTime, 
                            priceAsk, priceBid, 
                            pricePoint, 
                            _trade.PrevClose,
                            _trade.Open, 
                            _trade.High, 
                            _trade.Low, 
                            VerifyVolumeMultiplierWarning(Resolution.Day, _trade.TotalSize, _trade.DT_TotalSizeCorrect == DateTime.MinValue)
                        ) 
                    }
                );

                TOnStatusLine[] sinks = null;
                // Callbacks are copied under syncObj and called after releasing it, so AddRef or
                // RemoveRef on another thread cannot change the list during the loop.
                lock (syncObj)
                {
                    sinks = this._refSL.Select(r => r.SinkCallback).ToArray();
                }
                if (sinks != null)
                    foreach (TOnStatusLine item in sinks)
                        this._fire_impl(item, data);
            }
        }

        public void _fire_impl(TOnStatusLine _delegate, Byte[] data)
        {
            if (Object.ReferenceEquals(_delegate, null))
                return;
            // Walks the invocation list so a multicast callback is called target by target; an
            // exception from one target is traced and the remaining targets still receive the
            // data.
            foreach (var invoker in _delegate.GetInvocationList())
            {
                TOnStatusLine sink = (TOnStatusLine)invoker;
                try
                {
                    sink(data);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Метод отдачи информации из временных данных в соответствии с подпиской на тики
        /// </summary>
        void SendRT(FieldType field)
        {
            // Only subscribers to the given field are served; when there are none, no packet is
            // built.
            if (_refRT.Any(s => s.RequestData.Field == field))
            {
                Byte[] data = null;
                // LAST_TRADE needs a price above zero, and ASK or BID a best level. Otherwise, and
                // for any other field, data stays null and nothing is sent. Each tick carries the
                // time of its own source.
                switch (field)
                {
                    case FieldType.LAST_TRADE:
                        if (_trade.Price > 0)
                        {
                            PoloniexServerProxy.PricePoint pp = new PoloniexServerProxy.PricePoint(_trade.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)_trade.Size)));
                            data = Packer.ProtoPack(new RTTick[] { new RTTick(field, pp, _trade.LastActualTickTime, SymbolJob) });
                        }
                        break;
                    case FieldType.ASK:
                        OrderBookItem orderBookItemAsk = _orderBook.Ask;
                        if (orderBookItemAsk != null)
                        {
                            PoloniexServerProxy.PricePoint pp = new PoloniexServerProxy.PricePoint(orderBookItemAsk.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)orderBookItemAsk.Amount)));
                            data = Packer.ProtoPack(new RTTick[] { new RTTick(field, pp, _orderBook.LastActualTickAsk, SymbolJob) });
                        }
                        break;
                    case FieldType.BID:
                        OrderBookItem orderBookItemBid = _orderBook.Bid;
                        if (orderBookItemBid != null)
                        {
                            PoloniexServerProxy.PricePoint pp = new PoloniexServerProxy.PricePoint(orderBookItemBid.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)orderBookItemBid.Amount)));
                            data = Packer.ProtoPack(new RTTick[] { new RTTick(field, pp, _orderBook.LastActualTickBid, SymbolJob) });
                        }
                        break;
                }

                if (data != null)
                {
                    TOnRealTime[] sinks = null;
                    lock (syncObj)
                    {
                        // Filters by field again on the copy taken under syncObj.
                        sinks = _refRT.Where(r => r.RequestData.Field == field).Select(r => r.SinkCallback).ToArray();
                    }
                    if(sinks != null)
                        foreach(TOnRealTime item in sinks)
                            this._fire_impl(item, data);
                }
            }
        }

        /// <summary>
        /// Same per-target invocation with error tracing as the status-line overload.
        /// </summary>
        public void _fire_impl(TOnRealTime _delegate, Byte[] data)
        {
            if (Object.ReferenceEquals(_delegate, null))
                return;
            foreach (var invoker in _delegate.GetInvocationList())
            {
                TOnRealTime sink = (TOnRealTime)invoker;
                try
                {
                    sink(data);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Метод отдачи информации из временных данных в соответствии с подпиской на стакан цен
        /// </summary>
        private void SendDOM(TOnDOM sink = null)
        {
            // Checked again under syncObj below, because the list may empty between the two
            // checks; count then becomes 0 and the method returns.
            if (_refDOM.Any())
            {
                Int32 count = 10;
                DateTime dtOrder = DateTime.MinValue;

                lock (syncObj)
                {
                    // One depth serves all subscribers: the largest Count requested. With requests
                    // of 5 and 20, everyone gets 20 slots per side.
                    if (_refDOM.Any())
                        count = _refDOM.Max(r => r.RequestData.Count);
                    else
                        count = 0;
                }

                // No depth packet is built unless both sides of the book hold at least one level.
                if (count <= 0 || _orderBook.Sells == null || !_orderBook.Sells.Any() || _orderBook.Buys == null || !_orderBook.Buys.Any())
                    return;

                PoloniexServerProxy.PricePoint pp = PoloniexServerProxy.PricePoint.Empty;
                if (_trade.Price > 0)
                {
                    // DOM volumes use the UInt64 limit (isTickLong) instead of the UInt32 limit
                    // used for other tick volumes.
                    pp = new PoloniexServerProxy.PricePoint(_trade.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)_trade.Size, false, true)));
                    dtOrder = _trade.LastActualTickTime;
                }
                // The packet time is the later of the last trade time and the book's last change.
                if (dtOrder < _orderBook.LastActualTick)
                    dtOrder = _orderBook.LastActualTick;

                // Sells are ordered lowest price first and buys highest first, so index 0 on each
                // side is the best price.
                Double[] sells = _orderBook.Sells.Keys.OrderBy(v => v).ToArray();
                Double[] buys = _orderBook.Buys.Keys.OrderByDescending(v => v).ToArray();

                // The arrays always have count slots, and slots beyond the levels the book holds
                // stay null. With count 10 and 3 sell levels, ppSells[3] to ppSells[9] are null.
                PoloniexServerProxy.PricePoint[] ppSells = new PoloniexServerProxy.PricePoint[count];
                PoloniexServerProxy.PricePoint[] ppBuys = new PoloniexServerProxy.PricePoint[count];

                for (Int32 i = 0; i < count; i++)
                {
                    if (i < sells.Length)
                    {
                        OrderBookItem item = _orderBook.Sells[sells[i]];
                        ppSells[i] = new PoloniexServerProxy.PricePoint(item.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)item.Amount, false, true)));
                    }
                    if (i < buys.Length)
                    {
                        OrderBookItem item = _orderBook.Buys[buys[i]];
                        ppBuys[i] = new PoloniexServerProxy.PricePoint(item.Price, Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)item.Amount, false, true)));
                    }
                }

                byte[] data = Packer.ProtoPack(new DOMData[] { new DOMData(this.SymbolJob, ppSells, ppBuys, pp, dtOrder) });
                TOnDOM[] sinks = null;
                lock (syncObj)
                {
                    // A null sink sends to every DOM subscriber; a given sink limits the send to
                    // entries holding that callback, as in the AddRef snapshot.
                    sinks = _refDOM.Where(
                        r => sink == null || r.SinkCallback == sink
                        ).Select(r => r.SinkCallback).ToArray();
                }
                if (sinks != null)
                    foreach (TOnDOM item in sinks)
                        this._fire_impl(item, data);
            }
        }

        /// <summary>
        /// Same per-target invocation with error tracing as the other overloads.
        /// </summary>
        public void _fire_impl(TOnDOM _delegate, Byte[] data)
        {
            if (Object.ReferenceEquals(_delegate, null))
                return;
            foreach (var invoker in _delegate.GetInvocationList())
            {
                TOnDOM sink = (TOnDOM)invoker;
                try
                {
                    sink(data);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// Scales a raw volume by m_VolumeFactor and bounds it for the resolution. Tick uses
        /// UInt32.MaxValue, or UInt64.MaxValue when isTickLong; Minute and Day use UInt64.MaxValue;
        /// any other resolution returns value unscaled and unchecked. Scaled values under 1 are
        /// returned unchanged but flagged deficient. Values above the limit are clamped and flagged
        /// exceeded. The clamp also applies in verify-only mode, which only suppresses the warning.
        /// </summary>
        public decimal VerifyVolumeMultiplierWarning(Resolution resolution, decimal value, bool isVerifyOnly = false, bool isTickLong = false)
        {
            decimal maxValue = 0;
            switch (resolution)
            {
                case Resolution.Tick:
                    maxValue = isTickLong ? Convert.ToDecimal(UInt64.MaxValue) : Convert.ToDecimal(UInt32.MaxValue);
                    break;
                case Resolution.Minute:
                case Resolution.Day:
                    maxValue = Convert.ToDecimal(UInt64.MaxValue);
                    break;
                default:
                    return value;
            }
            decimal volume = value * this.m_VolumeFactor;
            TypeWarningVolume type = TypeWarningVolume.None;
            // With factor 10000, an amount of 0.00005 scales to 0.5 and is flagged deficient, and
            // a zero amount is always deficient. At Tick without isTickLong, 500000 scales to
            // 5000000000, which is above 4294967295, so 4294967295 is returned.
            if (volume < 1)
            {
                type = TypeWarningVolume.Deficiencyed;
            }
            else
                if (volume > maxValue)
                {
                    volume = maxValue;
                    type = TypeWarningVolume.Exceeded;
                }
            // Warnings are skipped when only verifying, when this instance has warnings switched
            // off, or when the volume is in range.
            if (isVerifyOnly || !this.IsShowMessageWarning || type == TypeWarningVolume.None)
                return volume;

            HMsgVolumeMultipliyer helperMsg;
            lock (syncWarningMessages)
            {
                // HelperMessages holds one Exceeded and one Deficiencyed entry. Once all of them
                // report IsAllSends, nothing further is looked up. Otherwise the entry for this
                // warning type is asked whether it still sends for this resolution, and if so it
                // sends with the factor and the symbol name.
                if (HelperMessages.Any(m => !m.IsAllSends))
                {
                    helperMsg = HelperMessages.SingleOrDefault(m => m.WarningVolumeType == type && m.GetIsSendMessage(resolution) == true);
                    if (helperMsg != null)
                        helperMsg.SendMessage(resolution, this.m_VolumeFactor, this.SymbolJob);
                }
            }
            return volume;
        }
        #region Model methods
        /// <summary>
        /// Splits on '_' and joins the first two parts in reverse order, so "AAA_BBB" becomes
        /// "BBB_AAA". Parts after the second are dropped, and a name without '_' throws
        /// IndexOutOfRangeException.
        /// </summary>
        private String InvertSymbol(String symbol)
        {
            String[] tempData = symbol.Split('_');
            return String.Format("{0}_{1}", tempData[1], tempData[0]);
        }
        #endregion

        #region Overrides Methods
        /// <summary>
        /// Returns the name used in packets, so it follows the inversion setting.
        /// </summary>
        public override String ToString()
        {
            return this.SymbolJob;
        }

        /// <summary>
        /// Volatile so that a Dispose on another thread sees the flag once it is set and returns
        /// early.
        /// </summary>
        private volatile bool disposed;
        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;

            // Locks on the instance itself, not on syncObj. Only the four subscriber lists are
            // cleared; the cached trade, book and flags remain.
            lock (this)
            {
                _refRT.Clear();
                _refSL.Clear();
                _refDOM.Clear();
                _refHT.Clear();
            }
        }
        #endregion
        /// <summary>
        /// UTC Unix epoch, used to turn the trade's UnixTime seconds into a DateTime.
        /// </summary>
        private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        #region Static locks Obj
        /// <summary>
        /// syncObj guards the subscriber lists and subscription status. syncUpdate serializes cache
        /// changes with their sends and the correction handshakes. syncWarningMessages guards
        /// warning sends. Being static, each lock is shared by all instances.
        /// </summary>
        private static object syncObj = new object();
        private static object syncUpdate = new object();
        private static object syncWarningMessages = new object();
        #endregion
    }
}
