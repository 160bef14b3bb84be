/*
 * Implements a COM-visible market data supplier that turns host requests for history, realtime
 * ticks, status lines, depth of market and symbol lists into subscriptions on a lazily created
 * server proxy, and passes the proxy's callbacks back to the host's listener objects. Each Advise
 * or Subscribe method checks the symbol in m_Symbols, records the request in m_Requests, and
 * subscribes to the proxy only when no earlier request already covers that symbol; the matching
 * Unadvise or Unsubscribe method removes the request and unsubscribes only when none remain.
 * Incoming byte payloads are unpacked, matched to symbol requests and sent to every request Id
 * registered for that symbol. Proxy connection state changes become a shared status that is pushed
 * to realtime requests on a background active object. Advise wires the listeners, logger,
 * processing channel and timer, and Unadvise tears them down again.
 */
namespace PoloniexDataFeed
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows;

	using BrineLia;
	using PoloniexDataFeedProxy.interop;

	using BugSlayerClientNET;

	using PoloniexServerProxy;

	using Trace = System.Diagnostics.Trace;
	using Timer = System.Timers.Timer;
	using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

	using IxteTo;
	using IxteTo.ActiveObject;
	using IxteTo.DataFeeds;
	using IxteTo.ReqInfos;
	using IxteTo.SymbolInfos;
	using static IxteTo.Utils;

	using PoloniexDataFeed.View;
	using PoloniexDataFeed.ViewModel;

	using ProductPathInfo;

	[Guid("a7d8a725-a5db-4cce-9405-5c3bab694b62"),
	 ClassInterface(ClassInterfaceType.AutoDual),
	 ProgId("PoloniexDataFeed.CPoloniexDataFeed")]
	public class CPoloniexDataFeed : MarshalByRefObjectInfiniteLifeTime, ItsSupplier, ItsSupplierEx, ItsSymbolListSupplier, ItsSupplierDOM
	{
		/// <summary>
		/// Raising OnSyncDoAction runs the given action at once on the raising thread, through the
		/// handler the constructor attaches.
		/// </summary>
		private delegate void SyncCheckConnections(Action command);
		private event SyncCheckConnections OnSyncDoAction;

		private const String m_Name = "Poloniex";
		private const String m_ShortName = "PLX";
		private const String m_Description = "Website: www.poloniex.com/\r\nConnection guide: http://www.guide.example/trading-software/index.php/Poloniex";
		private const String m_Version = "1.0.0.1";
		private const String m_Vendor = "Sample Vendor";

		private const String SL_SYMBOL = "SYMBOL_NAME";
		private const String SL_EXCHANGE = "EXCHANGE";
		private const String SL_CATEGORY = "SEC_TYPE";
		private const String SL_EMPTYVALUE = "EMPTY_VALUE";

		/// <summary>
		/// Host-side callbacks, all taken from the object passed to Advise except the connections
		/// and symbol-list listeners. Each is released through Utils.ReleaseComRef before it is
		/// replaced or dropped, and most send paths test m_sink2 for null so that data arriving
		/// before Advise or after Unadvise is dropped.
		/// </summary>
		private ItsSupplierListener m_sink;
		private ItsSupplierListener2 m_sink2;
		private ItsStatusLineListener m_status_sink;
		private ItsConnectionsListener m_conn_status_sink;
		private ItsSymbolListSupplierListener m_sym_list_sink;
		private ILogWriter m_log_writer;

		private Timer m_RTTimer;

		/// <summary>
		/// m_Symbols answers whether a symbol exists and supplies its trade info. m_Requests holds
		/// every live request by Id and the per-symbol groups (SBars, SStatuses, SDoms) that decide
		/// when proxy subscriptions are shared, added or removed.
		/// </summary>
		private SupplierSymbols m_Symbols;
		private SupplierRequests m_Requests;

		/// <summary>
		/// Background channel used by Async; OnAdvise starts it and OnUnadvise stops it.
		/// </summary>
		private readonly ActiveObject m_process_chnl;

		/// <summary>
		/// Last connection status reported by the proxy. UpdateRT drops ticks unless this is
		/// Connected.
		/// </summary>
		private ConnectionStatus m_conn_status;
		private ServerProxy m_service;

		protected internal ServerProxy service_inner
		{
			get { return m_service; }
			// Assigning null detaches ConnectionOnConnectionStateChanged from the current proxy's
			// connection, and assigning a proxy attaches it, so the handler follows whichever
			// proxy is stored. dispose_service relies on this by setting null before disposing.
			set
			{
				if (object.ReferenceEquals(null, value) && (!object.ReferenceEquals(null, m_service)))
				{
					m_service.Service.Connection.ConnectionStateChanged -= this.ConnectionOnConnectionStateChanged;
				}

				m_service = value;
				if (!object.ReferenceEquals(null, m_service))
				{
					m_service.Service.Connection.ConnectionStateChanged += this.ConnectionOnConnectionStateChanged;
				}
			}
		}

		public IPoloniexServer Service
		{
			// The proxy is created on first access, so any method that touches Service, including
			// IsProvide and ShowProperties, brings up a new proxy again after dispose_service has
			// cleared it.
			get
			{
				if (service_inner == null)
				{
					service_inner = new ServerProxy();
				}

				return service_inner.Service;
			}
		}

		static CPoloniexDataFeed()
		{
			// Runs once before the first instance is created or a static member is used.
			// BSClientNET is activated before ServerProxy, and both come before any ServerProxy is
			// constructed by the Service getter.
			BSClientNET.Activate();

			ServerProxy.Activate();
		}

		private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static TimeZoneInfo tzInfo  = TimeZoneInfo.Utc;

		private object syncDom = new object();

		public CPoloniexDataFeed()
		{		
			// The channel is created here but only started in OnAdvise. The request and symbol
			// stores exist from construction, so lookups are valid even before Advise.
			m_process_chnl = new ActiveObjectOnThread(false);
			m_Requests = new SupplierRequests();
			m_Symbols = new SupplierSymbols(this);

			sss = new Random().Next(1, 9999999);

			OnSyncDoAction += new SyncCheckConnections(this.CPoloniexDataFeed_OnSyncDoAction);
		}

		void CPoloniexDataFeed_OnSyncDoAction(global::System.Action command)
		{
			command();
		}

		private int sss;

		#region Connection handlers


		/// <summary>
		/// Maps proxy connection states onto the three host statuses: Connecting and WaitCommand
		/// count as connecting, Disconnected and Reconnecting as disconnected. Failed changes
		/// nothing, so m_conn_status and every request keep their last status.
		/// </summary>
		public void ConnectionOnConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state, String message)
		{
			LogText(message);
			
			switch (_new_state)
			{
				case ConnectionState.Connected:
					fire_connection_status(ConnectionStatus.Connected);
					break;
				//
				case ConnectionState.Connecting:
				case ConnectionState.WaitCommand:
					fire_connection_status(ConnectionStatus.Connecting);
					break;
				//
				case ConnectionState.Disconnected:
				case ConnectionState.Reconnecting:
					fire_connection_status(ConnectionStatus.Disconnected);
					break;
				//
				case ConnectionState.Failed:
					break;
			}
		}

		private void fire_connection_status(ConnectionStatus _status)
		{
			// The shared status is written at once on the calling thread, while the per-request
			// notifications are queued on the active object so the proxy's event thread is not
			// held up by host callbacks.
			m_conn_status = _status;

			Async(() =>
			{
				// Works on a snapshot of the symbol requests and then walks every realtime bar Id
				// of each symbol.
				SSymbolRequest[] data = m_Requests.GetSymbolReqs();
				foreach (SSymbolRequest rData in data)
				{
					foreach (int sbar in rData.SBars)
					{
						fire_connection_status(sbar, _status);
					}
				}
			});
		}

		/// <summary>
		/// Pushes a status to one realtime request only when the Id is still registered, m_sink2
		/// exists and the stored status differs. The updated status is written back into m_Requests
		/// first, so a repeated call with the same status sends nothing, for example two Connected
		/// events in a row produce one Status and one UPDATE event.
		/// </summary>
		private void fire_connection_status(int bar, ConnectionStatus _status)
		{
			if (m_Requests.IsContainsRTReq(bar))
			{
				SBarRequestData req_params = m_Requests.GetRTReq(bar);

				if (m_sink2 != null && req_params.m_status != _status)
				{
					req_params.m_status = _status;
					m_Requests.SetRTReqs(bar, req_params);

					UpdateStatus(bar, _status);

					m_sink2.OnEvent(bar, tagSupplierEvent.TS_SUPPLIER_EVENT_UPDATE, null);
				}
			}
		}

		#endregion

		// ReSharper disable InconsistentlySynchronizedField
		public void Async(IxteTo.ActiveObject.TVoidFunc _lamda)
		{
			// Only exceptions thrown while handing the delegate to DoAsync are caught and traced
			// here; they are not rethrown to the caller.
			try
			{
				m_process_chnl.DoAsync(_lamda);
			}
			catch (Exception err)
			{
				Trace.TraceError(err.ToString());
			}
		}
		// ReSharper restore InconsistentlySynchronizedField

		#region Handling data

		public void OnRealTime(byte[] data)
		{
			// Each payload may hold several ticks. Empty ticks and ticks for symbols with no
			// request are skipped, the rest go to every realtime request of that symbol.
			var ticks = Packer.ProtoUnPack<RTTick>(data);

			foreach (var callback in ticks)
				if (!callback.IsEmpty && m_Requests.IsContainsSymbolReq(callback.Symbol))
					UpdateRT(m_Requests.GetSymbolReq(callback.Symbol), callback);
		}

		/// <summary>
		/// Same filtering as OnRealTime, but the depth snapshots are sent to the symbol's DOM
		/// subscribers through UpdateDom.
		/// </summary>
		public void OnDom(byte[] data)
		{
			var ticks = Packer.ProtoUnPack<DOMData>(data);

			foreach (var callback in ticks)
				if (!callback.IsEmpty && m_Requests.IsContainsSymbolReq(callback.Symbol))
					UpdateDom(m_Requests.GetSymbolReq(callback.Symbol), callback);
		}

		/// <summary>
		/// Same filtering as OnRealTime, sending each status line to every status-line request of
		/// the symbol.
		/// </summary>
		public void OnStatusLine(byte[] data)
		{
			var ticks = Packer.ProtoUnPack<StatusLine>(data);

			foreach (var status in ticks)
				if (!status.IsEmpty && m_Requests.IsContainsSymbolReq(status.Symbol))
					UpdateStatusLine(m_Requests.GetSymbolReq(status.Symbol), status);
		}


		/// <summary>
		/// Callback for LoadData. An Id that is no longer registered, for example because
		/// UnadviseTransaction already removed it, is ignored, so a cancelled transaction gets no
		/// data and no second COMPLETE event.
		/// </summary>
		public void OnHistoryTransaction(byte[] data, int Id)
		{
			if (m_Requests.IsContainsHTReq(Id))
			{
				SBarRequestData req_params = m_Requests.GetHTReq(Id);

				SymbolTradeInfo st_info = m_Symbols.GetTradeInfo(req_params.m_Symbol);

				// The request is removed before any data is sent, so the history request is
				// single-shot and a later UnadviseTransaction with this Id finds nothing to stop.
				m_Requests.RemoveHTReq(Id);

				//Бары
				if ((int)Resolution.TICK == req_params.m_Resolution)
				{
				    // Tick history is unpacked as RTTick and sent as STick records with the V3
				    // event; every other resolution is unpacked as HBar and sent as SBarEx4
				    // records with the V4 event. An empty result sends no data event, only
				    // COMPLETE.
				    var src = Packer.ProtoUnPack<RTTick>(data);
                    var bars = src.Select(d => d.AsSTick(false)).ToArray();

					LogText(string.Format("Send history data ({0} bars) for transaction {1} [{2}, {3}] for Symbol: {4}", bars.Length, Id, req_params.m_start, req_params.m_finish, st_info));

					if (bars.Length > 0 && m_sink2 != null)
					{
						m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3, BarsPack.Bars2Bytes(bars));
					}
				}
				else
				{
				    var src = Packer.ProtoUnPack<HBar>(data);
                    var bars = src.Select(d => d.AsSBarEx4()).ToArray();

					LogText(string.Format("Send history data ({0} bars) for transaction {1} [{2}, {3}] for Symbol: {4}", bars.Length, Id, req_params.m_start, req_params.m_finish, st_info));

					if (bars.Length > 0 && m_sink2 != null)
					{
						m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V4, BarsPack.Bars2Bytes(bars));
					}
				}

				//Закончили передачу данных
				LogText(string.Format("History transaction {0} complete ()", Id));

				// COMPLETE is sent whenever the request existed, even when zero bars arrived, so
				// the host always sees the transaction end.
				if (m_sink2 != null)
					m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE, null);
			}
		}

		/// <summary>
		/// Builds a two-row array whose row 0 holds status codes and row 1 the matching values,
		/// column by column. The code and value lists are always appended in pairs so the columns
		/// stay aligned. Example: a set Time, a non-empty LastTrade, an empty BestAsk and zero
		/// PrevClose, TotalSize and daily values give the codes 1, 2, 524288, 32, 2048, 262144,
		/// 256, 8192 and an array sized [2, 8].
		/// </summary>
		private object[,] GetStatusLine(StatusLine data)
		{
			var statuses = new List<object>();
			var values = new List<object>();

			if (data.Time > DateTime.MinValue)
			{
				statuses.Add(1);
				// Time is split into the whole-day part of its OLE Automation date and the seconds
				// since midnight, e.g. 13:45:30 gives 49530, and is also sent whole under a third
				// code.
				values.Add((int) data.Time.ToOADate());
				statuses.Add(2);
				values.Add((int) data.Time.TimeOfDay.TotalSeconds);
				statuses.Add(524288);
				values.Add(data.Time);
			}

			//Last
			if (!data.LastTrade.IsEmpty)
			{
				// The last trade price is reported under two codes, with its volume narrowed to
				// uint.
				statuses.Add(32);
				values.Add((double) data.LastTrade.Price);
                statuses.Add(2048);
                values.Add((double)data.LastTrade.Price);
				statuses.Add(262144);
                values.Add((uint)data.LastTrade.Volume);
			}

			// PrevClose
			if (data.PrevClose > 0)
			{
				statuses.Add(512);
				values.Add((double) data.PrevClose);
			}

			//LastSizeTotal
			if (data.TotalSize > 0)
			{
				statuses.Add(64);
				values.Add((double)data.TotalSize);
			}

			//Daily Open
			if (data.DailyOpen > 0)
			{
				statuses.Add(4);
				values.Add((double) data.DailyOpen);
			}

			//Daily High
			if (data.DailyHigh > 0)
			{
				statuses.Add(8);
				values.Add((double) data.DailyHigh);
			}

			//Daily Low
			if (data.DailyLow > 0)
			{
				statuses.Add(16);
				values.Add((double) data.DailyLow);
			}

			//Ask
            if (!data.BestAsk.IsEmpty)
            {
                statuses.Add(128);
                values.Add((double)data.BestAsk.Price);
                statuses.Add(4096);
                values.Add((uint)data.BestAsk.Volume);
            }
			
			//Bid
            statuses.Add(256);
            values.Add((double)data.BestBid.Price);
            statuses.Add(8192);
            values.Add((uint)data.BestBid.Volume);

			var result_values = new object[2, statuses.Count];

			for (var i = 0; i < statuses.Count; i++)
			{
				result_values[0, i] = statuses[i];
				result_values[1, i] = values[i];
			}

			return result_values;
		}

		#endregion

		#region IActiveXPlugIn Members

		/// <summary>
		/// Loads settings through the proxy, copies them into the dialog's view model and writes
		/// them back only when the dialog returns true. On OK only VolumeFactor is updated for
		/// existing symbols; SingleOrDefault throws if two settings entries share a symbol. If
		/// settings cannot be read, the proxy's message is shown in a message box.
		/// </summary>
		public void ShowProperties(int Datafeed)
		{
			SettingsDataFeed data = null;
			var msg = string.Empty;
			if (Service.Settings.ShowProperties(out data, out msg) && data != null)
			{
				var dialog = new SettingsView();
				var viewModel = dialog.DataContext as SettingsVM;
				viewModel.htMinuteBarOfTicks = data.HTMinuteBarOfTicks;
				viewModel.ResetRTOnPassive = data.ResetRTOnPassive;
				viewModel.ResetRTOnPassiveSeconds = data.ResetRTOnPassiveSeconds;
				viewModel.IsShowMessageWarning = data.IsShowMessageWarning;
				foreach (var pairData in data.Symbols)
				{
					viewModel.SettingsPairs.Add(new SettingsPair() { Pair = pairData.Symbol, VolumeFactor = pairData.VolumeFactor });
				}						

				// The foreground window becomes the dialog owner so it centres on the host; with
				// no foreground window it centres on the screen.
				var MCHWnd = GetForegroundWindow();

				if (MCHWnd != IntPtr.Zero)
				{
					dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					
					dialog.SetWindowOwner(MCHWnd);
				}
				else
				{
					dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
					
				

				if (dialog.ShowDialog().GetValueOrDefault() == true)
				{
					data.ResetRTOnPassive = viewModel.ResetRTOnPassive;
					data.ResetRTOnPassiveSeconds = viewModel.ResetRTOnPassiveSeconds;
					data.HTMinuteBarOfTicks = viewModel.htMinuteBarOfTicks;
					data.IsShowMessageWarning = viewModel.IsShowMessageWarning;
					foreach (var item in viewModel.SettingsPairs)
					{
						var t = data.Symbols.SingleOrDefault(s => s.Symbol == item.Pair);
						if (t != null)
						{
							t.VolumeFactor = item.VolumeFactor;
						}
					}
					Service.Settings.SetProperties(data);
				}
			}
			else
			{
                System.Windows.MessageBox.Show(msg, global::ProductPathInfo.ProductPathInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			// Runs whether or not the dialog was shown: stops the timer, clears realtime requests,
			// disposes the proxy and stops the processing channel.
			OnUnadvise();
		}

		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Replaces any previous connections listener after releasing its COM reference.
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
		/// Проверяет наличие поддержки определенного вида данных, следует советоваться до начала отсылки данных
		/// </summary>
		/// <param name="_Mode">Режим (RealTime/History)</param>
		/// <param name="Symbol">Код символа</param>
		/// <param name="_Category">Категория представления</param>
		/// <param name="ResolutionSize">Размер таймфрейма</param>
		/// <param name="_Resolution">Таймфрейм</param>
		/// <param name="_Field">Тип данных</param>
		/// <param name="pVal">Поддерживается ли такой источник</param>
		public void IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field, out int pVal)
		{
			//Сначала считаем, что не поддерживается
			pVal = 0;

			// Settings are read through the proxy on each call; if they cannot be read, minute
			// bars built from ticks are treated as off.
			bool isUseMinuteOfTicks = false;
			SettingsDataFeed data = null;
			var msg = string.Empty;
			if (Service.Settings.ShowProperties(out data, out msg) && data != null)
			{
				isUseMinuteOfTicks = data.HTMinuteBarOfTicks;
			}

			//В истории поддерживается: TICK, Minute, Daily (без RTH)
			//В реалтайме поддерживается: Last
			switch ((Resolution) _Resolution)
			{
				//Timeframe = TICK 
				case Resolution.TICK:
					{
						// TICK is supported only at size 1, for mode 1 with any field or for mode
						// 0 with field 201. MINUTE and DAILY need size 1, mode 0 and field 201,
						// and MINUTE is refused when minute bars come from ticks. Any other
						// resolution keeps pVal at 0.
						if (1 == ResolutionSize && (1 == _Mode || (0 == _Mode && 201 == _Field)))
						{
							pVal = 1;
						}
					}
					break;
				//Timeframe = Minute 
				case Resolution.MINUTE:
					{
						if (1 == ResolutionSize && 0 == _Mode && 201 == _Field && !isUseMinuteOfTicks)
						{
							pVal = 1;
						}
					}
					break;
				//Timeframe = Daily
				case Resolution.DAILY:
					{
						if (1 == ResolutionSize && 0 == _Mode && 201 == _Field)
						{
							pVal = 1;
						}
					}
					break;
			}
		}

		#region Log methods

		/// <summary>
		/// The host listener object is also used as the log writer. If the cast or Initialize
		/// fails, the exception is swallowed and m_log_writer may stay set or null, in which case
		/// LogText later creates its own logger.
		/// </summary>
		private void InitLog(object pLogger)
		{
			try
			{
				Utils.ReleaseComRef(ref m_log_writer);
				m_log_writer = (ILogWriter) pLogger;
				m_log_writer.Initialize("TSSupplier", Name);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Creates a logger through COM from a fixed CLSID; any failure returns null instead of
		/// throwing.
		/// </summary>
		private ILogWriter CreateLogger(string _name)
		{
			ILogWriter ret = null;

			try
			{
				ret = (ILogWriter) IxteTo.ComActivator.CreateInstance(Type.GetTypeFromCLSID(new Guid("A68C5A63-39BA-443D-99EA-1B181E342CAC")));
				ret.Initialize("TSSupplier", _name);
			}
			catch
			{
				ret = null;
			}

			return ret;
		}

		#endregion

		/// <summary>
		/// Загрузка Data Feed
		/// </summary>
		/// <param name="pSink">Интерфейс загрузчика</param>
		public void Advise(object pSink)
		{
			// Only m_sink and m_sink2 are released before being replaced. All three casts are
			// taken from the same pSink, so it must implement every listener interface or the cast
			// throws InvalidCastException.
			Utils.ReleaseComRef(ref m_sink);
			Utils.ReleaseComRef(ref m_sink2);

			m_sink = (ItsSupplierListener)pSink;
			m_sink2 = (ItsSupplierListener2)pSink;
			m_status_sink = (ItsStatusLineListener)pSink;

			InitLog(pSink);

			OnAdvise();
		}

		/// <summary>
		/// Выгрузка Data Feed
		/// </summary>
		public void Unadvise()
		{
			// Stops the channel and releases the proxy before the listener references are dropped.
			OnUnadvise();

			Utils.ReleaseComRef(ref m_log_writer);
			Utils.ReleaseComRef(ref m_status_sink);
			Utils.ReleaseComRef(ref m_sink);
			Utils.ReleaseComRef(ref m_sink2);
		}

		/// <summary>
		/// Выводит информацию в лог-файл
		/// </summary>
		/// <param name="s">Текст сообщения</param>
		public void LogText(string s)
		{
			// When no writer exists, creation is retried on every call; if it keeps failing,
			// messages are silently discarded.
			if (m_log_writer == null)
				m_log_writer = CreateLogger(Name);

			if (m_log_writer != null)
				m_log_writer.LogText(s);
		}

		public void AdviseTransaction(int Id, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime, string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
		{
		}

		/// <summary>
		/// The realtime mode offers one resolution code and history offers three. The initial empty
		/// array is always overwritten.
		/// </summary>
		public void GetResolutions(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category, int Exchange, string ExchangeName, out object Answer)
		{
			Answer = new uint[0];

			if (Utils.IsRTMode(_Mode))
			{
				Answer = new uint[] { 1 };
				return;
			}

			Answer = new uint[] { 1, 2, 4 };
		}

		public void GetResolutionSizes(int Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int Category, int Resolution, int Exchange, string ExchangeName, out object Answer)
		{
			Answer = null;
		}

		/// <summary>
		/// Outside realtime mode the answer stays an empty array.
		/// </summary>
		public void GetFields(int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category, int ResolutionSize, int _Resolution, int Exchange, string ExchangeName, out object Answer)
		{
			Answer = new uint[0];

			if (Utils.IsRTMode(_Mode))
			{
				Answer = new uint[] { 202, 200, 201 };
			}
		}

		#endregion

		#region Backfill methods

		/// <summary>
		/// Загрузка механизма истории
		/// </summary>
		/// <param name="TransactionId">Идентификатор транзакции</param>
		/// <param name="Id">Идентификатор запроса</param>
		/// <param name="Datafeed">Целое число, однозначно идентифицирующее подключение. Не может принимать значение 0</param>
		/// <param name="Symbol">Целое число, однозначно идентифицирующее символ. Не может принимать значение 0</param>
		/// <param name="SymbolName">Название символа</param>
		/// <param name="Description">Короткое описание символа</param>
		/// <param name="Category">Категория представления. Одно из значений tagSupplierSymbolCategory</param>
		/// <param name="ResolutionSize">Кратность</param>
		/// <param name="_Resolution">Один из таймфреймов, поддерживаемых источником</param>
		/// <param name="_Field">Это поле задает тип данных, которые будут посылаться в обработчик</param>
		/// <param name="Exchange">Целое число, однозначно идентифицирующее биржу. Не может принимать значение 0</param>
		/// <param name="ExchangeName">Имя биржи</param>
		/// <param name="StartDate">Начальная дата в формате: юлианская дата = год * 10000 + месяц * 100 + день</param>
		/// <param name="StartTime">Начальное время в формате: время = час * 3600 + минуты * 60 + секунды</param>
		/// <param name="FinishDate">Конечная дата в формате: юлианская дата = год * 10000 + месяц * 100 + день</param>
		/// <param name="FinishTime">Конечное время в формате: время = час * 3600 + минуты * 60 + секунды</param>
		/// <param name="Sessions">Сессии в биржевом формате</param>
		/// <param name="SessionsTimeZoneInformation">Часовой пояс, относящийся к биржевым временным параметрам</param>
		/// <param name="ExchangeTimeZoneInformation">Часовой пояс для расширенного времени</param>
		public void AdviseHistory(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string Description, int Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, string ExchangeName, int StartDate, int StartTime, int FinishDate, int FinishTime, string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
		{
			//Если есть такой Symbol
			if (m_Symbols.IsContainsSymbol(SymbolName))
			{
				// The host's Julian date (year * 10000 + month * 100 + day) and seconds-of-day
				// time are turned into a DateTime range that is stored with the request and passed
				// to LoadData. The request is registered before LoadData so that
				// OnHistoryTransaction can find it even if the proxy answers at once.
				SymbolTradeInfo st_info = m_Symbols.GetTradeInfo(SymbolName);

				DateTime dt_start = Utils.JulianDate2DateTime(StartDate, StartTime);
				DateTime dt_finish = Utils.JulianDate2DateTime(FinishDate, FinishTime);

				m_Requests.AddHTReq(Id, SymbolName, _Field, _Resolution, dt_start, dt_finish);

				LogText(string.Format("Process history transaction {0} [{1}, {2}] {3} {4} for {5}", Id, dt_start, dt_finish, ResolutionSize, (Resolution)_Resolution, st_info));

				//Начинаем загрузку
				Service.MarketData.LoadData(new HDataRequest(SymbolName, IxteTo.Utils.FromField((Field) _Field), (Resolution) _Resolution, dt_start, dt_finish, Id), this.OnHistoryTransaction);
			}
			else
			{
				// An unknown symbol still completes the transaction, so the host is not left
				// waiting.
				LogText(string.Format("Process history transaction {0} Error. {1} Not Found", Id, SymbolName));

				//Значит закончена передача данных
				if (m_sink2 != null)
					m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE, null);
			}
		}

		/// <summary>
		/// Загрузка механизма Real Time
		/// </summary>
		/// <param name="TransactionId">Идентификатор транзакции</param>
		/// <param name="Id">Идентификатор запроса</param>
		/// <param name="Datafeed">Целое число, однозначно идентифицирующее подключение. Не может принимать значение 0</param>
		/// <param name="Symbol">Целое число, однозначно идентифицирующее символ. Не может принимать значение 0</param>
		/// <param name="SymbolName">Название символа</param>
		/// <param name="Description">Короткое описание символа</param>
		/// <param name="Category">Категория представления. Одно из значений tagSupplierSymbolCategory</param>
		/// <param name="ResolutionSize">Кратность</param>
		/// <param name="_Resolution">Один из таймфреймов, поддерживаемых источником</param>
		/// <param name="_Field">Это поле задает тип данных, которые будут посылаться в обработчик</param>
		/// <param name="Exchange">Целое число, однозначно идентифицирующее биржу. Не может принимать значение 0</param>
		/// <param name="ExchangeName">Имя биржи</param>
		/// <param name="FinishDate">Конечная дата в формате: юлианская дата = год * 10000 + месяц * 100 + день</param>
		/// <param name="FinishTime">Конечное время в формате: время = час * 3600 + минуты * 60 + секунды</param>
		/// <param name="Sessions">Сессии в биржевом формате</param>
		/// <param name="SessionsTimeZoneInformation">Временная зона биржи</param>
		/// <param name="ExchangeTimeZoneInformation">Временная зона биржи</param>
		public void AdviseRealtime(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string Description, int Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, string ExchangeName, int FinishDate, int FinishTime, string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
		{
			//Если есть такой Symbol
			if (m_Symbols.IsContainsSymbol(SymbolName))
			{
				// Realtime requests are grouped per symbol, and one proxy subscription serves all
				// requests for a symbol and field. The existing requests are checked before this
				// one is added, otherwise the new Id would match itself and no subscription would
				// ever be made.
				SymbolTradeInfo st_info = m_Symbols.GetTradeInfo(SymbolName);

				LogText(string.Format("Process realtime transaction {0} for {1}", Id, st_info));

				// Realtime requests start from the converted zero date; only the finish date
				// matters, since UpdateRT completes the request once a tick reaches it.
				DateTime dt_start = Utils.JulianDate2DateTime(0, 0);
				DateTime dt_finish = Utils.JulianDate2DateTime(FinishDate, FinishTime);
				Boolean bReqTrade = true;
				if (m_Requests.IsContainsSymbolReq(SymbolName))
				{
					SSymbolRequest symData = m_Requests.GetSymbolReq(SymbolName);
					int[] arBarsReq = symData.SBars.ToArray();
					if (arBarsReq.Any())
					{
						foreach (int bar in arBarsReq)
						{
							if (m_Requests.IsContainsRTReq(bar) && m_Requests.GetRTReq(bar).m_Field == _Field)
							{
								bReqTrade = false;
								break;
							}
						}
					}
				}
				m_Requests.AddRTReq(Id, SymbolName, _Field, dt_start, dt_finish);

				if (bReqTrade)
				{
                    Service.MarketData.SubscribeToRT(new RTSymbolRequest(SymbolName, IxteTo.Utils.FromField((Field)_Field)), OnRealTime);
				}
			}
			else
			{
				// Unlike the history case, no COMPLETE event is sent for an unknown symbol.
				LogText(string.Format("Process realtime transaction {0} Error. {1} Not Found", Id, SymbolName));
			}
		}

		#endregion

		#region Properties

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
		/// One connection is reported, so get_ConnectionName is asked only for index 0.
		/// </summary>
		public int ConnectionsNumber
		{
			get { return 1; }
		}

		/// <summary>
		/// Возможность библиотеки поставлять фиды
		/// </summary>
		public int ProvideStatusLine
		{
			// Sums fourteen distinct power-of-two codes, 1 through 8192, giving 16383, a mask with
			// the lowest fourteen bits set.
			get
			{
				int rt = 0;
				rt += 1;
				rt += 2;
				rt += 2048;
				rt += 128;
				rt += 4096;
				rt += 256;
				rt += 8192;

				rt += 4;
				rt += 8;
				rt += 16;

				rt += 32;

				rt += 64;

				rt += 512;

				rt += 1024;

				return rt;
			}
		}
		
		public int IsAscDataFeed
		{
			get { return 0; }
		}

		/// <summary>
		/// Свойство возвращает имя соединения по его индексу
		/// </summary>
		/// <param name="Index">Индекс соедениения для которого определяется его имя, 0..ConnectionsNumber - 1</param>
		/// <returns>Название. Не должно принимать значение NULL.</returns>
		public string get_ConnectionName(int Index)
		{
			// Appends the index to a fixed label, e.g. index 0 yields the label ending in "№0".
			return "My Connection Name №" + Index;
		}

		#endregion

		/// <summary>
		/// Sends a status with the UTC time split like the status line time: the whole-day OLE
		/// Automation date part and the seconds since midnight. m_sink is used without a null
		/// check.
		/// </summary>
		private void UpdateStatus(int Id, ConnectionStatus Status)
		{
			DateTime time = DateTime.UtcNow;
			m_sink.Status(Id, 1, (int)time.ToOADate(), (int)time.TimeOfDay.TotalSeconds, (int)Status);
		}

		private bool bInRTTimer = false;
		/// <summary>
		/// The flag skips a timer tick that arrives while a previous one is still inside the
		/// handler.
		/// </summary>
		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			if (bInRTTimer)
				return;

			bInRTTimer = true;

			bInRTTimer = false;
		}

		private void UpdateRT(SSymbolRequest req, RTTick rtTick)
		{
			// Works on a copy of SBars so that UnadviseTransaction, which UpdateRT may call, can
			// change the group during the loop.
			int[] arBarsReq = req.SBars.ToArray();

			foreach (int bar in arBarsReq)
			{
                if (m_Requests.IsContainsRTReq(bar))
                {
                    UpdateRT(bar, m_Requests.GetRTReq(bar), req, rtTick);
                }
			}
		}

		/// <summary>
		/// A tick before the request's finish time is sent only while the feed is Connected. The
		/// request is first switched to Connected if needed, and the tick goes out only when its
		/// field matches the requested one. A tick at or after the finish time ends the request: it
		/// is unadvised, which may unsubscribe the symbol, and then COMPLETE is sent.
		/// </summary>
		private void UpdateRT(int Id, SBarRequestData req_params, SSymbolRequest data, RTTick rtTick)
		{
			if (m_sink2 == null)
				return;

			if (rtTick.TimeStamp < req_params.m_finish)
			{
				if (m_conn_status != ConnectionStatus.Connected)
				{
					return;
				}

				if (req_params.m_status != ConnectionStatus.Connected)
				{
					fire_connection_status(Id, ConnectionStatus.Connected);
				}

				if ((int)IxteTo.Utils.FromFieldType(rtTick.Data.Field) == req_params.m_Field)
				{
					// Each matching tick is sent as a one-element STick pack followed by an UPDATE
					// event.
					m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3, BarsPack.Bars2Bytes(new[] { rtTick.AsSTick(true) }));
					m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_UPDATE, null);
				}
			}
			else
			{
				UnadviseTransaction(Id);

				m_sink2.OnEvent(Id, tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE, null);
			}

		}

		/// <summary>
		/// For each DOM subscriber of the symbol, a fresh row array sized to that subscriber's
		/// NumRows is filled and sent. The syncDom lock keeps the existence check, the fetch and
		/// the send for one subscriber together, so a concurrent removal cannot slip between them.
		/// </summary>
		private void UpdateDom(SSymbolRequest req, DOMData data)
		{
			int[] arDomReq = req.SDoms.ToArray();

			foreach (int dom in arDomReq)
			{
				lock (syncDom)
				{
					if (m_Requests.IsContainsDomReq(dom))
					{
						SDOMRequestData req_params = m_Requests.GetDomReq(dom);
						SDOMRow[] DOMData = new PoloniexDataFeedProxy.interop.SDOMRow[req_params.m_Req.NumRows];
						if (GetDom(data, ref DOMData))
						{
							req_params.m_pSink.UpdateDOM(dom, DOMData);
						}
					}
				}
			}
		}

		/// <summary>
		/// Заполняет данными DOMData на основании данных Ticks.
		/// </summary>		
		/// <param name="data">Данные, котирует</param>		
		/// <param name="DOMData">Массив для заполнения</param>		
		/// <returns>Есть ли валидные данные для обновления</returns>
		private bool GetDom(DOMData data, ref SDOMRow[] DOMData)
		{
			// Nothing is sent unless both sides have at least one level and both top levels are
			// non-empty.
			if (data.IsEmpty || data.Asks == null || data.Bids == null || !data.Asks.Any() || !data.Bids.Any())
                                    return false;

			var ask = data.Asks.First();
			var bid = data.Bids.First();

			if (ask.IsEmpty || bid.IsEmpty)
				return false;

			// Every row gets the same best ask, best bid and last trade; row i also gets ask and
			// bid level i when it exists and is valid. Example: NumRows 3 with two ask levels
			// fills Ask on rows 0 and 1 while row 2 carries only the shared fields. Flags are
			// built with OR so each row reports exactly the fields it filled.
			for (var i = 0; i < DOMData.Length; i++)
			{
				DOMData[i].Id = i;
				DOMData[i].BestAsk = data.Asks.First().Price;
				DOMData[i].BestBid = data.Bids.First().Price;
				DOMData[i].MarketMaker = "";
				DOMData[i].Operation = EDOMOperation.DOMUpdate;
				DOMData[i].Flags = (int) (EDOMDataFlags.DOM_BESTBID + EDOMDataFlags.DOM_BESTASK + EDOMDataFlags.DOM_MMID);

				if (!data.LastTrade.IsEmpty && data.LastTrade.IsValid)

				{

					DOMData[i].Last = data.LastTrade.Price;
					DOMData[i].Flags |= (int) EDOMDataFlags.DOM_LAST;

					if (data.LastTrade.Volume > 0)
					{
						DOMData[i].LastSize = (float) data.LastTrade.Volume;
						DOMData[i].Flags |=  (int)EDOMDataFlags.DOM_LASTSIZE;
					}
				}

				if (i < data.Asks.Length && !data.Asks[i].IsEmpty && data.Asks[i].IsValid)
				{
					var pData = data.Asks[i];

					DOMData[i].Ask = pData.Price;
					DOMData[i].AskTime = data.TimeStamp;
					DOMData[i].Flags |=  (int)(EDOMDataFlags.DOM_ASK + EDOMDataFlags.DOM_ASKTIME);
					if (pData.Volume > 0)
					{
						DOMData[i].AskSize = (float) pData.Volume;
						DOMData[i].Flags |=  (int) EDOMDataFlags.DOM_ASKSIZE;
					}
				}

				if (i < data.Bids.Length && !data.Bids[i].IsEmpty && data.Bids[i].IsValid)
				{
					var pData = data.Bids[i];
					DOMData[i].Bid = pData.Price;
					DOMData[i].BidTime = data.TimeStamp;
					DOMData[i].Flags |= (int) (EDOMDataFlags.DOM_BID + EDOMDataFlags.DOM_BIDTIME);
					
					if (pData.Volume > 0)
					{
						DOMData[i].BidSize = (float) pData.Volume;
						DOMData[i].Flags |=  (int) EDOMDataFlags.DOM_BIDSIZE;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Starts the processing channel before the timer so that queued work can run.
		/// </summary>
		private void OnAdvise()
		{
			m_process_chnl.Start();

			StartTimerMonitor();
		}

		private void OnUnadvise()
		{
			StopTimerMonitor();

			m_Requests.ClearRT();

			dispose_service();

			m_process_chnl.Stop(false);
		}

		/// <summary>
		/// The field is cleared through service_inner before Dispose, so the connection handler is
		/// detached first and the next Service access builds a new proxy.
		/// </summary>
		protected void dispose_service()
		{
			var _service = m_service;
			service_inner = null;
			if (_service != null)
			{
				_service.Dispose();
			}
		}

		#region Timer

		private void StartTimerMonitor()
		{
			if (m_RTTimer == null)
			{
				// One timer is created per Advise cycle with a one-second interval; it is created
				// only when none exists.
				m_RTTimer = new Timer();
				m_RTTimer.Elapsed += this.OnTimedEvent;
				m_RTTimer.Interval = 1000;
				m_RTTimer.Enabled = true;
			}
		}

		private void StopTimerMonitor()
		{
			if (m_RTTimer != null)
			{
				m_RTTimer.Elapsed -= this.OnTimedEvent;
				m_RTTimer = null;
			}
		}

		#endregion

		/// <summary>
		/// Отменяет транзакцию
		/// </summary>
		/// <param name="Id">Идентификатор, передавашийся в Advise, который собираются удалить</param>
		public void UnadviseTransaction(int Id)
		{
			// Realtime and history Ids are checked in turn; an Id in neither is ignored. The
			// request is removed before the remaining requests of its symbol are scanned, so the
			// proxy subscription for that field is dropped only when this was its last request.
			if (m_Requests.IsContainsRTReq(Id))
			{
				SBarRequestData req_params = m_Requests.GetRTReq(Id);
				String sSymName = req_params.m_Symbol;
				Boolean bReqUn = true;
				m_Requests.RemoveRTReq(Id);
				if (m_Requests.IsContainsSymbolReq(sSymName))
				{
					SSymbolRequest symData = m_Requests.GetSymbolReq(sSymName);
					int[] arBarsReq = symData.SBars.ToArray();
					if (arBarsReq.Any())
					{
						foreach (int bar in arBarsReq)
						{
							if (m_Requests.IsContainsRTReq(bar) && m_Requests.GetRTReq(bar).m_Field==req_params.m_Field)
							{
								bReqUn = false;
								break;
							}
						}
					}
				}
				if (bReqUn)
                    Service.MarketData.UnSubscribeFromRT(new RTSymbolRequest(sSymName, IxteTo.Utils.FromField((Field)req_params.m_Field)), OnRealTime);

				LogText(string.Format("Process realtime transaction {0} Complete()", Id));
			}
			else if (m_Requests.IsContainsHTReq(Id))
			{
				SBarRequestData req_params = m_Requests.GetHTReq(Id);

				// The stop request is built from the stored parameters so that it matches the
				// LoadData call made in AdviseHistory.
				Service.MarketData.StopLoadData(new HDataRequest(req_params.m_Symbol, IxteTo.Utils.FromField((Field)req_params.m_Field), (Resolution)req_params.m_Resolution, req_params.m_start, req_params.m_finish, Id), this.OnHistoryTransaction);

				m_Requests.RemoveHTReq(Id);
			}
		}

		/// <summary>
		/// Загрузка механизма StatusLine
		/// </summary>
		/// <param name="Id">Идентификатор запроса</param>
		/// <param name="Datafeed">Целое число, однозначно идентифицирующее подключение. Не может принимать значение 0</param>
		/// <param name="Symbol">Целое число, однозначно идентифицирующее символ. Не может принимать значение 0</param>
		/// <param name="SymbolName">Название символа</param>
		/// <param name="_Description">Короткое описание символа</param>
		/// <param name="_Category">Категория представления. Одно из значений tagSupplierSymbolCategory</param>
		/// <param name="ResolutionSize">Кратность</param>
		/// <param name="_Resolution">Один из таймфреймов, поддерживаемых источником</param>
		/// <param name="_Field">Это поле задает тип данных, которые будут посылаться в обработчик</param>
		/// <param name="Exchange">Целое число, однозначно идентифицирующее биржу. Не может принимать значение 0</param>
		/// <param name="ExchangeName">Имя биржи</param>
		/// <param name="_Sessions">Сессии в биржевом формате</param>
		/// <param name="SessionsTimeZoneInformation">Часовой пояс, относящийся к биржевым временным параметрам</param>
		public void AdviseStatusLine(int Id, int Datafeed, int Symbol, string SymbolName, string _Description, int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, string ExchangeName, string _Sessions, string SessionsTimeZoneInformation)
		{
			//Если есть такой Symbol
			if (m_Symbols.IsContainsSymbol(SymbolName))
			{
				// One status-line subscription serves a symbol; the check happens before this Id
				// is added so the first request subscribes.
				Boolean bReqSL = true;
				if (m_Requests.IsContainsSymbolReq(SymbolName))
				{
					SSymbolRequest symData = m_Requests.GetSymbolReq(SymbolName);
					if (symData.SStatuses.Any())
					{
						bReqSL = false;
					}
				}
				m_Requests.AddStatusReq(Id, SymbolName);

				if (bReqSL)
                    Service.MarketData.SubscribeSL(new SymbolRequest(SymbolName), OnStatusLine);

				LogText(string.Format("Process StatusLine transaction {0} for {1}", Id, m_Symbols.GetTradeInfo(SymbolName)));
			}
			else
			{
				LogText(string.Format("Process StatusLine transaction {0} Error. {1} Not Found", Id, SymbolName));
			}
		}

		/// <summary>
		/// Отменяет транзакцию
		/// </summary>
		/// <param name="Id">Идентификатор, передавашийся в Advise, который собираются удалить</param>
		public void UnadviseStatusLine(int Id)
		{
			if (m_Requests.IsContainsStatusReq(Id))
			{
				// The Id is removed first, so any remaining entry in SStatuses means another
				// request still needs the subscription.
				SStatusRequestData req_params = m_Requests.GetStatusReq(Id);
				String sSymName = req_params.m_Symbol;
				Boolean bReqUn = true;
				m_Requests.RemoveStatusReq(Id);
				if (m_Requests.IsContainsSymbolReq(sSymName))
				{
					SSymbolRequest symData = m_Requests.GetSymbolReq(sSymName);
					if (symData.SStatuses.Any())
					{
						bReqUn = false;
					}
				}
				if (bReqUn)
                  Service.MarketData.UnSubscribeSL(new SymbolRequest(sSymName), OnStatusLine);

				LogText(string.Format("Process StatusLine transaction {0} Complete()", Id));
			}
		}

		/// <summary>
		/// Sends one status line to a single Id.
		/// </summary>
		private void UpdateStatusLine(int Id, StatusLine data)
		{
			m_status_sink.StatusLine(Id, GetStatusLine(data));
		}

		private void UpdateStatusLine(SSymbolRequest req, StatusLine data)
		{
			// The status line array is built once and shared by every status request of the
			// symbol. The Id list is copied first and each Id is checked again, so one removed in
			// the meantime is skipped.
			object[,] DOMData = GetStatusLine(data);

			var stats = new int[req.SStatuses.Length];
			req.SStatuses.CopyTo(stats, 0);

			foreach (int i in stats)
			{
                if (m_Requests.IsContainsStatusReq(i))
                {
                    m_status_sink.StatusLine(i, DOMData);
                }
			}
		}

		#region ItsSupplierAdding Members

		/// <summary>
		/// Provide adding symbols from this data feed
		/// </summary>
		public void IsProvideAddingSymbols(out int pVal)
		{
			pVal = 1;
		}

		/// <summary>
		/// Run adding symbols
		/// </summary>
		public void DoAddingSymbols(int Datafeed, object Portfolio)
		{
		}

		#endregion

		#region ItsSupplierAdding2 Members

		public int CanSaveToStorage()
		{
			return 1;
		}

		public int CanReadFromStorage()
		{
			return 1;
		}

		#endregion

		#region Create symbol list

		/// <summary>
		/// Every property, including tick trend support, is reported as false.
		/// </summary>
		public void GetProperty(tagSupplierProperties Property, out object Value)
		{
			switch (Property)
			{
				case tagSupplierProperties.TS_SUPPLIER_PROPERTY_SUPPORT_TICK_TREND:
					Value = false;
					break;
				default:
					Value = false;
					break;
			}
		}

		public void AdviseSymbolList(object pSink)
		{
			// Replaces any earlier symbol-list listener after releasing its COM reference.
			Utils.ReleaseComRef(ref m_sym_list_sink);

			m_sym_list_sink = (ItsSymbolListSupplierListener) pSink;
		}

		public void UnadviseSymbolList()
		{
			// Also tears down the channel, timer and proxy, like Unadvise, but releases only the
			// logger and symbol-list listener.
			OnUnadvise();

			Utils.ReleaseComRef(ref m_log_writer);
			Utils.ReleaseComRef(ref m_sym_list_sink);
		}

		public void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues)
		{
			// Fields and FieldValues are parallel string arrays; each filter value is found at the
			// index of its field name. A missing name makes IndexOf return -1 and GetValue throw.
			var fieldNames = (string[]) Fields;
			var fieldVal = (string[]) FieldValues;

			string mask_symbol = "";
			string mask_exchange = "";
			SymbolCategory mask_category = SymbolCategory.Stock;

			mask_symbol = (String) fieldVal.GetValue(Array.IndexOf(fieldNames, SL_SYMBOL));
			mask_exchange = (String) fieldVal.GetValue(Array.IndexOf(fieldNames, SL_EXCHANGE));
			mask_category = SymbolCategory2String.FromString((String) fieldVal.GetValue(Array.IndexOf(fieldNames, SL_CATEGORY)));

			// The empty-value marker for exchange is replaced by the supplier's own exchange name
			// before searching.
			if (SL_EMPTYVALUE == mask_exchange)
			{
				mask_exchange = SupplierSymbols.GetExchangeName();
			}

			SymbolInfo[] data = m_Symbols.Find(mask_symbol, mask_exchange, mask_category);

			// A match sends the packed symbol list; no match reports status -1 with a text
			// message.
			if (data.Length > 0)
			{
				//Success.
				m_sym_list_sink.DataChanged(Id, SymbolInfoPack.SymbolInfo2Bytes(data));
			}
			else
			{
				m_sym_list_sink.StatusChanged(Id, -1, "No Symbols");
			}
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

		#region Implementation of ITsSupplierDOM

		/// <summary>
		/// Загрузка механизма DOM
		/// </summary>
		/// <param name="pSink">Интерфейс получателя</param>
		/// <param name="DOMRequest">Структура, содержащая параметры запроса DOM @см SDOMRequest</param>
		public void SubscribeDOM(object pSink, SDOMRequest DOMRequest)
		{
			//Если есть такой Symbol
			if (m_Symbols.IsContainsSymbol(DOMRequest.SymbolName))
			{
				// One DOM subscription per symbol serves all subscribers; it is requested with the
				// first subscriber's NumRows, and later subscribers reuse it while each gets rows
				// sized to its own request in UpdateDom.
				Boolean bReqDom = true;
				if (m_Requests.IsContainsSymbolReq(DOMRequest.SymbolName))
				{
					SSymbolRequest symData = m_Requests.GetSymbolReq(DOMRequest.SymbolName);
					if (symData.SDoms.Any())
					{
						bReqDom = false;
					}
				}
				m_Requests.AddDomReq(pSink, DOMRequest);

				if (bReqDom)
                    Service.MarketData.SubscribeDOM(new  DOMSymbolRequest(DOMRequest.SymbolName, DOMRequest.NumRows), OnDom);

				SymbolTradeInfo st_info = m_Symbols.GetTradeInfo(DOMRequest.SymbolName);

				LogText(string.Format("Process DOM transaction {0} for {1}", DOMRequest.TransactionId, st_info));
			}
			else
			{
				LogText(string.Format("Process DOM transaction {0} Error. {1} Not Found", DOMRequest.TransactionId, DOMRequest.SymbolName));
			}
		}

		/// <summary>
		/// Прекращение загрузки механизма DOM
		/// </summary>
		/// <param name="TransactionId">Идентификатор транзакции</param>
		public void UnsubscribeDOM(int TransactionId)
		{
			// The request is removed before checking the symbol's remaining DOM subscribers, so
			// the proxy subscription ends only with the last one; the unsubscribe request carries
			// zero rows.
			if (m_Requests.IsContainsDomReq(TransactionId))
			{
				SDOMRequestData req_params = m_Requests.GetDomReq(TransactionId);
				String sSymName = req_params.m_Req.SymbolName;
				m_Requests.RemoveDomReq(TransactionId);
				Boolean bReqUnDom = true;
				if (m_Requests.IsContainsSymbolReq(sSymName))
				{
					SSymbolRequest symData = m_Requests.GetSymbolReq(sSymName);
					if (symData.SDoms.Any())
					{
						bReqUnDom = false;
					}
				}
				if (bReqUnDom)
                    Service.MarketData.UnSubscribeDOM(new DOMSymbolRequest(sSymName, 0), OnDom);
               

				LogText(string.Format("Process DOM transaction {0} Complete()", TransactionId));
			}
		}

		#endregion
	}
}
