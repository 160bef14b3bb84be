/*
 * Runs the logon session lifecycle for this partial class and the logging that goes with it.
 * Connect first calls CheckCreated to open the log file and allocate the shared collections and
 * timer, then logs on through the SessionManager singleton. The session callbacks
 * (CPSessionStarted, CPSessionError, CPSessionStoped) and OnLoginComplete then move the shared
 * flags bConnecting, m_connected, m_InvalidConnParams and m_bRemotingClosed, which Connect,
 * Disconnect and the wait loops read. Disconnect waits briefly for a pending logon, removes
 * subscriptions and the timer handler, logs off and raises the closed notification. RequestHistory
 * turns a history request into a time-bar or time-and-sales request, first dropping any earlier
 * request for the same contract and type.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using WebAPI_1;
using Microsoft.Win32;
using ProtoBuf;
using System.Globalization;
using SampleWebApp;
using WebAppClient;



namespace BRILEREX
{
    public sealed partial class BRILEREXClass : ITS_APIInterface, IConnectionProvider, IMarketDataListenerInterface, ITradingConsumerInterface, ISessionInfoConsumerInterface, IHistoricalDataConsumerInterface
    {
        /// <summary>
        /// Only the first call attempts a logon. It returns 1 when LogOn returns without throwing,
        /// when the parameters are already flagged invalid, or when a logon is in progress. It
        /// returns 0 on a later call and when LogOn throws. A return of 1 means the request was
        /// issued, not that the session is ready.
        /// </summary>
        public int Connect()
        {
            int ret = 0;

            // Once m_first_connected is set, Connect never logs on again. If the session is
            // neither connected nor connecting, the host is told through OnRemotingClosed that the
            // connection closed.
            if (m_first_connected)
            {
                if (!m_connected && !bConnecting)
                {
                    OnRemotingClosed(false);
                }
                return 0;
            }
            // CheckCreated must run before anything else uses the shared maps or the timer. It
            // opens the log file and allocates every collection the session callbacks fill.
            if (!CheckCreated())
            {
                return ret;
            }

            LogMsg("Connect");

            // CPSessionError sets this flag when the server rejects credentials or the account
            // during a first logon. No further logon is attempted.
            if (m_InvalidConnParams)
            {
                Log("InvalidConnParams!!!");
                return 1;
            }

            if (bConnecting)
            {
                string msg = "Connecting...";
                LogMsg(msg);
                return 1;
            }

            // The flag is set before the logon attempt, so even a failed logon sends every later
            // Connect call down the early branch above.
            m_first_connected = true;

            // CheckCreated creates the timer. OnTimedEvent is attached here and detached in
            // Disconnect, so each Connect/Disconnect pair adds and removes one handler.
            if (m_RTTimer != null)
            {
                m_RTTimer.Tick += new System.EventHandler(OnTimedEvent);
                m_RTTimer.Enabled = true;
            }

            try
            {
                // bConnecting stays true after LogOn returns. OnLoginComplete, CPSessionError,
                // CPSessionStoped or Disconnect clears it, and WaitForConnected polls it.
                bConnecting = true;
                string msg;
                msg = ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Logon_START  Server= " + ConnParams.m_Server + " Login= " + ConnParams.m_Login + " ClientID= " + GetClientID() +
                    " NativeStopPrice= " + ConnParams.m_bNativeStopPrice + " ConvertSTLToLMT= " + ConnParams.m_bConvertSTLToLMT;
                LogMsg(msg);
                SessionManager.GetManager().LogOn(ConnParams.m_Login, ConnParams.m_Password, ConnParams.m_Server, GetClientID());

                LogMsg(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Logon FINISH");

                ret = 1;

            }
            catch (Exception e)
            {
                // bConnecting is cleared before CPSessionError runs, so that method's credential
                // branch does nothing here. Its other branch only clears both flags and raises
                // SendConnLost, so this path never sets m_InvalidConnParams.
                bConnecting = false;
                LogMsg("=============== CONNECT ERR: " + e.Message);
                if (SendLoginFailed != null)
                {
                    SendLoginFailed("Connect failed: " + e.Message);
                }
                CPSessionError(e.Message);
            }
            return ret;
        }


        /// <summary>
        /// Always returns 1. The logoff, notification and log-file steps each swallow their own
        /// exceptions, so the later steps still run.
        /// </summary>
        public int Disconnect()
        {
            // Gives a logon in progress up to about 3 seconds (300 polls of 10 ms) to finish
            // before teardown starts.
            WaitForConnected();

            {
                if (m_Instruments != null)
                {
                    m_Instruments.Clear();
                }
            }

            // Read before any teardown because the flags are cleared below. It decides both
            // whether to log off and whether to raise the closed notification.
            bool bNeedLogoff = m_connected || bConnecting;

            bAccountListRequested = false;

            if (m_RTTimer != null)
            {
                m_RTTimer.Enabled = false;
                m_RTTimer.Tick -= new System.EventHandler(OnTimedEvent);
            }

            LogMsg("Disconnect Start");
            // These three teardown calls run whether or not a session was ever established.
            CancelRTSubscriptions();
            UnsubscribeAccounts();
            UnsubscribeEvents();

            try
            {
                if (IsConnOK())
                {
                    LogMsg("Before Shutdown");
                }
                LogMsg("After Shutdown");
            }
            catch (Exception e)
            {
            }

            try
            {
                if (bNeedLogoff)
                {
                    LogMsg("Disconnect  IsReady= " + SessionManager.GetManager().IsReady);
                    // Logoff is sent only when the session manager reports ready. The local flags
                    // and trading state are reset either way.
                    if (SessionManager.GetManager().IsReady)
                    {
                        LogMsg("Before Logoff");
                        SessionManager.GetManager().Logoff();
                        LogMsg("After Logoff");
                        WaitForDisconnected();
                    }
                    // Replaces the trading state object that IsConnected inspects.
                    m_TradingData = new TradingData();
                    bConnecting = false;
                    m_connected = false;
                    Log("Disconnected");
                }
            }
            catch (Exception e)
            {
            }
            try
            {
              LogMsg("After Stop bNeedLogoff= " + bNeedLogoff + " InvalidConnParams= " + m_InvalidConnParams);
              // With invalid parameters the closed notification is skipped, because CPSessionError
              // has already sent the host a login failure for that case.
              if (!m_InvalidConnParams)
              {
                if (bNeedLogoff)
                {
                  LogMsg("Before OnClosed");
                  OnRemotingClosed(false);
                  LogMsg("After OnClosed");
                }
              }
            }
            catch (Exception e)
            {
            }
          
            LogMsg("After WaitForPendingFinalizers");
            LogMsg("Disconnect Finish");
            LogMsg("m_first_loggedin= " + m_first_loggedin + " LogFileName= " + m_LogFileName);
            try
            {
              DeleteLogFiles();
              // When no login ever completed and the parameters were not invalid, this instance's
              // own log file is closed and deleted. A log from an invalid-parameter attempt is
              // kept.
              if (!m_first_loggedin && !m_InvalidConnParams && "" != m_LogFileName )
              {
                if (m_LogFile != null)
                {
                    m_LogFile.Close();
                }
                m_LogFile = null;
                File.Delete(m_LogFileName);
              }

            }
            catch (Exception e)
            {
            }
            return 1;
        }

        /// <summary>
        /// Session-info reports are accepted and ignored.
        /// </summary>
        public void SIInstrumentSessionInfoInterface(SessionInformationReport report)
        {
        }

        /// <summary>
        /// Marks the session as logged in. Clearing bConnecting ends WaitForConnected's poll, and
        /// setting m_first_loggedin makes Disconnect keep the log files. ReqInfoContrs is emptied
        /// before the host is notified. m_LastUpdateOrderStates is set 60 seconds ahead, so a login
        /// at time T stores T + 60 s.
        /// </summary>
        private void OnLoginComplete()
        {
            LogMsg(">>>>>>>>>>>>>>> OnLoginComplete Start");

            m_LastUpdateOrderStates = DateTime.UtcNow;
            m_LastUpdateOrderStates = m_LastUpdateOrderStates.AddSeconds(60);
        
            bLoginCompleted = true;
            bConnecting = false;
            m_first_loggedin = true;
            ReqInfoContrs.Clear();
            if (SendLoginComplete != null)
            {
                SendLoginComplete();
            }
            LogMsg(">>>>>>>>>>>>>>> OnLoginComplete Finish");
        }

        /// <summary>
        /// True while no error status is recorded and OnRemotingClosed has not set the
        /// remoting-closed flag.
        /// </summary>
        private bool IsConnOK()
        {
            return (m_ErrorStatus == false && m_bRemotingClosed == false);
        }


        /// <summary>
        /// Polls bConnecting up to 300 times at 10 ms each (about 3 s), pumping the message queue
        /// on each pass so the UI thread keeps processing. On timeout it returns silently.
        /// </summary>
        private void WaitForConnected()
        {
            int i;
            for (i = 0; bConnecting && i < 300; i++)
            {
                LogMsg("WaitForConnected...");
                Thread.Sleep(10);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Same bounded poll as WaitForConnected, but it waits until both m_connected and
        /// bConnecting are false.
        /// </summary>
        private void WaitForDisconnected()
        {
            int i;
            for (i = 0; (m_connected || bConnecting) && i < 300; i++)
            {
                LogMsg("WaitForDisconnected...");
                Thread.Sleep(10);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Returns 1 only when trading data exists and trade updates are subscribed. A logged-on
        /// session without that subscription still counts as 0.
        /// </summary>
        private int IsConnected()
        {
            if (m_TradingData == null)
            {
                return 0;
            }

            if (!m_TradingData.TradeUpdatesSubscribed)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// The period is ignored and success is always reported.
        /// </summary>
        public int SetReconnectPeriod(int ReconnectPeriod)
        {
            return 1;
        }

        public int IsRemoteHostingEnabled()
        {
            return 0;
        }

        /// <summary>
        /// Returns 1 only after OnRemotingClosed has set m_bRemotingClosed. Both other paths return
        /// 0.
        /// </summary>
        public int IsConnectionClosed()
        {
            Log("IsConnectionClosed");
            if (m_bRemotingClosed)
            {
                Log("IsConnectionClosed OK");
                return 1;
            }
            if (bConnecting)
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Classifies a session error by case-insensitive substring matching on its text. For
        /// credential or account errors during a logon, parameters are flagged invalid if not yet
        /// connected, or connecting stops if already connected; the host then gets login-failed and
        /// connection-lost events. Outside a logon, those errors are only logged. Any other error
        /// clears both connection flags and raises connection-lost, with a closed notification
        /// first if a logon was in progress. Example: "Incorrect password" while connecting and not
        /// connected sets m_InvalidConnParams.
        /// </summary>
        public void CPSessionError(string errorDesc)
        {
            LogMsg("CPSessionError errorDesc= " + errorDesc);
            string err = errorDesc.ToUpper();
            if ((err.Contains("INCORRECT") && (err.Contains("PASSWORD") || err.Contains("USERNAME"))) || err.Contains("NO SUCH HOST") || err.Contains("LOGON FAILED") || err.Contains("NOT ALLOWED") || err.Contains("EXPIRED") || err.Contains("IS NOT ENABLED TO USE") || err.Contains("MANY FAILED LOGON") || err.Contains("YOU MUST") || err.Contains("CONTACT YOUR FCM") || err.Contains("EXHAUSTED NUMBER"))
            {
                if (bConnecting)
                {
                    if (!m_connected)
                    {
                        // bConnecting is left set here. A later Disconnect therefore runs
                        // WaitForConnected's full 3 s before its teardown clears the flag.
                        m_InvalidConnParams = true;
                    }
                    else
                    {
                        bConnecting = false;
                    }
                    if (SendLoginFailed != null)
                    {
                        SendLoginFailed(errorDesc);
                    }
                    if (SendConnLost != null)
                    {
                        SendConnLost(true);
                    }
                }
            }
            else
            {
                // A non-credential error during a logon is reported as a closed connection before
                // the flags drop.
                if (bConnecting)
                {
                    OnRemotingClosed(false);
                }
                bConnecting = false;
                m_connected = false;
                LogMsg("SessionStoped");
                if (SendConnLost != null)
                {
                    SendConnLost(true);
                }
            }
            LogMsg("CPSessionError End");
        }

        /// <summary>
        /// Stores the session token that DoPing needs. It then parses base_time with
        /// SessionManager.BASE_TIME_PATTERN into m_BaseTime, the origin RequestHistory subtracts to
        /// build millisecond offsets. Accounts and currency rates are requested only after that
        /// parse. A parse failure is swallowed, skips both requests and leaves m_BaseTime
        /// unchanged.
        /// </summary>
        public void CPSessionStarted(LogonResult result)
        {
            try
            {
                LogMsg("CPSessionStarted code= " + result.result_code + " result_code= " + result.result_code + " protocol_version_major= " + result.protocol_version_major + " protocol_version_minor= " + result.protocol_version_minor + " base_time= " + result.base_time +
                    " text_message= " + result.text_message + " user_id= " + result.user_id + " redirect_url= " + result.redirect_url);

                SessionToken = result.session_token;
                string dtStr = result.base_time;
                m_BaseTime = DateTimeOffset.ParseExact(dtStr, SessionManager.BASE_TIME_PATTERN, CultureInfo.InvariantCulture).DateTime;
                Log("!!m_BaseTime= " + m_BaseTime);

                SessionManager.GetManager().RequestAccounts();
                SessionManager.GetManager().RequestCurrencyRates();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Handles a logoff from the server. The host is notified first, then both connection flags
        /// are cleared, which ends WaitForDisconnected's poll.
        /// </summary>
        public void CPSessionStoped(LoggedOff msg)
        {
            LogMsg("SessionStoped");
            if (SendConnLost != null)
            {
                SendConnLost(true);
            }
            bConnecting = false;
            m_connected = false;
            LogMsg("SessionStoped End");
        }

        public void CPPing()
        {
            Log("Ping...");
        }

        public void CPPong()
        {
            Log("Pong...");
        }

        /// <summary>
        /// Pings only after OnLoginComplete and only with a non-empty token from CPSessionStarted.
        /// Otherwise it does nothing.
        /// </summary>
        public void DoPing()
        {
            if (bLoginCompleted && SessionToken != null && SessionToken.Length > 0)
            {
                SessionManager.GetManager().DoPing(SessionToken);
            }
        }

        private void SendNeedReconnect()
        {
            OnRemotingClosed(false);
        }

        /// <summary>
        /// Sets m_bRemotingClosed, which IsConnectionClosed reports and IsConnOK checks, and tells
        /// the host through SendLoginFailed. The argument only appends a suffix to the message.
        /// </summary>
        private void OnRemotingClosed(bool bNotAllowedBrand)
        {
            m_bRemotingClosed = true;
            if (SendLoginFailed != null)
            {
                SendLoginFailed("REMOTING APPLICATION CLOSED" + (bNotAllowedBrand ? " : NOT ALLOWED BRAND" : ""));
            }
        }

        /// <summary>
        /// Returns an empty id when no server is configured. Otherwise it returns one of two fixed
        /// ids, chosen by whether the executable's product name contains an edition marker
        /// (compared case-insensitively). A null product name counts as empty.
        /// </summary>
        private string GetClientID()
        {
            string clientID = "";
            if (ConnParams.m_Server != null)
            {
                string productName = Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName ?? "";
                if (productName.ToUpper().Contains("SPECIAL EDITION"))
                {
                    clientID = "SPECIAL_EDITION_CLIENT_APP_ID";

                }
                else
                {
                    clientID = "CLIENT_APP_ID";
                }
            }
            return clientID;
        }

        /// <summary>
        /// For the client-id name, the id is returned in Value. For the two quote-value names, a
        /// non-empty Value is parsed with int.Parse, which throws FormatException on non-numeric
        /// text; only the no-data name stores the number, in INVALID_PRICE. Every other path clears
        /// Value and returns 1.
        /// </summary>
        public int GetConfigValue(string Name, ref string Value)
        {
            if (NAME_CLIENTID == Name)
            {
                Value = GetClientID();
                return 1;
            }
            if (Value != null && Value.Length > 0)
            {
                if (Name == NAME_INVALID_QUOTE_VALUE)
                {
                    int.Parse(Value);
                }
                else if (Name == NAME_NODATA_QUOTE_VALUE)
                {
                    int p = int.Parse(Value);
                    INVALID_PRICE = p;
                }
            }

            Value = "";
            return 1;
        }


        /// <summary>
        /// Toggles a registry value under this product's data-feed key for the current user. A
        /// stored name that differs from AppName is deleted; if no name is stored, or it equals
        /// AppName, AppName is written. A read failure counts as no stored name. If the key is
        /// absent, OpenSubKey returns null and the later SetValue or DeleteValue call throws to the
        /// caller.
        /// </summary>
        private void OnNotAllowedBrand(string AppName)
        {
            RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey userKey = softwareKey.OpenSubKey(Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + "\\Datafeeds\\tsQUAREVIADataFeed", true);
            string notAllowedAppName = "";
            try
            {
                notAllowedAppName = (string)userKey.GetValue(NOT_ALLOWED_REG_VALUE);
            }
            catch (Exception e)
            {
            }
            if (notAllowedAppName == null)
            {
                notAllowedAppName = "";
            }
            if (notAllowedAppName.Length > 0 && notAllowedAppName != AppName)
            {
                userKey.DeleteValue(NOT_ALLOWED_REG_VALUE, false);
            }
            else
            {
                userKey.SetValue(NOT_ALLOWED_REG_VALUE, AppName, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Real-time account events are logged only at the All level.
        /// </summary>
        private bool IsNeedLogAccountRTEvents()
        {
            return LogLevel.All == m_LogLevel;
        }

        /// <summary>
        /// At the OnlyLogon level, Log drops everything, so only direct LogMsg calls reach the
        /// file.
        /// </summary>
        private bool IsNeedLogOnlyLogonEvents()
        {
            return LogLevel.OnlyLogon == m_LogLevel;
        }

        /// <summary>
        /// Reads two string values from the data-feed registry key, compared case-insensitively. An
        /// only-logon value of TRUE wins and returns OnlyLogon. Otherwise an RT-account value of
        /// FALSE gives NoRTCalc, and anything else gives All. A missing value or key throws inside
        /// the try, through the null cast's ToUpper, and leaves the text empty.
        /// </summary>
        private LogLevel GetLogLevel()
        {
            LogLevel ret = LogLevel.All;
            RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey userKey = softwareKey.OpenSubKey(Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + "\\Datafeeds\\tsQUAREVIADataFeed", true);
            string valueStr = "";
            try
            {
                valueStr = ((string)userKey.GetValue(LOGGING_ONLY_LOGON_INFO_REG_VALUE)).ToUpper();
            }
            catch (Exception e)
            {
            }
            if ("TRUE" == valueStr)
            {
                return LogLevel.OnlyLogon;
            }
            valueStr = "";
            try
            {
                valueStr = ((string)userKey.GetValue(LOGGING_RT_ACCOUNT_INFO_REG_VALUE)).ToUpper();
            }
            catch (Exception e)
            {
            }
            if ("FALSE" == valueStr)
            {
                ret = LogLevel.NoRTCalc;
            }
            return ret;
        }

        /// <summary>
        /// Returns every connection and replay flag to its initial state. It drops the timer
        /// reference so the next CheckCreated builds a new timer, clears the session token, and
        /// reloads the exchange map and log level.
        /// </summary>
        private void ResetConnStatus()
        {
          bOptListRequested = false;
          m_RTTimer = null;
          m_CurRTIndex = 0;
          ContrInfoRequested = false;
          bLoginCompleted = false;
          bNeedReplayPnL = false;
          bNeedReplayOrders = false;
          bNeedReplayClosedOrders = false;
          bAccountListRequested = false;
          ReplayTimeout = 0;

          bConnecting = false;
          m_ErrorStatus = false;
          m_bRemotingClosed = false;
          m_connected = false;
          m_InvalidConnParams = false;
          exch_map = GetExchMap();
          SessionToken = "";
          m_LogLevel = GetLogLevel();
        }


        private void SubscribeEvents()
        {
        }

        private void UnsubscribeEvents()
        {
            try
            {
                Log("UnsubscribeEvents Start");
                Log("UnsubscribeEvents Finish");
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Opens a log file if none is open, trying up to 10 times and keeping the first that
        /// opens. It then allocates each order, price, contract, account and history collection
        /// only while it is still null, so existing contents survive repeated calls. Every path
        /// that completes returns true.
        /// </summary>
        private bool CheckCreated()
        {
            if (m_LogFile == null)
            {
                for (int i = 0; i < 10; i++)
                {
                    // On an open failure the name is rebuilt on the next pass. After 10 failures
                    // m_LogFile stays null, and LogMsg falls back to a temporary file for each
                    // message.
                    m_LogFileName = GetLogFileName("cqgserverproxy", i);
                    try
                    {
                        m_LogFile = new StreamWriter(m_LogFileName);
                        m_LogFile.AutoFlush = true;
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                    break;
                }
            }

            if (IntOrderIDToGWID == null)
            {
              IntOrderIDToGWID = new Dictionary<long, long>();
            }

            if (OrderOriginalIDs == null)
            {
              OrderOriginalIDs = new Hashtable();
            }

            if (IntOrderIDToOriginalID == null)
            {
              IntOrderIDToOriginalID = new Hashtable();
            }

            if (InModifStateOrdersIDs == null)
            {
              InModifStateOrdersIDs = new Hashtable();
            }

            if (ExternalOrderIDs == null)
            {
              ExternalOrderIDs = new Hashtable();
            }

            if (CancellingOrderList == null)
            {
              CancellingOrderList = new Hashtable();
            }

            if (ModifyingOrderList == null)
            {
              ModifyingOrderList = new Hashtable();
            }

            if (QueryOpenOrdersIDs == null)
            {
              QueryOpenOrdersIDs = new Hashtable();
            }

            if (QueryClosedOrdersIDs == null)
            {
              QueryClosedOrdersIDs = new Hashtable();
            }
            
            if (InProcOrderIDs == null)
            {
              InProcOrderIDs = new Hashtable();
            }
            
            if (MPReqs == null)
            {
                MPReqs = new Hashtable();
            }

            if (CurPrices == null)
            {
                CurPrices = new Hashtable();
            }
            if (CurDOMPrices == null)
            {
                CurDOMPrices = new Hashtable();
            }
            if (IncorrectContrs == null)
            {
                IncorrectContrs = new Hashtable();
            }
            if (ExpiredContrs == null)
            {
              ExpiredContrs = new Hashtable();
            }
            if (DOMContr == null)
            {
              DOMContr = new Hashtable();
            }
            if (MinRTContr == null)
            {
                MinRTContr = new Hashtable();
            }
            if (PosContr == null)
            {
              PosContr = new Hashtable();
            }
            
            if (ReqContrsToFullNames == null)
            {
              ReqContrsToFullNames = new Hashtable();
            }


            if (ReqContrsToInstruments == null)
            {
              ReqContrsToInstruments = new Hashtable();
            }

            if (NeedSubscribeContrs == null)
            {
              NeedSubscribeContrs = new Hashtable();
            }

            if (ReqFullNamesToContrs == null)
            {
              ReqFullNamesToContrs = new Hashtable();
            }

            if (ReqFullNamesToRTContrs == null)
            {
              ReqFullNamesToRTContrs = new Hashtable();
            }

            if (ReqInfoContrs == null)
            {
              ReqInfoContrs = new Hashtable();
            }

            if (HistReqIDs == null)
            {
                HistReqIDs = new Hashtable();
            }
            if (ActiveOrderParams == null)
            {
                ActiveOrderParams = new Hashtable();
            }
            if (PrevSessOrderParams == null)
            {
                PrevSessOrderParams = new Hashtable();
            }
            if (PosChangedEvents == null)
            {
                PosChangedEvents = new Hashtable();
            }
            if (FilledOrders == null)
            {
                FilledOrders = new Hashtable();
            }
            if (LastOrderStates == null)
            {
                LastOrderStates = new Hashtable();
            }
            if (InCancelOrders == null)
            {
                InCancelOrders = new Hashtable();
            }

            if (DOMInstrs == null)
            {
                DOMInstrs = new Hashtable();
            }

            if (TimeBarHTData == null)
            {
                TimeBarHTData = new Hashtable();
            }

            if (QuoteHTData == null)
            {
                QuoteHTData = new Hashtable();
            }
            if (m_SymbolToID == null)
            {
              m_SymbolToID = new Dictionary<string, uint>();
            }

            if (m_MostActiveFutSymbolToID == null)
            {
                m_MostActiveFutSymbolToID = new Dictionary<string, uint>();
            }

            if (m_Instruments == null)
            {
              m_Instruments = new Dictionary<uint, InstrumentData>();
            }

            if (m_InstrumentsMetaData == null)
            {
                m_InstrumentsMetaData = new Dictionary<uint, ContractMetadata>();
            }

            if (m_TradingData == null)
              {
              m_TradingData = new TradingData();
            }

            if (m_AccountsNameToIds == null)
            {
              m_AccountsNameToIds = new Dictionary<string, int>();
            }

            if (m_RequestedTradingSubscriptions == null)
            {
              m_RequestedTradingSubscriptions = new Dictionary<TradeSubscription.SubscriptionScope, uint>();
            }

            if (m_AccountsIdToNames == null)
            {
              m_AccountsIdToNames = new Dictionary<int, string>();
            }

            if (m_CancelIdToOriginId == null)
            {
                m_CancelIdToOriginId = new Dictionary<string, string>();
            }

            if (m_ModifiedIdToOriginId == null)
            {
                m_ModifiedIdToOriginId = new Dictionary<string, string>();
            }

            if (m_OrderClientID == null)
            {
                m_OrderClientID = new Dictionary<long, string>();
            }

            if (m_OrderRequests == null)
            {
                m_OrderRequests = new Dictionary<uint, long>();
            }

            if (m_CurrencyUSDRates == null)
            {
                m_CurrencyUSDRates = new Dictionary<string, double>();
            }

            if (m_AccountRealizedPLs == null)
            {
                m_AccountRealizedPLs = new Dictionary<string, Dictionary<string, TORLAFENAvgPositionChangedEvent>>();
            }

            if (m_AccountAttrs == null)
            {
                m_AccountAttrs = new Dictionary<string, TORLAFENAvgPositionChangedEvent>();
            }
            if (m_AccountExtAttrs == null)
            {
                m_AccountExtAttrs = new Dictionary<string, TORLAFENAvgPositionChangedEvent>();
            }
            if (m_SubscribedSymbols == null)
            {
                m_SubscribedSymbols = new Dictionary<uint, uint>();
            }
            if (m_ContrIDToReqIDRTMinSymbols == null)
            {
                m_ContrIDToReqIDRTMinSymbols = new Dictionary<uint, uint>();
            }
            if (m_ReqIDToContrIDRTMinSymbols == null)
            {
                m_ReqIDToContrIDRTMinSymbols = new Dictionary<uint, uint>();
            }
            if (m_CompoundOrderRequests == null)
            {
                m_CompoundOrderRequests = new Dictionary<uint, string>();
            }
            if (m_CompoundOrders == null)
            {
                m_CompoundOrders = new Dictionary<string, List<long>>();
            }
            if (m_OCOOrders == null)
            {
                m_OCOOrders = new Dictionary<long, List<long>>();
            }
            if (m_ChainIdToClientId == null)
            {
                m_ChainIdToClientId = new Dictionary<string, long>();
            }

            if (LastPosValues == null)
            {
                LastPosValues = new Hashtable();
            }

            if (PosUpdates == null)
            {
                PosUpdates = new List<TORLAFENAvgPositionChangedEvent>();
            }

            if (exch_map == null)
            {
              exch_map = new Dictionary<string, string>();
            }

            // Reset on every call, not only on first use, to a value equal to DateTime.MinValue.
            dtNewPosAccTime = new DateTime(1, 1, 1);


            if (m_Events == null)
            {
                m_Events = new System.Windows.Forms.Control();
                m_Events.CreateControl();
            }


            CreateRTArr(UPDATE_TICK_COUNT, ref m_RTData);
            // Created disabled with a 50 ms interval. Connect attaches OnTimedEvent and enables
            // it.
            if (m_RTTimer == null)
            {
                m_RTTimer = new System.Windows.Forms.Timer();
                m_RTTimer.Interval = 50;
                SubscribeEvents();
            }

            // Makes relative paths resolve against the executable's folder. This changes the
            // working directory for the whole process.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));


            return true;
        }

        /// <summary>
        /// Writes one line with the client, server and chain order ids plus the current status,
        /// subject to Log's level filter.
        /// </summary>
        private void LogOrderEvent(OrderStatus o, string EventName, string sAddInfo)
        {
            Log(EventName + ": cl_order_id= " + o.order.cl_order_id + " order_id= " + o.order_id + " chain_id= " + o.chain_order_id + " CurState= " + o.status.ToString() + " " + o + ". " + sAddInfo);
        }

        private void Log(string msg)
        {
          if (!IsNeedLogOnlyLogonEvents())
          {
            LogMsg(msg);
          }
        }

        /// <summary>
        /// Writes the UTC time, its milliseconds and the message as one line. When no log is open,
        /// it appends to a freshly named file and closes it after writing, so each such call opens
        /// and closes a file. m_LogFileName is overwritten with that name even if the open fails,
        /// and every exception is swallowed.
        /// </summary>
        private void LogMsg(string msg)
        {
            try
            {
                bool needclose = false;
                if (m_LogFile == null)
                {
                    m_LogFileName = GetLogFileName("cqgserver", 0);
                    try
                    {
                        m_LogFile = new StreamWriter(m_LogFileName, true);
                        m_LogFile.AutoFlush = true;
                        needclose = true;
                    }
                    catch (Exception e)
                    {
                    }
                }
                DateTime dt = DateTime.UtcNow;
                if (m_LogFile != null)
                {
                    m_LogFile.WriteLine("{0}.{1:D3}: {2}", dt, dt.Millisecond, msg);
                }
                if (needclose)
                {
                    m_LogFile.Close();
                    m_LogFile = null;
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Creates the whole directory chain if it is missing and returns the path unchanged, so it
        /// can be used inline.
        /// </summary>
        private static String EnsurePathExists(String s)
        {
            Directory.CreateDirectory(s);
            return s;
        }

        /// <summary>
        /// Builds base\company\product\version\Logs\Name\Name_MMddyyyy_HH_mm_ss.log from the
        /// executable's version info and creates the folder. The timestamp is UTC with one-second
        /// resolution, so two calls in the same second return the same name.
        /// </summary>
        private string GetLogFileName(string Name, int i)
        {
            string appPath = null;
            RegistryKey softwareKey, userKey3;
            try
            {
                softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
                userKey3 = softwareKey.OpenSubKey("IxteTo\\BugSlayer");
                appPath = (string)userKey3.GetValue("BugSlayer\\Log Directory");

            }
            catch (Exception e)
            {
            }

            // The base folder is the registry-configured log directory when present and non-empty.
            // Otherwise it is the local application-data folder.
            string defaultPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (appPath == null)
            {
                appPath = defaultPath;
            }
            else if (appPath.Length == 0)
            {
                appPath = defaultPath;
            }
            // A trailing backslash is removed so joining does not double it, e.g. "D:\Logs\"
            // becomes "D:\Logs".
            appPath = appPath.TrimEnd('\\');

            string LogPath = appPath + "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName
                + "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion + "\\Logs\\" + Name;

            EnsurePathExists(LogPath);
            String sDate;
            sDate = DateTime.UtcNow.ToString("MMddyyyy_HH_mm_ss");
            String LogFileName;
            LogFileName = LogPath + "\\" + Name + "_" + sDate + ".log";
            return LogFileName;
        }

        /// <summary>
        /// Runs only when no login has completed and a log name is known, and only in that log's
        /// folder. Per-file errors are ignored. A missing folder makes GetFiles throw to the
        /// caller, and Disconnect catches that.
        /// </summary>
        private void DeleteLogFiles()
        {
            if (!m_first_loggedin && m_LogFileName != null && m_LogFileName.Length > 0)
            {
                string path = Path.GetDirectoryName(m_LogFileName);
                DirectoryInfo info = new DirectoryInfo(path);
                foreach (FileInfo f in info.GetFiles())
                {
                    try
                    {
                        // A file is deleted when its name contains "_Trace", it is under 4096
                        // bytes, and it was last written over 40 s ago. For example, a 3000-byte
                        // trace file written a minute ago is deleted, but one written 30 s ago is
                        // kept.
                        if (-1 != f.Name.IndexOf("_Trace") && f.Length < 4096)
                        {
                            if (f.LastWriteTimeUtc.AddSeconds(40) < DateTime.UtcNow)
                              File.Delete(f.FullName);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the contract's symbol id in m_SymbolToID. An unknown symbol gets a no-data
        /// reply and the method returns -1. Bar types become a time-bar request and the rest a
        /// time-and-sales request. Either way, a stored request for the same contract and type is
        /// first sent as DROP with its own range and removed from HistReqIDs. The new request id is
        /// stored and returned.
        /// </summary>
        public int RequestHistory(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            int ret = -1;
            EBarUnit ebar_unit = EBarUnit.UnkBarUnit;
            string mc_name = GetMCContrName(HistoryRequestParams.m_Contract);
            Log("RequestHistory ID= " + HistoryRequestParams.m_ID + " Type= " + HistoryRequestParams.m_Type + " Start= " + HistoryRequestParams.m_StartTime + " Finish= " + HistoryRequestParams.m_FinishTime + " ContFut= " + HistoryRequestParams.m_ContFut
                    + " mc_name= " + mc_name);
            if (m_SymbolToID.ContainsKey(mc_name))
            {
                uint contr_id = m_SymbolToID[mc_name];
                bool IsMostActiveFutures = m_MostActiveFutSymbolToID.ContainsKey(mc_name);
                Log("RequestHistory ID= " + HistoryRequestParams.m_ID + " CONTR= " + HistoryRequestParams.m_Contract + " CONTR_ID= " + contr_id + " IsMostActiveFutures= " + IsMostActiveFutures);
                if (GetBarUnit(HistoryRequestParams, out ebar_unit))
                {
                    TimeBarParameters timeBarParams = new TimeBarParameters();

                    timeBarParams.bar_unit = (uint)ebar_unit;
                    // Day history sends units_number 0, and every other bar type sends 1.
                    timeBarParams.units_number = (uint)((TORLAFENHistoryType.DayHistory == HistoryRequestParams.m_Type) ? 0 : 1);
                    timeBarParams.contract_id = contr_id;
                    Log("RequestHistory CONTR_ID= " + timeBarParams.contract_id);
                    if (HistoryRequestParams.m_ContFut)
                    {
                        // Continuation (equalize off, type 1) is set only for continuous-futures
                        // requests on a symbol listed as most-active. Other continuous requests
                        // get no continuation parameters.
                        if (IsMostActiveFutures)
                        {
                            ContinuationParameters continuationParameters = new ContinuationParameters();
                            continuationParameters.equalize = false;

                            continuationParameters.continuation_type = 1;
                            timeBarParams.continuation_parameters = continuationParameters;
                        }
                    }

                    uint curReqId = 0;
                    if (GetPrevHTReq(HistoryRequestParams, out curReqId))
                    {
                        Log("CancelHistoryBars ID= " + curReqId);
                        TORLAFENHistoryRequestParams PrevHistoryRequestParams = (TORLAFENHistoryRequestParams)HistReqIDs[curReqId];
                        // Times are millisecond offsets from m_BaseTime, which CPSessionStarted
                        // sets. A start 90 s after the base time becomes 90000. The DROP repeats
                        // the previous request's range.
                        timeBarParams.from_utc_time = (long)PrevHistoryRequestParams.m_StartTime.Subtract(m_BaseTime).TotalMilliseconds;
                        timeBarParams.to_utc_time = (long)PrevHistoryRequestParams.m_FinishTime.Subtract(m_BaseTime).TotalMilliseconds;
                        
                        SessionManager.GetManager().RequestTimeBars(timeBarParams, TimeBarRequest.RequestType.DROP, curReqId);
                        HistReqIDs.Remove(curReqId);
                        Log("CancelHistoryBars DROP"); 
                    }

                    timeBarParams.from_utc_time = (long)HistoryRequestParams.m_StartTime.Subtract(m_BaseTime).TotalMilliseconds;
                    timeBarParams.to_utc_time = (long)HistoryRequestParams.m_FinishTime.Subtract(m_BaseTime).TotalMilliseconds;
                    
                    Log("RequestHistoryBars ID= " + HistoryRequestParams.m_ID);
                    // GET passes 0 where DROP passes the existing id. The returned id keys
                    // HistReqIDs so replies can be matched to the request.
                    uint reqId = SessionManager.GetManager().RequestTimeBars(timeBarParams, TimeBarRequest.RequestType.GET, 0);
                    HistReqIDs[reqId] = HistoryRequestParams;
                    Log("RequestHistoryFinish req_id= " + reqId);
                    // Casts the uint id to int, so ids above int.MaxValue would come back
                    // negative.
                    ret = (int)reqId;
                }
                else
                {
                    TimeAndSalesParameters timeAndSalesParams = new TimeAndSalesParameters();

                    // Type value 0 maps to level 1, and every other non-bar type maps to level 3.
                    timeAndSalesParams.level = (uint)((0 == (int)HistoryRequestParams.m_Type) ? 1 : 3);
                    timeAndSalesParams.contract_id = contr_id;
                    uint curReqId = 0;
                    if (GetPrevHTReq(HistoryRequestParams, out curReqId))
                    {
                        Log("CancelHistoryTimeAndSales ID= " + curReqId);
                        TORLAFENHistoryRequestParams PrevHistoryRequestParams = (TORLAFENHistoryRequestParams)HistReqIDs[curReqId];
                        timeAndSalesParams.from_utc_time = (long)PrevHistoryRequestParams.m_StartTime.Subtract(m_BaseTime).TotalMilliseconds;
                        timeAndSalesParams.to_utc_time = (long)PrevHistoryRequestParams.m_FinishTime.Subtract(m_BaseTime).TotalMilliseconds;
                        SessionManager.GetManager().RequestTimeAndSales(timeAndSalesParams, TimeAndSalesRequest.RequestType.DROP, curReqId);
                        HistReqIDs.Remove(curReqId);
                        Log("CancelHistoryBars DROP");
                    }
                    timeAndSalesParams.from_utc_time = (long)HistoryRequestParams.m_StartTime.Subtract(m_BaseTime).TotalMilliseconds;
                    timeAndSalesParams.to_utc_time = (long)HistoryRequestParams.m_FinishTime.Subtract(m_BaseTime).TotalMilliseconds;
                    
                    Log("RequestHistoryTS ID= " + HistoryRequestParams.m_ID);
                    uint reqId = SessionManager.GetManager().RequestTimeAndSales(timeAndSalesParams, TimeAndSalesRequest.RequestType.GET, 0);
                    HistReqIDs[reqId] = HistoryRequestParams;
                    Log("RequestHistoryTS req_id= " + reqId);
                    ret = (int)reqId;
                }
            }
            else
            {
                Log("RequestHistory Symbol= " + mc_name + " NO_SYMBOL");
                SendNoHTData(HistoryRequestParams);
            }

            return ret;
        }

        /// <summary>
        /// Scans HistReqIDs linearly for an entry with the same contract and type. It returns the
        /// first matching key and true; with no match, reqID is 0 and it returns false.
        /// RequestHistory removes the match before storing the new request.
        /// </summary>
        private bool GetPrevHTReq(TORLAFENHistoryRequestParams HistoryRequestParams, out uint reqID)
        {
            foreach (uint key in HistReqIDs.Keys)
            {
                TORLAFENHistoryRequestParams PrevHistoryRequestParams = (TORLAFENHistoryRequestParams)HistReqIDs[key];
                if (HistoryRequestParams.m_Contract == PrevHistoryRequestParams.m_Contract && HistoryRequestParams.m_Type == PrevHistoryRequestParams.m_Type)
                {
                    reqID = key;
                    return true;
                }
            }
            reqID = 0;
            return false;
        }
    }
}
