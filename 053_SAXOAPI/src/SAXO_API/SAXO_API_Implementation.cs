/*
 * Connection-lifecycle and data-conversion helpers for a broker API client that implements
 * ITS_APIInterface through a partial class; the state they share is a large set of dictionaries,
 * flags, heartbeat timestamps and a UI timer held on the class. CheckCreated lazily allocates that
 * state, and the other methods dereference it without null checks, so CheckCreated must run before
 * them. After login, OnLoginComplete resets heartbeat timing and opens the WebSocket for either
 * demo or live mode. Teardown cancels subscriptions and then polls for a bounded time until the
 * reference maps empty, while pumping the message loop. Error text is classified by upper-cased
 * substring matching, and that result drives re-authentication or reconnect. Chart records are
 * turned into synthetic ticks or bar arrays, and small switch helpers map history types to
 * granularity and candle-format strings.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WebSocketSharp;


using System.Collections.Generic;

using System.IO;
using System.Threading;


using System.Security.Cryptography.X509Certificates;

using System.Reflection;

using RestApi20;
using RestApi20.DataTypes;



namespace SAXO_API
{
    public sealed partial class SAXO20_APIClass : ITS_APIInterface
    {
        /// <summary>
        /// Empties the per-connection caches and subscription reference maps. Each dictionary is
        /// used without a null check, so calling this before CheckCreated has allocated them
        /// throws.
        /// </summary>
        private void ClearSubscr()
        {
            PlacedOrderContracts.Clear();
            PrevPositions.Clear();
            SavedPositionInfos.Clear();
            CurPrices.Clear();
            RTSubscr.Clear();
            RTRefSubscr.Clear();
            AccountRefSubscr.Clear();
            OpenOrderRefSubscr.Clear();
            BalanceRefSubscr.Clear();
            PositionRefSubscr.Clear();
            AccountPositionRefSubscr.Clear();
            ClosedPositionRefSubscr.Clear();
            NetPositionInfos.Clear();
            CancelledSubscr.Clear();
        }

        #region Common
        /// <summary>
        /// Clears all heartbeat stamps and reconnect flags, ends the connecting state, and then
        /// opens the WebSocket in the mode chosen by the connection parameters.
        /// </summary>
        private void OnLoginComplete()
        {
            Log(">>>>>>>>>>>>>>>- OnLoginComplete Start");

            ResetHeartbeatTime();
            // The order-state update stamp is set to one minute past the current UTC time, not to
            // the current time.
            m_LastUpdateOrderStates = DateTime.UtcNow;
            m_LastUpdateOrderStates = m_LastUpdateOrderStates.AddSeconds(60.0);

            bConnecting = false;
            bool bDemoMode = IsDemoMode(ConnParams);

            Log("bDemoMode= " + bDemoMode);

            WBSConnect(bDemoMode);

            Log(">>>>>>>>>>>>>>>- OnLoginComplete Finish");
        }

        /// <summary>
        /// Issues every cancel and unsubscribe request first, then blocks for a bounded time until
        /// the account, open-order, balance and position reference maps empty.
        /// </summary>
        private void UnsubscribeAll()
        {
            CancelRTSubscriptions();
            UnsubscribePositionEvents();
            UnsubscribeClosedPositionEvents();
            UnsubscribeBalancesEvents();
            UnsubscribeOpenOrdersEvents();
            UnsubscribeAccountEvents();
            WaitForUnsubscribed();
        }

        /// <summary>
        /// Polls at most 10 times, and each poll waits up to 100 ms on unsubscribe_event, so the
        /// wait is capped at about one second plus message processing. Only four maps are checked;
        /// the closed-position and account-position maps are not.
        /// </summary>
        private void WaitForUnsubscribed()
        {
            Log("WaitForUnsubscribed start");

            int i = 0;
            while (i < 10)
            {
                // WaitOne returns early if the event is signalled. DoEvents then processes
                // messages queued to this thread, so handlers run this way can re-enter this class
                // while the wait is in progress.
                unsubscribe_event.WaitOne(100);
                Application.DoEvents();

                ++i;
                if (AccountRefSubscr.Count == 0
                    && OpenOrderRefSubscr.Count == 0
                    && BalanceRefSubscr.Count == 0
                    && PositionRefSubscr.Count == 0)
                {
                    Log("WaitForUnsubscribed finish");
                    break;
                }
            }

            // A logged count of 10 means either a timeout or success on the last poll, because
            // both paths leave i at 10.
            Log("WaitForUnsubscribed count= " + i);
        }

        /// <summary>
        /// Same bounded 10 × 100 ms wait, but it ends when one request id leaves the given map. The
        /// non-generic IDictionary lets any of the string-keyed subscription dictionaries be
        /// passed. The check comes after the first wait, so at least one 100 ms cycle always
        /// elapses even if rid is already absent.
        /// </summary>
        private void WaitForUnsubscribed(string rid, System.Collections.IDictionary subscrs)
        {
            Log("WaitForUnsubscribed rid= " + rid + " start");

            int i = 0;
            while (i < 10)
            {
                unsubscribe_event.WaitOne(100);
                Application.DoEvents();

                ++i;
                if (!subscrs.Contains(rid))
                {
                    Log("WaitForUnsubscribed rid= " + rid + " finish");
                    break;
                }
            }

            Log("WaitForUnsubscribed rid= " + rid + " count= " + i);
        }

        /// <summary>
        /// Only the invalid-account query is answered. Value carries an account name in; the method
        /// returns 1 and records the name in InvalidAccountNeedSend when that name is in
        /// invalidAccNames, otherwise it returns 0. Any other Name blanks Value and returns 1.
        /// </summary>
        public int GetConfigValue(string Name, ref string Value)
        {
            if (NAME_IS_INVALID_ACCOUNT == Name)
            {
                bool bInvalid = invalidAccNames.ContainsKey(Value);
                if (bInvalid)
                {
                    InvalidAccountNeedSend = Value;
                    Log("Invalid account need send : " + InvalidAccountNeedSend);
                }

                return bInvalid ? 1 : 0;
            }

            Value = "";
            return 1;
        }

        /// <summary>
        /// Returns 0 and leaves Value untouched while no accounts are loaded. Otherwise it builds a
        /// semicolon-terminated id list: accounts with ids A and B give "A;B;".
        /// </summary>
        public int GetProfileID(ref string Value)
        {
            if (IsConnected() != 1)
                return 0;

            Value = "";
            if (acc_list != null)
            {
                foreach (AccountDetailsInfo_v1 acc in acc_list)
                    Value += "" + acc.AccountId + ";";
            }

            return 1;
        }

        /// <summary>
        /// "Connected" here means only that the account list has been received and is non-empty;
        /// socket state is not consulted.
        /// </summary>
        private int IsConnected()
        {
            if (acc_list == null)
                return 0;
            if (acc_list.Count <= 0)
                return 0;

            return 1;
        }

        /// <summary>
        /// Accepts and ignores the period and always reports success.
        /// </summary>
        public int SetReconnectPeriod(int ReconnectPeriod)
        {
            return 1;
        }

        /// <summary>
        /// Stores the flag right away. Accounts and balances are marked for recalculation only once
        /// the connection info is complete; before that, only the stored flag changes.
        /// </summary>
        public int SetCalcStatusLine(bool CalcStatusLine)
        {
            Log("SetCalcStatusLine CalcStatusLine= " + CalcStatusLine);
            ConnParams.m_bCalcStatusLine = CalcStatusLine;

            if (IsConnInfoRecved())
            {
                NeedUpdateAllAccounts();
                bNeedUpdateBalances = true;
            }

            return 1;
        }
        /// <summary>
        /// Accepts and ignores both options and always reports success.
        /// </summary>
        public int SetConvertOptions(bool bNativeStopPrice, bool bConvertSTLToLMT)
        {
            return 1;
        }

        public int IsRemoteHostingEnabled()
        {
            return 0;
        }

        /// <summary>
        /// Returns 1 after OnRemotingClosed has set m_bRemotingClosed. ResetConnStatus is what
        /// clears that flag again.
        /// </summary>
        public int IsConnectionClosed()
        {
            Log("IsConnectionClosed");
            if (m_bRemotingClosed)
            {
                Log("IsConnectionClosed OK");
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// Sets all four heartbeat timestamps to DateTime.MinValue and clears need_reconnect on the
        /// four Heartbeat objects, which CheckCreated must already have created.
        /// </summary>
        private void ResetHeartbeatTime()
        {
            last_pos_hbeat_time = last_hbeat_time = last_order_hbeat_time = last_bal_hbeat_time = DateTime.MinValue;
            last_hbeat.need_reconnect = last_order_hbeat.need_reconnect = last_pos_hbeat.need_reconnect = last_bal_hbeat.need_reconnect = false;
        }
        /// <summary>
        /// Connection info counts as received only when accounts are loaded, login has completed
        /// and client info has arrived.
        /// </summary>
        private bool IsConnInfoRecved()
        {
            return IsConnected() == 1 && bLoginCompleted && IsClientInfoRecved();
        }
        #endregion // Common

        #region TS_API Errors
        /// <summary>
        /// These classifiers match upper-cased substrings, so the checks are case-insensitive. A
        /// null ErrText would throw.
        /// </summary>
        private static bool IsRateLimitError(string ErrText)
        {
#pragma warning disable CA1865
            return ErrText.ToUpper().Contains("RATE LIMIT");
#pragma warning restore CA1865
        }
        /// <summary>
        /// "(401)" matches the status form used in .NET WebException messages, such as "The remote
        /// server returned an error: (401) Unauthorized.", which also contains "UNAUTH".
        /// </summary>
        private static bool IsUnauthError(string ErrText)
        {
#pragma warning disable CA1865
            return ErrText.ToUpper().Contains("UNAUTH") ||
                ErrText.ToUpper().Contains("(401)");
#pragma warning restore CA1865
        }
        /// <summary>
        /// Price-response and price-read failures count as rates errors, except when the same text
        /// also reports a cancelled request.
        /// </summary>
        private static bool IsRatesError(string ErrText)
        {
#pragma warning disable CA1865
            return (ErrText.ToUpper().Contains("RATESRESP") ||
                    ErrText.ToUpper().Contains("RATESREAD")) &&
                    !ErrText.ToUpper().Contains("REQUESTCANCELED");
#pragma warning restore CA1865
        }
        /// <summary>
        /// Treats failed connects, unresolved host names and HTTP 503 as connection errors.
        /// </summary>
        private static bool IsConnectionError(string ErrText)
        {
#pragma warning disable CA1865
            return ErrText.ToUpper().Contains("UNABLE TO CONNECT") ||
                    ErrText.ToUpper().Contains("NOT BE RESOLVED") ||
                    ErrText.ToUpper().Contains("(503)");
#pragma warning restore CA1865
        }
        /// <summary>
        /// Any year before 2000, including DateTime.MinValue, means no token time has been recorded
        /// yet, so no refresh is due.
        /// </summary>
        private static bool IsNeedRefreshAccessToken()
        {
            if (AccessTokenUpdateTime.Year < 2000)
                return false;

            DateTime dtNow = DateTime.UtcNow;
            // A stored time later than now is pulled back to now, so the refresh point is never
            // more than half a lifetime away from the present.
            if (AccessTokenUpdateTime > dtNow)
                AccessTokenUpdateTime = dtNow;

            // A refresh is due at half the token lifetime, with a 100 s floor and integer halving.
            // ExpiresIn 1201 gives 600 s after the update; ExpiresIn 0 gives 50 s.
            DateTime dtAccessTokenTimeOut = AccessTokenUpdateTime.AddSeconds((double)(Math.Max(saxo_auth.GetExpiresIn(), 100L) / 2L));
            return dtAccessTokenTimeOut < dtNow;
        }
        /// <summary>
        /// Always discards the stored token for the given mode. With accounts already loaded this
        /// is treated as a lost connection and a reconnect starts; otherwise it is reported as a
        /// failed connect.
        /// </summary>
        private void OnUnauthError(bool bDemoMode)
        {
            RestBase.SetAccessToken("", bDemoMode);

            if (IsConnected() == 1)
            {
                OnError("UNAUTHORIZED");
                Log("CONNECTION_LOST_AFTER_UNADV");
                StartReconnect();
            }
            else
                OnConnectFailed("AUTH FAILED");
        }

        /// <summary>
        /// Clears the heartbeat stamps and reconnect flags before starting the reconnect.
        /// </summary>
        private void ReconnectOnSubscrFailed()
        {
            ResetHeartbeatTime();
            StartReconnect();
        }

        /// <summary>
        /// Any server value other than "0", including an empty string, selects demo mode.
        /// </summary>
        private static bool IsDemoMode(TORLAFENConnectParams ConnParams)
        {
            return "0" != ConnParams.m_Server;
        }

        /// <summary>
        /// Sets the flag that IsConnectionClosed reports and raises an error, adding a brand suffix
        /// when requested.
        /// </summary>
        private void OnRemotingClosed(bool bNotAllowedBrand)
        {
            m_bRemotingClosed = true;
            OnError("REMOTING APPLICATION CLOSED" + (bNotAllowedBrand ? " : NOT ALLOWED BRAND" : ""));
        }
        /// <summary>
        /// Heartbeat stamps use local time (DateTime.Now), while the order-state and token timing
        /// use UtcNow.
        /// </summary>
        private void UpdateHeartbeatTime()
        {
            last_hbeat_time = DateTime.Now;
        }
        private void UpdateOrderHeartbeatTime()
        {
            last_order_hbeat_time = DateTime.Now;
        }
        private void UpdatePosHeartbeatTime()
        {
            last_pos_hbeat_time = DateTime.Now;
        }
        private void UpdateBalHeartbeatTime()
        {
            last_bal_hbeat_time = DateTime.Now;
        }
        #endregion // TS_API Errors

        #region RT Timer

        /// <summary>
        /// Does nothing until CheckCreated has created the timer. Each call attaches OnTimedEvent
        /// again, so calls must be paired with StopRTTimer to avoid handling ticks twice.
        /// </summary>
        private void StartRTTimer()
        {
            if (m_RTTimer != null)
            {
                m_RTTimer.Tick += new EventHandler(OnTimedEvent);
                m_RTTimer.Enabled = true;
            }
        }
        private void StopRTTimer()
        {
            if (m_RTTimer != null)
            {
                m_RTTimer.Enabled = false;
                // Removing a freshly built delegate works because delegate equality compares the
                // target and the method, not the instance.
                m_RTTimer.Tick -= new EventHandler(OnTimedEvent);
            }
        }
        #endregion // RT Timer

        #region Json Parsing
        /// <summary>
        /// Returns the connection flags, replay state, counters and re-auth time to their initial
        /// values and rereads the log level.
        /// </summary>
        private void ResetConnStatus()
        {
            // With the reference dropped, the next CheckCreated builds a new 50 ms timer.
            m_RTTimer = null;
            m_CurRTIndex = 0;

            bLoginCompleted = false;
            bNeedSendConnected = false;
            bNeedUpdateBalances = false;
            InvalidAccountNeedSend = "";

            bNeedReplayPnL = false;
            bNeedReplayOrders = false;
            bNeedReplayClosedOrders = false;
            bNeedReplayPositions = false;
            bInReplayPositions = false;

            bAccountListRequested = false;

            ReplayTimeout = 0;
            bConnecting = false;

            m_bRemotingClosed = false;

            ReAuthTime = DateTime.MinValue;

            bNeedCheckReSubscribe = false;
            PrevClosedPosCount = 0;

            _LogLevel = GetLogLevel();
        }


        /// <summary>
        /// Idempotent lazy setup: each member is created only when it is null, so repeated calls
        /// keep existing state. The exceptions are CreateRTArr and the working-directory change,
        /// which run on every call.
        /// </summary>
        private bool CheckCreated()
        {
            if (m_LogFile == null)
            {
                // Tries up to 10 indexed log file names and keeps the first that opens. If all of
                // them fail, m_LogFile stays null.
                for (int i = 0; i < 10; ++i)
                {
                    string logfilename = GetLogFileName("saxoserverproxy", i);
                    try
                    {
                        m_LogFile = new StreamWriter(logfilename);
                        // AutoFlush pushes each log write to disk at once, so the log is complete
                        // even if the process ends abruptly.
                        m_LogFile.AutoFlush = true;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    break;
                }
            }

            if (m_Events == null)
            {
                // CreateControl forces the window handle to be created on the calling thread,
                // which gives a handle bound to that thread.
                m_Events = new Control();
                m_Events.CreateControl();
            }
            if (saxo_auth == null)
            {
                // The auth events are subscribed only when the object is first created, so
                // handlers are never attached twice.
                saxo_auth = new SAXOAuth();
                saxo_auth.OnAccessTokenReceived += this.OnAccessTokenReceivedEvent;
                saxo_auth.OnAccessTokenRefreshed += this.OnAccessTokenRefreshedEvent;
                saxo_auth.OnAuthError += this.OnAuthErrorEvent;
            }

            if (IntOrderIDToOriginalID == null)
                IntOrderIDToOriginalID = new Dictionary<long, long>();
            if (OriginalIDToIntOrderID == null)
                OriginalIDToIntOrderID = new Dictionary<long, long>();
            if (InProcOrderIDs == null)
                InProcOrderIDs = new Dictionary<long, long>();
            if (CurPrices == null)
                CurPrices = new Dictionary<string, Dictionary<string, OECRTData>>();

            if (IncorrectContrs == null)
                IncorrectContrs = new Dictionary<string, string>();

            if (DOMContr == null)
                DOMContr = new Dictionary<string, string>();

            if (ReqContrsToInstruments == null)
                ReqContrsToInstruments = new Dictionary<string, Instrument_v1>();
            if (ReqFullNamesToContrs == null)
                ReqFullNamesToContrs = new Dictionary<string, Dictionary<string, string>>();
            if (ReqFullNamesToRTContrs == null)
                ReqFullNamesToRTContrs = new Dictionary<string, Dictionary<string, string>>();
            if (ReqInfoContrs == null)
                ReqInfoContrs = new Dictionary<string, string>();

            if (ActiveOrderParams == null)
                ActiveOrderParams = new Dictionary<long, SOrderInfo>();
            if (LastOrderStates == null)
                LastOrderStates = new Dictionary<long, TORLAFENOrderStateEvent>();

            if (HTReqs == null)
                HTReqs = new Dictionary<int, TORLAFENHistoryRequestParams>();
            if (StartedHTReqs == null)
                StartedHTReqs = new Dictionary<int, TORLAFENHistoryRequestParams>();
            if (NeedResendHTReqs == null)
                NeedResendHTReqs = new Dictionary<int, int>();

            if (last_hbeat == null)
                last_hbeat = new Heartbeat();
            if (last_order_hbeat == null)
                last_order_hbeat = new Heartbeat();
            if (last_pos_hbeat == null)
                last_pos_hbeat = new Heartbeat();
            if (last_bal_hbeat == null)
                last_bal_hbeat = new Heartbeat();

            if (PrevPositions == null)
                PrevPositions = new Dictionary<string, Dictionary<string, TORLAFENAvgPositionChangedEvent>>();

            if (NeedUpdateOrders == null)
                NeedUpdateOrders = new Dictionary<long, string>();

            if (realTimeCalcManager == null)
                realTimeCalcManager = new RealTimeCalcManager20();
            if (infoPricesCalcManagers == null)
                infoPricesCalcManagers = new Dictionary<string, RealTimeCalcManager20>();

            if (AccountRefSubscr == null)
                AccountRefSubscr = new Dictionary<string, string>();
            if (OpenOrderRefSubscr == null)
                OpenOrderRefSubscr = new Dictionary<string, string>();
            if (BalanceRefSubscr == null)
                BalanceRefSubscr = new Dictionary<string, TORLAFENAvgPositionChangedEvent>();
            if (PositionRefSubscr == null)
                PositionRefSubscr = new Dictionary<string, string>();
            if (AccountPositionRefSubscr == null)
                AccountPositionRefSubscr = new Dictionary<string, string>();
            if (ClosedPositionRefSubscr == null)
                ClosedPositionRefSubscr = new Dictionary<string, string>();

            if (NetPositionInfos == null)
                NetPositionInfos = new Dictionary<string, NetPositionInfo_v1>();
            if (SavedPositionInfos == null)
                SavedPositionInfos = new Dictionary<string, NetPositionInfo_v1>();

            if (PlacedOrderContracts == null)
                PlacedOrderContracts = new Dictionary<string, Dictionary<string, string>>();

            if (lastSubscribeTime == null)
                lastSubscribeTime = new Dictionary<string, Dictionary<string, DateTime>>();

            if (assetTypeInfoPricesRT == null)
                assetTypeInfoPricesRT = new Dictionary<string, Dictionary<string, string>>();
            if (ridAssetTypes == null)
                ridAssetTypes = new Dictionary<string, InfoPricesSubscrInfo>();

            if (infoPricesRefIDAssetTypes == null)
                infoPricesRefIDAssetTypes = new Dictionary<string, Dictionary<long, InfoPricesRec_v1>>();

            if (NeedResubscrSymbols == null)
                NeedResubscrSymbols = new Dictionary<string, int>();
            if (NeedCancelSymbols == null)
                NeedCancelSymbols = new Dictionary<string, int>();

            if (uicAssetContractNames == null)
                uicAssetContractNames = new Dictionary<long, Dictionary<string, string>>();

            if (accIdsToNames == null)
                accIdsToNames = new Dictionary<string, string>();
            if (accNamesToIds == null)
                accNamesToIds = new Dictionary<string, string>();
            if (accNamesToKeys == null)
                accNamesToKeys = new Dictionary<string, string>();

            if (RTAccounts == null)
                RTAccounts = new Dictionary<string, string>();

            if (invalidAccNames == null)
                invalidAccNames = new Dictionary<string, string>();

            if (m_Events == null)
            {
                m_Events = new Control();
                m_Events.CreateControl();
            }

            if (RTSubscr == null)
                RTSubscr = new Dictionary<string, CRTSubscrInfo>();
            if (RTRefSubscr == null)
                RTRefSubscr = new Dictionary<string, string>();
            if (ResetSubscr == null)
                ResetSubscr = new Dictionary<string, string>();
            if (CancelledSubscr == null)
                CancelledSubscr = new Dictionary<string, string>();

            if (SubscrUpdateTimes == null)
                SubscrUpdateTimes = new Dictionary<string, DateTime>();

            // Runs on every call, unlike the guarded allocations above.
            CreateRTArr(UPDATE_TICK_COUNT);

            if (m_RTTimer == null)
            {
                m_RTTimer = new System.Windows.Forms.Timer();
                // 50 ms tick interval. The Tick handler is attached only by StartRTTimer.
                m_RTTimer.Interval = 50;
            }

            // Points the process working directory at the executable's folder so that relative
            // paths resolve there.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));

            return true;
        }

        /// <summary>
        /// Handles any assembly name containing "ProductPath" by loading ProductPathInfo.dll from
        /// the parent of the executable's folder. For example, an exe in C:\App\bin loads
        /// C:\App\ProductPathInfo.dll. For any other name it returns null.
        /// </summary>
        private static System.Reflection.Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            string _rootPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            System.Reflection.Assembly Assem = null;

            if (args.Name.Contains("ProductPath"))
                Assem = Assembly.LoadFrom(Path.GetDirectoryName(_rootPath) + @"\ProductPathInfo.dll");

            return Assem;
        }

        /// <summary>
        /// Sends nothing itself. It resolves the contract and, on success, queues the parameters in
        /// HTReqs by ID, so a repeated ID replaces the earlier request. If resolution fails, it
        /// returns 0 and queues nothing.
        /// </summary>
        public int RequestHistory(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            int iResult = 0;
            Log("SubscribeSymbolHT_START: id= " + HistoryRequestParams.m_ID + " StartTime= " +
                HistoryRequestParams.m_StartTime + " FinishTime= " + HistoryRequestParams.m_FinishTime +
                " Type= " + HistoryRequestParams.m_Type);

            string sSymbol = "";

            if (1 == GetSymbolInternalName(HistoryRequestParams.m_Contract, ref sSymbol))
            {
                HTReqs[HistoryRequestParams.m_ID] = HistoryRequestParams;
                iResult = 1;
            }
            else
                Log("SubscribeSymbolHT_SYMBOL_ERR: id= " + HistoryRequestParams.m_ID);

            return iResult;
        }

        /// <summary>
        /// Counts the synthetic ticks (1 to 4) that one bar expands into. O10 H12 L9 C11 gives 4; a
        /// flat bar gives 1. O10 L10 H12 C12 gives 2, because the low equals the open and the high
        /// equals the close, which leaves only the open-to-close step.
        /// </summary>
        private static int GetSecBarTickCount(int field, ChartRec_v1 bar)
        {
            int iCount = 1;
            if (bar._Open(field) != bar._Low(field) && bar.Last(field) != bar._Low(field))
                ++iCount;
            if (bar._Open(field) != bar._High(field) && bar.Last(field) != bar._High(field))
                ++iCount;
            if (bar._Open(field) != bar.Last(field) || iCount > 1)
                ++iCount;
            return iCount;
        }

        /// <summary>
        /// Returns the price of tick num and follows the same tests as GetSecBarTickCount: open
        /// first, then a distinct low, then a distinct high, then the close. O10 L10 H12 C11 yields
        /// 10, 12, 11: at index 2 the low was not used, so the high has already been emitted and
        /// the close follows.
        /// </summary>
        private static double GetSecBarPrice(int field, ChartRec_v1 bar, int num)
        {
            switch (num)
            {
                case 0:
                    return bar._Open(field);
                case 1:
                    if (bar._Open(field) != bar._Low(field) && bar.Last(field) != bar._Low(field))
                        return bar._Low(field);
                    if (bar._Open(field) != bar._High(field) && bar.Last(field) != bar._High(field))
                        return bar._High(field);
                    return bar.Last(field);
                case 2:
                    if (bar._Open(field) == bar._Low(field) || bar.Last(field) == bar._Low(field))
                    {
                        if (bar._Open(field) != bar._High(field) && bar.Last(field) != bar._High(field))
                            return bar.Last(field);
                    }
                    if (bar._Open(field) != bar._High(field) && bar.Last(field) != bar._High(field))
                        return bar._High(field);
                    return bar.Last(field);
                default:
                    return bar.Last(field);
            }
        }

        /// <summary>
        /// Two passes over the bars: the first sums the tick counts to size the arrays, and the
        /// second fills them. Every tick carries its bar's time and a size of 0; m_Type keeps its
        /// default of 0.
        /// </summary>
        private TORLAFENTickData GetTicksData(string Contract, int field, ref ChartRec_v1[] ht)
        {
            int iLen = 0;

            foreach (ChartRec_v1 bar in ht)
                iLen += GetSecBarTickCount(field, bar);

            TORLAFENTickData TicksData = new TORLAFENTickData();
            TicksData.m_Time = new DateTime[iLen];
            TicksData.m_Price = new double[iLen];
            TicksData.m_Size = new int[iLen];
            TicksData.m_Type = new int[iLen];
            int i = 0;

            foreach (ChartRec_v1 bar in ht)
            {
                int iNum = GetSecBarTickCount(field, bar);

                for (int j = 0; j < iNum; ++j)
                {
                    TicksData.m_Time[i] = bar.Time;
                    TicksData.m_Size[i] = 0;
                    TicksData.m_Price[i] = GetSecBarPrice(field, bar, j);
                    ++i;
                }
            }

            return TicksData;
        }

        /// <summary>
        /// For intraday bars, the last bar is held back when any cached live price for the contract
        /// is less than 60 s after that bar's local time, or earlier than it. For example, a bar at
        /// 10:00:00 with a live time of 10:00:45 is dropped.
        /// </summary>
        private TORLAFENBarData GetBarsData(string Contract, int field, ref ChartRec_v1[] ht, bool bDailyBars)
        {
            bool bHasLastOpen = false;
            if (!bDailyBars && ht.Length > 0 && CurPrices.ContainsKey(Contract))
            {
                foreach (var mkt_data in CurPrices[Contract])
                {
                    if ((mkt_data.Value.m_LastTime - ht[ht.Length - 1].Time.ToLocalTime()).TotalSeconds < 60)
                    {
                        Log("SKIP LAST  HT BAR!!! Contract= " + Contract + " field= " + field + " last_rt_time= " + mkt_data.Value.m_LastTime + " ht_time= " + ht[ht.Length - 1].Time.ToLocalTime() + "");
                        bHasLastOpen = true;
                        break;
                    }
                }
            }
            // An empty history gives zero-length arrays; the empty case is safe because the check
            // above also requires Length > 0.
            long count = bHasLastOpen ? ht.Length - 1 : ht.Length;

            TORLAFENBarData BarsData = new TORLAFENBarData();
            BarsData.m_Time = new DateTime[count];
            BarsData.m_Open = new double[count];
            BarsData.m_High = new double[count];
            BarsData.m_Low = new double[count];
            BarsData.m_Close = new double[count];
            BarsData.m_Volume = new double[count];
            BarsData.m_UpVolume = new double[count];
            BarsData.m_DownVolume = new double[count];
            BarsData.m_Ticks = new int[count];
            BarsData.m_UpTicks = new int[count];
            BarsData.m_DownTicks = new int[count];

            int i = 0;
            foreach (ChartRec_v1 bar in ht)
            {
                // Stops at count, so the held-back last bar is not copied.
                if (i >= count)
                    break;

                // Stored times are shifted forward by 1 minute for intraday bars or by 540 minutes
                // for daily bars. The unconverted bar time is used here, while the check above
                // uses ToLocalTime.
                BarsData.m_Time[i] = bar.Time.AddMinutes(bDailyBars ? 540 : 1);
                BarsData.m_Open[i] = bar._Open(field);
                BarsData.m_High[i] = bar._High(field);
                BarsData.m_Low[i] = bar._Low(field);
                BarsData.m_Close[i] = bar.Last(field);
                // The bar volume is copied into the total, up and down volume alike, and all tick
                // counts are set to zero.
                BarsData.m_UpVolume[i] = BarsData.m_Volume[i] = BarsData.m_DownVolume[i] = (double)bar.Volume;
                BarsData.m_Ticks[i] = BarsData.m_UpTicks[i] = 0;
                BarsData.m_DownTicks[i] = 0;
                ++i;
            }
            return BarsData;
        }

        /// <summary>
        /// Copies the mid-price OHLC fields into plain candles and appends them to bars, which is
        /// not cleared first.
        /// </summary>
        private static void GetTradeCandles(ref List<CandleTrade> _bars, ref List<Candle> bars)
        {
            foreach (CandleTrade cndl in _bars)
            {
                Candle bar = new Candle();

                bar.time = cndl.time;
                bar.open = cndl.openMid;
                bar.high = cndl.highMid;
                bar.low = cndl.lowMid;
                bar.close = cndl.closeMid;
                bar.volume = cndl.volume;
                bar.complete = cndl.complete;

                bars.Add(bar);
            }
        }

        /// <summary>
        /// Copies the ask-side OHLC fields and appends the candles to bars.
        /// </summary>
        private static void GetAskCandles(ref List<CandleAskBid> _bars, ref List<Candle> bars)
        {
            foreach (CandleAskBid cndl in _bars)
            {
                Candle bar = new Candle();

                bar.time = cndl.time;
                bar.open = cndl.openAsk;
                bar.high = cndl.highAsk;
                bar.low = cndl.lowAsk;
                bar.close = cndl.closeAsk;
                bar.volume = cndl.volume;
                bar.complete = cndl.complete;

                bars.Add(bar);
            }
        }

        /// <summary>
        /// Copies the bid-side OHLC fields and appends the candles to bars.
        /// </summary>
        private static void GetBidCandles(ref List<CandleAskBid> _bars, ref List<Candle> bars)
        {
            foreach (CandleAskBid cndl in _bars)
            {
                Candle bar = new Candle();

                bar.time = cndl.time;
                bar.open = cndl.openBid;
                bar.high = cndl.highBid;
                bar.low = cndl.lowBid;
                bar.close = cndl.closeBid;
                bar.volume = cndl.volume;
                bar.complete = cndl.complete;

                bars.Add(bar);
            }
        }

        /// <summary>
        /// Tick and minute histories both map to "1" and daily to "1440" (24 × 60). Any other type
        /// maps to an empty string.
        /// </summary>
        private static string GetGranularity(TORLAFENHistoryType HTType)
        {
            String sGranular = "";
            switch (HTType)
            {
                case TORLAFENHistoryType.TickHistory:
                case TORLAFENHistoryType.AskTickHistory:
                case TORLAFENHistoryType.BidTickHistory:
                    sGranular = "1";
                    break;
                case TORLAFENHistoryType.MinuteHistory:
                case TORLAFENHistoryType.AskMinuteHistory:
                case TORLAFENHistoryType.BidMinuteHistory:
                    sGranular = "1";
                    break;
                case TORLAFENHistoryType.DayHistory:
                case TORLAFENHistoryType.AskDayHistory:
                case TORLAFENHistoryType.BidDayHistory:
                    sGranular = "1440";
                    break;
            }
            return sGranular;
        }
        /// <summary>
        /// The three plain history types map to "midpoint"; every other type, including ask and
        /// bid, maps to "bidask".
        /// </summary>
        private static string GetCandleFmt( TORLAFENHistoryType HTType)
        {
            String sCandleFmt = "";
            switch (HTType)
            {
                case TORLAFENHistoryType.TickHistory:
                case TORLAFENHistoryType.MinuteHistory:
                case TORLAFENHistoryType.DayHistory:
                    sCandleFmt = "midpoint";
                    break;

                default:
                    sCandleFmt = "bidask";
                    break;
            }
            return sCandleFmt;
        }
        /// <summary>
        /// Ask and bid histories both map to "AB" and plain histories to "M". Any other type maps
        /// to an empty string.
        /// </summary>
        private static string GetCandleFmt2(TORLAFENHistoryType HTType)
        {
            String sCandleFmt = "";
            switch (HTType)
            {
                case TORLAFENHistoryType.AskTickHistory:
                case TORLAFENHistoryType.AskMinuteHistory:
                case TORLAFENHistoryType.AskDayHistory:
                    sCandleFmt = "AB";
                    break;

                case TORLAFENHistoryType.BidTickHistory:
                case TORLAFENHistoryType.BidMinuteHistory:
                case TORLAFENHistoryType.BidDayHistory:
                    sCandleFmt = "AB";
                    break;

                case TORLAFENHistoryType.TickHistory:
                case TORLAFENHistoryType.MinuteHistory:
                case TORLAFENHistoryType.DayHistory:
                    sCandleFmt = "M";
                    break;
            }
            return sCandleFmt;
        }
        #endregion  // Json Parsing
    }
}
