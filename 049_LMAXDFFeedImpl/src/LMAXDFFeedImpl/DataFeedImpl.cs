/*
 * Defining TRACE keeps the System.Diagnostics.Trace calls in this file compiled in. The class is a
 * COM-facing data-feed supplier. It reports what it can provide, stores login settings, looks up
 * instruments and serves realtime, history, market-depth and status-line requests. Each Advise or
 * Subscribe call finds the instrument, builds a params object and hands it to a TransactionsPool.
 * The pool shares one transaction among all host ids whose params give the same RequestID string,
 * and disposes it once its last id is removed. Transactions take data from the server proxy's
 * Symbology callbacks, pack it into byte arrays and push it to the listener sinks set by Advise,
 * mostly through the m_call_backs active object. A 50 ms timer throttles status lines, and
 * connection-state changes broadcast a status to the ids of live realtime transactions.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using LMAX;
using LMAX.Common;
using LMAX.Server.Proxy;
using LMAXDataFeedProxy.interop;
using IxteTo.ActiveObject;
using IxteTo.DataFeeds;
using static LMAX.Common.Utils;
using Trace = System.Diagnostics.Trace;
using Timer = System.Windows.Forms.Timer;
using ProductType = Com.Lmax.Api.ProductType;
using LoginParams = LMAX.Common.LoginParams;
using LoginParamsDlg = LMAX.Common.LoginParamsDlg;

namespace LMAX.DataFeed
{
    /// <summary>
    /// One object serves every supplier interface, so the sinks stored by Advise and
    /// AdviseSymbolList are shared by all transactions. Advise must run before any transaction can
    /// report status or data.
    /// </summary>
    public class LMAXDataFeedImpl :
        MarshalByRefObjectInfiniteLifeTime

        , ItsSupplier
        , ItsSupplierCFG
        , ItsSupplierEx
        , ItsSymbolListSupplier
        , ItsSupplierDOM

        , IDisposable
        , ILMAXDataFeedIniter
    {
        #region Simple properties

        /// <summary>
        /// Besides being returned by Name, this value is passed to the log writer's Initialize in
        /// InitLog.
        /// </summary>
        const string m_Name = "LMAX";
        const string m_ShortName = "LM";
        const string m_Description = "Website: www.lmaxtrader.com\r\nConnection guide: http://www.vendor.example/trading-software/index.php/LMAX";
        const string m_Version = "1.0.0.1";
        const string m_Vendor = "BraraVex";

        /// <summary>
        /// Returned unchanged by ProvideStatusLine.
        /// </summary>
        internal const int StatusLineMask = 527291;

        public string Name
        {
            get { return m_Name; }
        }

        public string ShortName
        {
            get { return m_ShortName; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string Version
        {
            get { return m_Version; }
        }

        public string Vendor
        {
            get { return m_Vendor; }
        }

        /// <summary>
        /// Always one connection, although get_ConnectionName formats a name for any index it is
        /// given.
        /// </summary>
        public int ConnectionsNumber
        {
            get { return 1; }
        }

        public int ProvideStatusLine
        {
            get { return StatusLineMask; }
        }

        /// <summary>
        /// A constant 0 for every caller.
        /// </summary>
        public int IsAscDataFeed
        {
            get
            {
                return 0;
            }
        }
        #endregion

        #region service properties

        /// <summary>
        /// Guards every Symbology or SymbolFinder use: when the proxy is not logged in, a message
        /// is queued to the log and a COMException with error code 0 is thrown. Callers that
        /// convert only LMAXException let this COMException through unchanged.
        /// </summary>
        ISymbology Symbology
        {
            get
            {
                if (false == Service.Connection.IsLoggedIn)
                {
                    LogText("Please login first for perform this action.");
                    throw new COMException("Not logged in", 0);
                }

                return Service.Symbology;
            }
        }

        ISymbolFinder SymbolFinder
        {
            get
            {
                // The value is discarded; the read is kept only for the login check in Symbology,
                // so SymbolFinder fails the same way when logged out.
                var _1 = Symbology;
                return Service.SymbolFinder;
            }
        }

        /// <summary>
        /// The proxy is created lazily on first use, through the service_inner setter so the
        /// connection-state handler gets attached. After dispose_service clears it, the next access
        /// creates a fresh proxy.
        /// </summary>
        public virtual ILMAXServer Service
        {
            get
            {
                if (null == service_inner)
                    service_inner = new LMAXServerProxy();

                return service_inner.Service;
            }
        }

        /// <summary>
        /// The setter owns the ConnectionStateChanged subscription: the handler is detached from
        /// the old proxy when null is assigned, and attached to any non-null proxy that is
        /// assigned.
        /// </summary>
        protected internal LMAXServerProxy service_inner
        {
            get { return m_service; }
            set
            {
                if(ReferenceEquals(null, value)
                    && false == ReferenceEquals(null, m_service))
                    m_service.Service.Connection.ConnectionStateChanged -= ConnectionOnConnectionStateChanged;

                m_service = value;

                if(false == ReferenceEquals(null, m_service))
                    m_service.Service.Connection.ConnectionStateChanged +=  ConnectionOnConnectionStateChanged;

            }
        }

        /// <summary>
        /// Maps proxy connection states onto feed statuses. Connecting is reported as DelayedData,
        /// which DataChanged later turns back into Online when data flows again. Any other state is
        /// ignored.
        /// </summary>
        public void ConnectionOnConnectionStateChanged(ConnectionState oldState, ConnectionState newState)
        {
            switch (newState)
            {
                case ConnectionState.Login:
                    fire_connection_status(ConnectionStatus.Online);
                    LogText("Connection established.");
                    break;
                case ConnectionState.Logout:
                    fire_connection_status(ConnectionStatus.Offline);
                    LogText("Disconnected.");
                    break;
                case ConnectionState.Connecting:
                    fire_connection_status(ConnectionStatus.DelayedData);
                    LogText("Reconnecting ...");
                    break;
            }
        }

        /// <summary>
        /// The status is stored and the active realtime ids are captured on the calling thread. The
        /// notifications themselves run later on the active object, stamped with the UTC time
        /// converted to a Julian date and time pair when they run.
        /// </summary>
        void fire_connection_status(ConnectionStatus _status)
        {
            m_conn_status = _status;

            var _trans = m_transactions.ActiveRT;
            AsyncCall(() =>
            {
                DateTime2JulianDate(DateTime.UtcNow, out var _1, out var _2);

                foreach (var _id in _trans)
                    m_sink.Status(_id, (int)RequestMode.RealTime, _1, _2, (int)_status);
            });
        }

        /// <summary>
        /// The first data after a reconnect (status still DelayedData) switches the stored status
        /// to Online and sends Online synchronously to every active realtime id. Only then is the
        /// SE_LASTDATAUPDATED event with the packed data raised for this id.
        /// </summary>
        private void DataChanged(int Id, Object Data)
        {
            if(ConnectionStatus.DelayedData == m_conn_status)
            {
                m_conn_status = ConnectionStatus.Online;
                DateTime2JulianDate(DateTime.UtcNow, out var _1, out var _2);
                var _trans = m_transactions.ActiveRT;

                foreach (var _id in _trans)
                    m_sink.Status(_id, (int)RequestMode.RealTime, _1, _2, (int)ConnectionStatus.Online);
            }

            m_sink2.OnEvent(Id, tagSupplierEvent.SE_LASTDATAUPDATED, Data);
        }

        /// <summary>
        /// Raises SE_COMPLETE on the second listener interface. History transactions call it when
        /// their data is finished, and realtime transactions call it once ticks pass their end
        /// time.
        /// </summary>
        private void Complete(int Id)
        {
            m_sink2.OnEvent(Id, tagSupplierEvent.SE_COMPLETE, null);
        }

        /// <summary>
        /// The index is only formatted into the text, so any integer gives a name.
        /// </summary>
        public string get_ConnectionName(int Index)
        {
            return "My Connection Name №" + Index;
        }

        #endregion

        #region Service events

        /// <summary>
        /// Nothing needs to happen on Advise; the service is created lazily by Service.
        /// </summary>
        void OnAdvise()
        {
        }

        /// <summary>
        /// Called from both Unadvise and UnadviseSymbolList, so unadvising either sink drops the
        /// server connection.
        /// </summary>
        void OnUnadvise()
        {
            dispose_service();
        }

        /// <summary>
        /// The proxy is copied first, then the property is cleared so the state handler is detached
        /// before the old proxy is disposed.
        /// </summary>
        protected void dispose_service()
        {
            var t = m_service;
            service_inner = null;

            if (null != t)
                t.Dispose();
        }

        #endregion

        #region Job with properties

        /// <summary>
        /// Reports 1 only when the login parameters are complete. Reading Params may load them from
        /// storage first.
        /// </summary>
        public void IsInitialized(out int pVal)
        {
            pVal = Params.IsFull ? 1 : 0;
        }

        /// <summary>
        /// Failures are logged and swallowed rather than returned to the wizard. This covers a
        /// wrong value type, an unknown property and the ArgumentOutOfRangeException thrown by the
        /// default case.
        /// </summary>
        public void SetProperty(tagSupplierCFGProperties Property, Object Value)
        {
            try
            {
                switch (Property)
                {
                    case tagSupplierCFGProperties.CFG_USER_NAME: Params.UserName = (string) Value; break;
                    case tagSupplierCFGProperties.CFG_PW: Params.Password = (string) Value; break;
                    case tagSupplierCFGProperties.CFG_ACCOUNT_TYPE:
                        // true selects the demo product type and false the live one. The URL is
                        // then refreshed from the default table for that type, so the two settings
                        // never disagree after this call.
                        Params.PType = (bool)Value ? ProductType.CFD_DEMO : ProductType.CFD_LIVE;
                        var _ = new LoginParamsDlg.DefaultConfigVSUrl();
                        Params.Url = _[Params.PType];
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Property");
                        
                }
            }
            catch (Exception _)
            {
                LogText("Wizard. Set property throw an exception: {0}", _.Message);
            }
        }

        /// <summary>
        /// Saves only to the "Feed" context; the "Trading" context that Params can fall back to is
        /// left alone.
        /// </summary>
        public void Update()
        {
            try
            {
                ParamsStorage.Save(Params, LMAXDataFeedImpl.c_ctx);
            }
            catch (Exception _)
            {
                LogText("Wizard. Apply exception: {0}", _.Message);
            }
        }

        /// <summary>
        /// Known properties return straight away. An unknown property, or any exception caught and
        /// logged while reading, falls through to the final throw. The account type is read back as
        /// 1 for demo and 0 otherwise, mirroring SetProperty.
        /// </summary>
        public void GetProperty(tagSupplierCFGProperties Property, out Object Value)
        {
            try
            {
                switch (Property)
                {
                    case tagSupplierCFGProperties.CFG_USER_NAME: Value = Params.UserName; return;
                    case tagSupplierCFGProperties.CFG_PW: Value = Params.Password; return;
                    case tagSupplierCFGProperties.CFG_ACCOUNT_TYPE: Value = Params.PType == ProductType.CFD_DEMO ? 1 : 0; return;
                        
                }
            }
            catch (Exception _)
            {
                LogText("Wizard. Get property throw an exception: {0}", _.Message);
            }

            throw new ArgumentOutOfRangeException("Property");
        }

        /// <summary>
        /// Returns false here; derived types can override it to show a dialog. ShowProperties
        /// ignores both the datafeed index and the result.
        /// </summary>
        protected virtual bool ShowPropertiesImpl(bool topmost)
        {
            return false;
        }

        public void ShowProperties(int Datafeed)
        {
            ShowPropertiesImpl(false);
        }

        /// <summary>
        /// Loads lazily and retries on every read while the stored parameters are incomplete. The
        /// "Feed" context is tried first, then the "Trading" context, whose result is taken only if
        /// complete. Otherwise m_params keeps whatever the "Feed" load gave, which may be partial.
        /// </summary>
        protected LoginParams Params
        {
            get
            {
                // try to get it from datafeed storage
                if (null == m_params || false == m_params.IsFull)
                    m_params = ParamsStorage.Load(c_ctx);

                // if not successfull - try to get it from trading storage
                if (null == m_params || false == m_params.IsFull)
                {
                    LoginParams t = ParamsStorage.Load(c_ctx_trading);
                    if (t.IsFull)
                        m_params = t;
                }

                return m_params;
            }
        }
        #endregion

        #region empty ConnectionsStatus receiver

        /// <summary>
        /// Connection status is reported per transaction through ItsSupplierListener.Status
        /// instead, so these sinks are accepted and ignored.
        /// </summary>
        public void AdviseConnectionsStatus(int Datafeed, object pSink)
        {
        }

        public void UnadviseConnectionsStatus(int Datafeed, object pSink)
        {
        }
        #endregion

        #region What can we provide
        /// <summary>
        /// Realtime requests are supported only for ticks of size 1. History requests are supported
        /// for tick, minute and day resolutions of size 1. For example, a history request for
        /// 5-minute bars gives pVal = 0 because ResolutionSize is 5, and so does any other
        /// resolution.
        /// </summary>
        public void IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field, out int pVal)
        {
            pVal = 0;
            if (IsRTMode(_Mode))
            {
                if (Resolution.Tick != (Resolution)_Resolution)
                    return;

                pVal = (1 == ResolutionSize) ? 1 : 0;
            }
            else
            {
                if (false == SupportHistory)
                    return;

                switch ((Resolution)_Resolution)
                {
                    case Resolution.Tick:
                    case Resolution.Min:
                    case Resolution.Day:
                        pVal = (1 == ResolutionSize) ? 1 : 0;
                        break;
                }
            }
        }

        /// <summary>
        /// A constant true; IsProvide and GetResolutions branch on it.
        /// </summary>
        bool SupportHistory
        {
            get { return true; }
        }
        #endregion

        #region Data for plug-in initializing
        /// <summary>
        /// The writer is stored before Initialize is called. Any failure, including a host that
        /// does not implement ILogWriter, is swallowed because there is nowhere to report it yet.
        /// </summary>
        void InitLog(Object pLogger)
        {
            try
            {
                m_log_writer = (ILogWriter)pLogger;
                m_log_writer.Initialize("TSSupplier", Name);
            }
            catch (Exception)
            {
                // Logger doesn't work and there's no log window yet either
            }
        }
        #endregion

        #region Events plumbing
        /// <summary>
        /// Earlier sinks are released before the new object is taken. The same object must
        /// implement both listener interfaces, otherwise a cast throws InvalidCastException.
        /// </summary>
        public void Advise(object pSink)
        {
            FinalReleaseComRef(ref m_sink);
            FinalReleaseComRef(ref m_sink2);

            m_sink = (ItsSupplierListener)pSink;
            m_sink2 = (ItsSupplierListener2)pSink;

            OnAdvise ();
        }

        /// <summary>
        /// The service is disposed first, then the logger and both sinks are released. Log messages
        /// still queued after this find a null writer and are dropped by do_log_text.
        /// </summary>
        public void Unadvise()
        {
            OnUnadvise ();
            FinalReleaseComRef(ref m_log_writer);
            FinalReleaseComRef(ref m_sink);
            FinalReleaseComRef(ref m_sink2);
        }

        /// <summary>
        /// The format arguments are applied immediately on the caller's thread, so a bad format
        /// string throws to the caller. Only the write to the logger is queued on the active
        /// object.
        /// </summary>
        protected void LogText(string s, params object[] _params)
        {
            s = string.Format(s, _params);
            m_call_backs.DoAsync( () => do_log_text(s) );
        }

        void do_log_text(string s)
        {
            if(null != m_log_writer)
                m_log_writer.LogText(s);
        }

        /// <summary>
        /// Requests arrive through AdviseHistory, AdviseRealtime, AdviseStatusLine and SubscribeDOM
        /// instead; this entry point always throws.
        /// </summary>
        public void AdviseTransaction(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                      int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                                      string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime,
                                      string Sessions, string SessionsTimeZoneInformation,
                                      string ExchangeTimeZoneInformation)
        {
            throw new NotImplementedException("This method is deprecated");
        }

        /// <summary>
        /// Symbol name mapped to pending reload flags. OnReload adds and updates entries and
        /// AdviseHistory reads a cloned copy; both do so under a lock on this dictionary.
        /// </summary>
        Dictionary<string, ReloadParams> SymbolsForReload = new Dictionary<string, ReloadParams>();

        /// <summary>
        /// Holds two independent flags: one for a tick-data reload and one for a reload of
        /// time-based bars (minute or day).
        /// </summary>
        class ReloadParams : ICloneable
        {
            public bool isTicksReload { get; set; }
            public bool isTimeReload { get; set; }

            public ReloadParams()
            {
                isTicksReload = false;
                isTimeReload = false;
            }

            /// <summary>
            /// Lets AdviseHistory work on a snapshot outside the lock while OnReload keeps changing
            /// the stored entry.
            /// </summary>
            public Object Clone()
            {
                ReloadParams rpar = new ReloadParams();
                rpar.isTicksReload = isTicksReload;
                rpar.isTimeReload = isTimeReload;

                return rpar;
            }
        }

        /// <summary>
        /// An unknown symbol is ignored without error. Flags only ever become true: a non-zero
        /// isTicks sets the tick flag, zero sets the time flag, and an earlier flag stays set.
        /// LMAXException becomes a COMException with code 0, while the not-logged-in COMException
        /// from SymbolFinder passes through.
        /// </summary>
        public void OnReload(string SymbolName, int isTicks)
        {
            try
            {
                var s = SymbolFinder.GetByName(SymbolName);
                if (s != Instrument.Empty)
                {
                    lock (SymbolsForReload)
                    {
                        ReloadParams rpars;
                        
                        if (!SymbolsForReload.TryGetValue(SymbolName, out rpars))
                        {
                            rpars = new ReloadParams();
                        }
                        
                        if (isTicks != 0)
                            rpars.isTicksReload = true;
                        else
                            rpars.isTimeReload = true;

                        SymbolsForReload[SymbolName] = rpars;
                    }
                }
            }
            catch (LMAXException _)
            {
                throw new COMException(_.Message, 0);
            }
        }

        /// <summary>
        /// Resolves the symbol or throws COMException. On a lookup miss an Error status is also
        /// scheduled for the transaction id in the given mode, and the exception stops the caller
        /// before it registers anything.
        /// </summary>
        Instrument FindInstrument(string SymbolName, int Id, int _mode)
        {
            try
            {
                var s = SymbolFinder.GetByName(SymbolName);
                if (s == Instrument.Empty)
                {
                    LogText("Instrument {0} for transaction {1} not found", SymbolName, Id);

                    // WORKAROUND !!!!
                    // call is async coz transaction isn't added yet
                    AsyncCall(() =>
                    {
                        if (disposed)
                            return;

                        // WORKAROUND !!!!
                        // TradeStation delays for this event too
                        for (var _ = 0; _ < 100; ++_)
                        {
                            Thread.Sleep(1);
                            System.Windows.Forms.Application.DoEvents();
                        }

                        if (disposed)
                            return;

                        DateTime2JulianDate(DateTime.UtcNow, out var _1, out var _2);
                        m_sink.Status(Id, _mode, _1, _2, (int)ConnectionStatus.Error);
                    });
                    throw new COMException("", 0);
                }

                return s;
            }
            catch (LMAXException _)
            {
                // When the proxy is missing or logged out, the transaction is first told
                // synchronously that the feed is Offline, and the LMAX error is then rethrown as a
                // COMException.
                if (null == service_inner || false == Service.Connection.IsLoggedIn)
                    // if established connection was lost
                    // trading tries to search order with zero symbol
                    // and this exception TradeStation shows as error
                    // in this way we prevent this error
                    Status(Id, (RequestMode)_mode, ConnectionStatus.Offline);

                throw new COMException(_.Message, 0);
            }
        }

        /// <summary>
        /// Shares the pool's removal path with UnadviseStatusLine and UnsubscribeDOM; an unknown id
        /// is only traced.
        /// </summary>
        public void UnadviseTransaction(int Id)
        {
            m_transactions.RemoveTransaction(Id);
        }

        /// <summary>
        /// Realtime mode offers ticks only. History offers tick, minute and day, or null if
        /// SupportHistory were false. This matches IsProvide.
        /// </summary>
        public void GetResolutions(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
                                   int _Category, int Exchange, string ExchangeName, out Object Answer)
        {
            Answer = IsRTMode(_Mode) ?
                new[] { (uint)Resolution.Tick }
                :
                SupportHistory ? new[] { (uint)Resolution.Tick, (uint)Resolution.Min, (uint)Resolution.Day }
                : (object)null;
        }

        public void GetResolutionSizes(int Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
                                       int Category, int Resolution, int Exchange, string ExchangeName, out Object Answer)
        {
            // Always null, so only the default size is offered; IsProvide accepts only size 1.
            Answer = null;
        }

        public void GetFields(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category,
                              int ResolutionSize, int _Resolution, int Exchange, string ExchangeName, out object Answer)
        {
            // The same three fields are offered in every mode and for every symbol. AdviseHistory
            // and AdviseRealtime map the requested one with DFField2FieldType.
            Answer = new[] {(uint) Field.Last, (uint) Field.Bid, (uint) Field.Ask};
        }

        public void AdviseStatusLine(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
                                     int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange,
                                     string ExchangeName, string _Sessions, string SessionsTimeZoneInformation)
        {
            // Passes mode 1 to FindInstrument, the same value AdviseRealtime uses, so a lookup
            // miss is reported against the realtime stream.
            m_transactions.AddTransaction(Id, new StatusLineTransactionParams(FindInstrument(SymbolName, Id, 1)));
        }

        public void UnadviseStatusLine(int Id)
        {
            m_transactions.RemoveTransaction(Id);
        }
        #endregion

        #region Work With Symbols

        /// <summary>
        /// Reports 1 while DoAddingSymbols does nothing and
        /// GetProperty(SISTRUE_PROVIDE_ADDING_SYMBOL) returns false.
        /// </summary>
        public void IsProvideAddingSymbols(out int pVal)
        {
            pVal = 1;
        }

        public void DoAddingSymbols(int Datafeed, Object Portfolio)
        {
        }

        public int CanSaveToStorage()
        {
            return 1;
        }

        public int CanReadFromStorage()
        {
            return 1;
        }

        // stuff for symbol list \/\/\/

        const string SL_SYMBOL = "SYMBOL_NAME";
        /// <summary>
        /// The symbol pattern and category are read from the request arrays under these two field
        /// names.
        /// </summary>
        const string SL_CATEGORY = "SEC_TYPE";
        /// <summary>
        /// Holds the string forms of the Cash and CFD categories, checked by
        /// IsSymbolCategorySupported with exact, case-sensitive matching.
        /// </summary>
        static readonly List<string> supported_categories = new List<string>(new []{ SymbolCategory2String.ToString(SymbolCategory.Cash) , SymbolCategory2String.ToString(SymbolCategory.CFD) });

        /// <summary>
        /// A previously set sink is released before the new one replaces it.
        /// </summary>
        public void AdviseSymbolList(object pSink)
        {
            FinalReleaseComRef(ref m_sym_list_sink);
            m_sym_list_sink = (ItsSymbolListSupplierListener)pSink;
        }

        /// <summary>
        /// Besides releasing the sink, this disposes the server proxy through OnUnadvise, which
        /// also affects the main supplier interfaces until Service recreates it.
        /// </summary>
        public void UnadviseSymbolList()
        {
            FinalReleaseComRef(ref m_sym_list_sink);
            OnUnadvise();
        }

        /// <summary>
        /// Writes one session per trading day into the struct's inline session array starting at
        /// session0, with start and end as minutes after midnight. If open is later than close (for
        /// example 22:00 = 1320 and 21:00 = 1260), the session crosses midnight, so StartDay is the
        /// day Sessions.Prev returns for that day while EndDay stays on the trading day. Reset is
        /// always 1, and sessions_num receives the count written.
        /// </summary>
        private static void FillSessions(ref SymbolInfo _si, Instrument _instr)
        {
            unsafe
            {
                fixed (SSessionInfo* _sessions = &_si.session0)
                {
                    int _idx = 0;

                    double _sess_start = _instr.Sessions.Open.TotalMinutes;
                    double _sess_end = _instr.Sessions.Close.TotalMinutes;
                    bool _overlap = _sess_start > _sess_end;

                    foreach (DayOfWeek _day in _instr.Sessions.TradingDays)
                    {
                        _sessions[_idx].StartSymbol = (int)_sess_start;
                        _sessions[_idx].EndSymbol = (int)_sess_end;
                        _sessions[_idx].StartDay = (int)(_overlap ? LMAX.Common.Sessions.Prev(_day) : _day);
                        _sessions[_idx].EndDay = (int)_day;
                        _sessions[_idx].Reset = 1;

                        ++_idx;
                    }

                    _si.sessions_num = _idx;
                }
            }
        }

        /// <summary>
        /// Fields and FieldValues are parallel string arrays, and both SYMBOL_NAME and SEC_TYPE
        /// must be present. These lookups run before the try block, so a missing field or bad cast
        /// reaches the caller instead of becoming a status.
        /// </summary>
        public void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues)
        {
            var _fields = (string[])Fields;
            var _field_values = (string[])FieldValues;

            var _pattern = (string)_field_values.GetValue(Array.IndexOf(_fields, SL_SYMBOL));
            var _category = SymbolCategory2String.FromString((string)_field_values.GetValue(Array.IndexOf(_fields, SL_CATEGORY)));

            try
            {
                // Symbology throws when the proxy is logged out; the catch below turns that into
                // status 0.
                var s = Symbology;
                if(null == s)
                    throw new Exception();

                // Reads the whole instrument list for the category's asset class; filtering by
                // pattern happens locally afterwards.
                var _lst = Symbology.GetByAsset( Category2Asset(_category) );

                // Each matching instrument becomes a packed SymbolInfo with its price-scale code,
                // mini-lot quantity, minimum move and per-day sessions from FillSessions.
                var _symbols = FilterSymbols(_lst, _pattern).ConvertAll<SymbolInfo>(instr =>
                    {
                     var si = SymbolInfoPack.CreateSymbolInfo(
                            instr.Name,
                            Asset2Category(instr.Asset),
                            instr.Root,
                            instr.Description,
                            instr.Exchange,
                            DateTime.MaxValue,
                            instr.Currency,
                            PriceScale2PSCode(instr.PriceScale),
                            (double)MiniLotsQty(instr.Name, instr.BigPointValue, instr.LotSize),
                            (double)instr.MinMove
                             );

                        FillSessions(ref si, instr);
                        return si;
                    }).ToArray();

                // The two status codes tell the cases apart: -1 for a query that matched nothing,
                // 0 for any exception during the query or packing.
                if (_symbols.Length > 0)
                    m_sym_list_sink.DataChanged(Id, SymbolInfoPack.SymbolInfo2Bytes(_symbols));
                else
                    m_sym_list_sink.StatusChanged(Id, -1, "No Symbols");
            }
            catch (Exception)
            {
                m_sym_list_sink.StatusChanged(Id, 0, "No Symbols");
            }
        }

        /// <summary>
        /// A null, empty or "*" pattern returns the input list itself. Any other pattern keeps
        /// instruments whose name or description contains it, ignoring case through ToUpper; for
        /// example "eur" matches a name such as "EUR/USD".
        /// </summary>
        static List<Instrument> FilterSymbols(List<Instrument> list, string pattern)
        {
            if (string.IsNullOrEmpty(pattern) || "*" == pattern)
                return list;

            var result = new List<Instrument>(list.Count);
            var _patternUP = pattern.ToUpper();

            result.AddRange(list.Where(delegate(Instrument instrument)
                                           {
                                               return instrument.Name.ToUpper().Contains(_patternUP) || instrument.Description.ToUpper().Contains(_patternUP);
                                           }));
            return result;
        }

        /// <summary>
        /// This method and the other capability queries up to IsMaskLookupSupported return without
        /// throwing. Only IsShortSymbolNames and IsSymbolCategorySupported signal anything, by
        /// throwing COMException with code 1.
        /// </summary>
        void ItsSymbolListSupplier.UnadviseSymbolListTransaction(int Id)
        {
            
        }

        void ItsSymbolListSupplier.IsAllSymbolsLookupSupported(string Category)
        {
            
        }

        void ItsSymbolListSupplier.IsFilterFieldSupported(string Category, string Field)
        {
            
        }

        void ItsSymbolListSupplier.IsFilterSupported(string Category, object Fields)
        {
           
        }

        void ItsSymbolListSupplier.IsMaskLookupSupported(string Category)
        {
            
        }

        /// <summary>
        /// Always throws COMException with code 1, for every category.
        /// </summary>
        void ItsSymbolListSupplier.IsShortSymbolNames(string _Category)
        {
            throw new COMException("", 1);
        }

        /// <summary>
        /// Only categories found in supported_categories return normally; anything else throws
        /// COMException with code 1.
        /// </summary>
        void ItsSymbolListSupplier.IsSymbolCategorySupported(string _Category)
        {
            if (-1 ==  supported_categories.IndexOf(_Category))
                throw new COMException("", 1);
        }
        #endregion

        #region Initing

        /// <summary>
        /// Work offered after Dispose has begun is dropped instead of being queued on an active
        /// object that is being torn down.
        /// </summary>
        void AsyncCall(TVoidFunc _lamda)
        {
            if (disposed)
                return;

            m_call_backs.DoAsync(_lamda);
        }

        /// <summary>
        /// The static constructor activates both components once, before the first instance is
        /// created.
        /// </summary>
        static LMAXDataFeedImpl()
        {
            BugSlayerClientNET.BSClientNET.Activate();
            LMAX.Server.Proxy.LMAXServerProxy.Activate();
        }

        /// <summary>
        /// The status starts Offline until the proxy reports Login. The timer is a Windows Forms
        /// timer, so its Tick runs on the message loop of the thread that built this object.
        /// </summary>
        public LMAXDataFeedImpl()
        {
            m_conn_status = ConnectionStatus.Offline;
            m_call_backs = new ActiveObjectOnWindowMessages(true);
            m_transactions = new TransactionsPool(this);

            // 50 ms fire
            m_50ms_timer = new Timer { Interval = 50, Enabled = true };
            m_50ms_timer.Tick += (sender, args) =>
            {
                if (disposed)
                    return;

                // Ticks with no subscriber do nothing; only StatusLineTransaction subscribes.
                if (ReferenceEquals(null, m_on_timer))
                    return;

                m_on_timer(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Add and remove swap the delegate with a compare-exchange loop. Because of the
        /// Synchronized attribute they also hold the instance lock, so accessors never race each
        /// other, and the timer's Tick reads m_on_timer without a lock.
        /// </summary>
        internal event EventHandler OnTimer
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                EventHandler _stub = m_on_timer;

                EventHandler _assumed;
                do
                {
                    _assumed = _stub;
                    EventHandler _new = (EventHandler)Delegate.Combine(_assumed, value);
                    _stub = Interlocked.CompareExchange(ref m_on_timer, _new, _assumed);

                } while (_stub != _assumed);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                EventHandler _stub = m_on_timer;

                EventHandler _assumed;
                do
                {
                    _assumed = _stub;
                    EventHandler _new = (EventHandler)Delegate.Remove(_assumed, value);
                    _stub = Interlocked.CompareExchange(ref m_on_timer, _new, _assumed);

                } while (_stub != _assumed);

            }
        }

        /// <summary>
        /// The flag is set first so pending async work and timer ticks stop. Transactions are
        /// disposed next, while the proxy still exists for their unsubscribe calls. Then sinks,
        /// logger and service are released, and the timer and active object go last. Later calls
        /// return at once.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            m_transactions.Dispose();
            
            Unadvise();

            m_50ms_timer.Dispose();
            m_call_backs.Dispose();
        }

        /// <summary>
        /// The host object is used as the log writer; nothing else in it is read here.
        /// </summary>
        public void Initialize(object _host)
        {
            InitLog(_host);
        }

        public void UnInitialize()
        {
            Dispose();
        }

        /// <summary>
        /// Raises SE_LASTINFOUPDATED with no payload. Realtime transactions call it after each data
        /// push and when an id joins.
        /// </summary>
        private void Update(int Id)
        {
            m_sink2.OnEvent(Id, tagSupplierEvent.SE_LASTINFOUPDATED, null);
        }

        /// <summary>
        /// Calls the sink synchronously on the current thread, stamped with the present UTC time as
        /// a Julian date and time pair.
        /// </summary>
        private void Status(int Id, RequestMode mode, ConnectionStatus status)
        {
            DateTime2JulianDate(DateTime.UtcNow, out var _1, out var _2);
            m_sink.Status(Id, (int)mode, _1, _2, (int) status);
        }

        /// <summary>
        /// The sink stored by Advise must also implement ItsStatusLineListener; otherwise this cast
        /// throws on the first status-line update.
        /// </summary>
        void StatusLine(int id, object[,] status_line)
        {
            ((ItsStatusLineListener)m_sink).StatusLine(id, status_line);
        }

        /// <summary>
        /// Converts the Julian bounds, resolves the instrument in mode 0 and maps the field,
        /// turning Trade into Last when the connection does not build trades from ask and bid. A
        /// reload snapshot is then taken for the symbol.
        /// </summary>
        public void AdviseHistory(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName,
                                  string _Description, int Category, int ResolutionSize, int Resolution, int Field,
                                  int Exchange, string ExchangeName, int StartDate, int StartTime, int FinishDate,
                                  int FinishTime, string Sessions, string SessionsTimeZoneInformation,
                                  string ExchangeTimeZoneInformation)
        {
            DateTime _from = JulianDate2DateTime(StartDate, StartTime);
            DateTime _to = JulianDate2DateTime(FinishDate, FinishTime);
            Instrument _instr = FindInstrument(SymbolName, Id, 0);
            FieldType _field = DFField2FieldType(Field);
            if (!Service.Connection.Params.BuildTradesFromAskBid && FieldType.Trade == _field)
                _field = FieldType.Last;

            LogText(string.Format("Process history transaction {2} [{0}, {1}] 1 {4} for {3}", _from, _to, Id, _instr, (IxteTo.DataFeeds.Resolution)Resolution));

            var _my_params = new ReloadParams();
            bool _isReload = false;
            lock (SymbolsForReload)
            {
                ReloadParams _tmp;
                _isReload = SymbolsForReload.TryGetValue(SymbolName, out _tmp);
                if (_isReload)
                    _my_params = (ReloadParams)_tmp.Clone();
            }
            
            try
            {
                var _request = new HistoryTransactionParams(Id, _instr, _field, Resolution, _from, _to, Sessions, SessionsTimeZoneInformation);
                // A reload flag applies only to its own kind of request. For example, after
                // OnReload(symbol, 0) a minute or day request is marked as a reload, while a tick
                // request for the same symbol is not.
                if (_isReload)
                {
                    if(_my_params.isTicksReload && _request.IsResolutionTick)
                        _request.isReloadTransaction = true;

                    if(_my_params.isTimeReload && !_request.IsResolutionTick)
                        _request.isReloadTransaction = true;
                }
                // The sharing key is HistoryTransactionParams.ToString: symbol, field, from, to
                // and resolution. An identical request already open therefore shares that
                // transaction, whatever its reload flag or sessions.
                m_transactions.AddTransaction(Id, _request);
            }
            catch (LMAXException _)
            {
                throw new COMException(_.Message, 0);
            }
        }

        /// <summary>
        /// Same instrument and field handling as AdviseHistory but in mode 1. The finish time
        /// becomes the To bound, after which RTTransaction reports completion.
        /// </summary>
        public void AdviseRealtime(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName,
                                   string _Description, int Category, int ResolutionSize, int _Resolution, int _Field,
                                   int Exchange, string ExchangeName, int FinishDate, int FinishTime, string Sessions,
                                   string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
        {
            DateTime _to = JulianDate2DateTime(FinishDate, FinishTime);
            Instrument _instr = FindInstrument(SymbolName, Id, 1);
            FieldType _field = DFField2FieldType(_Field);
            if (!Service.Connection.Params.BuildTradesFromAskBid && FieldType.Trade == _field)
                _field = FieldType.Last;

            LogText(string.Format("Process realtime transaction {0} for {1}", Id, _instr));

            // The RequestID includes To, so realtime requests for one symbol and field share a
            // transaction only if their end times are also equal.
            m_transactions.AddTransaction(Id, new RTTransactionParams(_instr, _field, _to));
        }

        /// <summary>
        /// Only SISTRUE_PROVIDE_ADDING_SYMBOL has a value (false); every other property yields
        /// null.
        /// </summary>
        public void GetProperty(tagSupplierProperties Property, out object Value)
        {
            Value = null;

            switch (Property)
            {
                case tagSupplierProperties.SISTRUE_PROVIDE_ADDING_SYMBOL: Value = false; break;
            }
        }

        public void SubscribeDOM(Object pSink, SDOMRequest DOMRequest)
        {
            Trace.TraceInformation("advise DOM {0}", DOMRequest.TransactionId);
            // The DOM params include the transaction id in their RequestID, so each depth
            // subscription gets its own transaction and is never shared.
            m_transactions.AddTransaction(DOMRequest.TransactionId, new DOMTransactionParams(DOMRequest.TransactionId, FindInstrument(DOMRequest, 1), pSink));
        }

        Instrument FindInstrument(SDOMRequest request, int _mode)
        {
            return FindInstrument(request.SymbolName, request.TransactionId, _mode);
        }

        /// <summary>
        /// The pool disposes the DOM transaction here, which also releases its COM sink.
        /// </summary>
        public void UnsubscribeDOM(int TransactionId)
        {
            Trace.TraceInformation("unadvise DOM {0}", TransactionId);
            m_transactions.RemoveTransaction(TransactionId);
        }
        #endregion

        #region supplying servies

        /// <summary>
        /// Set by Advise; used for Status calls and, through a cast, for status lines.
        /// </summary>
        private ItsSupplierListener m_sink;
        /// <summary>
        /// The same COM object as m_sink, seen through the listener interface that carries OnEvent
        /// notifications.
        /// </summary>
        private ItsSupplierListener2 m_sink2;
        private ItsSymbolListSupplierListener m_sym_list_sink;
        private ILogWriter m_log_writer;
        
        private LMAXServerProxy m_service;
        private readonly TransactionsPool m_transactions; // my private pool of transactions
        /// <summary>
        /// A single-threaded queue driven by window messages; DoAsync defers work to it. It must
        /// outlive the transactions, so Dispose closes it last.
        /// </summary>
        private readonly ActiveObject m_call_backs; // some gui exclusive activation
        private readonly Timer m_50ms_timer;
        /// <summary>
        /// Written by connection-state changes and DataChanged, and read by DataChanged to leave
        /// the DelayedData state.
        /// </summary>
        private ConnectionStatus m_conn_status;

        #endregion

        #region parameters
        /// common params have been set to this field
        protected LoginParams m_params;

        /// <summary>
        /// Storage context names: "Feed" is read first and written by Update, and "Trading" is only
        /// a read fallback.
        /// </summary>
        protected const string c_ctx = "Feed";
        protected const string c_ctx_trading = "Trading";

        #endregion

        #region transaction pool implementation

        /// <summary>
        /// RequestID is ToString, so each subclass's ToString override decides which requests share
        /// a transaction. CreateTransaction builds the concrete transaction with the first host id.
        /// </summary>
        private abstract class TransactionParams
        {
            protected TransactionParams(Instrument symbol)
            {
                Symbol = symbol;
            }

            public Instrument Symbol { get; private set; }

            public string RequestID { get { return ToString(); } }

            public override string ToString()
            {
                return string.Format("Symbol: {0}", Symbol);
            }

            public abstract ITransaction CreateTransaction(int _id, LMAXDataFeedImpl m_host);
        }

        /// <summary>
        /// Owns the COM depth sink passed to SubscribeDOM and releases it exactly once in Dispose,
        /// called by DOMTransaction.Dispose.
        /// </summary>
        private sealed class DOMTransactionParams : TransactionParams, IDisposable
        {
            readonly ItsDOMListener m_cb;
            readonly int m_id;

            public ItsDOMListener Sink
            {
                get { return m_cb; }
            }

            public DOMTransactionParams(int _id, Instrument instrument, Object sink) : base(instrument)
            {
                m_cb = (ItsDOMListener)sink;
                m_id = _id;
            }

            public override ITransaction CreateTransaction(int _id, LMAXDataFeedImpl m_host)
            {
                return new DOMTransaction(_id, this, m_host);
            }

            public override string ToString()
            {
                return string.Format("{0}, id: {1}", base.ToString(), m_id);
            }

            volatile bool disposed = false;

            public void Dispose()
            {
                if (disposed)
                    return;

                disposed = true;

                FinalReleaseComRef(m_cb);
            }
        }

        /// <summary>
        /// Adds the field to the sharing key so different fields of one symbol get separate
        /// transactions.
        /// </summary>
        private abstract class SymbolTransactionParams : TransactionParams
        {
            protected SymbolTransactionParams(Instrument symbol, FieldType field) : base(symbol)
            {
                Field = field;
            }

            public FieldType Field { get; private set; }

            public override string ToString()
            {
                return string.Format("{0}, Field: {1}", base.ToString(), Field);
            }
        }

        private class RTTransactionParams : SymbolTransactionParams
        {
            public RTTransactionParams(Instrument symbol, FieldType field, DateTime to)
                : base(symbol, field)
            {
                To = to;
            }

            public DateTime To { get; private set; }

            public override string ToString()
            {
                return string.Format("{0}, To: {1}", base.ToString(), To.ToString(DateTimeFormatInfo.InvariantInfo));
            }

            public override ITransaction CreateTransaction(int _id, LMAXDataFeedImpl m_host)
            {
                return new RTTransaction(_id, this, m_host);
            }
        }


        /// <summary>
        /// m_req_id travels to the server inside HDataRequest but is left out of ToString, so it
        /// does not split the sharing key.
        /// </summary>
        private class HistoryTransactionParams : SymbolTransactionParams
        {
            readonly IxteTo.DataFeeds.Sessions m_sessions;
            readonly int m_req_id;
            
            public HistoryTransactionParams(int id, Instrument symbol, FieldType field, int _res, DateTime from, DateTime to, string _sessions, string _session_TZI) : base(symbol, field)
            {
                m_req_id = id;
                From = from;
                To = to;
                Resolution = _res;
                m_sessions = SessionsParser.Parse(_sessions, _session_TZI);
                isReloadTransaction = false;
            }

            DateTime From { get; set; }
            DateTime To { get; set; }
            int Resolution { get; set; }
            public bool isReloadTransaction { get; set; }

            /// <summary>
            /// A new HDataRequest is built on every read, with the current reload flag and the
            /// parsed sessions.
            /// </summary>
            public HDataRequest Request
            {
                get { return new HDataRequest(Symbol, Field, (IxteTo.DataFeeds.Resolution)Resolution, From, To, m_sessions, m_req_id, isReloadTransaction); }
            }

            public bool IsResolutionDay { get { return (int) IxteTo.DataFeeds.Resolution.Day == Resolution; } }
            public bool IsResolutionTick { get { return (int) IxteTo.DataFeeds.Resolution.Tick == Resolution; } }

            public override string ToString()
            {
                return string.Format("{0}, From: {1}, To: {2}, Resolution: {3}", base.ToString(), From, To, Resolution);
            }

            /// <summary>
            /// Tick resolution gets the tick-based transaction; anything else, in practice minute
            /// or day, gets the bar-based one.
            /// </summary>
            public override ITransaction CreateTransaction(int _id, LMAXDataFeedImpl _host)
            {
                if (IsResolutionTick)
                    return new TickHistoryTransaction(_id, this, _host);

                return new DayMinuteHistoryTransaction(_id, this, _host);
            }

            /// <summary>
            /// Keeps a bar only if its time falls within From..To by the rule for this resolution.
            /// Any resolution other than tick, minute or day throws.
            /// </summary>
            public bool IntervalHit(DateTime time)
            {
                switch ((IxteTo.DataFeeds.Resolution)Resolution)
                {
                    case IxteTo.DataFeeds.Resolution.Tick: return Utils.IntervalHitForTicks(From, To, time);
                    case IxteTo.DataFeeds.Resolution.Min: return Utils.IntervalHitForMins(From, To, time);
                    case IxteTo.DataFeeds.Resolution.Day: return Utils.IntervalHitForDays(From, To, time);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The key is the symbol alone, so every status-line request for one instrument shares one
        /// transaction.
        /// </summary>
        private sealed class StatusLineTransactionParams : TransactionParams
        {
            public StatusLineTransactionParams(Instrument symbol) : base(symbol)
            {
            }

            public override ITransaction CreateTransaction(int _id, LMAXDataFeedImpl _host)
            {
                return new StatusLineTransaction(_id, this, _host);
            }

            public StatusLineRequest Request
            {
                get { return new StatusLineRequest(Symbol); }
            }
        }

        /// <summary>
        /// Add and Remove attach and detach host ids, and CanBeDisposed becomes true once none
        /// remain. IsRT selects the ids that receive connection-status broadcasts.
        /// </summary>
        interface ITransaction : IDisposable
        {
            void Subscribe();
            string RequestID { get; }
            void Add(int _id);
            void Remove(int _id);
            bool CanBeDisposed { get; }
            bool IsRT { get; }
        }

        /// <summary>
        /// Collects the history callbacks into one time-sorted deque. Once the server marks the
        /// data complete, it sends the result in chunks to every attached id and then signals
        /// completion.
        /// </summary>
        private abstract class HistoryTransaction<T> : MarshalByRefObjectInfiniteLifeTime, ITransaction 
            where T : IBarBase
        {
            protected readonly HistoryTransactionParams m_params;
            protected readonly LMAXDataFeedImpl m_host;
            /// <summary>
            /// Set from the server's complete flag and read under lock(this); no data is sent
            /// before it is true.
            /// </summary>
            bool m_all_loaded = false;
            readonly List<int> m_ids = new List<int>();

            Deque<T> m_result = new Deque<T>();
            /// <summary>
            /// Per-id HistoryRequestExecInfo, created on first use, records which time range each
            /// id has already received.
            /// </summary>
            readonly Hashtable m_ReqInfos = new Hashtable();

            /// <summary>
            /// Static fields of a generic class exist once per constructed type, so tick and bar
            /// transactions are counted separately.
            /// </summary>
            static int s_counter = 0;

            protected HistoryTransaction(int _id, HistoryTransactionParams _params, LMAXDataFeedImpl _host)
            {
                m_params = _params;
                m_host = _host;

                int trCount = Interlocked.Increment(ref s_counter);
                Trace.TraceInformation("HistoryTransaction<{0}> {1} was added. Count is {2}", typeof(T), _id, trCount);
                Add(_id);
            }

            /// <summary>
            /// Exceptions are traced rather than thrown back into the server proxy's callback.
            /// </summary>
            public void OnHistory(byte[] data, bool _complete)
            {
                try
                {
                    OnHistoryImpl(_complete, data);
                }
                catch (Exception _)
                {
                    Trace.TraceError(_.ToString());
                }
            }

            void OnHistoryImpl(bool _complete, byte[] _data)
            {
                if (disposed)
                    return;

                var unpacked = Packer.UnPack<T>(_data);

                IEnumerable<T> _tmp;
                lock (this)
                {
                    // The server must not send more data once it has reported completion for this
                    // request.
                    Trace.Assert(false == m_all_loaded);

                    m_all_loaded = _complete;

                    // Bars outside the requested interval are dropped before they are stored. The
                    // whole deque is then re-sorted by time after each batch, since batches may
                    // arrive out of order.
                    _tmp = filter_data(unpacked);
                    m_result.AddRange(_tmp);

                    m_result.Sort((_1, _2) => _1.Time.CompareTo(_2.Time));
                }

                // Runs outside the lock because sending to the host may be slow or re-entrant.
                check_for_complete();
            }

            /// <summary>
            /// Returns true when the deque is empty, so an empty result still completes, or when at
            /// least one chunk was accepted for at least one id. Chunks go newest first, because
            /// HistoryRequestExecInfo accepts later blocks only if they end before what that id
            /// already has.
            /// </summary>
            bool data_changed(Deque<T> _tmp)
            {
                bool _changed = _tmp.Empty();

                var _ids = ids;
                foreach (var _id in _ids)
                    log_h_data(_tmp, _id);

                foreach (var _chunk in _tmp.GetChunks().Reverse())
                {
                    var _data = make_data(_chunk);

                    foreach (var _id in _ids)
                    {
                        if (false == Update(_chunk, _id))
                            continue;

                        m_host.DataChanged(_id, _data);
                        _changed = true;
                    }
                }

                return _changed;
            }

            /// <summary>
            /// A copy taken under the lock, so the loops never enumerate m_ids while Add or Remove
            /// change it.
            /// </summary>
            private int[] ids
            {
                get 
                { 
                    lock(this)
                        return m_ids.ToArray(); 
                }
            }

            bool Update(List<T> _tmp, int _id)
            {
                lock (this)
                {
                    if (false == m_ReqInfos.ContainsKey(_id))
                        m_ReqInfos[_id] = new HistoryRequestExecInfo<T>(_id);
                    return ((HistoryRequestExecInfo<T>)m_ReqInfos[_id]).Update(_tmp);
                }
            }

            /// <summary>
            /// Single-id version, used by Add to replay a finished result to an id that joins
            /// later.
            /// </summary>
            void data_changed(Deque<T> _tmp, int _id)
            {
                log_h_data(_tmp, _id); 

                foreach (var _chunk in _tmp.GetChunks().Reverse())
                    if (Update(_chunk, _id))
                        m_host.DataChanged(_id, make_data(_chunk));
            }

            void log_h_data(Deque<T> _tmp, int _id)
            {
                if (false == _tmp.Empty())
                    m_host.LogText("Send history data ({4} bars) for transaction {2} [{0},{1}] for {3}", _tmp.First().Time, _tmp.Last().Time, _id, m_params, _tmp.Count);
                else
                    m_host.LogText("Send history for transaction {0} NO DATA for {1}", _id, m_params);
            }

            /// <summary>
            /// Sends and completes only after the full data set has arrived. If the result is not
            /// empty and every chunk is rejected for every id, no completion is sent.
            /// </summary>
            void check_for_complete()
            {
                if(disposed)
                    return;

                Deque<T> tmp;
                lock (this)
                {
                    if (!m_all_loaded)
                        return;

                    tmp = m_result;
                }

                if (data_changed(tmp))
                    do_complete(string.Empty);
            }

            /// <summary>
            /// Also used by Subscribe with the server's error message, so a failed load still
            /// completes every waiting id.
            /// </summary>
            void do_complete(string _msg)
            {
                foreach (var id in ids)
                {
                    m_host.LogText("History transaction {0} complete ({1})", id, _msg);
                    m_host.Complete(id);
                }
            }

            IEnumerable<T> filter_data(IEnumerable<T> data)
            {
                return data.Where(bar => m_params.IntervalHit(bar.Time));
            }

            protected abstract byte[] make_data(List<T> _tmp);
            protected abstract void do_subscribe();
            protected abstract void do_unsubscribe();

            public bool IsRT { get { return false; } }

            volatile bool disposed = false;

            /// <summary>
            /// Releases the collected bars and stops the server load. The disposed flag is set
            /// before m_result becomes null, and the callbacks check it first.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                    return;

                disposed = true;

                int trCount = Interlocked.Decrement(ref s_counter);
                Trace.TraceInformation("HistoryTransaction<{0}> {1} was removed. Count is {2}", typeof(T), RequestID, trCount);

                m_result.Clear();
                m_result = null;

                do_unsubscribe();
            }

            volatile bool m_subscribed = false;

            /// <summary>
            /// AddTransaction calls this for every id that joins, but only the first call starts
            /// loading. An LMAXException during the start completes all current ids with its
            /// message.
            /// </summary>
            public void Subscribe()
            {
                if(false == m_subscribed)
                {
                    m_subscribed = true;

                    try
                    {
                        do_subscribe();
                    }
                    catch(LMAXException _)
                    {
                        do_complete(_.Message);
                    }
                }
            }

            public string RequestID { get { return m_params.RequestID; } }


            /// <summary>
            /// The id is registered at once, and its Online status is queued. If loading has
            /// already finished, the stored result is replayed to this id and it is completed.
            /// Otherwise completion comes later from check_for_complete together with the other
            /// ids.
            /// </summary>
            public void Add(int _id)
            {
                lock(this)
                    m_ids.Add(_id);

                m_host.AsyncCall( () =>
                {
                    if (disposed)
                        return;

                    m_host.Status(_id, RequestMode.History, ConnectionStatus.Online);

                    // instant update
                    Deque<T> tmp;
                    lock (this)
                    {
                        if (!m_all_loaded)
                            return;

                        tmp = m_result;
                    }

                    if(0 < tmp.Count)
                        data_changed(tmp, _id);
                    
                    m_host.LogText("History transaction {0} complete", _id);
                    m_host.Complete(_id);
                });
            }

            public void Remove(int _id)
            {
                lock(this)
                    m_ids.Remove(_id);
            }

            public bool CanBeDisposed
            {
                get 
                {
                    lock(this)
                        return 0 == m_ids.Count;
                }
            }
        }


        private class TickHistoryTransaction : HistoryTransaction<RTTick>
        {
            public TickHistoryTransaction(int _id, HistoryTransactionParams _params, LMAXDataFeedImpl _host) : base(_id, _params, _host)
            {
            }

            /// <summary>
            /// Ticks are packed with AsSTick(false).
            /// </summary>
            protected override byte[] make_data(List<RTTick> _tmp)
            {
                return BarsPack.Bars2Bytes( _tmp.Select(tick => tick.AsSTick(false)).ToArray());
            }

            protected override void do_subscribe()
            {
                // OnHistory is both the callback for LoadData and the handle passed to
                // StopLoadData on dispose.
                m_host.Symbology.History.LoadData(m_params.Request, OnHistory);
            }

            protected override void do_unsubscribe()
            {
                m_host.Symbology.History.StopLoadData(m_params.Request, OnHistory);
            }
        }

        private class DayMinuteHistoryTransaction : HistoryTransaction<Bar>
        {
            public DayMinuteHistoryTransaction(int _id, HistoryTransactionParams _params, LMAXDataFeedImpl _host)
                : base(_id, _params, _host)
            {
            }

            /// <summary>
            /// Minute bars are packed as AsSBar, and day bars as AsSBarEx.
            /// </summary>
            protected override byte[] make_data(List<Bar> _tmp)
            {
                if (false == m_params.IsResolutionDay)
                    return BarsPack.Bars2Bytes(_tmp.ConvertAll(bar => bar.AsSBar).ToArray());

                return BarsPack.Bars2Bytes(_tmp.ConvertAll(bar => bar.AsSBarEx).ToArray());
            }

            protected override void do_subscribe()
            {
                m_host.Symbology.History.LoadData(m_params.Request, OnHistory);
            }

            protected override void do_unsubscribe()
            {
                m_host.Symbology.History.StopLoadData(m_params.Request, OnHistory);
            }
        }

        /// <summary>
        /// Tracks the time span already sent to one id, so chunks are accepted only in order from
        /// newest to oldest.
        /// </summary>
        private class HistoryRequestExecInfo<T> where T : IBarBase
        {
            bool Inited = false;
            int m_id;

            public HistoryRequestExecInfo(int _id)
            {
                m_id = _id;
            }

            public DateTime From { get; set; }
            public DateTime To { get; set; }

            public override String ToString()
            {
                return String.Format("{0}, To: {1}", From, To);
            }

            /// <summary>
            /// _tmp must be non-empty and sorted by time. The first block sets From and To. Later
            /// blocks are accepted only if they end at or before From, which then moves back. For
            /// example, after [10:00–12:00] a block [08:00–10:00] is accepted and From becomes
            /// 08:00, while a block [09:00–11:00] is rejected because 11:00 is after 08:00.
            /// </summary>
            public Boolean Update(List<T> _tmp)
            {
                var newHTBlockFrom = _tmp[0].Time;
                var newHTBlockTo = _tmp[_tmp.Count-1].Time;

                if (false == Inited)
                {
                    From = newHTBlockFrom;
                    To = newHTBlockTo;
                    Inited = true;
                    return true;
                }

                if (newHTBlockTo <= From)
                {
                    From = newHTBlockFrom;
                    return true;
                }

                Trace.TraceInformation("!!!!!!BAD HTBlock ID= {0} [{1} - {2}]     prev [{3} - {4}]", m_id, newHTBlockFrom, newHTBlockTo, From, To);
                return false;
            }
        }


        /// <summary>
        /// Subscribes to realtime ticks in the constructor, so Subscribe is a no-op. A logged-out
        /// proxy makes construction itself throw inside AddTransaction.
        /// </summary>
        private sealed class RTTransaction : MarshalByRefObjectInfiniteLifeTime, ITransaction
        {
            private readonly RTTransactionParams m_params;
            private readonly LMAXDataFeedImpl m_host;
            private readonly RTDataRequest m_my_request;

            readonly List<int> m_ids = new List<int>();

            public RTTransaction(int _id, RTTransactionParams _params, LMAXDataFeedImpl _host)
            {
                m_params = _params;
                m_host = _host;

                m_my_request = new RTDataRequest(m_params.Symbol, m_params.Field);
                m_host.Symbology.RT.SubscribeToRT(m_my_request, OnRT, true);

                Trace.TraceInformation("RealTime transaction {0} was added. Count is {1}", _id, m_ids.Count + 1);
                Add(_id);
            }

            /// <summary>
            /// Server callbacks are moved onto the active object, so sink calls come from one
            /// thread.
            /// </summary>
            public void OnRT(RTTick[] data)
            {
                m_host.AsyncCall(() => OnRTImpl(data));
            }

            private int[] ids
            {
                get { return m_ids.ToArray(); }
            }

            /// <summary>
            /// Packs the whole batch once and sends it to every id, followed by an info update. If
            /// the newest tick in the batch is later than To, each id is also completed, but ids
            /// stay attached and keep receiving data until they are unadvised.
            /// </summary>
            public void OnRTImpl(RTTick[] data)
            {
                if (disposed)
                    return;

                // Realtime callbacks may be empty, so don't send empty data to TS
                if (data.Length == 0)
                    return;

                Trace.Assert(0 < data.Length);

                var changed = BarsPack.Bars2Bytes(Utils.RTTicks2STicks(data, true));

                // scheduled for stop
                var complete = m_params.To < data[data.Length - 1].TimeStamp;

                foreach (var id in ids)
                {
                    m_host.DataChanged(id, changed);
                    m_host.Update(id);

                    if (complete)
                    {
                        m_host.LogText("Realtime transaction {0} complete", id);
                        m_host.Complete(id);
                    }
                }
            }

            public void Subscribe()
            {
            }

            public string RequestID
            {
                get { return m_params.RequestID; }
            }

            /// <summary>
            /// The Online status and info update are queued before the id is appended. They run
            /// later on the active object, after the disposed check.
            /// </summary>
            public void Add(int _id)
            {
                m_host.AsyncCall( () =>
                {
                    if (disposed)
                        return;

                    m_host.Status(_id, RequestMode.RealTime, ConnectionStatus.Online);
                    m_host.Update(_id);
                });

                m_ids.Add(_id);
            }

            public void Remove(int _id)
            {
                m_ids.Remove(_id);
            }

            public bool CanBeDisposed
            {
                get { return 0 == m_ids.Count; }
            }

            public bool IsRT { get { return true; } }

            volatile bool disposed = false;

            /// <summary>
            /// Stops the realtime subscription with the same request and callback used in the
            /// constructor.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                    return;

                disposed = true;

                m_host.Symbology.RT.UnSubscribeFromRT(m_my_request, OnRT);
            }
        }

        /// <summary>
        /// Serves exactly one host id, because its RequestID includes that id. Every depth update
        /// is turned into one array of ask rows followed by bid rows, and the whole array is sent
        /// to the sink.
        /// </summary>
        private sealed class DOMTransaction : MarshalByRefObjectInfiniteLifeTime, ITransaction
        {
            const int c_ask_flags = 7;
            const int c_best_ask_flag = 128;
            const int c_bid_flags = 56;
            const int c_best_bid_flag = 256;

            /// <summary>
            /// Becomes null once the id is removed, which is what makes CanBeDisposed true.
            /// </summary>
            int? m_id;
            private readonly DOMTransactionParams m_params;
            private readonly LMAXDataFeedImpl m_host;
            private readonly DomRequest m_my_request;

            public DOMTransaction(int _id, DOMTransactionParams _params, LMAXDataFeedImpl _host)
            {
                m_params = _params;
                m_host = _host;

                m_my_request = new DomRequest(m_params.Symbol);
                m_id = _id;
                Trace.TraceInformation("DOM transaction {0} was added.", _id);

                m_host.Symbology.RT.SubscribeDOM(m_my_request, OnDOM);
            }

            /// <summary>
            /// Unpacking also runs on the active object, not on the server callback thread.
            /// </summary>
            public void OnDOM(byte[] data)
            {
                m_host.AsyncCall( () => OnDOMImpl(Packer.UnPackDOM(data)));
            }

            /// <summary>
            /// Asks come first, then bids, in one array. Depth only sets the starting capacity.
            /// </summary>
            static SDOMRow[] DOMData2SDOMRow(DOMData data)
            {
                var result = new List<SDOMRow>(data.Depth);

                FillAsks(data, result);
                FillBids(data, result);

                return result.ToArray();
            }

            /// <summary>
            /// Each ask level becomes a DOM_REPLACE row with the ask flags and the snapshot time.
            /// Only the first level also gets the best-ask flag and the BestAsk price. The best
            /// price is returned, or null when there are no asks, and DOMData2SDOMRow ignores the
            /// return value.
            /// </summary>
            static double? FillAsks(DOMData data, ICollection<SDOMRow> _result)
            {
                if (null == data || null == data.Asks)
                    return null;

                var best = 0D;

                for (int i = 0; i < data.Asks.Length; ++i)
                {
                    var ask = new SDOMRow
                    {
                        Operation = EDOMOperation.DOM_REPLACE,
                        Ask = data.Asks[i].Price,
                        AskSize = (float)data.Asks[i].Volume,
                        AskTime = data.TimeStamp,
                        Flags = c_ask_flags
                    };

                    if (0 == i)
                    {
                        ask.BestAsk = best = ask.Ask;
                        ask.Flags |= c_best_ask_flag;
                    }

                    _result.Add(ask);
                }

                return best;
            }


            /// <summary>
            /// Same as FillAsks for the bid side, using the bid flags, the best-bid flag and
            /// BestBid.
            /// </summary>
            static double? FillBids(DOMData data, ICollection<SDOMRow> _result)
            {
                if (null == data || null == data.Bids)
                    return null;

                var best = 0D;

                for (int i = 0; i < data.Bids.Length; ++i)
                {
                    var bid = new SDOMRow
                    {
                        Operation = EDOMOperation.DOM_REPLACE,
                        Bid = data.Bids[i].Price,
                        BidSize = (float)data.Bids[i].Volume,
                        BidTime = data.TimeStamp,
                        Flags = c_bid_flags
                    };

                    if (0 == i)
                    {
                        bid.BestBid = best = bid.Bid;
                        bid.Flags |= c_best_bid_flag;
                    }

                    _result.Add(bid);
                }

                return best;
            }

            /// <summary>
            /// Snapshots that produce no rows are skipped, so the sink is never sent an empty
            /// array.
            /// </summary>
            public void OnDOMImpl(IEnumerable<DOMData> data)
            {
                if (disposed)
                    return;
                
                foreach (DOMData _ in data)
                {
                    var __ = DOMData2SDOMRow(_);

                    if(false == __.Empty())
                        m_params.Sink.UpdateDOM(m_id.Value, __);
                }
            }

            public void Subscribe()
            {
            }

            public string RequestID
            {
                get { return m_params.RequestID; }
            }

            /// <summary>
            /// Each DOM transaction has a unique RequestID, so the pool never looks it up to add a
            /// second id; reaching this is treated as an error.
            /// </summary>
            public void Add(int _id)
            {
                Trace.Assert(false);
                throw new NotSupportedException("this is never been called");
            }

            /// <summary>
            /// Only the single id given to the constructor may be removed.
            /// </summary>
            public void Remove(int _id)
            {
                Trace.Assert(m_id == _id && m_id.HasValue);
                m_id = null;
            }

            public bool CanBeDisposed
            {
                get { return false == m_id.HasValue; }
            }

            public bool IsRT
            {
                get { return false; }
            }

            volatile bool disposed = false;

            public void Dispose()
            {
                if (disposed)
                    return;

                disposed = true;

                m_host.Symbology.RT.UnSubscribeDOM(m_my_request, OnDOM);
                m_params.Dispose();
            }
        }

        /// <summary>
        /// Throttles status-line updates: OnSL keeps only the newest snapshot and a pending flag.
        /// Each 50 ms timer tick sends that snapshot at most once to all attached ids, so updates
        /// arriving between ticks are dropped.
        /// </summary>
        private sealed class StatusLineTransaction : MarshalByRefObjectInfiniteLifeTime, ITransaction
        {
            private readonly LMAXDataFeedImpl m_host;
            private readonly StatusLineTransactionParams m_params;

            readonly List<int> m_id = new List<int>();

            /// <summary>
            /// Both fields are written by OnSL and read by _OnTimer under lock(this).
            /// </summary>
            bool m_new_data;
            StatusLine m_data;

            private int[] ids
            {
                get
                {
                    lock (this)
                        return m_id.ToArray();
                }
            }

            public StatusLineTransaction(int _id, StatusLineTransactionParams _params, LMAXDataFeedImpl _host)
            {
                m_host = _host;
                m_params = _params;
                Add(_id);

                Trace.TraceInformation("StatusLine transaction {0} was added. Count is {1}", _id, m_id.Count + 1);

                m_host.Symbology.RT.SubscribeSL(m_params.Request, OnSL);

                // Tick events arrive on the timer's message-loop thread.
                m_host.OnTimer += _OnTimer;
            }

            /// <summary>
            /// The pending snapshot is taken and the flag cleared under the lock. Sending runs
            /// outside the lock so a new OnSL is not held up by the sink.
            /// </summary>
            void _OnTimer(object sender, EventArgs e)
            {
                StatusLine? _move;
                _move = null;

                lock (this)
                {
                    if (false == m_new_data)
                        return;

                    m_new_data = false;
                    _move = m_data;
                }

                OnSLImpl(_move.Value);
            }

            public void Subscribe()
            {
            }

            public void OnSL(StatusLine data)
            {
                lock (this)
                {
                    m_new_data = true;
                    m_data = data;
                }
            }

            /// <summary>
            /// Builds a two-row array: row 0 holds field codes and row 1 holds the matching values
            /// at the same column. Time and date come from the Julian conversion of data.Time, and
            /// the current-time column gets the DateTime itself. A new field must be added at the
            /// same position in both rows.
            /// </summary>
            void OnSLImpl(StatusLine data)
            {
                DateTime2JulianDate(data.Time, out var date, out var time);

                var _status_line = new object[,] 
                {
                     { 
                         (int)StatusLineFields.SL_LAST_TIME,
                         (int)StatusLineFields.SL_LAST_DATE,

                         (int)StatusLineFields.SL_DAILY_LIMIT_MAX,
                         (int)StatusLineFields.SL_DAILY_LIMIT_MIN,
                         (int)StatusLineFields.TS_STATUS_LINE_PREV,

                         (int)StatusLineFields.SL_LAST,

                         (int)StatusLineFields.SL_BEST_BID,
                         (int)StatusLineFields.SL_BEST_BID_SIZE,

                         (int)StatusLineFields.SL_BEST_ASK,
                         (int)StatusLineFields.SL_BEST_ASK_SIZE,

                         (int)StatusLineFields.SL_CURRENT_TIME   // UTC
                     },

                     { 
                         time,
                         date,

                         (double)data.DailyHigh,
                         (double)data.DailyLow,
                         (double)data.PrevClose,

                         (double)data.Last,

                         data.BestBid.Price,
                         (int) data.BestBid.Volume,

                         data.BestAsk.Price,
                         (int) data.BestAsk.Volume,

                         data.Time
                     }
                };

                foreach (var id in ids)
                    m_host.StatusLine(id, _status_line);
            }

            public string RequestID
            {
                get { return m_params.RequestID; }
            }

            public void Add(int _id)
            {
                lock (this)
                    m_id.Add(_id);
            }

            public void Remove(int _id)
            {
                lock (this)
                    m_id.Remove(_id);
            }

            public bool CanBeDisposed
            {
                get
                {
                    lock (this)
                        return 0 == m_id.Count;
                }
            }

            public bool IsRT
            {
                get { return false; }
            }

            volatile bool disposed = false;
            /// <summary>
            /// The timer handler is removed before unsubscribing, so no tick sends after disposal
            /// starts.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                    return;

                disposed = true;

                m_host.OnTimer -= _OnTimer;

                m_host.Symbology.RT.UnSubscribeSL(m_params.Request, OnSL);
            }
        }

        /// <summary>
        /// Maps each host id to its transaction (many ids can point to one) and each RequestID to
        /// exactly one transaction. Both maps are guarded by lock(this).
        /// </summary>
        private sealed class TransactionsPool : IDisposable
        {
            private readonly LMAXDataFeedImpl m_host;

            private readonly Dictionary<int, ITransaction> m_transactions_by_id = new Dictionary<int, ITransaction>();
            private readonly Dictionary<string, ITransaction> m_transactions_by_request = new Dictionary<string, ITransaction>();

            public TransactionsPool(LMAXDataFeedImpl m_host)
            {
                this.m_host = m_host;
            }

            /// <summary>
            /// Ids whose transaction is realtime and still has attached ids. Of the four
            /// transaction kinds, only RTTransaction reports IsRT.
            /// </summary>
            public List<int> ActiveRT
            {
                get
                {
                    lock (this)
                        return m_transactions_by_id
                            .Where(_1 => _1.Value.CanBeDisposed == false
                                         &&
                                         _1.Value.IsRT)
                            .Select(_1 => _1.Key)
                            .ToList();
                }
            }

            /// <summary>
            /// Reusing an id that is already registered trips the assertion. An existing RequestID
            /// gets the new id added; otherwise a new transaction is built with it. Subscribe runs
            /// outside the lock, and its LMAXException is traced and rethrown as COMException with
            /// code 0.
            /// </summary>
            public void AddTransaction(int _id, TransactionParams _params)
            {
                ITransaction _trans;
                lock (this)
                {
                    Trace.Assert(false == m_transactions_by_id.ContainsKey(_id));

                    if (m_transactions_by_request.TryGetValue(_params.RequestID, out _trans))
                    {
                        _trans.Add(_id);
                    }
                    else
                    {
                        _trans = _params.CreateTransaction(_id, m_host);
                        m_transactions_by_request.Add(_trans.RequestID, _trans);
                    }

                    m_transactions_by_id.Add(_id, _trans);
                }

                try
                {
                    _trans.Subscribe();
                }
                catch (LMAXException _)
                {
                    Trace.TraceError(_.ToString());
                    throw new COMException(_.Message, 0);
                }
            }

            /// <summary>
            /// An unknown id throws KeyNotFoundException, which is traced with any other error and
            /// not passed on to the caller.
            /// </summary>
            public void RemoveTransaction(int _id)
            {
                ITransaction _trans;

                try
                {
                    lock (this)
                        _trans = m_transactions_by_id[_id];

                    _trans.Remove(_id);
                    _check_for_disposed(_id, _trans);
                }
                catch (Exception _)
                {
                    
                    Trace.TraceError("Removing transaction {0} error: {1}", _id, _.ToString());
                }
            }

            /// <summary>
            /// Both map entries are removed, and the transaction disposed, only once it reports no
            /// attached ids. The dispose runs outside the lock and is followed by a garbage
            /// collection through Utils.CallGC.
            /// </summary>
            void _check_for_disposed(int _id, ITransaction _trans)
            {
                if (false == _trans.CanBeDisposed)
                    return;

                lock (this)
                {
                    m_transactions_by_id.Remove(_id);
                    m_transactions_by_request.Remove(_trans.RequestID);
                }

                _trans.Dispose();
                Trace.TraceInformation("dispose transaction {0}", _id);
                Utils.CallGC();
            }

            volatile bool disposed = false;

            /// <summary>
            /// The transactions are copied and both maps cleared under the lock; each transaction
            /// is then disposed outside it. A shared transaction appears once per id, but its own
            /// disposed flag makes repeat calls no-ops. Errors are traced per transaction so the
            /// rest are still disposed.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                    return;

                disposed = true;

                Trace.TraceInformation("TransactionsPool disposing.");
                ITransaction[] _disposing;

                lock (this)
                {
                    _disposing = (from _1 in m_transactions_by_id.Values
                        select _1).ToArray();

                    m_transactions_by_id.Clear();
                    m_transactions_by_request.Clear();
                }

                foreach (var _ in _disposing)
                {
                    try
                    {
                        _.Dispose();
                    }
                    catch (Exception _ex)
                    {
                        Trace.TraceError("Disposing transaction {0} error: {1}", _.RequestID, _ex.ToString());
                    }
                }

                Utils.CallGC();
            }
        }

        #endregion



        /// <summary>
        /// Backing delegate for OnTimer: written only by its accessors and read by the timer's Tick
        /// handler.
        /// </summary>
        EventHandler m_on_timer;
        /// <summary>
        /// Set once by Dispose; AsyncCall, the timer Tick handler and the deferred error status in
        /// FindInstrument check it.
        /// </summary>
        private volatile bool disposed = false;



    }
}
