#pragma warning disable 1591, 0612
#region Designer generated code

using pb = global::ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WebAPI_1 {
        
        /// <summary>
        /// One contract's descriptive and pricing data. Fields 1 to 10, 16, 17, 21, 22 and 29 are
        /// marked required and are written even when they hold zero, false or a default. The other
        /// scalar fields are optional, and 23 and 24 are repeated. The ProtoContract Name gives the
        /// message name used in schema output; on the wire only the tag numbers identify fields.
        /// </summary>
        [global::System.Serializable, pb::ProtoContract(Name=@"ContractMetadata")]
        public class ContractMetadata : pb::IExtensible {
            /// <summary>
            /// Backing fields of required members have no initializer, so numbers start at zero and
            /// strings at null until a setter or the deserializer fills them.
            /// </summary>
            private uint _contract_id;
            private string _contract_symbol;
            private double _correct_price_scale;
            private uint _display_price_scale;
            private string _description;
            private string _title;
            private double _tick_size;
            private string _currency;
            private double _tick_value;
            private string _cfi_code;
            /// <summary>
            /// Each optional field starts at the same value its property's DefaultValue names. The
            /// two must stay equal: a value equal to DefaultValue is not written, and a reader that
            /// finds the field absent keeps this initializer. If they differed, a round trip would
            /// change the value.
            /// </summary>
            private bool _is_most_active = default(bool);
            private long _last_trading_date = default(long);
            private long _first_notice_date = default(long);
            private string _underlying_contract_symbol = "";
            private uint _margin_style = default(uint);
            private string _instrument_group_name;
            private int _session_info_id;
            private string _mic = "";
            private long _delay = default(long);
            private string _short_instrument_group_name;
            private string _instrument_group_description;
            /// <summary>
            /// The lists are readonly and created here, so a message never exposes a null list. The
            /// deserializer adds each repeated element to this existing instance, and a message
            /// without field 23 or 24 leaves the list empty.
            /// </summary>
            private readonly List<TickSizeByPrice> _tick_sizes_by_price = new List<TickSizeByPrice>();
            private readonly List<TickSizeByDateTillExpiration> _tick_sizes_by_dte = new List<TickSizeByDateTillExpiration>();
            private uint _tick_sizes_by_dte_id = default(uint);
            private int _strike = default(int);
            private double _strike_price = default(double);
            private string _dialect_id = "";
            private string _country_code;
            /// <summary>
            /// Null by default; a null nested message is not written, and a message without field
            /// 30 leaves it null, so callers must check before use.
            /// </summary>
            private StrategyDefinition _strategy_definition = null;
            private string _contract_size = "";
            private uint _position_tracking = default(uint);
            private bool _speculation_type_required = default(bool);
            private string _maturity_month_year = "";
            /// <summary>
            /// Names the two known values for margin_style. That property is a raw uint rather than
            /// this enum, so comparisons need a cast: (uint)MarginStyle.PREMIUM equals 2. Its
            /// default of 0 matches neither member and is what a message without field 15 yields.
            /// </summary>
            [pb::ProtoContract(Name=@"MarginStyle")]
            public enum MarginStyle {
                
                [pb::ProtoEnum(Name=@"FUTURE", Value=1)]
                FUTURE = 1,
                
                [pb::ProtoEnum(Name=@"PREMIUM", Value=2)]
                PREMIUM = 2,
            }
  
            /// <summary>
            /// Field 1 is required, so a contract_id of 0 is still written. For this uint,
            /// TwosComplement selects plain varint encoding.
            /// </summary>
            [pb::ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = pb::DataFormat.TwosComplement)]
            public uint contract_id {
                get { return _contract_id; }
                set { _contract_id = value; }
            }
            /// <summary>
            /// Required string. If it is never set, it stays null, because its backing field has no
            /// initializer.
            /// </summary>
            [pb::ProtoMember(2, IsRequired = true, Name = @"contract_symbol", DataFormat = pb::DataFormat.Default)]
            public string contract_symbol {
                get { return _contract_symbol; }
                set { _contract_symbol = value; }
            }
            [pb::ProtoMember(3, IsRequired = true, Name = @"correct_price_scale", DataFormat = pb::DataFormat.TwosComplement)]
            public double correct_price_scale {
                get { return _correct_price_scale; }
                set { _correct_price_scale = value; }
            }
            [pb::ProtoMember(4, IsRequired = true, Name = @"display_price_scale", DataFormat = pb::DataFormat.TwosComplement)]
            public uint display_price_scale {
                get { return _display_price_scale; }
                set { _display_price_scale = value; }
            }
            [pb::ProtoMember(5, IsRequired = true, Name = @"description", DataFormat = pb::DataFormat.Default)]
            public string description {
                get { return _description; }
                set { _description = value; }
            }
            [pb::ProtoMember(6, IsRequired = true, Name = @"title", DataFormat = pb::DataFormat.Default)]
            public string title {
                get { return _title; }
                set { _title = value; }
            }
            /// <summary>
            /// Required double, written even when it is 0.0. Together with tick_value below, it is
            /// carried as sent; this class does no arithmetic on either value.
            /// </summary>
            [pb::ProtoMember(7, IsRequired = true, Name = @"tick_size", DataFormat = pb::DataFormat.TwosComplement)]
            public double tick_size {
                get { return _tick_size; }
                set { _tick_size = value; }
            }
            [pb::ProtoMember(8, IsRequired = true, Name = @"currency", DataFormat = pb::DataFormat.Default)]
            public string currency {
                get { return _currency; }
                set { _currency = value; }
            }
            [pb::ProtoMember(9, IsRequired = true, Name = @"tick_value", DataFormat = pb::DataFormat.TwosComplement)]
            public double tick_value {
                get { return _tick_value; }
                set { _tick_value = value; }
            }
            [pb::ProtoMember(10, IsRequired = true, Name = @"cfi_code", DataFormat = pb::DataFormat.Default)]
            public string cfi_code {
                get { return _cfi_code; }
                set { _cfi_code = value; }
            }
            /// <summary>
            /// Optional bool. False equals DefaultValue and is not written, so a reader cannot tell
            /// an explicit false from an absent field; both yield false.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(bool))]
            [pb::ProtoMember(11, IsRequired = false, Name = @"is_most_active", DataFormat = pb::DataFormat.Default)]
            public bool is_most_active {
                get { return _is_most_active; }
                set { _is_most_active = value; }
            }
            /// <summary>
            /// ZigZag maps signed values to unsigned ones before varint encoding: 0 becomes 0, -1
            /// becomes 1, 1 becomes 2, -2 becomes 3. Small negative numbers therefore stay short
            /// instead of taking ten bytes as a plain negative varint would.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(long))]
            [pb::ProtoMember(12, IsRequired = false, Name = @"last_trading_date", DataFormat = pb::DataFormat.ZigZag)]
            public long last_trading_date {
                get { return _last_trading_date; }
                set { _last_trading_date = value; }
            }
            [global::System.ComponentModel.DefaultValue(default(long))]
            [pb::ProtoMember(13, IsRequired = false, Name = @"first_notice_date", DataFormat = pb::DataFormat.ZigZag)]
            public long first_notice_date {
                get { return _first_notice_date; }
                set { _first_notice_date = value; }
            }
            /// <summary>
            /// Optional string whose default is the empty string. An empty value is not written,
            /// and a reader gets an empty string, not null, when the field is absent.
            /// </summary>
            [global::System.ComponentModel.DefaultValue("")]
            [pb::ProtoMember(14, IsRequired = false, Name = @"underlying_contract_symbol", DataFormat = pb::DataFormat.Default)]
            public string underlying_contract_symbol {
                get { return _underlying_contract_symbol; }
                set { _underlying_contract_symbol = value; }
            }
            /// <summary>
            /// Raw field 15, meant to be compared with MarginStyle values after a cast. A value
            /// outside the enum still deserializes, since no conversion to MarginStyle happens
            /// here.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(uint))]
            [pb::ProtoMember(15, IsRequired = false, Name = @"margin_style", DataFormat = pb::DataFormat.TwosComplement)]
            public uint margin_style {
                get { return _margin_style; }
                set { _margin_style = value; }
            }
            [pb::ProtoMember(16, IsRequired = true, Name = @"instrument_group_name", DataFormat = pb::DataFormat.Default)]
            public string instrument_group_name {
                get { return _instrument_group_name; }
                set { _instrument_group_name = value; }
            }
            /// <summary>
            /// Signed int with ZigZag encoding, so negative ids stay compact. Being required, 0 is
            /// still written.
            /// </summary>
            [pb::ProtoMember(17, IsRequired = true, Name = @"session_info_id", DataFormat = pb::DataFormat.ZigZag)]
            public int session_info_id {
                get { return _session_info_id; }
                set { _session_info_id = value; }
            }
            /// <summary>
            /// Optional string defaulting to empty. Like the other empty-default strings, a reader
            /// sees an empty string rather than null when the field is absent.
            /// </summary>
            [global::System.ComponentModel.DefaultValue("")]
            [pb::ProtoMember(18, IsRequired = false, Name = @"mic", DataFormat = pb::DataFormat.Default)]
            public string mic {
                get { return _mic; }
                set { _mic = value; }
            }
            /// <summary>
            /// Tag 20 follows 18. Numbers need not be contiguous, because the tag, not the
            /// declaration order, identifies a field. An incoming field 19 would not bind to any
            /// property here.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(long))]
            [pb::ProtoMember(20, IsRequired = false, Name = @"delay", DataFormat = pb::DataFormat.ZigZag)]
            public long delay {
                get { return _delay; }
                set { _delay = value; }
            }
            [pb::ProtoMember(21, IsRequired = true, Name = @"short_instrument_group_name", DataFormat = pb::DataFormat.Default)]
            public string short_instrument_group_name {
                get { return _short_instrument_group_name; }
                set { _short_instrument_group_name = value; }
            }
            [pb::ProtoMember(22, IsRequired = true, Name = @"instrument_group_description", DataFormat = pb::DataFormat.Default)]
            public string instrument_group_description {
                get { return _instrument_group_description; }
                set { _instrument_group_description = value; }
            }
            /// <summary>
            /// Repeated field 23 with no setter. Each element is written as its own entry in list
            /// order, and a reader appends entries in the order they arrive.
            /// </summary>
            [pb::ProtoMember(23, Name = @"tick_sizes_by_price", DataFormat = pb::DataFormat.Default)]
            public List<TickSizeByPrice> tick_sizes_by_price {
                get { return _tick_sizes_by_price; }
            }
  
            /// <summary>
            /// Repeated field 24, handled like tick_sizes_by_price: read-only property, elements
            /// appended to the existing list in wire order.
            /// </summary>
            [pb::ProtoMember(24, Name = @"tick_sizes_by_dte", DataFormat = pb::DataFormat.Default)]
            public List<TickSizeByDateTillExpiration> tick_sizes_by_dte {
                get { return _tick_sizes_by_dte; }
            }
  
            /// <summary>
            /// Optional uint; 0 equals DefaultValue, so a zero id is not written and reads back as
            /// 0 when absent.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(uint))]
            [pb::ProtoMember(25, IsRequired = false, Name = @"tick_sizes_by_dte_id", DataFormat = pb::DataFormat.TwosComplement)]
            public uint tick_sizes_by_dte_id {
                get { return _tick_sizes_by_dte_id; }
                set { _tick_sizes_by_dte_id = value; }
            }
            /// <summary>
            /// Optional signed int with ZigZag encoding. A strike of 0 is skipped on write, the
            /// same as an absent field.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(int))]
            [pb::ProtoMember(26, IsRequired = false, Name = @"strike", DataFormat = pb::DataFormat.ZigZag)]
            public int strike {
                get { return _strike; }
                set { _strike = value; }
            }
            /// <summary>
            /// Optional double. 0.0 equals DefaultValue and is not written, so a reader cannot tell
            /// an explicit zero from an absent field.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(double))]
            [pb::ProtoMember(27, IsRequired = false, Name = @"strike_price", DataFormat = pb::DataFormat.TwosComplement)]
            public double strike_price {
                get { return _strike_price; }
                set { _strike_price = value; }
            }
            [global::System.ComponentModel.DefaultValue("")]
            [pb::ProtoMember(28, IsRequired = false, Name = @"dialect_id", DataFormat = pb::DataFormat.Default)]
            public string dialect_id {
                get { return _dialect_id; }
                set { _dialect_id = value; }
            }
            /// <summary>
            /// Required although it sits among optional members. Whether a member is required comes
            /// only from IsRequired, never from its position in the class.
            /// </summary>
            [pb::ProtoMember(29, IsRequired = true, Name = @"country_code", DataFormat = pb::DataFormat.Default)]
            public string country_code {
                get { return _country_code; }
                set { _country_code = value; }
            }
            /// <summary>
            /// Optional nested message. Attribute order does not matter; DefaultValue(null) matches
            /// the null initializer, so an unset definition is simply not written.
            /// </summary>
            [pb::ProtoMember(30, IsRequired = false, Name = @"strategy_definition", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public StrategyDefinition strategy_definition {
                get { return _strategy_definition; }
                set { _strategy_definition = value; }
            }
            [global::System.ComponentModel.DefaultValue("")]
            [pb::ProtoMember(31, IsRequired = false, Name = @"contract_size", DataFormat = pb::DataFormat.Default)]
            public string contract_size {
                get { return _contract_size; }
                set { _contract_size = value; }
            }
            /// <summary>
            /// Optional uint holding a raw number. This class defines no enum for it, so its values
            /// are interpreted outside this code.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(uint))]
            [pb::ProtoMember(32, IsRequired = false, Name = @"position_tracking", DataFormat = pb::DataFormat.TwosComplement)]
            public uint position_tracking {
                get { return _position_tracking; }
                set { _position_tracking = value; }
            }
            /// <summary>
            /// Optional bool defaulting to false. Only true is ever written.
            /// </summary>
            [global::System.ComponentModel.DefaultValue(default(bool))]
            [pb::ProtoMember(33, IsRequired = false, Name = @"speculation_type_required", DataFormat = pb::DataFormat.Default)]
            public bool speculation_type_required {
                get { return _speculation_type_required; }
                set { _speculation_type_required = value; }
            }
            [global::System.ComponentModel.DefaultValue("")]
            [pb::ProtoMember(34, IsRequired = false, Name = @"maturity_month_year", DataFormat = pb::DataFormat.Default)]
            public string maturity_month_year {
                get { return _maturity_month_year; }
                set { _maturity_month_year = value; }
            }
            /// <summary>
            /// Holds wire fields whose tags this class does not declare, so they survive a read
            /// followed by a write. It stays null until the serializer asks for it with
            /// createIfMissing true.
            /// </summary>
            private pb::IExtension extensionObject;
            /// <summary>
            /// Explicit interface implementation, reachable only through an IExtensible reference.
            /// Extensible.GetExtensionObject creates the store through the ref parameter when
            /// createIfMissing is true; otherwise it hands back whatever is already there, possibly
            /// null.
            /// </summary>
            pb::IExtension pb::IExtensible.GetExtensionObject(bool createIfMissing) {
              return pb::Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
            }
        }    
    
        /// <summary>
        /// Request envelope: a required id plus optional sub-requests, each null by default. Only
        /// the non-null sub-requests are written. Nothing in this class limits how many are set at
        /// once, so any choice of one sub-request is left to the code that builds it.
        /// </summary>
        [global::System.Serializable, pb::ProtoContract(Name=@"InformationRequest")]
        public class InformationRequest : pb::IExtensible {
            private uint _id;
            /// <summary>
            /// Optional flag defaulting to false. Only true is written, and an absent field reads
            /// back as false.
            /// </summary>
            private bool _subscribe = default(bool);
            private AccountsRequest _accounts_request = null;
            private SymbolResolutionRequest _symbol_resolution_request = null;
            private LastStatementBalancesRequest _last_statement_balances_request = null;
            private CurrencyRatesRequest _currency_rates_request = null;
            private SessionInformationRequest _session_information_request = null;
            private HistoricalOrdersRequest _historical_orders_request = null;
            private SymbolsByUnderlyingRequest _symbols_by_underlying_request = null;
            private ChildSymbolsRequest _child_symbols_request = null;
            private AtTheMoneyStrikeRequest _at_the_money_strike_request = null;
            private StrategyDefinitionRequest _strategy_definition_request = null;
            private SessionTimeRangeRequest _session_timerange_request = null;
            private TradingDayTimeRangeRequest _trading_day_timerange_request = null;
            /// <summary>
            /// Field 1 is required, so an id of 0 is still written.
            /// </summary>
            [pb::ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = pb::DataFormat.TwosComplement)]
            public uint id {
                get { return _id; }
                set { _id = value; }
            }
            [pb::ProtoMember(2, IsRequired = false, Name = @"subscribe", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(default(bool))]
            public bool subscribe {
                get { return _subscribe; }
                set { _subscribe = value; }
            }
            /// <summary>
            /// AccountsRequest declares no fields, so a non-null instance is written as an empty
            /// nested message. Its presence alone carries the request; leaving it null sends
            /// nothing for field 3.
            /// </summary>
            [pb::ProtoMember(3, IsRequired = false, Name = @"accounts_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public AccountsRequest accounts_request {
                get { return _accounts_request; }
                set { _accounts_request = value; }
            }
            [pb::ProtoMember(4, IsRequired = false, Name = @"symbol_resolution_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SymbolResolutionRequest symbol_resolution_request {
                get { return _symbol_resolution_request; }
                set { _symbol_resolution_request = value; }
            }
            [pb::ProtoMember(5, IsRequired = false, Name = @"last_statement_balances_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public LastStatementBalancesRequest last_statement_balances_request {
                get { return _last_statement_balances_request; }
                set { _last_statement_balances_request = value; }
            }
            [pb::ProtoMember(6, IsRequired = false, Name = @"currency_rates_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public CurrencyRatesRequest currency_rates_request {
                get { return _currency_rates_request; }
                set { _currency_rates_request = value; }
            }
            [pb::ProtoMember(7, IsRequired = false, Name = @"session_information_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SessionInformationRequest session_information_request {
                get { return _session_information_request; }
                set { _session_information_request = value; }
            }
            /// <summary>
            /// Tag 13 follows 7 in this class; tags 8 to 12 have no property here and would bind to
            /// nothing on read.
            /// </summary>
            [pb::ProtoMember(13, IsRequired = false, Name = @"historical_orders_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public HistoricalOrdersRequest historical_orders_request {
                get { return _historical_orders_request; }
                set { _historical_orders_request = value; }
            }
            [pb::ProtoMember(14, IsRequired = false, Name = @"symbols_by_underlying_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SymbolsByUnderlyingRequest symbols_by_underlying_request {
                get { return _symbols_by_underlying_request; }
                set { _symbols_by_underlying_request = value; }
            }
            [pb::ProtoMember(15, IsRequired = false, Name = @"child_symbols_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public ChildSymbolsRequest child_symbols_request {
                get { return _child_symbols_request; }
                set { _child_symbols_request = value; }
            }
            [pb::ProtoMember(16, IsRequired = false, Name = @"at_the_money_strike_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public AtTheMoneyStrikeRequest at_the_money_strike_request {
                get { return _at_the_money_strike_request; }
                set { _at_the_money_strike_request = value; }
            }
            [pb::ProtoMember(17, IsRequired = false, Name = @"strategy_definition_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public StrategyDefinitionRequest strategy_definition_request {
                get { return _strategy_definition_request; }
                set { _strategy_definition_request = value; }
            }
            /// <summary>
            /// Fields 18 and 19 follow the same pattern as the other sub-requests: null means not
            /// written, and absent on read means null.
            /// </summary>
            [pb::ProtoMember(18, IsRequired = false, Name = @"session_timerange_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SessionTimeRangeRequest session_timerange_request {
                get { return _session_timerange_request; }
                set { _session_timerange_request = value; }
            }
            [pb::ProtoMember(19, IsRequired = false, Name = @"trading_day_timerange_request", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public TradingDayTimeRangeRequest trading_day_timerange_request {
                get { return _trading_day_timerange_request; }
                set { _trading_day_timerange_request = value; }
            }
            private pb::IExtension extensionObject;
            pb::IExtension pb::IExtensible.GetExtensionObject(bool createIfMissing) {
              return pb::Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
            }
        }
  
        /// <summary>
        /// Report envelope answering the request types: a required id and status code, an optional
        /// completion flag and text, and optional sub-reports, each null unless filled. Sub-report
        /// tags 5 to 9 and 15 to 21 differ from the request's 3 to 7 and 13 to 19, so request and
        /// report numbers cannot be swapped.
        /// </summary>
        [global::System.Serializable, pb::ProtoContract(Name=@"InformationReport")]
        public class InformationReport : pb::IExtensible {
            private uint _id;
            /// <summary>
            /// Starts true to match DefaultValue(true). A true value is therefore never written,
            /// and a message without field 2 reads back as true. Only false appears on the wire.
            /// </summary>
            private bool _is_report_complete = true;
            /// <summary>
            /// Required raw uint, compared against StatusCode values after a cast. It is written
            /// even when 0, which is StatusCode.SUCCESS.
            /// </summary>
            private uint _status_code;
            /// <summary>
            /// Optional text defaulting to empty. An empty message is not written, and an absent
            /// field reads back as an empty string.
            /// </summary>
            private string _text_message = "";
            private AccountsReport _accounts_report = null;
            private SymbolResolutionReport _symbol_resolution_report = null;
            private LastStatementBalancesReport _last_statement_balances_report = null;
            private CurrencyRatesReport _currency_rates_report = null;
            private SessionInformationReport _session_information_report = null;
            private HistoricalOrdersReport _historical_orders_report = null;
            private SymbolsByUnderlyingReport _symbols_by_underlying_report = null;
            private ChildSymbolsReport _child_symbols_report = null;
            private AtTheMoneyStrikeReport _at_the_money_strike_report = null;
            private StrategyDefinitionReport _strategy_definition_report = null;
            private SessionTimeRangeReport _session_timerange_report = null;
            private TradingDayTimeRangeReport _trading_day_timerange_report = null;
            [pb::ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = pb::DataFormat.TwosComplement)]
            public uint id {
                get { return _id; }
                set { _id = value; }
            }
            [pb::ProtoMember(2, IsRequired = false, Name = @"is_report_complete", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(true)]
            public bool is_report_complete {
                get { return _is_report_complete; }
                set { _is_report_complete = value; }
            }
            [pb::ProtoMember(3, IsRequired = true, Name = @"status_code", DataFormat = pb::DataFormat.TwosComplement)]
            public uint status_code {
                get { return _status_code; }
                set { _status_code = value; }
            }
            [pb::ProtoMember(4, IsRequired = false, Name = @"text_message", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue("")]
            public string text_message {
                get { return _text_message; }
                set { _text_message = value; }
            }
            [pb::ProtoMember(5, IsRequired = false, Name = @"accounts_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public AccountsReport accounts_report {
                get { return _accounts_report; }
                set { _accounts_report = value; }
            }
            [pb::ProtoMember(6, IsRequired = false, Name = @"symbol_resolution_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SymbolResolutionReport symbol_resolution_report {
                get { return _symbol_resolution_report; }
                set { _symbol_resolution_report = value; }
            }
            [pb::ProtoMember(7, IsRequired = false, Name = @"last_statement_balances_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public LastStatementBalancesReport last_statement_balances_report {
                get { return _last_statement_balances_report; }
                set { _last_statement_balances_report = value; }
            }
            [pb::ProtoMember(8, IsRequired = false, Name = @"currency_rates_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public CurrencyRatesReport currency_rates_report {
                get { return _currency_rates_report; }
                set { _currency_rates_report = value; }
            }
            [pb::ProtoMember(9, IsRequired = false, Name = @"session_information_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SessionInformationReport session_information_report {
                get { return _session_information_report; }
                set { _session_information_report = value; }
            }
            /// <summary>
            /// Tag 15 follows 9. Tags 10 to 14 have no property in this class and would not bind to
            /// any property on read.
            /// </summary>
            [pb::ProtoMember(15, IsRequired = false, Name = @"historical_orders_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public HistoricalOrdersReport historical_orders_report {
                get { return _historical_orders_report; }
                set { _historical_orders_report = value; }
            }
            [pb::ProtoMember(16, IsRequired = false, Name = @"symbols_by_underlying_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SymbolsByUnderlyingReport symbols_by_underlying_report {
                get { return _symbols_by_underlying_report; }
                set { _symbols_by_underlying_report = value; }
            }
            [pb::ProtoMember(17, IsRequired = false, Name = @"child_symbols_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public ChildSymbolsReport child_symbols_report {
                get { return _child_symbols_report; }
                set { _child_symbols_report = value; }
            }
            [pb::ProtoMember(18, IsRequired = false, Name = @"at_the_money_strike_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public AtTheMoneyStrikeReport at_the_money_strike_report {
                get { return _at_the_money_strike_report; }
                set { _at_the_money_strike_report = value; }
            }
            [pb::ProtoMember(19, IsRequired = false, Name = @"strategy_definition_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public StrategyDefinitionReport strategy_definition_report {
                get { return _strategy_definition_report; }
                set { _strategy_definition_report = value; }
            }
            [pb::ProtoMember(20, IsRequired = false, Name = @"session_timerange_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public SessionTimeRangeReport session_timerange_report {
                get { return _session_timerange_report; }
                set { _session_timerange_report = value; }
            }
            [pb::ProtoMember(21, IsRequired = false, Name = @"trading_day_timerange_report", DataFormat = pb::DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public TradingDayTimeRangeReport trading_day_timerange_report {
                get { return _trading_day_timerange_report; }
                set { _trading_day_timerange_report = value; }
            }
            /// <summary>
            /// Named values for status_code: 0 to 4 and then 101, 104 and 105. Because the property
            /// is a uint, compare with a cast, for example (uint)StatusCode.NOT_FOUND, which equals
            /// 104. Values not listed here still arrive as plain numbers.
            /// </summary>
            [pb::ProtoContract(Name=@"StatusCode")]
            public enum StatusCode {
                
                [pb::ProtoEnum(Name=@"SUCCESS", Value=0)]
                SUCCESS = 0,
                
                [pb::ProtoEnum(Name=@"SUBSCRIBED", Value=1)]
                SUBSCRIBED = 1,
                
                [pb::ProtoEnum(Name=@"DROPPED", Value=2)]
                DROPPED = 2,
                
                [pb::ProtoEnum(Name=@"UPDATE", Value=3)]
                UPDATE = 3,
                
                [pb::ProtoEnum(Name=@"DISCONNECTED", Value=4)]
                DISCONNECTED = 4,
                
                [pb::ProtoEnum(Name=@"FAILURE", Value=101)]
                FAILURE = 101,
                
                [pb::ProtoEnum(Name=@"NOT_FOUND", Value=104)]
                NOT_FOUND = 104,
                
                [pb::ProtoEnum(Name=@"REQUEST_LIMIT_VIOLATION", Value=105)]
                REQUEST_LIMIT_VIOLATION = 105,
            }
  
            /// <summary>
            /// Extension slot for undeclared tags, created lazily through the same Extensible call
            /// as in the other classes.
            /// </summary>
            private pb::IExtension extensionObject;
            pb::IExtension pb::IExtensible.GetExtensionObject(bool createIfMissing) {
              return pb::Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
            }
        }
    
        /// <summary>
        /// Declares no fields; besides the extension slot it only marks, by being present, which
        /// sub-request an InformationRequest carries.
        /// </summary>
        [global::System.Serializable, pb::ProtoContract(Name=@"AccountsRequest")]
        public class AccountsRequest : pb::IExtensible {
            private pb::IExtension extensionObject;
            pb::IExtension pb::IExtensible.GetExtensionObject(bool createIfMissing) {
              return pb::Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
            }
        }    
    
        /// <summary>
        /// Top of the account tree: a repeated list of Brokerage entries, then SalesSeries within
        /// each, then Account within each series.
        /// </summary>
        [global::System.Serializable, pb::ProtoContract(Name=@"AccountsReport")]
        public class AccountsReport : pb::IExtensible {
            /// <summary>
            /// Readonly and pre-created, so an empty report yields an empty list rather than null.
            /// Elements are appended in wire order.
            /// </summary>
            private readonly List<Brokerage> _brokerage = new List<Brokerage>();
            [pb::ProtoMember(1, Name = @"brokerage", DataFormat = pb::DataFormat.Default)]
            public List<Brokerage> brokerage {
                get { return _brokerage; }
            }
  
            private pb::IExtension extensionObject;
            pb::IExtension pb::IExtensible.GetExtensionObject(bool createIfMissing) {
              return pb::Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
            }
        }
    
        /// <summary>
        /// One brokerage with a required id and name and a repeated list of sales series.
        /// </summary>
        [global::System.Serializable, pb::ProtoContract(Name=@"Brokerage")]
        public class Brokerage : pb::IExtensible {
            /// <summary>
            /// Required id, written even when 0, using plain varint encoding.
            /// </summary>
            private uint _id;
            private string _name;
            /// <summary>
            /// Pre-created, so a brokerage without sales series has an empty list.
            /// </summary>
            private readonly List<SalesSeries> _sales_series = new List<SalesSeries>();
            [pb::ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = pb::DataFormat.TwosComplement)]
            public uint id {
                get { return _id; }
                set { _id = value; }
            }
            [pb::ProtoMember(2, IsRequired = true, Name = @"name", DataFormat = pb::DataFormat.Default)]
            public string name {
                get { return _name; }
                set { _name = value; }
            }
            [pb::ProtoMember(3, Name = @"sales_series", DataFormat = pb::DataFormat.Default)]
            public List<SalesSeries> sales_series {
                get { return _sales_series; }
            }
  
            private pb::IExtension extensionObject;
            pb::IExtension pb::IExtensible.GetExtensionObject(bool createIfMissing) {
              return pb::Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
            }
        }
    
        /// <summary>
        /// One sales series with a required number and name and a repeated list of accounts.
        /// </summary>
        [global::System.Serializable, pb::ProtoContract(Name=@"SalesSeries")]
        public class SalesSeries : pb::IExtensible {
            /// <summary>
            /// The number is a string, not a numeric type, so it is kept and compared as text
            /// exactly as received.
            /// </summary>
            private string _number;
            private string _name;
            /// <summary>
            /// Holds Account entries in the order they arrive on the wire. The list is readonly and
            /// never null, even when the message carries no field 3.
            /// </summary>
            private readonly List<Account> _account = new List<Account>();
            [pb::ProtoMember(1, IsRequired = true, Name = @"number", DataFormat = pb::DataFormat.Default)]
            public string number {
                get { return _number; }
                set { _number = value; }
            }
            [pb::ProtoMember(2, IsRequired = true, Name = @"name", DataFormat = pb::DataFormat.Default)]
            public string name {
                get { return _name; }
                set { _name = value; }
            }
            [pb::ProtoMember(3, Name = @"account", DataFormat = pb::DataFormat.Default)]
            public List<Account> account {
                get { return _account; }
            }
  
            /// <summary>
            /// Same lazily created extension slot as the other contracts, keeping fields with tags
            /// this class does not declare.
            /// </summary>
            private pb::IExtension extensionObject;
            pb::IExtension pb::IExtensible.GetExtensionObject(bool createIfMissing) {
              return pb::Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
            }
        }    
}

#endregion
#pragma warning restore 1591, 0612
