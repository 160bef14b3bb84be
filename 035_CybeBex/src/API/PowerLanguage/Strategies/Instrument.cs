/*
 * Holds one tradable symbol's settings as read-only values that only the constructors assign. The
 * four constructors form a chain: each longer one runs the next shorter one and then adds its
 * extra fields, so fields a shorter form omits keep their type defaults. Every shorter level sets
 * the TPO defaults, and only the longest form replaces them. PointValue (BigPointValue times
 * PriceScale) and PriceStep (PriceScale times MinMove) are recomputed on each read; scale 0.01,
 * big point value 50 and min move 25 give 0.5 and 0.25. ASymbolInfo2 packs the fields into an
 * interop structure, which the toString extension formats as text.
 */
using System;
using PowerLanguage;
using ATCenterProxy.interop;

namespace PowerLanguage
{
    /// <summary>
    /// Commodity that trading algorithm can trade. Instruments traded in the context of a strategy.
    /// </summary>
    public sealed class Instrument : IInstrumentSettings, ITPOSettings
    {
        /// <summary>
        /// Shortest form: stores the symbol, pricing, option and RT arguments as given, without
        /// checking them, then sets the TPO defaults. TimeZone, QuoteField, SessionName, Request,
        /// BVO, Margin and CurrencyCode keep their type defaults unless a longer constructor
        /// assigns them.
        /// </summary>
        public Instrument(         string name,
                                   string exchange,
                                   string root,
                                   string description,
                                   DateTime expirationDate,
                                   DateTime expirationDateFromVendor,
                                   double   priceScale,
                                   double   bigPointValue,
                                   double   minMove,
                                   Resolution resolution,
                                   double   dailyLimit,
                                   String datafeed,
                                   ESymbolCategory category, 
                                   double   strikePrice,
                                   OptionType optionType,
                                   int      _price_scale_type,
                                   string   rt_name,
                                   string   rt_exchange,
                                   string   rt_description,
                                   string   rt_datafeed)
        {
            OptionType = optionType;
            StrikePrice = strikePrice;
            Name = name;
            Exchange = exchange;
            Root = root;
            Description = description;
            Expiration = expirationDate;
            ExpirationFromVendor = expirationDateFromVendor;
            PriceScale = priceScale;
            BigPointValue = bigPointValue;
            MinMove = minMove;
            Resolution = resolution;
            DailyLimit = dailyLimit;
            DataFeed = datafeed;
            Category = category;
            PriceScaleType = _price_scale_type;

            // The RT values are stored apart from Name, Exchange, Description and DataFeed. The
            // parameters arrive as name, exchange, description, datafeed, which differs from this
            // assignment order, but each argument still lands in its matching property.
            RTSymbolName  = rt_name;
            RTDescription = rt_description;
            RTExchange    = rt_exchange;
            RTDataFeed    = rt_datafeed;

            SetTPOSettingsDefaults();
        }

        /// <summary>
        /// Runs the shortest constructor first, so every base field is already set when this body
        /// adds the time zone, quote field and session name.
        /// </summary>
        public Instrument(         string name,
                                   string exchange,
                                   string root,
                                   string description,
                                   DateTime expirationDate,
                                   DateTime expirationDateFromVendor,
                                   double   priceScale,
                                   double   bigPointValue,
                                   double   minMove,
                                   Resolution resolution,
                                   double   dailyLimit,
                                   String datafeed,
                                   ESymbolCategory category,
                                   RequestTimeZone _tz,
                                   RequestQuoteField _qf,
                                   String           _sn,
                                   double   strikePrice,
                                   OptionType optionType,
                                   int      _price_scale_type,
                                   string   rt_name,
                                   string   rt_exchange,
                                   string   rt_description,
                                   string   rt_datafeed)
          : this(name, exchange, root, description, expirationDate, expirationDateFromVendor,
               priceScale, bigPointValue, minMove, resolution, dailyLimit, datafeed, category, strikePrice,
               optionType, _price_scale_type, rt_name, rt_exchange, rt_description, rt_datafeed)
        {
            TimeZone = _tz;
            QuoteField = _qf;
            SessionName = _sn;

            // The chained constructor has already applied the same TPO defaults, so this call
            // leaves them unchanged.
            SetTPOSettingsDefaults();
        }

        /// <summary>
        /// Chains through the time-zone form and then adds the data request, BVO, margin and
        /// currency code; those four are assigned only here, so the shorter forms never set them.
        /// </summary>
        public Instrument(string name,
                                   string exchange,
                                   string root,
                                   string description,
                                   DateTime expirationDate,
                                   DateTime expirationDateFromVendor,
                                   double   priceScale,
                                   double   bigPointValue,
                                   double   minMove,
                                   Resolution resolution,
                                   double   dailyLimit,
                                   String datafeed,
                                   ESymbolCategory category,
                                   RequestTimeZone _tz,
                                   RequestQuoteField _qf,
                                   String           _sn,
                                   DataRequest _req,
                                   double   strikePrice,
                                   OptionType optionType,
                                   BuildVolumeOn _BVO,
                                   Double _margin,
                                   int _currency_code,
                                   int      _price_scale_type,
                                   string   rt_name,
                                   string   rt_exchange,
                                   string   rt_description,
                                   string   rt_datafeed)
          : this(name, exchange, root, description, expirationDate, expirationDateFromVendor,
               priceScale, bigPointValue, minMove, resolution, dailyLimit, datafeed, category,
               _tz, _qf, _sn, strikePrice, optionType,
               _price_scale_type, rt_name, rt_exchange, rt_description, rt_datafeed)
        {
            Request = _req;
            BVO = _BVO;
            Margin = _margin;
            // The int is cast to the interop currency enum without a range check, so any number is
            // accepted, including one that matches no named enum member.
            CurrencyCode = (MTPA_MCSymbolCurrency)_currency_code;

            SetTPOSettingsDefaults();
        }

        /// <summary>
        /// Longest form. The whole chain runs first, including each reset to TPO defaults, and only
        /// then does this body apply the supplied TPO values, so these are the values that stay.
        /// </summary>
        public Instrument(         string name,
                                   string exchange,
                                   string root,
                                   string description,
                                   DateTime expirationDate,
                                   DateTime expirationDateFromVendor,
                                   double   priceScale,
                                   double   bigPointValue,
                                   double   minMove,
                                   Resolution resolution,
                                   double   dailyLimit,
                                   String datafeed,
                                   ESymbolCategory category,
                                   RequestTimeZone _tz,
                                   RequestQuoteField _qf,
                                   String           _sn,
                                   DataRequest _req,
                                   double   strikePrice,
                                   OptionType optionType,
                                   BuildVolumeOn _BVO,
                                   Double _margin,
                                   int _currency_code,
                                   int      _price_scale_type,
                                   string   rt_name,
                                   string   rt_exchange,
                                   string   rt_description,
                                   string   rt_datafeed,
                                   bool _isTPO,
                                   TPOBase _base,
                                   EResolution _res,
                                   int _size,
                                   int _increment,
                                   double _tickTPO)
          : this(name, exchange, root, description, expirationDate, expirationDateFromVendor,
               priceScale, bigPointValue, minMove, resolution, dailyLimit, datafeed, category,
               _tz, _qf, _sn, _req, strikePrice, optionType, _BVO, _margin, _currency_code,
               _price_scale_type, rt_name, rt_exchange, rt_description, rt_datafeed)
        {
            SetTPOSettings(_isTPO, _base, _res, _size, _increment, _tickTPO);
        }

        #region Constructor helpers

        /// <summary>
        /// Default TPO state: not a TPO resolution, base NotTPOResolution, period type Tick, and -1
        /// for period size, price increment and tick size.
        /// </summary>
        private void SetTPOSettingsDefaults()
        {
            SetTPOSettings(false, TPOBase.NotTPOResolution, EResolution.Tick, -1, -1, -1);
        }

        /// <summary>
        /// The only writer of the six TPO properties, so both the defaults and the supplied values
        /// set all six together.
        /// </summary>
        private void SetTPOSettings(bool _isTPO, TPOBase _base, EResolution _res, int _size, int _increment, double _tickTPO)
        {
            IsTPOResolution = _isTPO;
            Base = _base;
            PeriodType = _res;
            PeriodSize = _size;
            PriceIncrement = _increment;
            TPOTickSize = _tickTPO;
        }
        #endregion

        #region Basic properties
        /// <summary>
        /// Returns instruments ticker.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Stored from rt_name and not derived from Name; the two can differ.
        /// </summary>
        public String RTSymbolName { get; private set; }

        public String DataFeed { get; private set; }

        public String RTDataFeed { get; private set; }

        /// <summary>
        /// Returns symbol's category
        /// </summary>
        public ESymbolCategory Category { get; private set; }

        /// <summary>
        /// Returns instrument exchange location name;
        /// </summary>
        public String Exchange { get; private set; }

        public String RTExchange { get; private set; }

        /// <summary>
        /// Returns instrument root symbol
        /// </summary>
        public String Root { get; private set; }

        /// <summary>
        /// Returns description of the instrument.
        /// </summary>
        public String Description { get; private set; }

        public String RTDescription { get; private set; }

        /// <summary>
        /// Returns experation date for futures and options (MM/dd/yyyy)
        /// </summary>
        public DateTime Expiration { get; private set; }

        /// <summary>
        /// xpiration date from data vendor.
        /// </summary>
        public DateTime ExpirationFromVendor { get; private set; }

        /// <summary>
        /// Time zone.
        /// </summary>
        public RequestTimeZone TimeZone { get; private set; }

        /// <summary>
        /// Quote field.
        /// </summary>
        public RequestQuoteField QuoteField { get; private set; }

        /// <summary>
        /// Session name.
        /// </summary>
        public String SessionName { get; private set; }

        /// <summary>
        /// Strike price, only used for options.
        /// </summary>
        public Double StrikePrice { get; private set; }

        /// <summary>
        /// Option type.
        /// </summary>
        public OptionType OptionType { get; private set; }

        /// <summary>
        /// Request, BVO and Margin are assigned only by the two longest constructors and otherwise
        /// hold their type defaults.
        /// </summary>
        public DataRequest Request { get; private set; }

        public BuildVolumeOn BVO { get; private set; }

        public Double Margin { get; private set; }

        /// <summary>
        /// Returns price scale for instrument.
        /// </summary>
        public double PriceScale { get; private set; }

        /// <summary>
        /// Returns instruments point value
        /// </summary>
        public double PointValue { get { return BigPointValue*PriceScale; } }

        /// <summary>
        /// Returns minmimum price step for the instrument.
        /// </summary>
        public double PriceStep { get { return PriceScale * MinMove; } }

        /// <summary>
        /// Returns instruments big point value.
        /// </summary>
        public double BigPointValue { get; private set; }

        /// <summary>
        /// Returns commodity tick size.
        /// </summary>
        public double MinMove { get; private set; }

        /// <summary>
        /// Instrument resolution
        /// </summary>
        public Resolution Resolution { get; private set; }

        public double DailyLimit { get; private set; }

        /// <summary>
        /// Builds a new interop symbol info on every read, so changing the returned value does not
        /// alter this instrument. PriceScale is sent inverted, so a scale of 0.01 becomes 100.
        /// MinMove is truncated by the int cast, so 2.5 becomes 2. The expiry taken is
        /// ExpirationFromVendor, not Expiration. The strike price and put/call members are not
        /// assigned here, so they keep whatever a freshly created instance holds.
        /// </summary>
        public MTPA_MCSymbolInfo2 ASymbolInfo2
        {
            get
            {
                return new MTPA_MCSymbolInfo2
                {
                    BigPointValue = BigPointValue,
                    MinMove = (int)MinMove,
                    PriceScale = (double)1 / PriceScale,
                    SymbolCategory = (MTPA_MCSymbolCategories)Category,
                    SymbolDescription = Description,
                    SymbolExchange = Exchange,
                    SymbolName = Name,
                    SymbolRoot = Root,
                    SymbolExpiry = ExpirationFromVendor,
                    SymbolCurrency = CurrencyCode
                };
            }
        }

        /// <summary>
        /// Set only by the two longest constructors from an int; otherwise it is the enum's default
        /// value, which ASymbolInfo2 still copies into SymbolCurrency.
        /// </summary>
        public MTPA_MCSymbolCurrency CurrencyCode { get; private set; }

        /// <summary>
        /// Stored from _price_scale_type as given; no member of this class interprets it.
        /// </summary>
        public Int32 PriceScaleType { get; private set; }

        /// <summary>
        /// Set, together with the TPO properties below, only through SetTPOSettings; it is false
        /// unless the longest constructor passes true.
        /// </summary>
        public Boolean IsTPOResolution { get; private set; }

        /// <summary>
        /// Is time-based or tick-based total.
        /// </summary>
        public TPOBase Base { get; private set; }

        /// <summary>
        /// Bars aggregation period's unit.
        /// </summary>
        public EResolution PeriodType { get; private set; }

        /// <summary>
        /// Aggregation step.
        /// </summary>
        public Int32 PeriodSize { get; private set; }

        /// <summary>
        /// Number of ticks contained in one TPO character.
        /// </summary>
        public Int32 PriceIncrement { get; private set; }

        /// <summary>
        /// Tick size, i.e. the value of one tick, adjusted for TPO resolution.
        /// </summary>
        public double TPOTickSize { get; private set; }
        #endregion
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Renders the listed fields into one line. The numeric fields use the format 0.########,
        /// which shows up to eight decimals and drops trailing zeros, so 0.25 prints as 0.25 and
        /// 100 as 100. The lowercase name keeps the method reachable: an extension named ToString
        /// would never be chosen, because the instance method object.ToString takes precedence over
        /// extension methods.
        /// </summary>
        public static String toString(this MTPA_MCSymbolInfo2 si)
        {
            return String.Format("Name: {0}, Root: {1}, Description: {2}, Exchange: {3}, BPV: {4}, MinMove: {5}, PriceScale: {6}, StrikePrice: {7}, CallPut: {8}, Expiry: {9}, Category: {10}",
                              si.SymbolName, si.SymbolRoot, si.SymbolDescription, si.SymbolExchange, si.BigPointValue.ToString("0.########"), si.MinMove, si.PriceScale.ToString("0.########"), si.StrikePrice.ToString("0.########"), si.PutOrCall, si.SymbolExpiry, si.SymbolCategory);
        }
    }
}
