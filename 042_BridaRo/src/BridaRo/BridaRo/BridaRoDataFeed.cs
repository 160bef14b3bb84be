/*
 * Implements a COM-visible data feed for a host charting application. It turns the host's history,
 * real-time tick, status-line, depth-of-market and symbol-search requests into request objects on
 * an input queue, and forwards them over a duplex WCF named-pipe client to a local service. Advise
 * builds the client and starts four background threads. A connection-control loop drives
 * m_connectionState and reports status to the connections sink, and an input loop sends queued
 * requests only while connected. An output loop turns history, status-line, search and DOM
 * callbacks from the output queue into sink calls, and a real-time loop drains ticks that m_data
 * has batched. m_rt_requests maps a symbol hash string to the live real-time and status-line
 * requests for it, and is read and changed under a lock on itself. Unadvise unregisters the
 * client, stops the threads with bThreadActive and null queue items, then releases the server
 * proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;
using BridaRoDataFeedInterop;
using CynoDor.BridaRoServiceRef;
using System.Net;
using BugSlayerClientNET;
using System.Windows.Forms;

namespace CynoDor
{
    /// <summary>
    /// These attributes register the class for COM under this ProgId, with an AutoDual class
    /// interface and ItsSupplier as the event source. CallbackBehavior with
    /// UseSynchronizationContext = false makes WCF dispatch the duplex callbacks (OnRealTime,
    /// OnHistoryBars and the rest) on pool threads rather than on a UI thread.
    /// MaxItemsInObjectGraph raises how large a deserialized callback payload may be.
    /// </summary>
    [ProgId("CynoDor.BridaRoDataFeed")]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(BridaRoDataFeedInterop.ItsSupplier))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [CallbackBehavior(UseSynchronizationContext = false, MaxItemsInObjectGraph = 1048576)]
    [Guid("6e2c73ec-1b57-4c4a-a3e2-b900002edd97")]
    public sealed class BridaRoDataFeed : ItsSupplier, ItsSupplierDOM, IBridaRoServiceCallback
    {
        private const string m_Name = "BridaRo";
        private const string m_ShortName = "WB";
        private const string m_Description = "Website: www.bridaro.example\r\nConnection guide: http://www.vendor.example/trading-software/index.php/BridaRo";
        private const string m_Version = "1.0.0.1";
        private const string m_Vendor = "Example Vendor";
        /// <summary>
        /// Non-null only while DoAddingSymbols shows the dialog; output_loop checks it before
        /// routing search results, so results that arrive after the dialog closes are dropped.
        /// </summary>
        private BridaRoAddSymbols m_add_symbols_dlg = null;

        #region COM

        /// <summary>
        /// Reports 1 so the host offers the add-symbols command that leads to DoAddingSymbols.
        /// </summary>
        public void IsProvideAddingSymbols(out int pVal)
        {
            pVal = 1;
        }

        /// <summary>
        /// Shows the add-symbols dialog modally and blocks until it closes. The dialog gets
        /// delegates to search_symbols, advise_async and unadvise_async, so it can search and bring
        /// the service connection up or down by itself. While it is open, m_maybeOwnerWnd points at
        /// it, so a settings dialog opened by ShowProperties gets it as owner.
        /// </summary>
        public void DoAddingSymbols(int Datafeed, object Portfolio)
        {
            // The cast runs before the try block, so a Portfolio that is not an IqmAddingSymbol
            // throws straight to the caller and the finally block does not run.
            IqmAddingSymbol iqmAddingSymbol = (IqmAddingSymbol)Portfolio;
            try
            {
                m_add_symbols_dlg = new BridaRoAddSymbols(Datafeed, iqmAddingSymbol, new search_symbols(this.search_symbols), new action(this.advise_async), new action(this.unadvise_async));
                m_maybeOwnerWnd = m_add_symbols_dlg;
                m_add_symbols_dlg.ShowDialog();
                m_maybeOwnerWnd = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs whether or not the dialog threw: the dialog unadvises, the field is cleared
                // so output_loop stops forwarding search results, and the portfolio's COM
                // reference is released.
                m_add_symbols_dlg.Unadvise();
                m_add_symbols_dlg = null;
                Utils.ReleaseComRef(ref iqmAddingSymbol);
            }
        }

        /// <summary>
        /// Sets StartConnection so connect_control_loop starts connecting, then queues the search.
        /// input_loop sends it once connected, and the reply comes back through OnSymbolSearch and
        /// output_loop to the dialog.
        /// </summary>
        private void search_symbols(string pattern)
        {
            NeedStartConnect();
            m_inputQueue.Enqueue(new SearchRequest(pattern));
        }
         
        /// <summary>
        /// advise_async and unadvise_async run advise_impl and unadvise_impl through BeginInvoke on
        /// a thread-pool thread, so the dialog's UI thread does not wait while the named-pipe
        /// client is built or torn down.
        /// </summary>
        private delegate void async_task();
        private void advise_async()
        {
            async_task task = new async_task(advise_impl);
            task.BeginInvoke(null, null);
        }

        private void unadvise_async()
        {
            async_task task = new async_task(unadvise_impl);
            task.BeginInvoke(null, null);
        }


        /// <summary>
        /// The listener is stored under the transaction id before queuing, because output_loop
        /// looks it up by that id for every DOMDataEx. A duplicate id makes Dictionary.Add throw,
        /// and then nothing is queued. input_loop sends requests with a non-empty DomRequest to
        /// DOMSubscribe rather than DataSubscribe.
        /// </summary>
        public void SubscribeDOM(object pSink, SDOMRequest DOMRequest)
        {
            NeedStartConnect();
            m_DOM_listeners.Add(DOMRequest.TransactionId, (ItsDOMListener)pSink);
            RealTimeRequest rt = new RealTimeRequest(DOMRequest.TransactionId,
                DOMRequest.SymbolName,
                DOMRequest.Description,
                (SymbolCategory)DOMRequest.Category,
                DOMRequest.ExchangeName,
                "DOM");
            m_inputQueue.Enqueue(rt);
        }

        /// <summary>
        /// Only the id and the DOM marker matter here: input_loop takes the DOM branch and calls
        /// DOMUnsubscribe(req.Id) without using the empty symbol fields. The listener is removed at
        /// once, so a DOM update for this id still in the output queue fails its dictionary lookup
        /// in output_loop and is dropped by that loop's catch.
        /// </summary>
        public void UnsubscribeDOM(int TransactionId)
        {
            RealTimeRequest rt = new RealTimeRequest(TransactionId,
                "",
                "",
                (SymbolCategory)0,
                "",
                "DOM");
            rt.bAdvise = false;
            m_inputQueue.Enqueue(rt);
            m_DOM_listeners.Remove(TransactionId);
        } 

        /// <summary>
        /// Number of price levels output_loop copies from each DOM update. Levels must hold at
        /// least this many entries; otherwise the index throws and the whole update is dropped.
        /// </summary>
        private static int BridaRoDOMDepth = 5;
        /// <summary>
        /// Fills one row as an update and sets a changed-flag only for each value that is positive,
        /// so zero or negative prices and sizes are left out. Only level 0 also sets the best
        /// bid/ask flags and values. Example: Ask 1.2, Bid 0, AskSize 3 at idx 0 gives
        /// AskChanged|BestAskChanged|AskSizeChanged, with Bid and BestBid left untouched.
        /// </summary>
        private void DOMLevel_2_SDOMRow(ref SDOMRow row, DOMLevel dom_lvl, int idx)
        {
            row.Id = idx;
            row.MarketMaker = "";
            row.Operation = EDOMOperation.E_DOMUpdate;
            row.bDepthL2 = 0;// is ECN Level II (1) or simple price aggregation (0) 
            row.Flags = 0;// see E_DOM_Flags
            if (dom_lvl.Ask > 0)
            {
                row.Flags |= (int)E_DOM_Flags.EDOM_AskChanged;
                row.Ask = dom_lvl.Ask;
                if (idx == 0)
                {
                    row.Flags |= (int)E_DOM_Flags.EDOM_BestAskChanged;
                    row.BestAsk = dom_lvl.Ask;
                }
            }
            if (dom_lvl.Bid > 0)
            {
                row.Flags |= (int)E_DOM_Flags.EDOM_BidChanged;
                row.Bid = dom_lvl.Bid;
                if (idx == 0)
                {
                    row.Flags |= (int)E_DOM_Flags.EDOM_BestBidChanged;
                    row.BestBid = dom_lvl.Bid;
                }
            }
            if (dom_lvl.AskSize > 0)
            {
                row.Flags |= (int)E_DOM_Flags.EDOM_AskSizeChanged;
                row.AskSize = dom_lvl.AskSize;
            }
            if (dom_lvl.BidSize > 0)
            {
                row.Flags |= (int)E_DOM_Flags.EDOM_BidSizeChanged;
                row.BidSize = dom_lvl.BidSize;
            }
        }

        /// <summary>
        /// Opens the settings dialog modally. CheckForeWnd supplies the add-symbols dialog as owner
        /// while it is open, and null otherwise. try_connect also calls this, from the connection
        /// thread, when the connection settings cannot be read.
        /// </summary>
        public void ShowProperties(int datafeed)
        {
            BridaRoSettings dlg = new BridaRoSettings();
            dlg.ShowDialog(CheckForeWnd());
        }

        IWin32Window m_maybeOwnerWnd = null;

        private IWin32Window CheckForeWnd()
        {
            return m_maybeOwnerWnd;
        }

        /// <summary>
        /// Releases any previous sink before storing the new one, so at most one connections
        /// listener is held; OnFeedStatus reports to it.
        /// </summary>
        public void AdviseConnectionsStatus(int datafeed, object pSink)
        {
            Utils.ReleaseComRef(ref m_conn_status_sink);
            m_conn_status_sink = (ItsConnectionsListener)pSink;
        }

        /// <summary>
        /// pSink is not consulted; whatever sink is currently held is released.
        /// </summary>
        public void UnadviseConnectionsStatus(int datafeed, object pSink)
        {
            Utils.ReleaseComRef(ref m_conn_status_sink);
            m_conn_status_sink = null;
        }

        /// <summary>
        /// Answers whether a mode, resolution and size combination is served, defaulting to False.
        /// In real-time mode only ticks qualify. Ticks, hours and days are served only at size 1,
        /// and minutes at 1, 3, 5, 15 and 30, matching GetResolutionSizes. Example: minute size 15
        /// gives True, minute size 4 gives False, hour size 2 gives False. symbol, category and
        /// field play no part.
        /// </summary>
        public void IsProvide(int mode, int symbol, int category, int resolutionSize, int resolution, int field, out int pVal)
        {
            pVal = (int)Utils.FalseOrTrue.False;
            if (Utils.IsRTMode(mode) && resolution != (int)Resolution.Resolution_Tick) return;

            switch ((Resolution)resolution)
            {
                case Resolution.Resolution_Unknown:
                    return;
                case Resolution.Resolution_Tick:
                    {
                        pVal = (resolutionSize == 1) ? (int)Utils.FalseOrTrue.True : (int)Utils.FalseOrTrue.False;
                        return;
                    }
                case Resolution.Resolution_Min:
                    switch (resolutionSize)
                    {
                        case 2:
                        case 4:
                            {
                                return;
                            }
                        case 1:
                        case 3:
                        case 5:
                        case 15:
                        case 30:
                            {
                                pVal = (int)Utils.FalseOrTrue.True;
                                return;
                            }
                        default:
                            {
                                return;
                            }
                    }
                case Resolution.Resolution_Hour:
                case Resolution.Resolution_Day:
                    {
                        pVal = (resolutionSize == 1) ? (int)Utils.FalseOrTrue.True : (int)Utils.FalseOrTrue.False;
                        return;
                    }
                default:
                    return;
            }
        }

        /// <summary>
        /// Synchronous counterpart of advise_async. It takes the new listener after releasing the
        /// old one, then builds the client and starts the worker threads on the calling thread.
        /// </summary>
        public void Advise(object pSink)
        {
            Utils.ReleaseComRef(ref m_sink);
            m_sink = (ItsSupplierListener)pSink;
            advise_impl();
        }

        /// <summary>
        /// The client and threads are torn down before m_sink is released, so the loops that call
        /// m_sink have been joined by then.
        /// </summary>
        public void Unadvise()
        {
            unadvise_impl();

            Utils.ReleaseComRef(ref m_sink);
            release_COM();
        }

        /// <summary>
        /// Converts the Julian start and finish to DateTime and lets Utils.IsHistoryRequest choose
        /// between a history request and a real-time subscription. Ids of daily history requests go
        /// into m_daily_requests, so output_loop sends their bars as SBarEx instead of SBar.
        /// Real-time requests keep dt2 as To, and output_loop_ex completes the transaction once the
        /// current UTC time reaches it.
        /// </summary>
        public void AdviseTransaction(int id, int datafeed, int symbol, string symbolName, string description, int category, int resolutionSize, int resolution, int field, int exchange, string exchangeName, int startDate, int startTime, int finishDate, int finishTime, string sessions, string sessionsTimeZoneInformation, string exchangeTimeZoneInformation)
        {
            NeedStartConnect();
            DateTime dt1 = Utils.JulianDate2DateTime(startDate, startTime);
            DateTime dt2 = Utils.JulianDate2DateTime(finishDate, finishTime);
            if (Utils.IsHistoryRequest(dt1, dt2))
            {
                Trace.TraceInformation("Advise history: {0}({1}). Id = {2}", symbolName, exchangeName, id);
                HistoryRequest hr = new HistoryRequest(id, symbolName, description, (SymbolCategory)category, exchangeName, dt1, dt2,
                    (Resolution)resolution, resolutionSize, sessions, sessionsTimeZoneInformation);
                if (hr.Resolution == Resolution.Resolution_Day) m_daily_requests.Add(id);
                m_inputQueue.Enqueue(hr);
            }
            else
            {
                Trace.TraceInformation("Advise realtime: {0}({1}). Id = {2}", symbolName, exchangeName, id);
                RealTimeRequest rt = new RealTimeRequest(id, symbolName, description, (SymbolCategory)category, exchangeName, (Field)field,
                    dt1, dt2);
                rt.bAdvise = true;
                m_inputQueue.Enqueue(rt);
            }
        }

        /// <summary>
        /// Shares unadvise_real_time with UnadviseStatusLine; both look up the live request in
        /// m_rt_requests by id. History ids are never stored there, so unadvising a history
        /// transaction queues nothing.
        /// </summary>
        public void UnadviseTransaction(int id)
        {
            unadvise_real_time(id);
        }

        /// <summary>
        /// Real-time mode offers ticks only; otherwise the four resolutions whose sizes
        /// GetResolutionSizes lists.
        /// </summary>
        public void GetResolutions(int mode, int datafeed, int symbol, string symbolName, string description, int category, int exchange, string exchangeName, out object answer)
        {
            if (Utils.IsRTMode(mode))
            {
                answer = new uint[] { (uint)Resolution.Resolution_Tick }; /** TICK only **/
                return;
            }

            answer = new uint[]{ (uint)Resolution.Resolution_Tick, //1,
				            (uint)Resolution.Resolution_Min, //2,
				            (uint)Resolution.Resolution_Hour, //3, //is always 1
				            (uint)Resolution.Resolution_Day }; //4 // is always 1
        }

        /// <summary>
        /// answer comes back in different shapes: a boxed int 1 for real-time mode and for hours, a
        /// uint array for minutes and days, and null for Resolution_Unknown and for any resolution
        /// not listed, Resolution_Tick outside real-time mode included.
        /// </summary>
        public void GetResolutionSizes(int mode, int datafeed, int symbol, string symbolName, string description, int category, int resolution, int exchange, string exchangeName, out object answer)
        {
            answer = null;
            if (Utils.IsRTMode(mode))
            {
                answer = 1; //TICK is always 1
                return;
            }

            Resolution resol = (Resolution)resolution;
            switch (resol)
            {
                case Resolution.Resolution_Unknown:
                    return;
                case Resolution.Resolution_Min:
                    answer = new uint[] { 1, 3, 5, 15, 30 };
                    return;
                case Resolution.Resolution_Hour:
                    answer = 1; //is always 1
                    return;
                case Resolution.Resolution_Day:
                    answer = new uint[] { 1 }; // is always1
                    return;
            }
        }

        /// <summary>
        /// The same three fields are offered whatever the mode or symbol. OnRealTime tags each tick
        /// with a field, and output_loop_ex matches it against each request's Field.
        /// </summary>
        public void GetFields(int mode, int datafeed, int symbol, string symbolName, string description, int category, int resolutionSize, int resolution, int exchange, string exchangeName, out object answer)
        {
            answer = new uint[] { (uint)Field.EField_Ask,
            (uint)Field.EField_Bid, (uint)Field.EField_Last }; //priorities 202, 200, 201
        }

        /// <summary>
        /// Queued as a real-time request with bStatusLine set and a zero-length window at the
        /// current UTC time. It shares m_rt_requests with tick subscriptions, and output_loop and
        /// output_loop_ex pick it out by bStatusLine to send StatusLine instead of DataChanged.
        /// </summary>
        public void AdviseStatusLine(int id, int datafeed, int symbol, string symbolName, string description, int category, int resolutionSize, int resolution, int field, int exchange, string exchangeName, string sessions, string sessionsTimeZoneInformation)
        {
            NeedStartConnect();

            RealTimeRequest rt = new RealTimeRequest(id, symbolName, description, (SymbolCategory)category, exchangeName, (Field)field,
                DateTime.UtcNow, DateTime.UtcNow);
            rt.bStatusLine = true;
            m_inputQueue.Enqueue(rt);
        }

        public void UnadviseStatusLine(int id)
        {
            unadvise_real_time(id);
        }

        public int CanSaveToStorage()
        {
            return (int)Utils.FalseOrTrue.True;
        }

        public int CanReadFromStorage()
        {
            return (int)Utils.FalseOrTrue.True;
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public string ShortName
        {
            get
            {
                return m_ShortName;
            }
        }

        public string Description
        {
            get
            {
                return m_Description;
            }
        }

        /// <summary>
        /// Reports the version of the executing assembly, not the m_Version constant.
        /// </summary>
        public string Version
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string Vendor
        {
            get
            {
                return m_Vendor;
            }
        }

        public int ConnectionsNumber
        {
            get
            {
                return 1;
            }
        }

        public int ProvideStatusLine
        {
            get
            {
                return (int)Utils.FalseOrTrue.False;
            }
        }

        public int IsAscDataFeed
        {
            get
            {
                return (int)Utils.FalseOrTrue.False;
            }
        }

        /// <summary>
        /// The index is only appended to the label, so any value is accepted.
        /// </summary>
        public string get_ConnectionName(int Index)
        {
            return "BridaRo connection " + Index.ToString();
        }

        #endregion

        #region Privates

        /// <summary>
        /// Host listener for history data, ticks, status lines and Update/Status/Complete notices.
        /// It is called from the input, output and real-time threads, not from the thread that
        /// advised it.
        /// </summary>
        private ItsSupplierListener m_sink = null;
        private ItsConnectionsListener m_conn_status_sink = null;
        /// <summary>
        /// Id sent by construct_client to Register; destroy_client sends it back to UnRegister.
        /// </summary>
        private string m_client_id;
        /// <summary>
        /// Duplex named-pipe client used by try_connect and input_loop; destroy_client sets it to
        /// null.
        /// </summary>
        private IBridaRoService m_client;
        /// <summary>
        /// Server host proxy. advise_server_proxy creates and advises it once; unadvise_impl
        /// unadvises and releases it.
        /// </summary>
        private IBridaRoProxy m_proxy;

        /// <summary>
        /// FinalReleaseComObject drops every reference the runtime wrapper holds on each sink, so
        /// that wrapper can take no further calls afterwards.
        /// </summary>
        private void release_COM()
        {
            if (!Object.ReferenceEquals(null, m_sink))
                Marshal.FinalReleaseComObject(m_sink);
            if (!Object.ReferenceEquals(null, m_conn_status_sink))
                Marshal.FinalReleaseComObject(m_conn_status_sink);
        }
        
        /// <summary>
        /// Builds a Transport-secured named-pipe endpoint to the local service and lets
        /// WCFConfiguration adjust the binding and endpoint. It then opens a duplex client with
        /// this object as the callback instance. The client id is "DataFeed" followed by the
        /// current DateTime tick count. Register must succeed before the id is returned; an
        /// exception goes up to advise_impl.
        /// </summary>
        private string construct_client(ref IBridaRoService client)
        {
            NetNamedPipeBinding pipe_binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            System.ServiceModel.Description.ContractDescription service_contract = new System.ServiceModel.Description.ContractDescription
                ("IBridaRoService");
            System.ServiceModel.Description.ServiceEndpoint service_point = new System.ServiceModel.Description.ServiceEndpoint
                (service_contract, pipe_binding, new EndpointAddress("net.pipe://localhost/BridaRoServiceLib/BridaRoService"));

            WCFConfiguration.ClientConfig(ref pipe_binding, ref service_point);

            InstanceContext ctx_scope = new InstanceContext(this);
            client = new DatafeedServiceClient(ctx_scope, pipe_binding, service_point.Address);
            string my_client_id = "DataFeed" + DateTime.Now.Ticks.ToString();
            client.Register(my_client_id);
            return my_client_id;
        }
 
        /// <summary>
        /// An UnRegister failure is only traced, and client is set to null in every case, so
        /// unadvise_impl goes on to shut_down even when the pipe is already gone.
        /// </summary>
        private void destroy_client(string client_id, ref IBridaRoService client)
        {
            try
            {
                if (client != null)
                    client.UnRegister(client_id);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Exception on destroy of client: " + ex.Message);
            }
            client = null;
        }

        /// <summary>
        /// Static, so one lock object is shared by every instance of the feed in the process;
        /// unadvise_impl holds it while unadvising and releasing m_proxy.
        /// </summary>
        private static object m_proxy_locker = new object();
        /// <summary>
        /// Creates and advises the server host proxy only when none exists, so a repeated
        /// advise_impl reuses the same proxy. CheckHttpRegistered runs before the host is created.
        /// </summary>
        private void advise_server_proxy()
        {
            if (m_proxy == null)
            {
                HttpNamespaceManger.Utils.CheckHttpRegistered();
                m_proxy = ServerHostActivator.Create(new Guid("5b095cd4-13c6-43cf-8464-ec0b7992a23a"));
                m_proxy.Advise();
            }
        }

        /// <summary>
        /// Finds the first request with this id across all symbol lists under the lock. It then
        /// marks that request as an unadvise and queues the very object stored in the list, so
        /// input_loop's Remove(req) finds this entry. An id that is not found queues nothing, and
        /// exceptions are swallowed.
        /// </summary>
        private void unadvise_real_time(int id)
        {
            try
            {
                RealTimeRequest reqCancel = null;
                lock (m_rt_requests)
                foreach (KeyValuePair<string, List<RealTimeRequest>> p in m_rt_requests)
                {
                    foreach (RealTimeRequest r in p.Value)
                    {
                        if (r.Id == id)
                        {
                            reqCancel = r;
                            break;
                        }
                    }
                    if (reqCancel != null)
                        break;
                }
                if (reqCancel != null)
                {
                    reqCancel.bAdvise = false;
                    m_inputQueue.Enqueue(reqCancel);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Steps run in order. BSClient is activated only on the first call, guarded by
        /// m_bs_active. The settings decide price logging, the server proxy is created and advised
        /// before the named-pipe client is built, and the threads start only after m_client is set,
        /// because try_connect and input_loop call into it. An exception before start_threads
        /// raises a Trace assertion and leaves the threads unstarted.
        /// </summary>
        private void advise_impl()
        {
            try
            {
                if (!m_bs_active)
                {
                    m_bs_active = true;
                    BSClient.Activate();
                }
                Trace.TraceInformation("AdviseImpl");
                need_log_prices();
                advise_server_proxy();
                m_client_id = construct_client(ref m_client);
                start_threads();
                Trace.TraceInformation("AdviseImpl finished, client = {0}", m_client_id);
            }
            catch (Exception ex)
            {
                Trace.Assert(false, "Exception on advise of datafeed: " + ex.Message);
            }
        }

        private bool m_bs_active = false;
        private bool m_log_prices = false;
        /// <summary>
        /// Unregisters the client first, then shut_down joins the worker threads, and only then is
        /// the proxy released under m_proxy_locker. The Monitor.Enter(ref lockTaken) form makes
        /// sure Exit runs only if the lock was really taken.
        /// </summary>
        private void unadvise_impl()
        {
            try
            {
                Trace.TraceInformation("UnAdviseImpl. Client = {0}", m_client_id);
                destroy_client(m_client_id, ref m_client);
                shut_down();

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(m_proxy_locker, ref lockTaken);
                    if (m_proxy != null)
                    {
                        m_proxy.Unadvise();
                        Utils.ReleaseComRef(ref m_proxy);
                        m_proxy = null;
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(m_proxy_locker);
                }
            }
            catch (Exception ex)
            {
                Trace.Assert(false, "Exception on unadvise of datafeed: " + ex.Message);
            }
        }

        /// <summary>
        /// Price logging is on only when the setting reads "yes" in any letter case. A failed read
        /// sets it false, and an exception leaves it as it was.
        /// </summary>
        private void need_log_prices()
        {
            try
            {
                string[] res = null;
                bool read_ok = Utils.ReadSettings(new string[] { Utils.PropName_LogBrokerPrices }, ref res);
                m_log_prices = read_ok ? res[0].ToLower() == "yes" : false;

            }
            catch (Exception ex)
            {
            }
        }

        #region IBridaRoClientCallback Members

        /// <summary>
        /// Messages addressed to everyone are ignored. "CL" logs the lost-connection text and
        /// reports TCP status, and since it does not return, the raw "CL" is logged as well. "CR"
        /// reports connected and returns. Anything else is logged as is. This runs on a WCF
        /// callback thread, so OnFeedStatus reaches the connections sink from there.
        /// </summary>
        public void BridaRoInfo(int code, int addressee, string message)
        {
            if (addressee == (int)clientMsgCode.msgForAll)
                return;
            if (message == "CL")
            {
                m_logger.LogText(Resource.ConnectionLost);
                OnFeedStatus(ConnectionStatus.ConnStatTCP);
            }
            if (message == "CR")
            {
                m_logger.LogText(Resource.ConnectionRestored);
                OnFeedStatus(ConnectionStatus.ConnStatConnected);
                return;
            }
            m_logger.LogText(message);
        }

        #endregion

        #region IBridaRoDataFeedCallback Members
        /// <summary>
        /// The service pushes its state here. connect_control_loop and input_loop read the volatile
        /// field, so esConnected both stops the connect attempts and lets input_loop start sending
        /// queued requests.
        /// </summary>
        public void OnConnectionState(int state)
        {
            m_connectionState = (EConnectionStates)state;
        }

        /// <summary>
        /// Trading callbacks required by the callback contract; this feed ignores them, as it does
        /// OnBalance and the position callbacks below.
        /// </summary>
        public void OnOrderState(string account, string symbol, int id, int q, int qFilled, int type,
            double limitPrice, double stopPrice, double executionPrice, int state)
        {
        }

        /// <summary>
        /// Ticks with a negative field are dropped. Each tick is stamped with the UTC time it was
        /// received here, not a time from the service, and buffered in m_data by symbol hash and
        /// field. output_loop_ex drains that buffer on its own cycle; the output queue is not used
        /// for ticks.
        /// </summary>
        public void OnRealTime(RTTick tick)
        {
            if (tick.Field < 0) return;

            if (m_log_prices)
                Trace.TraceInformation("!!! BridaRo !!! {0} price for {1} = {2}.", ((Field)tick.Field).ToString(), tick.SymbolHash, tick.Price);

            STick s = new STick();
            s.Price = tick.Price;
            s.Volume = tick.Volume;
            Utils.DateTime2JulianDate(DateTime.UtcNow, out s.Date, out s.Time);
            s.Status = 11;

            m_data.OnRT(tick.SymbolHash, new RTData(s, (Field)tick.Field));
        }

        /// <summary>
        /// From here on the callbacks only queue their data and leave every sink call to
        /// output_loop, which handles the items in the order they were queued.
        /// </summary>
        public void OnStatusLine(SLData data)
        {
            m_outputQueue.Enqueue(data);
        }

        /// <summary>
        /// The array is copied into a new list, so the queued item does not share the array the
        /// service passed in.
        /// </summary>
        public void OnHistoryTicks(int reqId, HTick[] ticks)
        {
            m_outputQueue.Enqueue(new HistoryTickData(reqId, new List<HTick>(ticks)));
        }

        public void OnHistoryBars(int reqId, HBar[] bars)
        {
            m_outputQueue.Enqueue(new HistoryBarData(reqId, new List<HBar>(bars)));
        }

        public void OnSymbolSearch(string pattern, Symbol[] symbols)
        {
            m_outputQueue.Enqueue(new SymbolsData(pattern, symbols));
        }

        public void OnDOM(int id, DOMData data)
        {
            m_outputQueue.Enqueue(new DOMDataEx(id, data));
        }

        public void OnBalance(string account, double balance)
        {
        }

        public void OnPosition(string account, string symbol_hash, int quantity, double avg_price)
        {
        }

        public void OnPositionPL(string account, string symbol_hash, double openPL, string currency)
        {
        }

        #endregion

        /**
         * Main threads functionality.
         */

        private volatile bool StartConnection = false;
        /// <summary>
        /// Sets the flag that connect_control_loop waits for. Nothing in this class clears it, so
        /// after the first request the loop keeps managing the connection until shutdown.
        /// </summary>
        private void NeedStartConnect()
        {
            StartConnection = true;
        }

        /// <summary>
        /// Four worker threads, all background threads so they do not keep the process alive;
        /// start_threads creates fresh ones on each advise and shut_down joins them.
        /// </summary>
        private Thread m_connectControlThread;
        private Thread m_inputThread;
        private Thread m_outputThread;
        private Thread m_outputEx;
        
        /// <summary>
        /// bThreadActive must be true before any Start, since every loop exits as soon as it reads
        /// false. The threads are newly created, so IsAlive is false and each Start runs.
        /// Exceptions are swallowed.
        /// </summary>
        private void start_threads()
        {
            try
            {
                m_connectControlThread = new Thread(connect_control_loop);
                m_connectControlThread.IsBackground = true;

                m_inputThread = new Thread(input_loop);
                m_inputThread.IsBackground = true;

                m_outputThread = new Thread(output_loop);
                m_outputThread.IsBackground = true;

                m_outputEx = new Thread(output_loop_ex);
                m_outputEx.IsBackground = true;

                bThreadActive = true;
                
                if (!m_connectControlThread.IsAlive)
                    m_connectControlThread.Start();
                if (!m_inputThread.IsAlive)
                    m_inputThread.Start();
                if (!m_outputThread.IsAlive)
                    m_outputThread.Start();
                if (!m_outputEx.IsAlive)
                    m_outputEx.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order of steps: esFinalizing first, so input_loop stops sending; then bThreadActive =
        /// false and a join of the connection thread. A null pushed to each queue wakes a consumer
        /// blocked in Dequeue so it can see the flag and exit. output_loop_ex reads no queue and
        /// leaves after its next 10 ms sleep.
        /// </summary>
        private void shut_down()
        {
            try
            {
                m_connectionState = EConnectionStates.esFinalizing;
                
                bThreadActive = false;
                if (m_connectControlThread != null &&
                    m_connectControlThread.IsAlive)
                    m_connectControlThread.Join();

                m_inputQueue.Enqueue(null);
                if (m_inputThread.IsAlive)
                    m_inputThread.Join();
                m_outputQueue.Enqueue(null);
                if (m_outputThread.IsAlive)
                    m_outputThread.Join();
                if (m_outputEx.IsAlive)
                    m_outputEx.Join();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keyed by DOM transaction id; output_loop reads the listener for each DOM update with
        /// that id.
        /// </summary>
        private Dictionary<int, ItsDOMListener> m_DOM_listeners = new Dictionary<int, ItsDOMListener>();

        private readonly Logger m_logger = new Logger("BridaRo");

        // http://msdn.microsoft.com/en-us/library/system.net.servicepointmanager.aspx
        private void connect_control_loop()
        {
            // The method polls every 100 ms as a state machine over m_connectionState and does
            // nothing until NeedStartConnect has set StartConnection. The process-wide
            // ServicePointManager settings are applied first and affect every System.Net HTTP
            // connection in the process.
            ServicePointManager.MaxServicePoints = 10;    // set the number of concurrent connections 
            ServicePointManager.MaxServicePointIdleTime = 10000;   // set the pool time in milliseconds 
            ServicePointManager.UseNagleAlgorithm = true;  // try to use nagle algorithm true 
            ServicePointManager.Expect100Continue = true;  // tune up the expect 100 flag to check all channel before send data 
            ServicePointManager.CheckCertificateRevocationList = true;
            ServicePointManager.DefaultConnectionLimit = 2;
            // Because prevState starts equal to esConnecting, the first pass skips the failure
            // log, reports Disconnected and moves to esIdle; the pass after that calls
            // try_connect.
            m_connectionState = EConnectionStates.esConnecting;
            EConnectionStates prevState = m_connectionState;
            while (bThreadActive)
            {
                if (StartConnection)
                {
                    try
                    {
                        switch (m_connectionState)
                        {
                            // Reached at start, after a failed attempt, or when settings are
                            // missing. A failure is logged only when coming from another state,
                            // then Disconnected is reported and the state drops to esIdle, so the
                            // next pass retries.
                            case EConnectionStates.esConnecting:
                                {
                                    if (prevState != EConnectionStates.esConnecting)
                                        m_logger.LogText(Resource.ConnectionFailed);
                                    int aDate;
                                    int aTime;
                                    Utils.DateTime2JulianDate(DateTime.UtcNow, out aDate, out aTime);
                                    OnFeedStatus(ConnectionStatus.ConnStatDisconnected);
                                    m_connectionState = prevState = EConnectionStates.esIdle;
                                    break;
                                }
                            case EConnectionStates.esIdle:
                                {
                                    // esTrying is set before the call so the catch below can tell
                                    // a failed connect from other errors. While in esTrying the
                                    // default branch does nothing, so the loop waits until
                                    // OnConnectionState or the catch changes the state.
                                    m_connectionState = EConnectionStates.esTrying;
                                    try_connect(ref prevState);
                                    break;
                                }
                            case EConnectionStates.esTcp:
                                {
                                    // Partial states report their status and log once on entry,
                                    // then call try_connect again on every 100 ms pass.
                                    if (prevState != m_connectionState)
                                    {
                                        OnFeedStatus(ConnectionStatus.ConnStatTCP);
                                        m_logger.LogText("TCP Services are available only!");
                                    }
                                    try_connect(ref prevState); // waits connection
                                    break;
                                }
                            case EConnectionStates.esHttp:
                                {
                                    // The HTTP-only state is reported to the host as Connected,
                                    // while the TCP-only state is reported as ConnStatTCP.
                                    if (prevState != m_connectionState)
                                    {
                                        OnFeedStatus(ConnectionStatus.ConnStatConnected);
                                        m_logger.LogText("HTTP services are available only!");
                                    }
                                    try_connect(ref prevState);//waits connection;
                                    break;
                                }
                            case EConnectionStates.esConnected:
                                {
                                    int aDate;
                                    int aTime;
                                    Utils.DateTime2JulianDate(DateTime.UtcNow, out aDate, out aTime);
                                    // Connected is reported and logged once per entry into
                                    // esConnected; prevState then follows the state, so later
                                    // passes stay silent.
                                    if (prevState != EConnectionStates.esConnected)
                                    {
                                        OnFeedStatus(ConnectionStatus.ConnStatConnected);
                                        m_logger.LogText(Resource.ConnectionOK);
                                    }
                                    prevState = m_connectionState;
                                    break;
                                }
                            case EConnectionStates.esFinalizing:
                                {
                                    // Reports Disconnected on each pass while finalizing, until
                                    // the loop sees bThreadActive false.
                                    OnFeedStatus(ConnectionStatus.ConnStatDisconnected);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // Only a failure during try_connect, with the state still esTrying, goes
                        // back to esConnecting for another round; in other states the exception is
                        // ignored and the state kept.
                        if (m_connectionState == EConnectionStates.esTrying)
                            m_connectionState = EConnectionStates.esConnecting;
                    }
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Stamps the status with the current UTC time as Julian date and time and passes
        /// connection index 0, the one ConnectionsNumber reports. With no sink registered it does
        /// nothing.
        /// </summary>
        private void OnFeedStatus(ConnectionStatus status)
        {
            int d, t;
            Utils.DateTime2JulianDate(DateTime.UtcNow, out d, out t);
            if (!Object.ReferenceEquals(m_conn_status_sink, null))
                m_conn_status_sink.Status(d, t, 0, (int)status);
        }

        /// <summary>
        /// When the four connection settings cannot be read, it opens the settings dialog on this
        /// worker thread, blocking the connection loop until it closes. It then returns to
        /// esConnecting so a later pass retries with whatever was saved. Otherwise it logs the
        /// endpoints only on a state change and asks the service to connect; a throw from Connect
        /// reaches the loop's catch.
        /// </summary>
        private void try_connect(ref EConnectionStates prev_state)
        {
            CynoDor.BridaRoServiceRef.ConnectionParams connParams = new ConnectionParams();
            if (!read_connection_params(ref connParams))
            {
                ShowProperties(0);
                m_connectionState = EConnectionStates.esConnecting;
                return;
            }

            if (m_connectionState != prev_state)
                m_logger.LogText(string.Format(Resource.Connecting,
                        connParams.IP,
                        connParams.Port.ToString(),
                        connParams.HttpIP,
                        connParams.HttpPort.ToString()));
            prev_state = m_connectionState;
            m_client.Connect(connParams);
        }

        /// <summary>
        /// Settings are read in the order TCP address, TCP port, HTTP address, HTTP port. The ports
        /// go through UInt16.Parse, so a non-numeric or out-of-range value such as 70000 throws
        /// instead of returning false.
        /// </summary>
        private bool read_connection_params(ref ConnectionParams connParams)
        {
            string[] res = null;
            bool read_ok = Utils.ReadSettings(new string[] { Utils.PropName_TCPAddress, Utils.PropName_TCPPort, Utils.PropName_HttpAddress, Utils.PropName_HttpPort }, ref res);
            if (!read_ok)
                return false;

            connParams.IP = res[0];
            connParams.Port = UInt16.Parse(res[1]);
            connParams.HttpIP = res[2];
            connParams.HttpPort = UInt16.Parse(res[3]);
            return true;
        }

        /// <summary>
        /// Sends queued requests only while the state is esConnected, esTcp or esHttp; otherwise it
        /// sleeps 500 ms and leaves the queue alone. Each partial state queues again the kinds it
        /// cannot serve: history and symbol search wait out esTcp, real-time and DOM wait out
        /// esHttp. A request queued again goes to the back, behind newer ones.
        /// </summary>
        private void input_loop()
        {
            object obj = null;
            while (bThreadActive)
            {
                if (m_connectionState != EConnectionStates.esConnected &&
                    m_connectionState != EConnectionStates.esTcp &&
                    m_connectionState != EConnectionStates.esHttp)
                {
                    Thread.Sleep(500);
                    continue;
                }
                try
                {
                    obj = null;
                    // Dequeue waits for an item. shut_down's null leaves obj null, so the loop
                    // goes back to check bThreadActive.
                    obj = m_inputQueue.Dequeue();
                }
                catch (Exception ex)
                {
                }
                if (obj != null)
                {
                    try
                    {
                        if (obj.GetType() == typeof(HistoryRequest))
                        {
                            HistoryRequest hreq = obj as HistoryRequest;
                            if (m_connectionState == EConnectionStates.esTcp)
                            {
                                m_inputQueue.Enqueue(hreq);
                            }
                            else
                            {
                                m_logger.LogText(string.Format("Request history <{4} {5}> data for {0}-{1}-{2} (id={3}) from {6} to {7}",
                                                             hreq.Symbol,
                                                             hreq.Exchange,
                                                             hreq.Description,
                                                             hreq.Id,
                                                             hreq.ResolutionSize,
                                                             hreq.Resolution.ToString().Split('_').Last(),
                                                             hreq.From.ToString(),
                                                             hreq.To.ToString()));
                                CynoDor.BridaRoServiceRef.Symbol wsymbol = new CynoDor.BridaRoServiceRef.Symbol();
                                wsymbol.Name = hreq.Symbol;
                                wsymbol.Exchange = hreq.Exchange;
                                wsymbol.Description = hreq.Description;

                                int aDate;
                                int aTime;
                                Utils.DateTime2JulianDate(DateTime.UtcNow, out aDate, out aTime);
                                // The host gets a Status call for the id just before
                                // HistorySubscribe; the data comes back through OnHistoryTicks or
                                // OnHistoryBars.
                                m_sink.Status(hreq.Id, 0, aDate, aTime, 1);

                                m_client.HistorySubscribe(wsymbol, hreq.Id, (int)hreq.Resolution, hreq.ResolutionSize, hreq.From, hreq.To, hreq.SessionsTimeZoneInformation);
                            }
                        }
                        else if (obj.GetType() == typeof(RealTimeRequest))
                        {
                            RealTimeRequest req = obj as RealTimeRequest;
                            if (m_connectionState == EConnectionStates.esHttp)
                            {
                                m_inputQueue.Enqueue(req);
                            }
                            else
                            {
                                CynoDor.BridaRoServiceRef.Symbol wsymbol = new CynoDor.BridaRoServiceRef.Symbol();
                                wsymbol.Name = req.Symbol;
                                wsymbol.Exchange = req.Exchange;
                                wsymbol.Description = req.Description;
                                if (req.bAdvise)
                                {
                                    // DOM requests bypass m_rt_requests; their ids map only to
                                    // listeners in m_DOM_listeners. continue ends the handling of
                                    // this item.
                                    if (req.DomRequest.Length > 0)
                                    {
                                        m_logger.LogText(string.Format("Subscribe DOM for {0}-{1}-{2} (id={3})",
                                                                     req.Symbol, req.Exchange,
                                                                     req.Description, req.Id));
                                        m_client.DOMSubscribe(req.Id, wsymbol);
                                        continue;
                                    }

                                    m_logger.LogText(string.Format("Request real time data for {0}-{1}-{2} (id={3})",
                                                             req.Symbol, req.Exchange,
                                                             req.Description, req.Id));

                                    int aDate;
                                    int aTime;
                                    Utils.DateTime2JulianDate(DateTime.UtcNow, out aDate, out aTime);
                                    m_sink.Update(req.Id);
                                    m_sink.Status(req.Id, 1, aDate, aTime, 1);
                                    // Requests are grouped by HashString, so the service gets one
                                    // DataSubscribe per hash: the first request subscribes and
                                    // later ones only join the list. Example: two charts on one
                                    // symbol with the same HashString give one list of two entries
                                    // and a single DataSubscribe call.
                                    lock (m_rt_requests)
                                    {
                                    if (!m_rt_requests.ContainsKey(req.HashString()))
                                    {
                                        List<RealTimeRequest> lo = new List<RealTimeRequest>();
                                        lo.Add(req);
                                        m_rt_requests.Add(req.HashString(), lo);
                                        try
                                        {
                                            m_client.DataSubscribe(wsymbol);
                                        }
                                        catch (BridaRoSubscribeException wse)
                                        {
                                            // On BridaRoSubscribeException the entry is dropped
                                            // and the request queued again for a later try; the
                                            // host has already been sent Update and Status for it.
                                            m_rt_requests.Remove(req.HashString());
                                            m_inputQueue.Enqueue(obj);
                                        }
                                    }
                                    else
                                        m_rt_requests[req.HashString()].Add(req);
                                    }

                                }
                                else
                                {
                                    if (req.DomRequest.Length > 0)
                                    {
                                        m_logger.LogText(string.Format("Unsubscribe DOM for {0}-{1}-{2} (id={3})",
                                                                     req.Symbol, req.Exchange,
                                                                     req.Description, req.Id));
                                        m_client.DOMUnsubscribe(req.Id);
                                        continue;
                                    }

                                    m_logger.LogText(string.Format("Stop real time data for {0}-{1}-{2} (id={3})",
                                                               req.Symbol, req.Exchange,
                                                               req.Description, req.Id));
                                    // DataUnsubscribe is sent only when the last request on a hash
                                    // leaves, and then the host gets Update and Complete for that
                                    // id. While others remain, the request is only removed from
                                    // the list and no Complete is sent.
                                    lock (m_rt_requests)
                                    if (m_rt_requests.ContainsKey(req.HashString()))
                                    {
                                        if (m_rt_requests[req.HashString()].Count == 1)
                                        {
                                            m_client.DataUnsubscribe(wsymbol);
                                            string key = req.HashString();
                                            m_rt_requests[key].Remove(req);
                                            m_rt_requests.Remove(key);
                                            m_sink.Update(req.Id);
                                            m_sink.Complete(req.Id);
                                        }
                                        else
                                            m_rt_requests[req.HashString()].Remove(req);
                                    }
                                }
                            }
                        }
                        else if (obj.GetType() == typeof(SearchRequest))
                        {
                            // Symbol search reaches the service only outside esTcp; replies come
                            // back through OnSymbolSearch.
                            SearchRequest sreq = obj as SearchRequest;
                            if (m_connectionState == EConnectionStates.esTcp)
                            {
                                m_inputQueue.Enqueue(sreq);
                            }
                            else
                            {
                                m_client.SearchSymbols(sreq.m_pattern);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Written by the connection thread, OnConnectionState and shut_down, and read by the
        /// loops; volatile, so every read sees the latest write.
        /// </summary>
        public volatile EConnectionStates m_connectionState = EConnectionStates.esConnecting;
        
        /// <summary>
        /// One list per symbol hash of every live real-time and status-line request. input_loop
        /// adds and removes entries, while the output loops and unadvise_real_time read them, all
        /// under a lock on this dictionary.
        /// </summary>
        private Dictionary<string, List<RealTimeRequest>> m_rt_requests = new Dictionary<string, List<RealTimeRequest>>();

        /// <summary>
        /// Ids of daily history requests; output_loop checks membership to choose the bar format.
        /// </summary>
        private List<int> m_daily_requests = new List<int>();

        /// <summary>
        /// Cleared by shut_down; each loop checks it once per pass and exits when it is false.
        /// </summary>
        private volatile bool bThreadActive = true;
        /// <summary>
        /// The input queue holds request objects for input_loop and the output queue holds callback
        /// data for output_loop; a null item is the wake-up that shut_down uses.
        /// </summary>
        private BlockingQueue m_inputQueue = new BlockingQueue(10000);
        private BlockingQueue m_outputQueue = new BlockingQueue(10000);
        /// <summary>
        /// Buffers real-time ticks by symbol hash and field between OnRealTime and output_loop_ex.
        /// </summary>
        private BridaRoDataHelper m_data = new BridaRoDataHelper();
        /// <summary>
        /// The only consumer of the output queue. Each item is dispatched by its exact runtime
        /// type, and an exception in one item is swallowed so the loop moves on to the next.
        /// </summary>
        private void output_loop()
        {
            object obj = null;
            while (bThreadActive)
            {
                try
                {
                    obj = null;
                    obj = m_outputQueue.Dequeue();
                }
                catch (Exception ex)
                {
                }
                if (obj != null)
                {
                    try
                    {
                        if (obj.GetType() == typeof(SLData))
                        {
                            // A status-line snapshot goes to every status-line request on that
                            // symbol hash, each marked valid for timestamp, mode, open, high, low,
                            // last and total volume. A hash with no entry in m_rt_requests makes
                            // the indexer throw, and the snapshot is dropped.
                            CynoDor.BridaRoServiceRef.SLData sl_data = obj as CynoDor.BridaRoServiceRef.SLData;
                            List<RealTimeRequest> lStatusLine;
                            lock (m_rt_requests)
                                lStatusLine = m_rt_requests[sl_data.SymbolHash].Where(req =>
                                    req.bStatusLine).ToList();
                            if (lStatusLine != null)
                            {
                                foreach (RealTimeRequest sl_req in lStatusLine)
                                {
                                    int d, t;
                                    Utils.DateTime2JulianDate(DateTime.UtcNow, out d, out t);
                                    SStatusLine sl = new SStatusLine();
                                    sl.Date = d;
                                    sl.Time = t;
                                    int field = 0;
                                    field |= (int)SStatusLine.VALID.ST_TIME_STAMP;
                                    field |= (int)SStatusLine.VALID.ST_MODE;

                                    field |= (int)SStatusLine.VALID.ST_OPEN;
                                    sl.Open = sl_data.Open;

                                    field |= (int)SStatusLine.VALID.ST_HIGH;
                                    sl.High = sl_data.High;

                                    field |= (int)SStatusLine.VALID.ST_LOW;
                                    sl.Low = sl_data.Low;

                                    field |= (int)SStatusLine.VALID.ST_LAST;
                                    sl.Last = sl_data.Last;

                                    field |= (int)SStatusLine.VALID.ST_TOTAL_VOL;
                                    sl.TotalVolume = sl_data.Volume;

                                    m_sink.StatusLine(sl_req.Id, BarsPack.StatusLine2Bytes(sl), field);
                                }
                            }
                        }
                        else if (obj.GetType() == typeof(HistoryTickData))
                        {
                            HistoryTickData hreq = obj as HistoryTickData;
                            // An empty reply skips DataChanged but still calls Complete, so the
                            // request ends either way.
                            if (hreq.m_ticks.Count > 0)
                            {
                                m_logger.LogText(string.Format("Sending {0} ticks from {1} to {2} on Request = {3}",
                                hreq.m_ticks.Count,
                                hreq.m_ticks[0].Time,
                                hreq.m_ticks[hreq.m_ticks.Count - 1].Time,
                                hreq.m_reqID));
                                List<STick> lticks = hreq.m_ticks.Select(Converters.HTick2STick).ToList();
                                m_sink.DataChanged(hreq.m_reqID, BarsPack.Bars2Bytes(lticks.ToArray()));
                            }
                            m_logger.LogText(string.Format("History tick request complete = {0}", hreq.m_reqID));
                            m_sink.Complete(hreq.m_reqID);
                        }
                        else if (obj.GetType() == typeof(HistoryBarData))
                        {
                            HistoryBarData hreq = obj as HistoryBarData;
                            if (hreq.m_bars.Count > 0)
                            {
                                m_logger.LogText(string.Format("Sending {0} bars from {1} to {2} on Request = {3}",
                                    hreq.m_bars.Count,
                                    hreq.m_bars[0].Time,
                                    hreq.m_bars[hreq.m_bars.Count - 1].Time,
                                    hreq.m_reqID));
                                
                                // Bars of daily requests are sent as SBarEx and all others as
                                // SBar, both packed by BarsPack.Bars2Bytes.
                                if (m_daily_requests.Contains(hreq.m_reqID))
                                {
                                    List<SBarEx> lBarsEx = hreq.m_bars.Select(Converters.HBar2SBarEx).ToList();
                                    m_sink.DataChanged(hreq.m_reqID, BarsPack.Bars2Bytes(lBarsEx.ToArray()));
                                }
                                else
                                {
                                    List<SBar> lBars = hreq.m_bars.Select(Converters.HBar2SBar).ToList();
                                    m_sink.DataChanged(hreq.m_reqID, BarsPack.Bars2Bytes(lBars.ToArray()));
                                }
                            }
                            m_logger.LogText(string.Format("History bar request complete = {0}", hreq.m_reqID));
                            m_sink.Complete(hreq.m_reqID);
                        }
                        else if (obj.GetType() == typeof(SymbolsData))
                        {
                            // Search results reach the dialog only while it is open; otherwise
                            // they are dropped.
                            if (m_add_symbols_dlg != null)
                                m_add_symbols_dlg.OnSearch(obj as SymbolsData);
                        }
                        else if (obj.GetType() == typeof(DOMDataEx))
                        {
                            DOMDataEx DOMData = obj as DOMDataEx;
                            // Builds one row per level from 0 up to BridaRoDOMDepth, and copies
                            // Last into every row when it is positive.
                            SDOMRow[] rows = new SDOMRow[5];
                            ItsDOMListener listener = m_DOM_listeners[DOMData.ID];
                            for (int i = 0; i < BridaRoDOMDepth; i++)
                            {
                                DOMLevel dom_lvl = DOMData.Data.Levels[i];
                                SDOMRow row = new SDOMRow();
                                DOMLevel_2_SDOMRow(ref row, dom_lvl, i);
                                if (DOMData.Data.Last > 0)
                                {
                                    row.Flags |= (int)E_DOM_Flags.EDOM_LastChanged;
                                    row.Last = DOMData.Data.Last;
                                }
                                rows[i] = row;
                            }
                            listener.UpdateDOM(DOMData.ID, rows);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// About every 10 ms it reads the ticks m_data buffered by symbol hash and field, hands
        /// each field's batch to the requests that want it, then clears the buffer. A tick request
        /// whose Field matches gets the whole batch through DataChanged plus Update, and Complete
        /// once its To time has passed. A status-line request gets a StatusLine carrying only that
        /// field's latest price.
        /// </summary>
        private void output_loop_ex()
        {
            while (bThreadActive)
            {
                try
                {
                    // Combine - STL and Combined - StatusLine tick requests by symbnol!
                    Dictionary<string, Dictionary<Field, List<STick>>> ticks = m_data.DataRT;

                    // What is importatnt is that m_rt_requests contain Id as well, as equal for 
                    // starting Status events and changed ticks. Nested Loop 
                    foreach (KeyValuePair<string, Dictionary<Field, List<STick>>> ticksBySymbol in ticks)
                    {
                        Dictionary<Field, List<STick>>.Enumerator enumerator = ticksBySymbol.Value.GetEnumerator();
                        List<RealTimeRequest> lreqs = null;
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                KeyValuePair<Field, List<STick>> ticksByField = enumerator.Current;

                                lock (m_rt_requests)
                                {
                                // When the hash has no request list, the indexer throws and the
                                // outer catch clears the buffer for this pass.
                                List<RealTimeRequest> lreqsReal = m_rt_requests[ticksBySymbol.Key];

                                // The matching requests are copied into a new list while the lock
                                // is held, so the sink calls below run without holding it.
                                lreqs = lreqsReal.Where(req =>
                                {
                                    return req.Field == ticksByField.Key || req.bStatusLine == true;
                                }).ToList();
                                }
                                if (lreqs != null)
                                {
                                    foreach (RealTimeRequest req in lreqs)
                                    {
                                        if (req.bStatusLine == true)
                                        {
                                            // StatusLine - Combined, not closed-separate field requests! 
                                            // in return statusline structure consists of the changed field only
                                            SStatusLine sl = new SStatusLine();
                                            int aDate;
                                            int aTime;
                                            Utils.DateTime2JulianDate(DateTime.UtcNow, out aDate, out aTime);
                                            sl.Date = aDate;
                                            sl.Time = aTime;
                                            int field = 0;
                                            field |= (int)SStatusLine.VALID.ST_TIME_STAMP;
                                            field |= (int)SStatusLine.VALID.ST_MODE;
                                            // Only Ask, Bid and Last set a value, and the price
                                            // sent is the last tick in the batch; for example,
                                            // bids of 1.10 then 1.11 give Bid 1.11.
                                            switch (ticksByField.Key)
                                            {
                                                case Field.EField_Ask:
                                                    sl.Ask = ticksByField.Value.Last().Price;
                                                    field |= (int)SStatusLine.VALID.ST_ASK;
                                                    break;
                                                case Field.EField_Bid:
                                                    sl.Bid = ticksByField.Value.Last().Price;
                                                    field |= (int)SStatusLine.VALID.ST_BID;
                                                    break;
                                                case Field.EField_Last: //Trade; 
                                                    sl.Last = ticksByField.Value.Last().Price;
                                                    field |= (int)SStatusLine.VALID.ST_LAST;
                                                    break;
                                            }
                                            m_sink.StatusLine(req.Id, BarsPack.StatusLine2Bytes(sl), field);
                                            continue;
                                        }

                                        m_sink.DataChanged(req.Id, BarsPack.Bars2Bytes(ticksByField.Value.ToArray()));
                                        m_sink.Update(req.Id);
                                        // Compares against the To time the request was advised
                                        // with, so a request whose window has ended is completed
                                        // on its next batch of ticks.
                                        if (DateTime.UtcNow >= req.To)
                                            m_sink.Complete(req.Id);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            enumerator.Dispose();
                        }
                    }
                    m_data.ClearRT();
                }
                catch (Exception ex)
                {
                    m_data.ClearRT();
                    Trace.TraceInformation("Output loop real time extracting exception: " + ex.Message);
                }
                Thread.Sleep(10);
            }
        }
        #endregion
    }
}
