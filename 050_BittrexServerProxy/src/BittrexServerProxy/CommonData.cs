using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ProtoBuf;
using IxteTo;
using IxteTo.DataFeeds;
using FieldType = BittrexServerProxy.FieldType;

namespace BittrexServerProxy
{
    /// <summary>
    /// Settings of datafeed
    /// </summary>
    [Serializable]
    public sealed class SettingsDataFeed
    {
        /// <summary>
        /// Reset RT subscriptions
        /// </summary>
        public bool ResetRTOnPassive { get; set; }

        /// <summary>
        /// Reset seconds (+- 10 seconds)
        /// </summary>
        public int ResetRTOnPassiveSeconds { get; set; }

        /// <summary>
        /// Symbols Settings
        /// </summary>
        public SettingsSymbol[] Symbols { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="symbols">Symbols settings</param>
        /// <param name="resetRTOnPassive">Reset RT subscriptions</param>
        /// <param name="resetRTOnPassiveSeconds">Reset seconds (+- 10 seconds)</param>
        /// <param name="countRateLimitPerSeconds">Count of request per 1 second</param>
        /// <param name="isShowMessageWarning">Show message when server restart</param>
        public SettingsDataFeed(SettingsSymbol[] symbols, bool resetRTOnPassive, int resetRTOnPassiveSeconds, int countRateLimitPerSeconds, bool isShowMessageWarning)
        {
            // Values are stored as passed. Symbols may be null, and the reset seconds and rate
            // limit are not range-checked.
            Symbols = symbols;
            ResetRTOnPassive = resetRTOnPassive;
            ResetRTOnPassiveSeconds = resetRTOnPassiveSeconds;
            CountRateLimitPerSeconds = countRateLimitPerSeconds;
            IsShowMessageWarning = isShowMessageWarning;
        }

        /// <summary>
        /// Шаг ограничения по числу запросов в секунду
        /// </summary>
        /// <remarks>COUNT RATE LIMIT PER SECOND</remarks>
        public int CountRateLimitPerSeconds { get; set; }

        /// <summary>
        /// Уведомлять при рестарте сервера переподписки
        /// </summary>
        public bool IsShowMessageWarning { get; set; }
     }

    /// <summary>
    /// Symbol overried settings
    /// </summary>
    [Serializable]
    public sealed class SettingsSymbol
    {
        /// <summary>
        /// Symbol name
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Colume factor
        /// </summary>
        public decimal VolumeFactor { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="volumeFactor">Коэффициент перемножения для стрима объемов</param>
        public SettingsSymbol(string symbol, decimal volumeFactor)
        {
            // The volume factor is stored as given. A value of zero is not rejected.
            Symbol = symbol;
            VolumeFactor = volumeFactor;
        }
    }

    /// <summary>
    /// Параметры авторизации
    /// </summary>
    /// <remarks>PARAMETER OF AUTORIZATION</remarks>
    [Serializable]
    public sealed class LoginParams : IEquatable<LoginParams>
    {
        /// <summary>
        /// Login
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
      
        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(LoginParams other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;

            // string.Equals here is ordinal and case-sensitive. Two null user names count as
            // equal, so an instance built with nulls equals another built with nulls.
            return string.Equals(UserName, other.UserName) && string.Equals(Password, other.Password);
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The type check needs no subclass handling because the class is sealed.
            return obj is LoginParams && Equals((LoginParams)obj);
        }

        /// <summary>
        /// Хэш-код
        /// </summary>
        /// <returns>Хэш-код</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR makes swapped values hash differently, so a
                // user name equal to another record's password does not cancel out. The unchecked
                // block lets the multiply wrap on overflow instead of throwing. A null part counts
                // as 0.
                return ((UserName != null ? UserName.GetHashCode() : 0) * 397) ^ (Password != null ? Password.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// ==
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(LoginParams left, LoginParams right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is. Otherwise it calls the override, so == never throws on null operands.
            return Equals(left, right);
        }

        /// <summary>
        /// !=
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(LoginParams left, LoginParams right)
        {
            return !Equals(left, right);
        }

         /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="userName">Логин</param>
        /// <param name="password">Пароль</param>
        /// <remarks>CONSTRUCTOR</remarks>
        public LoginParams(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// Hash
        /// </summary>
        public string Hash
        {
            // Hash is the user name alone. Two instances with the same user and different
            // passwords share a Hash but are not Equal.
            get { return UserName; }
        }

        /// <summary>
        /// Defaults
        /// </summary>
        public static LoginParams Default
        {
            get { return s_defaults; }
        }

        /// <summary>
        /// Full?
        /// </summary>
        public bool IsFull
        {
            // Only the user name decides fullness, so a name with an empty or null password still
            // counts as full. Default is never full.
            get { return !string.IsNullOrEmpty(UserName); }
        }

        /// <summary>
        /// Default is one shared instance, built with empty strings rather than nulls. Because of
        /// that it is not Equal to a LoginParams built with nulls.
        /// </summary>
        private static readonly LoginParams s_defaults = new LoginParams("", "");
    }

    /// <summary>
    /// DOM запрос по инструменту
    /// </summary>
    /// <remarks>DOM REQUEST FOT SYMBOL</remarks>
    [Serializable]
    public class DOMSymbolRequest : SymbolRequest, ICloneable<DOMSymbolRequest>
    {
        /// <summary>
        /// Профиль для получения DOM-плана
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="count">Кол-во заявок DOM</param>
        /// <remarks>PROFILE FOR RECEIVING PLAN DOM</remarks>
        public DOMSymbolRequest(string symbol, int count)
            : base(symbol)
        {
            // Count is stored as given, with no range check. Zero or negative values pass through
            // unchanged.
            Count = count;
        }

        /// <summary>
        /// Кол-во заявок в стакане DOM
        /// </summary>
        /// <remarks>COUNT OF PLANS IN DOM GLASES</remarks>
        public Int32 Count { get; set; }

        /// <summary>
        /// Copy
        /// </summary>
        /// <returns></returns>
        public DOMSymbolRequest Clone()
        {
            // Only Symbol and Count are passed to the new request. Any other state held by the
            // base request is not carried into the copy.
            return new DOMSymbolRequest(Symbol, Count);
        }

        /// <summary>
        /// To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}, Count: {1}", base.ToString(), Count);
        }
    }

    /// <summary>
    /// Price point
    /// </summary>
    [ProtoContract]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct DOMData : IEquatable<DOMData>
    {
        /// <summary>
        /// Symbol
        /// </summary>
        [ProtoMember(1)]
        public readonly string Symbol;
        /// <summary>
        /// Asks
        /// </summary>
        [ProtoMember(2)]
        public readonly PricePoint[] Asks;
        /// <summary>
        /// Bids
        /// </summary>
        [ProtoMember(3)]
        public readonly PricePoint[] Bids;
        /// <summary>
        /// Last trade
        /// </summary>
        [ProtoMember(4)]
        public readonly PricePoint LastTrade;
        /// <summary>
        /// Time stamp
        /// </summary>
        [ProtoMember(5)]
        public readonly DateTime TimeStamp;

        /// <summary>
        /// s_empty is never assigned, so it holds the struct default: null Symbol, null Asks and
        /// Bids, default LastTrade, and DateTime.MinValue as TimeStamp.
        /// </summary>
        private static readonly DOMData s_empty;
        public static DOMData Empty
        {
            get { return s_empty; }
        }

        public bool IsEmpty
        {
            // Emptiness is decided by full equality with the default value. A book built with
            // zero-length arrays is not empty, because Equals treats a null array and a
            // zero-length one as different.
            get { return this == Empty; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="asks">Sorted Asks</param>
        /// <param name="bids">Sorted Bids</param>
        /// <param name="lastTrade">Last trade</param>
        /// <param name="timeStamp">Time stamp</param>
        /// <remarks>Constructor</remarks>
        public DOMData(string symbol, PricePoint[] asks, PricePoint[] bids, PricePoint lastTrade, DateTime timeStamp)
        {
            // The arrays are kept by reference, not copied. Later changes the caller makes to them
            // show up in this value and change its equality and hash.
            Symbol = symbol;    
            Asks = asks;
            Bids = bids;
            LastTrade = lastTrade;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="asks">Sorted Asks</param>
        /// <param name="bids">Sorted Bids</param>
        /// <param name="timeStamp">Time stamp</param>
        public DOMData(string symbol, PricePoint[] asks, PricePoint[] bids, DateTime timeStamp) : this(symbol, asks, bids, PricePoint.Empty, timeStamp)
        {}

        private static string Dump(IEnumerable<PricePoint> data)
        {
            // A null side prints as an empty string. Each price point goes on its own line, so
            // ToString output spans several lines.
            if (data == null) return string.Empty;
            var sb = new StringBuilder();
            foreach (var pricePoint in data)
            {
                sb.AppendLine(pricePoint.ToString());
            }
            return sb.ToString();
        }

        private static int HashOf(PricePoint[] data)
        {
            if (data == null) return 0;
            unchecked
            {
                // Seeding with the length separates arrays whose elements hash alike but differ in
                // count. A zero-length array hashes to 0, the same as null, which is allowed even
                // though Equals tells them apart.
                int hash = data.Length;
                foreach (var pricePoint in data)
                    hash = (hash*397) ^ pricePoint.GetHashCode();
                return hash;
            }
        }
        
        /// <summary>
        /// Равны ли 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Equals(DOMData obj)
        {
            // Asks and Bids are compared element by element in order. Two books with the same
            // levels in a different order are unequal, so callers must keep the sides sorted the
            // same way.
            bool equals = string.Equals(Symbol, obj.Symbol)
                          &&TimeStamp.Equals(obj.TimeStamp)
                          &&LastTrade.Equals(obj.LastTrade);
            if (equals)
            {
                if(Asks != null && obj.Asks != null)
                {
                    if(Asks.Length != obj.Asks.Length) equals = false;
                    else for (var i = 0; i < Asks.Length; i++)
                        if(!Asks[i].Equals(obj.Asks[i])) { equals = false; break;}
                }
                else 
                    if(Asks != null || obj.Asks != null) equals = false;
            }
            if (equals)
            {
                if(Bids != null && obj.Bids != null)
                {
                    if (Bids.Length != obj.Bids.Length) equals = false;
                    else for (var i = 0; i < Bids.Length; i++)
                        if (!Bids[i].Equals(obj.Bids[i])) { equals = false; break; }
                }
                else 
                    if(Bids != null || obj.Bids != null) equals = false;
            }
            return equals;
        }

        /// <summary>
        /// Равны ли 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // The exact type check turns boxed values of any other type into false before the
            // unboxing cast, so the cast cannot throw.
            if(obj == null || obj.GetType() != typeof(DOMData)) return false;
            return Equals((DOMData)obj);
        }

        /// <summary>
        /// Хэш-код
        /// </summary>
        /// <returns>Хэш-код</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Symbol != null ? Symbol.GetHashCode() : 0;
                // Each part is folded in with the same multiply-and-XOR step inside unchecked, so
                // overflow wraps instead of throwing. Fields added to Equals must also be added
                // here to keep equal values hashing equal.
                hashCode = (hashCode*397) ^ HashOf(Asks);
                hashCode = (hashCode*397) ^ HashOf(Bids);
                hashCode = (hashCode*397) ^ LastTrade.GetHashCode();
                hashCode = (hashCode*397) ^ TimeStamp.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// ==
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(DOMData left, DOMData right)
        {
            // The operators go through Equals, so IsEmpty and == follow the same array rules.
            return left.Equals(right);
        }

        /// <summary>
        /// !=
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(DOMData left, DOMData right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // The whole book is written out, so the text grows with the depth of both sides.
            return string.Format("Symbol: {0}, Asks: {1}, Bids: {2}, Last: {3}, TimeStamp: {4}",Symbol, Dump(Asks), Dump(Bids), LastTrade, TimeStamp);
        }
    }

      
    /// <summary>
    /// История
    /// </summary>
    /// <remarks>HISTORY</remarks>
    [Serializable]
    public class HDataRequest : RTSymbolRequest
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="field">Field</param>
        /// <param name="resolution">Resolution</param>
        /// <param name="from">C</param>
        /// <param name="to">ПО</param>
        /// <param name="mReqId">ID Request</param>
        /// <remarks>CONSTRUCTOR</remarks>
        public HDataRequest(string symbol, FieldType field, Resolution resolution, DateTime from, DateTime to, int mReqId)
            : base(symbol, field)
        {
            // From and To are stored exactly as given. Nothing checks that From is before To or
            // what kind of time each holds.
            From = from;
            To = to;
            Resolution = resolution;
            RequestID = mReqId;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="mReqId">ID Request</param>
        public HDataRequest(string symbol, int mReqId) : this(symbol, FieldType.Trade, Resolution.eR_MINUTE, DateTime.Now, DateTime.Now, mReqId)
        {}

        /// <summary>
        /// Начало периода истории
        /// </summary>
        /// <remarks>START OF PERIOD OF HISTORY</remarks>
        public DateTime From { get; set; }

        /// <summary>
        /// Конец периода истории
        /// </summary>
        /// <remarks>END OF PERIOD OF HISTORY</remarks>
        public DateTime To { get; set; }

        /// <summary>
        /// Разрешение
        /// </summary>
        /// <remarks>RESOLUTION</remarks>
        public Resolution Resolution { get; set; }

        /// <summary>
        /// To equals now?
        /// </summary>
        public bool ToIsNow { get { return (DateTime.UtcNow.Date <= To.Date);} }

        /// <summary>
        /// Request ID
        /// </summary>
        public Int32 RequestID { get; private set; }

        /// <summary>
        /// Хэш
        /// </summary>
        /// <remarks>HASH</remarks>
        public string Hash { get { return string.Format("{0} Res: {1}", base.ToString(), Resolution); } }

        /// <summary>
        /// Tick request?
        /// </summary>
        public bool IsTickRequest { get { return (Resolution == Resolution.eR_TICK); } }

        public override string ToString()
        {
            // Unlike Hash, this text includes the period and RequestID. Two requests that share a
            // Hash can still print differently.
            return string.Format("{0}, [{1},{2}], Res: {3}, ReqID:{4}", base.ToString(), From, To, Resolution, RequestID);
        }
    }

    /// <summary>
    /// HBar
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [ProtoContract]
    public struct HBar : IEquatable<HBar>
    {
        /// <summary>
        /// Time stamp
        /// </summary>
        [ProtoMember(1)]
        public readonly DateTime TimeStamp;

        /// <summary>
        /// Open
        /// </summary>
        [ProtoMember(2)]
        public readonly double Open;

        /// <summary>
        /// High
        /// </summary>
        [ProtoMember(3)]
        public readonly double High;

        /// <summary>
        /// Low
        /// </summary>
        [ProtoMember(4)]
        public readonly double Low;

        /// <summary>
        /// Clode
        /// </summary>
        [ProtoMember(5)]
        public readonly double Close;

        /// <summary>
        /// UpVolume
        /// </summary>
        [ProtoMember(6)]
        public readonly double UpVolume;

        /// <summary>
        /// Down Volume
        /// </summary>
        [ProtoMember(7)]
        public readonly double DownVolume;

        /// <summary>
        /// Unchanged volume
        /// </summary>
        [ProtoMember(8)]
        public readonly double UnchangedVolume;


        /// <summary>
        /// Up ticks
        /// </summary>
        [ProtoMember(9)]
        public readonly double UpTicks;

        /// <summary>
        /// Down ticks
        /// </summary>
        [ProtoMember(10)]
        public readonly double DownTicks;

        /// <summary>
        /// Unchanged ticks
        /// </summary>
        [ProtoMember(11)]
        public readonly double UnchangedTicks;

        /// <summary>
        /// Open interest
        /// </summary>
        [ProtoMember(12)]
        public readonly double OpenInterest;

        /// <summary>
        /// Total volume
        /// </summary>
        public double TotalVolume
        {
            // This keeps the fractional volume. It can differ from TotalVolumeUI by up to just
            // under 3.
            get { return UpVolume + DownVolume + UnchangedVolume; }
        }

        /// <summary>
        /// Total volume
        /// </summary>
        public ulong TotalVolumeUI
        {
            // Each term is cast to ulong separately, so the fractional parts are dropped before
            // the sum. For example, volumes of 1.6, 1.6 and 1.6 give a TotalVolume of 4.8 but a
            // TotalVolumeUI of 3.
            get { return (ulong)UpVolume + (ulong)DownVolume + (ulong)UnchangedVolume; }
        }

        /// <summary>
        /// Total ticks
        /// </summary>
        public double TotalTicks
        {
            get { return UpTicks + DownTicks + UnchangedTicks; }
        }

        /// <summary>
        /// Total ticks
        /// </summary>
        public uint TotalTicksUI
        {
            // The tick counts are truncated term by term, in the same way as TotalVolumeUI.
            get { return (uint)UpTicks + (uint)DownTicks + (uint)UnchangedTicks; }
        }

        /// <summary>
        /// s_empty is never assigned, so Empty is the struct default: MinValue as TimeStamp and
        /// every price, volume and tick set to zero.
        /// </summary>
        private static readonly HBar s_empty;
        public static HBar Empty
        {
            get { return s_empty; }
        }

        /// <summary>
        /// Empty?
        /// </summary>
        public bool IsEmpty
        {
            // Empty fails the Valid check, since its prices are zero and its timestamp is
            // MinValue.
            get { return this == Empty;}
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="timeStamp">Timestamp</param>
        /// <param name="open">Open</param>
        /// <param name="high">High</param>
        /// <param name="low">Low</param>
        /// <param name="close">Close</param>
        /// <param name="upVolume">UpVolume</param>
        /// <param name="downVolume">VownVolume</param>
        /// <param name="unchangedVolume">Unchanged Volume</param>
        /// <param name="upTicks">UpTicks</param>
        /// <param name="downTicks">DownTicks</param>
        /// <param name="unchangedTicks">Unchanged Ticks</param>
        /// <param name="openInterest">OpenInterest</param>
        /// <remarks>CONSTRUCTOR</remarks>
        public HBar(DateTime timeStamp, double open, double high, double low, double close, double upVolume, double downVolume, double unchangedVolume, double upTicks, double downTicks, double unchangedTicks, double openInterest)
        {
            // The shorter constructors chain here and set every field they omit to zero. The
            // six-argument form puts its volume into UnchangedVolume only.
            TimeStamp = timeStamp;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            UpVolume = upVolume;
            DownVolume = downVolume;
            UnchangedVolume = unchangedVolume;
            UpTicks = upTicks;
            DownTicks = downTicks;
            UnchangedTicks = unchangedTicks;
            OpenInterest = openInterest;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="timeStamp">Timestamp</param>
        /// <param name="open">Open</param>
        /// <param name="high">High</param>
        /// <param name="low">Low</param>
        /// <param name="close">Close</param>
        /// <param name="unchangedVolume">Unchanged Volume</param>
        /// <remarks>CONSTRUCTOR</remarks>
        public HBar(DateTime timeStamp, double open, double high, double low, double close, double unchangedVolume)
            : this(timeStamp, open, high, low, close, 0, 0, unchangedVolume, 0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="timeStamp">Timestamp</param>
        /// <param name="open">Open</param>
        /// <param name="high">High</param>
        /// <param name="low">Low</param>
        /// <param name="close">Close</param>
        /// <remarks>CONSTRUCTOR</remarks>
        public HBar(DateTime timeStamp, double open, double high, double low, double close)
            : this(timeStamp, open, high, low, close, 0)
        {
        }
       
        /// <summary>
        /// Convert to SBar2
        /// </summary>
        /// <returns></returns>
        public SBar2 AsSBar2()
        {
            return Utils.HBar2SBar(this);
        }

        /// <summary>
        /// Convert to SBarEx2
        /// </summary>
        /// <returns></returns>
        public SBarEx2 AsSBarEx2()
        {
            return Utils.HBar2SBarEx(this);
        }

        /// <summary>
        /// Convert to SBarEx4
        /// </summary>
        /// <returns></returns>
        public SBarEx4 AsSBarEx4()
        {
            return Utils.HBar4SBarEx(this);
        }

        /// <summary>
        /// Is valid
        /// </summary>
        public bool Valid
        {
            // The comparisons are strict, so a bar at MinValue or MaxValue, or with any zero or
            // negative price, is invalid. The order of High, Low, Open and Close is not checked.
            get { return DateTime.MinValue < TimeStamp && DateTime.MaxValue > TimeStamp && Open > 0 && High > 0 && Close > 0 && Low > 0; }
        }

        /// <summary>
        /// Every field is printed in declaration order.
        /// </summary>
        public override string ToString()
        {
            return string.Format("TimeStamp: {0}, Open: {1}, High: {2}, Low: {3}, Close: {4}, UpVolume: {5}, DownVolume: {6}, UnchangedVolume: {7}, UpTicks: {8}, DownTicks: {9}, UnchangedTicks: {10}, OpenInterest: {11}", TimeStamp, Open, High, Low, Close, UpVolume, DownVolume, UnchangedVolume, UpTicks, DownTicks, UnchangedTicks, OpenInterest);
        }

        /// <summary>
        /// Равны ли 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Equals(HBar obj)
        {
            // The doubles are compared with ==. A bar holding NaN in any field is therefore
            // unequal even to itself.
            return TimeStamp.Equals(obj.TimeStamp)
                            && Open == obj.Open
                            && High == obj.High
                            && Low == obj.Low
                            && Close == obj.Close
                            && UpVolume == obj.UpVolume
                            && DownVolume == obj.DownVolume
                            && UnchangedVolume == obj.UnchangedVolume
                            && UpTicks == obj.UpTicks
                            && DownTicks == obj.DownTicks
                            && UnchangedTicks == obj.UnchangedTicks
                            && OpenInterest == obj.OpenInterest;
        }

        /// <summary>
        /// Равны ли 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // The exact type check keeps boxed values of other types from reaching the unboxing
            // cast.
            if(obj == null || obj.GetType() != typeof(HBar)) return false;
            return Equals((HBar)obj);
        }

        /// <summary>
        /// Хэш-код
        /// </summary>
        /// <returns>Хэш-код</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Every field used in Equals is folded in here, in the same order. A field added
                // to one must be added to the other.
                int hashCode = TimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ Open.GetHashCode();
                hashCode = (hashCode * 397) ^ High.GetHashCode();
                hashCode = (hashCode * 397) ^ Low.GetHashCode();
                hashCode = (hashCode * 397) ^ Close.GetHashCode();
                hashCode = (hashCode * 397) ^ UpVolume.GetHashCode();
                hashCode = (hashCode * 397) ^ DownVolume.GetHashCode();
                hashCode = (hashCode * 397) ^ UnchangedVolume.GetHashCode();
                hashCode = (hashCode * 397) ^ UpTicks.GetHashCode();
                hashCode = (hashCode * 397) ^ DownTicks.GetHashCode();
                hashCode = (hashCode * 397) ^ UnchangedTicks.GetHashCode();
                hashCode = (hashCode * 397) ^ OpenInterest.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// ==
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(HBar left, HBar right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// !=
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(HBar left, HBar right)
        {
            return !left.Equals(right);
        }
    }
}
