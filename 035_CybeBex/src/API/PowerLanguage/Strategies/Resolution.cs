/*
 * Describes how bars are built: a base interval type and size, a chart type, a custom resolution
 * name, and two integer-keyed maps, one of general attributes and one of parameters for the named
 * custom builder. Static builders fill these in for Point & Figure, Kagi, Renko, Line Break,
 * Heikin-Ashi, delta, cumulative delta, footprint and TPO charts. Each delta variant reuses the
 * same parameter map as its plain form and differs only in its delta attributes. Equality compares
 * the core fields and the contents of both maps, and the hash uses a subset of these, so equal
 * values hash alike.
 */
using System;
using System.Collections.Generic;
using PowerLanguage;
using ATCenterProxy.interop;

namespace PowerLanguage
{
    /// <summary>
    /// Time interval of strategy updates and also specifies chart style.
    /// </summary>
    [Serializable]
    public struct Resolution : IEquatable<Resolution>
    {
        #region Constants

        /// <summary>
        /// These are keys into CustomResolutionParams, and the same number means different things
        /// per builder. Key 0 is the box size for Point &amp; Figure and Renko but the reversal
        /// amount for Kagi, and Line Break stores its line count under it.
        /// </summary>
        private const int BoxSizeField = 0;
        private const int ReversalField = 0;

        /// <summary>
        /// Key 1 is the reversal type for Kagi, the box size type for Renko and the reversal count
        /// for Point &amp; Figure.
        /// </summary>
        private const int ReversalTypeField = 1;
        private const int BoxSizeTypeField = 1;
        private const int PFReversalField = 1;

        /// <summary>
        /// Key 2 holds the input basis, stored as an int, for both Point &amp; Figure and Renko.
        /// </summary>
        private const int InputTypeField = 2;

        /// <summary>
        /// Key 3 is the box size type for Point &amp; Figure but the show-wick flag for Renko,
        /// which is why BoxType chooses its key by chart type.
        /// </summary>
        private const int PFBoxSizeTypeField = 3;
        private const int ShowWickField = 3;

        /// <summary>
        /// Keys 4 and 5 are written only by the Renko builder.
        /// </summary>
        private const int ShowPhantomBarsField = 4;
        private const int ShowRealOpenField = 5;

        #endregion

        #region Data members

        /// <summary>
        /// Both maps stay null until a getter or setter touches them. Because Resolution is a
        /// struct, copying it copies only these references, so the copies share one map and a
        /// change made through one copy shows in the other.
        /// </summary>
        private Dictionary<int, object> m_attr; // Resolution attributes.
        private Dictionary<int, object> m_params;

        #endregion

        #region IEquatable<Resolution> Members

        /// <summary>
        /// Compares the chart type, size, type, custom name and both maps. DeltaType,
        /// ResolutionName and ResolutionUID take no part, so two values that differ only in those
        /// are equal.
        /// </summary>
        public bool Equals(Resolution other)
        {
            return ChartType.Equals(other.ChartType) &&
                   Size == other.Size &&
                   Type.Equals(other.Type) &&
                   String.Equals(CustomResolutionName, other.CustomResolutionName) &&
                   EqualAttribs(m_params, other.m_params) &&
                   EqualAttribs(m_attr, other.m_attr);
        }

        /// <summary>
        /// Compares two maps by content. Object.Equals is true for the same instance or for two
        /// nulls, since Dictionary keeps reference equality. A null map against an empty one is
        /// unequal, so a value whose Attributes getter has run differs from an otherwise identical
        /// value whose map is still null. Entries are compared as boxed objects, so their types
        /// must match as well: a boxed int 1 and a boxed uint 1 are unequal.
        /// </summary>
        private static bool EqualAttribs(Dictionary<int, object> _1, Dictionary<int, object> _2)
        {
            if (Object.Equals(_1, _2)) { return true; }
            if (_1 == null || _2 == null) { return false; }
            // Once the counts match, finding every key of the first map in the second with an
            // equal value proves that both hold the same pairs.
            if (_1.Count != _2.Count) { return false; }

            foreach (var p in _1)
            {
                if (!_2.ContainsKey(p.Key)) { return false; }

                if (!Object.Equals(p.Value, _2[p.Key])) { return false; }
            }
            return true;
        }

        #endregion

        #region Overload operators

        /// <summary>
        /// Only a boxed Resolution can be equal; null and any other type give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            return obj is Resolution && Equals((Resolution)obj);
        }

        /// <summary>
        /// Uses only ChartType, Size, Type and the attribute count, all of which match whenever
        /// Equals is true (a null map counts as 0), so equal values share a hash. The unchecked
        /// block lets the multiply-by-397 steps wrap on overflow instead of throwing, and a Size
        /// above int.MaxValue wraps to a negative int when cast.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = ChartType.GetHashCode();
                result = (result * 397) ^ (int)Size;
                result = (result * 397) ^ Type.GetHashCode();
                result = (result * 397) ^ (m_attr != null ? m_attr.Count : 0);
                return result;
            }
        }

        public static bool operator ==(Resolution left, Resolution right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Resolution left, Resolution right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region Basic properties

        /// <summary>
        /// Chaining to this() zero-initializes every field first, which lets the constructor call
        /// the auto-property setters. ChartType becomes Regular and the custom name the empty
        /// string, whereas default(Resolution) has a null name, and String.Equals treats null and
        /// empty as different. DeltaType, ResolutionName, ResolutionUID and both maps stay at their
        /// defaults.
        /// </summary>
        public Resolution(EResolution type, UInt32 size)
            : this()
        {
            Type = type;
            Size = size;
            ChartType = ChartType.Regular;
            CustomResolutionName = "";
        }

        /// <summary>
        /// Returns resolution type
        /// </summary>
        public EResolution Type { get; set; }

        /// <summary>
        /// Returns resolution size. The size of tick bar is ignored because the size of tick bar is always 1.
        /// </summary>
        public UInt32 Size { get; set; }

        /// <summary>
        /// Returns chart type
        /// </summary>
        public ChartType ChartType { get; set; }

        /// <summary>
        /// No builder here sets this property; the delta builders record the delta type only as an
        /// attribute.
        /// </summary>
        public DeltaType DeltaType { get; set; } // see Enum: DeltaType

        /// <summary>
        /// Returns chart name;
        /// </summary>
        public String CustomResolutionName { get; set; }

        /// <summary>
        /// Returns resolution name. 
        /// </summary>
        public String ResolutionName { get; set; }

        public String ResolutionUID { get; set; }

        /// <summary>
        /// Resolution attributes.
        /// </summary>
        public Dictionary<int, object> Attributes
        {
            // Creates and stores an empty map on first read, so reading never yields null. On a
            // struct the new map is kept only in the instance the getter runs on; reading through
            // a temporary copy, such as a value returned by another property, creates a map that
            // the original never sees.
            get { return m_attr ?? (m_attr = new Dictionary<int, object>()); }
            set { m_attr = value; }
        }

        /// <summary>
        /// True only when a DELTA_RESOLUTION attribute exists and its text form is "1". The
        /// builders store int 1 or 0, so the delta builders give true and CreateCustomResolution
        /// gives false. A missing key gives false, and reading Attributes here can create an empty
        /// map on this instance.
        /// </summary>
        public bool HaveDelta
        {
            get
            {
                if (!Attributes.ContainsKey((int)AttribType.DELTA_RESOLUTION))
                    return false;

                return Attributes[(int)AttribType.DELTA_RESOLUTION].ToString().Equals("1");
            }
        }

        /// <summary>
        /// Resolution parameters used to create custom resolution.
        /// </summary>
        public Dictionary<int, object> CustomResolutionParams
        {
            // Created lazily like Attributes. The builders assign the caller's dictionary itself
            // through the setter, so later changes to that dictionary show through this
            // resolution.
            get { return m_params ?? (m_params = new Dictionary<int, object>()); }
            set { m_params = value; }
        }

        /// <summary>
        /// Reads key 0 for Point &amp; Figure, Kagi and Renko, so for Kagi it returns the stored
        /// reversal. The value must be a boxed double; a missing key or another boxed type throws,
        /// the exception is swallowed, and 0 is returned, as it is for every other chart type. The
        /// builders here set ChartType to CustomResolution, so their results give 0 unless
        /// ChartType is later set to one of these three.
        /// </summary>
        public double BoxSize
        {
            get
            {
                try
                {
                    switch (ChartType)
                    {
                        case ChartType.PointAndFigure:
                        case ChartType.Kagi:
                        case ChartType.Renko:
                            return (double)CustomResolutionParams[BoxSizeField];
                    }
                }
                catch (Exception) { }

                return 0;
            }
        }

        /// <summary>
        /// Point &amp; Figure reads key 3, and Kagi and Renko read key 1; for Kagi that key holds
        /// the Kagi reversal type, read here as a BoxSizeType. A missing key, a failed cast, or any
        /// other chart type yields FIXEDPRICE, which is also the result for builder output, since
        /// it carries ChartType.CustomResolution.
        /// </summary>
        public BoxSizeType BoxType
        {
            get
            {
                try
                {
                    switch (ChartType)
                    {
                        case ChartType.PointAndFigure:
                            return (BoxSizeType)CustomResolutionParams[PFBoxSizeTypeField];

                        case ChartType.Kagi:
                        case ChartType.Renko:
                            return (BoxSizeType)CustomResolutionParams[BoxSizeTypeField];
                    }
                }
                catch (Exception) { }

                return BoxSizeType.FIXEDPRICE;
            }
        }

        #endregion

        #region Builders

        /// <summary>
        /// The plain and delta Point &amp; Figure builders share CreatePointAndFigureParams, so
        /// both forms carry identical plugin parameters under the name "Point &amp; Figure".
        /// </summary>
        public static Resolution CreatePointAndFigure(EResolution based_res_type,
                                                      UInt32      based_res_size,
                                                      double      box_size,
                                                      int         reversal,
                                                      PointAndFigureBasis _basis,
                                                      bool        break_on_session)
        {
            const String plugin_name = "Point & Figure";

            var plugin_params = CreatePointAndFigureParams(box_size, reversal, _basis);

            return CreateCustomResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session);
        }

        public static Resolution CreatePointAndFigureDelta(EResolution based_res_type,
                                                      UInt32 based_res_size,
                                                      double box_size,
                                                      int    reversal,
                                                      PointAndFigureBasis _basis,
                                                      bool break_on_session,
                                                      DeltaType deltaType,
                                                      BreakdownType breakDownType)
        {
            const String plugin_name = "Point & Figure";
            var plugin_params = CreatePointAndFigureParams(box_size, reversal, _basis);
            return
                CreateCustomDeltaResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session,
                                            deltaType, breakDownType);
        }

        /// <summary>
        /// Key 0 holds box_size as a double, key 1 the reversal as an int, key 2 the basis as an
        /// int, and key 3 the box size type, fixed at 0. For example, box 0.5 with reversal 3 gives
        /// {0: 0.5, 1: 3, 2: (int)basis, 3: 0}.
        /// </summary>
        public static Dictionary<int, object> CreatePointAndFigureParams(double box_size, int reversal, PointAndFigureBasis _basis)
        {
            return new Dictionary<int, object>
                   {
                       {BoxSizeField, box_size},
                       {PFReversalField, reversal},
                       {InputTypeField, (int)_basis},
                       {PFBoxSizeTypeField, 0},
                   };
        }

        /// <summary>
        /// Stores only one reversal value, chosen by type: the Reversal argument for FixedPrice,
        /// and ReversalAsPercent for any other type. For example, Reversal 2.0 and
        /// ReversalAsPercent 1.5 store 2.0 under FixedPrice and 1.5 otherwise.
        /// </summary>
        public static Resolution CreateKagi(EResolution based_res_type,
                                            UInt32      based_res_size,
                                            KagiReversalType Type,
                                            Double      Reversal,
                                            Double      ReversalAsPercent,
                                            bool        break_on_session)
        {
            const String plugin_name = "Kagi";

            var plugin_params = CreateKagiParams(Type, (int)Type == (int)KagiReversalType.FixedPrice ? Reversal : ReversalAsPercent);

            return CreateCustomResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session);
        }

        /// <summary>
        /// Makes the same reversal choice as CreateKagi but attaches the result to a custom delta
        /// resolution.
        /// </summary>
        public static Resolution CreateKagiDelta(EResolution based_res_type,
            UInt32 based_res_size, 
            KagiReversalType Type, 
            Double Reversal, 
            Double ReversalAsPercent, 
            bool break_on_session,
            DeltaType deltaType,
            BreakdownType breakDownType)
        {
            const String plugin_name = "Kagi";

            var plugin_params = CreateKagiParams(Type, (int)Type == (int)KagiReversalType.FixedPrice ? Reversal : ReversalAsPercent);
            return
                CreateCustomDeltaResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session,
                                            deltaType, breakDownType);
        }

        /// <summary>
        /// Key 0 holds the reversal as a double and key 1 the reversal type as an int.
        /// </summary>
        public static Dictionary<int, object> CreateKagiParams(KagiReversalType Type, double Reversal)
        {
            return new Dictionary<int, object>
                   {
                       {ReversalField, Reversal},
                       {ReversalTypeField, (int)Type}
                   };
        }

        /// <summary>
        /// Fixes the basis to RenkoBasis.Close and passes every other argument through unchanged.
        /// </summary>
        public static Resolution CreateRenko(EResolution based_res_type,
                                             UInt32 based_res_size,
                                             BoxSizeType Type,
                                             double BoxSize,
                                             bool break_on_session,
                                             bool show_fantom_bars,
                                             bool show_wick,
                                             bool show_real_open)
        {
            return CreateRenko(based_res_type, based_res_size, Type, BoxSize, RenkoBasis.Close, break_on_session,
                               show_fantom_bars, show_wick, show_real_open);
        }

        public static Resolution CreateRenko(EResolution based_res_type,
                                             UInt32 based_res_size,
                                             BoxSizeType Type,
                                             double BoxSize,
                                             RenkoBasis basis,
                                             bool break_on_session,
                                             bool show_fantom_bars,
                                             bool show_wick,
                                             bool show_real_open)
        {
            const String plugin_name = "Renko";
            var plugin_params = CreateRenkoParams(Type, BoxSize, basis, show_fantom_bars, show_wick, show_real_open);
            return CreateCustomResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session);
        }

        public static Resolution CreateRenkoDelta(EResolution based_res_type,
                                             UInt32 based_res_size,
                                             BoxSizeType Type,
                                             double BoxSize,
                                             RenkoBasis basis,
                                             bool break_on_session,
                                             bool show_fantom_bars,
                                             bool show_wick,
                                             bool show_real_open,
                                             DeltaType deltaType,
                                             BreakdownType breakDownType)
        {
            const String plugin_name = "Renko";
            var plugin_params = CreateRenkoParams(Type, BoxSize, basis, show_fantom_bars, show_wick, show_real_open);
            return
                CreateCustomDeltaResolution(based_res_type, based_res_size, plugin_name, plugin_params,
                                            break_on_session, deltaType, breakDownType);
        }

        /// <summary>
        /// Six keys: the box size as a double, the box size type and basis as ints, and the wick,
        /// phantom-bar and real-open flags as boxed bools, which Equals compares as bools.
        /// </summary>
        public static Dictionary<int, object> CreateRenkoParams(BoxSizeType Type, double BoxSize, RenkoBasis basis,
                                                      bool show_fantom_bars, bool show_wick, bool show_real_open)
        {
            return new Dictionary<int, object>
                   {
                       {BoxSizeField, BoxSize},
                       {BoxSizeTypeField, (int)Type},
                       {InputTypeField, (int)basis},
                       {ShowWickField, show_wick},
                       {ShowPhantomBarsField, show_fantom_bars},
                       {ShowRealOpenField, show_real_open}
                   };
        }

        /// <summary>
        /// Line Break keeps only its line count, under key 0.
        /// </summary>
        public static Resolution CreateLineBreak(EResolution based_res_type, UInt32 based_res_size, int line_break_count, bool break_on_session)
        {
            const String plugin_name = "Line Break";

            var plugin_params = CreateLineBreakParams(line_break_count);

            return CreateCustomResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session);
        }

        public static Resolution CreateLineBreakDelta(EResolution based_res_type,
       UInt32 based_res_size,
       int line_break_count,
       bool break_on_session,
       DeltaType deltaType,
       BreakdownType breakDownType)
        {
            const String plugin_name = "Line Break";
            var plugin_params = CreateLineBreakParams(line_break_count);
            return
                CreateCustomDeltaResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session,
                                            deltaType, breakDownType);
        }

        public static Dictionary<int,object> CreateLineBreakParams(int line_break_count)
        {
            return new Dictionary<int, object>
                       {
                           {0, line_break_count}
                       };
        }

        public static Resolution CreateHeikinAshi(EResolution based_res_type, uint based_res_size, bool break_on_session)
        {
            const String plugin_name = "Heikin-Ashi";

            var plugin_params = CreateHeikinAshiParams();

            return CreateCustomResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session);
        }

        public static Resolution CreateHeikinAshiDelta(EResolution based_res_type,
            UInt32 based_res_size, 
            bool break_on_session,
            DeltaType deltaType,
            BreakdownType breakDownType)
        {
            const String plugin_name = "Heikin-Ashi";
            var plugin_params = CreateHeikinAshiParams();
            return
                CreateCustomDeltaResolution(based_res_type, based_res_size, plugin_name, plugin_params, break_on_session,
                                            deltaType, breakDownType);
        }

        /// <summary>
        /// Returns a new empty map on each call, so Heikin-Ashi resolutions never share a parameter
        /// map through this method.
        /// </summary>
        public static Dictionary<int,object> CreateHeikinAshiParams()
        {
            return new Dictionary<int, object>();
        }

        /// <summary>
        /// Produces a regular delta resolution with DeltaType.Volume and the session-break
        /// attribute set to 1, taking its breakdown type from the cumulative-delta chart type.
        /// </summary>
        public static Resolution CreateFootPrint(EResolution based_res_type,
                                                 UInt32 based_res_size,
                                                 CumulativeDeltaChartType cum_delta_chart_type,
                                                 FootPrintChartType foot_print_chart_type,
                                                 bool disp_as_percentage)
        {
            return CreateDeltaResolution(based_res_type, based_res_size, true, DeltaType.Volume, ConvertCumulativeDeltaChartType(cum_delta_chart_type));
        }

        /// <summary>
        /// Same shape as CreateFootPrint, but with DeltaType.Cumulative and the caller's
        /// session-break choice.
        /// </summary>
        public static Resolution CreateCumulativeDelta(EResolution based_res_type,
                                                       UInt32 based_res_size,
                                                       CumulativeDeltaChartType cum_delta_chart_type,
                                                       bool break_on_session)
        {
            return CreateDeltaResolution(based_res_type, based_res_size, break_on_session, DeltaType.Cumulative, ConvertCumulativeDeltaChartType(cum_delta_chart_type));
        }

        /// <summary>
        /// Shared by every plain custom builder. It sets ChartType.CustomResolution, the builder
        /// name and the caller's parameter map, with SESSION_BREAK stored as 1 or 0 and
        /// DELTA_RESOLUTION as 0, which makes HaveDelta false.
        /// </summary>
        public static Resolution CreateCustomResolution(EResolution based_res_type,
                                                        UInt32 based_res_size,
                                                        String plugin_name,
                                                        Dictionary<int, object> plugin_params,
                                                        bool break_on_session)
        {
            return new Resolution(based_res_type, based_res_size)
                   {
                       ChartType = ChartType.CustomResolution,
                       CustomResolutionName = plugin_name,
                       CustomResolutionParams = plugin_params,
                       Attributes = new Dictionary<int, object>
                                    {
                                        {(int) AttribType.SESSION_BREAK, break_on_session ? 1 : 0},
                                        {(int) AttribType.DELTA_RESOLUTION, 0}
                                    }
                   };
        }

        /// <summary>
        /// Regular chart with DELTA_RESOLUTION set to 1, so HaveDelta is true, plus the delta and
        /// breakdown types stored as ints. The custom name stays the empty string, and no parameter
        /// map is assigned.
        /// </summary>
        public static Resolution CreateDeltaResolution(EResolution based_res_type,
            UInt32 based_res_size, 
            bool break_on_session,
            DeltaType deltaType,
            BreakdownType breakdownType)
        {
            return new Resolution(based_res_type, based_res_size)
                  {
                      ChartType = ChartType.Regular,
                      Attributes = new Dictionary<int, object>
                                    {
                                        {(int) AttribType.SESSION_BREAK, break_on_session ? 1 : 0},
                                        {(int) AttribType.DELTA_RESOLUTION, 1},
                                        {(int) AttribType.DELTA_RES_DELTA_TYPE, (int) deltaType},
                                        {(int) AttribType.DELTA_RES_BREAKDOWN_TYPE, (int) breakdownType},
                                    }
                  };
        }

        /// <summary>
        /// Combines the two builders above: the custom chart type, name and parameters of
        /// CreateCustomResolution, with the four attributes of CreateDeltaResolution.
        /// </summary>
        public static Resolution CreateCustomDeltaResolution(EResolution based_res_type,
           UInt32 based_res_size, 
           String plugin_name,
           Dictionary<int, object> plugin_params,
           bool break_on_session,
           DeltaType deltaType,
           BreakdownType breakdownType)
        {
            return new Resolution(based_res_type, based_res_size)
                {
                    ChartType = ChartType.CustomResolution,
                    CustomResolutionName = plugin_name,
                    CustomResolutionParams = plugin_params,
                    Attributes = new Dictionary<int, object>
                                    {
                                        {(int) AttribType.SESSION_BREAK, break_on_session ? 1 : 0},
                                        {(int) AttribType.DELTA_RESOLUTION, 1},
                                        {(int) AttribType.DELTA_RES_DELTA_TYPE, (int) deltaType},
                                        {(int) AttribType.DELTA_RES_BREAKDOWN_TYPE, (int) breakdownType},
                                    }
                };
        }

        /// <summary>
        /// Uses a block size of 1.
        /// </summary>
        public static Resolution CreateTPOResolution(EResolution based_res_type,
                                                     UInt32 based_res_size, 
                                                     TPOBase _base)
        {
            return CreateTPOResolution(based_res_type, based_res_size, _base, 1);
        }

        /// <summary>
        /// Throws DataLoaderTPOResolutionException before building anything unless the base type is
        /// Day, Month, Quarter or Year. The attributes store the normalized base, the clamped block
        /// size and the block-type code as ints, -1 for the session and since-start entries, the
        /// base type as an int and the base size as a boxed UInt32.
        /// </summary>
        public static Resolution CreateTPOResolution(EResolution based_res_type,
                                                     UInt32 based_res_size,
                                                     TPOBase _base,
                                                     int block_size)
        {
            CreateTPO_check_base_type_resolution(based_res_type);

            return new Resolution(based_res_type, based_res_size)
                   {
                       ChartType = ChartType.TPO,
                       Attributes = new Dictionary<int, object>
                                    {
                                        {(int)AttribType.TPO_BASE, CreateTPO_check_TPObase_for_resolution(based_res_type, _base)},
                                        {(int)AttribType.TPO_BLOCK, CreateTPO_check_block_size_for_resolution(based_res_type, block_size)},
                                        {(int)AttribType.TPO_BLOCK_TYPE, CreateTPO_set_block_type_for_resolution(based_res_type)},
                                        {(int)AttribType.TPO_SESSION, -1},
                                        {(int)AttribType.TPO_SINCE_START, -1},
                                        {(int)AttribType.TPO_BASE_TYPE, (int)based_res_type},
                                        {(int)AttribType.TPO_BASE_SIZE, based_res_size}
                                    }
                   };
        }

        private static void CreateTPO_check_base_type_resolution(EResolution res)
        {
            switch (res)
            {
                case EResolution.Day:
                case EResolution.Month:
                case EResolution.Quarter:
                case EResolution.Year:
                    break;
                default:
                    throw new DataLoaderTPOResolutionException(res);
            }
        }

        /// <summary>
        /// DayBased always maps to 0, and so does MinuteBased on a Day base. Any other base keeps
        /// its own int value; for example, MinuteBased on Month stays (int)MinuteBased.
        /// </summary>
        private static int CreateTPO_check_TPObase_for_resolution(EResolution res, TPOBase _base)
        {
            if (_base == TPOBase.DayBased || (_base == TPOBase.MinuteBased && res == EResolution.Day))
                return 0;

            return (int)_base;
        }

        /// <summary>
        /// On a Day base the block size is clamped to 1..1440, so 0 becomes 1, 30 stays 30 and 2000
        /// becomes 1440. Every other base type gets 1, whatever was requested.
        /// </summary>
        private static int CreateTPO_check_block_size_for_resolution(EResolution res, int block_size)
        {
            return (res == EResolution.Day ? Math.Max(1, Math.Min(block_size, 1440)) : 1);
        }

        /// <summary>
        /// Gives one fixed code per base type. The -1 default is never reached from
        /// CreateTPOResolution, because that method validates the type first.
        /// </summary>
        private static int CreateTPO_set_block_type_for_resolution(EResolution res)
        {
            switch (res)
            {
                case EResolution.Day:
                    return 2;
                case EResolution.Month:
                    return 4;
                case EResolution.Quarter:
                    return 5;
                case EResolution.Year:
                    return 6;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Only ASK_TRADE_BID_TRADE maps to AskBid; every other value maps to UpDown.
        /// </summary>
        private static BreakdownType ConvertCumulativeDeltaChartType(CumulativeDeltaChartType type)
        {
            switch (type)
            {
                case CumulativeDeltaChartType.ASK_TRADE_BID_TRADE:
                    return BreakdownType.AskBid;
                default:
                    return BreakdownType.UpDown;
            }
            
        }
        #endregion
    }
}
