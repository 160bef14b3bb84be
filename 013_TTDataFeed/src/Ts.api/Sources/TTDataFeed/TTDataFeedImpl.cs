/*
 * Implements the COM-visible data feed class and the service callback interface. The host attaches
 * listeners with Advise and AdviseConnectionsStatus and sends requests with AdviseTransaction,
 * AdviseStatusLine and their unadvise calls, which only enqueue work on m_inputQueue. advise_impl
 * sets up in a fixed order: proxy, a named-pipe service client registered under a client id, then
 * worker threads; unadvise_impl tears them down. Data callbacks enqueue results on m_outputQueue
 * or, for real-time ticks, buffer them in m_data. The capability methods tell the host which
 * modes, resolutions and fields the feed offers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Interop;

using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;
using IxteTo.HttpReg;
using IxteTo.Resolvers;
using ProductPathInfo;

namespace TTDataFeedImpl {
	[
		ComSourceInterfaces(typeof(TTDataFeedInterop.ItsSupplier)),
		Guid("76b969b4-e538-4e8c-a5d8-e3d4087ab4be"),
		ClassInterface(ClassInterfaceType.AutoDual),
		ComVisible(true),
		ProgId("TTDataFeedImpl.TTDataFeed"),
		CallbackBehavior(MaxItemsInObjectGraph = 1048576, UseSynchronizationContext = false)
	]
	public sealed
			partial class TTDataFeed
			:
			TTDataFeedInterop.ItsSupplier, TTDataFeedInterop.ItsSupplierDOM, TTServiceRef.ITTServiceCallback, TTDataFeedInterop.ItsSymbolListSupplier
	{
		private const string m_Name = "Trading Technologies 2020";
		private const string m_ShortName = "TT2";
		private const string m_Description = "Website: www.tradingtechnologies.com\r\nHistorical data not supplied.";
		private const string m_Version = "1.0.0.1";
		private const string m_Vendor = "IxteTo";
		private const string SL_SYMBOL = "SYMBOL_NAME";
		private const string SL_CATEGORY = "SEC_TYPE";
		private const string SL_EXCH = "EXCHANGE";

		/// <summary>
		/// Host listener for data, status and completion. It is released and replaced on every
		/// Advise.
		/// </summary>
		private TTDataFeedInterop.ItsSupplierListener m_sink;
		private TTDataFeedInterop.ItsConnectionsListener m_conn_status_sink;
		private string m_client_id;
		/// <summary>
		/// The application key followed by the key type number, built in construct_client and
		/// passed with every subscribe, unsubscribe and search call.
		/// </summary>
		private string m_CID;
		private TTServiceRef.ITTService m_client;
		private ITTProxy m_proxy;
		private object m_maybeOwnerWnd;
		private bool m_bs_active;
		private bool m_log_prices;

		readonly Logger m_logger = new Logger(m_Name);

		/// <summary>
		/// Symbol hash to every live real-time and status-line request sharing that subscription.
		/// The dictionary itself is used as the lock.
		/// </summary>
		private Dictionary<string, List<RealTimeRequest>> m_rt_requests = new Dictionary<string, List<RealTimeRequest>>();
		/// <summary>
		/// Ids of Day-resolution history requests; output_loop sends their bars through the
		/// extended conversion.
		/// </summary>
		private List<int> m_daily_requests = new List<int>();
		/// <summary>
		/// DOM listeners by request id, looked up by output_loop for each DOM snapshot.
		/// </summary>
		private Dictionary<int, TTDataFeedInterop.ItsDOMListener> m_DOM_listeners = new Dictionary<int, TTDataFeedInterop.ItsDOMListener>();

		/// <summary>
		/// Messages with addressee 1 are ignored. "CL" and "CR" become lost and restored connection
		/// status, and any other text is only logged.
		/// </summary>
		public void TTInfo(int code, int addressee, string message) {
			if (addressee == 1) {
				return;
			}

			if (message == "CL") {
				this.m_logger.LogText(Resource.ConnectionLost);
				OnFeedStatus(ConnectionStatus.Disconnected);
				return;
			}

			if (message == "CR") {
				this.m_logger.LogText(Resource.ConnectionRestored);
				OnFeedStatus(ConnectionStatus.Connected);
				return;
			}

			this.m_logger.LogText(message);
		}

		/// <summary>
		/// The service pushes its state as an int cast straight to EConnectionStates; the control
		/// loop and input loop react to this write. Only Connected, ConnectionFailed and
		/// ConnectionLost are reported to the host here.
		/// </summary>
		public void OnConnectionState(int state) {
			this.m_connectionState = (EConnectionStates)state;
            Trace.TraceInformation("New order state = {0}", this.m_connectionState);

			switch (this.m_connectionState) {
				case EConnectionStates.Connected:
					OnFeedStatus(IxteTo.DataFeeds.ConnectionStatus.Connected);
					break;
				case EConnectionStates.ConnectionFailed:
					OnFeedStatus(IxteTo.DataFeeds.ConnectionStatus.NotConnected);
					break;
				case EConnectionStates.ConnectionLost:
					OnFeedStatus(IxteTo.DataFeeds.ConnectionStatus.Disconnected);
					break;
			}

			lock (m_addSymbolLocker) {
                if (m_add_symbols_dlg != null) {
                    if (this.m_connectionState == EConnectionStates.Connected || this.m_connectionState == EConnectionStates.ConnectionFailed) {
                        Trace.TraceInformation("For AddSymbol dialog {0} state came.", this.m_connectionState);
                        ((System.Windows.Threading.DispatcherObject)m_add_symbols_dlg).Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(delegate {
                            lock (m_addSymbolLocker) {
                                (((AddSymbol)m_add_symbols_dlg).DataContext as AddSymbolVM).OnConnectionState(this.m_connectionState == EConnectionStates.Connected);
                            }
                        }));
                    }
                }
			}
		}

		public void OnOrderState(string account, string symbol, int id, int q, int qFilled, int type, double limitPrice, double stopPrice, double executionPrice, int state, string brokerID, int TIFType, DateTime TIFDate) {
		}

		/// <summary>
		/// Negative field values are dropped. The other ticks are stamped with the local receipt
		/// time in UTC, not a service time, and buffered in m_data by symbol hash for
		/// output_loop_ex.
		/// </summary>
		public void OnRealTime(TTServiceRef.RTTick tick) {
			if (tick.Field < 0) {
			} else {
				if (this.m_log_prices) {
					Trace.TraceInformation("!!! TT !!! {0} price for {1} = {2}.", ((Field)tick.Field).ToString(), tick.SymbolHash, tick.Price);
				}

				STick tik = new STick();
				tik.Price = tick.Price;
				tik.Volume = tick.Volume;
				Utils.DateTime2JulianDate(DateTime.UtcNow, out tik.Date, out tik.Time);
				tik.Status = 11;

				m_data.OnRT(tick.SymbolHash, new RTData(tik, (Field)tick.Field));
			}
		}

		/// <summary>
		/// These callbacks only wrap or copy their data into m_outputQueue; conversion and sink
		/// calls happen on output_loop's thread.
		/// </summary>
		public void OnStatusLine(TTServiceRef.SLData data) {
			m_outputQueue.Enqueue(data);
		}

		public void OnHistoryTicks(int reqId, TTServiceRef.HTick[] ticks) {
			m_outputQueue.Enqueue(new HistoryTickData(reqId, new List<TTServiceRef.HTick>(ticks)));
		}

		public void OnHistoryBars(int reqId, TTServiceRef.HBar[] bars) {
			m_outputQueue.Enqueue(new HistoryBarData(reqId, new List<TTServiceRef.HBar>(bars)));
		}

		public void OnSymbolSearch(string pattern, TTServiceRef.Symbol[] symbols) {
			m_outputQueue.Enqueue(new SymbolsData(pattern, symbols));
		}

        public void OnDOM(int id, TTServiceRef.DOMData data) {
            if (m_log_prices) {
                Trace.TraceInformation("Enqueue DOM data.");
            }
            m_outputQueue.Enqueue(new DOMDataEx(id, data));
        }

        public void OnBalance(string account, double balance) {
        }

        public void OnPosition(string account, string symbol_hash, int quantity, double avg_price, double pl, string currency) {
        }

        public void OnPositionPL(string account, string symbol_hash, double openPL, string currency) {
        }

        /// <summary>
        /// Modal settings window, owned by the currently active window and kept topmost.
        /// construct_client also opens it when the settings are missing.
        /// </summary>
        public void ShowProperties(int datafeed) {
            IxteTo.SettingsWnd settings_wnd = new IxteTo.SettingsWnd();
            settings_wnd.DataContext = new IxteTo.SettingsVM(true, ProductPathInfo.ProductPathInfo.ProductName + Resource.TTDataFeed_ShowProperties__Trading_Technologies_2020_Data_Feed_Configuration);
            WindowInteropHelper interop_helper = new WindowInteropHelper(settings_wnd);
            interop_helper.Owner = WndUtils.GetActiveWnd();
            settings_wnd.Topmost = true;
            settings_wnd.SetHwnd(interop_helper.EnsureHandle());
            settings_wnd.ShowDialog();
        }

        private System.Windows.Interop.IWin32Window CheckForeWnd() {
            return (System.Windows.Interop.IWin32Window)this.m_maybeOwnerWnd;
        }

        /// <summary>
        /// The earlier listener is released first, so at most one connection listener is held. A
        /// sink without the interface leaves the field null.
        /// </summary>
        public void AdviseConnectionsStatus(int datafeed, object pSink) {
            Utils.ReleaseComRef(ref this.m_conn_status_sink);
            this.m_conn_status_sink = pSink as TTDataFeedInterop.ItsConnectionsListener;
        }

        public void UnadviseConnectionsStatus(int datafeed, object pSink) {
            Utils.ReleaseComRef(ref this.m_conn_status_sink);
            this.m_conn_status_sink = null;
        }

        /// <summary>
        /// pVal becomes 1 only in real-time mode with Tick resolution and resolutionSize equal to
        /// TickResolutionSize. Every other combination leaves 0.
        /// </summary>
        public void IsProvide(int mode, int symbol, int category, int resolutionSize, int resolution, int field, out int pVal) {
            pVal = 0;

            if (Utils.IsRTMode(mode) && resolution != (int)Resolution.Tick)
                return;

            if (!Utils.IsRTMode(mode))
                return;
            
            switch ((Resolution)resolution) {
                case Resolution.Tick:
                    pVal = Utils.TickResolutionSize == resolutionSize ? 1 : 0;
                    break;
                case Resolution.Minute:
                    switch (resolutionSize) {
                        case 2:
                        case 4:
                            break;

                        case 1:
                        case 3:
                        case 5:
                        case 15:
                        case 30:
                            pVal = 1;
                            break;
                    }
                    break;
                case Resolution.Hour:
                case Resolution.Day:
                    pVal = Utils.TickResolutionSize == resolutionSize ? 1 : 0;
                    break;
            }
        }

        /// <summary>
        /// advise_impl calls unadvise_impl first, so advising again tears down the running session
        /// before starting a new one with the new sink.
        /// </summary>
        public void Advise(object pSink) {
            Trace.TraceInformation("Advise listener." );

            Utils.ReleaseComRef(ref this.m_sink);
            this.m_sink = pSink as TTDataFeedInterop.ItsSupplierListener;

            advise_impl();
        }

        /// <summary>
        /// The session is torn down before the sink is released, so loop threads are joined first;
        /// release_COM then finally releases the COM listeners.
        /// </summary>
        public void Unadvise() {
            Trace.TraceInformation("Unadvise.");

            unadvise_impl();
            Utils.ReleaseComRef(ref this.m_sink);
            release_COM();
        }

        /// <summary>
        /// Utils.IsHistoryRequest on the converted start and finish times chooses history or
        /// real-time. Day-resolution history ids are also recorded in m_daily_requests for
        /// output_loop.
        /// </summary>
        public void AdviseTransaction(int id, int datafeed, int symbol, string symbolName, string description, int category, int resolutionSize, int resolution, int field, int exchange, string exchangeName, int startDate, int startTime, int finishDate, int finishTime, string sessions, string sessionsTimeZoneInformation, string exchangeTimeZoneInformation) {
            NeedStartConnect();

            DateTime start = Utils.JulianDate2DateTime(startDate, startTime);
            DateTime finish = Utils.JulianDate2DateTime(finishDate, finishTime);

            if (Utils.IsHistoryRequest(start, finish)) {
                Trace.TraceInformation("Advise history: {0}({1}). Id = {2}", symbolName, exchangeName, id);

                HistoryRequest req = new HistoryRequest(id, symbolName, description, (SymbolCategory)category, exchangeName, start, finish, (Resolution)resolution, resolutionSize, sessions, sessionsTimeZoneInformation);
                if (req.Resolution == Resolution.Day) {
                    m_daily_requests.Add(id);
                }
                m_inputQueue.Enqueue(req);
            } else {
                Trace.TraceInformation("Advise realtime: {0}({1}). Id = {2}", symbolName, exchangeName, id);

                RealTimeRequest rt_req = new RealTimeRequest(id, symbolName, description, (SymbolCategory)category, exchangeName, (Field)field, start, finish);
                rt_req.bAdvise = true;
                m_inputQueue.Enqueue(rt_req);
            }
        }

        public void UnadviseTransaction(int id) {
            Trace.TraceInformation("UnadviseTransaction. Id = {0}", id);
            unadvise_real_time(id);
        }

        public void GetResolutions(int mode, int datafeed, int symbol, string symbolName, string description, int category, int exchange, string exchangeName, out object answer) {
            // Real-time mode offers only ticks; other modes list tick, minute, hour and day.
            if (Utils.IsRTMode(mode))
                answer = new uint[] { (uint)Resolution.Tick };
            else
                answer = new uint[] { (uint)Resolution.Tick, (uint)Resolution.Minute,(uint)Resolution.Hour,(uint)Resolution.Day };
        }

        public void GetResolutionSizes(int mode, int datafeed, int symbol, string symbolName, string description, int category, int resolution, int exchange, string exchangeName, out object answer) {
            // answer stays null for any resolution not handled below, such as Tick outside
            // real-time mode.
            answer = null;

            if (Utils.IsRTMode(mode)) {
                answer = Utils.TickResolutionSize;
                return;
            }

            switch ((Resolution)resolution) {
                case Resolution.Minute:
                    answer = new uint[] { 1, 3, 5, 15, 30 };
                    break;
                case Resolution.Hour:
                    answer = Utils.TickResolutionSize;
                    break;
                case Resolution.Day:
                    answer = new uint[] { Utils.TickResolutionSize };
                    break;
            }
        }

        public void GetFields(int mode, int datafeed, int symbol, string symbolName, string description, int category, int resolutionSize, int resolution, int exchange, string exchangeName, out object answer) {
            answer = new uint[] { 202, 200, 201 };
        }

        /// <summary>
        /// Takes the same queue path as real-time data, flagged bStatusLine so the output loops
        /// send status-line tables instead of tick data. From and To are both the current UTC time.
        /// </summary>
        public void AdviseStatusLine(int id, int datafeed, int symbol, string symbolName, string description, int category, int resolutionSize, int resolution, int field, int exchange, string exchangeName, string sessions, string sessionsTimeZoneInformation) {
            NeedStartConnect();

            RealTimeRequest rt_req = new RealTimeRequest(id, symbolName, description, (SymbolCategory)category, exchangeName, (Field)field, DateTime.UtcNow, DateTime.UtcNow);
            rt_req.bStatusLine = true;
            m_inputQueue.Enqueue(rt_req);
        }

        public void UnadviseStatusLine(int id) {
            unadvise_real_time(id);
        }

        public int CanSaveToStorage() {
            return 1;
        }

        public int CanReadFromStorage() {
            return 1;
        }

		public string Name {
			get { return m_Name; }
		}

		public string ShortName {
			get { return m_ShortName; }
		}

		public string Description {
			get { return m_Description; }
		}

		public string Version {
			// Read from the assembly at run time, not from m_Version.
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		public string Vendor {
			get { return m_Vendor; }
		}

		public int ConnectionsNumber {
			get { return 1; }
		}

		public int ProvideStatusLine {
			get { return 0; }
		}

		public int IsAscDataFeed {
			get { return 0; }
		}

		public string get_ConnectionName(int Index) {
			return "TT connection " + Index.ToString();
		}

		/// <summary>
		/// FinalReleaseComObject drops every runtime reference to each listener still held.
		/// </summary>
		private void release_COM() {
			if (!object.ReferenceEquals(null, this.m_sink))
				Marshal.FinalReleaseComObject(this.m_sink);

			if (!object.ReferenceEquals(null, m_conn_status_sink))
				Marshal.FinalReleaseComObject(this.m_conn_status_sink);
		}

		/// <summary>
		/// Builds the named-pipe client; the address ends in the product name with spaces and dots
		/// removed, e.g. "A B.C" becomes "ABC". If the settings can't be read, the settings dialog
		/// opens and they are read once more. m_CID is the key plus the type number, trimmed. The
		/// client id joins "DataFeed", a local-time tick stamp, the delimiter and m_CID, and is
		/// registered with the service.
		/// </summary>
		private string construct_client(ref TTServiceRef.ITTService client) {
			NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport); 
			string dataFeedAdress = ProductPathInfo.ProductPathInfo.ProductName.Replace(" ", "").Replace(".", "");

			System.ServiceModel.Description.ContractDescription contractDescr = new System.ServiceModel.Description.ContractDescription("ITTService");
			System.ServiceModel.Description.ServiceEndpoint endpoint =
				new System.ServiceModel.Description.ServiceEndpoint(contractDescr, binding, new EndpointAddress("net.pipe://localhost/TTServiceLib/TTService/" + dataFeedAdress));

			WCFConfiguration.ClientConfig(ref binding,ref endpoint);
			// This object is the callback instance, so the service calls its On... methods.
			InstanceContext ctx = new InstanceContext(this);
			client = new DatafeedServiceClient(ctx, binding, endpoint.Address);

            TTServiceRef.ConnectionParams connParams = new TTServiceRef.ConnectionParams();

            if (!read_connection_params(ref connParams)) {
                ShowProperties(0);
                read_connection_params(ref connParams);
            }

            m_CID = connParams.AppKey + connParams.Type;
            m_CID = m_CID.Trim();

            string client_id = "DataFeed" + DateTime.Now.Ticks.ToString() + Utils.TTParamsDelimeterStr + m_CID;
            client.Register(client_id);

            return client_id;
		}

		/// <summary>
		/// Unregister errors are only traced; the client reference is nulled on both paths.
		/// </summary>
		private void destroy_client(string client_id, ref TTServiceRef.ITTService client) {
			try {
				if (client != null) {
                    client.UnRegister(client_id);
				}
			} catch (Exception e) {
                Trace.TraceInformation("Exception on destroy of client: " + e.Message);
			}
			client = null;
		}

		/// <summary>
		/// Creates the proxy COM object from its class id once per session, after HTTP registration
		/// is checked, and advises it.
		/// </summary>
		private void advise_server_proxy() {
			if (this.m_proxy == null) {
				HttpUtils.CheckHttpRegistered();

				Type TTProxyType = Type.GetTypeFromCLSID(new Guid("b8c1de00-24cd-4e79-bee0-150c46c716fb"));
				this.m_proxy = (ITTProxy)ComActivator.CreateInstance(TTProxyType);
				this.m_proxy.Advise();
			}
		}

		volatile bool bThreadActive = true;
        /// <summary>
        /// The input queue is fed by host calls and drained by input_loop; the output queue is fed
        /// by service callbacks and drained by output_loop.
        /// </summary>
        BlockingQueue m_inputQueue = new BlockingQueue(10000);
		BlockingQueue m_outputQueue = new BlockingQueue(10000);
		TTDataHelper m_data = new TTDataHelper();
        /// <summary>
        /// Volatile, because it is written by the service callback and the control loop and read by
        /// the input loop.
        /// </summary>
        public volatile EConnectionStates m_connectionState = EConnectionStates.ConnectionFailed;

		/// <summary>
		/// Finds the first live request with this id across all hash lists, sets bAdvise false and
		/// requeues that same object. input_loop's stop path can then remove that exact instance.
		/// An unknown id is ignored.
		/// </summary>
		private void unadvise_real_time(int id) {
            try {
                RealTimeRequest rt_request = null;

                lock (m_rt_requests)
                foreach (KeyValuePair<string, List<RealTimeRequest>> pair in m_rt_requests) {
                    foreach (RealTimeRequest r in pair.Value) {
                        if (r.Id == id) {
                            rt_request = r;
                            break;
                        }
                    }

                    if (rt_request != null)
                        break;
                }

                if (rt_request != null) {
                    rt_request.bAdvise = false;
                    m_inputQueue.Enqueue(rt_request);
                }
            } catch (Exception) { }
		}

		/// <summary>
		/// _AdviserLock serializes advise_impl. _isUnadvised makes repeated unadvise_impl calls do
		/// nothing after the first.
		/// </summary>
		object _AdviserLock = new object();
		bool _isUnadvised = true;

		private void advise_impl() {
			lock (_AdviserLock)
			{
				unadvise_impl();

				// Cleared before the try, so a partial or failed setup is still torn down by the
				// next unadvise_impl.
				_isUnadvised = false;

				try {
					if (!m_bs_active) {
						m_bs_active = true;
						BugSlayerClientNET.BSClient.Activate();
					}

					Trace.TraceInformation("AdviseImpl");

					// HTTP required to run this datafeed
					if (!HttpUtils.CheckOS()) {
						Trace.TraceError("OS Version not supported: {0}.{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
						return;
					}

                    // The proxy must exist before the client is built and registered. Threads
                    // start last so the loops find m_client and m_CID already set.
                    need_log_prices();
                    advise_server_proxy();
					this.m_client_id = construct_client(ref this.m_client);

					start_threads();

                    // Only the first TTPublicKeyPartLength characters of the client id are traced.
                    var trace_client_id = m_client_id.Length > Utils.TTPublicKeyPartLength ? (m_client_id.Substring(0, Utils.TTPublicKeyPartLength)) : m_client_id;
                    Trace.TraceInformation("AdviseImpl finished, client = {0}", trace_client_id);
				} catch (Exception ex) {
					Trace.Assert(false, "Exception on advise of datafeed: " + ex.Message);
				}
			}
		}

		private void unadvise_impl() {
            if (this._isUnadvised) {
                return;
            }

            this._isUnadvised = true;

			try {
                var trace_client_id = m_client_id.Length > Utils.TTPublicKeyPartLength ? (m_client_id.Substring(0, Utils.TTPublicKeyPartLength)) : m_client_id;
				Trace.TraceInformation("UnAdviseImpl. Client = {0}", trace_client_id);

				// Threads stop before the client is unregistered, so no loop calls into a client
				// being torn down; the proxy goes last.
				shut_down();
				destroy_client(this.m_client_id, ref this.m_client);

				lock (m_proxy_locker) {
					if (this.m_proxy != null) {
						this.m_proxy.Unadvise();

						Utils.ReleaseComRef(ref this.m_proxy);
						this.m_proxy = null;
					}
				}
			} catch (Exception e) {
				Trace.TraceError("Exception on unadvise of datafeed: " + e.Message);
			}
		}

		/// <summary>
		/// Price logging is on only when the setting reads "yes" in any letter case. A failed read
		/// turns it off, while an exception leaves the previous value.
		/// </summary>
		private void need_log_prices() {
			try {
				string[] res = null;

				bool success = Utils.ReadSettings(new string[] {
							Utils.PropName_LogBrokerPrices
			}, ref res);

				this.m_log_prices = success ? res[0].ToLower() == "yes" : false;
			} catch (Exception) { }
		}
	}
}
