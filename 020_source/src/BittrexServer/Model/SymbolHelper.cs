/*
 * Keeps the live market state for one symbol, meaning its last trade and its order book, and
 * pushes packed status-line, real-time tick and depth-of-market snapshots to subscriber callbacks.
 * Trade and order book updates run under a static lock that all instances share: they change the
 * state, build packets with Packer.ProtoPack and call each subscriber's delegate. Subscriptions
 * enter through the generic AddRef and RemoveRef, which sort them by runtime type into four lists
 * guarded by a second static lock. Volumes are scaled by a per-symbol factor kept in the registry
 * and are clamped to a range. Check-then-update method pairs with claim flags let a synchronized
 * caller run each trade correction once.
 */
using BittrexServer.Properties;
using Bittrex.Net.Objects;
using BittrexServerProxy;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxteTo;
using IxteTo.DataFeeds;
using System.Threading;

namespace BittrexServer.Model
{
  public class SymbolHelper : IDisposable
  {
    /// <summary>
    /// Registry key for the volume factors; each symbol is stored as a separate value under it,
    /// named by Symbol.
    /// </summary>
    private static string RegMain = Resources.RegMain + "\\VolumeFactor";

    private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// These locks are static, so all SymbolHelper instances share them. syncObj guards the
    /// subscriber lists and _isOpen, syncUpdate guards _trade and _orderBook, and
    /// syncWarningMessages guards HelperMessages. Where two are nested, syncUpdate is taken first
    /// and syncObj inside it.
    /// </summary>
    private static object syncObj = new object();
    private static object syncUpdate = new object();
    private static object syncWarningMessages = new object();

    /// <summary>
    /// Cache for m_VolumeFactor; it stays null until the first read.
    /// </summary>
    private decimal? _m_VolumeFactor;

    /// <summary>
    /// Holds one helper per warning type, because VerifyVolumeMultiplierWarning picks a helper with
    /// SingleOrDefault on the type.
    /// </summary>
    private List<HMsgVolumeMultipliyer> HelperMessages = new List<HMsgVolumeMultipliyer>
      {
        new HMsgVolumeMultipliyer(TypeWarningVolume.Exceeded),
        new HMsgVolumeMultipliyer(TypeWarningVolume.Deficiencyed),
      };

    /// <summary>
    /// Subscriber lists by stream type. They change only under syncObj, and the Send methods copy
    /// their delegates under syncObj before calling them.
    /// </summary>
    private List<RequestSymbolHelper<RTSymbolRequest, TOnRealTime>> _refRT = new List<RequestSymbolHelper<RTSymbolRequest, TOnRealTime>>();
    private List<RequestSymbolHelper<SymbolRequest, TOnStatusLine>> _refSL = new List<RequestSymbolHelper<SymbolRequest, TOnStatusLine>>();
    private List<RequestSymbolHelper<DOMSymbolRequest, TOnDOM>> _refDOM = new List<RequestSymbolHelper<DOMSymbolRequest, TOnDOM>>();
    private List<RequestSymbolHelper<HDataRequest, TOnHistory>> _refHT = new List<RequestSymbolHelper<HDataRequest, TOnHistory>>();
    private Trade _trade = new Trade();
    private OrderBook _orderBook = new OrderBook();

    /// <summary>
    /// Claim flags for the synchronized correction calls. An IsCall...(true) call that returns true
    /// sets the flag, and the matching Update... or Clear... call resets it.
    /// </summary>
    private bool _syncCallUpdateTradePrevCorrect;
    private bool _syncCallUpdateTradeCorrect;

    private volatile bool disposed = false;

    public SymbolHelper(string symbol, bool isShowMessageWarning)
    {
      Symbol = symbol;
      IsShowMessageWarning = isShowMessageWarning;
    }

    public string Symbol { get; private set; }
    public bool IsShowMessageWarning { get; set; }

    public decimal m_VolumeFactor
    {
      get
      {
        // Reads the symbol's registry string on the first get, with "10000" as the fallback,
        // parses it and caches it. After that the registry is read again only if a set replaces
        // the cached value.
        if (!_m_VolumeFactor.HasValue)
        {
          var vu = "10000";
          RegHelpers.ReadRegistryString(RegMain, Symbol, ref vu, "10000");
          var deg = Convert.ToDecimal(10000);
          decimal.TryParse(vu, out deg);
          _m_VolumeFactor = deg;
        }

        return _m_VolumeFactor.Value;
      }

      // Caches the new factor and writes it back to the registry as a string, so later instances
      // for this symbol pick it up.
      set
      {
        _m_VolumeFactor = value;
        RegHelpers.SaveRegistryString(RegMain, Symbol, _m_VolumeFactor.Value.ToString());
      }
    }

    public DateTime LastUpdateRT { get; set; }

    private bool _isOpen { get; set; }

    /// <summary>
    /// Merges the trade and sends the status line, the RT_LAST tick and the DOM, all under
    /// syncUpdate, so every packet is built from the same state. LastUpdateRT records local time,
    /// not the trade time.
    /// </summary>
    public void UpdateTrade(Trade trade)
    {
      lock (syncUpdate)
      {
        _trade.Update(trade);
        LastUpdateRT = DateTime.Now;
        SendSL();
        SendRT(FieldType.RT_LAST);
        SendDOM();
      }
    }

    /// <summary>
    /// Returns true when a trade exists and the previous-close correction date is before the
    /// trade's calendar date. With isSyncCall the flag works as a claim: while it is held, calls
    /// return false. For example, if a trade arrives on day D and the last correction was on D-1,
    /// the first sync call returns true and keeps the claim, and a second sync call returns false
    /// until UpdateTradePrevCorrect or ClearSyncCallUpdateTradePrevCorrect releases it.
    /// </summary>
    public bool IsCallUpdateTradePrevCorrect(bool isSyncCall, out DateTime timeSpan)
    {
      var result = false;

      lock (syncUpdate)
      {
        // If no trade has arrived, timeSpan stays DateTime.MinValue and the result stays false.
        timeSpan = DateTime.MinValue;

        if (isSyncCall)
        {
          if (_syncCallUpdateTradePrevCorrect)
            return result;

          _syncCallUpdateTradePrevCorrect = true;
        }

        if (_trade.TradeTime > DateTime.MinValue)
        {
          timeSpan = _trade.TradeTime;

          result = _trade.DT_PrevCloseCorrect < timeSpan.Date;
        }

        // The claim is kept only when a correction is due, so a false result leaves later calls
        // free to check again.
        if (isSyncCall)
          _syncCallUpdateTradePrevCorrect = result;
      }

      return result;
    }
    /// <summary>
    /// In sync mode the candle is applied only if the claim is held, and the claim is released. A
    /// second call without a new claim does nothing.
    /// </summary>
    public void UpdateTradePrevCorrect(bool isSyncCall, BittrexCandle data, DateTime timeSpan)
    {
      lock (syncUpdate)
      {
        if (isSyncCall)
        {
          if (!_syncCallUpdateTradePrevCorrect)
            return;

          _syncCallUpdateTradePrevCorrect = false;
        }

        _trade.PrevCorrect(data, timeSpan);
      }
    }
    /// <summary>
    /// Releases a claim from IsCallUpdateTradePrevCorrect without applying data, so later sync
    /// checks can return true again.
    /// </summary>
    public void ClearSyncCallUpdateTradePrevCorrect()
    {
      lock (syncUpdate)
      {
        _syncCallUpdateTradePrevCorrect = false;
      }
    }

    /// <summary>
    /// Same claim pattern as IsCallUpdateTradePrevCorrect. Here a correction is due whenever
    /// DT_TotalSizeCorrect is earlier than the current local time and a trade exists.
    /// </summary>
    public bool IsCallUpdateTradeCorrect(bool isSyncCall, out DateTime timeSpan)
    {
      var result = false;

      lock (syncUpdate)
      {
        timeSpan = DateTime.MinValue;

        if (isSyncCall)
        {
          if (_syncCallUpdateTradeCorrect)
            return result;

          _syncCallUpdateTradeCorrect = true;
        }

        if (_trade.TradeTime > DateTime.MinValue)
        {
          timeSpan = _trade.TradeTime;

          result = _trade.DT_TotalSizeCorrect < DateTime.Now;
        }

        if (isSyncCall)
          _syncCallUpdateTradeCorrect = result;
      }

      return result;
    }
    /// <summary>
    /// In sync mode the candle is applied only while the claim from IsCallUpdateTradeCorrect is
    /// held, and the claim is released.
    /// </summary>
    public void UpdateTradeCorrect(bool isSyncCall, BittrexCandle data)
    {
      lock (syncUpdate)
      {
        if (isSyncCall)
        {
          if (!_syncCallUpdateTradeCorrect)
            return;

          _syncCallUpdateTradeCorrect = false;
        }

        _trade.TradeCorrect(data, 120);
      }
    }
    /// <summary>
    /// Releases the total-size claim without applying data.
    /// </summary>
    public void ClearSyncCallUpdateTradeCorrect()
    {
      lock (syncUpdate)
      {
        _syncCallUpdateTradeCorrect = false;
      }
    }

    public void UpdateOrderBook(OrderBookItem[] items)
    {
      lock (syncUpdate)
      {
        if (items == null)
          return;

        // The first item is passed to OrderBook.Update with true and each later item with false.
        var sendUpdate = true;
        foreach (var item in items)
        {
          _orderBook.Update(item, sendUpdate);
          sendUpdate = false;
        }

        _orderBook.Correct();

        // Packets go out only when the book reports an actual change. An ask or bid tick is sent
        // only for a side that changed, while the status line and the DOM go out for any change.
        if (_orderBook.IsActualUpdate)
        {
          SendSL();

          if (_orderBook.IsActualUpdateAsk)
            SendRT(FieldType.RT_ASK);
          if (_orderBook.IsActualUpdateBid)
            SendRT(FieldType.RT_BID);

          SendDOM();
        }
      }
    }

    /// <summary>
    /// Closing a subscription swaps in an empty order book under syncUpdate, so quotes and depth
    /// are rebuilt from later updates. The trade state is kept.
    /// </summary>
    public void SetSubscribeStatus(bool isOpen)
    {
      lock (syncObj)
      {
        _isOpen = isOpen;
      }

      if (!isOpen)
      {
        lock (syncUpdate)
        {
          _orderBook = new OrderBook();
        }
      }
    }

    public bool GetIsSubscribdedStatus()
    {
      var result = false;
      lock (syncObj)
        result = _isOpen;

      return result;
    }

    /// <summary>
    /// Sorts a subscription by runtime type. RT and history requests are tested first, and a
    /// SymbolRequest is then split into status-line or DOM by its sink type. Any other request type
    /// throws.
    /// </summary>
    public void AddRef<T1, T2>(T1 requestData, T2 sinkCallback)
    {
      TOnDOM sinkDom = null;

      lock (syncObj)
      {
        if (requestData is RTSymbolRequest && sinkCallback is TOnRealTime)
          _refRT.Add(new RequestSymbolHelper<RTSymbolRequest, TOnRealTime>(requestData as RTSymbolRequest, sinkCallback as TOnRealTime));
        else if (requestData is HDataRequest && sinkCallback is TOnHistory)
          _refHT.Add(new RequestSymbolHelper<HDataRequest, TOnHistory>(requestData as HDataRequest, sinkCallback as TOnHistory));
        else if (requestData is SymbolRequest)
        {
          if (sinkCallback is TOnStatusLine)
            _refSL.Add(new RequestSymbolHelper<SymbolRequest, TOnStatusLine>(requestData as SymbolRequest, sinkCallback as TOnStatusLine));
          else if (sinkCallback is TOnDOM)
          {
            sinkDom = sinkCallback as TOnDOM;
            _refDOM.Add(new RequestSymbolHelper<DOMSymbolRequest, TOnDOM>(requestData as DOMSymbolRequest, sinkDom));
          }
        }
        else
          throw new Exception("Unknown incoming request data");
      }

      // A new DOM subscriber gets an initial snapshot sent to it alone. The snapshot runs on its
      // own thread after syncObj is released, because SendDOM takes syncObj while syncUpdate is
      // held, and taking them in the reverse order here could deadlock. AddRef therefore returns
      // without waiting for the snapshot.
      if (sinkDom != null)
        new Thread(() => { lock (syncUpdate) SendDOM(sinkDom); }).Start();
    }

    /// <summary>
    /// History requests do not count here; only the RT, status-line and DOM streams do.
    /// </summary>
    public bool GetIsContainsRefStream()
    {
      bool result = false;

      lock (syncObj)
        result = _refRT.Any() || _refSL.Any() || _refDOM.Any();

      return result;
    }
    /// <summary>
    /// Finds the history subscription with this request id. SingleOrDefault throws if two entries
    /// share the id.
    /// </summary>
    public RequestSymbolHelper<HDataRequest, TOnHistory> GetIsContainsRefHistory(int mReqId)
    {
      RequestSymbolHelper<HDataRequest, TOnHistory> result = null;

      lock (syncObj)
        result = _refHT.SingleOrDefault(s => s.RequestData.RequestID == mReqId);

      return result;
    }

    /// <summary>
    /// Removes the first entry that matches the request's key fields and the same sink delegate,
    /// compared with ==. When nothing matches, the call does nothing.
    /// </summary>
    public void RemoveRef<T1, T2>(T1 requestData, T2 sinkCallback)
    {
      lock (syncObj)
      {
        if (requestData is RTSymbolRequest && sinkCallback is TOnRealTime)
        {
          var reqData = requestData as RTSymbolRequest;
          var reqSink = sinkCallback as TOnRealTime;
          var delData = _refRT.FirstOrDefault(r => r.RequestData.Field == reqData.Field && r.RequestData.Symbol == reqData.Symbol && r.SinkCallback == reqSink);
          if (delData != null)
            _refRT.Remove(delData);
        }
        else if (requestData is HDataRequest && sinkCallback is TOnHistory)
        {
          var reqData = requestData as HDataRequest;
          var reqSink = sinkCallback as TOnHistory;
          var delData = _refHT.FirstOrDefault(r => r.RequestData.RequestID == reqData.RequestID && r.SinkCallback == reqSink);
          if (delData != null)
            _refHT.Remove(delData);
        }
        else if (requestData is SymbolRequest)
        {
          if (sinkCallback is TOnStatusLine)
          {
            var reqData = requestData as SymbolRequest;
            var reqSink = sinkCallback as TOnStatusLine;
            var delData = _refSL.FirstOrDefault(r => r.RequestData.Symbol == reqData.Symbol && r.SinkCallback == reqSink);
            if (delData != null)
              _refSL.Remove(delData);
          }
          else if (sinkCallback is TOnDOM)
          {
            var reqData = requestData as DOMSymbolRequest;
            var reqSink = sinkCallback as TOnDOM;
            var delData = _refDOM.FirstOrDefault(r => r.RequestData.Symbol == reqData.Symbol && r.SinkCallback == reqSink);
            if (delData != null)
              _refDOM.Remove(delData);
          }
        }
        else
          throw new Exception("Unknown incoming request data");
      }
    }

    /// <summary>
    /// Callers hold syncUpdate. The delegates are copied under syncObj and called after it is
    /// released, so a callback can add or remove subscriptions without hitting an already held
    /// lock.
    /// </summary>
    private void SendSL()
    {
      if (_refSL.Any())
      {
        var bestAsk = _orderBook.Ask;
        var bestBid = _orderBook.Bid;

        var ask = PricePoint.Empty;
        if (bestAsk != null)
          ask = new PricePoint(
            bestAsk.Price,
            Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, bestAsk.Amount)));

        var bid = PricePoint.Empty;
        if (bestBid != null)
          bid = new PricePoint(
            bestBid.Price,
            Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, bestBid.Amount)));

        var last = PricePoint.Empty;
        if (_trade.Price > 0)
          last = new PricePoint(
            _trade.Price,
            Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, _trade.Size)));

        // Daily volume is sent without a warning message while DT_TotalSizeCorrect is still
        // MinValue, meaning no total-size correction has run yet.
        var p = new StatusLine[1]
          {
            new StatusLine(
              Symbol,
              _trade.LastActualTickTime,
              ask,
              bid,
              last,
              (double)_trade.PrevClose,
              (double)_trade.Open,
              (double)_trade.High,
              (double)_trade.Low,
              VerifyVolumeMultiplierWarning(Resolution.Day, _trade.TotalSize, _trade.DT_TotalSizeCorrect == DateTime.MinValue))
          };
        var data = Packer.ProtoPack<StatusLine>(p);

        TOnStatusLine[] delegates = null;
        lock (syncObj)
          delegates = _refSL.Select(r => r.SinkCallback).ToArray();

        if (delegates != null)
        {
          foreach (var del in delegates)
            _fire_impl(del, data);
        }
      }
    }

    /// <summary>
    /// Calls each delegate in the invocation list on its own, so one subscriber that throws is
    /// traced and does not stop the others from receiving the packet.
    /// </summary>
    public void _fire_impl(TOnStatusLine _delegate, byte[] data)
    {
      if (_delegate == null)
        return;

      foreach (TOnStatusLine del in _delegate.GetInvocationList())
      {
        try
        {
          del(data);
        }
        catch (Exception ex)
        {
          Trace.TraceError(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Builds a packet only if someone subscribes to this field. Nothing is sent when there is no
    /// last price or when the requested side of the book is empty.
    /// </summary>
    private void SendRT(FieldType field)
    {
      if (_refRT.Any(s => s.RequestData.Field == field))
      {
        byte[] data = null;

        switch (field)
        {
          case FieldType.RT_LAST:
            if (_trade.Price > 0)
            {
              var last = new PricePoint(
                _trade.Price,
                Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, _trade.Size)));
              var p = new RTTick[1] { new RTTick(field, last, _trade.LastActualTickTime, Symbol) };
              data = Packer.ProtoPack<RTTick>(p);
            }
            break;
          case FieldType.RT_ASK:
            var bestAsk = _orderBook.Ask;
            if (bestAsk != null)
            {
              var ask = new PricePoint(
                bestAsk.Price,
                Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, bestAsk.Amount)));
              var p = new RTTick[1] { new RTTick(field, ask, _orderBook.LastActualTickAsk, Symbol) };
              data = Packer.ProtoPack<RTTick>(p);
            }
            break;
          case FieldType.RT_BID:
            var bestBid = _orderBook.Bid;
            if (bestBid != null)
            {
              var bid = new PricePoint(
                bestBid.Price,
                Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, bestBid.Amount)));
              var p = new RTTick[1] { new RTTick(field, bid, _orderBook.LastActualTickBid, Symbol) };
              data = Packer.ProtoPack<RTTick>(p);
            }
            break;
        }

        // Only subscribers to this field receive the tick.
        if (data != null)
        {
          TOnRealTime[] delegates = null;
          lock (syncObj)
            delegates = _refRT.Where(r => r.RequestData.Field == field).Select(r => r.SinkCallback).ToArray();

          if (delegates != null)
          {
            foreach (var del in delegates)
              _fire_impl(del, data);
          }
        }
      }
    }
    public void _fire_impl(TOnRealTime _delegate, byte[] data)
    {
      if (_delegate == null)
        return;

      foreach (TOnRealTime del in _delegate.GetInvocationList())
      {
        try
        {
          del(data);
        }
        catch (Exception ex)
        {
          Trace.TraceError(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Depth is the largest Count among DOM subscribers, checked again under syncObj because the
    /// list can change after the unlocked Any. A snapshot is sent only when both sides of the book
    /// hold levels.
    /// </summary>
    private void SendDOM(TOnDOM sink = null)
    {
      if (_refDOM.Any())
      {
        var count = 10;
        lock (syncObj)
        {
          if (_refDOM.Any())
            count = _refDOM.Max(r => r.RequestData.Count);
          else
            count = 0;
        }

        var actualtime = DateTime.MinValue;
        if (count > 0 && _orderBook.Sells != null && _orderBook.Sells.Any() && _orderBook.Buys != null && _orderBook.Buys.Any())
        {
          var last = PricePoint.Empty;
          if (_trade.Price > 0)
          {
            last = new PricePoint(
              _trade.Price,
              Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, _trade.Size, false, true)));
            actualtime = _trade.LastActualTickTime;
          }

          // The packet time is the later of the last trade time and the order book's last tick
          // time.
          if (actualtime < _orderBook.LastActualTick)
            actualtime = _orderBook.LastActualTick;

          // Asks run from the lowest price upward and bids from the highest downward, so index 0
          // is the best level on each side.
          var sellKeys = _orderBook.Sells.Keys.OrderBy(v => v).ToArray();
          var buyKeys = _orderBook.Buys.Keys.OrderByDescending(v => v).ToArray();
          
          var asks = new PricePoint[count];
          var bids = new PricePoint[count];
          // Slots beyond the available levels stay null. For example, with count 10 and 3 sell
          // levels, asks[3] through asks[9] are null.
          for (var i = 0; i < count; i++)
          {

            if (i < sellKeys.Length)
            {
              var item = _orderBook.Sells[sellKeys[i]];
              asks[i] = new PricePoint(
                item.Price,
                Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, item.Amount, false, true)));
            }

            if (i < buyKeys.Length)
            {
              var item = _orderBook.Buys[buyKeys[i]];
              bids[i] = new PricePoint(
                item.Price,
                Convert.ToDouble(VerifyVolumeMultiplierWarning(Resolution.Tick, item.Amount, false, true)));
            }
          }

          var p = new DOMData[1]
            {
              new DOMData(
                Symbol,
                asks,
                bids,
                last,
                actualtime)
            };
          var data = Packer.ProtoPack<DOMData>(p);

          TOnDOM[] delegates = null;

          // With a sink given, only that subscriber gets the packet; otherwise every DOM
          // subscriber does.
          lock (syncObj)
            delegates = _refDOM.Where(r => sink == null || r.SinkCallback == sink).Select(r => r.SinkCallback).ToArray();

          if (delegates != null)
          {
            foreach (var del in delegates)
              _fire_impl(del, data);
          }
        }
      }
    }
    /// <summary>
    /// Delivers each DOM delegate in the invocation list separately and traces its exceptions.
    /// </summary>
    public void _fire_impl(TOnDOM _delegate, byte[] data)
    {
      if (_delegate == null)
        return;

      foreach (TOnDOM del in _delegate.GetInvocationList())
      {
        try
        {
          del(data);
        }
        catch (Exception ex)
        {
          Trace.TraceError(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Scales a volume by m_VolumeFactor and clamps it to the resolution's range. Tick volumes cap
    /// at uint.MaxValue, or at ulong.MaxValue when isTickLong is set; other resolutions that are
    /// supported cap at ulong.MaxValue. Unsupported resolutions return the input unscaled. For
    /// example, with factor 10000 an amount of 0.5 gives 5000; 0.00001 gives 0.1, which is below
    /// one and marked Deficiencyed but still returned; 500000 gives 5,000,000,000, which exceeds
    /// 4,294,967,295 and is clamped to it with the Exceeded warning.
    /// </summary>
    public decimal VerifyVolumeMultiplierWarning(
      Resolution resolution,
      decimal value,
      bool isVerifyOnly = false,
      bool isTickLong = false)
    {
      var maxValue = default(decimal);

      switch (resolution)
      {
        case Resolution.Tick:
          maxValue = isTickLong
            ? Convert.ToDecimal(ulong.MaxValue)
            : Convert.ToDecimal(uint.MaxValue);
          break;
        case Resolution.DepthOfMarket:
        case Resolution.Minute:
        case Resolution.Day:
          maxValue = Convert.ToDecimal(ulong.MaxValue);
          break;
        default:
          return value;
      }

      var newValue = value * m_VolumeFactor;
      var type = TypeWarningVolume.None;

      if (newValue < decimal.One)
        type = TypeWarningVolume.Deficiencyed;
      else if (newValue > maxValue)
      {
        newValue = maxValue;
        type = TypeWarningVolume.Exceeded;
      }

      // No message is sent when the call is only a check, when warnings are switched off for this
      // symbol, or when the value is in range.
      if (isVerifyOnly || !IsShowMessageWarning || type == TypeWarningVolume.None)
        return newValue;

      lock (syncWarningMessages)
      {
        // Once every helper reports IsAllSends, the search is skipped. Otherwise the helper for
        // this warning type sends only if it still allows a message for this resolution.
        if (HelperMessages.Any(m => !m.IsAllSends))
        {
          var d = HelperMessages.SingleOrDefault(m =>
            m.WarningVolumeType == type &&
            m.GetIsSendMessage(resolution));
          if (d != null)
            d.SendMessage(resolution, m_VolumeFactor, Symbol);
        }
      }

      return newValue;
    }

    /// <summary>
    /// Empties all four subscriber lists, while the trade and order book state stay as they are.
    /// The volatile flag makes repeated calls return at once.
    /// </summary>
    public void Dispose()
    {
      if (disposed)
        return;
      
      disposed = true;
      lock (this)
      {
        _refRT.Clear();
        _refSL.Clear();
        _refDOM.Clear();
        _refHT.Clear();
      }
    }
  }
}
