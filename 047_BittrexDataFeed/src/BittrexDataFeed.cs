/*
 * Adapts a remote market data server to a COM-visible supplier, delivering its history, realtime
 * tick, status line, depth-of-market and symbol list feeds to the host's listener callbacks. The
 * host registers its listeners through Advise and its sibling methods, then opens transactions by
 * numeric id. Each transaction is recorded in a shared SupplierRequests registry, and one server
 * subscription per symbol (for ticks, per symbol and field) is opened by the first transaction
 * that needs it and closed when the last one leaves. Server batches arrive as packed bytes, are
 * unpacked, matched to symbols in the registry and fanned out to every live transaction id.
 * Connection state changes set a shared status that gates realtime delivery and are pushed to each
 * realtime transaction on an active object's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using BittrexDataFeedProxy.interop;
using BittrexDataFeed.View;
using BittrexDataFeed.ViewModel;
using BittrexServerProxy;
using Microsoft.Win32;
using ProductPathInfo;
using BrineLia;
using SimplesNet.Logger;
using IxteTo;
using IxteTo.ActiveObject;
using IxteTo.DataFeeds;
using IxteTo.ReqInfos;
using IxteTo.SymbolInfos;
using BugSlayerClientNET;
using Timer = System.Timers.Timer;


namespace BittrexDataFeed
{   
    [ClassInterface(ClassInterfaceType.AutoDual),
     Guid("b6e200a8-c6b9-409b-b99a-51b8bfacea36")]
    [ProgId("BittrexDataFeed.CBittrexDataFeed")]
    public class CBittrexDataFeed : IxteTo.Utils.MarshalByRefObjectInfiniteLifeTime, ItsSupplier, ItsSupplierEx, ItsSymbolListSupplier, ItsSupplierDOM
    {
        #region Fields

        /// <summary>
        /// Constant identity strings returned by the Name, ShortName, Description, Version and
        /// Vendor properties; the name is also passed when either logger is initialised.
        /// </summary>
        private const string m_Name = "Bittrex";
        private const string m_ShortName = "BTX";
        private const string m_Description = "Website: www.bittrex.com/" + "\r\n" +
                 "Connection guide: http://www.vendor.example/trading-software/index.php/Bittrex";
        private const string m_Version = "1.0.0.1";
        private const string m_Vendor = "Braravex";

        /// <summary>
        /// Field names the host uses in the parallel name and value arrays of
        /// AdviseSymbolListTransaction; SL_EMPTYVALUE marks an exchange value that is replaced by
        /// the default exchange name.
        /// </summary>
        private const string SL_SYMBOL = "SYMBOL_NAME";
        private const string SL_EXCHANGE = "EXCHANGE";
        private const string SL_CATEGORY = "SEC_TYPE";
        private const string SL_EMPTYVALUE = "EMPTY_VALUE";

        /// <summary>
        /// ссылка на класс поставщика для основных сообщений, по сути, gate
        /// </summary>
        private ItsSupplierListener m_sink;
        /// <summary>
        /// Second listener view of the same sink passed to Advise; it carries the OnEvent
        /// notifications (data, update, complete), and most senders check it for null before each
        /// send.
        /// </summary>
        private ItsSupplierListener2 m_sink2;
        /// <summary>
        /// ссылка на класс поставщика для сообщений StatusLine
        /// </summary>
        private ItsStatusLineListener m_status_sink;
        /// <summary>
        /// ссылка на класс поставщика для сообщений connections status
        /// </summary>
        private ItsConnectionsListener m_conn_status_sink;
        /// <summary>
        /// Listener for symbol list replies, set by AdviseSymbolList and used without a null check
        /// in AdviseSymbolListTransaction, so that call must come first.
        /// </summary>
        private ItsSymbolListSupplierListener m_sym_list_sink;
        /// <summary>
        /// Either the Advise sink cast to ILogWriter or a logger that LogText creates on demand.
        /// </summary>
        private ILogWriter m_log_writer;
        /// <summary>
        /// One-second timer, created by StartTimerMonitor and dropped by StopTimerMonitor.
        /// </summary>
        private Timer m_RTTimer;
        /// <summary>
        /// Known tradable symbols; every advise and subscribe method checks the symbol here first
        /// and only logs an error when it is absent.
        /// </summary>
        private SupplierSymbols m_Symbols;

        /// <summary>
        /// Registry of open transactions by id (realtime, history, status line, DOM), also grouped
        /// per symbol; the subscribe and unsubscribe methods consult it so transactions can share
        /// one server subscription.
        /// </summary>
        private SupplierRequests m_Requests;
        /// <summary>
        /// Last overall connection state reported by the proxy; UpdateRT drops ticks unless it is
        /// CONNECTED.
        /// </summary>
        private ConnectionStatus m_conn_status;
        private ServerProxy m_service;
        private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static TimeZoneInfo tzInfo = TimeZoneInfo.Utc;
        /// <summary>
        /// Runs the work queued by Async on its own thread; it is started in OnAdvise and stopped
        /// in OnUnadvise.
        /// </summary>
        private readonly ActiveObject m_process_chnl;
        /// <summary>
        /// Static re-entry flag for OnTimedEvent, shared by every instance in the process.
        /// </summary>
        private static bool bInRTTimer = false;

        /// <summary>
        /// The handler wired in the constructor simply invokes the given action on the thread that
        /// raises the event.
        /// </summary>
        private delegate void SyncCheckConnections(Action command);
        private event SyncCheckConnections OnSyncDoAction;

        /// <summary>
        /// for BugSlayer log monitoring
        /// </summary>
        static CBittrexDataFeed()
        {
            // Runs once per process, before the first instance is created or any static member is
            // used.
            BSClientNET.Activate();
            ServerProxy.Activate();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this property moves the ConnectionStateChanged subscription: assigning null
        /// unhooks the current proxy and assigning a proxy hooks it, so the field must change only
        /// through here.
        /// </summary>
        protected internal ServerProxy service_inner
        {
            get
            {
                return m_service;
            }
            set
            {
                if (null == value && null != m_service)
                    m_service.Service.Connection.ConnectionStateChanged -= ConnectionOnConnectionStateChanged;
                m_service = value;
                if (null != m_service)
                    m_service.Service.Connection.ConnectionStateChanged += ConnectionOnConnectionStateChanged;
            }
        }

        /// <summary>
        /// Creates a proxy with a null argument on first access, so any path that touches Service
        /// after dispose_service starts a new proxy and hooks the state handler again.
        /// </summary>
        public IBittrexServer Service
        {
            get
            {
                if (null == service_inner)
                {
                    service_inner = new ServerProxy(null);
                }

                return service_inner.Service;
            }
        }

        #endregion

        #region .Ctor

        public CBittrexDataFeed()
        {
            // The active object is created here and started later by OnAdvise.
            m_process_chnl = new ActiveObjectOnThread(false);
            m_Requests = new SupplierRequests();
            m_Symbols = new SupplierSymbols(this);
            OnSyncDoAction += CBittrexDataFeed_OnSyncDoAction;
        }

        void CBittrexDataFeed_OnSyncDoAction(Action command)
        {
            command();
        }

        #endregion

        #region Events

        /// <summary>
        /// колбэк для события изменения состояния подключения
        /// является event-callback-ом
        /// по сути данный метод является источником блокировки для всего сервиса и его нужно минимизировать
        /// </summary>
        /// <param name="_old_state">старое состояние</param>
        /// <param name="_new_state">новое состояние</param>
        /// <param name="message">сообщение о смене состояния</param>
        public void ConnectionOnConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state, string message)
        {
            // The message is logged for every transition, including any state no case below
            // handles.
            LogText(message);
            // Disconnected and ReConnecting both map to DISCONNECTED; any state not listed leaves
            // m_conn_status unchanged and sends nothing.
            switch (_new_state)
            {   // its OK
                case ConnectionState.Connected:
                    fire_connection_status(ConnectionStatus.CONNECTED);
                    break;
                // error
                case ConnectionState.Disconnected:
                case ConnectionState.ReConnecting:
                    fire_connection_status(ConnectionStatus.DISCONNECTED);
                    break;
                // problem
                case ConnectionState.Connecting:
                    fire_connection_status(ConnectionStatus.CONNECTING);
                    break;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// запуск рассылки события смены состояния соединения
        /// является дочерним event-callback-ом, для минимизации блокировки базового event-callback-а. запуск не является синхронным
        /// </summary>
        /// <param name="_status"></param>
        private void fire_connection_status(ConnectionStatus _status)
        {
            // The shared status is set at once on the caller's thread so UpdateRT sees it
            // immediately, while the per-transaction notifications are queued on the active object
            // to keep this handler short.
            m_conn_status = _status;
            Async(delegate
            {
                // The symbol requests are read on the worker thread when the queued work runs, and
                // every bar id under every symbol is passed to the per-transaction overload.
                SSymbolRequest[] sreqs = m_Requests.GetSymbolReqs();
                foreach (SSymbolRequest r in sreqs)
                {
                    foreach (int bar in r.SBars)
                    {
                        fire_connection_status(bar, _status);
                    }
                }
            });
        }

        /// <summary>
        /// внутренняя реализация механизма информирования об изменении состояния подключения
        /// является синхронной
        /// </summary>
        /// <param name="bar">идентификатор транзакции запроса погрузки</param>
        /// <param name="_status">признак состояния подключения</param>
        private void fire_connection_status(int bar, ConnectionStatus _status)
        {
            // Only realtime transactions get status events, and only on a real change. Example: an
            // id stored as CONNECTED that receives DISCONNECTED gets one status record and one
            // UPDATE event; a second DISCONNECTED sends nothing.
            if (m_Requests.IsContainsRTReq(bar))
            {
                SBarRequestData rt_params = m_Requests.GetRTReq(bar);
                if (null != m_sink2 && rt_params.m_status != _status)
                {
                    rt_params.m_status = _status;
                    // The changed request data is stored back in the registry so the next
                    // comparison sees the new status.
                    m_Requests.SetRTReqs(bar, rt_params);
                    UpdateStatus(bar, _status);
                    m_sink2.OnEvent(bar, tagSupplierEvent.TS_SUPPLIER_EVENT_UPDATE, null);
                }
            }
        }

        /// <summary>
        /// метод запуска асинхронной задачи через активный объект
        /// </summary>
        /// <param name="_lamda">лямбда-содержимое, передаваемое в активный объект для исполнения</param>
        public void Async(TVoidFunc _lamda)
        {
            try
            {
                // Exceptions thrown by DoAsync itself are written to Trace and not rethrown to the
                // caller.
                m_process_chnl.DoAsync(_lamda);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        public void OnRealTime(byte[] data)
        {
            // Callback given to SubscribeToRT; each tick in the batch goes to the transactions of
            // its symbol, and empty ticks or symbols without a registered request are skipped.
            RTTick[] rtTicks = Packer.ProtoUnPack<RTTick>(data);
            foreach (RTTick rtTick in rtTicks)
            {
                if (rtTick.IsEmpty)
                    continue;

                if (!m_Requests.IsContainsSymbolReq(rtTick.Symbol))
                    continue;

                UpdateRT(m_Requests.GetSymbolReq(rtTick.Symbol), rtTick);
            }
        }

        public void OnDom(byte[] data)
        {
            // Callback given to SubscribeDOM; routes each non-empty book to the DOM transactions
            // of its symbol.
            DOMData[] doms = Packer.ProtoUnPack<DOMData>(data);
            foreach (DOMData dom in doms)
            {
                if (dom.IsEmpty)
                    continue;

                if (!m_Requests.IsContainsSymbolReq(dom.Symbol))
                    continue;

                UpdateDom(m_Requests.GetSymbolReq(dom.Symbol), dom);
            }
        }

        public void OnStatusLine(byte[] data)
        {
            // Callback given to SubscribeSL; routes each non-empty status line to the status
            // transactions of its symbol.
            StatusLine[] statusLines = Packer.ProtoUnPack<StatusLine>(data);
            foreach (StatusLine sl in statusLines)
            {
                if (sl.IsEmpty)
                    continue;

                if (!m_Requests.IsContainsSymbolReq(sl.Symbol))
                    continue;

                UpdateStatusLine(m_Requests.GetSymbolReq(sl.Symbol), sl);
            }
        }

        public void OnHistoryTransaction(byte[] data, int Id)
        {
            // Replies for ids that are no longer registered, for example after UnadviseTransaction
            // stopped the load, are ignored.
            if (m_Requests.IsContainsHTReq(Id))
            {
                SBarRequestData req = m_Requests.GetHTReq(Id);
                SymbolTradeInfo sinfo = m_Symbols.GetTradeInfo(req.m_Symbol);
                // Removed before the host is notified, so this reply ends the transaction and a
                // later UnadviseTransaction for the same id finds nothing.
                m_Requests.RemoveHTReq(Id);
                // Tick resolution replies carry RTTick records sent as STick2 in a V3 event; every
                // other resolution carries HBar records sent as SBarEx4 in a V4 event.
                if ((int)Resolution.TICK == req.m_Resolution)
                {
                    RTTick[] ticks = Packer.ProtoUnPack<RTTick>(data);
                    STick2[] ticks_ = ticks.Select(d => d.AsSTick(false)).ToArray();
                    LogText(string.Format("Send history data ({0} bars) for transaction {1} [{2}, {3}] for Symbol: {4}",
                        ticks_.Length, Id, req.m_start, req.m_finish, sinfo));
                    // An empty reply sends no data event, but COMPLETE is still sent below.
                    if (ticks_.Length != 0 && m_sink2 != null)
                        m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3, BarsPack.Bars2Bytes(ticks_));
                }
                else
                {
                    HBar[] bars = Packer.ProtoUnPack<HBar>(data);
                    SBarEx4[] bars_ = bars.Select(d => d.AsSBarEx4()).ToArray();
                    LogText(string.Format("Send history data ({0} bars) for transaction {1} [{2}, {3}] for Symbol: {4}", bars_.Length, Id, req.m_start, req.m_finish, sinfo));
                    if (bars_.Length != 0 && m_sink2 != null)
                        m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V4, BarsPack.Bars2Bytes(bars_));
                }
                LogText(string.Format("History transaction {0} complete ()", Id));
                // COMPLETE is sent whenever a listener is present, even with zero bars, so the
                // host always sees the transaction end.
                if (m_sink2 != null)
                    m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE, null);
            }
        }

        /// <summary>
        /// Builds the two-row array the status line listener takes: row 0 holds field ids and row 1
        /// the value in the same column. Optional fields are added only when the data has them
        /// (time set, last trade or best ask not empty, positive prices and volume), so the column
        /// count varies between updates.
        /// </summary>
        private object[,] GetStatusLine(StatusLine data)
        {
            List<object> attributes = new List<object> { };
            List<object> values = new List<object> { };

            if (data.Time > DateTime.MinValue)
            {
                // Date is the whole-day part of the OLE Automation date and time is the seconds
                // since midnight, both truncated; for 14:30:15 the time value is 52215.
                attributes.Add((int)Constants.FIELD_DATE);
                values.Add((int)(data.Time.ToOADate()));
                attributes.Add((int)Constants.FIELD_TIME);
                values.Add((int)(data.Time.TimeOfDay.TotalSeconds));
                attributes.Add((int)Constants.FIELD_LAST_TIME_EX);
                values.Add(data.Time);
            }
            if (!data.LastTrade.IsEmpty)
            {
                attributes.Add((int)Constants.FIELD_LAST);
                values.Add((double)data.LastTrade.Price);
                attributes.Add((int)Constants.FIELD_FIXED_PRICE);
                values.Add((double)data.LastTrade.Price);
                attributes.Add((int)Constants.FIELD_LAST_SIZE_EX);
                values.Add((uint)data.LastTrade.Volume);
            }
            if (data.PrevClose > 0)
            {
                attributes.Add((int)Constants.FIELD_CLOSE_YESTERDAY);
                values.Add((double)data.PrevClose);
            }
            if (data.TotalSize > 0)
            {
                attributes.Add((int)Constants.FIELD_DAILY_VOLUME);
                values.Add((double)data.TotalSize);
            }
            if (data.DailyOpen > 0)
            {
                attributes.Add((int)Constants.FIELD_SESS_1_OPEN);
                values.Add((double)data.DailyOpen);
            }
            if (data.DailyHigh > 0)
            {
                attributes.Add((int)Constants.FIELD_SESS_1_HIGH);
                values.Add((double)data.DailyHigh);
            }
            if (data.DailyLow > 0)
            {
                attributes.Add((int)Constants.FIELD_SESS_1_LOW);
                values.Add((double)data.DailyLow);
            }
            if (!data.BestAsk.IsEmpty)
            {
                attributes.Add((int)Constants.FIELD_ASK);
                values.Add((double)data.BestAsk.Price);
                attributes.Add((int)Constants.FIELD_ASK_SIZE);
                values.Add((uint)data.BestAsk.Volume);
            }
            attributes.Add((int)Constants.FIELD_FIXED_ASK);
            values.Add((double)data.BestBid.Price);
            attributes.Add((int)Constants.FIELD_FIXED_ASK_SIZE);
            values.Add((uint)data.BestBid.Volume);

            // Example: with only time and last trade present, plus the two fixed-ask columns added
            // on every call, the result is a 2 by 8 array.
            object[,] values_attributes = new object[2, attributes.Count];
            for (int i = 0; i < attributes.Count; i++)
            {
                values_attributes[0, i] = attributes[i];
                values_attributes[1, i] = values[i];
            }
            return values_attributes;
        }

        /// <summary>
        /// Loads the settings from the server proxy, edits them in a modal dialog and saves them
        /// back only when the dialog returns true; if loading fails, the proxy's message is shown
        /// in an error box instead.
        /// </summary>
        public void ShowProperties(int Datafeed)
        {
            SettingsDataFeed settingsDataFeed = null;
            var message = string.Empty;
            if (Service.Settings.ShowProperties(out settingsDataFeed, out message) && settingsDataFeed != null)
            {
                var view = new SettingsView();
                var viewModel = view.DataContext as SettingsVM;
                viewModel.ResetRTOnPassive = settingsDataFeed.ResetRTOnPassive;
                viewModel.ResetRTOnPassiveSeconds = settingsDataFeed.ResetRTOnPassiveSeconds;
                viewModel.CountRateLimitPerSeconds = settingsDataFeed.CountRateLimitPerSeconds;
                viewModel.IsShowMessageWarning = settingsDataFeed.IsShowMessageWarning;
                foreach (var item in settingsDataFeed.Symbols)
                {
                    viewModel.SettingsPairs.Add(new SettingsPair() { Pair = item.Symbol, VolumeFactor = item.VolumeFactor });
                }

                // The dialog is centred on the current foreground window when one exists,
                // otherwise on the screen.
                var wnd = GetForegroundWindow();
                if (wnd != IntPtr.Zero)
                {
                    view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    view.SetWindowOwner(wnd);
                }
                else
                    view.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                if (view.ShowDialog() == true)
                {
                    settingsDataFeed.ResetRTOnPassive = viewModel.ResetRTOnPassive;
                    settingsDataFeed.ResetRTOnPassiveSeconds = viewModel.ResetRTOnPassiveSeconds;
                    settingsDataFeed.CountRateLimitPerSeconds = viewModel.CountRateLimitPerSeconds;
                    settingsDataFeed.IsShowMessageWarning = viewModel.IsShowMessageWarning;
                    // Only volume factors for pairs already present in the loaded settings are
                    // written back; SingleOrDefault throws if the settings hold the same pair
                    // twice.
                    foreach (var item in viewModel.SettingsPairs)
                    {
                        var symbol = settingsDataFeed.Symbols.SingleOrDefault(s => s.Symbol == item.Pair);
                        if (symbol != null)
                            symbol.VolumeFactor = item.VolumeFactor;
                    }
                    Service.Settings.SetProperties(settingsDataFeed);
                }
            }
            else
                MessageBox.Show(message, ProductPathInfo.ProductPathInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);

            // Runs on every path, including the error path, tearing down the timer, realtime
            // requests, proxy and worker thread; the next Service access creates a new proxy.
            OnUnadvise();
        }

        /// <summary>
        /// Replaces any previous connection status listener, releasing its COM reference first.
        /// </summary>
        public void AdviseConnectionsStatus(int Datafeed, object pSink)
        {
            Utils.ReleaseComRef(ref m_conn_status_sink);
            m_conn_status_sink = (ItsConnectionsListener)pSink;
        }

        public void UnadviseConnectionsStatus(int Datafeed, object pSink)
        {
            Utils.ReleaseComRef(ref m_conn_status_sink);
        }

        /// <summary>
        /// Answers 1 only for resolution size 1. Because &amp;&amp; binds tighter than ||, TICK is
        /// offered in realtime mode for any field, or in historical-and-realtime mode for the
        /// intraday field; MIN and DAY only in historical-and-realtime mode with the intraday
        /// field. Example: TICK, size 1, realtime mode gives 1; size 5 gives 0. Other resolutions
        /// stay 0.
        /// </summary>
        public void IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field, out int pVal)
        {
            pVal = 0;
            switch ((Resolution)_Resolution)
            {
                case Resolution.TICK:
                    pVal = ((1 == ResolutionSize) && (((int)RunMode.rmRealTime == _Mode) ||
                        (int)RunMode.rmHistoricalAndRealTime == _Mode && (int)Field.INTRADAYDATA == _Field)) ? 1 : 0;
                    break;
                case Resolution.MIN:
                    pVal = ((1 == ResolutionSize) && ((int)RunMode.rmHistoricalAndRealTime == _Mode)
                        && ((int)Field.INTRADAYDATA == _Field)) ? 1 : 0;
                    break;
                case Resolution.DAY:
                    pVal = ((1 == ResolutionSize) && ((int)RunMode.rmHistoricalAndRealTime == _Mode)
                        && ((int)Field.INTRADAYDATA == _Field)) ? 1 : 0;
                    break;
            }
            return;
        }

        /// <summary>
        /// Uses the Advise sink as the log writer; any failure, such as a sink that is not an
        /// ILogWriter, is swallowed, and LogText falls back to CreateLogger whenever the field is
        /// null.
        /// </summary>
        private void InitLog(object pLogger)
        {
            try
            {
                Utils.ReleaseComRef(ref m_log_writer);
                m_log_writer = (ILogWriter)pLogger;
                m_log_writer.Initialize("TSSupplier", m_Name);
            }
            catch (Exception)
            {
            }
        }

        private ILogWriter CreateLogger(string _name)
        {
            ILogWriter _logger = null;
            try
            {
                // Creates the logger through COM by class id; any failure yields null, and LogText
                // tries again on its next message.
                _logger = (ILogWriter)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("a68c5a63-39ba-443d-99ea-1b181e342cac")));
                if (_logger != null)
                    _logger.Initialize("TSSupplier", _name);
            }
            catch
            {
                _logger = null;
            }
            return _logger;
        }

        /// <summary>
        /// One sink object must implement the supplier, second supplier and status line listener
        /// interfaces; a failed cast throws InvalidCastException before InitLog and OnAdvise run.
        /// </summary>
        public void Advise(object pSink)
        {
            Utils.ReleaseComRef(ref m_sink);
            Utils.ReleaseComRef(ref m_sink2);
            m_sink = (ItsSupplierListener)pSink;
            m_sink2 = (ItsSupplierListener2)pSink;
            m_status_sink = (ItsStatusLineListener)pSink;

            InitLog(pSink);
            
            // The worker and timer start only after the listeners are stored, so queued work finds
            // them set.
            OnAdvise();
        }

        public void Unadvise()
        {
            OnUnadvise();

            Utils.ReleaseComRef(ref m_log_writer);
            Utils.ReleaseComRef(ref m_status_sink);
            Utils.ReleaseComRef(ref m_sink);
            Utils.ReleaseComRef(ref m_sink2);
        }

        /// <summary>
        /// If no logger can be created, the text is dropped and creation is retried on the next
        /// call.
        /// </summary>
        public void LogText(string s)
        {
            if (null == m_log_writer)
                m_log_writer = CreateLogger(Name);
            if (null != m_log_writer)
                m_log_writer.LogText(s);
        }

        public void AdviseTransaction(
            int Id,
            int Datafeed,
            int Symbol,
            string SymbolName,
            string _Description,
            int _Category,
            int ResolutionSize,
            int _Resolution,
            int _Field,
            int Exchange,
            string ExchangeName,
            int StartDate,
            int StartTime,
            int FinishDate,
            int FinishTime,
            string Sessions,
            string SessionsTimeZoneInformation,
            string ExchangeTimeZoneInformation)
        {
        }

        /// <summary>
        /// Realtime ids are checked first, then history ids; an id found in neither is ignored.
        /// </summary>
        public void UnadviseTransaction(int Id)
        {
            if (m_Requests.IsContainsRTReq(Id))
            {
                SBarRequestData r = m_Requests.GetRTReq(Id);
                string symbol = r.m_Symbol;
                bool closeConn = true;

                // Removed before the scan below so it does not count as a remaining user of the
                // subscription.
                m_Requests.RemoveRTReq(Id);

                // The server feed is kept per symbol and field: it stays open while another
                // realtime transaction on this symbol uses the same field. Example: ids 5 and 6 on
                // one symbol with the same field; closing 5 keeps the feed, and closing 6 then
                // unsubscribes.
                if (m_Requests.IsContainsSymbolReq(symbol))
                {
                    SSymbolRequest sr = m_Requests.GetSymbolReq(symbol);
                    int[] sreqs = sr.SBars.ToArray();

                    if (sreqs.Any())
                    {
                        foreach (int i in sreqs)
                        {
                            if (m_Requests.IsContainsRTReq(i) && m_Requests.GetRTReq(i).m_Field == r.m_Field)
                            {
                                closeConn = false;
                                break;
                            }
                        }
                    }
                }

                if (closeConn)
                    Service.MarketData.UnSubscribeFromRT(new RTSymbolRequest(symbol, IxteTo.Utils.FromField((Field)r.m_Field)), OnRealTime);
                LogText($"Process realtime transaction {Id} Complete()");
            }
            else if (m_Requests.IsContainsHTReq(Id))
            {
                SBarRequestData r = m_Requests.GetHTReq(Id);
                // Asks the proxy to stop the running load for the same symbol, field, resolution,
                // range and id before the request is forgotten.
                Service.MarketData.StopLoadData(new HDataRequest(r.m_Symbol, IxteTo.Utils.FromField((Field)r.m_Field), (Resolution)r.m_Resolution, r.m_start, r.m_finish, Id), OnHistoryTransaction);
                m_Requests.RemoveHTReq(Id);
            }
        }

        /// <summary>
        /// Realtime mode offers only ticks; every other mode offers tick, minute and daily
        /// resolutions, and the empty array assigned first is always replaced.
        /// </summary>
        public void GetResolutions(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category, int Exchange, string ExchangeName, out object Answer)
        {
            Answer = new uint[0];
            if (Utils.IsRTMode(_Mode))
                Answer = new uint[] { (uint)Resolution.TICK };
            else
                Answer = new uint[] { (uint)Resolution.TICK, (uint)Resolution.MIN, (uint)Resolution.DAY };
        }

        public void GetResolutionSizes(int Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int Category, int Resolution, int Exchange, string ExchangeName, out object Answer)
        {
            Answer = null;
        }

        /// <summary>
        /// Fields are listed only in realtime mode; other modes get an empty array.
        /// </summary>
        public void GetFields(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category, int ResolutionSize, int _Resolution, int Exchange, string ExchangeName, out object Answer)
        {
            Answer = new uint[0];
            if (Utils.IsRTMode(_Mode))
                Answer = new uint[] { (uint)Field.YESTERDAYCLOSE, (uint)Field.OPEN, (uint)Field.CLOSE };
        }

        /// <summary>
        /// Status line feeds are shared per symbol whatever the field: the server is subscribed
        /// only for the first status transaction on the symbol, and the check runs before
        /// AddStatusReq so the new id is not counted.
        /// </summary>
        public void AdviseStatusLine(
            int Id,
            int Datafeed,
            int Symbol,
            string SymbolName,
            string _Description,
            int _Category,
            int ResolutionSize,
            int _Resolution,
            int _Field,
            int Exchange,
            string ExchangeName,
            string _Sessions,
            string SessionsTimeZoneInformation)
        {
            if (m_Symbols.IsContainsSymbol(SymbolName))
            {
                bool openNewConn = true;
                if (m_Requests.IsContainsSymbolReq(SymbolName))
                {
                    SSymbolRequest sr = m_Requests.GetSymbolReq(SymbolName);
                    if (sr.SStatuses.Any())
                        openNewConn = false;
                }
                m_Requests.AddStatusReq(Id, SymbolName);
                if (openNewConn)
                    Service.MarketData.SubscribeSL(new SymbolRequest(SymbolName), OnStatusLine);

                LogText($"Process StatusLine transaction {Id} for {m_Symbols.GetTradeInfo(SymbolName)}");
            }
            else
                LogText($"Process StatusLine transaction {Id} Error. {SymbolName} Not Found");
        }

        /// <summary>
        /// Removes the id first, then unsubscribes from the server only when no status transaction
        /// remains for the symbol; unknown ids are ignored.
        /// </summary>
        public void UnadviseStatusLine(int Id)
        {
            if (m_Requests.IsContainsStatusReq(Id))
            {
                SStatusRequestData p = m_Requests.GetStatusReq(Id);
                string symbol = p.m_Symbol;
                bool closeConn = true;

                m_Requests.RemoveStatusReq(Id);

                if (m_Requests.IsContainsSymbolReq(symbol))
                {
                    SSymbolRequest sr = m_Requests.GetSymbolReq(symbol);
                    if (sr.SStatuses.Any())
                        closeConn = false;
                }

                if (closeConn)
                    Service.MarketData.UnSubscribeSL(new SymbolRequest(symbol), OnStatusLine);
                LogText($"Process StatusLine transaction {Id} Complete()");
            }
        }

        private void UpdateStatusLine(int Id, StatusLine data)
        {
            m_status_sink.StatusLine(Id, GetStatusLine(data));
        }

        /// <summary>
        /// Builds the array once and sends it to every status id of the symbol that is still
        /// registered; ids removed since the copy was taken are skipped.
        /// </summary>
        private void UpdateStatusLine(SSymbolRequest req, StatusLine data)
        {
            object[,] statusLine = GetStatusLine(data);
            int[] sreqs = new int[req.SStatuses.Length];
            req.SStatuses.CopyTo(sreqs, 0);

            foreach (int i in sreqs)
            {
                if (m_Requests.IsContainsStatusReq(i))
                {
                    m_status_sink.StatusLine(i, statusLine);
                }
            }
        }

        public void IsProvideAddingSymbols(out int pVal)
        {
            pVal = 1;
        }

        public void DoAddingSymbols(int Datafeed, object Portfolio)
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

        public string Name => m_Name;

        public string ShortName => m_ShortName;

        public string Description => m_Description;

        public string Version => m_Version;

        public string Vendor => m_Vendor;

        public int ConnectionsNumber => 1;

        /// <summary>
        /// maintained status for status line
        /// </summary>
        public int ProvideStatusLine
        {
            get
            {
                // Adds together the constants of the status line fields this supplier reports and
                // returns the total to the host.
                int t = 0;
                t += (int)Constants.FIELD_DATE;
                t += (int)Constants.FIELD_TIME;
                t += (int)Constants.FIELD_FIXED_ASK_SIZE;
                t += (int)Constants.FIELD_FIXED_ASK;
                t += (int)Constants.FIELD_ASK_SIZE;
                t += (int)Constants.FIELD_ASK;
                t += (int)Constants.FIELD_SESS_1_OPEN;
                t += (int)Constants.FIELD_SESS_1_HIGH;
                t += (int)Constants.FIELD_SESS_1_LOW;
                t += (int)Constants.FIELD_FIXED_PRICE;
                t += (int)Constants.FIELD_LAST;
                t += (int)Constants.FIELD_DAILY_VOLUME;
                t += (int)Constants.FIELD_CLOSE_YESTERDAY;
                t += (int)Constants.FIELD_LAST_SIZE;
                return t;
            }
        }

        public int IsAscDataFeed => 0;

       public string get_ConnectionName(int Index)
        {
            return "My Connection Name №" + Index;
        }

        #endregion

        #region private

        /// <summary>
        /// инофрмирует L1 о смене состояния подключения через event-callback
        /// является синхронным event-callback-ом
        /// </summary>
        /// <param name="Id">идентификатор транзакции запроса погрузки</param>
        /// <param name="Status">признак состояния подключения</param>
        private void UpdateStatus(int Id, ConnectionStatus Status)
        {
            // Sends the current UTC date as whole OLE Automation days and the time of day in whole
            // seconds, the same encoding as the status line.
            DateTime data = DateTime.UtcNow;
            m_sink.Status(Id, (int)Field.STATUS, (int)data.ToOADate(), (int)data.TimeOfDay.TotalSeconds, (int)Status);
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // The static flag skips a call while an earlier Elapsed call is still running, since
            // System.Timers.Timer can raise Elapsed on several pool threads at once.
            if (bInRTTimer)
                return;
            bInRTTimer = true;

            bInRTTimer = false;
        }

        #region Proces RealTime data

        /// <summary>
        /// Walks a copy of the symbol's realtime ids and rechecks each in the registry, because
        /// UnadviseTransaction, called inside the loop when a transaction ends, removes ids.
        /// </summary>
        private void UpdateRT(SSymbolRequest req, RTTick rtTick)
        {
            int[] sreqs = new int[req.SBars.Length];
            req.SBars.CopyTo(sreqs, 0);

            foreach (int i in sreqs)
            {
                if (m_Requests.IsContainsRTReq(i))
                {
                    UpdateRT(i, m_Requests.GetRTReq(i), req, rtTick);
                }
            }
        }

        /// <summary>
        /// Ticks stamped before the request's finish time are delivered; the first tick at or past
        /// it ends the transaction.
        /// </summary>
        private void UpdateRT(int Id, SBarRequestData req_params, SSymbolRequest data, RTTick rtTick)
        {
            if (null == m_sink2)
                return;

            if (rtTick.TimeStamp < req_params.m_finish)
            {
                // While the overall connection is not CONNECTED, ticks are dropped without ending
                // the transaction.
                if (m_conn_status != ConnectionStatus.CONNECTED)
                    return;
                // A tick that gets this far shows the feed is live, so a transaction still marked
                // otherwise is switched to CONNECTED before data is sent.
                if (req_params.m_status != ConnectionStatus.CONNECTED)
                    fire_connection_status(Id, ConnectionStatus.CONNECTED);

                // Only ticks whose field type maps to the transaction's field are sent, one tick
                // per data event followed by an UPDATE.
                if ((int)IxteTo.Utils.FromFieldType(rtTick.Data.Field) == req_params.m_Field)
                {
                    m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3, BarsPack.Bars2Bytes(new[] { rtTick.AsSTick(true) }));
                    m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_UPDATE, null);
                }
            }
            else
            {
                // Unsubscribes before sending COMPLETE; the server feed stays open if another
                // transaction still uses the same symbol and field.
                UnadviseTransaction(Id);
                m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE, null);
            }
        }

        #endregion

        #region Process Dom data

        /// <summary>
        /// Serialises DOM pushes among threads that call UpdateDom.
        /// </summary>
        private object syncDom = new object();

        /// <summary>
        /// Each DOM transaction gets its own array sized by its NumRows, so subscribers to one
        /// symbol with different depths each receive their own row count.
        /// </summary>
        private void UpdateDom(SSymbolRequest req, DOMData data)
        {
            int[] sreqs = new int[req.SDoms.Length];
            req.SDoms.CopyTo(sreqs, 0);

            foreach (int i in sreqs)
            {
                lock (syncDom)
                {
                    if (m_Requests.IsContainsDomReq(i))
                    {
                        SDOMRequestData data_ = m_Requests.GetDomReq(i);
                        SDOMRow[] dom = new SDOMRow[data_.m_Req.NumRows];
                        // When GetDom rejects the data, nothing is sent to that listener for this
                        // update.
                        if (GetDom(data, ref dom))
                            data_.m_pSink.UpdateDOM(i, dom);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without touching the rows when the data is empty or either side lacks a
        /// non-empty first level. Otherwise every row i gets the best ask and bid from level 0, the
        /// last trade when valid, and the ask and bid at level i when that level exists and is
        /// valid, each adding its flag. Example: 10 rows and 3 ask levels leave rows 3 to 9 without
        /// an ask price.
        /// </summary>
        private bool GetDom(DOMData data, ref SDOMRow[] DOMData)
        {
            if (data.IsEmpty
                || data.Asks == null || data.Bids == null
                || !data.Asks.Any() || !data.Bids.Any()
                || data.Asks.First().IsEmpty || data.Bids.First().IsEmpty)
                return false;

            for (int i = 0; i < DOMData.Length; i++)
            {
                DOMData[i].Id = i;
                DOMData[i].BestAsk = data.Asks.First().Price;
                DOMData[i].BestBid = data.Bids.First().Price;
                DOMData[i].MarketMaker = "";
                DOMData[i].Operation = EDOMOperation.DOMUpdate;
                DOMData[i].Flags = (int)(EDOMFlags.DOMF_MM | EDOMFlags.DOMF_BEST_ASK | EDOMFlags.DOMF_BEST_BID);

                if (!data.LastTrade.IsEmpty && data.LastTrade.IsValid)
                {
                    DOMData[i].Last = data.LastTrade.Price;
                    DOMData[i].Flags = DOMData[i].Flags | (int)EDOMFlags.DOMF_LAST;
                    // A size of zero or less is left out and its flag is not set; the same rule
                    // holds for ask and bid sizes below.
                    if (data.LastTrade.Volume > 0)
                    {
                        DOMData[i].LastSize = (float)data.LastTrade.Volume;
                        DOMData[i].Flags = DOMData[i].Flags | (int)EDOMFlags.DOMF_LAST_SIZE;
                    }
                }

                if (i < data.Asks.Length && !data.Asks[i].IsEmpty && data.Asks[i].IsValid)
                {
                    PricePoint ap = data.Asks[i];
                    DOMData[i].Ask = ap.Price;
                    DOMData[i].AskTime = data.TimeStamp;
                    DOMData[i].Flags = DOMData[i].Flags | (int)EDOMFlags.DOMF_ASK | (int)EDOMFlags.DOMF_ASK_TIME;

                    if (ap.Volume > 0)
                    {
                        DOMData[i].AskSize = (float)ap.Volume;
                        DOMData[i].Flags = DOMData[i].Flags | (int)EDOMFlags.DOMF_ASK_SIZE;
                    }
                }
                if (i < data.Bids.Length && !data.Bids[i].IsEmpty && data.Bids[i].IsValid)
                {
                    PricePoint bp = data.Bids[i];
                    DOMData[i].Bid = bp.Price;
                    DOMData[i].BidTime = data.TimeStamp;
                    DOMData[i].Flags = DOMData[i].Flags | (int)EDOMFlags.DOMF_BID | (int)EDOMFlags.DOMF_BID_TIME;
                    if (bp.Volume > 0)
                    {
                        DOMData[i].BidSize = (float)bp.Volume;
                        DOMData[i].Flags = DOMData[i].Flags | (int)EDOMFlags.DOMF_BID_SIZE;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Service On-Off

        /// <summary>
        /// The timer is created only if none exists, so repeated Advise calls keep a single timer.
        /// </summary>
        private void OnAdvise()
        {
            m_process_chnl.Start();
            StartTimerMonitor();
        }

        /// <summary>
        /// Realtime requests are cleared and the proxy disposed before the worker is stopped.
        /// </summary>
        private void OnUnadvise()
        {
            StopTimerMonitor();
            m_Requests.ClearRT();
            dispose_service();
            m_process_chnl.Stop(false);
        }

        protected void dispose_service()
        {
            // The field is cleared through the setter first, which unhooks the state handler, so
            // the proxy being disposed no longer calls into this object.
            var service = service_inner;
            service_inner = null;
            service?.Dispose();
        }

        private void StartTimerMonitor()
        {
            if (null == m_RTTimer)
            {
                // Raises Elapsed every 1000 ms on a thread-pool thread.
                m_RTTimer = new Timer();
                m_RTTimer.Elapsed += OnTimedEvent;
                m_RTTimer.Interval = 1000;
                m_RTTimer.Enabled = true;

            }
        }

        private void StopTimerMonitor()
        {
            if (m_RTTimer != null)
            {
                m_RTTimer.Elapsed -= OnTimedEvent;
                m_RTTimer = null;
            }
        }

        #endregion Service On-Off

        /// <summary>
        /// Win32 call used by ShowProperties to find a window that will own the dialog; it returns
        /// zero when there is no foreground window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        #endregion

        #region History

        public void AdviseHistory(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string Description,
            int Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, string ExchangeName, int StartDate,
            int StartTime, int FinishDate, int FinishTime, string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
        {
            // An unknown symbol is logged and completed at once, so the host does not wait for a
            // reply.
            if (m_Symbols.IsContainsSymbol(SymbolName))
            {
                SymbolTradeInfo tinfo = m_Symbols.GetTradeInfo(SymbolName);
                // The host's Julian date and time pairs become DateTime values that define the
                // range and are stored with the request.
                DateTime dtStart = Utils.JulianDate2DateTime(StartDate, StartTime);
                DateTime dtFinish = Utils.JulianDate2DateTime(FinishDate, FinishTime);

                // Registered before LoadData, so a reply that arrives at once still finds the
                // request in OnHistoryTransaction.
                m_Requests.AddHTReq(Id, SymbolName, _Field, _Resolution, dtStart, dtFinish);

                LogText(string.Format("Process history transaction {0} [{1}, {2}] {3} {4} for {5}",
                    Id, dtStart, dtFinish, ResolutionSize, (Resolution)_Resolution, tinfo));

                // The reply comes back to OnHistoryTransaction tagged with the same id.
                Service.MarketData.LoadData(new HDataRequest(SymbolName, IxteTo.Utils.FromField((Field)_Field), (Resolution)_Resolution, dtStart, dtFinish, Id), OnHistoryTransaction);
            }
            else
            {
                LogText(string.Format("Process history transaction {0} Error. {1} Not Found", Id, SymbolName));
                if (m_sink2 != null)
                    m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE, null);
            }
        }

        public void AdviseRealtime(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string Description, int Category,
            int ResolutionSize, int _Resolution, int _Field, int Exchange, string ExchangeName, int FinishDate, int FinishTime,
            string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
        {
            // Unlike history, an unknown symbol here is only logged and no COMPLETE event is sent.
            if (m_Symbols.IsContainsSymbol(SymbolName))
            {
                SymbolTradeInfo tinfo = m_Symbols.GetTradeInfo(SymbolName);
                LogText(string.Format("Process realtime transaction {0} for {1}", Id, tinfo));
                // Realtime requests have no real start; only the finish time matters, and UpdateRT
                // ends the transaction at the first tick past it.
                DateTime dtStart = Utils.JulianDate2DateTime(0, 0);
                DateTime dtFinish = Utils.JulianDate2DateTime(FinishDate, FinishTime);
                bool openNewConn = true;

                // Checked before AddRTReq so the new id is not counted: the server is subscribed
                // only when no other realtime transaction on this symbol uses the same field.
                if (m_Requests.IsContainsSymbolReq(SymbolName))
                {
                    SSymbolRequest sr = m_Requests.GetSymbolReq(SymbolName);
                    int[] sreqs = sr.SBars.ToArray();

                    if (sreqs.Any())
                    {
                        foreach (int i in sreqs)
                        {
                            if (m_Requests.IsContainsRTReq(i) && m_Requests.GetRTReq(i).m_Field == _Field)
                            {
                                openNewConn = false;
                                break;
                            }
                        }
                    }
                }
                m_Requests.AddRTReq(Id, SymbolName, _Field, dtStart, dtFinish);

                if (openNewConn)
                    Service.MarketData.SubscribeToRT(new RTSymbolRequest(SymbolName, IxteTo.Utils.FromField((Field)_Field)), OnRealTime);
            }
            else
                LogText(string.Format("Process realtime transaction {0} Error. {1} Not Found", Id, SymbolName));
        }

        public void GetProperty(tagSupplierProperties Property, out object Value)
        {
            if (Property == tagSupplierProperties.TS_SUPPLIER_PROPERTY_SUPPORT_TICK_TREND)
                Value = false;
            else
                Value = false;
        }

        #endregion

        #region SymbolList

        /// <summary>
        /// Replaces the symbol list listener, releasing the previous one.
        /// </summary>
        public void AdviseSymbolList(object pSink)
        {
            Utils.ReleaseComRef(ref m_sym_list_sink);
            m_sym_list_sink = (ItsSymbolListSupplierListener)pSink;
        }

        public void UnadviseSymbolList()
        {
            // Also runs the full teardown used by Unadvise: timer, realtime requests, proxy and
            // worker.
            OnUnadvise();
            Utils.ReleaseComRef(ref m_log_writer);
            Utils.ReleaseComRef(ref m_sym_list_sink);
        }

        public void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues)
        {
            // Fields and FieldValues are parallel string arrays, and each wanted value is found by
            // the index of its name; all three names must be present, since a missing name gives
            // index -1 and GetValue throws.
            string[] fields = (string[])Fields;
            string[] fvalues = (string[])FieldValues;

            string symbol = (string)fvalues.GetValue(Array.IndexOf(fields, SL_SYMBOL));
            string exchange = (string)fvalues.GetValue(Array.IndexOf(fields, SL_EXCHANGE));
            SymbolCategory category = IxteTo.DataFeeds.SymbolCategory2String.FromString((string)fvalues.GetValue(Array.IndexOf(fields, SL_CATEGORY)));
            if (SL_EMPTYVALUE == exchange)
                exchange = SupplierSymbols.GetExchangeName();

            // Matching symbols are packed and sent as data; when nothing matches, status -1 with a
            // short text is reported instead.
            SymbolInfo[] answerSI = m_Symbols.Find(symbol, exchange, category);

            if (answerSI.Length != 0)
                m_sym_list_sink.DataChanged(Id, SymbolInfoPack.SymbolInfo2Bytes(answerSI));
            else
                m_sym_list_sink.StatusChanged(Id, -1, "No Symbols");
        }

        public void UnadviseSymbolListTransaction(int Id)
        {
        }

        public void IsAllSymbolsLookupSupported(string Category)
        {
        }

        public void IsFilterFieldSupported(string Category, string Field)
        {
        }

        public void IsFilterSupported(string Category, object Fields)
        {
        }

        public void IsMaskLookupSupported(string Category)
        {
        }

        public void IsShortSymbolNames(string Category)
        {
        }

        public void IsSymbolCategorySupported(string Category)
        {
        }
        #endregion

        #region DOM
        /// <summary>
        /// DOM feeds are shared per symbol: the server is subscribed only for the first DOM
        /// transaction, using that request's row count, and the check runs before AddDomReq, which
        /// stores the caller's own sink for UpdateDom.
        /// </summary>
        public void SubscribeDOM(object pSink, SDOMRequest DOMRequest)
        {
            if (m_Symbols.IsContainsSymbol(DOMRequest.SymbolName))
            {
                bool openNewConn = true;
                if (m_Requests.IsContainsSymbolReq(DOMRequest.SymbolName))
                {
                    SSymbolRequest sr = m_Requests.GetSymbolReq(DOMRequest.SymbolName);
                    if (sr.SDoms.Any())
                        openNewConn = false;
                }
                m_Requests.AddDomReq(pSink, DOMRequest);

                if (openNewConn)
                    Service.MarketData.SubscribeDOM(new DOMSymbolRequest(DOMRequest.SymbolName, DOMRequest.NumRows), OnDom);

                SymbolTradeInfo tinfo = m_Symbols.GetTradeInfo(DOMRequest.SymbolName);
                LogText(string.Format("Process DOM transaction {0} for {1}", DOMRequest.TransactionId, tinfo));
            }
            else
                LogText(string.Format("Process DOM transaction {0} Error. {1} Not Found", DOMRequest.TransactionId, DOMRequest.SymbolName));
        }

        /// <summary>
        /// Removes the transaction first, then unsubscribes the symbol's DOM feed only when no DOM
        /// transaction remains; unknown ids are ignored.
        /// </summary>
        public void UnsubscribeDOM(int TransactionId)
        {
            if (m_Requests.IsContainsDomReq(TransactionId))
            {
                SDOMRequestData rd = m_Requests.GetDomReq(TransactionId);
                string symbol = rd.m_Req.SymbolName;

                m_Requests.RemoveDomReq(TransactionId);

                bool closeConn = true;
                if (m_Requests.IsContainsSymbolReq(symbol))
                {
                    SSymbolRequest sr = m_Requests.GetSymbolReq(symbol);
                    if (sr.SDoms.Any())
                        closeConn = false;
                }

                if (closeConn)
                    Service.MarketData.UnSubscribeDOM(new DOMSymbolRequest(symbol, 0), OnDom);

                LogText(string.Format("Process DOM transaction {0} Complete()", TransactionId));
            }
        }

        #endregion

    }
}
