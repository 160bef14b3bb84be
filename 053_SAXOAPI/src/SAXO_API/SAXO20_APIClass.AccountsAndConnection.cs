/*
 * Runs the session and account side of a COM-visible trading API object. Initialize sets
 * process-wide HTTP and TLS settings and creates the REST client, and Connect then starts or
 * reuses authorization. After login, the client's accounts are fetched into acc_list, turned into
 * lookup maps between account IDs, display names and keys, published through OnAccountList, and
 * the default account is subscribed. Callbacks from the REST layer (history, heartbeat, log,
 * error) are marshalled onto the thread that owns m_Events before they are handled, and history
 * replies are matched by ID against HTReqs. Many of the subscription and order tables are static,
 * so every instance of the class shares them.
 */
namespace SAXO_API {
	using System;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using RestApi20;
	using RestApi20.DataTypes;
  using System.Linq;
  using Newtonsoft.Json.Linq;
  using WebSocketSharp;
  using System.Collections.Generic;

	using EventWaitHandle = System.Threading.EventWaitHandle;
  using System.Net;
  using System.Security.Cryptography.X509Certificates;
  using System.Net.Security;

	[
	Guid("7405664f-70ca-45a0-8351-6580aa302d9a"),
	ComVisible(true),
	ClassInterface(ClassInterfaceType.None),
	ComSourceInterfaces(typeof(ITS_APIEvents))
	]
	public sealed partial class SAXO20_APIClass: ITS_APIInterface
	{
        /// <summary>
        /// Set by RequestAccountList and reset by Disconnect, so each new session starts as not
        /// requested.
        /// </summary>
        private bool bAccountListRequested = false;

		// connection variables
        private const string INVALID_ACCOUNT_ID = "";
        private const string INVALID_ACCOUNT_KEY = "";
        private const string DEFAULT_CURRENCY = "USD";
        /// <summary>
        /// Filled by the parameterless UpdateAccountList and stays null until then, or when the
        /// REST call returns null; the lookups below treat null as having no accounts.
        /// </summary>
        private List<AccountDetailsInfo_v1> acc_list = null;
		private User_v1 user_info = null;
		private Client_v1 client_info = null;
        /// <summary>
        /// The three name maps are keyed by GetAccountDisplayName(). If two accounts share a
        /// display name, the later one in acc_list overwrites the earlier entry.
        /// UpdateAccountList(bool) only adds or overwrites entries here.
        /// </summary>
        private Dictionary<string, string> accIdsToNames = new Dictionary<string, string>();
        private Dictionary<string, string> accNamesToIds = new Dictionary<string, string>();
        private Dictionary<string, string> accNamesToKeys = new Dictionary<string, string>();
        /// <summary>
        /// Cleared by Disconnect so that account names marked invalid do not carry over into the
        /// next session.
        /// </summary>
        private Dictionary<string, string> invalidAccNames = new Dictionary<string, string>();
		public const int RES_OK = 1;
		public const int RES_FAIL = 0;
		private const int PRIMARY_DATA_ACCESS = 233;
    private const string NAME_IS_INVALID_ACCOUNT = "IS_INVALID_ACCOUNT";

    /// <summary>
    /// Control whose Invoke runs the callback wrappers below on its owning thread. It has to exist
    /// before the REST layer starts calling back.
    /// </summary>
    private Control m_Events;

    /// <summary>
    /// Static, so the authorization object is shared by all instances. DoRefreshToken,
    /// CheckAuthorize and Disconnect all use it.
    /// </summary>
    private static SAXOAuth saxo_auth;
		private Rest20 rest_api;
    private WebSocket wbs;
    private bool m_bRemotingClosed = false;
    private bool bLoginCompleted = false;
    private bool bNeedSendConnected = false;
    private bool bNeedUpdateBalances = false;
    private string InvalidAccountNeedSend = "";
    private bool bConnecting = false;
    private DateTime ReAuthTime = DateTime.MinValue;
    private static bool bNeedCheckReSubscribe = false;
    private long PrevClosedPosCount = 0;
    private TORLAFENConnectParams ConnParams;
    private const int maxHTReqCount = 6;
    /// <summary>
    /// History requests keyed by request ID. _HistoryCallback looks replies up here, and an empty
    /// reply removes the ID from both this table and StartedHTReqs.
    /// </summary>
    private static Dictionary<Int32, TORLAFENHistoryRequestParams> HTReqs = new Dictionary<int, TORLAFENHistoryRequestParams>();
    private static Dictionary<Int32, TORLAFENHistoryRequestParams> StartedHTReqs = new Dictionary<int, TORLAFENHistoryRequestParams>();
    /// <summary>
    /// IDs whose last reply was pending or carried no data. A reply with data removes the ID again.
    /// </summary>
    private static Dictionary<Int32, Int32> NeedResendHTReqs = new Dictionary<int, int>();

    // *** logging
    private System.IO.StreamWriter m_LogFile = null;

    private static LogLevel _LogLevel = LogLevel.LOGLEVEL_ERROR;

    /// <summary>
    /// Publishes the accounts already held in acc_list without fetching them. It returns 1 when at
    /// least one account exists and 0 when acc_list is null or empty. The flag is set whatever the
    /// result.
    /// </summary>
    public int RequestAccountList()
    {
      int Res = UpdateAccountList(false);
      bAccountListRequested = true;
      return Res;
    }

    /// <summary>
    /// Falls back to DEFAULT_CURRENCY when the ID is not in acc_list.
    /// </summary>
    private string GetAccountCurrency(string account)
    {
      AccountDetailsInfo_v1 a = GetAccountByNum(account);
      if (a != null)
        return a.Currency;
      return DEFAULT_CURRENCY;
    }

    /// <summary>
    /// Linear search by AccountId in which the first match wins. It returns null when acc_list is
    /// null or nothing matches.
    /// </summary>
    private AccountDetailsInfo_v1 GetAccountByNum(string account)
    {
      if (acc_list != null)
      {
        foreach (AccountDetailsInfo_v1 a in acc_list)
        {
          if (a.AccountId == account)
          {
            return a;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Zeroes cash, open P/L and realized P/L. Flags are ORed onto m_Flags, so any flags already
    /// set on pos_event are kept. The open-P/L flag is the average-position one when
    /// IsIntradayNettingMode() is true and the mark-in one otherwise.
    /// </summary>
    private void InitAccountValue(ref TORLAFENAvgPositionChangedEvent pos_event, AccountDetailsInfo_v1 a)
    {
      pos_event.m_Account = a.AccountId;
      pos_event.m_AccountCash = 0;
      pos_event.m_AccountOpenPL = 0;
      pos_event.m_RealizedPL = 0;
      pos_event.m_Flags |= (int)TORLAFENAvgFlags.ACCOUNT_CASH_DEF;
      pos_event.m_Flags |= IsIntradayNettingMode() ? (int)TORLAFENAvgFlags.ACCOUNT_OPEN_PL_AVG_POS : (int)TORLAFENAvgFlags.ACCOUNT_OPEN_PL_MARKIN;
      pos_event.m_AccountNetLiq = (double)NO_VAL;
    }

    /// <summary>
    /// Builds a zeroed account event for one account and raises OnAvgPositionChanged. m_Account
    /// starts as the raw ID and is then replaced by the display name from accIdsToNames. If that
    /// map is not filled yet, the name comes back as INVALID_ACCOUNT_ID. An ID that is not in
    /// acc_list raises nothing. Exceptions, including those thrown by handlers, are logged and
    /// swallowed.
    /// </summary>
    private void UpdateAccounts(string account, string currency)
    {
      try
      {
        AccountDetailsInfo_v1 a = GetAccountByNum(account);
        if (a != null)
        {
          TORLAFENAvgPositionChangedEvent pos_event = new TORLAFENAvgPositionChangedEvent();
          InitAccountValue(ref pos_event, a);
          // The event currency falls back to DEFAULT_CURRENCY when null, while the account
          // currency comes from the account record.
          pos_event.m_Currency = (currency != null) ? currency : DEFAULT_CURRENCY;
          pos_event.m_AccountCurrency = GetAccountCurrency(account);
          pos_event.m_Account = GetAccountAliasByID(pos_event.m_Account);

          if (OnAvgPositionChanged != null)
            OnAvgPositionChanged(pos_event);
        }
      }
      catch (Exception ex)
      {
        Log("UpdateAccounts", ex);
      }
    }

    /// <summary>
    /// Requires acc_list to be non-null, because it is enumerated without a check.
    /// </summary>
    private void UpdateAccounts()
    {
			foreach (AccountDetailsInfo_v1 a in acc_list)
			{
        UpdateAccounts(a.AccountId, a.Currency);
      }
    }

    /// <summary>
    /// Does nothing when acc_list is null or empty. Otherwise it calls NeedUpdateAccount once per
    /// account ID.
    /// </summary>
    private void NeedUpdateAllAccounts()
    {
      if (acc_list != null && acc_list.Count > 0)
      {
        foreach (AccountDetailsInfo_v1 a in acc_list)
        {
          NeedUpdateAccount(a.AccountId);
        }
      }
    }

    /// <summary>
    /// Maps an account ID to its display name and returns INVALID_ACCOUNT_ID for unknown IDs.
    /// Checking ContainsKey first avoids a KeyNotFoundException.
    /// </summary>
    private string _GetAccountNameByID(string id)
    {
      if (accIdsToNames.ContainsKey(id))
        return accIdsToNames[id];
      return INVALID_ACCOUNT_ID;
    }

    /// <summary>
    /// Reverse of _GetAccountNameByID: display name to account ID, with INVALID_ACCOUNT_ID for
    /// unknown names.
    /// </summary>
    private string _GetAccountIDByName(string name)
    {
      if (accNamesToIds.ContainsKey(name))
        return accNamesToIds[name];
      return INVALID_ACCOUNT_ID;
    }

    /// <summary>
    /// Rebuilds the name maps from acc_list, raises OnAccountList and subscribes the default
    /// account. Example: accounts "A1"/"Main" and "A2"/"Default X" give both maps two entries each,
    /// and OnAccountList gets ["Main","Default X"] twice. GetDefaultAccount picks "Default X"
    /// because it contains DEFAULT in any case, and that account is subscribed. With
    /// bOnLoginComplete, each account is also passed to NeedUpdateAccount. The result is 1 even
    /// when an exception was logged inside the loop.
    /// </summary>
    private int UpdateAccountList(bool bOnLoginComplete)
    {
      int Res = 0;

      if (acc_list != null && acc_list.Count > 0)
      {
        try
        {
          // Both arrays hold the same display names. The event takes names and aliases separately,
          // but here they are identical.
          string[] acc_names = new string[acc_list.Count];
          string[] acc_aliases = new string[acc_list.Count];
          int i = 0;
          foreach (AccountDetailsInfo_v1 a in acc_list)
          {
            string acc_id = a.AccountId;
            Log("ACCOUNT ID= " + acc_id + " Key= " + a.AccountKey);
            accIdsToNames[a.AccountId] = a.GetAccountDisplayName();
            accNamesToIds[a.GetAccountDisplayName()] = a.AccountId;
            accNamesToKeys[a.GetAccountDisplayName()] = a.AccountKey;
            acc_names[i] = a.GetAccountDisplayName();
            acc_aliases[i] = a.GetAccountDisplayName();
            if (bOnLoginComplete)
            {
              NeedUpdateAccount(acc_id);
            }
            i++;
          }
          if (OnAccountList != null)
            OnAccountList(acc_names, acc_aliases);
        }
        catch (Exception ex)
        {
          Log("UpdateAccountList", ex);
        }
        // Sits outside the try, so the default account is subscribed even when building the list
        // or raising the event threw.
        Log("DefaultAccount= " + GetDefaultAccount());
        SubscribeAccount(GetDefaultAccount());
        Res = 1;
      }
      return Res;
    }

    /// <summary>
    /// Re-sends every stored balance event. ToList() takes a snapshot, so handlers that change
    /// BalanceRefSubscr do not break the enumeration. InitBalanceAccountInfo is given null instead
    /// of JSON fields. The stored m_Account holds the ID, which is turned into the display name
    /// before the event is raised.
    /// </summary>
    private void UpdateBalances()
    {
      try
      {
        foreach (TORLAFENAvgPositionChangedEvent ri in BalanceRefSubscr.Values.ToList())
        {
          TORLAFENAvgPositionChangedEvent pe = ri;
          InitBalanceAccountInfo(ri.m_Account, (IDictionary<string, JToken>)null, ref pe);
          pe.m_Account = GetAccountAliasByID(ri.m_Account);
          if (OnAvgPositionChanged != null)
            OnAvgPositionChanged(pe);
        }
      }
      catch (Exception ex)
      {
        Log("UpdateBalances", ex);
      }
    }

    /// <summary>
    /// Only the default account is unsubscribed, matching UpdateAccountList(bool), which subscribes
    /// only that account.
    /// </summary>
    private void UnsubscribeAccounts()
    {
      UnsubscribeAccount(GetDefaultAccount(), false);
    }

    /// <summary>
    /// Returns the AccountKey of the account whose AccountId matches, or INVALID_ACCOUNT_KEY when
    /// acc_list is null or has no match.
    /// </summary>
    private string GetAccountNameByID(string AccountID)
    {
      if (acc_list != null)
      {
        foreach (AccountDetailsInfo_v1 a in acc_list)
        {
          if (a.AccountId == AccountID)
          {
            return a.AccountKey;
          }
        }
      }
      return INVALID_ACCOUNT_KEY;
    }

    /// <summary>
    /// Aliases are the display names, so this is a lookup in accNamesToIds.
    /// </summary>
    private string GetAccountIDByAlias(string AccountAlias)
    {
      return _GetAccountIDByName(AccountAlias);
    }

    private string GetAccountAliasByID(string AccountID)
    {
      return _GetAccountNameByID(AccountID);
    }

    /// <summary>
    /// Checks acc_list rather than the name maps, so it sees accounts that are fetched but not yet
    /// published by UpdateAccountList(bool).
    /// </summary>
    private bool IsAccountExist(string AccountID)
    {
      if (acc_list != null)
      {
        foreach (AccountDetailsInfo_v1 a in acc_list)
        {
          if (a.AccountId == AccountID)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// unauth is passed by ref so the caller learns whether the REST layer reported the request as
    /// unauthorized. user_info is overwritten even when the call returns null.
    /// </summary>
    private void UpdateUserInfo(ref bool unauth)
    {
      user_info = Rest20.GetUserInfo(ref unauth);
      if (user_info != null)
      {
        Log("ClientId= " + user_info.ClientId);
        Log("UserId= " + user_info.UserId);
      }
    }

    /// <summary>
    /// Refreshes only while IsConnected() reports SCHANNEL_CONNECTED; in any other state it does
    /// nothing. The demo flag derived from ConnParams is passed to the refresh.
    /// </summary>
    private void DoRefreshToken()
    {
      int curStatus = IsConnected();
      if((int)TORLAFENBrokerStatus.SCHANNEL_CONNECTED == curStatus)
      {
        bool bDemoMode = IsDemoMode(ConnParams);
        Log("bDemoMode= " + bDemoMode.ToString());

        saxo_auth.DoRefreshToken(bDemoMode);
      }
    }

    /// <summary>
    /// client_info must be set before the parameterless UpdateAccountList, because its ClientKey
    /// selects the accounts to fetch.
    /// </summary>
    private void UpdateClientInfo()
    {
      client_info = Rest20.GetClientInfo();
      if (client_info != null)
      {
        Log("ClientId= " + client_info.ClientId);
        Log("ClientKey= " + client_info.ClientKey);
      }
    }

    private void SetTradeLevel(bool bPrimary)
    {
      Rest20.SetTradeLevel(bPrimary);
    }

    /// <summary>
    /// Does nothing when client_info is null. A null reply leaves acc_list null and returns early.
    /// The name maps are left untouched; UpdateAccountList(bool) rebuilds them from the new list.
    /// </summary>
    private void UpdateAccountList()
    {
      if (client_info != null)
      {
        Log("UpdateAccountList Start");
        acc_list = Rest20.GetAccountList(client_info.ClientKey);
        if (acc_list == null)
        {
          Log("NULL acc_list");
          return;
        }
        Log("UpdateAccountList size= " + acc_list.Count);
        foreach (AccountDetailsInfo_v1 a in acc_list)
        {
          Log("AccountId= " + a.AccountId + " AccountKey= " + a.AccountKey + " Currency= " + a.Currency);
        }
      }
    }

    /// <summary>
    /// Looks up by display name, not by account ID. Unknown names yield INVALID_ACCOUNT_KEY.
    /// </summary>
    private string GetAccountKey(string Account)
    {
      string res = INVALID_ACCOUNT_KEY;
      if (accNamesToKeys.ContainsKey(Account))
        res = accNamesToKeys[Account];
      return res;
    }

    private bool IsAccountNameExist(string Account)
    {
      return accNamesToKeys.ContainsKey(Account);
    }

    private void NeedUpdateAccount(string AID)
    {
    }

    /// <summary>
    /// Returns a display name. The first key whose upper-cased text contains DEFAULT is chosen.
    /// Otherwise it is the first key in Dictionary enumeration order, which .NET does not specify.
    /// An empty map yields an empty name.
    /// </summary>
    private string GetDefaultAccount()
    {
      if (accNamesToIds.Count == 0)
        return "";
      foreach (string Account in accNamesToIds.Keys)
      {
        if (Account.ToUpper().Contains("DEFAULT"))
          return Account;
      }
      return accNamesToIds.First().Key;
    }

    /// <summary>
    /// Control.Invoke is synchronous, so the REST thread that calls back blocks until the owning
    /// thread has run _HistoryCallback.
    /// </summary>
    public void HistoryCallback(Int32 id, ChartRec_v1[] _ht, EHistoryRequestStatus status)
		{
		  m_Events.Invoke( new MethodInvoker (
				delegate () {
          _HistoryCallback(id, _ht, status);
        }
      ));
		}

    /// <summary>
    /// RequestAsyncCompleted only tells rest_api the ID is done and returns before the HTReqs
    /// lookup. For known IDs, a pending status or null data marks the ID for resend and keeps the
    /// request. Any other reply is described by a TORLAFENDataInfo built from the stored request
    /// and is routed to the calc manager, the tick event or the bar event.
    /// </summary>
    public void _HistoryCallback(Int32 id, ChartRec_v1[] _ht, EHistoryRequestStatus status)
    {
      Log("HistoryCallback: id= " + id + " Status= " + status);
      if (EHistoryRequestStatus.RequestAsyncCompleted == status)
      {
        Log("AsyncCompleted!!! id= " + id + " Status= " + status);
        rest_api.AddCompletedHTReq(id);
        return;
      }
      if (HTReqs.ContainsKey(id))
      {
        TORLAFENHistoryRequestParams historyReq = HTReqs[id];
        if (EHistoryRequestStatus.RequestPending == status || _ht == null)
        {
          NeedResendHTReqs[id] = id;
          return;
        }
        else
          NeedResendHTReqs.Remove(id);
        TORLAFENDataInfo info = new TORLAFENDataInfo();
        info.m_Type = historyReq.m_Type;
        info.m_Contract = historyReq.m_Contract;
        // History results are marked as not updatable, and the range echoes the request's start
        // and finish times rather than the data received.
        info.m_bUpdatable = false;
        info.m_StartRange = historyReq.m_StartTime;
        info.m_EndRange = historyReq.m_FinishTime;
        info.m_ID = Convert.ToInt32(id);
        // Only the three day-history types set bDayType, which is passed on to GetBarsData.
        bool bDayType = false;
        switch (historyReq.m_Type)
        {
          case TORLAFENHistoryType.DayHistory:
          case TORLAFENHistoryType.AskDayHistory:
          case TORLAFENHistoryType.BidDayHistory:
            bDayType = true;
            break;
        }
        // Trade, ask and bid variants map to trade, ask and bid price fields. A type not listed
        // leaves m_Field at its default value.
        switch (historyReq.m_Type)
        {
          case TORLAFENHistoryType.TickHistory:
          case TORLAFENHistoryType.MinuteHistory:
          case TORLAFENHistoryType.DayHistory:
            info.m_Field = (Int32)TORLAFENField.FLD_TRD_PRC;
            break;
          case TORLAFENHistoryType.AskTickHistory:
          case TORLAFENHistoryType.AskMinuteHistory:
          case TORLAFENHistoryType.AskDayHistory:
            info.m_Field = (Int32)TORLAFENField.FLD_ASK_PRC;
            break;
          case TORLAFENHistoryType.BidTickHistory:
          case TORLAFENHistoryType.BidMinuteHistory:
          case TORLAFENHistoryType.BidDayHistory:
            info.m_Field = (Int32)TORLAFENField.FLD_BID_PRC;
            break;
        }
        Log("CANDLES SIZE= "+_ht.Length+" ID= "+id);
        // IDs owned by realTimeCalcManager go only to it and raise neither OnTicksReceived nor
        // OnBarsReceived.
        if (realTimeCalcManager.IsCalcRequestID(id))
        {
          Log("OnHistoryCallback id= " + id+" count= "+_ht.Length);
          realTimeCalcManager.OnHistoryCallback(id, ref _ht);
        }
        else if (TORLAFENHistoryType.TickHistory == historyReq.m_Type || TORLAFENHistoryType.AskTickHistory == historyReq.m_Type || TORLAFENHistoryType.BidTickHistory == historyReq.m_Type)
        {
          TORLAFENTickData data = GetTicksData(info.m_Contract, info.m_Field, ref _ht);
          OnTicksReceived(info, data);
        }
        else
        {
          TORLAFENBarData data = GetBarsData(info.m_Contract, info.m_Field, ref _ht, bDayType);
          OnBarsReceived(info, data);
        }
        // Only an empty reply reaches this removal, because null returned earlier. A reply with
        // data keeps the request registered in HTReqs and StartedHTReqs.
        if (_ht == null || _ht.Length == 0)
        {
          HTReqs.Remove(id);
          StartedHTReqs.Remove(id);
        }
      }
      else
      {
        Log("UNK HistoryCallback!!! id= " + id + " Status= " + status);
      }
      return;
    }

    /// <summary>
    /// Same marshalling as HistoryCallback: the caller blocks until the owning thread has handled
    /// the heartbeat.
    /// </summary>
    public void HeartbeatCallback(Heartbeat hbeat)
    {
      m_Events.Invoke(new MethodInvoker(
      delegate ()
      {
        _HeartbeatCallback(hbeat);
      }
      ));
    }

    /// <summary>
    /// Once the current heartbeat has need_reconnect set by _ErrorCallback, later heartbeats are
    /// ignored. The flag and last_hbeat_time therefore stay as they are until last_hbeat is
    /// replaced elsewhere.
    /// </summary>
    public void _HeartbeatCallback(Heartbeat hbeat)
    {
      if (hbeat != null && !last_hbeat.need_reconnect)
      {
        last_hbeat = hbeat;
        last_hbeat_time = DateTime.Now;
        Log("Heartbeat TIME= "+hbeat.heartbeat.time);
      }
    }

    public void LogCallback(string Text)
    {
      m_Events.Invoke(new MethodInvoker(
      delegate ()
      {
        _LogCallback(Text);
      }
      ));
    }

    public void _LogCallback(string Text)
    {
			Log(Text);
		}

		public void ErrorCallback(int ErrCode, string ErrText)
		{
      m_Events.Invoke(new MethodInvoker(
      delegate ()
      {
        _ErrorCallback(ErrCode, ErrText);
      }
      ));
    }

    /// <summary>
    /// Checks are tried in order and the first match wins. Unauthorized errors start
    /// re-authorization in the current demo or live mode. Rates and connection errors only set
    /// need_reconnect on the last heartbeat. Any other text goes to OnError when a handler is
    /// attached.
    /// </summary>
    public void _ErrorCallback(int ErrCode, string ErrText)
    {
      Log("ErrorCallback ErrCode= " + ErrCode + " ErrText= " + ErrText);
      if (IsUnauthError(ErrText))
      {
        bool bDemoMode = IsDemoMode(ConnParams);
        OnUnauthError(bDemoMode);
      }
      else if (IsRatesError(ErrText))
      {
        last_hbeat.need_reconnect = true;
      }
      else if (IsConnectionError(ErrText))
      {
        last_hbeat.need_reconnect = true;
      }
      else
      {
        if (OnError != null)
          OnError(ErrText);
      }
    }

    /// <summary>
    /// AutoResetEvent that starts unsignalled and releases one waiter per Set.
    /// </summary>
    private EventWaitHandle unsubscribe_event = new System.Threading.AutoResetEvent(false);

    public event OnConnectedDelegate OnConnected;

    public event OnConnectFailedDelegate OnConnectFailed;

    public event OnDisconnectedDelegate OnDisconnected;

    public event OnAccountListDelegate OnAccountList;

    public event OnPriceChangedDelegate OnPriceChanged;

    public event OnTicksReceivedDelegate OnTicksReceived;

    public event OnBarsReceivedDelegate OnBarsReceived;

    public event OnErrorDelegate OnError;

    public event OnContractDataDelegate OnContractData;

    public event OnOrderStateDelegate OnOrderState;

    public event OnOrderFilledDelegate OnOrderFilled;

    public event OnAvgPositionChangedDelegate OnAvgPositionChanged;

    public event OnDOMChangedDelegate OnDOMChanged;

    public event OnContractStatusDelegate OnContractStatus;

    private object rt_lock = new object();

    private string lastSymListReq = "";

    /// <summary>
    /// Static, so cached prices are shared by all instances. StartReconnect clears the cache.
    /// </summary>
    static private Dictionary<string, Dictionary<string, OECRTData>> CurPrices = new Dictionary<string, Dictionary<string, OECRTData>>();
    static private Dictionary<string, string> DOMContr = new Dictionary<string, string>();
    static private Dictionary<string, Instrument_v1> ReqContrsToInstruments = new Dictionary<string, Instrument_v1>();
    static private Dictionary<string, Dictionary<string, string>> ReqFullNamesToContrs = new Dictionary<string, Dictionary<string, string>>();
    static private Dictionary<string, Dictionary<string, string>> ReqFullNamesToRTContrs = new Dictionary<string, Dictionary<string, string>>();
    static private Dictionary<string, string> ReqInfoContrs = new Dictionary<string, string>();
    static private Dictionary<string, string> IncorrectContrs = new Dictionary<string, string>();
    static private Dictionary<string, string> RTAccounts = new Dictionary<string, string>();
    /// <summary>
    /// Static subscription tables, keyed by string and shared across instances.
    /// </summary>
    static private Dictionary<string, CRTSubscrInfo> RTSubscr = new Dictionary<string, CRTSubscrInfo>();
    static private Dictionary<string, string> RTRefSubscr = new Dictionary<string, string>();
    static private Dictionary<string, string> ResetSubscr = new Dictionary<string, string>();
    static private Dictionary<string, string> CancelledSubscr = new Dictionary<string, string>();
    private Dictionary<long, string> underlUicToExch = new Dictionary<long, string>();
    private Dictionary<string, string> descrKeyToExch = new Dictionary<string, string>();
    static private Dictionary<string, DateTime> SubscrUpdateTimes = new Dictionary<string, DateTime>();
    static private Dictionary<string, string> AccountRefSubscr = new Dictionary<string, string>();
    static private Dictionary<string, string> OpenOrderRefSubscr = new Dictionary<string, string>();
    /// <summary>
    /// Holds the last balance event per key. UpdateBalances re-sends these values.
    /// </summary>
    static private Dictionary<string, TORLAFENAvgPositionChangedEvent> BalanceRefSubscr = new Dictionary<string, TORLAFENAvgPositionChangedEvent>();
    static private Dictionary<string, string> PositionRefSubscr = new Dictionary<string, string>();
    static private Dictionary<string, string> AccountPositionRefSubscr = new Dictionary<string, string>();
    static private Dictionary<string, string> ClosedPositionRefSubscr = new Dictionary<string, string>();
    static private Dictionary<string, NetPositionInfo_v1> NetPositionInfos = new Dictionary<string, NetPositionInfo_v1>();
    static private Dictionary<string, NetPositionInfo_v1> SavedPositionInfos = new Dictionary<string, NetPositionInfo_v1>();
  static private Dictionary<long, SOrderInfo> ActiveOrderParams = new Dictionary<long, SOrderInfo>();
    static private Dictionary<long, long> IntOrderIDToOriginalID = new Dictionary<long, long>();
    static private Dictionary<long, long> OriginalIDToIntOrderID = new Dictionary<long, long>();
    static private Dictionary<long, long> InProcOrderIDs = new Dictionary<long, long>();
    private const long INVALID_ORDER_ID = -1;
    private const int INVALID_INDEX_ID = -1;
    private const double NO_PRICE = -1;
    private const double PRICE_EPS = 0.0000001;

    static private Dictionary<string, Dictionary<string, string>> PlacedOrderContracts = new Dictionary<string, Dictionary<string, string>>();
    private const int REPLAY_TIMEOUT = 20;
    static private DateTime m_LastOrderStateTime = DateTime.Now;
    static private DateTime m_LastUpdateOrderStates = DateTime.Now;
    static private DateTime m_LastOrderPlaceTime = DateTime.Now;
    static private Dictionary<long, TORLAFENOrderStateEvent> LastOrderStates = new Dictionary<long, TORLAFENOrderStateEvent>();
    static private Dictionary<long, string> NeedUpdateOrders = new Dictionary<long, string>();
    private const string REJECT_MSG_TIMEOUT = "The order was not received by SAXO API during a 40 secs timeout, please check your Internet connection.";

    private bool bNeedReplayOrders = false;
    private bool bNeedReplayClosedOrders = false;
    private DateTime dtNeedReplayAfterTime = DateTime.MinValue;
    private long ReplayTimeout = REPLAY_TIMEOUT;
    /// <summary>
    /// Cleared by Disconnect together with PlacedOrderContracts and SavedPositionInfos.
    /// </summary>
    static private Dictionary<string, Dictionary<string, TORLAFENAvgPositionChangedEvent>> PrevPositions = new Dictionary<string, Dictionary<string, TORLAFENAvgPositionChangedEvent>>();

    private bool bNeedReplayPnL = false;
    private bool bNeedReplayPositions = false;
    private bool bInReplayPositions = false;
    private RealTimeCalcManager20 realTimeCalcManager;
    private Dictionary<string, RealTimeCalcManager20> infoPricesCalcManagers = new Dictionary<string, RealTimeCalcManager20>();
    static private Dictionary<string, Dictionary<string, DateTime>> lastSubscribeTime = new Dictionary<string, Dictionary<string, DateTime>>();
    static private Dictionary<string, Dictionary<string, string>> assetTypeInfoPricesRT = new Dictionary<string, Dictionary<string, string>>();
    static private Dictionary<string, InfoPricesSubscrInfo> ridAssetTypes = new Dictionary<string, InfoPricesSubscrInfo>();
    static private Dictionary<string, Dictionary<long, InfoPricesRec_v1>> infoPricesRefIDAssetTypes = new Dictionary<string, Dictionary<long, InfoPricesRec_v1>>();
    static private Dictionary<long, Dictionary<string, string>> uicAssetContractNames = new Dictionary<long, Dictionary<string, string>>();
    private const long UPDATE_TICK_COUNT = 1000;
    private const long NO_VAL = 0x80000000;
    private Dictionary<long, Dictionary<long, Instrument_v1>> undefCfdFutExchContr = new Dictionary<long, Dictionary<long, Instrument_v1>>();
    private Dictionary<long, Dictionary<long, Instrument_v1>> undefCfdIndexExchContr = new Dictionary<long, Dictionary<long, Instrument_v1>>();
    static private Dictionary<string, int> NeedResubscrSymbols = new Dictionary<string, int>();
    static private Dictionary<string, int> NeedCancelSymbols = new Dictionary<string, int>();
    private const int MAX_RESUBSCR_COUNT = 5;
    /// <summary>
    /// need_reconnect on last_hbeat is the flag that _ErrorCallback sets and _HeartbeatCallback
    /// checks.
    /// </summary>
    private Heartbeat last_hbeat = null;
    private Heartbeat last_order_hbeat = null;
    private Heartbeat last_pos_hbeat = null;
    private Heartbeat last_bal_hbeat = null;
    /// <summary>
    /// Start at DateTime.MaxValue until the first heartbeat of each kind stores a time.
    /// </summary>
    private DateTime last_hbeat_time = DateTime.MaxValue;
    private DateTime last_order_hbeat_time = DateTime.MaxValue;
    private DateTime last_pos_hbeat_time = DateTime.MaxValue;
    private DateTime last_bal_hbeat_time = DateTime.MaxValue;

    private OECRTDataArr m_RTData = new OECRTDataArr();

    private int m_CurRTIndex = 0;

    private Timer m_RTTimer = null;

    private const string SYMLIST_ALL = "*";
    private const string UNDEF_EXCH = "UNDEF";

    private static readonly string _webSocketConnectionUrl = ServerUrl.Get("wss://streaming.saxobank.com/sim/openapi/streamingws/connect");
    private static readonly string _webSocketConnectionUrl_LIVE = ServerUrl.Get("wss://streaming.saxobank.com/openapi/streamingws/connect");

    private const string BALANCE_CASH = "CashBalance";
    private const string BALANCE_CASH2 = "CashAvailableForWithdrawal";
    private const string BALANCE_COST_TO_CLOSE = "CostToClosePositions";
    private const string BALANCE_CURRENCY = "Currency";
    private const string BALANCE_NET_EQUITY_MARGIN = "NetEquityForMargin";
    private const string BALANCE_PL = "UnrealizedMarginOpenProfitLoss";
    private const string BALANCE_PL2 = "UnrealizedMarginProfitLoss";
    private const string BALANCE_CLOSED_POS_COUNT = "ClosedPositionsCount";
    private const string BALANCE_OPEN_POS_COUNT = "OpenPositionsCount";
    private const string POSITION_ID = "NetPositionId";
    private const string POSITION_VIEW = "NetPositionView";
    private const string POSITION_BASE = "NetPositionBase";
    private const string POSITION_CUR_PRICE = "CurrentPrice";
    private const string POSITION_EXPOSURE_IN_BASE_CURRENCY = "ExposureInBaseCurrency";
    private const string POSITION_AMOUNT = "Amount";
    private const string POSITION_ASSET_TYPE = "AssetType";
    private const string POSITION_CAN_BE_CLOSED = "CanBeClosed";
    private const string POSITION_CLIENT_ID = "ClientId";
    private const string POSITION_IS_MARKET_OPEN = "IsMarketOpen";
    private const string POSITION_NUM_OF_RELATED_ORDERS = "NumberOfRelatedOrders";
    private const string POSITION_POSITIONS_ACCOUNT = "PositionsAccount";
    private const string POSITION_UIC = "Uic";
    private const string POSITION_VALUE_DATE = "ValueDate";
    private const string POSITION_PL = "ProfitLossOnTrade";
    private const string POSITION_PL_BASE_CURR = "ProfitLossOnTradeInBaseCurrency";
    private const string POSITION_AVERAGE_PRICE = "AverageOpenPrice";
    private const string POSITION_TRADE_COSTS = "TradeCostsTotal";
    private const string POSITION_TRADE_COSTS_BASE_CUR = "TradeCostsTotalInBaseCurrency";
    private const string POSITION_BUY_OR_SELL = "BuyOrSell";
    private const string POSITION_BUY = "Buy";
    private const string POSITION_SELL = "Sell";
    private const string POSITION_CALCULATION_RELIABILITY = "CalculationReliability";
    private const string POSITION_CURRENT_PRICE_DELAY_MINUTES = "CurrentPriceDelayMinutes";
    private const string POSITION_CURRENT_PRICE_TYPE = "CurrentPriceType";
    private const string POSITION_EXPOSURE = "Exposure";
    private const string POSITION_EXPOSURE_CURRENCY = "ExposureCurrency";
    private const string POSITION_INSTRUMENT_PRICE_DAY_PERCENT_CHANGE = "InstrumentPriceDayPercentChange";
    private const string POSITION_POSITION_COUNT = "PositionCount";
    private const string POSITION_POSITIONS_NOT_CLOSED_COUNT = "PositionsNotClosedCount";
    private const string POSITION_STATUS = "Status";
    private const string POSITION_TRADE_COSTS_TOTAL = "TradeCostsTotal";
    private const string POSITION_TRADE_COSTS_TOTAL_IN_BASE_CURRENCY = "TradeCostsTotalInBaseCurrency";
    private const string POSITION_CLOSED_POS = "ClosedPosition";
    private const string POSITION_CLOSED_PL = "ClosedProfitLoss";
    private const string POSITION_CLOSED_PL_IN_BASE_CURRENCY = "ClosedProfitLossInBaseCurrency";
    private const string ATTR_META_DELETED = "__meta_deleted";

    /// <summary>
    /// Only resets connection status. rest_api and ConnParams stay unset until Initialize runs.
    /// </summary>
    public SAXO20_APIClass()
		{
      ResetConnStatus();
		}

    /// <summary>
    /// Changes ServicePointManager settings for the whole AppDomain: 10 connections per endpoint,
    /// no Expect: 100-continue, and TLS 1.1 and 1.2 ORed onto the protocols already enabled. Server
    /// certificates are accepted only when SslPolicyErrors is None. The REST client gets the
    /// marshalling LogCallback and ErrorCallback. Any exception is swallowed and reported as
    /// RES_FAIL.
    /// </summary>
    public int Initialize(TORLAFENConnectParams ConnectParams)
    {
      try
      {
        System.Net.ServicePointManager.DefaultConnectionLimit = 10;
        System.Net.ServicePointManager.Expect100Continue = false;
        System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => {
          return sslPolicyErrors == SslPolicyErrors.None;
        };
        rest_api = new Rest20();
        rest_api.Initialize(LogCallback, ErrorCallback);
        ConnParams = ConnectParams;
        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(MyResolveEventHandler);
				return RES_OK;
      }
      catch(Exception)
      {
      }
      return RES_FAIL;
    }

    /// <summary>
    /// Forces a garbage collection and waits for pending finalizers. No fields are released here.
    /// </summary>
    public int UnInitialize()
    {
      Log("UnInitialize Start");
      System.GC.Collect();
      System.GC.WaitForPendingFinalizers();
      Log("UnInitialize Finish");
      return RES_OK;
    }

    /// <summary>
    /// Requires a prior successful Initialize, since it uses rest_api and ConnParams. While a
    /// connect is in progress, it returns RES_OK without doing anything. RES_OK means
    /// CheckAuthorize returned true, not that accounts are loaded. On an exception, bConnecting is
    /// reset. An unauthorized message starts re-authorization; any other exception raises OnError
    /// and OnDisconnected(true) and returns RES_FAIL.
    /// </summary>
    public int Connect()
    {
      int iRes = RES_FAIL;
      if (!CheckCreated())
        return RES_FAIL;
      Log("Connect>>>> "+ConnParams.m_Server+" bConnecting = "+bConnecting.ToString()+" CalcStatusLine= "+ ConnParams.m_bCalcStatusLine + " AuthDayOfWeek= " + ConnParams.m_AuthDayOfWeek + 
        " AuthTime= " + ConnParams.m_AuthTime);

      if (bConnecting)
        return RES_OK;
      Log("Connect UnadviseAccounts Start");
      rest_api.UnadviseAccounts();
      Log("Connect UnadviseAccounts Finish");

      StartRTTimer();
      bool bDemoMode = IsDemoMode(ConnParams);
      Log("Connect bDemoMode= " + bDemoMode.ToString());
      try
      {
        // Set before authorization so that a second Connect during it returns early.
        // CheckAuthorize clears the flag again on failure.
        bConnecting = true;
        if(!CheckAuthorize(bDemoMode))
        {
          return RES_FAIL;
        }
        iRes = RES_OK;
      }
      catch (Exception ex)
      {
        bConnecting = false;
        Log("=============== CONNECT", ex);
        if (IsUnauthError(ex.Message))
        {
          OnUnauthError(bDemoMode);
          return RES_FAIL;
        }
        if (OnError != null)
          OnError("Connect failed: "+ex.Message);
        if (OnDisconnected != null)
          OnDisconnected(true);
      }

      return iRes;
		}

		/// <summary>
		/// Clears per-session tables and flags first, then stops the timer and unsubscribes the
		/// default account before all other subscriptions. The socket close and the authorization
		/// stop each have their own try, so a failure in one does not skip the other. The result is
		/// RES_OK in every case.
		/// </summary>
		public int Disconnect()
		{
      invalidAccNames.Clear();
      PlacedOrderContracts.Clear();
      PrevPositions.Clear();
      SavedPositionInfos.Clear();
      bConnecting = false;
      bAccountListRequested = false;
      bLoginCompleted = false;
      StopRTTimer();
      Log("Disconnect Start");
      UnsubscribeAccounts();
      UnsubscribeAll();
      rest_api.UnadviseAccounts();
      try
      {
        Close();
        Log("After Close");
      }
      catch (Exception ex)
      {
        Log(String.Format("OnClose WebSocket. Error: {0}", ex.Message));
      }
      try
      {
        saxo_auth.Stop();
        Log("After Stop");
      }
      catch (Exception ex)
      {
        Log(String.Format("OnAuthStop. Error: {0}", ex.Message));
      }
      Log("Disconnect Finish");
			return RES_OK;
		}

    /// <summary>
    /// When not yet authorized, it starts authorization with ConnParams passed by ref. It returns
    /// true while authorization is still in progress, and on failure it clears bConnecting and
    /// raises OnConnectFailed. When already authorized, it replays the current token and its expiry
    /// values through OnAccessTokenReceivedEvent.
    /// </summary>
    private bool CheckAuthorize(bool bDemoMode)
    {
      if (!RestBase.IsAuthorized())
      {
        Log("Start Auth");
        if (!CheckAuthorize(ref ConnParams))
        {
          Log("!!!bAuthorized");
          bConnecting = false;
          OnConnectFailed("AUTH FAILED");
          return false;
        }
        Log("Start Authorizing...");
      }
      else
      {
        OnAccessTokenReceivedEvent(saxo_auth.GetAccessToken(), saxo_auth.GetExpiresIn(), saxo_auth.GetRefreshTokenExpiresIn());
      }
      return true;
    }

    /// <summary>
    /// Fetches accounts and runs OnLoginComplete only while bLoginCompleted is false. Disconnect
    /// and StartReconnect clear that flag, so the next call after either reloads accounts.
    /// </summary>
    private void CheckLoginCompleted()
    {
      if (!bLoginCompleted)
      {
        UpdateAccountList();
        OnLoginComplete();
      }
    }

    /// <summary>
    /// Drops all subscriptions and cached prices and raises OnDisconnected(true). It clears
    /// bLoginCompleted so the next CheckLoginCompleted refetches accounts and runs the login steps
    /// again.
    /// </summary>
    private void StartReconnect()
    {
      UnsubscribeAll();
      ClearSubscr();
      CurPrices.Clear();
      if (OnDisconnected != null)
      {
        OnDisconnected(true);
      }
      NeedUpdateAllAccounts();
      rest_api.UnadviseAccounts();
      bLoginCompleted = false;
    }
  }
}
