/*
 * Static helpers that map between LMAX API types and data-feed types, covering enum and ID
 * mappings, date conversions, lot scaling, and parsing comma-separated history lines into bars and
 * ticks. Both parsers follow the TMakeFromStringBar shape, read times through Time_t2DateTime and
 * numbers through MakePrice, and the bar parser hands daily bars to CorrectTime for session
 * alignment. Several helpers form inverse pairs, such as OrderID2String and String2OrderID,
 * MiniLotsQty and NormalizeQty, and AsString and FromString. The rest covers COM release, timer
 * disposal and forced garbage collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using LMAX.Position;
using StingrayTradingPlatformPluginConfigDtoInterface;
using Com.Lmax.Api.MarketData;
using IxteTo.DataFeeds;
using Convert = System.Convert;
using System.Diagnostics;
using System.Linq;
using OADate = System.Double;
using LMAX_Option = Com.Lmax.Api.MarketData.Option;

namespace LMAX.Common
{
    /// <summary>
    /// Some usable stuff
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// Remoting object whose lease never expires, because an InitialLeaseTime of zero makes the
        /// lease infinite.
        /// </summary>
        [ComVisible(true)]
        public class MarshalByRefObjectInfiniteLifeTime : MarshalByRefObject
        {
            public override Object InitializeLifetimeService()
            {
                ILease lease = (ILease)base.InitializeLifetimeService();
                lease.InitialLeaseTime = TimeSpan.Zero;
                return lease;
            }
        }

        /// <typeparam name="T">type of variable inputed in ref</typeparam>
        /// <param name="_ptr">and will be like string or TObject or something like this</param>
        public static void ReleaseComRef<T>(T _ptr)
        {
            // Drops one wrapper reference; null and non-COM values are skipped because
            // Marshal.ReleaseComObject rejects them.
            if (!ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
            {
                Marshal.ReleaseComObject(_ptr);
            }
        }

        /// <summary>
        /// final of release
        /// </summary>
        public static void FinalReleaseComRef<T>(T _ptr)
        {
            // Drops the wrapper count to zero at once, which invalidates every other managed
            // reference to that wrapper.
            if (!ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
            {
                Marshal.FinalReleaseComObject(_ptr);
            }
        }

        /// <summary>
        /// Same final release, then clears the caller's variable; a non-COM value is only cleared.
        /// </summary>
        public static void FinalReleaseComRef<T>(ref T _ptr)
        {
            if (!ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
            {
                Marshal.FinalReleaseComObject(_ptr);
            }
            _ptr = default(T);
        }

        /// <param name="_ptr">if not null just release reference and set to null</param>
        public static void ReleaseComRef<T>(ref T _ptr)
        {
            ReleaseComRef(_ptr);    // first release ref for e.g. GC should collect unmanaged object
            _ptr = default(T);      // and just set it to zero afterwards
        }

        /// <summary>
        /// Whole days of the OLE Automation date (days since 30 December 1899) plus seconds since
        /// midnight: 2000-01-01 12:00 gives jd 36526 and jt 43200, and fractions of a second are
        /// truncated.
        /// </summary>
        public static void DateTime2JulianDate(DateTime adSource, out Int32 jd, out Int32 jt)
        {
            jd = (int)(adSource.ToOADate());
            jt = (int)adSource.TimeOfDay.TotalSeconds;
        }

        /// <summary>
        /// Inverse of DateTime2JulianDate: 36526 and 43200 become 36526.5, i.e. 2000-01-01 12:00.
        /// </summary>
        public static DateTime JulianDate2DateTime(Int32 _Date, Int32 _Time)
        {
            OADate vJulianDate = _Date + _Time / (60.0 * 60.0 * 24.0);
            DateTime vDate = DateTime.FromOADate(vJulianDate);
            return vDate;
        }

        /// <summary>
        /// Only _to is checked, against the current UTC time, so a range ending in the past counts
        /// as history.
        /// </summary>
        public static bool IsHistoryRequest(DateTime _from, DateTime _to)
        {
            return _to <= DateTime.UtcNow;
        }

        public static bool IsRTMode(Int32 _Mode)
        {
            return (1 == _Mode);
        }

        /// <summary>
        /// Shape shared by MakeFromStringBar and MakeFromStringTick: a line and its preceding line
        /// yield zero or more items, and false means the line was skipped.
        /// </summary>
        public delegate bool TMakeFromStringBar<T>(string _line, string _prev_line, IRequestInfo _info, out T[] _bars);

        #region files

        /// <summary>
        /// writes content into a new temporary file
        /// </summary>
        public static FileInfo CreateClientCfgFile(string _content)
        {
            // GetTempFileName creates a unique empty file that WriteAllText then overwrites;
            // deleting it is left to the caller.
            string tmp = Path.GetTempFileName();
            File.WriteAllText(tmp, _content);
            return new FileInfo(tmp);
        }
        #endregion

        #region conversions
        private static readonly DateTime s_start_time_t = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The argument is milliseconds since the Unix epoch, so 1500 gives 00:00:01.5 UTC on
        /// 1970-01-01.
        /// </summary>
        public static DateTime Time_t2DateTime(long _time_t)
        {
            return s_start_time_t.AddMilliseconds(_time_t);
        }

        public static String[] Category2Asset(SymbolCategory category)
        {
            switch (category)
            {
                case SymbolCategory.eSC_FUTURE: return new[] { "RATE", "COMMODITY" };
                case SymbolCategory.eSC_INDEX: return new[] { "INDEX" };
                case SymbolCategory.eSC_CASH:
                case SymbolCategory.eSC_FOREX: return new[] { "CURRENCY" };
                default: throw new UnsupportedSymbolCategoryException(category);
            }
        }

        /// <summary>
        /// Not an exact inverse of Category2Asset: CURRENCY returns forex, never cash, and an
        /// unknown or null asset returns the cast value 255 instead of throwing.
        /// </summary>
        public static SymbolCategory Asset2Category(String asset)
        {
            switch (asset)
            {
                case "COMMODITY":
                case "RATE": return SymbolCategory.eSC_FUTURE;
                case "INDEX": return SymbolCategory.eSC_INDEX;
                case "CURRENCY": return SymbolCategory.eSC_FOREX;
                default: return (SymbolCategory)255;
            }
        }

        /// <summary>
        /// Uses exact decimal equality, which ignores trailing zeros (0.10m equals 0.1m); any value
        /// not listed, even one off in the last digit of the long constant, throws.
        /// </summary>
        public static PriceScaleCodes PriceScale2PSCode(Decimal priceScale)
        {
            if (10000 == priceScale) return PriceScaleCodes.BASECODE_A;
            if (1000 == priceScale) return PriceScaleCodes.BASECODE_B;
            if (100 == priceScale) return PriceScaleCodes.BASECODE_C;
            if (10 == priceScale) return PriceScaleCodes.BASECODE_D;
            if (1 == priceScale) return PriceScaleCodes.BASECODE_E;
            if (0.5m == priceScale) return PriceScaleCodes.BASECODE_F;
            if (0.25m == priceScale) return PriceScaleCodes.BASECODE_G;
            if (0.125m == priceScale) return PriceScaleCodes.BASECODE_H;
            if (0.1m == priceScale) return PriceScaleCodes.BASECODE_I;
            if (0.0625m == priceScale) return PriceScaleCodes.BASECODE_J;
            if (0.03125m == priceScale) return PriceScaleCodes.BASECODE_K;
            if (0.015625m == priceScale) return PriceScaleCodes.BASECODE_L;
            if (0.01m == priceScale) return PriceScaleCodes.BASECODE_M;
            if (0.001m == priceScale) return PriceScaleCodes.BASECODE_N;
            if (0.0001m == priceScale) return PriceScaleCodes.BASECODE_O;
            if (0.00001m == priceScale) return PriceScaleCodes.BASECODE_P;
            if (0.000001m == priceScale) return PriceScaleCodes.BASECODE_W;
            if (0.0078125m == priceScale) return PriceScaleCodes.BASECODE_Q;
            if (0.003773584905660377358490566m == priceScale) return PriceScaleCodes.BASECODE_R;

            throw new NotSupportedException(String.Format("Unsupported price scale {0}", priceScale));
        }

        public static STick2 RTTick2STick(RTTick data, Boolean _is_rt)
        {
            // Status always holds flags 8 and 32, plus 2 for real-time or 4 for history, giving 42
            // or 44.
            STick2 res = new STick2
                             {
                                 Ticks = data.TimeStamp.Ticks,
                                 Price = data.Data.Price,
                                 Volume = (uint)data.Data.Volume,
                                 Status = 8 | (_is_rt ? 2 : 4) | 32,
                             };
            return res;
        }

        public static STick2[] RTTicks2STicks(RTTick[] data, Boolean _is_rt)
        {
            STick2[] ticks = new STick2[data.Length];
            int i = 0;
            foreach (var rtTick in data)
            {
                ticks[i++] = RTTick2STick(rtTick, _is_rt);
            }
            return ticks;
        }

        /// <summary>
        /// Field codes: 200 is bid, 201 is trade and 202 is ask; other codes throw.
        /// </summary>
        public static FieldType DFField2FieldType(int field)
        {
            switch(field)
            {
                case 201: return FieldType.TRADE;
                case 200: return FieldType.BID;
                case 202: return FieldType.ASK;
                default: throw new NotSupportedException(String.Format("unknown field {0}", field));
            }
        }

        /// <summary>
        /// Trade is requested as Bid, the same as BID; anything other than these and ASK throws.
        /// </summary>
        public static LMAX_Option FieldType2Option(FieldType field)
        {
            switch(field)
            {
                case FieldType.ASK: return LMAX_Option.Ask;
                case FieldType.BID: 
                case FieldType.TRADE: return  LMAX_Option.Bid;
                default: throw new NotSupportedException(String.Format("unsupported field type {0}", field));
            } 
        }

        /// <summary>
        /// Stop and limit variants keep their category with or without the VWAP check; the other
        /// listed types count as Market, and unlisted ones reach the throw after the switch.
        /// </summary>
        public static OrderCategory OrderType2Category(Com.Lmax.Api.Order.OrderType type)
        {
            switch (type)
            {
                case Com.Lmax.Api.Order.OrderType.STOP:
                case Com.Lmax.Api.Order.OrderType.STOP_CHECK_VWAP:
                    return OrderCategory.Stop;

                case Com.Lmax.Api.Order.OrderType.LIMIT:
                case Com.Lmax.Api.Order.OrderType.LIMIT_CHECK_VWAP:
                    return OrderCategory.Limit;

                case Com.Lmax.Api.Order.OrderType.ICEBERG:
                case Com.Lmax.Api.Order.OrderType.IMMEDIATE_AND_CANCEL:
                case Com.Lmax.Api.Order.OrderType.IMMEDIATE_AND_CANCEL_CHECK_VWAP:
                case Com.Lmax.Api.Order.OrderType.MARKET:
                case Com.Lmax.Api.Order.OrderType.MARKET_CHECK_VWAP:
                case Com.Lmax.Api.Order.OrderType.CLOSE:
                case Com.Lmax.Api.Order.OrderType.CLOSE_CHECK_VWAP:
                    return OrderCategory.Market;
            }
            throw new NotSupportedException(String.Format("Unknown order category {0}", type));
        }

        /// <summary>
        /// Packs the IDs as id|instrument, e.g. A1 and 42 give A1|42, for String2OrderID to split.
        /// </summary>
        public static String OrderID2String(String _id, long _instrument_id)
        {
            return String.Format("{0}|{1}", _id, _instrument_id);
        }

        public static void String2OrderID(String _str, out String _id, out long _instrument_id)
        {
            // The round trip needs an _id without '|'; otherwise the split gives more than two
            // parts and the assertion fails.
            String[] parts = _str.Split('|');
            Trace.Assert(2 == parts.Length);
            _id = parts[0];
            _instrument_id = Int64.Parse(parts[1]);
        }

        public static Com.Lmax.Api.MarketData.Resolution Resolution2Resolution(IxteTo.DataFeeds.Resolution resolution)
        {
            return Resolution2Resolution((int) resolution);
        }

        public static Com.Lmax.Api.MarketData.Resolution Resolution2Resolution(int resolution)
        {
            // Only data-feed values 2 and 4 map, to one-minute and one-day bars; others throw.
            switch(resolution)
            {
                case 2: return Com.Lmax.Api.MarketData.Resolution.MINUTE_1;
                case 4: return Com.Lmax.Api.MarketData.Resolution.DAY_1;
                default: throw new NotSupportedException(String.Format("Unsupported resolution {0}", (IxteTo.DataFeeds.Resolution)resolution));
            }
        }

        /// <summary>
        /// Ticks use [from, to): a tick at from counts, and one at to does not.
        /// </summary>
        public static bool IntervalHitForTicks(DateTime from, DateTime to, DateTime dateTime)
        {
            return from <= dateTime && dateTime < to;
        }

        /// <summary>
        /// Bars use (from, to], the reverse of ticks: a bar stamped exactly at to counts, and one
        /// at from does not. The Days variant also traces each check.
        /// </summary>
        public static bool IntervalHitForMins(DateTime from, DateTime to, DateTime dateTime)
        {
            bool hit = from < dateTime && dateTime <= to;
            return hit;
        }

        public static bool IntervalHitForDays(DateTime from, DateTime to, DateTime dateTime)
        {
            bool hit = from < dateTime && dateTime <= to;
            Trace.TraceInformation("from: {0} to: {1} dt: {2} hit = {3}", from, to, dateTime, hit);
            return hit;
        }

        /// <summary>
        /// Open cost per unit divided by the big point value: cost 1500, quantity 10 and point
        /// value 1 give 150. A flat position returns 0 instead of dividing by zero.
        /// </summary>
        public static double AvgPrice(Com.Lmax.Api.Position.PositionEvent _pos, Instrument _instr)
        {
            if (_pos.OpenQuantity == 0m)
            {
                return 0d;
            }
            return ((double)(_pos.OpenCost / _pos.OpenQuantity / _instr.BigPointValue));
        }
        #endregion

        #region Dictionary
        public delegate TValue TValueCreator<TValue>();

        /// <summary>
        /// Returns the stored value or adds a fresh one. Reference types get a new instance because
        /// their default is null; value types get their default, which equals new TValue().
        /// </summary>
        public static TValue GetOrInsert<TKey, TValue>(this Dictionary<TKey, TValue> _dictionary, TKey _key) where TValue : new()
        {
            TValue item;
            if (!_dictionary.TryGetValue(_key, out item))
            {
                item = default(TValue) == null ? new TValue() : default(TValue);
                _dictionary.Add(_key, item);
            }
            return item;
        }

        /// <summary>
        /// _creator runs only when the key is missing, and at most once per call.
        /// </summary>
        public static TValue GetOrInsert<TKey, TValue>(this Dictionary<TKey, TValue> _dictionary, TKey _key, TValueCreator<TValue> _creator)
        {
            TValue item;
            if (!_dictionary.TryGetValue(_key, out item))
            {
                item = _creator();
                _dictionary.Add(_key, item);
            }
            return item;
        }

        /// <summary>
        /// There is no emptiness check: an empty list gives index -1 and the indexer throws.
        /// </summary>
        public static T Last<T>(this IList<T> _this)
        {
            return _this[(_this.Count - 1)];
        }

        public static T First<T>(this T[] _this)
        {
            return _this[0];
        }

        public static Boolean Empty(this ICollection _this)
        {
            return _this.Count == 0;
        }

        public static T First<T>(this IList<T> _this)
        {
            return _this[0];
        }

        #endregion

        #region DayOfWeek
        /// <summary>
        /// Wraps around the week: Saturday (6) plus 2 gives 8 % 7 = 1, which is Monday. C# % keeps
        /// the sign of a negative sum, so only non-negative sums yield valid days.
        /// </summary>
        public static DayOfWeek Add(DayOfWeek _this, int _offset)
        {
            return (DayOfWeek)((((int)_this) + _offset) % 7);
        }

        #endregion

        #region Timer
        /// <summary>
        /// Timer.Dispose(WaitHandle) signals the handle once running callbacks finish, so this
        /// blocks until then or for at most _timeout milliseconds; a null timer returns at once.
        /// </summary>
        public static void Dispose(this System.Threading.Timer timer, Int32 _timeout)
        {
            if (null == timer) return;

            AutoResetEvent waiter = new AutoResetEvent(false);
            timer.Dispose(waiter);
            waiter.WaitOne(_timeout, false);
        }

        public static void Dispose(this System.Threading.Timer timer)
        {
            // Waits without limit. A call written as timer.Dispose() binds to Timer's own instance
            // method, so this overload runs only when called as Utils.Dispose(timer).
            Dispose(timer, Timeout.Infinite);
        }
        #endregion

        #region string-t conversion

        /// <summary>
        /// Reverses AsString: it Base64-decodes and deserializes with BinaryFormatter, and the cast
        /// throws if the object is not a T.
        /// </summary>
        public static T FromString<T>(this String _str)
        {
            byte[] base64EncodedBytes = Convert.FromBase64String(_str);
            using (MemoryStream ms = new MemoryStream(base64EncodedBytes))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                return (T)formatter.Deserialize(ms);
            }
        }

        /// <summary>
        /// The object's type must be serializable; otherwise BinaryFormatter.Serialize throws.
        /// </summary>
        public static String AsString<T>(this T _obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, _obj);
                return Convert.ToBase64String(ms.GetBuffer());
            }
        }
        #endregion

        #region GC
        /// <summary>
        /// Finalizers are awaited on a helper thread, so the caller's own wait is bounded to 5000
        /// ms before the abort path starts.
        /// </summary>
        public static void CallGC()
        {
            GC.Collect();
            AutoResetEvent evnt = new AutoResetEvent(false);
            Thread run = new Thread(() =>
                                        {
                                            GC.WaitForPendingFinalizers();
                                            evnt.Set();
                                        });
            run.Start();
            bool bBeenAborted = false;
            // On timeout the helper is aborted once, guarded by bBeenAborted, and the loop spins
            // until it ends; if it finished just after the timeout, the loop does not run.
            bool bSucceeded = evnt.WaitOne(5000);
            while (!bSucceeded && run.IsAlive)
            {
                // not succeeded => abort thread
                if (!bBeenAborted)
                {
                    run.Abort();
                    bBeenAborted = true;
                }
            }

            // A second collection reclaims what finalizers released; GetTotalMemory(true) adds a
            // full collection only when the finalizers completed.
            GC.Collect();
            if (bSucceeded)
                GC.GetTotalMemory(true);
        }

        #endregion

        #region Minilotize
        /// <summary>
        /// Crypto quantities scale by 100, and minilot instruments by 10, between platform units
        /// and LMAX lots.
        /// </summary>
        private static decimal cryptolotsMultiplier = 100m;
        private static decimal minilotsMultiplier = 10m;
        private static decimal forexLotSize = 10000m;
        /// <summary>
        /// Name prefixes, matched with StartsWith, that make an instrument minilot; a lot size of
        /// at least 10000 does too.
        /// </summary>
        private static List<string> CommoditiesWithMinilots = new List<string>() { "US Crude (Spot)", "UK Brent (Spot)", "Silver (Spot)", "Gold (Spot)" };

        /// <summary>
        /// Exact, case-sensitive names; this check runs first, so these symbols take the crypto
        /// factor even when the minilot rule matches.
        /// </summary>
        private static bool CryptoMinilotCondition(string bsn)
        {
            return bsn == "XBN/USD" ||  bsn == "XBT/USD" ||
                bsn == "XET/USD" || bsn == "XLC/USD" ||
                bsn == "XRP/USD";
        }

        private static bool MiniLotCondition(string bsn, decimal lotSize)
        {
            return (CommoditiesWithMinilots.FindIndex(_1 => bsn.StartsWith(_1)) >= 0) || (lotSize >= forexLotSize);
        }

        /// <summary>
        /// Converts a platform quantity to LMAX lots: crypto divides by 100 (5 gives 0.05), minilot
        /// instruments divide by 10 (30 gives 3), and others stay unchanged. NormalizeQty reverses
        /// it when given the same symbol and lot size.
        /// </summary>
        public static decimal MiniLotsQty(string bsn, decimal qty, decimal lotSize)
        {
            if (CryptoMinilotCondition(bsn))
            {
                return qty/cryptolotsMultiplier;
            }

            return MiniLotCondition(bsn, lotSize) ? (qty/minilotsMultiplier) : qty;
        }

        public static decimal NormalizeQty(string bsn, decimal lmax_lots, decimal lotSize)
        {
            if (CryptoMinilotCondition(bsn))
            {
                return lmax_lots*cryptolotsMultiplier;
            }
            
            return MiniLotCondition(bsn, lotSize) ? (lmax_lots*minilotsMultiplier) : lmax_lots;
        }
        #endregion

        #region Bars/RTTicks subroutines:

        /// <summary>
        /// Needs at least eleven comma-separated fields: millisecond time, open, high, low, close,
        /// three volume fields and three tick-count fields, all read as doubles. Fewer fields throw
        /// with the line as the message; an empty time or open returns false.
        /// </summary>
        public static bool MakeFromStringBar(string _line, string _prev_line, IRequestInfo _info, out Bar[] _bars)
        {
            string[] elems = _line.Split(',');
            if (elems.Length < 11)
            {
                throw new ApplicationException(_line);
            }
            TimeSpan _hack = TimeSpan.Zero;
            // Minute bars are stamped a minute later than the line, so 60000 ms gives 00:02, not
            // 00:01.
            if (IxteTo.DataFeeds.Resolution.eR_MINUTE == _info.Resolution)
            {
                _hack = new TimeSpan(0, 0, 1, 0);
            }

            if (String.IsNullOrEmpty(elems[0]) || String.IsNullOrEmpty(elems[1]))
            {
                _bars = null;
                return false;
            }

            Bar bar = new Bar()
                          {
                              TimeStamp = Time_t2DateTime(Int64.Parse(elems[0])) + _hack,
                              Open = MakePrice(elems[1]),
                              High = MakePrice(elems[2]),
                              Low = MakePrice(elems[3]),
                              Close = MakePrice(elems[4]),
                              UpVolume = MakePrice(elems[5]),
                              DownVolume = MakePrice(elems[6]),
                              UnchangedVolume = MakePrice(elems[7]),
                              UpTicks = MakePrice(elems[8]),
                              DownTicks = MakePrice(elems[9]),
                              UnchangedTicks = MakePrice(elems[10])
                          };
            // Daily requests with sessions move the bar to its session's end; a bar outside every
            // session is dropped with false.
            if (_info.IsDaily && _info.Sessions != null)
            {
                bool is_ok;
                bar = CorrectTime(bar, _info, out is_ok);
                if (!is_ok)
                {
                    _bars = null;
                    return false;
                }
            }
            _bars = new Bar[] { bar };
            return true;
        }

        /// <summary>
        /// Fields are time, bid price, bid volume, ask price and ask volume. Both ticks carry the
        /// request's field, the same raw millisecond time and the instrument's MyID.
        /// </summary>
        private static void MakeFromStringTick(string _line, IRequestInfo _info, out RTTick _ask, out RTTick _bid)
        {
            string[] elems = _line.Split(',');
            if (elems.Length < 5)
            {
                throw new ApplicationException(_line);
            }
            // _line contains tick with ASK and BID! separated.
            double bid_price = MakePrice(elems[1]);
            double bid_vol = MakePrice(elems[2]);
            double ask_price = MakePrice(elems[3]);
            double ask_vol = MakePrice(elems[4]);
            long time_t = Int64.Parse(elems[0]);
            _ask = new RTTick(_info.Field, time_t, ask_price, ask_vol, _info.Instrument.MyID);
            _bid = new RTTick(_info.Field, time_t, bid_price, bid_vol, _info.Instrument.MyID);
        }

        private static readonly RTTick[] s_zero_ticks = new RTTick[0];

        /// <summary>
        /// Keeps only ticks whose Data differs from the previous line's; without a previous line,
        /// default ticks are compared. Despite their names, bid_is_same compares the ask ticks and
        /// ask_is_same compares the bid ticks. ASK returns the ask tick, BID returns the bid tick,
        /// and other fields return every changed tick, ask first; true is always returned.
        /// </summary>
        public static bool MakeFromStringTick(string _line, string _prev_line, IRequestInfo _info, out RTTick[] _ticks)
        {
            RTTick a1, b1;
            MakeFromStringTick(_line, _info, out a1, out b1);

            RTTick a2 = new RTTick();
            RTTick b2 = new RTTick();
            if (!string.IsNullOrEmpty(_prev_line))
                MakeFromStringTick(_prev_line, _info, out a2, out b2);

            bool bid_is_same = (a2.Data == a1.Data);
            bool ask_is_same = (b2.Data == b1.Data);

            switch (_info.Field)
            {
                case FieldType.ASK:
                    _ticks = bid_is_same ? s_zero_ticks : new[] { a1 };
                    return true;
                case FieldType.BID:
                    _ticks = ask_is_same ? s_zero_ticks : new[] { b1 };
                    return true;
                default:
                    {
                        List<RTTick> t = new List<RTTick>(2);
                        if (!bid_is_same) t.Add(a1);
                        if (!ask_is_same) t.Add(b1);
                        _ticks = t.ToArray();
                        return true;
                    }
            }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Moves the timestamp to the end of the session found for it. Otherwise the time is kept,
        /// is_ok is false and an error naming the instrument is traced. The bar is returned for the
        /// caller to reassign.
        /// </summary>
        private static Bar CorrectTime(Bar _src, IRequestInfo _info, out  bool is_ok)
        {
            is_ok = true;
            DateTime session_end;
            if (_info.Sessions.FindSessionEnd(_src.TimeStamp, out session_end))
            {
                _src.TimeStamp = session_end;
            }
            else
            {
                is_ok = false;
                System.Diagnostics.Trace.TraceError(string.Format("Instrument {0} ID[{1}]: Can't find session for bar with time {2}", _info.Instrument.Name, _info.Instrument.ID, _src.TimeStamp));
            }
            return _src;
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the machine locale; empty
        /// or malformed text throws.
        /// </summary>
        private static double MakePrice(String _str)
        {
            return Double.Parse(_str, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        #endregion
    }


}
