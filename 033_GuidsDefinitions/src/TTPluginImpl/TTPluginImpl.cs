/*
 * Bridges a host trading application and a separate TT service process: the host calls in through
 * the COM-visible plugin interfaces, and the plugin forwards those calls to a duplex WCF client
 * over a named pipe. The service calls back through ITTServiceCallback, and those callbacks are
 * converted into host events on m_adviser or m_adviser3. Connect registers the client under an id
 * built from the connection parameters, and later calls reuse m_CID as that id. Real-time
 * subscriptions, cached accounts and symbol mappings are kept in instance dictionaries shared
 * between host calls and service callbacks. Initialize must run before Connect, because every host
 * notification goes through the adviser fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Diagnostics;

using TTATPlugin.TTServiceRef;
using ATPluginInterfaceInterop;
using TTDataFeedInterop;
using IxteTo.Common;
using System.IO;

using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace TTATPlugin
{
	#region interface
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("64707FE3-6366-4879-BE6A-193C2875FCC0")]
	[ProgId("TT.TTAutoTradingPlugin.1")]
	[ComVisible(true)]
	public sealed partial class TTPluginImpl : ITTServiceCallback, MTPA_ITPSerializable, IEmailSettingsLocal, MTPA_ITradingPlugin, MTPA_ITradingPlugin3,
		MTPA_ITradingPluginSymbology, MTPA_ITradingPluginSymbology3, MTPA_ITradingPluginInfo, MTPA_ITradingPluginInfo2, MTPA_ITradingPluginInfo3, MTPA_ITraderPropertiesInfo,
		MTPA_IPluginPropertiesInfo, MTPA_ITradingPluginOrdersModify, MTPA_ITradingPluginOrders3Modify
	{
		/// <summary>
		/// Messages sent to this addressee are dropped in TTInfo rather than forwarded to the host.
		/// </summary>
		private const int PluginHostAddressee = 2;
		/// <summary>
		/// Tick field code mapped to ptTrade by toTickType.
		/// </summary>
		private const int LastPriceField = 201;
		/// <summary>
		/// Tick field code mapped to ptBid by toTickType; any other non-negative code becomes
		/// ptOffer.
		/// </summary>
		private const int BidPriceField = 200;

		/// <summary>
		/// COM object created in the constructor; TTInfo uses it to send a mail when the connection
		/// is lost.
		/// </summary>
		private ILocalEmailSettingsDlgShow m_mailSender;
		/// <summary>
		/// Same host object as m_adviser3, seen through the older interface; real-time ticks and
		/// the unsupported-category warning go through it.
		/// </summary>
		private MTPA_HOST_ITradingPluginEvents m_adviser;
		private MTPA_HOST_ITradingPluginEvents3 m_adviser3;
		/// <summary>
		/// Last state reported by the service; IsConnected reads it, and unadvise_services forces
		/// it to csError.
		/// </summary>
		private EConnectionStates m_connectionState;
		/// <summary>
		/// Set after Connect hands the request to the service, so the next OnConnectionState is
		/// treated as the login result.
		/// </summary>
		private bool m_login_initiated;
		private ITTProxy m_proxy;
		private ITTService m_client;
		/// <summary>
		/// Client id sent with every service call; it is the trimmed app key followed by the key
		/// type.
		/// </summary>
		private string m_CID;
		/// <summary>
		/// Tracks whether a Register is outstanding, so Disconnect, Connect and Uninitialize
		/// unregister only once.
		/// </summary>
		private bool m_client_registered;

	#region ITTServiceCallback
		/// <summary>
		/// The message text "CL" or "CR" marks connection loss or restoration; any other text is
		/// passed to the host as is, with code cast to the message type.
		/// </summary>
		public void TTInfo(int code, int addressee, string message)
		{
			try
			{
				if (addressee == PluginHostAddressee)
					return;

				if (message == "CL")
				{
					Trace.TraceInformation("!!! TT Connection lost.");
					// On loss, the host gets a message, the state drops to csConnecting rather
					// than csProblems, and a notification mail is sent.
					m_adviser3.OnMessage(0, (MTPA_MessageType)code, MTPA_ErrorCodes.ecUnknownError, Resource.ConnectionLost);
					m_adviser3.OnConnectionState(MTPA_ConnectionState.csConnecting, "");
					m_mailSender.SendMail("TT2020 Broker", Resource.ConnectionLost, null);
				}
				else if (message == "CR")
				{
					Trace.TraceInformation("!!! TT Connection restored.");
					m_adviser3.OnMessage(0, (MTPA_MessageType)code, MTPA_ErrorCodes.ecUnknownError, Resource.ConnectionRestored);
					m_adviser3.OnConnectionState(MTPA_ConnectionState.csConnected, "");
				}
				else
				{
					m_adviser3.OnMessage(0, (MTPA_MessageType)code, MTPA_ErrorCodes.ecUnknownError, message);
				}
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Handles state changes pushed by the service. The first change after Connect reports
		/// login success or failure and clears m_login_initiated; if that first change is neither
		/// connected nor error, nothing reaches the host. Later changes are mapped through
		/// _2ConnectionState.
		/// </summary>
		public void OnConnectionState(int state)
		{
			m_connectionState = (EConnectionStates)state;
			Trace.TraceInformation("!!! TT Connection state = {0}", m_connectionState);
			if (m_login_initiated)
			{
				m_login_initiated = false;
				if (m_connectionState == EConnectionStates.csConnected)
				{
					m_adviser3.OnMessage(0, MTPA_MessageType.mtInformation, MTPA_ErrorCodes.ecUnknownError, Resource.ConnectionOK);
					m_adviser3.OnConnectionState(MTPA_ConnectionState.csConnected, "");
				}

				if (m_connectionState == EConnectionStates.csError)
				{
					m_adviser3.OnMessage(0, MTPA_MessageType.mtError, MTPA_ErrorCodes.ecConnectionFailed, Resource.ConnectionFailed);
					m_adviser3.OnConnectionState(MTPA_ConnectionState.csProblems, "");
					return;
				}
			}
			else
			{
				m_adviser3.OnConnectionState(_2ConnectionState(m_connectionState), "");
			}
		}

		/// <summary>
		/// Both csError and csTooManyConnections become csProblems; every other state, including
		/// unknown values, is reported as csConnecting.
		/// </summary>
		private MTPA_ConnectionState _2ConnectionState(EConnectionStates _state)
		{
			switch (_state)
			{
				case EConnectionStates.csConnected:
					return MTPA_ConnectionState.csConnected;
				case EConnectionStates.csError:
				case EConnectionStates.csTooManyConnections:
					return MTPA_ConnectionState.csProblems;
				default:
					return MTPA_ConnectionState.csConnecting;
			}
		}

		/// <summary>
		/// Has the same parameters as OnOrderState, so that method can be called through a
		/// delegate.
		/// </summary>
		private delegate void order_state(string account, string symbolHash, int id, int q, int qFilled, int action, double limitPrice, double stopPrice,
			double executionPrice, int state, string brokerID, int TIFType, DateTime TIFDate);

		/// <summary>
		/// Rebuilds a host order from the flat values sent by the service and reports its status.
		/// </summary>
		public void OnOrderState(string account, string symbolHash, int id, int q, int qFilled, int action, double limitPrice, double stopPrice,
			double executionPrice, int state, string brokerID, int TIFType, DateTime TIFDate)
		{
			try
			{
				MTPA_SOrder3 order = new MTPA_SOrder3();
				order.Action = (MTPA_OrdrActn)action;
				// A price of zero or less counts as absent. For example, limit 0 and stop 1.5 give
				// ocStop, limit 10 and stop 0 give ocLimit, and both positive give ocStopLimit.
				order.Category = limitPrice <= 0 ? (stopPrice <= 0 ? MTPA_OrdrCtgry.ocMarket : MTPA_OrdrCtgry.ocStop) : (stopPrice <= 0 ? MTPA_OrdrCtgry.ocLimit : MTPA_OrdrCtgry.ocStopLimit);
				order.Type = MTPA_OrdrType.otRegular;
				order.LimitPrice = limitPrice;
				order.StopPrice = stopPrice;
				order.Quantity = q;
				order.TIFType = (MTPA_OrdrTimeInForce)TIFType;
				order.TIFGTDDate = TIFDate;
				order.FromEntryID = 0;
				order.ReplacedOrderID = 0;

				Trace.TraceInformation("!!! TT !!! OrderState {0}-{1}-{2}-{3}-{4}, is {5}, Q={6}, S={7}, L={8}", symbolHash, account, id,
					((MTPA_OrdrsStatus)state).ToString(), brokerID, ((MTPA_OrdrActn)action).ToString(), q, stopPrice, limitPrice);

				// executionPrice fills both fill-price arguments, and the order id from the
				// service is passed unchanged.
				m_adviser3.OnOrderState(symbolHash, account, id, order, (MTPA_OrdrsStatus)state, qFilled, executionPrice, executionPrice, brokerID, "");
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Negative field codes are dropped before any lookup.
		/// </summary>
		public void OnRealTime(RTTick tick)
		{
			if (tick.Field < 0)
				return;
			try
			{
				// Only hashes with a live SubscribeToRT count reach the host, so ticks that arrive
				// after the last unsubscribe are ignored.
				if (m_subscribes.ContainsKey(tick.SymbolHash))
				{
					if(m_log_prices)
						Trace.TraceInformation("!!! TT !!! {0} price for {1} = {2}.", toTickType(tick.Field).ToString(), tick.SymbolHash, tick.Price);
					
					// A zero price is sent to the host as double.MaxValue.
					m_adviser.OnRealTime(tick.SymbolHash, toTickType(tick.Field), tick.Price == 0 ? double.MaxValue : tick.Price);
				}
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		public void OnStatusLine(SLData data)
		{
		}

		public void OnHistoryTicks(int reqId, HTick[] ticks)
		{
		}

		public void OnHistoryBars(int reqId, HBar[] bars)
		{
		}

		public void OnSymbolSearch(string pattern, Symbol[] symbols)
		{
		}

		public void OnDOM(int id, DOMData data)
		{
		}

		/// <summary>
		/// The balance goes to the host as the account's equity, and the currency attribute is
		/// always sent as "EUR".
		/// </summary>
		public void OnBalance(string account, double balance)
		{
			Trace.TraceInformation("!!! TT !!! Balance for account <{0}> = {1}", account, balance);
			try
			{
				m_adviser3.OnAccountUpdates(account, MTPA_AccountAttribites.aaEquity, balance);
				m_adviser3.OnAccountUpdatesEx(account, "Currency", "EUR");
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Last reported quantity per account+symbol key; only used to decide whether a position
		/// update gets logged.
		/// </summary>
		Dictionary<string, int> m_positions = new Dictionary<string, int>();

		/// <summary>
		/// Logs a position only when it is new or its quantity changed, then always forwards closed
		/// P/L and the position to the host. The two parts have separate try blocks, so a logging
		/// failure does not stop the forward.
		/// </summary>
		public void OnPosition(string account, string symbol_hash, int quantity, double avg_price, double pl, string currency)
		{
			try
			{
				// The key is plain concatenation, for example "ACC1" + "H42" gives "ACC1H42".
				string key = account + symbol_hash;
				bool contains = m_positions.ContainsKey(key);
				bool changed = contains && (m_positions[key] != quantity);

				if (!contains || changed)
					Trace.TraceInformation("!!! TT !!! Position for account <{0}> and symbol <{1}> = {2}, avg price = {3}", account, symbol_hash, quantity, avg_price);

				if (!contains)
				{
					m_positions.Add(key, quantity);
				}
				else if (changed)
				{
					m_positions[key] = quantity;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Some error on tracing market position: {0}", ex.Message);
			}

			try
			{
				m_adviser3.OnPositionUpdates2(symbol_hash, account, MTPA_PositionAttribites.paClosedPL, pl, currency);
				m_adviser3.OnMarketPosition(symbol_hash, account, quantity, avg_price);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Some error on sending market position: {0}", ex.Message);
			}
		}

		public void OnPositionPL(string account, string symbol_hash, double openPL, string currency)
		{
			try
			{
				m_adviser3.OnPositionUpdates2(symbol_hash, account, MTPA_PositionAttribites.paOpenPL, openPL, currency);
			}
			catch (Exception ex)
			{
				Trace.Assert(false, ex.Message);
			}
		}
	#endregion ITTServiceCallback

		/// <summary>
		/// Maps a tick field code to a host price type: 201 gives ptTrade, 200 gives ptBid, and
		/// anything else gives ptOffer.
		/// </summary>
		private MTPA_RTPriceType toTickType(int type)
		{
			if (LastPriceField == type)
				return MTPA_RTPriceType.ptTrade;

			if (BidPriceField == type)
				return MTPA_RTPriceType.ptBid;

			return MTPA_RTPriceType.ptOffer;
		}

	#region MTPA_ITPSerializable
		static TTPluginImpl()
		{
			// for better location assembly files
			IxteTo.Resolvers.AssemblyResolver.Resolve();
		}

		/// <summary>
		/// Converts the host's stored bytes back into SConnectionParams through the shared XML
		/// helper.
		/// </summary>
		public object   DeSerializeConnectionParams(byte[] Stream)
		{
			object Val = DeSerializeImpl<SConnectionParams>(Stream);
	
			return Val;
		}

		public object DeSerializeTraderAdditionalParams(byte[] Stream)
		{
			object Val = DeSerializeImpl<AdditionalParams>(Stream);

			return Val;
		}
		/// <summary>
		/// The object must be an SConnectionParams; the cast throws for any other type.
		/// </summary>
		public byte[]   SerializeConnectionParams   (object Val)
		{
			byte[] Stream = SerializeImpl<SConnectionParams>((SConnectionParams)Val);
			
			return Stream;
		}

		public byte[]   SerializeTraderAdditionalParams   (object Val)
		{
			byte[] Stream = SerializeImpl<AdditionalParams>((AdditionalParams)Val);
	
			return Stream;
		}

		/// <summary>
		/// Reads XmlSerializer output for TObj from the byte array, with DTD processing prohibited
		/// and no resolver, so the XML cannot pull in external content.
		/// </summary>
		TObj DeSerializeImpl<TObj>(byte[] Stream)
		{
			System.Xml.Serialization.XmlSerializer SReader = new System.Xml.Serialization.XmlSerializer(typeof(TObj));
			System.Xml.XmlTextReader XmlReader = new System.Xml.XmlTextReader(new System.IO.MemoryStream(Stream));
			XmlReader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
			XmlReader.XmlResolver = null;

			TObj Val = (TObj)SReader.Deserialize(XmlReader);

			return Val;
		}

		/// <summary>
		/// Writes Val as XML encoded with Encoding.Unicode into memory; Flush must run before
		/// ToArray, or buffered output would be missing from the bytes.
		/// </summary>
		byte[] SerializeImpl<TObj>(TObj Val)
		{
			System.IO.MemoryStream strm = new System.IO.MemoryStream();

			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(strm, System.Text.Encoding.Unicode);
			System.Xml.Serialization.XmlSerializer SReader = new System.Xml.Serialization.XmlSerializer(typeof(TObj));

			SReader.Serialize(writer, Val);
			writer.Flush();

			byte[] bytes = strm.ToArray();

			return bytes;
		}
	#endregion // MTPA_ITPSerializable

	#region IEmailSettingsLocal
		/// <summary>
		/// Key-value store behind IEmailSettingsLocal; the mail sender reads and writes its
		/// settings here, because the constructor passes this object to it.
		/// </summary>
		private Dictionary<string, object> m_mailSettings = new Dictionary<string, object>();

		/// <summary>
		/// A key that was never stored yields null rather than an error.
		/// </summary>
		public void get_LocalValue(string bsKey, ref object pVal)
		{
			pVal = m_mailSettings.ContainsKey(bsKey) ? m_mailSettings[bsKey] : null;
		}

		/// <summary>
		/// Adds a new key or overwrites an existing one, so repeated puts keep only the last value.
		/// </summary>
		public void put_LocalValue(string bsKey, ref object pVal)
		{
			if (m_mailSettings.ContainsKey(bsKey))
			{
				m_mailSettings[bsKey] = pVal;
			}
			else
			{
				m_mailSettings.Add(bsKey, pVal);
			}
		}
	#endregion // IEmailSettingsLocal

	#region MTPA_ITradingPlugin
		/// <summary>
		/// Account list cached from the service; it is cleared on Connect and refilled lazily when
		/// first read empty.
		/// </summary>
		private List<string> m_accounts = new List<string>();
		/// <summary>
		/// Reference count per symbol hash of SubscribeToRT calls; OnRealTime uses its keys as the
		/// filter.
		/// </summary>
		private Dictionary<string, int> m_subscribes = new Dictionary<string, int>();

		/// <summary>
		/// Starts the BugSlayer client, reads the price-logging flag, then creates the mail sender
		/// and gives it this object as its settings store.
		/// </summary>
		public TTPluginImpl()
		{
			BugSlayerClientNET.BSClient.Activate();
			need_log_prices();

			m_mailSender = (ILocalEmailSettingsDlgShow)IxteTo.ComActivator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{a812e02b-99da-4420-9c5c-af0bdb65b1bd}")));
			m_mailSender.Show(-1, string.Empty, this);
		}


		private bool m_log_prices;

		/// <summary>
		/// Sets m_log_prices only when the setting is read and equals "yes" ignoring case; any
		/// failure leaves it false.
		/// </summary>
		private void need_log_prices()
		{
			try
			{
				string[] Params = null;
				bool ret;
				
				ret = IxteTo.Utils.ReadSettings(new string[] { IxteTo.Utils.PropName_LogBrokerPrices, }, ref Params, true);
				m_log_prices = ret ? Params[0].ToLower() == "yes" : false;
			}
			catch(Exception ex)
			{}
		}


		// Initialize and create the plugin 
		//
		// host -The host interface for the plugin to send messages to 
		//
		public void Initialize(MTPA_HOST_ITradingPluginEvents host)
		{	
			// Both fields hold the same host object; each cast fails at once if the host lacks
			// that interface.
			m_adviser = (MTPA_HOST_ITradingPluginEvents)host;
			m_adviser3 = (MTPA_HOST_ITradingPluginEvents3)host;
		}

		// Shutdown and destroy the plugin 
		//  
		public void Uninitialize()
		{
			// The adviser references are released before unregistering.
			IxteTo.Utils.ReleaseComRef(ref m_adviser);
			IxteTo.Utils.ReleaseComRef(ref m_adviser3);

			if (m_client_registered)
			{
				unadvise_services();
			}
		}

		// Connect to the broker .
		// 
		// connectionParams - the broker specific configuration (SConnectionParams).
		//                    If unsuccessful, state will be set to csProblems.
		
		public void Connect(object connectionParams)
		{
			// Connection sequence: check the OS, unregister any earlier client, register a new one
			// under the new id, tell the host it is connecting, then send the connect request. Any
			// exception reports csProblems.
			try
			{
				if (!IxteTo.HttpReg.HttpUtils.CheckOS())
				{
					m_adviser3.OnConnectionState(MTPA_ConnectionState.csProblems, string.Empty);
					Trace.TraceError("OS Version not supported: {0}.{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
					return;
				}

				SConnectionParams ConnParams = (SConnectionParams)connectionParams;
				string appKey = ConnParams.m_AppKey.Trim();
				// Only the first TTPublicKeyPartLength characters of a longer key reach logs and
				// messages, followed by ":<secret>"; keys of that length or shorter are shown
				// whole.
				string printKey = appKey.Length > IxteTo.Utils.TTPublicKeyPartLength ? appKey.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) + ":<secret>" : appKey;
				Trace.TraceInformation("!!! TT Connect. {0}-{1}", ConnParams.m_KeyType, printKey);

				if (m_client_registered)
				{
					// An existing registration is torn down first, so its UnRegister still uses
					// the old m_CID before it is replaced below.
					Disconnect();
				}

				m_CID = appKey + ConnParams.m_KeyType;
				m_CID = m_CID.Trim();
				// Clearing the cache makes the next Accounts read query the new connection.
				m_accounts.Clear();
				advise_services(m_CID);
				m_adviser3.OnConnectionState(MTPA_ConnectionState.csConnecting, string.Empty);
				m_adviser3.OnMessage(0/*code */, MTPA_MessageType.mtInformation/* type */, MTPA_ErrorCodes.ecUnknownError, string.Format(Resource.Connecting, ConnParams.m_KeyType, printKey));
				m_client.Connect(ConnParamsConverter.ToServiceParams(ConnParams));
				// Set only after Connect returns, so the next state callback is read as the login
				// result.
				m_login_initiated = true;
			}
			catch (Exception ex)
			{
				m_adviser3.OnConnectionState(MTPA_ConnectionState.csProblems, string.Empty);
				Trace.TraceError("TTATPlugin.TTPluginImpl.Connect exception: {0}.", ex.Message);
			}
		}

		// Close the session with the broker
		public void Disconnect()
		{
			// The host always sees csProblems after a disconnect, even when no client was
			// registered.
			Trace.TraceInformation("!!! TT Disconnect.");
			m_adviser3.OnMessage(0, MTPA_MessageType.mtInformation, MTPA_ErrorCodes.ecUnknownError, Resource.Disconnect);
			m_adviser3.OnConnectionState(MTPA_ConnectionState.csProblems, string.Empty);
			m_login_initiated = false;

			if (m_client_registered)
			{
				unadvise_services();
			}
		}

		// TraderId       - the client assigned ID
		// BrokerSymbolNam - the symbol
		public void CreateTrader(string brokerSymbolName, int traderID)
		{
		}


		// TraderId       - the client assigned ID
		public void DeleteTrader(int traderID)
		{
		}

		// Cancel an existing order
		// 
		// TraderId     - client assigned ID
		// orderID      - ID of the order (retrieved when the order is sent)
		public void CancelOrder(int traderId, int orderID)
		{
			// Negative ids are skipped; place_order_impl returns -1 on failure, so such ids never
			// reached the service.
			try
			{
				Trace.TraceInformation("!!! TT !!! Cancel order {0} (trader={1})", orderID, traderId);
				if (orderID >= 0)
				{
					m_client.CancelOrder(m_CID, orderID);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! TT !!! CancelOrder exception: {0}", ex.Message);
			}
		}

		// Determines if the plugin is connected to the broker
		// 
		public bool IsConnected
		{
			get
			{
				return m_connectionState == EConnectionStates.csConnected;
			}
		}

	#endregion // MTPA_ITradingPlugin

	#region MTPA_ITradingPlugin3
		// Place an order
		//
		// traderId - identifies the specific instance of the Trader Object.
		//
		// brokerSymbolName - the string representation of the trading instrument
		//
		// account - name of the account; replaced by the trader's account when traderId is positive
		//
		// additionalParams - the trader's AdditionalParams object
		//
		// order - the order data to be sent to the trading system (See the MTPA_SOrder3 structure for details). 
		public int   PlaceOrder(int traderId, string brokerSymbolName, string account, object additionalParams, MTPA_SOrder3 order)
		{
			// For a trader (positive id), the account and time-in-force come from its
			// AdditionalParams, and the account argument is replaced.
			if (traderId > 0)
			{
				AdditionalParams Params = (AdditionalParams)additionalParams;
				account = Params.Account;
				// The stored TIF index is one lower than the host enum value, so index 0 becomes
				// enum value 1.
				order.TIFType = (MTPA_OrdrTimeInForce)Params.TIF + 1;
				if (order.TIFType == MTPA_OrdrTimeInForce.otfGoodTillDate)
				{
					// The good-till-date length is clamped to 1–1000 days from today's UTC
					// midnight: 0 or a negative value gives 1 day, and 5000 gives 1000.
					int days = Params.TIFDateDays;
					days = days > 0 ? days : 1;
					days = days > 1000 ? 1000 : days;
					order.TIFGTDDate = DateTime.UtcNow.Date.AddDays(days);
				}
			}

			// Returns the service's order id, or -1 if the category is unsupported or the call
			// throws.
			int ret = place_order_impl(order, brokerSymbolName, account, false);
			Trace.TraceInformation("!!! TT !!! Order for {0}-{1}-{2}: is {3}, Q={4}, Stop={5}, Limit={6}, TIF={8} ({9}). Returned ID = {7}", traderId, account, brokerSymbolName,
				order.Action, order.Quantity, order.StopPrice, order.LimitPrice, ret, order.TIFType, order.TIFGTDDate);

			return ret;
		}

	#endregion // MTPA_ITradingPlugin3

	#region MTPA_ITradingPluginInfo
		/// <summary>
		/// Each category subscribes every known account to the matching service stream; other
		/// categories do nothing.
		/// </summary>
		public void RequestUpdates(MTPA_UpdatableItems updateCat)
		{
			Trace.TraceInformation("!!! TT !!! RequestUpdates({0}) ", updateCat);
			try
			{
				switch (updateCat)
				{
					case MTPA_UpdatableItems.uiAccountSummary:
						subscribe_account_updates();
						break;
					case MTPA_UpdatableItems.uiPositions:
						subscribe_position_updates();
						break;
					case MTPA_UpdatableItems.uiOrders:
						subscribe_order_states();
						break;
				}
			}
			catch (Exception ex) 
			{
			}
		}

		/// <summary>
		/// Tells the host that orders are handled per trader.
		/// </summary>
		public MTPA_OrdrsProcessingBasis OrdresProcessingBasis
		{
			get
			{
				return MTPA_OrdrsProcessingBasis.obTrader;
			}
		}

		public String PropertyWindowCLSID
		{
			get
			{
				// Returned to the host as the CLSID of the property window.
				return "{2ccfe909-e8fd-4d18-86ac-a4bbfb078fba}";
			}
		}

	#endregion // MTPA_ITradingPluginInfo

	#region MTPA_ITradingPluginInfo2

		/// <summary>
		/// Fetches the account list from the service only while the cache is empty, so a reconnect
		/// (which clears it) gets a fresh list.
		/// </summary>
		public String[] Accounts
		{
			get
			{
				if (m_accounts.Count == 0)
				{
					m_accounts = new List<string>(m_client.AccountsList(m_CID));
				}

				return m_accounts.ToArray();
			}
		}

		public String[] AccountNames
		{
			get
			{
				return Accounts;
			}
		}

	#endregion // MTPA_ITradingPluginInfo2

		/// <summary>
		/// Resolves the selected account in this order: the trader's own account if set, then the
		/// first cached account, then null when there are none.
		/// </summary>
		public object get_Property(int traderId, object additionalParams, MTPA_TraderProperties property)
		{
			switch (property)
			{
				case MTPA_TraderProperties.tpSelectedAccount:
					{
						// Refills the cache the same way the Accounts getter does.
						if (m_accounts.Count == 0)
						{
							m_accounts = new List<string>(m_client.AccountsList(m_CID));
						}

						if (traderId > 0)
						{
							AdditionalParams Params = (AdditionalParams)additionalParams;
							if (!string.IsNullOrEmpty(Params.Account))
							{
								Trace.TraceInformation("Get prop Account for trader {0}. result = {1}", traderId, Params.Account);
								return Params.Account;
							}
						}

						if (m_accounts.Count == 0)
						{
							Trace.TraceInformation("Get prop ({0}). Accounts collection is empty ", traderId);
							return null;
						}

						Trace.TraceInformation("Get prop ({0}). Account default. result = {1}", traderId, m_accounts[0]);
						return m_accounts[0];
					}
			}

			Trace.Assert(false, "Unsupported property " + property.ToString());
			return new object();
		}

		/// <summary>
		/// Creates the shared COM proxy once, then builds a new duplex client on a
		/// transport-secured named pipe. The endpoint path ends with the product name with spaces
		/// and dots removed, for example "Some Product 2.1" becomes "SomeProduct21".
		/// </summary>
		private void advise_services(string connectionString)
		{
			if (m_proxy == null)
			{
				IxteTo.HttpReg.HttpUtils.CheckHttpRegistered();
				m_proxy =  (ITTProxy)IxteTo.ComActivator.CreateInstance(Type.GetTypeFromCLSID(new Guid("b8c1de00-24cd-4e79-bee0-150c46c716fb")));
				m_proxy.Advise();
			}
			//create the client
			NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
			ContractDescription cd = new ContractDescription("ITTService");
			string productName = ProductPathInfo.ProductPathInfo.ProductName.Replace(" ", "").Replace(".", "");
			ServiceEndpoint ep = new ServiceEndpoint(cd, binding, new EndpointAddress("net.pipe://localhost/TTServiceLib/TTService/" + productName));

			IxteTo.WCFConfiguration.ClientConfig(ref binding, ref ep);
			// The callback context wraps this object, so service callbacks run the
			// ITTServiceCallback methods above.
			InstanceContext instCtx = new InstanceContext(this);
			m_client = new TTServiceClient(instCtx, binding, ep.Address);

			// The static counter gives each registration in the process a distinct number; my_id
			// keeps it so UnRegister can rebuild the same string.
			my_id = m_obj_id++;
			// The registration string is "BrokerProfile", the number, the delimiter, then the
			// client id; UnRegister must send exactly the same text.
			m_client.Register("BrokerProfile" + my_id + IxteTo.Utils.TTParamsDelimeterStr + connectionString);
			m_client_registered = true;
		}

		/// <summary>
		/// Forces the state to csError first, so IsConnected is false from here on. It then
		/// unregisters, aborts the channel, and unadvises and releases the proxy.
		/// </summary>
		private void unadvise_services()
		{
			try
			{
				m_connectionState = EConnectionStates.csError;
				try
				{
					// Built from my_id and m_CID, which must still match the values used at
					// Register.
					m_client.UnRegister("BrokerProfile" + my_id + IxteTo.Utils.TTParamsDelimeterStr + m_CID);
				}
				catch(Exception)
				{}
				m_client_registered = false;

				(m_client as ICommunicationObject).Abort();
				m_client = null;

				m_proxy.Unadvise();
				IxteTo.Utils.ReleaseComRef(ref m_proxy);
			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! TT !!! Exception occure during unadvise services: {0}.", ex.Message);
			}
		}

		/// <summary>
		/// Shared by all instances and incremented on every advise_services call.
		/// </summary>
		private static int m_obj_id = 0;
		private int my_id;
		/// <summary>
		/// Reading Accounts may call the service to fill the cache before the loop.
		/// </summary>
		private void subscribe_account_updates()
		{
			foreach (string account in Accounts)
			{
				m_client.BalanceUpdatesSubscribe(m_CID, account);
			}
		}

		private void subscribe_position_updates()
		{
			foreach (string account in Accounts)
			{
				m_client.MarketPositionUpdatesSubscribe(m_CID, account);
			}
		}

		private void subscribe_order_states()
		{
			foreach (string account in Accounts)
			{
				m_client.OrderUpdatesSubscribe(m_CID, account);
			}
		}

		/// <summary>
		/// Converts a host order into the service order format. Prices that do not apply to the
		/// category are sent as -1; for example, a stop order sends PriceLimit -1 and PriceStop
		/// equal to StopPrice.
		/// </summary>
		private Order getAPIorder(MTPA_SOrder3 order, bool simulated)
		{
			Order api_order = new Order();
			{
				api_order.IsBuy = order.Action == MTPA_OrdrActn.oaBuy;
				// When simulated is set, a positive quantity is sent negated, so 5 becomes -5.
				api_order.Quantity = (simulated && order.Quantity > 0) ? -order.Quantity : order.Quantity;
				api_order.PriceLimit = (order.Category == MTPA_OrdrCtgry.ocLimit || order.Category == MTPA_OrdrCtgry.ocStopLimit) ? order.LimitPrice : -1;
				api_order.PriceStop = (order.Category == MTPA_OrdrCtgry.ocStop || order.Category == MTPA_OrdrCtgry.ocStopLimit) ? order.StopPrice : -1;
				api_order.TIFType = (int)order.TIFType;
				api_order.TIFDate = order.TIFGTDDate;
			}

			return api_order;
		}

		/// <summary>
		/// OCO and other categories are refused with a host warning. Every failure path returns -1,
		/// which callers treat as "no order".
		/// </summary>
		private int place_order_impl(MTPA_SOrder3 order, string brokerSymbolName, string account, bool simulated)
		{
			try
			{
				if (order.Category == MTPA_OrdrCtgry.ocOther || order.Category == MTPA_OrdrCtgry.ocOCO)
				{
					m_adviser.OnMessage(MTPA_MessageType.mtWarning, MTPA_ErrorCodes.ecUnknownError, string.Format("Unsupported order category: {0}", order.Category.ToString()));
					return -1;
				}
				int id = m_client.PlaceOrder(m_CID, brokerSymbolName, account, getAPIorder(order, simulated));
				return id;

			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! TT !!! Place order exception: {0}.", ex.Message);
			}

			return -1;
		}

		private void check_place_order_result(int result, string account, string brokerSymbolName, ref MTPA_SOrder3 order)
		{
			if (result < 0)
			{
				order_state mi = new order_state(OnOrderState);
				mi.BeginInvoke(account, brokerSymbolName, result, order.Quantity, 0, (int)order.Action, 
					order.LimitPrice, order.StopPrice, 0, (int)MTPA_OrdrsStatus.osRejected, "",
					(int)order.TIFType, order.TIFGTDDate, null, null);
			}
		}

		/// <summary>
		/// Market orders allow only day orders; every other category allows five time-in-force
		/// types.
		/// </summary>
		public int[] get_SupportedTIFs(MTPA_OrdrCtgry OrderCategory)
		{
			if (OrderCategory == MTPA_OrdrCtgry.ocMarket)
			{
				return new int[] { (int)MTPA_OrdrTimeInForce.otfDay };
			}

			return new int[] { (int)MTPA_OrdrTimeInForce.otfDay, (int)MTPA_OrdrTimeInForce.otfOpen, (int)MTPA_OrdrTimeInForce.otfGoodTillDate, (int)MTPA_OrdrTimeInForce.otfImmediateOrCancel, (int)MTPA_OrdrTimeInForce.otfAllOrNone };
		}

		public object get_Property(MTPA_PluginProperties _property)
		{
			if (_property == MTPA_PluginProperties.plBroker)
			{
				return "Trading Technologies 2020";
			}

			Trace.TraceError("Unsupported property! {0}", _property);

			return new object();
		}


		/// <summary>
		/// Increments the symbol's reference count and sends a data subscription on every call,
		/// including repeated ones.
		/// </summary>
		public void SubscribeToRT(string brokerSymbolName)
		{
			try
			{
				Trace.TraceInformation("!!! TT !!! Subscribe to {0}.", brokerSymbolName);
				if (m_subscribes.ContainsKey(brokerSymbolName))
				{
					m_subscribes[brokerSymbolName] += 1;
				}
				else
				{
					m_subscribes.Add(brokerSymbolName, 1);
				}
				
				m_client.DataSubscribe(m_CID, construct_symbol(brokerSymbolName));
			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! TT !!! SubscribeToRT for {0} exception: {1}.", brokerSymbolName, ex.Message);
			}
		}

		/// <summary>
		/// Unknown symbols are ignored. Known ones are decremented, removed from the filter at
		/// zero, and get a DataUnsubscribe on every decrement.
		/// </summary>
		public void UnsubscribeFromRT(string brokerSymbolName)
		{
			try
			{
				Trace.TraceInformation("!!! TT !!! Unsubscribe from {0}.", brokerSymbolName);
				if (m_subscribes.ContainsKey(brokerSymbolName))
				{
					if ((m_subscribes[brokerSymbolName] -= 1) == 0)
					{
						m_subscribes.Remove(brokerSymbolName);
					}

					m_client.DataUnsubscribe(m_CID, construct_symbol(brokerSymbolName));
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! TT !!! UnsubscribeFromRT for {0} exception: {1}.", brokerSymbolName, ex.Message);
			}
		}

		/// <summary>
		/// Returns the symbol stored by get_BrokerSymbolName when present; otherwise asks the
		/// service. An empty name or an exception falls through to a placeholder whose fields are
		/// all flagged unsupported.
		/// </summary>
		public MTPA_MCSymbolInfo2 get_MCSymbolInfo(string brokerSymbolName)
		{
			try
			{
				if (m_last_chance_mapping.ContainsKey(brokerSymbolName))
				{
					Trace.TraceInformation("!!! TT !!! get BraraVex Symbol for {0} returned {1} (from origin).", brokerSymbolName, instrument_str(m_last_chance_mapping[brokerSymbolName]));
					return m_last_chance_mapping[brokerSymbolName];
				}

				Symbol symbol_from_TT = m_client.SymbolByHash(m_CID, brokerSymbolName);

				MTPA_MCSymbolInfo2 mc_symbol = new MTPA_MCSymbolInfo2();
				if (symbol_from_TT.Name.Length > 0)
				{
					mc_symbol.SymbolName = symbol_from_TT.Name;
					mc_symbol.SymbolRoot = symbol_from_TT.Root;  
					mc_symbol.SymbolDescription = symbol_from_TT.Description;
					mc_symbol.SymbolExchange = symbol_from_TT.Exchange;
					mc_symbol.SymbolCategory = convert_category(symbol_from_TT.SymbolType);
					mc_symbol.PriceScale = symbol_from_TT.PriceScale;
					mc_symbol.MinMove = symbol_from_TT.MinMove;
					mc_symbol.BigPointValue = symbol_from_TT.PointValue;

					mc_symbol.UnsupportedFields =  
						MTPA_SymbolFields.mcMinMove2|
						MTPA_SymbolFields.norvoTorSign|
						MTPA_SymbolFields.mcStrikePrice|
						MTPA_SymbolFields.mcOptionRight;

					// Expiry is filled only for futures; other categories mark it unsupported.
					if (mc_symbol.SymbolCategory == MTPA_MCSymbolCategories.mcFutures)
					{
						mc_symbol.SymbolExpiry = symbol_from_TT.ExpiryDate;
					}
					else
						mc_symbol.UnsupportedFields |= MTPA_SymbolFields.mcExpiry;


					Trace.TraceInformation("!!! TT !!! get BraraVex symbol for {0} returned {1}.", brokerSymbolName, instrument_str(mc_symbol));
					return mc_symbol;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! TT !!! get_MCSymbolInfo for hash {0} exception: {1}.", brokerSymbolName, ex.Message);
			}

			Trace.TraceWarning(string.Format("No symbol for hash {0}", brokerSymbolName));
			return new MTPA_MCSymbolInfo2() { SymbolName = brokerSymbolName, UnsupportedFields = unchecked((MTPA_SymbolFields)0xFFFFFFFF) };
		}

		/// <summary>
		/// The ticker is the description text before the first ';', for example "ABC;xyz" gives
		/// "ABC". It registers the ticker with the service and remembers the host symbol so later
		/// lookups skip the service. Returns an empty string if any step throws.
		/// </summary>
		public string get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbol)
		{
			try
			{
				string ticker = MCSymbol.SymbolDescription.Split(';')[0];
				if (!m_symbolByHash.ContainsKey(ticker))
				{
					// Only the first mapping for a ticker is kept, as "name.exchange";
					// construct_symbol later splits it apart again.
					m_symbolByHash.Add(ticker, MCSymbol.SymbolName + "." + MCSymbol.SymbolExchange);
				}
				m_client.AddTicker(m_CID, ticker, MCSymbol.SymbolName);
				// Unlike m_symbolByHash, this entry is overwritten on every call.
				m_last_chance_mapping[ticker] = MCSymbol;
				
				Trace.TraceInformation("!!! TT !!! get broker symbol name for {0} returned {1}.", instrument_str(MCSymbol), ticker);
				return ticker;
			}
			catch (Exception ex)
			{
				Trace.TraceError("!!! TT !!! get_BrokerSymbolName for {0} exception: {1}", instrument_str(MCSymbol), ex.Message);
			}
			return "";
		}

		private string instrument_str(MTPA_MCSymbolInfo2 MCSymbol)
		{
			return MCSymbol.SymbolName + "-" + MCSymbol.SymbolExchange + "-" + MCSymbol.SymbolDescription + "-" + MCSymbol.SymbolCategory + "-" + MCSymbol.SymbolExpiry;
		}

		/// <summary>
		/// Only "Futures" maps to futures; every other type string, including unknown ones, maps to
		/// stocks/CFD.
		/// </summary>
		private MTPA_MCSymbolCategories convert_category(string symbolType)
		{
			if (symbolType == "Futures")
				return MTPA_MCSymbolCategories.mcFutures;

			if (symbolType == "Stocks")
				return MTPA_MCSymbolCategories.mcStocksCFD;

			return MTPA_MCSymbolCategories.mcStocksCFD;
		}

		private Dictionary<string, MTPA_MCSymbolInfo2> m_last_chance_mapping = new Dictionary<string, MTPA_MCSymbolInfo2>();

		// Converts the interface's singled hashed instrument name into the more strict definition, used by the native library.
		private Symbol construct_symbol(string brokerSymbolName)
		{
			Symbol result = new Symbol();
			if(m_symbolByHash.ContainsKey(brokerSymbolName))
			{
				// The value is split at the first dot only, so "A.B.C" gives Name "A" and Exchange
				// "B.C"; values written by get_BrokerSymbolName always contain a dot.
				string[] parts = m_symbolByHash[brokerSymbolName].Split(new char[] { '.' }, 2);
				result.Name = parts[0];
				result.Exchange = parts[1];
			}
			else
			{
				// Unknown hashes are sent with an empty name and exchange, carrying only the hash
				// in Description.
				result.Name = "";
				result.Exchange = "";
			}
			result.Description = brokerSymbolName;
			return result;
		}

		// A dictionary keyed by the single hash instrument name and whose values are composite instrument names.
		private Dictionary<string, string> m_symbolByHash = new Dictionary<string, string>();

		/// <summary>
		/// The host is told that only category and quantity can be modified.
		/// </summary>
		public MTPA_ModifiableOrderFields ModifiableFields
		{
			get 
			{
				return MTPA_ModifiableOrderFields.moOrdrCategory | MTPA_ModifiableOrderFields.moOrdrQuantity;
			}
		}

		/// <summary>
		/// Negative order ids are ignored. Otherwise the change goes to
		/// modify_through_place_new_order with simulated set, so getAPIorder negates a positive
		/// quantity.
		/// </summary>
		public void ModifyOrder(int traderId, int orderID, string brokerSymbolName, string account, object additionalParams, MTPA_SOrder3 order, MTPA_ModifiableOrderFields fFields)
		{
			Trace.TraceInformation("!!! TT !!! ModifyOrder {0} for {1}-{2}-{3}. Q={4}, Stop={5}, Limit={6}", orderID, traderId, brokerSymbolName, account,
				order.Quantity, order.StopPrice, order.LimitPrice);

			if (orderID < 0)
				return;

			modify_through_place_new_order(traderId, orderID, order, brokerSymbolName, account, true);
		}

		private class ModifiableOrder
		{
			public int OrderID;
			public MTPA_SOrder3 Order;

			public MTPA_OrdrsStatus State;
			public int FilledContracts;
			public double AvgFillPrice;
			public double LastFillPrice;
			public bool IgnoreCancel;

			public ModifiableOrder(int id, MTPA_SOrder3 order, MTPA_OrdrsStatus state, int qFill, double avgPrice, double lastPrice)
			{
				OrderID = id;
				Order = order;
				State = state;
				FilledContracts = qFill;
				AvgFillPrice = avgPrice;
				LastFillPrice = lastPrice;

				IgnoreCancel = false;
			}
		
			public void Update(int id, MTPA_SOrder3 order, MTPA_OrdrsStatus state, int qFill, double avgPrice, double lastPrice)
			{
				OrderID = id;
				Order = order;
				State = state;
				FilledContracts = qFill;
				AvgFillPrice = avgPrice;
				LastFillPrice = lastPrice;
			}
		}

		private bool cancel_impl(int traderId, int orderID, string brokerSymbolName, string account)
		{
			bool res = m_client.CancelOrder(m_CID, orderID);
			return res;
		}

		/// <summary>
		/// Reports success when place_order_impl returns a non-negative id.
		/// </summary>
		private bool modify_through_place_new_order(int traderId, int orderID, MTPA_SOrder3 order, string brokerSymbolName, string account, bool simulated)
		{
			int nid = place_order_impl(order, orderID.ToString(), account, simulated);
			return nid >= 0;
		}

		private bool is_final_state(MTPA_OrdrsStatus state)
		{
			return state == MTPA_OrdrsStatus.osCanceled || state == MTPA_OrdrsStatus.osFilled || state == MTPA_OrdrsStatus.osRejected;
		}
	}
	#endregion
}
