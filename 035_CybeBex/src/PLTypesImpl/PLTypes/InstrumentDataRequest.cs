/*
 * Describes one request for instrument market data. It holds a symbol, feed and exchange for
 * history, a separate realtime triple, and the category, resolution, time zone, quote field,
 * session, volume options and date range. Constructors chain from settings objects down to the
 * core string-based constructor, which fills defaults and copies the main triple into the realtime
 * one; each later constructor in the chain then overwrites selected fields. Verify rejects missing
 * required values, fills in the realtime triple and checks the range dates. Value equality and
 * hashing let two requests be compared or used as dictionary keys.
 */
using System;

namespace PowerLanguage
{
    public struct InstrumentDataRequest : IEquatable<InstrumentDataRequest>
    {
        /// <summary>
        /// Inclusive bounds used by verify_dt; a date equal to either end passes.
        /// </summary>
        private static readonly DateTime MinDate = new DateTime(1900, 01, 01);
        private static readonly DateTime MaxDate = new DateTime(2078, 12, 31);

        public string Symbol;
        public string RTSymbol;
        public string DataFeed;
        public string RTDataFeed;
        public string Exchange;
        public string RTExchange;
        public ESymbolCategory Category;
        public Resolution Resolution;
        public RequestTimeZone TimeZone;
        public RequestQuoteField QuoteField;
        public String SessionName;
        public bool FilterOutOfRangeData;
        public bool Subscribe2RT;
        public SubscribeStatusLineMode StatusLineMode;
        public bool RequestStatusDetails;
        public BuildVolumeOn BuildVolumeOn;
        public BuildVolumeOn BuildResultVolumeOn;
        public DataRequest Range;

        /// <summary>
        /// Strings compare ordinally with null equal to null; BuildResultVolumeOn and
        /// RequestStatusDetails are not compared, so requests that differ only in those two fields
        /// are equal.
        /// </summary>
        public bool Equals(InstrumentDataRequest other)
        {
            return string.Equals(Symbol, other.Symbol) && string.Equals(DataFeed, other.DataFeed) &&
                   string.Equals(Exchange, other.Exchange) && Category.Equals(other.Category) &&
                   Resolution.Equals(other.Resolution) && TimeZone.Equals(other.TimeZone) &&
                   QuoteField.Equals(other.QuoteField) && string.Equals(SessionName, other.SessionName) &&
                   FilterOutOfRangeData.Equals(other.FilterOutOfRangeData) &&
                   Subscribe2RT.Equals(other.Subscribe2RT) && BuildVolumeOn.Equals(other.BuildVolumeOn) &&
                   Range.Equals(other.Range) && StatusLineMode.Equals(other.StatusLineMode) &&
                   string.Equals(RTDataFeed, other.RTDataFeed) && string.Equals(RTSymbol, other.RTSymbol) && string.Equals(RTExchange, other.RTExchange);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is InstrumentDataRequest && Equals((InstrumentDataRequest) obj);
        }

        /// <summary>
        /// Mixes the same fields as Equals, multiplying by 397 and XOR-ing in the next field's hash
        /// at each step; null strings contribute 0, and unchecked lets the multiplication wrap
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Symbol != null ? Symbol.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (DataFeed != null ? DataFeed.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Exchange != null ? Exchange.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Category.GetHashCode();
                hashCode = (hashCode*397) ^ Resolution.GetHashCode();
                hashCode = (hashCode*397) ^ TimeZone.GetHashCode();
                hashCode = (hashCode*397) ^ QuoteField.GetHashCode();
                hashCode = (hashCode*397) ^ (SessionName != null ? SessionName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ FilterOutOfRangeData.GetHashCode();
                hashCode = (hashCode*397) ^ Subscribe2RT.GetHashCode();
                hashCode = (hashCode*397) ^ BuildVolumeOn.GetHashCode();
                hashCode = (hashCode*397) ^ Range.GetHashCode();
                hashCode = (hashCode*397) ^ StatusLineMode.GetHashCode();
                hashCode = (hashCode * 397) ^ (RTDataFeed != null ? RTDataFeed.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RTSymbol != null ? RTSymbol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RTExchange != null ? RTExchange.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(InstrumentDataRequest left, InstrumentDataRequest right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(InstrumentDataRequest left, InstrumentDataRequest right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Treats null and empty alike, throwing ArgumentNullException for both.
        /// </summary>
        private static void verify_string(string field, string fld_name)
        {
            if (String.IsNullOrEmpty(field))
                throw new ArgumentNullException(fld_name + " can't be null or empty");
        }

        private static void verify_dt(DateTime field, string fld_name)
        {
            if (MinDate > field || field > MaxDate)
                throw new ArgumentNullException(String.Format("{2} must be specified and must be less then {0} and greater then {1}", MaxDate, MinDate, fld_name));
        }

        /// <summary>
        /// Mutates this struct, so a caller working on a copy does not see the realtime fields it
        /// fills in.
        /// </summary>
        public void Verify()
        {
            // Required main fields are checked first, so the realtime fill-in below never copies
            // an empty main value.
            verify_string(Symbol, "Symbol name");
            verify_string(DataFeed, "DataFeed");
            verify_string(Exchange, "Exchange");
            // If any one realtime value is null or empty, all three are replaced by the main
            // values; for example, RTSymbol "X" with an empty RTDataFeed ends up with RTSymbol
            // equal to Symbol, not "X".
            try
            {
                verify_string(RTSymbol, "Realtime Symbol name");
                verify_string(RTDataFeed, "Realtime DataFeed");
                verify_string(RTExchange, "Realtime Exchange");
            }
            catch(ArgumentNullException)
            {
                RTSymbol = Symbol;
                RTDataFeed = DataFeed;
                RTExchange = Exchange;
            }
            if(Category == ESymbolCategory.None)
                throw new ArgumentNullException("Category can't be None");
            // For FromTo both ends must lie within MinDate..MaxDate; for any other request type
            // only To is checked.
            if (Range.RequestType == DataRequestType.FromTo)
            {
                verify_dt(Range.From, "Range.From");
                verify_dt(Range.To, "Range.To");
            }
            else
                verify_dt(Range.To, "Range.To");
        }

        public DateTime From
        {
            get { return Range.From; }
            // Setting From switches the range to FromTo, so Verify then checks From as well as To.
            set
            {
                Range.RequestType = DataRequestType.FromTo;
                Range.From = value;
            }
        }

        public DateTime To
        {
            get { return Range.To; }
            set { Range.To = value; }
        }

        /// <summary>
        /// Core constructor: the realtime fields start equal to the main ones, with time zone
        /// Local, quote field Trade, an empty session name, out-of-range filtering on, both volume
        /// options on Volume, no realtime subscription and a FromTo range.
        /// </summary>
        public InstrumentDataRequest(string symbol, string dataFeed, string exchange, ESymbolCategory category,
            Resolution resolution, DateTime from, DateTime to)
        {
            TimeZone = RequestTimeZone.Local;
            QuoteField = RequestQuoteField.Trade;
            SessionName = "";
            Symbol = RTSymbol = symbol;
            DataFeed = RTDataFeed = dataFeed;
            Exchange = RTExchange = exchange;
            Category = category;
            Resolution = resolution;
            FilterOutOfRangeData = true;
            BuildVolumeOn = BuildVolumeOn.Volume;
            BuildResultVolumeOn = BuildVolumeOn.Volume;
            Subscribe2RT = false;
            StatusLineMode = SubscribeStatusLineMode.StatusLineOff;
            Range = DataRequest.CreateFromTo(from, to);
            RequestStatusDetails = true;
        }

        /// <summary>
        /// Runs the symbol-info constructor first, then overwrites the realtime triple that it
        /// copied from the main fields.
        /// </summary>
        private InstrumentDataRequest(string rt_data_feed, string rt_symbol, string rt_exchange,
            string datafeed, ATCenterProxy.interop.MTPA_MCSymbolInfo2 info2,
            Resolution resolution, DateTime from, DateTime to) : this(datafeed, info2, resolution, from, to)
        {
            RTDataFeed = rt_data_feed;
            RTSymbol = rt_symbol;
            RTExchange = rt_exchange;
        }

        public InstrumentDataRequest(IInstrumentSettings Settings, Resolution resolution, DateTime from, DateTime to)
            : this(Settings.RTDataFeed, Settings.RTSymbolName, Settings.RTExchange,
                Settings.DataFeed, Settings.ASymbolInfo2, resolution, from, to)
        {
            TimeZone = Settings.TimeZone;
            QuoteField = Settings.QuoteField;
            SessionName = Settings.SessionName;
        }

        /// <summary>
        /// The chained constructors build a range from one day before to one day after the current
        /// time, and Settings.Request then replaces it; the settings volume option also replaces
        /// both Volume defaults.
        /// </summary>
        public InstrumentDataRequest(IInstrumentSettings Settings)
            : this(Settings, Settings.Resolution, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(+1))
        {
            Range = Settings.Request;
            BuildVolumeOn = Settings.BVO;
            BuildResultVolumeOn = Settings.BVO;
        }

        /// <summary>
        /// The symbol info's numeric category is cast directly to ESymbolCategory.
        /// </summary>
        public InstrumentDataRequest(string dataFeed, ATCenterProxy.interop.MTPA_MCSymbolInfo2 symbol,
            Resolution resolution, DateTime from, DateTime to)
            : this(symbol.SymbolName, dataFeed, symbol.SymbolExchange, (ESymbolCategory)symbol.SymbolCategory, resolution, from, to)
        {
        }

        /// <summary>
        /// Runs the settings constructor, which in turn goes through the resolution/range, private
        /// realtime and symbol-info overloads down to the core one; res and request then replace
        /// the resolution and range taken from settings.
        /// </summary>
        public InstrumentDataRequest(IInstrumentSettings settings, Resolution res, DataRequest request)
            : this(settings)
        {
            Resolution = res;
            Range = request;
        }
    }
}
