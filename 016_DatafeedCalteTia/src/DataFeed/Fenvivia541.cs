/*
 * Implements a COM-visible datafeed plug-in that a host calls through four supplier interfaces and
 * that calls the host back through listener sinks the host hands in. Each interface method casts
 * its integer arguments to the datafeed enums, resolves symbols and transactions through the
 * shared static center_, logs the call when the matching log flag is set, and delegates to a
 * private On* helper. Every exception is caught and written to the log, never passed back to the
 * host. Subscriptions (history, realtime, status line, DOM) become transaction objects that are
 * added to center_, announced through center_.Advise and then started; unsubscribing looks the
 * transaction up, removes it, calls center_.Unadvise and stops it. The internal forwarders at the
 * end reach the host only after Advise, AdviseConnectionsStatus or AdviseSymbolList have stored
 * the sink they use.
 */
using System;
using kwFendetroProxyInterop;
using SvcGuide;
using IxteTo.DataFeeds;
using System.Text;
using System.Runtime.InteropServices;

//Assembly:Datafeed
namespace DataFeed
{
	#region Fenvivia541 Class
	/// <summary>
	/// COM clients find this class by the fixed Guid and ProgId, so a host that refers to the
	/// current values would no longer find it if either changed. AutoDual makes .NET generate a
	/// class interface that can be bound early or through IDispatch.
	/// </summary>
	[Guid("059A6358-14FF-4ABD-B9D7-40C2B9CCCFAC")]
	[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	[ProgIdAttribute("DataFeed.kwCalteTia.12")]
	public class Fenvivia64V2 :
		ItsSupplier,
		ItsSupplierEx,
		ItsSymbolListSupplier,
		ItsSupplierDOM
	{
		#region Fields

		/// <summary>
		/// Returned by ItsSupplier.Name and passed as the second argument whenever Log.MC_writer is
		/// initialized, in Advise, the Version getter and AdviseSymbolList.
		/// </summary>
		public const string m_Name = "Harbor Securities64";
		/// <summary>
		/// Passed as the first Initialize argument only when this class creates its own LogWriter,
		/// in the Version getter and AdviseSymbolList. When the host supplies the writer, Advise
		/// passes a fixed literal instead.
		/// </summary>
		private const string m_MC = "";
		/// <summary>
		/// Used as the log title. Advise turns it into "PF &lt;process name&gt;" once PublicWork
		/// logging is on.
		/// </summary>
		private const string m_ShortName = "PF";
		private const string m_Vendor = "Harbor Securities";
		//
		private ItsSupplierListener m_sink;
		/// <summary>
		/// Same host object as m_sink, cast to the second listener interface.
		/// ItsSupplierListener2_OnEvent forwards events through it.
		/// </summary>
		public ItsSupplierListener2 m_sink2;
		/// <summary>
		/// Also taken from the Advise argument. It is read on a thread-pool thread by
		/// ItsStatusLineListener_StatusLine.
		/// </summary>
		private ItsStatusLineListener m_status_sink;
		/// <summary>
		/// Set by AdviseConnectionsStatus and released by UnadviseConnectionsStatus. Read
		/// synchronously by ItsConnectionsListener_Status.
		/// </summary>
		private ItsConnectionsListener m_conn_status_sink;
		/// <summary>
		/// Held between AdviseSymbolList and UnadviseSymbolList. Symbol lookup results reach the
		/// host through it.
		/// </summary>
		private ItsSymbolListSupplierListener m_sym_list_sink;
		/// <summary>
		/// Filled once in the constructor and returned unchanged by ItsSupplier.Description.
		/// </summary>
		private String m_Description = "";
		/// <summary>
		/// Column names searched for in the Fields array of AdviseSymbolListTransaction. The value
		/// at the matching position in FieldValues becomes the symbol, exchange or category text.
		/// </summary>
		const string SL_SYMBOL = "SYMBOL_NAME";
		const string SL_EXCHANGE = "EXCHANGE";
		const string SL_CATEGORY = "SEC_TYPE";
		const string SL_EMPTYVALUE = "EMPTY_VALUE";

		/// <summary>
		/// Static, so every instance of this class in the process shares one set of transactions,
		/// symbols and guide parameters. That sharing is why OnUnadvise checks
		/// center_.PlugInRefCount before clearing the log writer.
		/// </summary>
		internal static DatafeedCenter center_ = new DatafeedCenter();
		#endregion

		#region Construction
		/// <summary>
		/// Sets logging defaults before the host makes any call: PublicWork only, no ODS output,
		/// and no writer until Advise or a lazy creation installs one. Then it builds the
		/// description and may override MCFlag from the registry. The empty catch means none of
		/// these steps can make construction fail.
		/// </summary>
		public Fenvivia64V2()
		{
			// 初始化
			Log.Title = m_ShortName;
			Log.MCFlag = LogFlag.PublicWork;
			Log.ODSFlag = LogFlag.NOTHING;
			Log.MC_writer = null;
			// 輸出模式
			try
			{
				// The key is opened under HKEY_CURRENT_USER, so the log-flag override is per
				// Windows user. The format string has no placeholders and yields the path
				// unchanged.
				string regpath = string.Format(@"Software\IxteTo\President BraraVex64\Datafeeds\KWAYV2");
				// GetVersion supplies the four-part assembly version placed after "Ver". The rest
				// of the text is fixed.
				m_Description = string.Format(
					"Harbor Securities BraraVex行情元件 x64 Ver{0}\r\n" +
					"\r\n" +
					"資料提供：台灣證券交易所、台灣期貨交易所、櫃買中心\r\n" +
					"系統提供：Lumen Systems股份有限公司\r\n" +
					"\r\n" +
					"所有資訊以台灣證券交易所、台灣期貨交易所、櫃買中心公告資料為準\r\n" +
					"本系統內容僅供參考，恕不負責任何投資損益及法律責任",
					GetVersion);
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regpath);
				if (key != null)
				{
					// The current MCFlag is the default, so a missing "MC" value keeps PublicWork.
					// If the value exists but is not a DWORD, the (int) cast throws, the empty
					// catch swallows it, and MCFlag stays as set above.
					Log.MCFlag = Log.Int2Flag((int)key.GetValue("MC", (int)Log.MCFlag));
				}
			}
			catch
			{
			}
		}
		#endregion

		#region ItsSupplier Support Static
		/// <summary>
		/// The host passes one object that must implement ItsSupplierListener, ItsSupplierListener2
		/// and ItsStatusLineListener. The casts run in order, so if one throws, the fields after it
		/// keep their earlier values and the exception is logged.
		/// </summary>
		void ItsSupplier.Advise(object pSink)
		{
			try
			{
				Utils.ReleaseComRef<ItsSupplierListener>(ref m_sink);
				m_sink = (ItsSupplierListener)pSink;
				Utils.ReleaseComRef<ItsSupplierListener2>(ref m_sink2);
				m_sink2 = (ItsSupplierListener2)pSink;
				m_status_sink = (ItsStatusLineListener)pSink;
				// The same object may also act as the log writer. When it does, logging is routed
				// to the host and a CycleQueue of 1024 entries is installed. When the cast fails,
				// the inner catch logs it and Advise carries on without host logging.
				try
				{
					Log.MC_writer = (ILogWriter)pSink;
					Log.MC_writer.Initialize(@"TSSupplier", m_Name);
					Log.LogQueue = new CycleQueue(1024);
				}
				catch (System.Exception ex)
				{
					Log.Write(ex);
				}
				if (Log.IsLog(LogFlag.PublicWork))
				{
					// Adds the host's process name and id to the title and log, which separates
					// output when several processes load this plug-in.
					System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
					Log.Title = string.Format(@"{0} {1}", m_ShortName, p.ProcessName);
					Log.Write(LogFlag.PublicWork, string.Format(@"PID={0} Name={1}", p.Id, p.ProcessName));
					Log.Write(LogFlag.PublicWork, string.Format(@"Version={0}", GetVersion));
				}
				// Clears the guide's ReloadCommoditys_ flag on every Advise.
				OnAdvise();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// Releases no sink. It logs and lets OnUnadvise decide whether to drop the log writer.
		/// </summary>
		void ItsSupplier.Unadvise()
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, @"ItsSupplier.Unadvise");
				}
				//
				OnUnadvise();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// The datafeed id is resolved through center_, but the settings dialog opened by
		/// OnShowProperties edits the shared guide parameters.
		/// </summary>
		void ItsSupplier.ShowProperties(int Datafeed)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.ShowProperties Datafeed={0}", Datafeed));
				}
				//
				Datafeed datafeed = center_.GetDatafeed(Datafeed);
				OnShowProperties(datafeed);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// A second call replaces the earlier sink after releasing it. Datafeed is only logged.
		/// </summary>
		void ItsSupplier.AdviseConnectionsStatus(int Datafeed, object pSink)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.AdviseConnectionsStatus Datafeed={0}", Datafeed));
				}
				Utils.ReleaseComRef<ItsConnectionsListener>(ref m_conn_status_sink);
				m_conn_status_sink = (ItsConnectionsListener)pSink;
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// The pSink argument is ignored. Whatever sink is currently stored is released.
		/// </summary>
		void ItsSupplier.UnadviseConnectionsStatus(int Datafeed, object pSink)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.UnadviseConnectionsStatus Datafeed={0}", Datafeed));
				}
				Utils.ReleaseComRef<ItsConnectionsListener>(ref m_conn_status_sink);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field, out int pVal)
		{
			// Preset to 0, so any exception below answers "not provided" to the host.
			pVal = 0;
			try
			{
				RequestMode mode = (RequestMode)_Mode;
				SymbolCategory category = (SymbolCategory)_Category;
				Resolution resolution = (Resolution)_Resolution;
				IxteTo.DataFeeds.Field field = (IxteTo.DataFeeds.Field)_Field;
				// The symbol is fetched by id only for the log message. It may be null, which the
				// log handles, and OnIsProvide does not use it.
				Symbol symb = center_.GetSymbol(Symbol);
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplier.IsProvide Mode={0} Symb={6}({1}) Cate={2} ReslSize={3} Resl={4} Field={5}",
						Log.str_enum<RequestMode>(mode), Symbol,
						Log.str_enum<SymbolCategory>(category), ResolutionSize,
						Log.str_enum<IxteTo.DataFeeds.Resolution>(resolution), Log.str_enum<IxteTo.DataFeeds.Field>(field),
						symb == null ? "" : symb.Name
						);
					Log.Write(LogFlag.MCInterface, message);
				}
				// Only resolution and size decide the answer. For example, tick or minute with
				// size 1 gives 1, minute with size 5 gives 0, and day with any size gives 0.
				pVal = OnIsProvide(mode, category, ResolutionSize, resolution, field, symb);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.AdviseTransaction(int Id, int Datafeed, int Symbol, string SymbolName,
			string _Description, int _Category, int ResolutionSize, int _Resolution, int _Field,
			int Exchange, string ExchangeName,
			int StartDate, int StartTime, int FinishDate, int FinishTime,
			string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
		{
			// 已由ItsSupplierEx.AdviseHistory與ItsSupplierEx.AdviseRealtime過度
		}
		void ItsSupplier.UnadviseTransaction(int Id)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.UnadviseTransaction Id={0}", Id));
				}
				// The order is lookup, remove from center_, notify, then stop. After removal, no
				// further lookup by this Id finds the transaction.
				TransactionBase tran = center_.GetTransaction(Id);
				center_.TransactionRemove(Id);
				// Receives null when the Id is unknown. Its "as" cast then yields null and it does
				// nothing, and the else branch below logs the miss.
				OnUnadviseTransaction(tran);
				//
				if (tran != null)
				{
					tran.WorkStop();
				}
				else
				{
					if (Log.IsLog(LogFlag.PublicWork))
					{
						Log.Write(LogFlag.PublicWork, string.Format(@"ItsSupplier.UnadviseTransaction Id={0}, Not find the transaction", Id));
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.GetResolutions(
			int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
			int _Category, int Exchange, string ExchangeName,
			out Object Answer)
		{
			Answer = null;
			// Answer stays null if the symbol lookup, ImplExchange or conversion throws.
			try
			{
				RequestMode mode = (RequestMode)_Mode;
				SymbolCategory category = (SymbolCategory)_Category;
				Symbol symb = center_.GetSymbol(Symbol, category, SymbolName, _Description);
				//
				symb.ImplExchange(Exchange);
				//
				Resolution[] resolutions = OnGetResolutions(symb, mode);
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplier.GetResolutions Mode={0} Datafeed={1} Symb={2} SymbN={3} Desc={4} Cate={5} Exch={6} ExchN={7} Answer={8}",
						Log.str_enum<RequestMode>(mode), Datafeed, Symbol, SymbolName, _Description, Log.str_enum<SymbolCategory>(category),
						Exchange, ExchangeName, Log.str_enum_array<Resolution>(resolutions)
						);
					Log.Write(LogFlag.MCInterface, message);
				}
				//
				Answer = Utils.Convert(resolutions);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.GetResolutionSizes(
			int Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
			int Category, int Resolution, int Exchange, string ExchangeName,
			out Object Answer)
		{
			// OnGetResolutionSizes always yields a one-element uint array holding 1. Unlike
			// resolutions and fields, it is returned boxed, without Utils.Convert.
			Answer = null;
			try
			{
				RequestMode mode = (RequestMode)Mode;
				SymbolCategory category = (SymbolCategory)Category;
				Resolution resolution = (Resolution)Resolution;
				Symbol symb = center_.GetSymbol(Symbol, category, SymbolName, _Description);
				//
				symb.ImplExchange(Exchange);
				//
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplier.GetResolutionSizes Mode={0} Datafeed={1} Symb={2} SymbN={3} Desc={4} Cate={5} Resl={6} Exch={7} ExchN={8} Answer={9}",
						Log.str_enum<RequestMode>(mode), Datafeed, Symbol, SymbolName, _Description,
						Log.str_enum<SymbolCategory>(category), Log.str_enum<IxteTo.DataFeeds.Resolution>(resolution),
						Exchange, ExchangeName, Answer
						);
					Log.Write(LogFlag.MCInterface, message);
				}
				//
				Answer = OnGetResolutionSizes(symb, mode, resolution);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.GetFields(
			int _Mode, int Datafeed, int Symbol, string SymbolName, string _Description,
			int _Category, int ResolutionSize, int _Resolution, int Exchange, string ExchangeName,
			out object Answer)
		{
			// OnGetFields always yields a single eF_TRADE, whatever the symbol, mode or
			// resolution.
			Answer = null;
			try
			{
				RequestMode mode = (RequestMode)_Mode;
				SymbolCategory category = (SymbolCategory)_Category;
				IxteTo.DataFeeds.Resolution resolution = (IxteTo.DataFeeds.Resolution)_Resolution;
				Symbol symb = center_.GetSymbol(Symbol, category, SymbolName, _Description);
				//
				symb.ImplExchange(Exchange);
				//
				IxteTo.DataFeeds.Field[] fields = OnGetFields(symb, mode, ResolutionSize, resolution);
				//
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplier.GetFields Mode={0} Datafeed={1} Symb={2} SymbN={3} Desc={4} Cate={5} ReslSize={6} Resl={7} Exch={8} ExchN={9} Answer={10}",
						Log.str_enum<RequestMode>(mode), Datafeed, Symbol, SymbolName, _Description,
						Log.str_enum<SymbolCategory>(category), ResolutionSize, Log.str_enum<IxteTo.DataFeeds.Resolution>(resolution),
						Exchange, ExchangeName, Log.str_enum_array<IxteTo.DataFeeds.Field>(fields)
						);
					Log.Write(LogFlag.MCInterface, message);
				}
				Answer = Utils.Convert(fields);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.AdviseStatusLine(int Id, int Datafeed, int Symbol, string SymbolName, string _Description,
			int _Category, int ResolutionSize, int _Resolution, int _Field,
			int Exchange, string ExchangeName,
			string _Sessions, string SessionsTimeZoneInformation)
		{
			try
			{
				// The same Id becomes both identifiers of the transaction, since status lines have
				// no separate transaction id.
				SymbolCategory category = (SymbolCategory)_Category;
				IxteTo.DataFeeds.Resolution resolution = (IxteTo.DataFeeds.Resolution)_Resolution;
				IxteTo.DataFeeds.Field field = (IxteTo.DataFeeds.Field)_Field;
				Symbol symb = center_.GetSymbol(Symbol, category, SymbolName, _Description);
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplier.AdviseStatusLine Id={0} Datafeed={1} Symb={2} SymbN={3} Desc={4} Cate={5} ReslSize={6} Resl={7} Field={8} Exch={9} ExchN={10} STZI={11} Sess={12}",
						Id, Datafeed, Symbol, SymbolName, _Description, Log.str_enum<SymbolCategory>(category), ResolutionSize,
						Log.str_enum<IxteTo.DataFeeds.Resolution>(resolution), Log.str_enum<IxteTo.DataFeeds.Field>(field),
						Exchange, ExchangeName, SessionsTimeZoneInformation, _Sessions
						);
					Log.Write(LogFlag.MCInterface, message);
				}
				//
				symb.ImplExchange(Exchange, ExchangeName, _Sessions, SessionsTimeZoneInformation);
				StatusLineParameter parameter = new StatusLineParameter(this, ResolutionSize, resolution, field);
				TransactionStatusLine tran = new TransactionStatusLine(center_, Id, Id, symb, parameter);
				// The transaction is registered before OnAdviseStatusLine and WorkStart, so
				// UnadviseStatusLine can find it by Id as soon as it is running.
				center_.TransactionAdd(tran);
				OnAdviseStatusLine(tran);
				tran.WorkStart();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.UnadviseStatusLine(int Id)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.UnadviseStatusLine Id={0}", Id));
				}
				// The direct cast assumes the Id belongs to a status-line transaction. Removal
				// happens before WorkStop, matching the other unsubscribe paths.
				TransactionStatusLine tran = (TransactionStatusLine)center_.GetTransaction(Id);
				center_.TransactionRemove(Id);
				OnUnadviseStatusLine(tran);
				tran.WorkStop();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplier.IsProvideAddingSymbols(out int pVal)
		{
			// Always reports 1, yet DoAddingSymbols below only logs and ignores the Portfolio it
			// receives.
			pVal = 1;
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.IsProvideAddingSymbols pVal={0}", pVal));
			}
		}
		void ItsSupplier.DoAddingSymbols(int Datafeed, object Portfolio)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.DoAddingSymbols Datafeed={0}", Datafeed));
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		int ItsSupplier.CanSaveToStorage()
		{
			// Both storage queries return the constant 1 and do nothing else.
			int ret = 1;
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.CanSaveToStorage ret={0}", ret));
			}
			return ret;
		}
		int ItsSupplier.CanReadFromStorage()
		{
			int ret = 1;
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.CanReadFromStorage ret={0}", ret));
			}
			return ret;
		}

		string ItsSupplier.Name
		{
			get
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.Name ret={0}", m_Name));
				}
				return m_Name;
			}
		}
		string ItsSupplier.ShortName
		{
			get
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.ShortName ret={0}", m_ShortName));
				}
				return m_ShortName;
			}
		}
		string ItsSupplier.Description
		{
			get
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.Description ret={0}", m_Description));
				}
				return m_Description;
			}
		}
		string ItsSupplier.Version
		{
			get
			{
				// Besides returning the version, this getter creates a local LogWriter when none
				// exists. A host that asks for the version before Advise therefore still gets
				// logging.
				string ret = GetVersion;
				if (Log.MC_writer == null)
				{
					Log.MC_writer = new LogWriter();
					Log.MC_writer.Initialize(m_MC, m_Name);
				}
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.Version ret={0}", ret));
				}
				return ret;
			}
		}
		private string GetVersion
		{
			get
			{
				Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
				return ver.ToString(4);
			}
		}
		string ItsSupplier.Vendor
		{
			get
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.Vendor ret={0}", m_Vendor));
				}
				return m_Vendor;
			}
		}
		int ItsSupplier.ConnectionsNumber
		{
			get
			{
				// OnConnectionsNumber returns 1. The 0 preset is what the host gets if it throws.
				int ret = 0;
				try
				{
					ret = OnConnectionsNumber();
					if (Log.IsLog(LogFlag.MCInterface))
					{
						Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.ConnectionsNumber ret={0}", ret));
					}
				}
				catch (System.Exception ex)
				{
					Log.Write(ex);
				}
				return ret;
			}
		}
		int ItsSupplier.ProvideStatusLine
		{
			get
			{
				// Zero, meaning no status-line fields, is reported when OnProvideStatusLine
				// throws.
				StatusLineFields ret = (StatusLineFields)0;
				try
				{
					ret = OnProvideStatusLine();
					if (Log.IsLog(LogFlag.MCInterface))
					{
						Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.ProvideStatusLine ret={0}", Log.str_enum<StatusLineFields>(ret)));
					}
				}
				catch (System.Exception ex)
				{
					Log.Write(ex);
				}
				return (int)ret;
			}
		}
		int ItsSupplier.IsAscDataFeed
		{
			get
			{
				// Constant 0, logged and returned.
				int ret = 0;
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.IsAscDataFeed ret={0}", ret));
				}
				return ret;
			}
		}
		//
		string ItsSupplier.get_ConnectionName(int Index)
		{
			// Empty string on failure. Otherwise, for example, Index 0 becomes "ArkConn0".
			string ret = string.Empty;
			try
			{
				ret = OnGetConnectionName(Index);
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplier.get_ConnectionName Index={0} ret={1}", Index, ret));
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
			return ret;
		}
		#endregion

		#region ItsSupplierEx Support Static
		void ItsSupplierEx.AdviseHistory(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string Description,
			int Category, int ResolutionSize, int _Resolution, int _Field,
			int Exchange, string ExchangeName,
			int StartDate, int StartTime, int FinishDate, int FinishTime,
			string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
		{
			try
			{
				// TransactionId and Id are stored separately on the transaction, unlike the
				// status-line path, which passes Id twice.
				Datafeed datafeed = center_.GetDatafeed(Datafeed);
				SymbolCategory category = (SymbolCategory)Category;
				Resolution resolution = (Resolution)_Resolution;
				IxteTo.DataFeeds.Field field = (IxteTo.DataFeeds.Field)_Field;
				Symbol symb = center_.GetSymbol(Symbol, category, SymbolName, Description);
				// Sessions are applied before the exchange, and both before the start and finish
				// conversions below. This way ToLocal runs on a symbol that already carries the
				// strings from this request.
				symb.ImplSessions(Sessions, SessionsTimeZoneInformation);
				symb.ImplExchange(Exchange, ExchangeName, Sessions, ExchangeTimeZoneInformation);
				//
				DateTime Start = symb.ToLocal(StartDate, StartTime);
				DateTime Finish = symb.ToLocal(FinishDate, FinishTime);
				ChartsParameter parameter = new ChartsParameter(this, RequestMode.eRM_History, ResolutionSize, resolution, field, Start, Finish);
				TransactionCharts tran = new TransactionCharts(center_, TransactionId, Id, symb, parameter);
				//
				center_.TransactionAdd(tran);
				OnAdviseHistory(tran);
				tran.WorkStart();
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplierEx.AdviseHistory TranId={0} Id={1} Datafeed={2} Symb={3} SymbN={4} Desc={5} Cate={6} ReslSize={7} Resl={8} Field={9} Exch={10} ExchN={11} StartDT={12} FinishDT={13} STZI={14} Sess={15} ETZI={16}",
						TransactionId, Id, Datafeed, Symbol, SymbolName, Description, Log.str_enum<SymbolCategory>(category), ResolutionSize,
						Log.str_enum<IxteTo.DataFeeds.Resolution>(resolution), Log.str_enum<IxteTo.DataFeeds.Field>(field),
						Exchange, ExchangeName, DateTimeKit.toYMDHmSs(Start), DateTimeKit.toYMDHmSs(Finish), SessionsTimeZoneInformation,
						//
						// 如果觀察到 Sessions 有問題, 就把它的值改成 "" 再看看行為是不是有差.
						// 有些 datafeed 元件, 如果 Sessions 是空值, 它就嘗試去和 IQFeed 要一個公版的 Session.
						// 這樣的結果, 通常會得到和正確值不同的資料時間, 行為看起來是不規律的.
						//
						Sessions,
						ExchangeTimeZoneInformation
						);
					Log.Write(LogFlag.MCInterface, message);
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplierEx.AdviseRealtime(int TransactionId, int Id, int Datafeed, int Symbol, string SymbolName, string Description,
			int Category, int ResolutionSize, int _Resolution, int _Field,
			int Exchange, string ExchangeName,
			int FinishDate, int FinishTime,
			string Sessions, string SessionsTimeZoneInformation, string ExchangeTimeZoneInformation)
		{
			try
			{
				Datafeed datafeed = center_.GetDatafeed(Datafeed);
				SymbolCategory category = (SymbolCategory)Category;
				Resolution resolution = (Resolution)_Resolution;
				IxteTo.DataFeeds.Field field = (IxteTo.DataFeeds.Field)_Field;
				Symbol symb = center_.GetSymbol(Symbol, category, SymbolName, Description);
				symb.ImplSessions(Sessions, SessionsTimeZoneInformation);
				symb.ImplExchange(Exchange, ExchangeName, Sessions, ExchangeTimeZoneInformation);
				//
				DateTime Start = DateTime.MinValue;
				DateTime Finish = symb.ToLocal(FinishDate, FinishTime);
				// Tick keeps DateTime.MinValue, with no lower bound. Minute rounds the current UTC
				// time up to the next whole minute, so 09:30:42 becomes 09:31:00 before ToLocal.
				// Day takes UTC midnight of the current date, then ToLocal. Any other resolution
				// falls through and keeps DateTime.MinValue.
				switch (resolution)
				{
				case Resolution.eR_TICK:
					Start = DateTime.MinValue;
					break;
				case Resolution.eR_MINUTE:
					Start = DateTime.UtcNow + new TimeSpan(0, 1, 0);
					Start = new DateTime(Start.Year, Start.Month, Start.Day, Start.Hour, Start.Minute, 0);
					Start = symb.ToLocal(Start);
					break;
				case Resolution.eR_DAY:
					Start = DateTime.UtcNow;
					Start = Start.Date;
					Start = symb.ToLocal(Start);
					break;
				}
				// This path logs before building the transaction, so the request is logged even if
				// creating or starting it fails.
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplierEx.AdviseRealtime TranId={0} Id={1} Datafeed={2} Symb={3} SymbN={4} Desc={5} Cate={6} ReslSize={7} Resl={8} Field={9} Exch={10} ExchN={11} Start={12} Finish={13} STZI={14} Sess={15} ETZI={16}",
						TransactionId, Id, Datafeed, Symbol, SymbolName, Description, Log.str_enum<SymbolCategory>(category), ResolutionSize,
						Log.str_enum<IxteTo.DataFeeds.Resolution>(resolution), Log.str_enum<IxteTo.DataFeeds.Field>(field),
						Exchange, ExchangeName, DateTimeKit.toYMDHmSs(Start), DateTimeKit.toYMDHmSs(Finish), SessionsTimeZoneInformation, Sessions, ExchangeTimeZoneInformation
						);
					Log.Write(LogFlag.MCInterface, message);
				}
				ChartsParameter parameter = new ChartsParameter(this, RequestMode.eRM_RealTime, ResolutionSize, resolution, field, Start, Finish);
				TransactionCharts tran = new TransactionCharts(center_, TransactionId, Id, symb, parameter);
				center_.TransactionAdd(tran);
				OnAdviseRealtime(tran);
				tran.WorkStart();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplierEx.GetProperty(kwFendetroProxyInterop.tagSupplierProperties Property, out object Value)
		{
			// The false preset is what the host gets if OnGetProperty throws. OnGetProperty
			// returns true only for kwLoadHistoryAlwaysReverseDirection.
			Value = false;
			try
			{
				Value = OnGetProperty(Property);
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplierEx.GetProperty Property={0} Value={1}", Log.str_enum<kwFendetroProxyInterop.tagSupplierProperties>(Property), Value));
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region ItsSymbolListSupplier Members
		void ItsSymbolListSupplier.AdviseSymbolList(object pSink)
		{
			try
			{
				// Same lazy writer creation as the Version getter, so a host that only uses symbol
				// lookup still gets a log.
				if (Log.MC_writer == null)
				{
					Log.MC_writer = new LogWriter();
					Log.MC_writer.Initialize(m_MC, m_Name);
				}
				if (Log.IsLog(LogFlag.MCInterface))
				{
					System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.AdviseSymbolList PID={0} Name={1}", p.Id, p.ProcessName));
				}
				// The previous symbol-list sink is released before the new one is stored.
				// OnAdviseSymbolList then asks center_ to reload its symbol list.
				Utils.ReleaseComRef<ItsSymbolListSupplierListener>(ref m_sym_list_sink);
				m_sym_list_sink = (ItsSymbolListSupplierListener)pSink;
				OnAdviseSymbolList();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSymbolListSupplier.UnadviseSymbolList()
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.UnadviseSymbolList"));
				}
				// The sink is released before center_.Unadvise runs, so lookup results that arrive
				// afterwards have no sink to reach.
				Utils.ReleaseComRef<ItsSymbolListSupplierListener>(ref m_sym_list_sink);
				OnUnadviseSymbolList();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSymbolListSupplier.AdviseSymbolListTransaction(int Id, object Fields, object FieldValues)
		{
			try
			{
				// Fields and FieldValues are parallel string arrays. The log loop indexes values
				// by field position, so a shorter values array throws here and the exception is
				// logged.
				string[] sFields = (string[])Fields;
				string[] sFieldVals = (string[])FieldValues;
				if (Log.IsLog(LogFlag.MCInterface))
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendFormat(@"ItsSymbolListSupplier.AdviseSymbolListTransaction Id={0} Count={1}", Id, sFields.Length);
					for (int i = 0; i < sFields.Length; i++)
					{
						sb.AppendFormat(@" {0}={1}", sFields[i], sFieldVals[i]);
					}
					Log.Write(LogFlag.MCInterface, sb.ToString());
				}
				OnAdviseSymbolListTransaction(Id, sFields, sFieldVals);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSymbolListSupplier.UnadviseSymbolListTransaction(int Id)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.UnadviseSymbolListTransaction Id={0}", Id));
				}
				OnUnadviseSymbolListTransaction(Id);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// These capability queries return nothing to the host. Each one only logs its arguments.
		/// </summary>
		void ItsSymbolListSupplier.IsAllSymbolsLookupSupported(string Category)
		{
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.IsAllSymbolsLookupSupported Cate={0}", Category));
			}
		}
		void ItsSymbolListSupplier.IsFilterFieldSupported(string Category, string Field)
		{
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.IsFilterFieldSupported Cate={0} Field={1}", Category, Field));
			}
		}
		void ItsSymbolListSupplier.IsFilterSupported(string Category, object Fields)
		{
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.IsFilterSupported Cate={0}", Category));
			}
		}
		void ItsSymbolListSupplier.IsMaskLookupSupported(string Category)
		{
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.IsMaskLookupSupported Cate={0}", Category));
			}
		}
		void ItsSymbolListSupplier.IsShortSymbolNames(string Category)
		{
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.IsShortSymbolNames Cate={0}", Category));
			}
		}
		void ItsSymbolListSupplier.IsSymbolCategorySupported(string Category)
		{
			if (Log.IsLog(LogFlag.MCInterface))
			{
				Log.Write(LogFlag.MCInterface, string.Format(@"ItsSymbolListSupplier.IsSymbolCategorySupported Cate={0}", Category));
			}
		}
		#endregion

		#region ItsSupplierDOM Members
		void ItsSupplierDOM.SubscribeDOM(object pSink, SDOMRequest DOMRequest)
		{
			try
			{
				// DOM requests identify the symbol by name, not id. The session is forced to
				// Week24h7d, and exchange id 0 is used with the request's exchange name.
				SymbolCategory category = (SymbolCategory)DOMRequest.Category;
				Symbol symb = center_.GetSymbol(category, DOMRequest.SymbolName, DOMRequest.Description);
				symb.ImplSessions(Sessions.Week24h7d, DOMRequest.ExchangeTimeZoneInformation);
				symb.ImplExchange(0, DOMRequest.ExchangeName, Sessions.Week24h7d, DOMRequest.ExchangeTimeZoneInformation);
				if (Log.IsLog(LogFlag.MCInterface))
				{
					string message = string.Format(
						@"ItsSupplierDOM.SubscribeDOM Cate={0} Desc={1} ExchN={2} ETZI={3} NumRows={4} SymbN={5} TranId={6}",
						Log.str_enum<SymbolCategory>((SymbolCategory)DOMRequest.Category), DOMRequest.Description, DOMRequest.ExchangeName, DOMRequest.ExchangeTimeZoneInformation, DOMRequest.NumRows, DOMRequest.SymbolName, DOMRequest.TransactionId
						);
					Log.Write(LogFlag.MCInterface, message);
				}
				// The host's DOM sink goes into the transaction's parameter, not into a field of
				// this class, so each DOM subscription keeps its own sink.
				DOMParameter parameter = new DOMParameter(pSink, DOMRequest);
				TransactionDOM tran = new TransactionDOM(center_, DOMRequest.TransactionId, DOMRequest.TransactionId, symb, parameter);
				center_.TransactionAdd(tran);
				OnSubscribeDOM(tran);
				tran.WorkStart();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		void ItsSupplierDOM.UnsubscribeDOM(int TransactionId)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCInterface))
				{
					Log.Write(LogFlag.MCInterface, string.Format(@"ItsSupplierDOM.UnsubscribeDOM TranId={0}", TransactionId));
				}
				// The direct cast assumes the id was created by SubscribeDOM. The transaction is
				// removed, announced to center_ and then stopped, like the other unsubscribe
				// paths.
				TransactionDOM tran = (TransactionDOM)center_.GetTransaction(TransactionId);
				center_.TransactionRemove(TransactionId);
				OnUnsubscribeDOM(tran);
				tran.WorkStop();
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region ItsSupplierListener Interface Support
		internal void ItsSupplierListener_Status(int Id, IxteTo.DataFeeds.RequestMode Mode, DateTime Date, int Status)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCListener))
				{
					string message = string.Format(
						@"ItsSupplierListener.Status Id={0} Mode={1} Date={2} Status={3}",
						Id, Log.str_enum<IxteTo.DataFeeds.RequestMode>(Mode), DateTimeKit.toYMDHmSs(Date), Log.str_enum<IxteTo.DataFeeds.ConnectionStatus>((IxteTo.DataFeeds.ConnectionStatus)Status)
						);
					Log.Write(LogFlag.MCListener, message);
				}
				// The DateTime is split into two integers. The whole part of the OLE Automation
				// date gives the day, and TimeOfDay gives seconds since midnight, so 13:45:30 is
				// sent as 49530.
				m_sink.Status(Id, (int)Mode, (int)Date.ToOADate(), (int)Date.TimeOfDay.TotalSeconds, Status);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region ItsSupplierListener2 Interface Support
		internal void ItsSupplierListener2_OnEvent(int Id, kwFendetroProxyInterop.tagSupplierEvent _Event, object Data)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCListener))
				{
					Log.Write(LogFlag.MCListener, string.Format(@"ItsSupplierListener2.OnEvent Id={0} Event={1}", Id, Log.str_enum<kwFendetroProxyInterop.tagSupplierEvent>(_Event)));
				}
				// The event and its data pass to the host unchanged. Only the log renders the
				// event as a name.
				m_sink2.OnEvent(Id, _Event, Data);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region ItsStatusLineListener Interface Support
		internal void ItsStatusLineListener_StatusLine(int Id, object Data)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCListener))
				{
					Log.Write(LogFlag.MCListener, string.Format(@"ItsStatusLineListener.StatusLine Id={0}", Id));
				}
				// Delivery runs on a thread-pool thread, so the caller does not wait on the host,
				// and the order of successive status lines is not guaranteed. The inner catch
				// exists because exceptions on that thread never reach the outer one.
				System.Threading.ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					try
					{
						m_status_sink.StatusLine(Id, Data);
					}
					catch (System.Exception ex)
					{
						Log.Write(ex);
					}
				});
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region ItsConnectionsListener Interface Support
		internal void ItsConnectionsListener_Status(int Date, int Time, int Index, int Status)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCListener))
				{
					Log.Write(LogFlag.MCListener, string.Format(@"ItsConnectionsListener.Status Date={0} Time={1} Index={2} Status={3}", Date, Time, Index, Status));
				}
				// Unlike status lines, connection status is delivered synchronously on the
				// caller's thread.
				m_conn_status_sink.Status(Date, Time, Index, Status);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region ItsSymbolListSupplierListener Support
		internal void ItsSymbolListSupplierListener_DataChanged(int Id, object Data)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCListener))
				{
					Log.Write(LogFlag.MCListener, string.Format(@"ItsSymbolListSupplierListener.DataChanged Id={0}", Id));
				}
				// Called by OnAdviseSymbolListTransaction with packed lookup results. An exception
				// from the host or a missing sink is only logged.
				m_sym_list_sink.DataChanged(Id, Data);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		internal void ItsSymbolListSupplierListener_StatusChanged(int Id, int Code, object Data)
		{
			try
			{
				if (Log.IsLog(LogFlag.MCListener))
				{
					Log.Write(LogFlag.MCListener, string.Format(@"ItsSymbolListSupplierListener.StatusChanged Id={0} Code={1}", Id, Code));
				}
				// Used for the "No Symbols" reply with code -1 when a lookup finds nothing.
				m_sym_list_sink.StatusChanged(Id, Code, Data);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region Support (Static Methods)
		private void OnAdvise()
		{
			// Every Advise sets the guide's ReloadCommoditys_ to false.
			center_.Guide.ReloadCommoditys_ = false;
		}
		private void OnUnadvise()
		{
			// The writer is dropped only when center_ reports a PlugInRefCount of zero. Otherwise
			// it stays, because Log and center_ are shared by everything else in the process.
			int refCount = center_.PlugInRefCount;
			if (refCount == 0)
			{
				Log.MC_writer = null;
			}
		}
		private void OnShowProperties(Datafeed datafeed)
		{
			// The dialog is prefilled with the guide's current parameters. Only OK saves them to
			// storage and then replaces center_.Guide.Params, and cancelling leaves both
			// untouched.
			Settings settings = new Settings(center_.Guide.Params, EnBrokerage.Datafeed);
			if (System.Windows.Forms.DialogResult.OK == settings.ShowDialog())
			{
				ConnectionParams.SaveToStorage(settings.Params, EnBrokerage.Datafeed);
				center_.Guide.Params = settings.Params;
			}
		}
		private int OnIsProvide(RequestMode mode, SymbolCategory cate, int resolutionSize, IxteTo.DataFeeds.Resolution resolution, IxteTo.DataFeeds.Field field, Symbol symb)
		{
			// Tick and minute are accepted only with size 1, matching the single size that
			// GetResolutionSizes reports. Every other resolution gets 0.
			if (resolution == IxteTo.DataFeeds.Resolution.eR_TICK || resolution == IxteTo.DataFeeds.Resolution.eR_MINUTE)
			{
				if (1 != resolutionSize) return 0;
				return 1;
			}
			return 0;
		}
		private void OnUnadviseTransaction(TransactionBase tran)
		{
			{
				// Only chart transactions in history or realtime mode call center_.Unadvise here.
				// Other transaction types, other modes and a null tran do nothing.
				TransactionCharts charts = tran as TransactionCharts;
				if (charts != null)
				{
					switch(charts.Parameter.Mode)
					{
					case RequestMode.eRM_History:
						Log.Write(LogFlag.PublicWork, string.Format(@"[History] Unadvise Id={0}", tran.ToStringId()));
						center_.Unadvise();
						break;
					case RequestMode.eRM_RealTime:
						Log.Write(LogFlag.PublicWork, string.Format(@"[Realtime] Unadvise Id={0} Symbol=[{1}]", tran.ToStringId(), tran.Symbol.ToString()));
						center_.Unadvise();
						break;
					}
				}
			}
		}
		//
		private Resolution[] OnGetResolutions(Symbol symb, RequestMode mode)
		{
			// An empty array is returned for a history-only request on a symbol the guide has no
			// data field for.
			Resolution[] resolutions = new Resolution[0];
			//
			SvcGuide.MiddSymbol item = null;
			// With an exchange set, the guide is searched by exchange and symbol name. Otherwise
			// it is searched by symbol name alone.
			if (symb.Exchange != null)
			{
				item = center_.Guide.GetSymbolItem(symb.Exchange.Name, symb.Name);
			}
			else
			{
				item = center_.Guide.GetSymbolItem(symb.Name);
			}
			// When there is no guide item or its MdcField is 0, realtime and history-and-realtime
			// requests get tick and minute. When MdcField is nonzero, every mode gets tick only.
			if (item == null || item.MdcField == 0)
			{
				if (RequestMode.eRM_HistoryAndRealtime == mode || RequestMode.eRM_RealTime == mode)
				{
					resolutions = new Resolution[]{
                        Resolution.eR_TICK,
                        Resolution.eR_MINUTE
				    };
				}
			}
			else
			{
				resolutions = new Resolution[] { Resolution.eR_TICK };
			}
			//
			return resolutions;
		}
		private uint[] OnGetResolutionSizes(Symbol symb, RequestMode mode, Resolution resolution)
		{
			// Always a single size of 1, regardless of symbol, mode or resolution.
			uint[] resolutionSizes = new uint[] { 1 };
			//
			return resolutionSizes;
		}
		private IxteTo.DataFeeds.Field[] OnGetFields(Symbol symb, RequestMode mode, int resolutionSize, Resolution resolution)
		{
			IxteTo.DataFeeds.Field[] fields = new IxteTo.DataFeeds.Field[] { IxteTo.DataFeeds.Field.eF_TRADE };
			//
			return fields;
		}
		//
		// TransactionStatusLine related:
		private void OnAdviseStatusLine(TransactionStatusLine tran)
		{
			if(Log.IsLog(LogFlag.PublicWork))
			{
				Log.Write(LogFlag.PublicWork, string.Format(@"[StatusLine] Advise {0}", tran.ToString()));
			}
			// Status-line, history and realtime subscriptions call center_.Advise with true. Only
			// DOM passes false.
			center_.Advise(true);
		}
		private void OnUnadviseStatusLine(TransactionStatusLine tran)
		{
			if(Log.IsLog(LogFlag.PublicWork))
			{
				Log.Write(LogFlag.PublicWork, string.Format(@"[StatusLine] Unadvise Id={0} Symbol=[{1}]", tran.ToStringId(), tran.Symbol.ToString()));
			}
			// Each unsubscribe path calls center_.Unadvise once, pairing with the Advise call made
			// on subscribe.
			center_.Unadvise();
		}
		//
		private int OnConnectionsNumber()
		{
			return 1;
		}
		private StatusLineFields OnProvideStatusLine()
		{
			// Reports whatever status-line fields TransactionStatusLine declares statically, so
			// the host's expectations follow that class.
			return TransactionStatusLine.ProvideStatusLine;
		}
		private string OnGetConnectionName(int Index)
		{
			return "ArkConn" + Index;
		}
		//
		// TransactionCharts related:
		private void OnAdviseHistory(TransactionCharts tran)
		{
			if(Log.IsLog(LogFlag.PublicWork))
			{
				Log.Write(LogFlag.PublicWork, string.Format(@"[History] Advise {0}", tran.ToString()));
			}
			// Called after the transaction is already in center_ and before WorkStart.
			center_.Advise(true);
		}
		private void OnAdviseRealtime(TransactionCharts tran)
		{
			if(Log.IsLog(LogFlag.PublicWork))
			{
				Log.Write(LogFlag.PublicWork, string.Format(@"[Realtime] Advise {0}", tran.ToString()));
			}
			center_.Advise(true);
		}
		//
		private bool OnGetProperty(kwFendetroProxyInterop.tagSupplierProperties Property)
		{
			// The only supplier property reported as true. Every other property gets false.
			if (Property == kwFendetroProxyInterop.tagSupplierProperties.kwLoadHistoryAlwaysReverseDirection)
			{
				return true;
			}
			return false;
		}
		private void OnAdviseSymbolList()
		{
			center_.ReloadSymbols();
		}
		private void OnUnadviseSymbolList()
		{
			center_.Unadvise();
		}
		private void OnAdviseSymbolListTransaction(int Id, string[] sFields, string[] sFieldVals)
		{
			// Each value is found at the position of its column name in sFields. If a name is
			// absent, IndexOf returns -1, GetValue throws, and the exception is logged by
			// AdviseSymbolListTransaction without any reply to the host.
			string strSymbol = (string)sFieldVals.GetValue(Array.IndexOf(sFields, SL_SYMBOL));
			string strExchange = (string)sFieldVals.GetValue(Array.IndexOf(sFields, SL_EXCHANGE));
			SymbolCategory cate = SymbolCategory2String.FromString((string)sFieldVals.GetValue(Array.IndexOf(sFields, SL_CATEGORY)));
			SymbolInfo[] fsymbolinfos;
			// With FindLimit set, the search is capped at 999 results. Otherwise -1 is passed as
			// the cap.
			if (center_.Guide.Params.FindLimit)
			{
				fsymbolinfos = center_.Find(strSymbol, strExchange, cate, 999);
			}
			else
			{
				fsymbolinfos = center_.Find(strSymbol, strExchange, cate, -1);
			}
			// Matches are packed into bytes and sent as DataChanged. An empty result is reported
			// through StatusChanged with code -1 instead.
			if (fsymbolinfos.Length != 0)
			{
				ItsSymbolListSupplierListener_DataChanged(Id, SymbolInfoPack.SymbolInfo2Bytes(fsymbolinfos));
			}
			else
			{
				ItsSymbolListSupplierListener_StatusChanged(Id, -1, @"No Symbols");
			}
		}
		private void OnUnadviseSymbolListTransaction(int Id)
		{
		}
		private void OnSubscribeDOM(TransactionDOM tran)
		{
			if (Log.IsLog(LogFlag.PublicWork))
			{
				Log.Write(LogFlag.PublicWork, string.Format(@"[DOM] Advise {0}", tran.ToString()));
			}
			// DOM is the only subscription that calls center_.Advise with false. Status line,
			// history and realtime all pass true.
			center_.Advise(false);
		}
		private void OnUnsubscribeDOM(TransactionDOM tran)
		{
			if (Log.IsLog(LogFlag.PublicWork))
			{
				Log.Write(LogFlag.PublicWork, string.Format(@"[DOM] Unadvise Id={0}", tran.ToStringId()));
			}
			center_.Unadvise();
		}
		#endregion
	}
	#endregion
}
