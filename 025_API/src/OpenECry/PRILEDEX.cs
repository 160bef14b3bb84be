using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using GF.Api;
using GF.Api.Impl;
using GF.Api.Logging;
using GF.Api.Utils;
using GF.Api.Users;
using GF.Api.Accounts;
using GF.Api.Positions;
using GF.Api.Currencies;
using GF.Api.Values.Users;
using GF.Api.Values.Orders;
using GF.Api.Values.Subscriptions;
using GF.Api.Orders;
using GF.Api.Orders.Commands;
using GF.Api.Orders.Executions;
using GF.Api.Orders.States;
using GF.Api.Orders.Versions;
using GF.Api.Orders.Drafts;
using GF.Api.Subscriptions;
using GF.Api.Subscriptions.Ticks;
using GF.Api.Subscriptions.Bars;
using GF.Api.Subscriptions.Doms;
using GF.Api.Contracts;
using GF.Api.Contracts.Lookup.Request;
using GF.Api.Contracts.Lookup;
using GF.Api.Values.Contracts;
using GF.Api.Values.Contracts.Lookup;
using GF.Api.Contracts.Criteria;
using GF.Api.Threading;
using GF.Api.Connection;
using GF.Api.Subscriptions.Prices;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using GF.Api.Contracts.Lookup.Expression;
using GF.Api.Messaging.Notifications;

namespace PRILEDEX
{
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.None),
    ComSourceInterfaces(typeof(ITS_APIEvents)),
    Guid("BD2B290D-F2DB-4274-A24C-85E3F9B323C2")]
    public sealed partial class PRILEDEXClass : ITS_APIInterface
    {
        #region Local classes & structures
        /// <summary>
        /// Maps an account spec to the currency name recorded the first time GetAccountAttrs saw
        /// that account. OnPositionChanged reads it when a position's contract currency comes back
        /// empty. The field is static, so every instance in the process shares it.
        /// </summary>
        static Dictionary<string, string> AccountCurrencyList;
        /// <summary>
        /// Set only when the caller's RequestAccountList succeeds and cleared by Disconnect. While
        /// it is false, CheckNeedReplay spends ReplayTimeout timer ticks waiting before it replays
        /// positions and orders.
        /// </summary>
        bool bAccountListRequested;

        /// <summary>
        /// Per-order bookkeeping stored as the value in IntOrderIDList. It is a class, so the
        /// instance fetched from the dictionary is changed in place by UpdateCompleteTime,
        /// SetCompleteTime and SendCompleteStatus, with no need to store it back.
        /// </summary>
        public class CIntOrderInfo
        {
            /// <summary>
            /// Marshalled as a 4-byte integer. It holds the caller-side id that every outgoing
            /// order event reports as m_IntOrderID.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int m_IntOrderID;
            /// <summary>
            /// Becomes true once SendCompleteStatus has emitted the final state, or once a fill
            /// event finds the order fully filled. Either way, SendCompleteStatus stops considering
            /// the entry.
            /// </summary>
            public bool m_CompleteStatus;
            /// <summary>
            /// UTC moment at which a final state was first noticed. The default value, with Ticks
            /// equal to 0, means none has been noticed yet. SendCompleteStatus waits a delay
            /// measured from this time before it reports the order as finished.
            /// </summary>
            public DateTime m_CompleteTime;
            public bool m_Cancelled; // for cancel reconciled order

            /// <summary>
            /// Leaves m_CompleteTime at its default of zero ticks, which SetCompleteTime and
            /// UpdateCompleteTime treat as "no completion seen yet".
            /// </summary>
            public CIntOrderInfo(int IntOrderID)
            {
                m_IntOrderID = IntOrderID;
                m_CompleteStatus = false;
                m_Cancelled = false;
            }
        }

        /// <summary>
        /// Describes one realtime subscription, as either an active entry in m_RTSubscriptions or a
        /// pending entry in m_WaitSubscriptions. It is a struct, so a value read from either
        /// dictionary is a copy, and changing its fields does not change the stored entry.
        /// </summary>
        public struct SSubscriptionInfo
        {
            public TORLAFENDataInfo m_SubscrInfo;
            public PriceTrendInfo m_PriceTrendInfo;
            public ISubscription m_ReqObj;
            public int m_ID;

            /// <summary>
            /// Builds a blank record with tick defaults, no request object and m_ID -1. Callers use
            /// it as the ref target that GetSubscrInfoByKey overwrites when the key is found.
            /// </summary>
            public SSubscriptionInfo(string skey)
            {
                m_SubscrInfo.m_bUpdatable = false;
                m_SubscrInfo.m_Contract = "";
                m_SubscrInfo.m_ID = 0;
                m_SubscrInfo.m_Interv = 0;
                m_SubscrInfo.m_Type = TORLAFENHistoryType.TickHistory;
                // Start and end of the range both take the local current time, which is only a
                // placeholder in a blank record.
                m_SubscrInfo.m_StartRange = m_SubscrInfo.m_EndRange = DateTime.Now;
                m_SubscrInfo.m_SubscrType = TORLAFENSubscrType.SubscrType_Tick;
                m_SubscrInfo.m_Field = 0;
                m_ReqObj = null;
                m_PriceTrendInfo = new PriceTrendInfo(0);
                // An m_ID of -1 means no library subscription id has been captured. Unsubscribe
                // skips its id cross-check in that case.
                m_ID = -1;
            }

            /// <summary>
            /// Used for m_WaitSubscriptions entries, which keep only the caller's request until the
            /// contract can be resolved and Subscribe is retried.
            /// </summary>
            public SSubscriptionInfo(TORLAFENDataInfo SubscrInfo)
            {
                m_SubscrInfo = SubscrInfo;
                m_ReqObj = null;
                m_PriceTrendInfo = new PriceTrendInfo(0);
                m_ID = -1;
            }

            /// <summary>
            /// Stores the live library subscription and caches its numeric id in m_ID. Unsubscribe
            /// later compares that id with the stored object's current id.
            /// </summary>
            public SSubscriptionInfo(TORLAFENDataInfo SubscrInfo, ISubscription ReqObj)
            {
                m_SubscrInfo = SubscrInfo;
                m_ReqObj = ReqObj;
                m_PriceTrendInfo = new PriceTrendInfo(0);
                // The subscription's ID is read through the ID<SubscriptionID> view to get its
                // integer Value. Without a request object the id stays -1.
                m_ID = null != m_ReqObj ? ((ID<SubscriptionID>)m_ReqObj.ID).Value : -1;
            }

            /// <summary>
            /// Returns true only for tick, status or minute records that hold a request object. DOM
            /// records return false, so CancelRTSubscriptions never unsubscribes them itself.
            /// </summary>
            public bool IsSubscriptionReq()
            {
                if (null == m_ReqObj)
                {
                    return false;
                }
                if (TORLAFENSubscrType.SubscrType_Tick == m_SubscrInfo.m_SubscrType ||
                    TORLAFENSubscrType.SubscrType_Status == m_SubscrInfo.m_SubscrType ||
                    TORLAFENSubscrType.SubscrType_Minute == m_SubscrInfo.m_SubscrType)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Return codes for every public method: 1 for success, 0 for failure. Some paths return a
        /// literal 0, which equals RES_FAIL.
        /// </summary>
        const int RES_OK = 1;
        const int RES_FAIL = 0;
        /// <summary>
        /// Two fixed application identifiers. GetServerUUID picks one of them for the connection
        /// context built in Connect.
        /// </summary>
        const string UUID_SERVER_API = "6e3be9da-04d3-4b5a-8958-1769e7f1d8fb";
        const string UUID_SERVER_API_NET = "ef22c066-3698-4759-a1ca-05809e582a34";

        const string LIMITS_MAX_BARS = "MaxBars";
        const string LIMITS_MAX_TICKS = "MaxTicks";
        const string LIMITS_MAX_QUOTES_SUBSCRS = "Quotes";
        const string LIMITS_MAX_DOMS_SUBSCRS = "DOMs";

        #endregion

        #region Fields

        /// <summary>
        /// Filled by Initialize. Connect reads the server, port, login and password from it.
        /// SetConvertOptions rewrites the two stop-conversion flags that ConvertOrderParams reads
        /// on every order.
        /// </summary>
        TORLAFENConnectParams ConnParams;

        /// <summary>
        /// The GF API client. CheckCreated creates it on first use. It is set back to null when
        /// Connect throws and in UnInitialize, and most methods check for null before using it.
        /// </summary>
        IGFClient torlafenClient1;
        /// <summary>
        /// Drives the client. It is started in CheckCreated when the client is created and stopped
        /// in UnInitialize, so UnInitialize expects CheckCreated to have run first.
        /// </summary>
        GFClientRunner runner;
        /// <summary>
        /// True while this instance created the client or started a connect. Disconnect calls the
        /// aggregate Disconnect only when it is true, and IsRemoteHostingEnabled reports the
        /// opposite of it.
        /// </summary>
        bool bFirstClient;
        /// <summary>
        /// Set at the end of OnLoginComplete and cleared by OnNeedReconnect. OnLoginCompleted
        /// checks it so that session setup runs once per login, whichever event arrives first.
        /// </summary>
        bool bLoginCompleted;
        /// <summary>
        /// True from the start of a connect attempt until the login succeeds or fails, or a
        /// reconnect is needed. Connect returns early while it is set, and IsConnectionClosed
        /// reports "not closed".
        /// </summary>
        bool bConnecting;
        /// <summary>
        /// Static flag set the first time a lower-UUID login failure triggers OnNeedReconnect.
        /// Later failures of the same kind are then ignored. Only ResetConnStatus clears it.
        /// </summary>
        static bool bConnError;
        /// <summary>
        /// Hidden control whose Invoke runs marshaled callbacks on the thread that created its
        /// handle in CheckCreated. Invoke blocks the calling library thread until the handler
        /// returns.
        /// </summary>
        Control m_Events;
        /// <summary>
        /// Maps a history subscription id to the caller's request. OnBarsHistory moves a tick
        /// request from its seed subscription id to the id of the follow-up tick subscription.
        /// </summary>
        static Dictionary<SubscriptionID, TORLAFENHistoryRequestParams> HistReqIDs;
        /// <summary>
        /// Running price-trend state for each tick-history subscription. OnBarsHistory seeds it,
        /// and OnTicksReceived reads it and stores it back.
        /// </summary>
        static Dictionary<SubscriptionID, PriceTrendInfo> HistTrendInfos;
        private StreamWriter m_LogFile;
        private StreamWriter m_GFLogFile;

        /// <summary>
        /// Sentinels: -1 means no chosen order, no chosen index in PlaceOrderColl, or no broker id
        /// on synthetic order events.
        /// </summary>
        const int INVALID_ORDER_ID = -1;
        const int INVALID_INDEX_ID = -1;
        const int INVALID_REQUEST_ID = -1;
        /// <summary>
        /// Maps the library's IOrder object to the caller's bookkeeping. The key is the object
        /// itself, so when the library hands out a different object for the same order id,
        /// CheckOrderObj or UpdateOrderObjs must move the entry to the new object.
        /// </summary>
        static Dictionary<IOrder, CIntOrderInfo> IntOrderIDList;
        /// <summary>
        /// Reverse map from the caller's integer order id to the current IOrder. PlaceOrder and
        /// CancelOrder look orders up here first. Entries are removed together with their
        /// IntOrderIDList partners.
        /// </summary>
        static Dictionary<int, IOrder> IntOrderList;
        bool bNeedReplayOrders;
        /// <summary>
        /// Newest order-state timestamp processed so far. UpdateOrderStates only looks at states at
        /// or after it, and UpdateLastOrderStateTime moves it forward.
        /// </summary>
        static DateTime m_LastOrderStateTime;
        /// <summary>
        /// Time of the last periodic order-state scan. A zero value disables
        /// CheckUpdateOrderStates. OnLoginComplete sets it 60 seconds ahead.
        /// </summary>
        static DateTime m_LastUpdateOrderStates;
        /// <summary>
        /// Number of timer ticks CheckNeedReplay waits when the caller has not requested the
        /// account list: 5 ticks at 50 ms, so about 250 ms.
        /// </summary>
        const int REPLAY_TIMEOUT = 5;

        /// <summary>
        /// Contracts queued by RequestPositionInfo, keyed by the caller's contract string. UpdateMP
        /// answers every queued contract on the next timer tick after login and then empties the
        /// queue.
        /// </summary>
        Dictionary<string, IContract> MPReqs;
        bool bNeedReplayPnL;

        /// <summary>
        /// Countdown in timer ticks, set to REPLAY_TIMEOUT by StartReplay and decremented by
        /// CheckNeedReplay.
        /// </summary>
        long ReplayTimeout;

        /// <summary>
        /// Zero marks a missing price. IsVaildAllPrices rejects any price at or below it, and order
        /// events use it for absent prices.
        /// </summary>
        const Double INVALID_PRICE = 0;
        const Double NO_PRICE = -1;
        /// <summary>
        /// Initial capacity of the realtime buffer, and the amount ExpRTArr adds each time the
        /// buffer fills.
        /// </summary>
        const long UPDATE_TICK_COUNT = 1000;
        /// <summary>
        /// Last status-type snapshot per contract, guarded by rt_state_lock. ConvertOrderParams and
        /// PlaceOrderColl read it for ask, bid and last, and SendCurrentPrices replays it.
        /// </summary>
        Dictionary<string, OECRTData> CurPrices;
        /// <summary>
        /// rt_lock guards m_RTData and m_CurRTIndex. rt_state_lock guards CurPrices and
        /// SubscrRTContr. SendCurrentPrices takes rt_lock and then rt_state_lock, so any code
        /// holding both must keep that order.
        /// </summary>
        object rt_lock = new object();
        object rt_state_lock = new object();
        /// <summary>
        /// Previous DOM-time snapshot per contract. OnDOMChanged compares total volume with it to
        /// decide whether the last trade size is new.
        /// </summary>
        Dictionary<string, OECRTData> CurDOMPrices;
        /// <summary>
        /// Contracts for which realtime tick data has arrived. While a contract is missing here,
        /// each price update is sent a second time as SubscrType_TickFromStatus.
        /// </summary>
        Dictionary<string, string> SubscrRTContr;
        /// <summary>
        /// Parallel arrays that buffer realtime records until the timer flushes them. m_CurRTIndex
        /// is the number of slots filled, and AddRTTick keeps it below the array length.
        /// </summary>
        OECRTDataArr m_RTData;
        Int32 m_CurRTIndex;
        System.Windows.Forms.Timer m_RTTimer;
        /// <summary>
        /// Active realtime subscriptions keyed by GetSubscrKey, as contract, type and interval
        /// joined by tabs.
        /// </summary>
        public Dictionary<string, SSubscriptionInfo> m_RTSubscriptions;
        /// <summary>
        /// Requests whose contract could not yet be resolved. OnRecvContract retries them when that
        /// contract first arrives.
        /// </summary>
        public Dictionary<string, SSubscriptionInfo> m_WaitSubscriptions;

        /// <summary>
        /// Wildcard symbol. RequestContractList sends it as empty search text, and
        /// UpdateContractData only acts on it.
        /// </summary>
        const string SYMLIST_ALL = "*";
        /// <summary>
        /// Expiration dates in later years are clamped to 31 December of this year by GetContrData.
        /// </summary>
        const int MAX_YEAR = 2078;
        /// <summary>
        /// Resolved contracts keyed by symbol, shared statically. GetContractByString checks it
        /// first, and IsContractReady treats a symbol found here as ready.
        /// </summary>
        static Dictionary<String, TORLAFENContractData> contractList;
        /// <summary>
        /// Symbols with a lookup in flight. They block duplicate requests from IsContractReady
        /// until OnSymbolLookupEvent removes them or OnNeedReconnect clears the set.
        /// </summary>
        static Dictionary<string, string> torlafenLookupContractList;
        /// <summary>
        /// Symbols whose base lookup matched nothing. Later readiness and list requests for them
        /// fail at once with a negative status.
        /// </summary>
        static Dictionary<string, TORLAFENContractData> NullContractList;

        /// <summary>
        /// Pending symbol lookups by request id, holding the caller's requested symbol and type for
        /// OnSymbolLookupEvent.
        /// </summary>
        Dictionary<SymbolLookupRequestID, TORLAFENContractData> slRequests;
        bool bOptListRequested;
        /// <summary>
        /// The timer does nothing except call RequestContrInfo until this flag is set. Only after
        /// that does it run replay, position, price and completion work.
        /// </summary>
        bool ContrInfoRequested;

        /// <summary>
        /// Static re-entrancy guard for OnTimedEvent. A tick that fires while a previous one is
        /// still running, for example through a nested message loop, is skipped.
        /// </summary>
        static bool bInTimer = false;

        #endregion

        #region Connect Interface

        /// <summary>
        /// Only resets flags. Dictionaries, log files, timer and client are created later by
        /// CheckCreated on the first Connect.
        /// </summary>
        public PRILEDEXClass()
        {
            ResetConnStatus();
        }

        /// <summary>
        /// Keeps the parameters and replaces one domain substring in the server name with another
        /// before Connect uses it. Nothing else is validated.
        /// </summary>
        public int Initialize(TORLAFENConnectParams ConnectParams)
        {
            ConnParams = ConnectParams;
            ConnParams.m_Server = ConnParams.m_Server.Replace("openecry.com", "gainfutures.com");
            return RES_OK;
        }

        /// <summary>
        /// Stops the runner, drops the client and forces a full garbage collection with finalizers.
        /// runner exists only after CheckCreated has run.
        /// </summary>
        public int UnInitialize()
        {
            runner.Stop();
            torlafenClient1 = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return RES_OK;
        }

        /// <summary>
        /// Prepares shared state and handlers, then starts a login. The return value only says the
        /// attempt was issued. The login outcome arrives later through the LoginCompleted or
        /// LoginFailed handlers.
        /// </summary>
        public int Connect()
        {
            int Res = 0;
            // CheckCreated returns false when the client could not be created. Connect then fails
            // with 0.
            if (!CheckCreated())
            {
                return 0;
            }
            // A connect already in progress counts as success, and no second login is started.
            if (bConnecting)
            {
                return RES_OK;
            }

            if (null != m_RTTimer)
            {
                // Removing the handler before adding it leaves exactly one timer handler however
                // many times Connect runs.
                m_RTTimer.Tick -= new EventHandler(OnTimedEvent);
                m_RTTimer.Tick += new EventHandler(OnTimedEvent);
                m_RTTimer.Enabled = true;
            }

            // Detaching every handler before SubscribeAllEvents keeps a repeated Connect from
            // attaching each handler twice and receiving every event twice.
            UnSubscribeEventsBeforeDisconnect();
            UnSubscribeEventsAfterDisconnect();
            SubscribeAllEvents();

            try
            {
                // When the aggregate connection is already open, nothing is sent and the result is
                // still RES_OK.
                if (RES_OK != IsConnected())
                {
                    bConnecting = true;
                    bFirstClient = true;
                    Log("Params : server= " + ConnParams.m_Server + " Port= " + ConnParams.m_numPort + " Login= " + ConnParams.m_Login +
                        " NativeStopPrice= " + ConnParams.m_bNativeStopPrice.ToString() + " ConvertSTLToLMT= " + ConnParams.m_bConvertSTLToLMT.ToString());
                    Log("->>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> CONNECT START");

                    // Force-login is requested, and the application UUID comes from GetServerUUID,
                    // which is chosen by host product name and login.
                    torlafenClient1.Connection.Aggregate.Connect(new ConnectionContextBuilder().WithUserName(ConnParams.m_Login)
                        .WithPassword(ConnParams.m_Password).WithPort(ConnParams.m_numPort).WithHost(ConnParams.m_Server)
                        .WithUUID(GetServerUUID()).WithForceLogin(true).Build());

                    Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> CONNECT FINISH");
                }
                Res = RES_OK;
            }
            catch (System.Exception e)
            {
                SendError("Connect failed: " + e.Message);
                Log("=============== CONNECT ERR: " + e.Message);
                // The client is dropped after a failed connect, so the next CheckCreated creates
                // and starts a new client and runner.
                torlafenClient1 = null;
            }
            return Res;
        }

        /// <summary>
        /// Stops the timer first so no flush or replay runs during teardown. It then cancels
        /// realtime subscriptions, detaches data handlers, disconnects, and finally detaches
        /// connection handlers.
        /// </summary>
        public int Disconnect()
        {
            bConnecting = false;
            bAccountListRequested = false;
            if (null != m_RTTimer)
            {
                m_RTTimer.Enabled = false;
                m_RTTimer.Tick -= new EventHandler(OnTimedEvent);
            }
            if (null == torlafenClient1)
            {
                // With no client there is nothing to tear down, and 0 is returned.
                return 0;
            }
            Log("Disconnect Start");
            CancelRTSubscriptions();
            // A short pause after cancelling subscriptions, before the data handlers are detached.
            System.Threading.Thread.Sleep(100);
            UnSubscribeEventsBeforeDisconnect();

            // Only an instance that created or started the connection calls the aggregate
            // Disconnect. A disconnect error is reported through OnError and teardown continues.
            if (bFirstClient)
            {
                try
                {
                    torlafenClient1.Connection.Aggregate.Disconnect();
                }
                catch (System.Exception e)
                {
                    SendError("Disconnect failed: " + e.Message);
                }

                // Waits a second after disconnecting before the login, disconnect and error
                // handlers are removed.
                System.Threading.Thread.Sleep(1000);
                bFirstClient = false;
            }

            UnSubscribeEventsAfterDisconnect();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Log("Disconnect Finish");
            return RES_OK;
        }

        /// <summary>
        /// Session setup after login. It raises OnConnected first, then logs client limits,
        /// publishes accounts, arms the timer, re-links tracked orders, scans order states and
        /// marks the login complete. The replay is only requested here and runs on a later timer
        /// tick.
        /// </summary>
        void OnLoginComplete()
        {
            try
            {
                if (null != OnConnected)
                {
                    OnConnected();
                }
                Log(">>>>>>>>>>>>>>> OnLoginComplete Start");

                LogLimits();
                UpdateAccountList(true);
                RequestContrInfo();
                UpdateOrderObjs();
                // Setting the last-scan time 60 s ahead delays CheckUpdateOrderStates, whose 30 s
                // test is then first true about 90 s after login, since now+60+30 < now only then.
                m_LastUpdateOrderStates = DateTime.UtcNow;
                m_LastUpdateOrderStates = m_LastUpdateOrderStates.AddSeconds(60);
                UpdateOrderStates();
                bLoginCompleted = true;

                // Only sets flags. CheckNeedReplay performs the replay from the timer after its
                // optional wait.
                StartReplay(TORLAFENReplayType.ReplayType_All);

                Log(">>>>>>>>>>>>>>> OnLoginComplete Finish");
            }
            catch (Exception ex)
            {
                Log("OnLoginComplete", ex);
            }
        }

        /// <summary>
        /// Library callback. It re-runs the handler on the hidden control's thread through a
        /// blocking Invoke. Every torlafenClient1_On* wrapper that calls m_Events.Invoke follows
        /// this pattern.
        /// </summary>
        private void torlafenClient1_OnLoginComplete(IGFClient client, LoginCompleteEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnLoginComplete(client, eventArgs)));
        }

        void _torlafenClient1_OnLoginComplete(IGFClient client, LoginCompleteEventArgs eventArgs)
        {
            Log(">>>>>>>>>>>>>>> OnLoginComplete");
            OnLoginCompleted();
        }

        /// <summary>
        /// Guarded entry to session setup. Balance and position events also call it, so whichever
        /// of them arrives first after login runs OnLoginComplete once.
        /// </summary>
        void OnLoginCompleted()
        {
            if (!bLoginCompleted)
            {
                OnLoginComplete();
                // bConnecting is cleared only after setup, so Connect keeps returning early while
                // setup is running.
                bConnecting = false;
            }
        }

        private void torlafenClient1_OnLoginFailed(IGFClient client, LoginFailedEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnLoginFailed(client, eventArgs)));
        }

        /// <summary>
        /// Maps a login failure reason to caller notifications. Any exception in here is swallowed.
        /// </summary>
        private void _torlafenClient1_OnLoginFailed(IGFClient client, LoginFailedEventArgs eventArgs)
        {
            try
            {
                Log(">>>>>>>>>>>>>>> OnLoginFailed bConnError= " + bConnError.ToString() +
                    " FailReason= " + eventArgs.FailReason);
                bConnecting = false;
                switch (eventArgs.FailReason)
                {
                    // These reasons are reported to the caller as a failed connect, carrying the
                    // reason name.
                    case FailReason.BadCreditionals:
                    case FailReason.SystemFailure:
                    case FailReason.Timeout:
                    case FailReason.UserBlocked:
                    case FailReason.UserAlreadyLoggedIn:
                        if (null != OnConnectFailed)
                        {
                            OnConnectFailed(eventArgs.FailReason.ToString());
                        }
                        break;
                    // A session held under a higher UUID is still set up with OnLoginComplete,
                    // called directly without the bLoginCompleted guard, and the reason is also
                    // reported as a failed connect.
                    case FailReason.UserAlreadyLoggedInWithHigherUuid:
                        OnLoginComplete();
                        if (null != OnConnectFailed)
                        {
                            OnConnectFailed(eventArgs.FailReason.ToString());
                        }
                        break;
                    // A session under a lower UUID triggers OnNeedReconnect as an unexpected
                    // disconnect, but only the first time in the process, because bConnError is
                    // static and stays set.
                    case FailReason.UserAlreadyLoggedInWithLowerUuid:
                        if (!bConnError)
                        {
                            bConnError = true;
                            OnNeedReconnect(true);
                        }
                        break;
                    // These reasons are logged only, and no caller event is raised.
                    case FailReason.UnknownProtocolError:
                    case FailReason.ILLEGAL_CREDENTIALS:
                    case FailReason.UNASSIGN_ACCOUNT:
                    case FailReason.INVALID_PROTOCOL:
                        break;
                    // Any reason not listed above is reported as a failed connect.
                    default:
                        if (null != OnConnectFailed)
                        {
                            OnConnectFailed(eventArgs.FailReason.ToString());
                        }
                        break;
                }
                Log(">>>>>>>>>>>>>>> OnLoginFailed: " + eventArgs.FailReason);
            }
            catch (Exception)
            {
            }
        }

        private void torlafenClient1_OnDisconnected(IGFClient client, DisconnectedEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnDisconnected(client, eventArgs)));
        }

        /// <summary>
        /// Only RemoteHostClosed counts as unexpected. Every disconnect, including those created by
        /// OnUnkError, resets session flags through OnNeedReconnect.
        /// </summary>
        private void _torlafenClient1_OnDisconnected(IGFClient client, DisconnectedEventArgs eventArgs)
        {
            Log(">>>>>>>>>>>>>>> OnDisconnected Reason: " + eventArgs.Reason);
            bool bUnexpected = DisconnectionReason.RemoteHostClosed == eventArgs.Reason;
            OnNeedReconnect(bUnexpected);
            Log(">>>>>>>>>>>>>>> OnDisconnected: Unexpected= " + bUnexpected.ToString());
        }

        private void torlafenClient1_OnError(IGFClient client, GF.Api.Utils.ErrorEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnError(client, eventArgs)));
        }

        /// <summary>
        /// Every error is logged. Only messages containing "SUBSCRIPTION LIMIT", compared after
        /// upper-casing so case does not matter, are forwarded to the caller through OnError.
        /// </summary>
        private void _torlafenClient1_OnError(IGFClient client, GF.Api.Utils.ErrorEventArgs eventArgs)
        {
            Log(">>>>>>>>>>>>>>> OnError");
            if (null != eventArgs.Exception)
            {
                String sUMsg = eventArgs.Exception.Message.ToUpper();
                if (sUMsg.Contains("SUBSCRIPTION LIMIT"))
                {
                    SendError(eventArgs.Exception.Message);
                }
                Log(">>>>>>>>>>>>>>> OnError sUMsg= " + sUMsg);
            }
        }

        private void torlafenClient1_OnUserMessage(IGFClient client, NotificationMessageEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnUserMessage(client, eventArgs)));
        }

        /// <summary>
        /// Logs the notification text, or a bare marker when no message object is attached.
        /// </summary>
        private void _torlafenClient1_OnUserMessage(IGFClient client, NotificationMessageEventArgs eventArgs)
        {
            if (null != eventArgs.NotificationMessage)
            {
                Log("->>>>>>>>>>>>>>> OnUserMessage " + eventArgs.NotificationMessage.Message);
            }
            else
            {
                Log("=>>>>>>>>>>>>>>> OnUserMessage ");
            }
        }

        private void torlafenClient1_OnUserStatusChanged(IGFClient client, UserStatusChangedEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnUserStatusChanged(client, eventArgs)));
        }

        private void _torlafenClient1_OnUserStatusChanged(IGFClient client, UserStatusChangedEventArgs eventArgs)
        {
            Log(">>>>>>>>>>>>>>> OnUserStatusChanged");
        }

        /// <summary>
        /// Not marshaled. It writes library log lines straight to the GF log from whatever thread
        /// raised them. A thread without a name is labelled by its hash code, and failures are
        /// ignored.
        /// </summary>
        private void torlafenClient1_OnNewLogMessage(IGFClient client, NewLogMessageEventArgs e)
        {
            try
            {
                String currentThreadName = Thread.CurrentThread.Name;
                if (String.IsNullOrEmpty(currentThreadName))
                {
                    currentThreadName = "System #" + Thread.CurrentThread.GetHashCode();
                }
                DateTime dt = DateTime.Now;
                GFLog(String.Format("{0}: ({1}) {2}: {3}", dt, currentThreadName, e.Category, e.Message));
            }
            catch (Exception)
            {
            }
        }

        private void torlafenClient1_OnErrorOccurred(IGFClient client, GF.Api.Utils.ErrorEventArgs e)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnErrorOccurred(client, e)));
        }

        /// <summary>
        /// Second ErrorOccurred handler. It copies the exception message into the GF log, while
        /// torlafenClient1_OnError handles caller notification.
        /// </summary>
        private void _torlafenClient1_OnErrorOccurred(IGFClient client, GF.Api.Utils.ErrorEventArgs e)
        {
            Log(">>>>>>>>>>>>>>> OnErrorOccurred");
            if (null != e.Exception)
            {
                GFLog("GF_ERROR: " + e.Exception.Message);
                Log(">>>>>>>>>>>>>>> OnErrorOccurred sUMsg= " + e.Exception.Message);
            }
        }



        /// <summary>
        /// Attaches every client handler. The two Unsubscribe methods split them into data
        /// handlers, removed before disconnecting, and connection handlers, removed after.
        /// </summary>
        void SubscribeAllEvents()
        {
            torlafenClient1.Connection.Aggregate.LoginCompleted += torlafenClient1_OnLoginComplete;
            torlafenClient1.Connection.Aggregate.Disconnected += torlafenClient1_OnDisconnected;
            torlafenClient1.Connection.Aggregate.LoginFailed += torlafenClient1_OnLoginFailed;
            // ErrorOccurred gets two handlers, one here and one at the end, so each library error
            // is both checked for caller notification and copied to the GF log.
            torlafenClient1.Logging.ErrorOccurred += torlafenClient1_OnError;

            torlafenClient1.Contracts.Lookup.SymbolLookupReceived += torlafenClient1_OnSymbolLookupEvent;
            torlafenClient1.Contracts.ContractsChanged += torlafenClient1_OnContractsChanged;

            torlafenClient1.Subscriptions.Price.PriceTick += torlafenClient1_OnPriceChanged;
            torlafenClient1.Subscriptions.Price.PriceChanged += torlafenClient1_OnPriceChanged2;
            torlafenClient1.Subscriptions.Ticks.TicksReceived += torlafenClient1_OnTicksReceived;
            torlafenClient1.Subscriptions.Bars.BarsReceived += torlafenClient1_OnBarsReceived;
            torlafenClient1.Subscriptions.Bars.DayBarsReceived += torlafenClient1_OnHistoryReceived;
            torlafenClient1.Subscriptions.Dom.DomChanged += torlafenClient1_OnDOMChanged;

            torlafenClient1.Orders.OrderFilled += torlafenClient1_OnOrderFilled;
            torlafenClient1.Orders.OrderStateChanged += torlafenClient1_OnOrderStateChanged;
            torlafenClient1.Orders.CommandUpdated += torlafenClient1_OnCommandUpdated;

            torlafenClient1.Accounts.AvgPositionChanged += torlafenClient1_OnAvgPositionChanged;
            torlafenClient1.Accounts.BalanceChanged += torlafenClient1_OnBalanceChanged;

            torlafenClient1.Messaging.Notifications.NotificationMessageReceived += torlafenClient1_OnUserMessage;
            torlafenClient1.Users.UserStatusChanged += torlafenClient1_OnUserStatusChanged;

            torlafenClient1.Logging.NewMessageLogged += torlafenClient1_OnNewLogMessage;
            torlafenClient1.Logging.ErrorOccurred += torlafenClient1_OnErrorOccurred;
        }
        /// <summary>
        /// Detaches logging, message, account, order, market-data and contract handlers, so no data
        /// callbacks reach this instance while the connection is being closed.
        /// </summary>
        void UnSubscribeEventsBeforeDisconnect()
        {
            torlafenClient1.Logging.ErrorOccurred -= torlafenClient1_OnErrorOccurred;
            torlafenClient1.Logging.NewMessageLogged -= torlafenClient1_OnNewLogMessage;
            torlafenClient1.Messaging.Notifications.NotificationMessageReceived -= torlafenClient1_OnUserMessage;
            torlafenClient1.Users.UserStatusChanged -= torlafenClient1_OnUserStatusChanged;

            torlafenClient1.Accounts.AvgPositionChanged -= torlafenClient1_OnAvgPositionChanged;
            torlafenClient1.Accounts.BalanceChanged -= torlafenClient1_OnBalanceChanged;

            torlafenClient1.Orders.OrderFilled -= torlafenClient1_OnOrderFilled;
            torlafenClient1.Orders.OrderStateChanged -= torlafenClient1_OnOrderStateChanged;
            torlafenClient1.Orders.CommandUpdated -= torlafenClient1_OnCommandUpdated;

            torlafenClient1.Subscriptions.Dom.DomChanged -= torlafenClient1_OnDOMChanged;

            torlafenClient1.Subscriptions.Price.PriceChanged -= torlafenClient1_OnPriceChanged2;
            torlafenClient1.Subscriptions.Price.PriceTick -= torlafenClient1_OnPriceChanged;
            torlafenClient1.Subscriptions.Ticks.TicksReceived -= torlafenClient1_OnTicksReceived;
            torlafenClient1.Subscriptions.Bars.BarsReceived -= torlafenClient1_OnBarsReceived;
            torlafenClient1.Subscriptions.Bars.DayBarsReceived -= torlafenClient1_OnHistoryReceived;

            torlafenClient1.Contracts.Lookup.SymbolLookupReceived -= torlafenClient1_OnSymbolLookupEvent;
            torlafenClient1.Contracts.ContractsChanged -= torlafenClient1_OnContractsChanged;
        }

        /// <summary>
        /// Detaches the login, disconnect and first error handler. It runs after the aggregate
        /// disconnect, or before resubscribing in Connect.
        /// </summary>
        void UnSubscribeEventsAfterDisconnect()
        {
            torlafenClient1.Connection.Aggregate.LoginCompleted -= torlafenClient1_OnLoginComplete;
            torlafenClient1.Connection.Aggregate.Disconnected -= torlafenClient1_OnDisconnected;
            torlafenClient1.Connection.Aggregate.LoginFailed -= torlafenClient1_OnLoginFailed;
            torlafenClient1.Logging.ErrorOccurred -= torlafenClient1_OnError;
        }

        /// <summary>
        /// Accepts and ignores the period and always succeeds.
        /// </summary>
        public int SetReconnectPeriod(int ReconnectPeriod)
        {
            return RES_OK;
        }

        /// <summary>
        /// Reports RES_FAIL while this instance owns the connection and RES_OK otherwise.
        /// </summary>
        public int IsRemoteHostingEnabled()
        {
            if (bFirstClient)
            {
                return RES_FAIL;
            }
            else
            {
                return RES_OK;
            }
        }

        /// <summary>
        /// Sends a fixed text through OnError. OnNeedReconnect calls it before raising
        /// OnDisconnected.
        /// </summary>
        void OnRemotingClosed()
        {
            if (OnError != null)
            {
                OnError("REMOTING APPLICATION CLOSED");
            }
        }

        /// <summary>
        /// No client counts as closed. A connect in progress counts as open even before the library
        /// reports it. Otherwise the library's IsClosed flag decides.
        /// </summary>
        public int IsConnectionClosed()
        {
            int Res;
            if (torlafenClient1 == null)
            {
                return RES_OK;
            }
            if (bConnecting)
            {
                return RES_FAIL;
            }
            if (!torlafenClient1.Connection.Aggregate.IsClosed)
            {
                Res = RES_FAIL;
            }
            else
            {
                Res = RES_OK;
            }
            return Res;
        }

        /// <summary>
        /// Requires a client, a connection not reported closed, and the library's IsConnected flag.
        /// During a connect attempt the answer therefore depends only on the library flag.
        /// </summary>
        int IsConnected()
        {
            if (torlafenClient1 == null)
            {
                return RES_FAIL;
            }
            if (RES_OK == IsConnectionClosed())
            {
                return RES_FAIL;
            }
            if (!torlafenClient1.Connection.Aggregate.IsConnected)
            {
                return RES_FAIL;
            }
            else
            {
                return RES_OK;
            }
        }
        /// <summary>
        /// Always returns an empty value with success.
        /// </summary>
        public int GetConfigValue(string Name, ref string Value)
        {
            Value = "";
            return RES_OK;
        }

        /// <summary>
        /// Resets session state after a disconnect or refused login: flags, in-flight lookups and
        /// realtime markers. It then raises OnError and OnDisconnected. Contract, order and
        /// subscription maps are kept.
        /// </summary>
        void OnNeedReconnect(bool bUnexpected)
        {
            bConnecting = false;
            bLoginCompleted = false;
            torlafenLookupContractList.Clear();
            lock (rt_state_lock)
            {
                SubscrRTContr.Clear();
            }
            OnRemotingClosed();

            if (OnDisconnected != null)
            {
                OnDisconnected(bUnexpected);
            }
        }

        /// <summary>
        /// Turns a request exception into a synthetic UnknownError disconnect. It goes through the
        /// same marshaled path, so the caller sees an expected disconnect, with the unexpected flag
        /// false.
        /// </summary>
        void OnUnkError(System.Exception ex)
        {
            torlafenClient1_OnDisconnected(torlafenClient1, new DisconnectedEventArgs(DisconnectionReason.UnknownError, ex, ex.Message));
        }

        /// <summary>
        /// Limits library logging to the hosting, infrastructure and application categories. Those
        /// lines reach torlafenClient1_OnNewLogMessage.
        /// </summary>
        void UpdateLoggingConfig()
        {
            if (torlafenClient1 != null)
            {
                LogCategory categories = LogCategory.None;


                categories |= LogCategory.Hosting;
                categories |= LogCategory.Infrastructure;
                categories |= LogCategory.Application;

                torlafenClient1.Logging.SetCategories(categories);
            }
        }

        /// <summary>
        /// Lazily creates everything the session needs and is safe to call again. It returns
        /// whether a client exists afterwards.
        /// </summary>
        bool CheckCreated()
        {
            if (null == m_LogFile)
            {
                // Tries up to six file names, made by adding the digits 0 to 5 after ".log". An
                // attempt whose file cannot be opened is skipped. If every attempt fails the
                // writer stays null and Log silently drops messages.
                for (int i = 0; i < 6; i++)
                {
                    String filename = GetLogFileName("oecserverproxy");
                    try
                    {
                        m_LogFile = new StreamWriter(filename + i.ToString());
                        m_LogFile.AutoFlush = true;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    break;
                }
            }

            if (null == m_GFLogFile)
            {
                for (int i = 0; i < 6; i++)
                {
                    String filename = GetLogFileName("GF_LOG");
                    try
                    {
                        m_GFLogFile = new StreamWriter(filename + i.ToString());
                        m_GFLogFile.AutoFlush = true;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    break;
                }
            }
            // Static maps are created once per process and shared by all instances. Instance maps
            // are created on this instance's first Connect.
            if (null == contractList)
            {
                contractList = new Dictionary<string, TORLAFENContractData>();
            }
            if (null == torlafenLookupContractList)
            {
                torlafenLookupContractList = new Dictionary<string, string>();
            }
            if (null == slRequests)
            {
                slRequests = new Dictionary<SymbolLookupRequestID, TORLAFENContractData>();
            }
            if (null == IntOrderIDList)
            {
                IntOrderIDList = new Dictionary<IOrder, CIntOrderInfo>();
            }
            if (null == IntOrderList)
            {
                IntOrderList = new Dictionary<int, IOrder>();
            }
            if (null == NullContractList)
            {
                NullContractList = new Dictionary<string, TORLAFENContractData>();
            }
            if (null == MPReqs)
            {
                MPReqs = new Dictionary<string, IContract>();
            }
            if (null == CurPrices)
            {
                CurPrices = new Dictionary<string, OECRTData>();
            }
            if (null == CurDOMPrices)
            {
                CurDOMPrices = new Dictionary<string, OECRTData>();
            }
            if (null == SubscrRTContr)
            {
                SubscrRTContr = new Dictionary<string, string>();
            }
            if (null == HistReqIDs)
            {
                HistReqIDs = new Dictionary<SubscriptionID, TORLAFENHistoryRequestParams>();
            }
            if (null == HistTrendInfos)
            {
                HistTrendInfos = new Dictionary<SubscriptionID, PriceTrendInfo>();
            }
            if (null == m_RTSubscriptions)
            {
                m_RTSubscriptions = new Dictionary<string, SSubscriptionInfo>();
            }
            if (null == m_WaitSubscriptions)
            {
                m_WaitSubscriptions = new Dictionary<string, SSubscriptionInfo>();
            }
            if (null == AccountCurrencyList)
            {
                AccountCurrencyList = new Dictionary<string, string>();
            }
            // The control's handle is created here, so Invoke targets the thread that first ran
            // Connect. That thread must keep pumping messages, or marshaled callbacks block.
            if (null == m_Events)
            {
                m_Events = new Control();
                m_Events.CreateControl();
            }

            // The realtime buffer is replaced with a fresh 1000-slot array on every call.
            CreateRTArr(UPDATE_TICK_COUNT);

            if (null == m_RTTimer)
            {
                m_RTTimer = new System.Windows.Forms.Timer();
                // A 50 ms interval sets the rate of buffer flushes, replay checks and delayed
                // final order states.
                m_RTTimer.Interval = 50;
            }
            try
            {
                // The client and runner are created once. Creation exceptions are swallowed, and
                // the method then returns false.
                if (null == torlafenClient1)
                {
                    torlafenClient1 = GFApi.CreateClient();
                    GetServerUUID();
                    UpdateLoggingConfig();
                    bFirstClient = true;
                    runner = new GFClientRunner(torlafenClient1);
                    runner.Start();
                }
            }
            catch (System.Exception) { }

            return null != torlafenClient1;
        }

        void SendError(string msg)
        {
            if (OnError != null)
            {
                OnError(msg);
            }
        }

        void ResetConnStatus()
        {
            torlafenClient1 = null;
            bOptListRequested = false;
            bFirstClient = false;
            m_RTTimer = null;
            m_CurRTIndex = 0;
            ContrInfoRequested = false;
            bLoginCompleted = false;
            bNeedReplayPnL = false;
            bNeedReplayOrders = false;
            bAccountListRequested = false;
            ReplayTimeout = 0;
            bConnecting = false;
            bConnError = false;
        }

        /// <summary>
        /// Picks the .NET identifier when the host product name contains ".NET", with a missing
        /// name treated as empty, and the login does not start with a fixed prefix. Otherwise it
        /// picks the other identifier.
        /// </summary>
        string GetServerUUID()
        {
            if ((Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName ?? "").Contains(".NET") && !ConnParams.m_Login.StartsWith("BraraVex"))
            {
                Log(".NET Ver");
                return UUID_SERVER_API_NET;
            }
            else
            {
                return UUID_SERVER_API;
            }
        }


        /// <summary>
        /// Starts one history request and remembers the caller's parameters under the new
        /// subscription id. Tick types first fetch a seed of one 200-tick bar from the start time,
        /// which OnBarsHistory turns into a real tick request. Minute and day types request bars
        /// directly. Unknown types fail.
        /// </summary>
        public int RequestHistory(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            SubscriptionID sid = null;
            switch (HistoryRequestParams.m_Type)
            {
                case TORLAFENHistoryType.TickHistory:
                case TORLAFENHistoryType.AskTickHistory:
                case TORLAFENHistoryType.BidTickHistory:
                    sid = RequestTickBars(HistoryRequestParams.m_Contract, HistoryRequestParams.m_StartTime, 1, 200);
                    break;
                case TORLAFENHistoryType.MinuteHistory:
                    sid = RequestBars(HistoryRequestParams.m_Contract, HistoryRequestParams.m_StartTime, HistoryRequestParams.m_FinishTime, 1);
                    break;
                case TORLAFENHistoryType.DayHistory:
                    sid = RequestDays(HistoryRequestParams.m_Contract, HistoryRequestParams.m_StartTime, HistoryRequestParams.m_FinishTime);
                    break;
            }
            if (null != sid)
            {
                HistReqIDs[sid] = HistoryRequestParams;
            }
            return null != sid ? RES_OK : RES_FAIL;
        }

        /// <summary>
        /// Requests a fixed number of tick bars from StartTime. Setting Duration.Amount marks the
        /// reply for the seeding path in OnBarsHistory.
        /// </summary>
        SubscriptionID RequestTickBars(string strContract, DateTime StartTime, int Amount, int Interval)
        {
            SubscriptionID sid = null;
            Log("RequestTickBars Contr= " + strContract + " Start= " + StartTime + " Amount= " + Amount);
            ContractID cid = null;
            if (RES_OK == GetContractByString(strContract, ref cid))
            {
                try
                {
                    IBarSubscription subscr = torlafenClient1.Subscriptions.Bars.Subscribe(cid,
                        torlafenClient1.Subscriptions.Bars.Duration.Create(Amount, StartTime, Continuity.None),
                        torlafenClient1.Subscriptions.Bars.Description.CreateTicks(Interval));
                    Log("RequestTickBars ID= " + subscr.ID);
                    sid = subscr.ID;
                }
                catch (System.Exception e)
                {
                    // Any exception becomes a synthetic disconnect through OnUnkError, and null is
                    // returned so the caller's request fails.
                    OnUnkError(e);
                    Log("RequestTickBars", e);
                }
            }
            return sid;
        }

        /// <summary>
        /// Requests raw ticks between two times with no continuity. The reply goes to the history
        /// branch of torlafenClient1_OnTicksReceived.
        /// </summary>
        SubscriptionID RequestTicks(string strContract, DateTime StartTime, DateTime FinishTime)
        {
            SubscriptionID sid = null;

            Log("RequestTicks Contr= " + strContract + " Start= " + StartTime + " Finish= " + FinishTime);
            ContractID cid = null;
            if (RES_OK == GetContractByString(strContract, ref cid))
            {
                try
                {
                    ITickSubscription subscr = torlafenClient1.Subscriptions.Ticks.Subscribe(cid,
                        torlafenClient1.Subscriptions.Ticks.Duration.Create(StartTime, FinishTime));
                    Log("RequestTicks ID= " + subscr.ID);
                    sid = subscr.ID;
                }
                catch (System.Exception e)
                {
                    OnUnkError(e);
                    Log("RequestTicks", e);
                }
            }
            return sid;
        }

        /// <summary>
        /// Requests bars of Interval minutes over a closed range. The reply is routed to
        /// OnBarsHistory as MinuteHistory.
        /// </summary>
        SubscriptionID RequestBars(string strContract, DateTime StartTime, DateTime FinishTime, int Interval)
        {
            SubscriptionID sid = null;

            Log("RequestBars Contr= " + strContract + " Start= " + StartTime + " Finish= " + FinishTime + " Interv= " + Interval);
            ContractID cid = null;

            if (RES_OK == GetContractByString(strContract, ref cid))
            {
                try
                {
                    IBarSubscription subscr = torlafenClient1.Subscriptions.Bars.Subscribe(cid,
                        torlafenClient1.Subscriptions.Bars.Duration.Create(StartTime, FinishTime, Continuity.None),
                        torlafenClient1.Subscriptions.Bars.Description.CreateMinutes(Interval));
                    Log("RequestBars ID= " + subscr.ID);
                    sid = subscr.ID;
                }
                catch (System.Exception e)
                {
                    OnUnkError(e);
                    Log("RequestBars", e);
                }
            }
            return sid;
        }
        /// <summary>
        /// Requests one-day bars over a closed range. The reply arrives through DayBarsReceived and
        /// is routed to OnBarsHistory as DayHistory.
        /// </summary>
        SubscriptionID RequestDays(string strContract, DateTime StartTime, DateTime FinishTime)
        {
            SubscriptionID sid = null;

            Log("RequestDays Contr= " + strContract + " Start= " + StartTime + " Finish= " + FinishTime);

            ContractID cid = null;

            if (RES_OK == GetContractByString(strContract, ref cid))
            {
                try
                {

                    IBarSubscription subscr = torlafenClient1.Subscriptions.Bars.Subscribe(cid,
                        torlafenClient1.Subscriptions.Bars.Duration.Create(StartTime, FinishTime, Continuity.None),
                        torlafenClient1.Subscriptions.Bars.Description.CreateDays(1));
                    Log("RequestDays ID= " + subscr.ID);
                    sid = subscr.ID;
                }
                catch (System.Exception e)
                {
                    OnUnkError(e);
                    Log("RequestHistory", e);
                }
            }
            return sid;
        }

        /// <summary>
        /// Runs directly on the library's thread. Ticks from a subscription without continuity are
        /// history requested by OnBarsHistory. Any other subscription is the realtime tick stream.
        /// </summary>
        void torlafenClient1_OnTicksReceived(IGFClient client, TicksReceivedEventArgs eventArgs)
        {
            if (!CheckValidSubscription(eventArgs.Subscription))
            {
                return;
            }

            if (Continuity.None == eventArgs.Subscription.Duration.Continuity)
            {
                Log("====== OnTicksReceived ID= " + eventArgs.Subscription.ID +
                    " Start= " + eventArgs.Subscription.Duration.Start +
                    " End= " + eventArgs.Subscription.Duration.End +
                    " Amount= " + eventArgs.Subscription.Duration.Amount +
                    " Continuity= " + eventArgs.Subscription.Duration.Continuity);

                // Ticks for a subscription this instance does not track, such as a superseded
                // seed, are logged and dropped.
                if (false == HistReqIDs.ContainsKey(eventArgs.Subscription.ID))
                {
                    Log("!!!UNK TicksHistData ID= " + eventArgs.Subscription.ID);
                    return;
                }
                if (false == HistTrendInfos.ContainsKey(eventArgs.Subscription.ID))
                {
                    Log("!!!UNK HistTrend ID= " + eventArgs.Subscription.ID);
                    return;
                }
                TORLAFENHistoryRequestParams hist_req = HistReqIDs[eventArgs.Subscription.ID];
                TORLAFENDataInfo HistDataInfo = new TORLAFENDataInfo();
                HistDataInfo.m_Type = TORLAFENHistoryType.TickHistory;
                HistDataInfo.m_Contract = GetContractName(eventArgs.Subscription.Contract);
                HistDataInfo.m_bUpdatable = false;
                TORLAFENTickData TicksHistData;
                TicksHistData = new TORLAFENTickData();

                int Count = eventArgs.Ticks.Count;
                int i = 0;
                PriceTrendInfo pti = HistTrendInfos[eventArgs.Subscription.ID];
                // Ticks before the requested start only advance the trend state and are not
                // returned. For example, ticks at 9:58, 9:59, 10:00 and 10:01 with start 10:00
                // stop i at 2, giving result_count 2.
                for (; i < Count; i++)
                {
                    if (eventArgs.Ticks[i].Timestamp >= hist_req.m_StartTime)
                    {
                        break;
                    }
                    pti.Update(eventArgs.Ticks[i].AskPrice, eventArgs.Ticks[i].BidPrice, eventArgs.Ticks[i].Price);
                }
                int result_count = Count - i;
                TicksHistData.m_Time = new DateTime[result_count];
                TicksHistData.m_Price = new double[result_count];
                TicksHistData.m_Size = new int[result_count];
                TicksHistData.m_Type = new int[result_count];
                TicksHistData.m_AskPrice = new double[result_count];
                TicksHistData.m_BidPrice = new double[result_count];
                Log("OnTicksReceived Contr= " + HistDataInfo.m_Contract + " count= " + Count + " res_count= " + result_count);
                if (Count > 0)
                {
                    Log("OnTicksReceived Start= " + eventArgs.Ticks[0].Timestamp + " Finish= " + eventArgs.Ticks[Count - 1].Timestamp);
                }
                switch (hist_req.m_Type)
                {
                    case TORLAFENHistoryType.TickHistory:
                    case TORLAFENHistoryType.AskTickHistory:
                    case TORLAFENHistoryType.BidTickHistory:
                        // Tick history is tagged as close-price data for the receiving side.
                        HistDataInfo.m_Field = (Int32)DataField.Close;
                        break;
                }
                // j fills the output arrays from 0 while i continues from the first in-range tick.
                for (int j = 0; i < Count; i++, j++)
                {
                    TicksHistData.m_Time[j] = eventArgs.Ticks[i].Timestamp;

                    switch (hist_req.m_Type)
                    {
                        case TORLAFENHistoryType.TickHistory:
                        case TORLAFENHistoryType.AskTickHistory:
                        case TORLAFENHistoryType.BidTickHistory:
                            {
                                // Each output tick's type is the trend class returned by
                                // PriceTrendInfo.Update, from the ask, bid and trade price.
                                TicksHistData.m_Type[j] = pti.Update(eventArgs.Ticks[i].AskPrice, eventArgs.Ticks[i].BidPrice, eventArgs.Ticks[i].Price);
                                TicksHistData.m_Price[j] = eventArgs.Ticks[i].Price;
                                TicksHistData.m_AskPrice[j] = eventArgs.Ticks[i].AskPrice;
                                TicksHistData.m_BidPrice[j] = eventArgs.Ticks[i].BidPrice;
                                TicksHistData.m_Size[j] = (Int32)eventArgs.Ticks[i].Volume;
                            }
                            break;
                        default:
                            // An unrecognised request type abandons the whole batch without
                            // raising OnTicksReceived.
                            Log("Unknown HistoryType!!!");
                            return;
                    }
                }
                // Stored back so a later batch for the same subscription continues from the
                // updated trend state.
                HistTrendInfos[eventArgs.Subscription.ID] = pti;
                HistDataInfo.m_ID = hist_req.m_ID;
                // Falls back to the requested start and finish when the subscription reports no
                // bounds.
                HistDataInfo.m_StartRange = eventArgs.Subscription.Duration.Start ?? hist_req.m_StartTime;
                HistDataInfo.m_EndRange = eventArgs.Subscription.Duration.End ?? hist_req.m_FinishTime;
                if (OnTicksReceived != null)
                {
                    OnTicksReceived(HistDataInfo, TicksHistData);
                }
            }
            else
            {
                string sContract = GetContractName(eventArgs.Subscription.Contract);
                // Realtime batches are handled only when they hold exactly one tick. Batches of
                // any other size are dropped.
                if (1 == eventArgs.Ticks.Count)
                {
                    OECRTData RTData = new OECRTData();
                    // The contract's current quote is first sent as a status record, which also
                    // refreshes CurPrices through OnRTTick.
                    GetRTData(eventArgs.Subscription.Contract, ref RTData);
                    RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Status;
                    lock (rt_state_lock)
                    {
                        // The first realtime tick for a contract marks it, which stops
                        // _OnPriceChanged from duplicating status updates as TickFromStatus
                        // records.
                        if( !SubscrRTContr.ContainsKey(sContract) )
                        {
                            Log("RealTime TICKs connected for " + sContract);
                            SubscrRTContr[sContract] = sContract;
                        }
                    }
                    int iCount = eventArgs.Ticks.Count;
                    if (iCount > 0)
                    {
                        RTData.m_LastTime = eventArgs.Ticks[iCount - 1].Timestamp;
                        RTData.m_Ask = eventArgs.Ticks[iCount - 1].AskPrice;
                        RTData.m_Bid = eventArgs.Ticks[iCount - 1].BidPrice;
                    }
                    OnRTTick(ref RTData);
                    // Ask and bid sizes are zeroed on intermediate ticks and restored only on the
                    // last one, so only the final record carries the current book sizes.
                    int last_ask_vol = RTData.m_AskVol;
                    int last_bid_vol = RTData.m_BidVol;
                    RTData.m_AskVol = RTData.m_BidVol = 0;
                    for (int i = 0; i < iCount; i++)
                    {
                        RTData.m_RTTick = true;
                        RTData.m_LastTime = eventArgs.Ticks[i].Timestamp;
                        RTData.m_Last = eventArgs.Ticks[i].Price;
                        RTData.m_LastVol = (int)eventArgs.Ticks[i].Volume;
                        RTData.m_Ask = eventArgs.Ticks[i].AskPrice;
                        RTData.m_Bid = eventArgs.Ticks[i].BidPrice;
                        if (i == iCount - 1)
                        {
                            RTData.m_AskVol = last_ask_vol;
                            RTData.m_BidVol = last_bid_vol;
                        }
                        RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Tick;
                        OnRTTick(ref RTData);
                    }
                }
            }
        }

        /// <summary>
        /// Runs directly on the library's thread. Bars without continuity go to OnBarsHistory.
        /// Continuous bars feed the realtime minute stream.
        /// </summary>
        void torlafenClient1_OnBarsReceived(IGFClient client, BarsReceivedEventArgs eventArgs)
        {
            if (!CheckValidSubscription(eventArgs.Subscription))
            {
                return;
            }

            if (Continuity.None == eventArgs.Subscription.Duration.Continuity)
            {
                Log("====== OnBarsReceived ID= " + eventArgs.Subscription.ID);
                Log("OnBarsReceived ID= " + eventArgs.Subscription.ID +
                    " Start= " + eventArgs.Subscription.Duration.Start +
                    " End= " + eventArgs.Subscription.Duration.End +
                    " Continuity= " + eventArgs.Subscription.Duration.Continuity);
                // Tick-bar seed replies also arrive here tagged MinuteHistory. OnBarsHistory tells
                // them apart by Duration.Amount.
                OnBarsHistory(eventArgs.Subscription, eventArgs.Bars, TORLAFENHistoryType.MinuteHistory);
            }
            else
            {
                string sContract = GetContractName(eventArgs.Subscription.Contract);
                // Only updates of one or two bars are handled, and the loop starts at the last
                // index, so only the newest bar is emitted. With Count 2, only index 1 is sent.
                if (null != eventArgs.Subscription && eventArgs.Bars.Count > 0 && eventArgs.Bars.Count < 3)
                {
                    for (int i = eventArgs.Bars.Count - 1; i < eventArgs.Bars.Count; i++)
                    {
                        OECRTData RTData = new OECRTData();
                        RTData.m_ContractID = sContract;
                        RTData.m_LastTimeLocal = DateTime.UtcNow;
                        RTData.m_LastTime = eventArgs.Bars[i].CloseTimestamp;
                        RTData.m_Open = eventArgs.Bars[i].Open;
                        RTData.m_High = eventArgs.Bars[i].High;
                        RTData.m_Low = eventArgs.Bars[i].Low;
                        RTData.m_Last = eventArgs.Bars[i].Close;
                        RTData.m_TotalVol = (int)eventArgs.Bars[i].Volume;
                        RTData.m_RTTick = true;
                        // The interval comes from the subscription's description. Realtime minute
                        // subscriptions use 1.
                        RTData.m_Interval = eventArgs.Subscription.Description.Interval;
                        RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Minute;
                        RTData.m_UpVol = (int)eventArgs.Bars[i].UpVolume;
                        RTData.m_DownVol = (int)eventArgs.Bars[i].DownVolume;
                        RTData.m_UpTicks = (int)eventArgs.Bars[i].UpTicks;
                        RTData.m_DownTicks = (int)eventArgs.Bars[i].DownTicks;
                        OnRTTick(ref RTData);
                    }
                }
            }

        }

        /// <summary>
        /// Runs directly on the library's thread and passes day-bar replies to the shared
        /// bar-history path as DayHistory.
        /// </summary>
        void torlafenClient1_OnHistoryReceived(IGFClient client, DayBarsReceivedEventArgs eventArgs)
        {
            if (!CheckValidSubscription(eventArgs.Subscription))
            {
                return;
            }
            OnBarsHistory(eventArgs.Subscription, eventArgs.Bars, TORLAFENHistoryType.DayHistory);
        }

        /// <summary>
        /// Handles both bar history and tick seeding. A reply whose duration has an Amount came
        /// from RequestTickBars and becomes a tick request. Any other reply is converted to arrays
        /// and raised through OnBarsReceived.
        /// </summary>
        void OnBarsHistory(IBarSubscription Subscr, IReadOnlyList<Bar> Bars, TORLAFENHistoryType HistType)
        {
            // Replies for ids not in HistReqIDs, such as a seed already replaced, are ignored.
            if (false == HistReqIDs.ContainsKey(Subscr.ID))
            {
                Log("!!!UNK BarsHistData ID= " + Subscr.ID);
                return;
            }
            TORLAFENHistoryRequestParams hist_req = HistReqIDs[Subscr.ID];
            if (Subscr.Duration.Amount.HasValue)
            {
                DateTime time_start = hist_req.m_StartTime;
                double LastTicks = 0;
                if (Bars.Count > 0)
                {
                    Log("PrevTicks  Time= " + Bars[0].CloseTimestamp + " Ticks= " + Bars[0].Ticks + " OPEN= " + Bars[0].Open + " CLOSE= " + Bars[0].Close);
                    // The first bar's open seeds the trend state for the follow-up tick request.
                    LastTicks = Bars[0].Open;
                    // If the seed bar closed before the requested start, ticks are fetched from
                    // that earlier time. For example, start 10:00 with the bar closing at 9:57
                    // gives a tick request from 9:57. The extra ticks only warm up the trend.
                    if (Bars[0].CloseTimestamp < time_start)
                    {
                        time_start = Bars[0].CloseTimestamp;
                    }
                }
                // The seed id is removed and the caller's parameters move to the new tick
                // subscription, so the caller's m_ID carries through. If the tick request fails,
                // the request simply produces no data.
                HistReqIDs.Remove(Subscr.ID);
                SubscriptionID sid = RequestTicks(hist_req.m_Contract, time_start, hist_req.m_FinishTime);
                if (null != sid)
                {
                    HistReqIDs[sid] = hist_req;
                    HistTrendInfos[sid] = new PriceTrendInfo(LastTicks);
                }
                Log("!TICK_REQUEST ID= " + sid);
            }
            else
            {
                TORLAFENDataInfo HistDataInfo = new TORLAFENDataInfo();
                HistDataInfo.m_Type = HistType;
                HistDataInfo.m_Contract = GetContractName(Subscr.Contract);
                HistDataInfo.m_bUpdatable = false;
                Log("OnBarsHistory Contr= " + HistDataInfo.m_Contract + " count= " + Bars.Count);
                TORLAFENBarData BarsHistData = new TORLAFENBarData();
                BarsHistData.m_Time = new DateTime[Bars.Count];
                BarsHistData.m_Open = new double[Bars.Count];
                BarsHistData.m_High = new double[Bars.Count];
                BarsHistData.m_Low = new double[Bars.Count];
                BarsHistData.m_Close = new double[Bars.Count];
                BarsHistData.m_Volume = new double[Bars.Count];
                BarsHistData.m_UpVolume = new double[Bars.Count];
                BarsHistData.m_DownVolume = new double[Bars.Count];
                BarsHistData.m_Ticks = new int[Bars.Count];
                BarsHistData.m_UpTicks = new int[Bars.Count];
                BarsHistData.m_DownTicks = new int[Bars.Count];

                for (int i = 0; i < Bars.Count; i++)
                {
                    BarsHistData.m_Time[i] = Bars[i].CloseTimestamp;
                    BarsHistData.m_Open[i] = Bars[i].Open;
                    BarsHistData.m_High[i] = Bars[i].High;
                    BarsHistData.m_Low[i] = Bars[i].Low;
                    BarsHistData.m_Close[i] = Bars[i].Close;
                    // Volume is the larger of the reported volume and up plus down volume,
                    // truncated to int. For example, Volume 0, UpVolume 120 and DownVolume 80 give
                    // 200.
                    BarsHistData.m_Volume[i] = Math.Max((Int32)Bars[i].Volume, (Int32)(Bars[i].UpVolume + Bars[i].DownVolume));
                    BarsHistData.m_UpVolume[i] = Bars[i].UpVolume;
                    BarsHistData.m_DownVolume[i] = Bars[i].DownVolume;
                    BarsHistData.m_Ticks[i] = Bars[i].Ticks;
                    BarsHistData.m_UpTicks[i] = (Int32)Bars[i].UpTicks;
                    BarsHistData.m_DownTicks[i] = (Int32)Bars[i].DownTicks;
                }

                HistDataInfo.m_ID = hist_req.m_ID;
                // When the subscription reports no bounds, the current local time is used for both
                // ends.
                HistDataInfo.m_StartRange = Subscr.Duration.Start ?? DateTime.Now;
                HistDataInfo.m_EndRange = Subscr.Duration.End ?? DateTime.Now;
                HistDataInfo.m_Field = (Int32)DataField.Close;
                if (OnBarsReceived != null)
                {
                    OnBarsReceived(HistDataInfo, BarsHistData);
                }
            }
        }

        /// <summary>
        /// Looks up a subscription by id and cancels it if it still exists. Cancellation errors are
        /// only logged.
        /// </summary>
        void UnsubscribeHTSubscription(SubscriptionID SubscrID)
        {
            ISubscription subscr = torlafenClient1.Subscriptions.Get(SubscrID);
            if (null != subscr)
            {
                try
                {
                    Log("HT Start Unsubscribe ID= " + SubscrID);
                    subscr.Unsubscribe();
                    Log("HT Fin Unsubscribe ID= " + SubscrID);
                }
                catch (System.Exception e)
                {
                    Log("HT Unsubscribe ID= " + SubscrID, e);
                }
            }
        }
 
        /// <summary>
        /// Callbacks whose subscription or duration is missing are ignored by all three market-data
        /// handlers, because routing depends on Duration.
        /// </summary>
        bool CheckValidSubscription(ISubscription subscr)
        {
            return subscr != null && subscr.Duration != null;
        }

        /// <summary>
        /// Logs every entry of the client's property table at login. Failures are ignored.
        /// </summary>
        void LogLimits()
        {
            try
            {
                if (torlafenClient1 != null)
                {
                    foreach (string key in torlafenClient1.Properties.Keys)
                    {
                        Log(key + "= " + torlafenClient1.Properties[key]);
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Writes one line with the order id, current state, the order's text form, extra info and
        /// comments.
        /// </summary>
        void LogOrderEvent(IOrder Order, String EventName, String sAddInfo)
        {
            Log(EventName + ": ID= " + Order.ID + " CurState= " + Order.CurrentState + " " + Order.ToString() + ". " + sAddInfo + " Comments= " + Order.Comments);
        }

        void Log(string op, System.Exception e)
        {
            Log(op + " exception: " + e.Message);
        }

        /// <summary>
        /// Writes a UTC timestamp with milliseconds. Any failure, including a writer that was never
        /// opened, is swallowed, so logging never stops the caller.
        /// </summary>
        void Log(string msg)
        {
            try
            {
                DateTime dt = DateTime.UtcNow;
                m_LogFile.WriteLine("{0}.{1:D3}: {2}", dt, dt.Millisecond, msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a raw line to the GF log. Failures are swallowed.
        /// </summary>
        void GFLog(string msg)
        {
            try
            {
                m_GFLogFile.WriteLine(msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a per-run log path. The base folder comes from a registry value under
        /// HKCU\Software, or LocalApplicationData when that is missing or empty. Then the host's
        /// company, product, version, "Logs" and a fixed subfolder are appended, and a UTC
        /// timestamp with seconds goes into the file name.
        /// </summary>
        String GetLogFileName(String Name)
        {
            string logsDir = null;
            try
            {
                logsDir = (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true).OpenSubKey("IxteTo\\BugSlayer").GetValue("BugSlayer\\Log Directory");
            }
            catch (Exception) { }
            string defaultLogsDir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (logsDir == null)
                logsDir = defaultLogsDir;
            else if (logsDir.Length == 0)
                logsDir = defaultLogsDir;
            // Trailing backslashes are trimmed so the join below produces single separators.
            logsDir = logsDir.TrimEnd(new char[] { '\\' });

            string folder = logsDir +
            "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName +
            "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName +
            "\\" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion +
            "\\Logs" +
            "\\TORLAFENServerProxy";
            EnsurePathExists(folder);

            string timestamp = DateTime.UtcNow.ToString("MMddyyyy_HH_mm_ss");

            return folder + "\\" + Name + "_" + timestamp + ".log";
        }

        /// <summary>
        /// Creates the folder and any missing parents. An existing folder is left as is.
        /// </summary>
        static String EnsurePathExists(String s)
        {
            Directory.CreateDirectory(s);
            return s;
        }

        #endregion

        #region Trade Interface

        /// <summary>
        /// Modifies the order when the caller's id resolves to a live order. Otherwise it sends a
        /// new order built from the converted parameters. It returns RES_OK only when the library
        /// returns an order object.
        /// </summary>
        public int PlaceOrder(string strContract, TORLAFENOrderParams OrderParams)
        {
            Log("PlaceOrder: Price1= " + OrderParams.m_Price1 + " Price2= " + OrderParams.m_Price2 + " Qty= " + OrderParams.m_Quantity + " IntID= " + OrderParams.m_IntOrderID);

            int Res = RES_FAIL;
            int IntOrderID = OrderParams.m_IntOrderID;
            TORLAFENOrderParams NewOrderParams = OrderParams;
            // May change an already-triggered stop into market, or a stop-limit into limit, using
            // cached prices. Only the new-order path uses the converted copy, and the modify path
            // passes the caller's original OrderParams.
            ConvertOrderParams(strContract, ref NewOrderParams);
            ModifyOrderDraft modifyOrderDraft = null;
            // First checks the caller-id map, then asks the library for an order whose broker id
            // equals the caller id.
            IOrder myorder = IntOrderList.ContainsKey(IntOrderID) ? IntOrderList[IntOrderID] : GetOrderByIntID(IntOrderID);
            Log("PlaceOrderConv: Price1= " + NewOrderParams.m_Price1 + " Price2= " + NewOrderParams.m_Price2 + " Qty= " + NewOrderParams.m_Quantity + " IntID= " + NewOrderParams.m_IntOrderID);
            if (null != myorder)
            {
                try
                {
                    if (RES_OK == ModyfyOrderDraftByParams(strContract, OrderParams, myorder, ref modifyOrderDraft))
                    {
                        IOrder modify_order = torlafenClient1.Orders.ModifyOrder(modifyOrderDraft);
                        Log("ModifyOrder OK " + modify_order);
                        Res = (null != modify_order) ? RES_OK : RES_FAIL;
                    }
                }
                catch (System.Exception e)
                {
                    Log("ModifyOrder", e);
                }
                return Res;
            }
            
            // A modify request for an id with no live order fails without sending anything.
            if(OrderParams.m_bModify)
            {
                Log("Modify Cancelled order!!!!!! " + OrderParams.m_IntOrderID);
                return RES_FAIL;
            }
            
            try
            {
                OrderDraft orderDraft = null;
                if (RES_OK == GetOrderDraftByParams(strContract, NewOrderParams, ref orderDraft))
                {
                    // The caller gets OrderSent before SendOrder, so that state precedes any
                    // library state events for the new order.
                    SendSentStatus(strContract, NewOrderParams);
                    Log("SendOrder Start");
                    IOrder order = torlafenClient1.Orders.SendOrder(orderDraft);
                    if (null != order)
                    {
                        Log("SendOrder OK " + order);
                        // Both maps are filled so later events and CancelOrder can find the order
                        // by object and by caller id.
                        IntOrderIDList[order] = new CIntOrderInfo(IntOrderID);
                        IntOrderList[IntOrderID] = order;
                        Log("SendOrder IntOrderID= " + IntOrderID + " IsFinalState= " + order.IsFinalState);
                        Res = RES_OK;
                    }
                }
            }
            catch (System.Exception e)
            {
                Log("PlaceOrder", e);
                SendError("SendOrder failed: " + e.Message);
            }
            return Res;
        }

        /// <summary>
        /// RES_OK only means a cancel was requested for a known order. The resulting state arrives
        /// later through order and command events.
        /// </summary>
        public int CancelOrder(int IntOrderID)
        {
            int Res = RES_FAIL;
            try
            {
                IOrder myorder = IntOrderList.ContainsKey(IntOrderID) ? IntOrderList[IntOrderID] : GetOrderByIntID(IntOrderID);
                if (null != myorder)
                {
                    torlafenClient1.Orders.CancelOrder(myorder.ID);
                    Log("CancelOrder " + myorder);
                    Res = RES_OK;
                }else
                {
                    Log("CancelOrder not found " + myorder);
                }
            }
            catch (System.Exception e)
            {
                Log("CancelOrder", e);
            }
            return Res;
        }

        /// <summary>
        /// Reduces a set of alternative orders to one order, or to one buy and one sell sent as
        /// OCO. Every order not chosen is reported to the caller as Working and then Cancelled,
        /// with no library call.
        /// </summary>
        public int PlaceOrderColl(string strContract, TORLAFENOrderCollParams OrderCollParams)
        {
            int Res = RES_FAIL;

            //Отправка массива приказов
            TORLAFENOrderParams BestBuyOrder = new TORLAFENOrderParams();
            TORLAFENOrderParams BestSellOrder;

            BestBuyOrder.m_IntOrderID = INVALID_ORDER_ID;

            // A single order is passed straight to PlaceOrder, which does its own conversion.
            if (1 == OrderCollParams.m_Params.Length)
            {
                BestBuyOrder = OrderCollParams.m_Params[0];
            }
            else
            {
                // First picks the first exit order that ConvertOrderParams converts, meaning a
                // stop that the current prices have already triggered.
                for (int i = 0; i < OrderCollParams.m_Params.Length; i++)
                {
                    if (!OrderCollParams.m_Params[i].m_bEntry)
                    {
                        BestBuyOrder = OrderCollParams.m_Params[i];
                        if (ConvertOrderParams(strContract, ref BestBuyOrder))
                        {
                            break;
                        }
                        BestBuyOrder.m_IntOrderID = INVALID_ORDER_ID;
                    }
                }
                // If no exit qualified, the same test runs over entry orders.
                if (INVALID_ORDER_ID == BestBuyOrder.m_IntOrderID)
                {
                    for (int i = 0; i < OrderCollParams.m_Params.Length; i++)
                    {
                        if (OrderCollParams.m_Params[i].m_bEntry)
                        {
                            BestBuyOrder = OrderCollParams.m_Params[i];
                            if (ConvertOrderParams(strContract, ref BestBuyOrder))
                            {
                                break;
                            }
                            BestBuyOrder.m_IntOrderID = INVALID_ORDER_ID;
                        }
                    }
                }
            }
            // An immediately triggered order wins on its own. Every param with a different id gets
            // a synthetic cancel, and the winner is placed.
            if (INVALID_ORDER_ID != BestBuyOrder.m_IntOrderID)
            {
                for (int i = 0; i < OrderCollParams.m_Params.Length; i++)
                {
                    if (BestBuyOrder.m_IntOrderID != OrderCollParams.m_Params[i].m_IntOrderID)
                    {
                        SendCanceledStatus(strContract, OrderCollParams.m_Params[i]);
                    }
                }
                Res = PlaceOrder(strContract, BestBuyOrder);
                return Res;
            }

            // No order triggered, so the best buy and the best sell are chosen by distance to the
            // market, using zero-price sentinels for "none yet".
            BestBuyOrder = new TORLAFENOrderParams();
            BestSellOrder = new TORLAFENOrderParams();
            BestBuyOrder.m_IntOrderID = BestSellOrder.m_IntOrderID = INVALID_ORDER_ID;
            BestBuyOrder.m_Price1 = BestSellOrder.m_Price1 = INVALID_PRICE;
            BestBuyOrder.m_bEntry = BestSellOrder.m_bEntry = true;
            int iBuyIndex = INVALID_INDEX_ID;
            int iSellIndex = INVALID_INDEX_ID;
            // Needs positive ask, bid and last. Otherwise the call fails before any order is
            // cancelled or sent.
            OECRTData rtdata = GetCurPrices(strContract);
            if (!IsVaildAllPrices(ref rtdata))
            {
                return RES_FAIL;
            }
            for (int i = 0; i < OrderCollParams.m_Params.Length; i++)
            {
                if (OrderCollParams.m_Params[i].m_bBuy)
                {
                    // A buy replaces the current best when none is chosen, when it is closer to
                    // the ask, or when it is an exit and the best is an entry. For example, with
                    // ask 100.5, buys at 100.0 and 101.5 are 0.5 and 1.0 away, so 100.0 wins.
                    if (INVALID_PRICE == BestBuyOrder.m_Price1 ||
                        Math.Abs(OrderCollParams.m_Params[i].m_Price1 - rtdata.m_Ask) < Math.Abs(BestBuyOrder.m_Price1 - rtdata.m_Ask) ||
                        (!OrderCollParams.m_Params[i].m_bEntry && BestBuyOrder.m_bEntry))
                    {
                        BestBuyOrder = OrderCollParams.m_Params[i];
                        iBuyIndex = i;
                    }
                }
                else
                {
                    if (INVALID_PRICE == BestSellOrder.m_Price1 ||
                        Math.Abs(OrderCollParams.m_Params[i].m_Price1 - rtdata.m_Bid) < Math.Abs(BestSellOrder.m_Price1 - rtdata.m_Bid) ||
                        (!OrderCollParams.m_Params[i].m_bEntry && BestSellOrder.m_bEntry))
                    {
                        BestSellOrder = OrderCollParams.m_Params[i];
                        iSellIndex = i;
                    }
                }
            }
            // When both sides are chosen and their order types differ, the entry side is dropped,
            // the sell first, so the exit side is placed alone.
            if (INVALID_INDEX_ID != iBuyIndex && INVALID_INDEX_ID != iSellIndex &&
                BestSellOrder.m_Type != BestBuyOrder.m_Type &&
                BestSellOrder.m_bBuy != BestBuyOrder.m_bBuy)
            {
                if (BestSellOrder.m_bEntry)
                {
                    iSellIndex = INVALID_INDEX_ID;
                }
                else
                {
                    if (BestBuyOrder.m_bEntry)
                    {
                        iBuyIndex = INVALID_INDEX_ID;
                    }
                }
            }
            // Every param that is neither the chosen buy nor the chosen sell gets a synthetic
            // cancel.
            for (int i = 0; i < OrderCollParams.m_Params.Length; i++)
            {
                if (i != iBuyIndex && i != iSellIndex)
                {
                    SendCanceledStatus(strContract, OrderCollParams.m_Params[i]);
                }
            }
            // With only one side left, it is placed as a normal order.
            if (INVALID_INDEX_ID == iBuyIndex && INVALID_INDEX_ID != iSellIndex)
            {
                Res = PlaceOrder(strContract, BestSellOrder);
                return Res;
            }
            if (INVALID_INDEX_ID == iSellIndex && INVALID_INDEX_ID != iBuyIndex)
            {
                Res = PlaceOrder(strContract, BestBuyOrder);
                return Res;
            }

            // Both drafts must validate. The returned orders are mapped by position, the first to
            // the buy id and the second to the sell id, so the list order must match the
            // arguments.
            try
            {
                OrderDraft buyOrderDraft = null;
                OrderDraft sellOrderDraft = null;
                if (RES_OK == GetOrderDraftByParams(strContract, BestBuyOrder, ref buyOrderDraft) &&
                    RES_OK == GetOrderDraftByParams(strContract, BestSellOrder, ref sellOrderDraft))
                {
                    IReadOnlyList<IOrder> orders = torlafenClient1.Orders.SendOCOOrders(buyOrderDraft, sellOrderDraft);
                    IntOrderIDList[orders[0]] = new CIntOrderInfo(OrderCollParams.m_Params[iBuyIndex].m_IntOrderID);
                    IntOrderList[OrderCollParams.m_Params[iBuyIndex].m_IntOrderID] = orders[0];
                    IntOrderIDList[orders[1]] = new CIntOrderInfo(OrderCollParams.m_Params[iSellIndex].m_IntOrderID);
                    IntOrderList[OrderCollParams.m_Params[iSellIndex].m_IntOrderID] = orders[1];
                    Res = RES_OK;
                }
            }
            catch (System.Exception e)
            {
                Log("SendOCOOrders", e);
            }
            return Res;
        }

        /// <summary>
        /// Treats the caller's integer as a broker order id. This only finds orders whose broker id
        /// equals that number.
        /// </summary>
        IOrder GetOrderByIntID(int IntOrderID)
        {
            return torlafenClient1.Orders.Get(new OrderID(IntOrderID));
        }

        /// <summary>
        /// Accepted but does nothing and always succeeds.
        /// </summary>
        public int RequestOrderListHistory(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            return RES_OK;
        }

        public int SetCalcStatusLine(bool CalcStatusLine)
        {
            return RES_OK;
        }

        /// <summary>
        /// Changes how ConvertOrderParams treats later stop and stop-limit orders. Orders already
        /// sent are not touched.
        /// </summary>
        public int SetConvertOptions(bool bNativeStopPrice, bool bConvertSTLToLMT)
        {
            Log("SetConvertOptions bNativeStopPrice= " + bNativeStopPrice.ToString() + " bConvertSTLToLMT= " + bConvertSTLToLMT.ToString());
            ConnParams.m_bNativeStopPrice = bNativeStopPrice;
            ConnParams.m_bConvertSTLToLMT = bConvertSTLToLMT;
            return RES_OK;
        }

        /// <summary>
        /// Re-scans order states at most every 30 s. A zero timestamp, meaning not yet logged in,
        /// disables the scan.
        /// </summary>
        void CheckUpdateOrderStates()
        {
            if (m_LastUpdateOrderStates.Ticks > 0)
            {
                DateTime DTNow = DateTime.UtcNow;
                if (m_LastUpdateOrderStates.AddSeconds(30) < DTNow)
                {
                    UpdateOrderStates();
                    m_LastUpdateOrderStates = DTNow;
                }
            }
        }

        /// <summary>
        /// Builds and validates a new-order draft. Contract and account must both resolve. Any
        /// validation error fails the call even though the draft was built and returned.
        /// </summary>
        int GetOrderDraftByParams(string strContract, TORLAFENOrderParams OrderParams, ref OrderDraft draft)
        {
            ContractID cid = null;
            int Res = GetContractByString(strContract, ref cid);

            AccountID accountID = null;
            if( RES_OK == Res )
            {
                Res = GetAccountByName(OrderParams.m_AddParams.m_Account, ref accountID);
            }
            if (RES_OK == Res)
            {
                OrderDraftBuilder ordDraft = OrderParams.m_bManualTrading ?  new OrderDraftBuilder().AsManual() : new OrderDraftBuilder().AsAutomatic();
                if (null != ordDraft)
                {
                    // The caller's integer id is stored as the order comment. GetIntOrderID reads
                    // it back for orders found outside the maps, such as those from an earlier
                    // session.
                    ordDraft = ordDraft.WithAccountID(accountID).WithContractID(cid)
                        .WithSide(OrderParams.m_bBuy ? OrderSide.Buy : OrderSide.Sell)
                        .WithOrderType(OrderParams.m_Type)
                        .WithQuantity(OrderParams.m_Quantity)
                        .WithComments(OrderParams.m_IntOrderID.ToString())
                        .WithFlags(OrderParams.m_AddParams.m_Flags);
                    // Market orders carry no price. Stop-limit orders also carry Price2.
                    if ((TORLAFENOrderType.MarketOrder != OrderParams.m_Type))
                    {
                        ordDraft = ordDraft.WithPrice(OrderParams.m_Price1);
                    }
                    if (TORLAFENOrderType.StopLimitOrder == OrderParams.m_Type)
                    {
                        ordDraft = ordDraft.WithPrice2(OrderParams.m_Price2);
                    }
                    draft = ordDraft.Build();
                    Res = torlafenClient1.Orders.Drafts.Validate(draft).Count != 0 ? RES_FAIL : RES_OK;
                }
            }
            return Res;
        }
        /// <summary>
        /// Builds and validates a modify draft from the existing order. Only type, quantity and
        /// prices change, while account, side and contract stay with the order.
        /// </summary>
        int ModyfyOrderDraftByParams(string strContract, TORLAFENOrderParams OrderParams, IOrder modify_order, ref ModifyOrderDraft draft)
        {
            ContractID cid = null;
            int Res = GetContractByString(strContract, ref cid);
            if (RES_OK == Res)
            {
                
                ModifyOrderDraftBuilder ordDraft = OrderParams.m_bManualTrading ? new ModifyOrderDraftBuilder().FromOrder(modify_order).AsManual() : new ModifyOrderDraftBuilder().FromOrder(modify_order).AsAutomatic();
                if (null != ordDraft)
                {
                    ordDraft = ordDraft.WithOrderType(OrderParams.m_Type)
                        .WithQuantity(OrderParams.m_Quantity);
                    if ((TORLAFENOrderType.MarketOrder != OrderParams.m_Type))
                    {
                        ordDraft = ordDraft.WithPrice(OrderParams.m_Price1);
                    }
                    if (TORLAFENOrderType.StopLimitOrder == OrderParams.m_Type)
                    {
                        ordDraft = ordDraft.WithPrice2(OrderParams.m_Price2);
                    }
                    draft = ordDraft.Build();
                    Res = torlafenClient1.Orders.Drafts.Validate(draft).Count != 0 ? RES_FAIL : RES_OK;
                }
            }
            return Res;
        }

        /// <summary>
        /// Returns true only when the order type was converted. Market orders also get their
        /// time-in-force forced to DAY, yet return false. Types other than stop and stop-limit, or
        /// missing cached prices, leave the order unchanged.
        /// </summary>
        bool ConvertOrderParams(string strContract, ref TORLAFENOrderParams NewOrderParams)
        {
            bool res = false;

            if (TORLAFENOrderType.MarketOrder == NewOrderParams.m_Type)
            {
                NewOrderParams.m_AddParams.m_Flags = TORLAFENOrderTIF.OrderDAY;
            }
            if (TORLAFENOrderType.StopOrder != NewOrderParams.m_Type &&
                TORLAFENOrderType.StopLimitOrder != NewOrderParams.m_Type)
            {
                return false;
            }
            OECRTData rtdata = GetCurPrices(strContract);
            if (!IsVaildAllPrices(ref rtdata))
            {
                return false;
            }
            if (TORLAFENOrderType.StopOrder == NewOrderParams.m_Type)
            {
                // Unless native stops are requested, a buy stop at or below both ask and last, or
                // a sell stop at or above both bid and last, is already triggered and becomes a
                // market order. For example, a buy stop at 100 with ask 100.25 and last 100.10
                // becomes market.
                if (!ConnParams.m_bNativeStopPrice)
                {//Convert To Market
                    if (NewOrderParams.m_bBuy)
                    {
                        if (NewOrderParams.m_Price1 <= rtdata.m_Ask &&
                            NewOrderParams.m_Price1 <= rtdata.m_Last)
                        {
                            NewOrderParams.m_Type = TORLAFENOrderType.MarketOrder;
                            NewOrderParams.m_Price1 = INVALID_PRICE;
                            res = true;
                        }
                    }
                    else
                    {
                        if (NewOrderParams.m_Price1 >= rtdata.m_Bid &&
                            NewOrderParams.m_Price1 >= rtdata.m_Last)
                        {
                            NewOrderParams.m_Type = TORLAFENOrderType.MarketOrder;
                            NewOrderParams.m_Price1 = INVALID_PRICE;
                            res = true;
                        }
                    }
                }
            }
            else
            {	//StopLimit
                if (TORLAFENOrderType.StopLimitOrder == NewOrderParams.m_Type)
                {
                    // With conversion enabled, a triggered stop-limit becomes a limit order at its
                    // limit price (Price2), using the same trigger test as stops.
                    if (ConnParams.m_bConvertSTLToLMT)
                    {//Convert Activated Stop Limit to Limit
                        if (NewOrderParams.m_bBuy)
                        {
                            if (NewOrderParams.m_Price1 <= rtdata.m_Ask &&
                                NewOrderParams.m_Price1 <= rtdata.m_Last)
                            {
                                NewOrderParams.m_Type = TORLAFENOrderType.LimitOrder;
                                NewOrderParams.m_Price1 = NewOrderParams.m_Price2;
                                NewOrderParams.m_Price2 = INVALID_PRICE;
                                res = true;
                            }
                        }
                        else
                        {
                            if (NewOrderParams.m_Price1 >= rtdata.m_Bid &&
                                NewOrderParams.m_Price1 >= rtdata.m_Last)
                            {
                                NewOrderParams.m_Type = TORLAFENOrderType.LimitOrder;
                                NewOrderParams.m_Price1 = NewOrderParams.m_Price2;
                                NewOrderParams.m_Price2 = INVALID_PRICE;
                                res = true;
                            }
                        }
                    }
                }
            }
            if (res)
            {
                Log("Conv: Ask= " + rtdata.m_Ask + " Bid= " + rtdata.m_Bid + " Price1= " + NewOrderParams.m_Price1 + " Price2= " + NewOrderParams.m_Price2);
            }
            return res;
        }

        /// <summary>
        /// Emits a synthetic Working event and then a Cancelled event for an order never sent to
        /// the library, with broker id -1 and zero fills. The library is not called.
        /// </summary>
        int SendCanceledStatus(string strContract, TORLAFENOrderParams OrderParams)
        {
            if (OnOrderState != null)
            {
                TORLAFENOrderStateEvent ord_state = new TORLAFENOrderStateEvent();
                ord_state.m_BaseData.m_IntOrderID = OrderParams.m_IntOrderID;
                ord_state.m_BaseData.m_BrokerOrderID = INVALID_REQUEST_ID;
                ord_state.m_BaseData.m_Contract = strContract;
                ord_state.m_BaseData.m_FilledQuantity = 0;
                ord_state.m_BaseData.m_TotalQuantity = OrderParams.m_Quantity;
                ord_state.m_BaseData.m_AvgPrice = INVALID_PRICE;
                ord_state.m_Text = "";
                ord_state.m_OldOrderState = TORLAFENOrderState.OrderNone;
                ord_state.m_OrderState = TORLAFENOrderState.OrderWorking;
                OnOrderState(ord_state);
                ord_state.m_OrderState = TORLAFENOrderState.OrderCancelled;
                OnOrderState(ord_state);
            }
            return RES_OK;
        }

        /// <summary>
        /// Emits a synthetic OrderSent event describing the order about to be sent, including
        /// account, side, type and both prices.
        /// </summary>
        int SendSentStatus(string strContract, TORLAFENOrderParams OrderParams)
        {
            if (OnOrderState != null)
            {
                TORLAFENOrderStateEvent ord_state = new TORLAFENOrderStateEvent();
                ord_state.m_BaseData.m_IntOrderID = OrderParams.m_IntOrderID;
                ord_state.m_BaseData.m_BrokerOrderID = INVALID_REQUEST_ID;
                ord_state.m_BaseData.m_Contract = strContract;
                ord_state.m_BaseData.m_Account = OrderParams.m_AddParams.m_Account;
                ord_state.m_BaseData.m_FilledQuantity = 0;
                ord_state.m_BaseData.m_TotalQuantity = OrderParams.m_Quantity;
                ord_state.m_BaseData.m_AvgPrice = INVALID_PRICE;
                ord_state.m_BaseData.m_Type = OrderParams.m_Type;
                ord_state.m_BaseData.m_IsBuy = OrderParams.m_bBuy;
                ord_state.m_BaseData.m_Price = OrderParams.m_Price1;
                ord_state.m_BaseData.m_Price2 = OrderParams.m_Price2;
                ord_state.m_Text = "";
                ord_state.m_OldOrderState = TORLAFENOrderState.OrderNone;
                ord_state.m_OrderState = TORLAFENOrderState.OrderSent;
                OnOrderState(ord_state);
            }
            return RES_OK;
        }

        /// <summary>
        /// Fills order data only for orders in IntOrderIDList. m_IsEntry is always true, and Cover
        /// counts as a buy. With no version, market orders report the average fill for both prices.
        /// With a version, that version's prices are used.
        /// </summary>
        bool GetOrderBaseData(IOrder Order, IVersion Ver, ref TORLAFENOrderBaseData OrdBaseData)
        {
            bool res = false;
            if (IntOrderIDList.ContainsKey(Order))
            {
                OrdBaseData.m_IntOrderID = IntOrderIDList[Order].m_IntOrderID;
                OrdBaseData.m_BrokerOrderID = Order.ID.Value;
                OrdBaseData.m_Contract = GetContractName(Order.Contract);
                OrdBaseData.m_Account = GetAccountName(Order.Account);

                OrdBaseData.m_FilledQuantity = Order.Fills.TotalQuantity;
                OrdBaseData.m_AvgPrice = Order.Fills.AvgPrice;
                OrdBaseData.m_TotalQuantity = Order.Quantity;
                OrdBaseData.m_IsEntry = true;
                OrdBaseData.m_IsBuy = OrderSide.Buy == Order.Side || OrderSide.Cover == Order.Side;
                // Order type and flags are converted by numeric value, so the caller's enums must
                // keep the same numbering as the library's.
                OrdBaseData.m_Type = (TORLAFENOrderType)(int)Order.Type;
                OrdBaseData.m_Price = Order.Price ?? INVALID_PRICE;
                OrdBaseData.m_Price2 = Order.Price2 ?? INVALID_PRICE;
                if (null == Ver)
                {
                    if (TORLAFENOrderType.MarketOrder == OrdBaseData.m_Type)
                    {
                        OrdBaseData.m_Price = OrdBaseData.m_Price2 = Order.Fills.AvgPrice;
                    }
                    else
                    {
                        OrdBaseData.m_Price = Order.Price ?? INVALID_PRICE;
                        OrdBaseData.m_Price2 = Order.Price2 ?? INVALID_PRICE;
                    }
                }
                else
                {
                    OrdBaseData.m_Price = Ver.Price ?? INVALID_PRICE;
                    OrdBaseData.m_Price2 = Ver.Price2 ?? INVALID_PRICE;
                }
                OrdBaseData.m_Flags = (TORLAFENOrderTIF)(int)Order.Flags;

                res = true;
            }
            return res;
        }

        /// <summary>
        /// Reads the caller id back from the order comment. An unparsable comment or zero falls
        /// back to the broker order id.
        /// </summary>
        int GetIntOrderID(IOrder Order)
        {
            int iIntOrderID = 0;
            int.TryParse(Order.Comments, out iIntOrderID);
            if (iIntOrderID == 0)
            {
                iIntOrderID = Order.ID.Value;
            }
            return iIntOrderID;
        }

        /// <summary>
        /// Like GetOrderBaseData, but first re-links a stale order object. It also adopts an
        /// unknown order under the id from its comment, registering it in both maps. Orders with no
        /// id or a negative id are rejected.
        /// </summary>
        bool GetManualOrderBaseData(IOrder Order, IVersion Ver, ref TORLAFENOrderBaseData OrdBaseData)
        {
            CheckOrderObj(Order);
            if (GetOrderBaseData(Order, Ver, ref OrdBaseData))
            {
                return true;
            }
            if (Order.ID == null || Order.ID.Value < 0)
            {
                return false;
            }
            OrdBaseData.m_IntOrderID = GetIntOrderID(Order);
            OrdBaseData.m_BrokerOrderID = Order.ID.Value;
            OrdBaseData.m_Contract = GetContractName(Order.Contract);
            OrdBaseData.m_Account = GetAccountName(Order.Account);

            OrdBaseData.m_FilledQuantity = Order.Fills.TotalQuantity;
            OrdBaseData.m_AvgPrice = Order.Fills.AvgPrice;
            OrdBaseData.m_TotalQuantity = Order.Quantity;
            OrdBaseData.m_IsEntry = true;
            OrdBaseData.m_IsBuy = OrderSide.Buy == Order.Side || OrderSide.Cover == Order.Side;
            OrdBaseData.m_Type = (TORLAFENOrderType)(int)Order.Type;
            if (null == Ver)
            {
                if (TORLAFENOrderType.MarketOrder == OrdBaseData.m_Type)
                {
                    OrdBaseData.m_Price = OrdBaseData.m_Price2 = Order.Fills.AvgPrice;
                }
                else
                {
                    OrdBaseData.m_Price = Order.Price ?? INVALID_PRICE;
                    OrdBaseData.m_Price2 = Order.Price2 ?? INVALID_PRICE;
                }
            }
            else
            {
                OrdBaseData.m_Price = Ver.Price ?? INVALID_PRICE;
                OrdBaseData.m_Price2 = Ver.Price2 ?? INVALID_PRICE;
            }

            OrdBaseData.m_Flags = (TORLAFENOrderTIF)(int)Order.Flags;
            IntOrderIDList[Order] = new CIntOrderInfo(OrdBaseData.m_IntOrderID);
            IntOrderList[OrdBaseData.m_IntOrderID] = Order;
            return true;
        }

        /// <summary>
        /// Advances the order-state timestamp when the order's current state is newer.
        /// </summary>
        void UpdateLastOrderStateTime(IOrder Order)
        {
            if (null != Order.States && Order.States.Count > 0)
            {
                DateTime LastStateTime = Order.States.Current.Timestamp;
                if (LastStateTime > m_LastOrderStateTime)
                {
                    m_LastOrderStateTime = LastStateTime;
                }
            }
        }

        /// <summary>
        /// After login, replaces each tracked IOrder key with the client's current object for the
        /// same id. Tracked orders the client no longer lists get a completion time, so
        /// SendCompleteStatus finalizes them. A copy is iterated because the map changes in the
        /// loop.
        /// </summary>
        void UpdateOrderObjs()
        {
            try
            {
                Dictionary<IOrder, CIntOrderInfo> IntOrderIDListCopy = new Dictionary<IOrder, CIntOrderInfo>(IntOrderIDList);
                foreach (IOrder Key in IntOrderIDListCopy.Keys)
                {
                    CIntOrderInfo int_info = IntOrderIDList[Key];
                    int IntOrderID = int_info.m_IntOrderID;
                    bool bUpdated = false;
                    foreach (IOrder ClientOrder in torlafenClient1.Orders.Get())
                    {
                        if (Key.ID == ClientOrder.ID)
                        {
                            IntOrderIDList.Remove(Key);
                            IntOrderList.Remove(IntOrderID);

                            IntOrderIDList[ClientOrder] = int_info;
                            IntOrderList[IntOrderID] = ClientOrder;
                            bUpdated = true;
                            break;
                        }
                    }
                    if (!bUpdated)
                    {
                        if (!int_info.m_CompleteStatus)
                        {
                            Log("-- SET COMPLETE TIME ID= " + Key.ID + " IsFinal= " + Key.IsFinalState);
                            SetCompleteTime(Key);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks at every order's states newer than the timestamp. For the first final state found,
        /// it stamps the completion time once and advances the timestamp only when a stamp was new.
        /// </summary>
        void UpdateOrderStates()
        {
            DateTime LastUpdateTime = new DateTime(0);
            foreach (IOrder OrderNew in torlafenClient1.Orders.Get())
            {
                foreach (IOrderState State in OrderNew.States)
                {
                    if (State.Timestamp >= m_LastOrderStateTime)
                    {
                        if (OrderState.Complete == State.OrderState ||
                            OrderState.IncompleteOrCanceled == State.OrderState)
                        {
                            if (SetCompleteTime(OrderNew) && State.Timestamp > LastUpdateTime)
                            {
                                LastUpdateTime = State.Timestamp;
                            }
                            break;
                        }
                    }
                }
            }
            if (LastUpdateTime > m_LastOrderStateTime)
            {
                m_LastOrderStateTime = LastUpdateTime;
            }
        }

        /// <summary>
        /// Sends an order state to the caller for tracked or adoptable orders. An empty text is
        /// replaced by the current state's comment.
        /// </summary>
        void OnNewOrderState(IOrder Order, IVersion Ver, OrderState NewOrderState, OrderState OldOrderState, String sText)
        {
            TORLAFENOrderStateEvent OrdStateEvent = new TORLAFENOrderStateEvent();

            if (GetManualOrderBaseData(Order, Ver, ref OrdStateEvent.m_BaseData))
            {
                UpdateLastOrderStateTime(Order);
                OrdStateEvent.m_OrderState = (TORLAFENOrderState)NewOrderState;
                OrdStateEvent.m_OldOrderState = (TORLAFENOrderState)OldOrderState;
                OrdStateEvent.m_Text = sText;
                if (sText.Length == 0 && Order.States.Count > 0)
                {
                    OrdStateEvent.m_Text = Order.States.Current.Comments;
                }
                LogOrderEvent(Order, "OnNewOrderState", "IntOrderID= " + OrdStateEvent.m_BaseData.m_IntOrderID + " NewState= " + (TORLAFENOrderState)NewOrderState + " Text= " + OrdStateEvent.m_Text);
                if (OnOrderState != null)
                {
                    OnOrderState(OrdStateEvent);
                }
            }
        }

        /// <summary>
        /// Replay variant: sends the current state without touching the state timestamp, for orders
        /// that are still working.
        /// </summary>
        void OnManualOrderState(IOrder Order, OrderState NewOrderState, OrderState OldOrderState)
        {
            TORLAFENOrderStateEvent OrdStateEvent = new TORLAFENOrderStateEvent();

            if (GetManualOrderBaseData(Order, null, ref OrdStateEvent.m_BaseData))
            {
                OrdStateEvent.m_OrderState = (TORLAFENOrderState)NewOrderState;
                OrdStateEvent.m_OldOrderState = (TORLAFENOrderState)OldOrderState;
                OrdStateEvent.m_Text = "";
                if (Order.States.Count > 0)
                {
                    OrdStateEvent.m_Text = Order.States.Current.Comments;
                }
                if (OnOrderState != null)
                {
                    OnOrderState(OrdStateEvent);
                }
            }
        }

        /// <summary>
        /// Runs on every timer tick and finishes orders whose completion time is old enough: 10 s
        /// after it, or 1 s for cancels. For example, a time of 12:00:00 is sent on the first tick
        /// after 12:00:10. Fully filled orders already marked complete by a fill are skipped.
        /// </summary>
        void SendCompleteStatus()
        {
            DateTime DTNow = DateTime.UtcNow;

            Dictionary<IOrder, int> CompleteOrders = new Dictionary<IOrder, int>();
            foreach (IOrder Key in IntOrderIDList.Keys)
            {
                CIntOrderInfo int_info = IntOrderIDList[Key];
                double dCompletePeriod = int_info.m_Cancelled ? 1 : 10;
                // A completion time in the future is pulled back to now, so the delay runs from
                // the present.
                if (!int_info.m_CompleteStatus && int_info.m_CompleteTime > DTNow)
                {
                    int_info.m_CompleteTime = DTNow;
                }
                else if (!int_info.m_CompleteStatus && int_info.m_CompleteTime.Ticks > 0 &&
                    DTNow > int_info.m_CompleteTime.AddSeconds(dCompletePeriod))
                {
                    LogOrderEvent(Key, "SendFinalStatus", "CompleteTime= " + int_info.m_CompleteTime.Ticks);
                    CompleteOrders[Key] = int_info.m_IntOrderID;
                    int_info.m_CompleteStatus = true;
                    // The final state is worked out from fills: fully filled is Complete, anything
                    // else IncompleteOrCanceled. It is sent as both the old and the new state.
                    OrderState OldOrdState = Key.Quantity == Key.Fills.TotalQuantity ? OrderState.Complete : OrderState.IncompleteOrCanceled;
                    OnNewOrderState(Key, null, OldOrdState, OldOrdState, "");
                }
            }

            // Entries are removed after enumeration, because removing from a Dictionary while
            // iterating over it throws.
            foreach (IOrder Key in CompleteOrders.Keys)
            {
                IntOrderIDList.Remove(Key);
            }
            foreach (int Key in CompleteOrders.Values)
            {
                IntOrderList.Remove(Key);
            }
        }


        /// <summary>
        /// Re-links an order whose object differs from the tracked key for the same id, keeping the
        /// caller id. Returns whether the maps changed.
        /// </summary>
        bool CheckOrderObj(IOrder Order)
        {
            bool bUpdated = false;
            if (!IntOrderIDList.ContainsKey(Order))
            {
                LogOrderEvent(Order, "CheckOrderObj", "UnknownOrder");
                foreach (IOrder Key in IntOrderIDList.Keys)
                {
                    if (Key.ID == Order.ID)
                    {
                        LogOrderEvent(Key, "FindPrevOrderObj", "");
                        CIntOrderInfo int_info = IntOrderIDList[Key];
                        int IntOrderID = int_info.m_IntOrderID;
                        IntOrderIDList.Remove(Key);
                        IntOrderList.Remove(IntOrderID);

                        IntOrderIDList[Order] = int_info;
                        IntOrderList[IntOrderID] = Order;
                        bUpdated = true;
                        break;
                    }
                }
                // An untracked order that is not yet final is adopted under the id from its
                // comment. Untracked final orders are left out.
                if (!bUpdated && !Order.IsFinalState)
                {
                    LogOrderEvent(Order, "FindPrevSessOrderObj", "");
                    int IntOrderID = GetIntOrderID(Order);
                    IntOrderIDList[Order] = new CIntOrderInfo(IntOrderID);
                    IntOrderList[IntOrderID] = Order;
                    bUpdated = true;
                }
            }
            return bUpdated;
        }

        /// <summary>
        /// Fills call this with bUpdate true. They only push an existing completion time forward,
        /// and mark the order complete when it is fully filled. State changes call it with bUpdate
        /// false, which always stamps now, and mark a cancel for the 1 s delay.
        /// </summary>
        bool UpdateCompleteTime(IOrder Order, bool bUpdate, bool bCancelled)
        {
            bool bUpdated = false;
            LogOrderEvent(Order, "UpdateCompleteTime", "bUpdate= " + bUpdate + " bCancelled= " + bCancelled);
            CheckOrderObj(Order);
            if (IntOrderIDList.ContainsKey(Order))
            {
                UpdateLastOrderStateTime(Order);
                CIntOrderInfo int_info = IntOrderIDList[Order];
                if (!bUpdate || int_info.m_CompleteTime.Ticks > 0)
                {
                    int_info.m_CompleteTime = DateTime.UtcNow;
                    if (bCancelled)
                    {
                        int_info.m_Cancelled = true;
                    }
                    bUpdated = true;
                }
                if (bUpdate && Order.Quantity == Order.Fills.TotalQuantity)
                {
                    int_info.m_CompleteStatus = true;
                }
                Log("CompleteStatus= " + int_info.m_CompleteStatus + " CompleteTime= " + int_info.m_CompleteTime.Ticks);
            }
            return bUpdated;
        }

        /// <summary>
        /// Stamps the completion time only if it is still unset. Returns true when it did.
        /// </summary>
        bool SetCompleteTime(IOrder Order)
        {
            bool bUpdated = false;
            if (IntOrderIDList.ContainsKey(Order))
            {
                CIntOrderInfo int_info = IntOrderIDList[Order];
                if (int_info.m_CompleteTime.Ticks == 0)
                {
                    int_info.m_CompleteTime = DateTime.UtcNow;
                    bUpdated = true;
                }
            }
            return bUpdated;
        }

        /// <summary>
        /// Queues a known contract for a position report. UpdateMP answers it on the next timer
        /// tick after login.
        /// </summary>
        public int RequestPositionInfo(string strContract)
        {
            int Res = RES_FAIL;
            IContract c = GetContract(strContract);
            if (null != c)
            {
                MPReqs[strContract] = c;
                Res = RES_OK;
            }
            return Res;
        }

        /// <summary>
        /// Flags the requested replays and restarts the 5-tick wait. CheckNeedReplay runs them from
        /// the timer.
        /// </summary>
        public int StartReplay(TORLAFENReplayType ReplayType)
        {
            ReplayTimeout = REPLAY_TIMEOUT;
            if (TORLAFENReplayType.ReplayType_PnL == ReplayType ||
                TORLAFENReplayType.ReplayType_All == ReplayType)
            {
                bNeedReplayPnL = true;
            }
            if (TORLAFENReplayType.ReplayType_Orders == ReplayType ||
                TORLAFENReplayType.ReplayType_All == ReplayType)
            {
                bNeedReplayOrders = true;
            }
            return RES_OK;
        }

        /// <summary>
        /// PnL replay re-sends every account and position. Order replay re-sends the current state
        /// of every order that is not final.
        /// </summary>
        void Replay(TORLAFENReplayType ReplayType)
        {
            if (TORLAFENReplayType.ReplayType_PnL == ReplayType ||
                TORLAFENReplayType.ReplayType_All == ReplayType)
            {
                RefreshMP(null);
            }
            if (TORLAFENReplayType.ReplayType_Orders == ReplayType ||
                TORLAFENReplayType.ReplayType_All == ReplayType)
            {
                foreach (IOrder Order in torlafenClient1.Orders.Get())
                {
                    if (!Order.IsFinalState)
                    {
                        OnManualOrderState(Order, Order.CurrentState, Order.CurrentState);
                    }
                }
            }
        }

        /// <summary>
        /// Unless the caller has asked for the account list, waits ReplayTimeout ticks, about 250
        /// ms. After login it runs each flagged replay once.
        /// </summary>
        void CheckNeedReplay()
        {
            if (!bAccountListRequested && ReplayTimeout > 0)
            {
                ReplayTimeout--;
                return;
            }

            if (bLoginCompleted)
            {
                if (bNeedReplayPnL)
                {
                    bNeedReplayPnL = false;
                    Replay(TORLAFENReplayType.ReplayType_PnL);
                }
                if (bNeedReplayOrders)
                {
                    bNeedReplayOrders = false;
                    Replay(TORLAFENReplayType.ReplayType_Orders);
                }
            }
        }

        /// <summary>
        /// After login, answers each queued contract for every account, with the real position or
        /// an all-zero one, then clears the queue. The end marker is sent on every tick, even when
        /// nothing was queued.
        /// </summary>
        void UpdateMP()
        {
            if (bLoginCompleted)
            {
                if (bNeedReplayPnL)
                {
                    bNeedReplayPnL = false;
                    Replay(TORLAFENReplayType.ReplayType_PnL);
                }
                foreach (IContract c in MPReqs.Values)
                {
                    foreach (IAccount Account in torlafenClient1.Accounts.Get())
                    {
                        IPosition pos = Account.AvgPositions.ContainsKey(c) ? Account.AvgPositions[c] : null;
                        if (null != pos)
                        {
                            OnPositionChanged(Account, pos, Account.TotalBalance.Currency);
                        }
                        else
                        {
                            TORLAFENAvgPositionChangedEvent account_event = new TORLAFENAvgPositionChangedEvent();
                            account_event.m_Account = GetAccountName(Account);
                            account_event.m_Contract = GetContractName(c);
                            account_event.m_Currency = "";
                            account_event.m_Size = 0;
                            account_event.m_OpenPL = 0;
                            account_event.m_RealizedPL = 0;
                            InitAccountValue(Account, ref account_event);
                            OnAvgPositionChanged(account_event);
                        }
                    }
                }
                MPReqs.Clear();
                SendMPsEnd();
            }
        }

        /// <summary>
        /// An event with empty account and contract marks the end of a position batch.
        /// </summary>
        void SendMPsEnd()
        {
            TORLAFENAvgPositionChangedEvent account_event = new TORLAFENAvgPositionChangedEvent();
            account_event.m_Account = "";
            account_event.m_Contract = "";
            account_event.m_Size = 0;
            account_event.m_OpenPL = 0;
            account_event.m_RealizedPL = 0;
            OnAvgPositionChanged(account_event);
        }

        /// <summary>
        /// True when any account holds a non-zero net position in the contract. Unsubscribe uses it
        /// to keep status quotes flowing.
        /// </summary>
        bool IsPosExist(ContractID c)
        {
            foreach (IAccount Account in torlafenClient1.Accounts.Get())
            {
                foreach (IPosition pos in Account.AvgPositions.Values)
                {
                    if (pos.Contract.ID == c && pos.Net.Volume != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends every account snapshot, and for each position also sends its contract data and the
        /// position, so the caller gets contracts before positions.
        /// </summary>
        void RefreshMP(ICurrency Currency)
        {
            foreach (IAccount Account in torlafenClient1.Accounts.Get())
            {
                OnAccountChanged(Account);
                foreach (KeyValuePair<IContract, IPosition> pospair in Account.AvgPositions)
                {
                    OnRecvContractInfo(pospair.Key);
                    OnPositionChanged(Account, pospair.Value, Account.TotalBalance.Currency);
                }
            }
        }

        #endregion

        #region Realtime Data

        /// <summary>
        /// Creates one realtime subscription per key. An existing key succeeds without a new
        /// request. An unresolved contract is parked in m_WaitSubscriptions and RES_FAIL is
        /// returned until OnRecvContract retries.
        /// </summary>
        public int Subscribe(TORLAFENDataInfo SubscrInfo)
        {
            int Res = RES_FAIL;

            ContractID cid = null;
            Res = GetContractByString(SubscrInfo.m_Contract, ref cid);

            string skey = GetSubscrKey(SubscrInfo);
            if (RES_OK == Res)
            {
                Log("Subscribe: Key= " + skey);
                try
                {
                    if (m_RTSubscriptions.ContainsKey(skey))
                    {
                        return RES_OK;
                    }
                    ISubscription subscr = null;
                    DateTime DTNow = DateTime.UtcNow;
                    switch (SubscrInfo.m_SubscrType)
                    {
                        case TORLAFENSubscrType.SubscrType_Status:
                            // A status price subscription is opened only when no TickFromStatus
                            // entry exists for the same contract and interval. Otherwise nothing
                            // is stored and the call fails.
                            if (false == m_RTSubscriptions.ContainsKey(GetStatusDOMKey(SubscrInfo)))
                            {
                                Log("SUBSCRIBE ON STATUS");
                                IPriceSubscription pricesubscr = torlafenClient1.Subscriptions.Price.Subscribe(cid);
                                if (null != pricesubscr)
                                {
                                    subscr = pricesubscr;
                                    Log("SUBSCRIBED STATUS ID= " + pricesubscr.ID);
                                }
                                else
                                {
                                    Log("SUBSCRIBE TICKS FAIL");
                                }
                            }
                            break;
                        case TORLAFENSubscrType.SubscrType_Tick:
                            {
                                // A duration starting now turns the tick subscription into a
                                // continuous stream, which the realtime branch of the tick handler
                                // receives.
                                ITickSubscription tickSub = torlafenClient1.Subscriptions.Ticks.Subscribe(cid,
                                    torlafenClient1.Subscriptions.Ticks.Duration.Create(DTNow));
                                if (null != tickSub)
                                {
                                    subscr = tickSub;
                                    Log("SUBSCRIBED TICKS ID= " + tickSub.ID);
                                }
                                else
                                {
                                    Log("SUBSCRIBE TICKS FAIL");
                                }
                            }
                            break;
                        case TORLAFENSubscrType.SubscrType_Minute:
                            {
                                // One-minute bars from now give a continuous stream handled by the
                                // realtime branch of OnBarsReceived.
                                IBarSubscription barSub = torlafenClient1.Subscriptions.Bars.Subscribe(cid,
                                    torlafenClient1.Subscriptions.Bars.Duration.Create(DTNow),
                                    torlafenClient1.Subscriptions.Bars.Description.CreateMinutes(1));
                                if (null != barSub)
                                {
                                    subscr = barSub;
                                    Log("SUBSCRIBED MINUTES ID= " + barSub.ID);
                                }
                                else
                                {
                                    Log("SUBSCRIBE MINUTES FAIL");
                                }
                            }
                            break;
                        case TORLAFENSubscrType.SubscrType_DOM:
                            {
                                // A DOM subscription also opens a price subscription unless a
                                // Status entry for the same contract and interval exists. Only the
                                // DOM subscription is stored.
                                if (false == m_RTSubscriptions.ContainsKey(GetStatusDOMKey(SubscrInfo)))
                                {
                                    Log("SUBSCRIBE ON DOM");
                                    torlafenClient1.Subscriptions.Price.Subscribe(cid);
                                }
                                else
                                {
                                    Log("CONTAINS " + GetStatusDOMKey(SubscrInfo));
                                }
                                IDomSubscription domSub = torlafenClient1.Subscriptions.Dom.Subscribe(cid);
                                if (null != domSub)
                                {
                                    subscr = domSub;
                                    Log("SUBSCRIBED DOM ID= " + domSub.ID);
                                }
                                else
                                {
                                    Log("SUBSCRIBE DOM FAIL");
                                }
                            }
                            break;
                    }

                    if (null != subscr)
                    {
                        // The entry is stored only when the library returned a subscription
                        // object.
                        m_RTSubscriptions[skey] = new SSubscriptionInfo(SubscrInfo, subscr);
                        Res = RES_OK;
                    }
                }
                catch (System.Exception e)
                {
                    Log("Subscribe", e);
                }
            }
            else
            {
                // Parked requests keep only the caller's parameters, keyed the same way as active
                // entries.
                Log("WaitSubscribe: Key= " + skey);
                m_WaitSubscriptions[skey] = new SSubscriptionInfo(SubscrInfo);
            }

            return Res;
        }

        /// <summary>
        /// Cancels the stored subscription for the key and removes the entry. The realtime marker
        /// for the contract is always cleared, so status updates are again duplicated as
        /// TickFromStatus.
        /// </summary>
        public int Unsubscribe(TORLAFENDataInfo SubscrInfo)
        {
            int Res = RES_FAIL;

            ContractID cid = null;
            Res = GetContractByString(SubscrInfo.m_Contract, ref cid);
            string skey = GetSubscrKey(SubscrInfo);
            if (RES_OK == Res)
            {
                SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);

                if (RES_OK != GetSubscrInfoByKey(skey, ref subscr_info))
                {
                    return RES_FAIL;
                }
                ISubscription subscr = subscr_info.m_ReqObj;
                // When the stored object's id differs from the id cached at subscribe time, the
                // subscription is fetched again by the cached id.
                if( -1 != subscr_info.m_ID )
                {
                    if (subscr.ID.Value == subscr_info.m_ID)
                    {
                        Log("SUBSCR_EQ: subscr.ID.Value= " + subscr.ID.Value + " subscr_info.m_ID= " + subscr_info.m_ID);
                    }
                    else
                    {
                        Log("SUBSCR_NEQ: subscr.ID.Value= " + subscr.ID.Value + " subscr_info.m_ID= " + subscr_info.m_ID);
                        ISubscription subscr2 = torlafenClient1.Subscriptions.Get(new SubscriptionID(subscr_info.m_ID));
                        if (null != subscr2)
                        {
                            subscr = subscr2;
                        }
                    }
                }
                Log("Unsubscribe: Key= " + skey);
                try
                {
                    switch (SubscrInfo.m_SubscrType)
                    {
                        case TORLAFENSubscrType.SubscrType_Status:
                            // While any account holds a position in the contract, the status
                            // unsubscribe succeeds without cancelling anything, and the entry is
                            // kept.
                            if (IsPosExist(cid))
                            {
                                Log("UNSUBSCR POS_EXIST!!!  subscr_info.m_ID= " + subscr_info.m_ID);
                                return RES_OK;
                            }
                            if (false == m_RTSubscriptions.ContainsKey(GetStatusDOMKey(SubscrInfo)))
                            {
                                Log("UNSUBSCRIBE ON STATUS");
                                if (null != subscr)
                                {
                                    subscr.Unsubscribe();
                                }
                            }
                            break;
                        case TORLAFENSubscrType.SubscrType_Tick:
                        case TORLAFENSubscrType.SubscrType_Minute:
                            Log("CANCEL SUBSCRIPTION ID= " + subscr_info.m_ReqObj.ID);
                            if (null != subscr)
                            {
                                subscr.Unsubscribe();
                            }
                            break;
                        case TORLAFENSubscrType.SubscrType_DOM:
                            // Without a Status entry for the contract, the first price-type
                            // subscription whose symbol equals the caller's contract string is
                            // also cancelled, undoing the extra one opened by Subscribe.
                            if( false == m_RTSubscriptions.ContainsKey(GetStatusDOMKey(SubscrInfo)) )
                            {
                                Log("UNSUBSCRIBE ON DOM");
                                if(null != subscr)
                                {
                                    foreach (ISubscription s in torlafenClient1.Subscriptions.Get())
                                    {
                                        if (GetContractName(s.Contract) == SubscrInfo.m_Contract &&
                                            s.Description.SubDescription.Type == SubscriptionType.Price)
                                        {
                                            s.Unsubscribe();
                                            break;
                                        }
                                    }
                                }
                            }
                            if (null != subscr)
                            {
                                subscr.Unsubscribe();
                            }
                            break;
                    }
                    // The entry is removed only when the switch finished without an exception.
                    m_RTSubscriptions.Remove(skey);
                }
                catch (System.Exception e)
                {
                    Log("Unsubscribe", e);
                }
                lock (rt_state_lock)
                {
                    SubscrRTContr.Remove(SubscrInfo.m_Contract);
                }
            }
            return Res;
        }
        /// <summary>
        /// On disconnect, cancels tick, status and minute subscriptions by id, ignoring errors. The
        /// map is then cleared, DOM entries included, without cancelling them here.
        /// </summary>
        void CancelRTSubscriptions()
        {
            foreach (string skey in m_RTSubscriptions.Keys)
            {
                SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);
                if (RES_OK == GetSubscrInfoByKey(skey, ref subscr_info))
                {
                    try
                    {
                        if (subscr_info.IsSubscriptionReq())
                        {
                            ISubscription subscr = torlafenClient1.Subscriptions.Get(subscr_info.m_ReqObj.ID);
                            if (null != subscr)
                            {
                                Log("CancelRTSubscriptions ID= " + subscr.ID.Value);
                                subscr.Unsubscribe();
                            }
                        }
                    }
                    catch (System.Exception) { }
                }
            }
            m_RTSubscriptions.Clear();
        }
        /// <summary>
        /// Timer flush. Writes an empty contract id after the last filled slot as an end marker,
        /// passes the whole buffer to OnPriceChanged and resets the count. A buffer grown beyond
        /// 5000 slots shrinks back to 1000.
        /// </summary>
        void UpdateRT()
        {
            lock (rt_lock)
            {
                if (m_CurRTIndex > 0)
                {
                    m_RTData.m_ContractID[m_CurRTIndex] = "";
                    if (OnPriceChanged != null)
                    {
                        OnPriceChanged(m_RTData);
                    }
                    m_CurRTIndex = 0;
                    long len = GetRTArrLength();
                    if (len > 5000)
                    {
                        CreateRTArr(UPDATE_TICK_COUNT);
                    }
                }
            }
        }

        /// <summary>
        /// The key is contract, enum name and interval joined by tabs, for example
        /// "ABC\tSubscrType_Tick\t0".
        /// </summary>
        string GetSubscrKey(TORLAFENDataInfo SubscrInfo)
        {
            return SubscrInfo.m_Contract + "\t" + SubscrInfo.m_SubscrType + "\t" + SubscrInfo.m_Interv;
        }

        string GetSubscrKey(string strContract, TORLAFENSubscrType SubscrType, int Interv)
        {
            return strContract + "\t" + SubscrType + "\t" + Interv;
        }

        /// <summary>
        /// Succeeds only when the key exists and its entry holds a request object. The found entry
        /// is copied into subscr_info.
        /// </summary>
        int GetSubscrInfoByKey(string SubscrKey, ref SSubscriptionInfo subscr_info)
        {
            int Res = RES_FAIL;
            if (m_RTSubscriptions.ContainsKey(SubscrKey))
            {
                subscr_info = m_RTSubscriptions[SubscrKey];
                if (null != subscr_info.m_ReqObj)
                {
                    Res = RES_OK;
                }
            }
            return Res;
        }

        /// <summary>
        /// Tick keys always use interval 0 and minute keys interval 1, matching the intervals
        /// Subscribe uses for those streams.
        /// </summary>
        string GetTicksSubscrKey(string strContract)
        {
            return GetSubscrKey(strContract, TORLAFENSubscrType.SubscrType_Tick, 0);
        }

        string GetMinutesSubscrKey(string strContract)
        {
            return GetSubscrKey(strContract, TORLAFENSubscrType.SubscrType_Minute, 1);
        }

        ISubscription GetTicksSubscription(string strContract)
        {
            ISubscription subscr = null;
            string skey = GetTicksSubscrKey(strContract);
            SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);
            if (RES_OK == GetSubscrInfoByKey(skey, ref subscr_info))
            {
                subscr = subscr_info.m_ReqObj;
            }
            return subscr;
        }

        ISubscription GetMinutesSubscription(string strContract)
        {
            ISubscription subscr = null;
            string skey = GetMinutesSubscrKey(strContract);
            SSubscriptionInfo subscr_info = new SSubscriptionInfo(skey);
            if (RES_OK == GetSubscrInfoByKey(skey, ref subscr_info))
            {
                subscr = subscr_info.m_ReqObj;
            }
            return subscr;
        }

        /// <summary>
        /// Maps a DOM request to the Status key, and any other request to the TickFromStatus key,
        /// for the same contract and interval. Subscribe and Unsubscribe use it to look for a
        /// companion entry.
        /// </summary>
        string GetStatusDOMKey(TORLAFENDataInfo SubscrInfo)
        {
            TORLAFENDataInfo new_subscr_info = new TORLAFENDataInfo();
            new_subscr_info = SubscrInfo;
            new_subscr_info.m_SubscrType = TORLAFENSubscrType.SubscrType_DOM == SubscrInfo.m_SubscrType ? TORLAFENSubscrType.SubscrType_Status : TORLAFENSubscrType.SubscrType_TickFromStatus;
            return GetSubscrKey(new_subscr_info);
        }

        /// <summary>
        /// Queues every cached status snapshot into the realtime buffer. The caller receives them
        /// on the next timer flush.
        /// </summary>
        public int SendCurrentPrices()
        {
            lock (rt_lock)
            {
                lock (rt_state_lock)
                {
                    foreach (OECRTData rec in CurPrices.Values)
                    {
                        OECRTData RTData = rec;
                        AddRTTick(ref RTData);
                    }
                }
            }
            return RES_OK;
        }

        /// <summary>
        /// Always fails. Current prices are only delivered through the buffered OnPriceChanged
        /// event.
        /// </summary>
        public int GetCurPrices(string strContract, ref OECRTDataArr RTData)
        {
            return RES_FAIL;
        }

        /// <summary>
        /// Copies a library quote into a status record. A null quote leaves the record unchanged.
        /// The previous close is last minus change, for example 101.50 - 1.25 = 100.25. A missing
        /// trade time becomes the current UTC time.
        /// </summary>
        void GetRTData(IPrice cur_price, ref OECRTData RTData)
        {
            if (null == cur_price)
            {
                return;
            }
            RTData.m_Last = cur_price.LastPrice;
            RTData.m_LastVol = (int)cur_price.LastVol;
            RTData.m_Ask = cur_price.AskPrice;
            RTData.m_AskVol = (int)cur_price.AskVol;
            RTData.m_Bid = cur_price.BidPrice;
            RTData.m_BidVol = (int)cur_price.BidVol;
            RTData.m_Open = cur_price.OpenPrice;
            RTData.m_High = cur_price.HighPrice;
            RTData.m_Low = cur_price.LowPrice;
            RTData.m_Prev = cur_price.LastPrice - cur_price.Change;
            RTData.m_TotalVol = (int)cur_price.TotalVol;
            RTData.m_LastTime = cur_price.LastDateTime.Ticks > 0 ? cur_price.LastDateTime : DateTime.UtcNow;
            RTData.m_OpenInt = (Int32)cur_price.OpenInterest;
            RTData.m_Change = cur_price.Change;
            RTData.m_ChangePercent = cur_price.ChangePercent;
            RTData.m_RTTick = false;
            RTData.m_Interval = 0;
            RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_Status;
            RTData.m_UpVol = 0;
            RTData.m_DownVol = 0;
            RTData.m_UpTicks = 0;
            RTData.m_DownTicks = 0;
        }

        int GetRTArrLength()
        {
            return m_RTData.m_ContractID.Length;
        }

        /// <summary>
        /// Allocates every parallel array with the same length. Returns false when allocation
        /// throws.
        /// </summary>
        bool CreateRTArr(long Count)
        {
            try
            {
                m_RTData = new OECRTDataArr();
                m_RTData.m_ContractID = new string[Count];
                m_RTData.m_Ask = new double[Count];
                m_RTData.m_Bid = new double[Count];
                m_RTData.m_Last = new double[Count];
                m_RTData.m_AskVol = new Int32[Count];
                m_RTData.m_BidVol = new Int32[Count];
                m_RTData.m_LastVol = new Int32[Count];
                m_RTData.m_Change = new double[Count];
                m_RTData.m_ChangePercent = new double[Count];
                m_RTData.m_Open = new double[Count];
                m_RTData.m_High = new double[Count];
                m_RTData.m_Low = new double[Count];
                m_RTData.m_Prev = new double[Count];
                m_RTData.m_RTTick = new bool[Count];
                m_RTData.m_TotalVol = new Int32[Count];
                m_RTData.m_LastTime = new DateTime[Count];
                m_RTData.m_LastTimeLocal = new DateTime[Count];
                m_RTData.m_OpenInt = new Int32[Count];
                m_RTData.m_Interval = new Int32[Count];
                m_RTData.m_SubscrType = new Int32[Count];
                m_RTData.m_UpVol = new Int32[Count];
                m_RTData.m_DownVol = new Int32[Count];
                m_RTData.m_UpTicks = new Int32[Count];
                m_RTData.m_DownTicks = new Int32[Count];
                return true;
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>
        /// Grows the buffer by 1000 slots and copies the filled prefix. Returns false if allocation
        /// fails, and the caller then drops the record.
        /// </summary>
        bool ExpRTArr()
        {
            OECRTDataArr old_arr = m_RTData;
            int len = GetRTArrLength();
            if (!CreateRTArr(len + UPDATE_TICK_COUNT))
            {
                return false;
            }
            Log("ExpRTArr len= " + GetRTArrLength());
            for (int i = 0; i < len; i++)
            {
                m_RTData.m_ContractID[i] = old_arr.m_ContractID[i];
                m_RTData.m_Ask[i] = old_arr.m_Ask[i];
                m_RTData.m_Bid[i] = old_arr.m_Bid[i];
                m_RTData.m_Last[i] = old_arr.m_Last[i];
                m_RTData.m_AskVol[i] = old_arr.m_AskVol[i];
                m_RTData.m_BidVol[i] = old_arr.m_BidVol[i];
                m_RTData.m_LastVol[i] = old_arr.m_LastVol[i];
                m_RTData.m_Change[i] = old_arr.m_Change[i];
                m_RTData.m_ChangePercent[i] = old_arr.m_ChangePercent[i];
                m_RTData.m_Open[i] = old_arr.m_Open[i];
                m_RTData.m_High[i] = old_arr.m_High[i];
                m_RTData.m_Low[i] = old_arr.m_Low[i];
                m_RTData.m_Prev[i] = old_arr.m_Prev[i];
                m_RTData.m_RTTick[i] = old_arr.m_RTTick[i];
                m_RTData.m_TotalVol[i] = old_arr.m_TotalVol[i];
                m_RTData.m_LastTime[i] = old_arr.m_LastTime[i];
                m_RTData.m_LastTimeLocal[i] = old_arr.m_LastTimeLocal[i];
                m_RTData.m_OpenInt[i] = old_arr.m_OpenInt[i];
                m_RTData.m_Interval[i] = old_arr.m_Interval[i];
                m_RTData.m_SubscrType[i] = old_arr.m_SubscrType[i];
                m_RTData.m_UpVol[i] = old_arr.m_UpVol[i];
                m_RTData.m_DownVol[i] = old_arr.m_DownVol[i];
                m_RTData.m_UpTicks[i] = old_arr.m_UpTicks[i];
                m_RTData.m_DownTicks[i] = old_arr.m_DownTicks[i];
            }
            m_RTData.m_ContractID[len] = "";
            return true;
        }

        /// <summary>
        /// Writes one record into slot Index of every parallel array.
        /// </summary>
        void InitRTTick(ref OECRTDataArr RTData, ref OECRTData Rec, int Index)
        {
            RTData.m_ContractID[Index] = Rec.m_ContractID;
            RTData.m_Ask[Index] = Rec.m_Ask;
            RTData.m_Bid[Index] = Rec.m_Bid;
            RTData.m_Last[Index] = Rec.m_Last;
            RTData.m_AskVol[Index] = Rec.m_AskVol;
            RTData.m_BidVol[Index] = Rec.m_BidVol;
            RTData.m_LastVol[Index] = Rec.m_LastVol;
            RTData.m_Change[Index] = Rec.m_Change;
            RTData.m_ChangePercent[Index] = Rec.m_ChangePercent;
            RTData.m_Open[Index] = Rec.m_Open;
            RTData.m_High[Index] = Rec.m_High;
            RTData.m_Low[Index] = Rec.m_Low;
            RTData.m_Prev[Index] = Rec.m_Prev;
            RTData.m_TotalVol[Index] = Rec.m_TotalVol;
            RTData.m_UpVol[Index] = Rec.m_UpVol;
            RTData.m_DownVol[Index] = Rec.m_DownVol;
            RTData.m_UpTicks[Index] = Rec.m_UpTicks;
            RTData.m_DownTicks[Index] = Rec.m_DownTicks;
            RTData.m_LastTime[Index] = Rec.m_LastTime;
            RTData.m_LastTimeLocal[Index] = Rec.m_LastTimeLocal;
            RTData.m_OpenInt[Index] = Rec.m_OpenInt;
            RTData.m_SubscrType[Index] = (int)Rec.m_SubscrType;
            RTData.m_RTTick[Index] = Rec.m_RTTick;
            RTData.m_Interval[Index] = Rec.m_Interval;
        }

        /// <summary>
        /// Appends a record under rt_lock. The buffer grows once the index reaches the last slot,
        /// so at least one slot always stays free for UpdateRT's end marker.
        /// </summary>
        void AddRTTick(ref OECRTData RTData)
        {
            lock (rt_lock)
            {
                if ((m_CurRTIndex >= GetRTArrLength() - 1) && !ExpRTArr())
                {
                    return;
                }
                InitRTTick(ref m_RTData, ref RTData, m_CurRTIndex);
                m_CurRTIndex++;
            }
        }

        /// <summary>
        /// Estimates the decimal places of a tick size. Values of 1 or more give 1. Exponent text
        /// such as "1E-05" gives 5. Otherwise it is the text length minus two for "0.", so 0.25
        /// gives 2 and 0.0625 gives 4.
        /// </summary>
        int GetNumDigits(double MinTick)
        {
            int num_digits;
            if (1 <= MinTick)
            {
                num_digits = 1;
            }
            else
            {
                string strTick = MinTick.ToString();
                int exp_idx = strTick.IndexOf("E-");
                if (-1 != exp_idx)
                {
                    num_digits = Int32.Parse(strTick.Substring(exp_idx + 2));
                }
                else
                {
                    num_digits = strTick.Length - 2;
                }
            }
            return num_digits;
        }

        /// <summary>
        /// Rounds to nd decimals by scaling. Math.Round's default midpoint rule sends exact halves
        /// to the even neighbour.
        /// </summary>
        double _Round(double n, int nd)
        {
            double m = Math.Pow(10, nd);
            return Math.Round(n * m) / m;
        }

        double GetPrice(double price, int num_digs)
        {
            double res = _Round(price, num_digs);
            return res;
        }

        /// <summary>
        /// Fills the record's contract name and local UTC time, then copies the contract's current
        /// quote.
        /// </summary>
        void GetRTData(GF.Api.Contracts.IContract Contract, ref OECRTData RTData)
        {
            RTData.m_ContractID = GetContractName(Contract);
            RTData.m_LastTimeLocal = DateTime.UtcNow;
            GetRTData(Contract.CurrentPrice, ref RTData);
        }

        /// <summary>
        /// Returns the cached status snapshot for the contract, or a record with zero prices that
        /// IsVaildAllPrices rejects.
        /// </summary>
        OECRTData GetCurPrices(string strContract)
        {
            OECRTData RTData = new OECRTData();
            RTData.m_Ask = RTData.m_Bid = RTData.m_Last = INVALID_PRICE;
            lock (rt_state_lock)
            {
                if (CurPrices.ContainsKey(strContract))
                {
                    RTData = CurPrices[strContract];
                }
            }
            return RTData;
        }
        /// <summary>
        /// True only when ask, bid and last are all positive.
        /// </summary>
        bool IsVaildAllPrices(ref OECRTData RTData)
        {
            return RTData.m_Ask > INVALID_PRICE && RTData.m_Bid > INVALID_PRICE &&
                   RTData.m_Last > INVALID_PRICE;
        }

        /// <summary>
        /// PriceTick and PriceChanged both feed the same handler, which runs directly on the
        /// library's thread.
        /// </summary>
        private void torlafenClient1_OnPriceChanged(IGFClient client, PriceChangedEventArgs eventArgs)
        {
            _OnPriceChanged(eventArgs, true);
        }

        private void torlafenClient1_OnPriceChanged2(IGFClient client, PriceChangedEventArgs eventArgs)
        {
            _OnPriceChanged(eventArgs, false);
        }
        /// <summary>
        /// Does nothing unless OnPriceChanged has subscribers. It buffers a status record, which
        /// also refreshes CurPrices, and sends a TickFromStatus copy for contracts that have no
        /// realtime tick stream.
        /// </summary>
        private void _OnPriceChanged(PriceChangedEventArgs eventArgs, bool newTick )
        {
            if(OnPriceChanged != null )
            {
                OECRTData RTData = new OECRTData();
                RTData.m_ContractID = GetContractName(eventArgs.Contract);
                RTData.m_LastTimeLocal = DateTime.UtcNow;
                GetRTData(eventArgs.Price, ref RTData);

                OnRTTick(ref RTData);

                bool bNotSubscr;
                lock (rt_state_lock)
                {
                    bNotSubscr = !SubscrRTContr.ContainsKey(RTData.m_ContractID);
                }
                if(bNotSubscr)
                {
                    RTData.m_SubscrType = TORLAFENSubscrType.SubscrType_TickFromStatus;
                    OnRTTick(ref RTData);
                }
            }
        }

        /// <summary>
        /// Turns the contract's book into a price ladder of at most 10 rows, one tick apart,
        /// starting at the best ask and bid. Any exception drops the update.
        /// </summary>
        private void torlafenClient1_OnDOMChanged(IGFClient client, DomChangedEventArgs eventArgs)
        {
            try
            {
                OECRTData RTData = new OECRTData();
                RTData.m_ContractID = GetContractName(eventArgs.Contract);
                RTData.m_LastTimeLocal = DateTime.UtcNow;
                GetRTData(eventArgs.Contract.CurrentPrice, ref RTData);

                bool bNewTick = false;
                // The last trade size counts as new only when total volume changed since the
                // previous DOM event for the contract. The first event never counts.
                if (CurDOMPrices.ContainsKey(RTData.m_ContractID))
                {
                    bNewTick = CurDOMPrices[RTData.m_ContractID].m_TotalVol != RTData.m_TotalVol;
                }
                CurDOMPrices[RTData.m_ContractID] = RTData;

                // The tick size starts from the contract's value and is narrowed to the observed
                // spacing between the first two levels of a side whose second level has size.
                double TickSize = eventArgs.Contract.TickSize;
                // Digits come from the price format when it is non-negative, or from the tick size
                // otherwise. They are recomputed after the tick size may have shrunk.
                Int32 nd = eventArgs.Contract.PriceFormat >= 0 ? eventArgs.Contract.PriceFormat : GetNumDigits(TickSize);
                if (1 < eventArgs.Contract.DOM.AskLevels.Count && 0 < eventArgs.Contract.DOM.AskSizes[1])
                {
                    TickSize = Math.Min(GetPrice(eventArgs.Contract.DOM.AskLevels[1] - eventArgs.Contract.DOM.AskLevels[0], nd), TickSize);
                }
                if (1 < eventArgs.Contract.DOM.BidLevels.Count && 0 < eventArgs.Contract.DOM.BidSizes[1])
                {
                    TickSize = Math.Min(GetPrice(eventArgs.Contract.DOM.BidLevels[0] - eventArgs.Contract.DOM.BidLevels[1], nd), TickSize);
                }
                nd = GetNumDigits(TickSize);
                // The width of each side in ticks, from the best level to the deepest. For
                // example, asks from 100.00 to 100.75 with tick 0.25 give 3.
                Double FirstAsk = eventArgs.Contract.DOM.AskLevels.Count > 0 ? Math.Abs(GetPrice(eventArgs.Contract.DOM.AskLevels[eventArgs.Contract.DOM.AskLevels.Count - 1], nd) - GetPrice(eventArgs.Contract.DOM.AskLevels[0], nd)) / TickSize : 0;
                Double FirstBid = eventArgs.Contract.DOM.BidLevels.Count > 0 ? Math.Abs(GetPrice(eventArgs.Contract.DOM.BidLevels[eventArgs.Contract.DOM.BidLevels.Count - 1], nd) - GetPrice(eventArgs.Contract.DOM.BidLevels[0], nd)) / TickSize : 0;

                FirstAsk = Math.Round(FirstAsk);
                FirstBid = Math.Round(FirstBid);
                // An empty book with no last price produces no event.
                if (0 == FirstAsk && 0 == FirstBid && 0 == RTData.m_Last)
                {
                    return;
                }
                // Row count is the wider side plus one, capped at 10. A width of 3 gives 4 rows.
                int scope = (int)Math.Max(FirstAsk, FirstBid) + 1;
                scope = Math.Min(scope, 10);
                if (1 > scope)
                {
                    return;
                }
                OECDOMRowArr EventDomRows = new OECDOMRowArr();
                EventDomRows.Id = new int[scope];
                EventDomRows.MarketMaker = new string[scope];
                EventDomRows.Ask = new Double[scope];
                EventDomRows.AskSize = new float[scope];
                EventDomRows.BestAsk = new Double[scope];
                EventDomRows.AskTime = new DateTime[scope];
                EventDomRows.Bid = new Double[scope];
                EventDomRows.BidSize = new float[scope];
                EventDomRows.BestBid = new Double[scope];
                EventDomRows.BidTime = new DateTime[scope];
                EventDomRows.Last = new Double[scope];
                EventDomRows.LastSize = new float[scope];
                EventDomRows.Operation = new E_DOMOperation[scope];
                EventDomRows.Flags = new Int32[scope];
                EventDomRows.bDepthL2 = new Int16[scope];
                // Expected prices start at the best ask and bid, or -1 when a side is empty.
                double next_ask_price = eventArgs.Contract.DOM.AskLevels.Count > 0 ? GetPrice(eventArgs.Contract.DOM.AskLevels[0], nd) : -1;
                double next_bid_price = eventArgs.Contract.DOM.BidLevels.Count > 0 ? GetPrice(eventArgs.Contract.DOM.BidLevels[0], nd) : -1;
                int cur_ask_index = 0;
                int cur_bid_index = 0;

                for (int i = 0; i < scope; i++)
                {
                    // Flags are zero only on a row's first visit. When i is stepped back to
                    // revisit a row, the reset is skipped and sizes keep adding up.
                    if (0 == EventDomRows.Flags[i])
                    {
                        ResetDOMRow(ref EventDomRows, i);
                        EventDomRows.Id[i] = i;
                        EventDomRows.Flags[i] = (int)E_DOMRow.SET_MARKETMAKER;

                    }
                    bool ask_used = false;
                    bool bid_used = false;
                    if (cur_ask_index < eventArgs.Contract.DOM.AskLevels.Count)
                    {
                        EventDomRows.Ask[i] = next_ask_price;
                        EventDomRows.Flags[i] |= (int)E_DOMRow.SET_ASK;
                        // A level whose rounded price equals the expected price is consumed and
                        // its size added. A gap leaves the row with a price but no size.
                        if (GetPrice(eventArgs.Contract.DOM.AskLevels[cur_ask_index], nd) == next_ask_price)
                        {
                            EventDomRows.AskSize[i] += (Int32)eventArgs.Contract.DOM.AskSizes[cur_ask_index];
                            EventDomRows.MarketMaker[i] = "";
                            EventDomRows.AskTime[i] = eventArgs.Contract.DOM.LastUpdate;
                            EventDomRows.Flags[i] |= (int)(E_DOMRow.SET_ASKSIZE | E_DOMRow.SET_ASKTIME);
                            cur_ask_index++;
                            ask_used = true;
                        }
                    }
                    if (cur_bid_index < eventArgs.Contract.DOM.BidLevels.Count)
                    {
                        EventDomRows.Bid[i] = next_bid_price;
                        EventDomRows.Flags[i] |= (int)E_DOMRow.SET_BID;
                        if (GetPrice(eventArgs.Contract.DOM.BidLevels[cur_bid_index], nd) == next_bid_price)
                        {
                            EventDomRows.BidSize[i] += (Int32)eventArgs.Contract.DOM.BidSizes[cur_bid_index];
                            EventDomRows.MarketMaker[i] = "";
                            EventDomRows.BidTime[i] = eventArgs.Contract.DOM.LastUpdate;
                            EventDomRows.Flags[i] |= (int)(E_DOMRow.SET_BIDSIZE | E_DOMRow.SET_BIDTIME);
                            cur_bid_index++;
                            bid_used = true;
                        }
                    }
                    // Rows with any size are updates and carry best ask, best bid and last when
                    // positive. Empty rows are sent as deletes.
                    EventDomRows.Operation[i] = 0 != EventDomRows.AskSize[i] || 0 != EventDomRows.BidSize[i] ? E_DOMOperation.DOMUpdate : E_DOMOperation.DOMDelete;
                    if (E_DOMOperation.DOMUpdate == EventDomRows.Operation[i])
                    {
                        EventDomRows.BestAsk[i] = GetPrice(RTData.m_Ask, nd);
                        if (EventDomRows.BestAsk[i] > 0)
                        {
                            EventDomRows.Flags[i] |= (int)E_DOMRow.SET_BEST_ASK;
                        }
                        EventDomRows.BestBid[i] = GetPrice(RTData.m_Bid, nd);
                        if (EventDomRows.BestBid[i] > 0)
                        {
                            EventDomRows.Flags[i] |= (int)E_DOMRow.SET_BEST_BID;
                        }
                        EventDomRows.Last[i] = GetPrice(RTData.m_Last, nd);
                        if (EventDomRows.Last[i] > 0)
                        {
                            EventDomRows.Flags[i] |= (int)E_DOMRow.SET_LAST;
                        }
                        if (bNewTick)
                        {
                            EventDomRows.LastSize[i] = RTData.m_LastVol;
                            EventDomRows.Flags[i] |= (int)E_DOMRow.SET_LASTSIZE;
                        }
                    }
                    // When the next level rounds to the same price, the row is repeated so sizes
                    // merge. For example, two asks at 100.00 with sizes 5 and 3 give one row of 8.
                    // Otherwise both expected prices move one tick outward.
                    if (ask_used && cur_ask_index < eventArgs.Contract.DOM.AskLevels.Count && GetPrice(eventArgs.Contract.DOM.AskLevels[cur_ask_index], nd) == next_ask_price)
                    {
                        i--;
                    }
                    else if (bid_used && cur_bid_index < eventArgs.Contract.DOM.BidLevels.Count && GetPrice(eventArgs.Contract.DOM.BidLevels[cur_bid_index], nd) == next_bid_price)
                    {
                        i--;
                    }
                    else
                    {
                        next_ask_price += TickSize;
                        next_ask_price = GetPrice(next_ask_price, nd);
                        next_bid_price -= TickSize;
                        next_bid_price = GetPrice(next_bid_price, nd);
                    }
                }
                if (OnDOMChanged != null)
                {
                    OnDOMChanged(GetContractName(eventArgs.Contract), EventDomRows);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Clears the per-row values before a row's first use. Flags, times and best prices are
        /// handled by the caller.
        /// </summary>
        void ResetDOMRow(ref OECDOMRowArr rows, int r)
        {
            rows.Ask[r] = 0.0;
            rows.AskSize[r] = 0;
            rows.Bid[r] = 0.0;
            rows.BidSize[r] = 0;
            rows.MarketMaker[r] = "";
            rows.bDepthL2[r] = 0;
        }

        /// <summary>
        /// Status records refresh the cached snapshot, and every record is buffered for the next
        /// timer flush.
        /// </summary>
        void OnRTTick(ref OECRTData RTData)
        {
            if (TORLAFENSubscrType.SubscrType_Status == RTData.m_SubscrType)
            {
                lock (rt_state_lock)
                {
                    CurPrices[RTData.m_ContractID] = RTData;
                }
            }
            AddRTTick(ref RTData);
        }

        #endregion

        #region NewContract

        /// <summary>
        /// Only checks that a client and an OnContractData listener exist. No lookup is sent.
        /// </summary>
        public int RequestSymbolList(Int64 TransID, string strSymbol, string strExchange, TORLAFENContractType ContrType)
        {
            if (torlafenClient1 == null || OnContractData == null)
                return RES_FAIL;

            return RES_OK;
        }

        /// <summary>
        /// Starts a symbol lookup of up to 50 results, restricted to the contract kinds of the
        /// requested type. "*" searches with empty text. A symbol already known to match nothing
        /// fails at once with a negative status.
        /// </summary>
        public int RequestContractList(TORLAFENContractData ContractData)
        {
            int res = RES_FAIL;
            if (RES_OK == IsConnected())
            {
                Log(">>> Request ContrList: " + ContractData.m_Symbol + " Type= " + ContractData.m_Type);
                if (ContractData.m_Symbol.Length == 0)
                {
                    return RES_FAIL;
                }
                if (NullContractList.ContainsKey(ContractData.m_Symbol))
                {
                    Log("SymbolLookup ReqContr NO SYMBOLS " + ContractData.m_Symbol);
                    SendError("SymbolLookup NO SYMBOLS " + ContractData.m_Symbol);
                    if (null != OnContractStatus)
                    {
                        OnContractStatus(ContractData.m_Symbol, ContractData.m_Symbol, false);
                    }
                    return RES_FAIL;
                }
                try
                {
                    List<ContractKind> contType = GetContractKinds(ContractData.m_Type);

                    SymbolLookupRequest request = new SymbolLookupRequestBuilder().WithResultCount(50).WithSymbol(SYMLIST_ALL != ContractData.m_Symbol ? ContractData.m_Symbol : "", TextSearchMode.Match)
                                                        .WithExpression(new ContractKindsCriterion(contType.AsReadOnly())).Build();


                    SymbolLookupRequestID reqID = torlafenClient1.Contracts.Lookup.ByCriteria(request);
                    Log(">>> Request ContrList: reqID= " + reqID);
                    slRequests[reqID] = ContractData;
                    res = RES_OK;
                }
                catch (System.Exception e)
                {
                    SendError("RequestContracts NO SYMBOLS " + ContractData.m_Symbol + " msg= " + e.Message);
                }
            }
            return res;
        }

        /// <summary>
        /// Resolves a contract id from the cached list, then from symbols of open positions, then
        /// from the client's contract store. For example, a symbol not yet looked up but held in a
        /// position resolves through the second step.
        /// </summary>
        public int GetContractByString(string strContract, ref ContractID c)
        {
            if (torlafenClient1 == null)
            {
                return RES_FAIL;
            }
            c = null;
            if (contractList.ContainsKey(strContract))
            {
                // The cached numeric id is wrapped in a new ContractID, with false as its second
                // argument.
                c = new ContractID(contractList[strContract].m_ID, false);
            }
            else
            {
                foreach (IAccount Account in torlafenClient1.Accounts.Get())
                {
                    foreach (IPosition pos in Account.AvgPositions.Values)
                    {
                        if (GetContractName(pos.Contract) == strContract)
                        {
                            c = pos.Contract.ID;
                            break;
                        }
                    }
                    if (null != c)
                    {
                        break;
                    }
                }
            }
            if (null == c)
            {
                IContract con = GetContract(strContract);
                if (null != con)
                {
                    c = con.ID;
                }
            }
            return null != c ? RES_OK : RES_FAIL;
        }

        public IContract GetContract(string strContract)
        {
            if (torlafenClient1 == null)
            {
                return null;
            }
            return torlafenClient1.Contracts.Get(strContract);
        }

        /// <summary>
        /// Returns the symbol, or an empty string for a null contract.
        /// </summary>
        public static string GetContractName(IContract c)
        {
            if (c == null)
            {
                return "";
            }
            return c.Symbol;
        }


        /// <summary>
        /// Only for the "*" symbol, re-sends every cached contract of the given type.
        /// </summary>
        void UpdateContractData(string strSymbol, TORLAFENContractType ContractType)
        {
            if (null != contractList && SYMLIST_ALL == strSymbol && null != OnContractData)
            {
                foreach (TORLAFENContractData ContractData in contractList.Values)
                {
                    if (ContractType == ContractData.m_Type)
                    {
                        OnContractData(ContractData);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether a symbol is known. A known symbol re-sends its data as BaseContract. An
        /// unknown one starts a single base lookup after login. OnContractStatus is raised on every
        /// call, with an empty resolved name when the symbol is not ready.
        /// </summary>
        public int IsContractReady(string strContract)
        {
            if (strContract.Length == 0)
            {
                return RES_FAIL;
            }
            if (NullContractList.ContainsKey(strContract))
            {
                Log("SymbolLookup SymbReady NO SYMBOLS " + strContract);
                SendError("SymbolLookup NO SYMBOLS " + strContract);
                if (null != OnContractStatus)
                {
                    OnContractStatus(strContract, strContract, false);
                }
                return RES_FAIL;
            }
            // After login, a symbol containing " C" or " P" sets bOptListRequested once.
            if (bLoginCompleted && !bOptListRequested)
            {
                if (strContract.Contains(" C") || strContract.Contains(" P"))
                {
                    bOptListRequested = true;
                }
            }

            int res = contractList.ContainsKey(strContract) ? RES_OK : RES_FAIL;
            // The in-flight set keeps repeated calls from starting duplicate lookups until
            // OnSymbolLookupEvent answers.
            if (RES_OK != res && bLoginCompleted && false == torlafenLookupContractList.ContainsKey(strContract))
            {
                torlafenLookupContractList[strContract] = strContract;
                Log("Request Contr List: " + strContract);
                TORLAFENContractData con_data = new TORLAFENContractData();
                con_data.m_Symbol = strContract;
                con_data.m_Type = TORLAFENContractType.BaseContract;
                RequestContractList(con_data);
            }
            else if (RES_OK == res)
            {
                TORLAFENContractData contData = contractList[strContract];
                contData.m_Type = TORLAFENContractType.BaseContract;
                if (null != OnContractData)
                {
                    OnContractData(contData);
                }
            }
            if (null != OnContractStatus)
            {
                OnContractStatus(strContract, RES_OK == res ? strContract : "", RES_OK == res);
            }
            return res;
        }

        /// <summary>
        /// Only sets the flag the timer waits for, once a client exists.
        /// </summary>
        void RequestContrInfo()
        {
            if (torlafenClient1 == null)
            {
                return;
            }
            ContrInfoRequested = true;
        }

        void GetContrData(IContract c, ref TORLAFENContractData ContractData)
        {
            ContractData.m_Symbol = GetContractName(c);
            ContractData.m_BaseSymbol = c.BaseSymbol;
            ContractData.m_Type = GetContractType(c);
            int iPDotIndex = ContractData.m_BaseSymbol.IndexOf(":");
            if (-1 != iPDotIndex)
            {
                ContractData.m_BaseSymbol = ContractData.m_BaseSymbol.Substring(0, iPDotIndex);
            }
            ContractData.m_Description = c.Description;
            ContractData.m_ExpDate = c.ExpirationDate.Year > MAX_YEAR ? new DateTime(MAX_YEAR, 12, 31) : c.ExpirationDate;
            ContractData.m_Exchange = c.Exchange.ToString();
            if (ContractData.m_Exchange == "<none>")
            {
                ContractData.m_Exchange = "UNDEF";
            }
            ContractData.m_PriceScale = c.PriceFormat;
            ContractData.m_TickSize = c.TickSize;
            ContractData.m_ContrSize = (float)c.ContractSize;
            ContractData.m_Strike = (float)c.Strike;
            ContractData.m_bPut = c.IsPut;
            ContractData.m_ID = c.ID.Value;
        }

        /// <summary>
        /// Futures and continuous contracts count as futures, then options. A symbol containing
        /// "//" counts as forex, and everything else as index.
        /// </summary>
        TORLAFENContractType GetContractType(IContract c)
        {
            if (c.IsFuture || c.IsContinuous)
            {
                return TORLAFENContractType.FutureContract;
            }
            if (c.IsOption)
            {
                return TORLAFENContractType.OptionContract;
            }
            if (c.Symbol.Contains("//"))
            {
                return TORLAFENContractType.ForexContract;
            }
            return TORLAFENContractType.IndexContract;
        }
        /// <summary>
        /// Spot contracts and any unlisted kind are reported as futures.
        /// </summary>
        TORLAFENContractType GetContractType(ContractKind contrKind)
        {
            switch (contrKind)
            {
                case ContractKind.Future: return TORLAFENContractType.FutureContract;
                case ContractKind.Option: return TORLAFENContractType.OptionContract;
                case ContractKind.Spot: return TORLAFENContractType.FutureContract;
            }
            return TORLAFENContractType.FutureContract;
        }
        /// <summary>
        /// Base requests search futures, spot and options, and future requests search futures and
        /// spot. Other types return an empty list.
        /// </summary>
        List<ContractKind> GetContractKinds(TORLAFENContractType contrType)
        {
            List<ContractKind> res = new List<ContractKind>();
            switch (contrType)
            {
                case TORLAFENContractType.BaseContract:
                    res.Add(ContractKind.Future);
                    res.Add(ContractKind.Spot);
                    res.Add(ContractKind.Option);
                    break;
                case TORLAFENContractType.FutureContract:
                    res.Add(ContractKind.Future);
                    res.Add(ContractKind.Spot);
                    break;
                case TORLAFENContractType.OptionContract:
                    res.Add(ContractKind.Option);
                    break;
            }
            return res;
        }
        /// <summary>
        /// Runs directly on the library's thread. It records each contract of the changed base
        /// contract without raising status events.
        /// </summary>
        private void torlafenClient1_OnContractsChanged(IGFClient client, ContractsChangedEventArgs eventArgs)
        {
            TORLAFENContractData ContractData = new TORLAFENContractData();
            foreach (IContract c in eventArgs.BaseContract.Contracts)
            {
                GetContrData(c, ref ContractData);
                OnRecvContract(c, ContractData, eventArgs.BaseContract.ContractKind, ref contractList, false);
            }
        }

        /// <summary>
        /// Handles replies only for lookups started by RequestContractList. An empty result raises
        /// an error and a negative status, then still reaches SendNullContrData because nothing
        /// matched.
        /// </summary>
        private void torlafenClient1_OnSymbolLookupEvent(IGFClient client, SymbolLookupEventArgs eventArgs)
        {
            if (false == slRequests.ContainsKey(eventArgs.RequestID))
            {
                return;
            }
            TORLAFENContractData contr_data = slRequests[eventArgs.RequestID];
            string strSymbol = contr_data.m_Symbol;
            TORLAFENContractType contrType = contr_data.m_Type;


            Log("OnSymbolLookupEvent: searchText = " + strSymbol + " count= " + eventArgs.Contracts.Count + " contrType= " + contrType + " ID = " + eventArgs.RequestID);
            Log("==============================");
            if (eventArgs.Contracts.Count == 0)
            {
                Log("SymbolLookup NO SYMBOLS " + strSymbol);
                OnError("SymbolLookup NO SYMBOLS " + strSymbol);
                OnContractStatus(strSymbol, strSymbol, false);
            }
            bool bContrMatch = false;
            TORLAFENContractData ContractData = new TORLAFENContractData();
            foreach (IContract c in eventArgs.Contracts)
            {
                GetContrData(c, ref ContractData);
                // A match needs the exact symbol and, unless the request was a base request, the
                // same contract type.
                if (GetContractName(c) == strSymbol)
                {
                    if (TORLAFENContractType.BaseContract == contrType || contrType == ContractData.m_Type)
                    {
                        bContrMatch = true;
                    }
                }
                Log("OnSymbolLookup BaseSymbol: " + c.BaseSymbol +
                    " Symbol: " + GetContractName(c) +
                    " IsContinuous= " + c.IsContinuous +
                    " TickSize= " + c.TickSize +
                    " PriceFormat= " + c.PriceFormat +
                    " PriceMultiplier= " + c.PriceMultiplier +
                    " ContractKind= " + c.BaseContract.ContractKind +
                    " ContractName= " + GetContractName(c) +
                    " Type= " + ContractData.m_Type);

                // Every returned contract is cached and reported, matching or not, with a positive
                // status.
                OnRecvContract(c, ContractData, c.BaseContract.ContractKind, ref contractList, true);

            }
            if (false == bContrMatch)
            {
                Log("OnSymbolLookup SendNullContrData: " + strSymbol + " contrType= " + contrType);
                SendNullContrData(strSymbol, contrType);
            }
            else
            {
                Log("OnSymbolLookupEvent: searchText = " + strSymbol + " count= " + eventArgs.Contracts.Count +
                    " contrType= " + contrType + " ID = " + eventArgs.RequestID);
            }
            // The symbol leaves the in-flight set, so IsContractReady may look it up again.
            torlafenLookupContractList.Remove(strSymbol);
        }
        /// <summary>
        /// A typed request gets a placeholder record with id -1. A base request is remembered in
        /// NullContractList so later requests fail at once, and a negative status is raised.
        /// </summary>
        void SendNullContrData(String Symbol, TORLAFENContractType contrType)
        {
            Log("SendNullContrData Symbol= " + Symbol + " contrType= " + contrType);
            TORLAFENContractData ContractData = new TORLAFENContractData();
            ContractData.m_BaseSymbol = ContractData.m_Symbol = Symbol;
            ContractData.m_ID = -1;
            ContractData.m_Exchange = "";
            ContractData.m_Description = "";
            if (contrType != TORLAFENContractType.BaseContract)
            {
                ContractData.m_Type = contrType;
                OnContractData(ContractData);
            }
            else
            {
                NullContractList[ContractData.m_Symbol] = ContractData;
                OnContractStatus(Symbol, Symbol, false);
            }
        }

        /// <summary>
        /// Converts one contract and records it with a positive status. RefreshMP uses it so
        /// positions arrive after their contract data.
        /// </summary>
        void OnRecvContractInfo(IContract c)
        {
            TORLAFENContractData ContractData = new TORLAFENContractData();
            GetContrData(c, ref ContractData);
            OnRecvContract(c, ContractData, c.BaseContract.ContractKind, ref contractList, true);
        }
        /// <summary>
        /// Sends the contract with its kind's type. On the first sight of a symbol it caches the
        /// record, sends it again as BaseContract, and retries parked subscriptions for that
        /// symbol. A copy is iterated because Subscribe and Remove change m_WaitSubscriptions.
        /// </summary>
        void OnRecvContract(IContract c, TORLAFENContractData ContractData, ContractKind contrKind, ref Dictionary<String, TORLAFENContractData> ContrList, bool updateStatus)
        {
            ContractData.m_Type = GetContractType(contrKind);
            OnContractData(ContractData);
            string Symbol = GetContractName(c);
            if (updateStatus)
            {
                OnContractStatus(Symbol, Symbol, true);
            }
            if (!ContrList.ContainsKey(Symbol))
            {
                ContrList[Symbol] = ContractData;
                ContractData.m_Type = TORLAFENContractType.BaseContract;
                OnContractData(ContractData);

                Dictionary<string, SSubscriptionInfo> WaitSubscriptionsCopy = new Dictionary<string, SSubscriptionInfo>(m_WaitSubscriptions);
                foreach ( string reqID in WaitSubscriptionsCopy.Keys)
                {
                    SSubscriptionInfo subscr_info = m_WaitSubscriptions[reqID];
                    if (Symbol == subscr_info.m_SubscrInfo.m_Contract )
                    {
                        if( RES_OK == Subscribe(subscr_info.m_SubscrInfo) )
                        {
                            m_WaitSubscriptions.Remove(reqID);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Marshaled balance change. It also completes session setup if that has not run, then
        /// re-sends every account and position.
        /// </summary>
        private void torlafenClient1_OnBalanceChanged(IGFClient client, BalanceChangedEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnBalanceChanged(client, eventArgs)));
        }

        private void _torlafenClient1_OnBalanceChanged(IGFClient client, BalanceChangedEventArgs eventArgs)
        {
            OnLoginCompleted();
            RefreshMP(eventArgs.Currency);
        }

        private void torlafenClient1_OnCommandUpdated(IGFClient client, CommandUpdatedEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnCommandUpdated(client, eventArgs)));
        }

        /// <summary>
        /// For order-sending commands, Executing is reported as Working, and Error as Canceled with
        /// the command's result text unless the order is already final. A failed cancel command is
        /// also reported as Canceled.
        /// </summary>
        private void _torlafenClient1_OnCommandUpdated(IGFClient client, CommandUpdatedEventArgs eventArgs)
        {
            LogOrderEvent(eventArgs.Order, "OnCommandUpdated", "Command= " + eventArgs.Command.ID + " Type= " + eventArgs.Command.Type + " State= " + eventArgs.Command.State);
            if (CommandType.BarkerOrder == eventArgs.Command.Type)
            {
                switch (eventArgs.Command.State)
                {
                    case CommandState.Executing:
                        OnNewOrderState(eventArgs.Order, null, OrderState.Working, OrderState.Working, "");
                        break;
                    case CommandState.Error:
                        if (!eventArgs.Order.IsFinalState)
                        {
                            OnNewOrderState(eventArgs.Order, null, OrderState.Canceled, OrderState.Working, eventArgs.Command.ResultComments);
                        }
                        break;
                }
            }
            else if (CommandType.CancelOrder == eventArgs.Command.Type)
            {
                CommandState CmdState = eventArgs.Command.State;
                if (CmdState == CommandState.Error && !eventArgs.Order.IsFinalState)
                {
                    OnNewOrderState(eventArgs.Order, null, OrderState.Canceled, OrderState.Working, eventArgs.Command.ResultComments);
                }
            }
        }

        private void torlafenClient1_OnOrderFilled(IGFClient client, OrderFilledEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnOrderFilled(client, eventArgs)));
        }

        /// <summary>
        /// Sends the fill for tracked or adoptable orders, then updates completion bookkeeping. A
        /// full fill marks the order complete, so SendCompleteStatus will not send another final
        /// state for it.
        /// </summary>
        private void _torlafenClient1_OnOrderFilled(IGFClient client, OrderFilledEventArgs eventArgs)
        {
            LogOrderEvent(eventArgs.Fill.Order, "OnOrderFilled", "FillPrice= " + eventArgs.Fill.Price + " FillQty= " + eventArgs.Fill.Order.Quantity);
            TORLAFENOrderFilledEvent FillEvent = new TORLAFENOrderFilledEvent();
            if (GetManualOrderBaseData(eventArgs.Fill.Order, null, ref FillEvent.m_BaseData))
            {
                FillEvent.m_OrderFill.m_Active = eventArgs.Fill.IsActive;
                FillEvent.m_OrderFill.m_Comments = eventArgs.Fill.Comments;
                FillEvent.m_OrderFill.m_Commission = eventArgs.Fill.Commission;
                FillEvent.m_OrderFill.m_Price = eventArgs.Fill.Price;
                FillEvent.m_OrderFill.m_Quantity = eventArgs.Fill.Quantity;
                FillEvent.m_OrderFill.m_Timestamp = eventArgs.Fill.Timestamp;
                if (OnOrderFilled != null)
                {
                    OnOrderFilled(FillEvent);
                }
                UpdateCompleteTime(eventArgs.Fill.Order, true, false);
            }
        }

        private void torlafenClient1_OnOrderStateChanged(IGFClient client, OrderStateChangedEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnOrderStateChanged(client, eventArgs)));
        }

        /// <summary>
        /// Final states are not sent at once. They stamp a completion time, and SendCompleteStatus
        /// reports them after its 10 s delay, or 1 s for cancels. Every other state is sent
        /// immediately.
        /// </summary>
        private void _torlafenClient1_OnOrderStateChanged(IGFClient client, OrderStateChangedEventArgs eventArgs)
        {
            LogOrderEvent(eventArgs.Order, "OnOrderStateChanged", "OldOrderState= " + eventArgs.PreviousOrderState);

            if (OrderState.Complete == eventArgs.Order.CurrentState ||
                    OrderState.IncompleteOrCanceled == eventArgs.Order.CurrentState)
            {
                UpdateCompleteTime(eventArgs.Order, false, OrderState.IncompleteOrCanceled == eventArgs.Order.CurrentState);
                return;
            }
            OnNewOrderState(eventArgs.Order, null, eventArgs.Order.CurrentState, eventArgs.PreviousOrderState, "");
        }

        private void torlafenClient1_OnAvgPositionChanged(IGFClient client, PositionChangedEventArgs eventArgs)
        {
            m_Events.Invoke(new MethodInvoker(() => _torlafenClient1_OnAvgPositionChanged(client, eventArgs)));
        }

        /// <summary>
        /// Marshaled position change, reported with the account's balance currency.
        /// </summary>
        private void _torlafenClient1_OnAvgPositionChanged(IGFClient client, PositionChangedEventArgs eventArgs)
        {
            OnPositionChanged(eventArgs.Account, eventArgs.ContractPosition, eventArgs.Account.TotalBalance.Currency);
        }

        /// <summary>
        /// Sends an account-only snapshot, with no contract and zero size.
        /// </summary>
        void OnAccountChanged(IAccount Account)
        {
            TORLAFENAvgPositionChangedEvent account_event = new TORLAFENAvgPositionChangedEvent();

            GetAccountAttrs(Account, ref account_event);
            if (OnAvgPositionChanged != null)
            {
                OnAvgPositionChanged(account_event);
            }
        }

        /// <summary>
        /// Timer tick. Until contract info is flagged it only sets that flag. After that it
        /// replays, answers position requests, flushes prices and finishes orders, in that order.
        /// Exceptions are swallowed so the guard is always reset.
        /// </summary>
        void OnTimedEvent(object source, EventArgs e)
        {
            if (bInTimer)
            {
                return;
            }
            bInTimer = true;
            try
            {
                if (!ContrInfoRequested)
                {
                    RequestContrInfo();
                }
                else
                {
                    CheckNeedReplay();
                    UpdateMP();
                    UpdateRT();
                    SendCompleteStatus();
                }
            }
            catch (Exception )
            { }
            bInTimer = false;
        }
 
        /// <summary>
        /// Also completes session setup when needed. It sends an account snapshot, then the
        /// position, whose realized PnL is currency gain minus currency OTE. For example, gain 250
        /// and OTE 100 give 150. Equal values set the recalc-unrealized flag.
        /// </summary>
        void OnPositionChanged(IAccount Account, IPosition ContractPosition, ICurrency Currency)
        {
            OnLoginCompleted();
            TORLAFENAvgPositionChangedEvent account_event = new TORLAFENAvgPositionChangedEvent();

            GetAccountAttrs(Account, ref account_event);
            if (OnAvgPositionChanged != null)
            {
                OnAvgPositionChanged(account_event);
            }
            if (null != ContractPosition)
            {
                Log("POS: CONTR= " + GetContractName(ContractPosition.Contract) +
                    " CurrencyGAIN= " + ContractPosition.CurrencyGain +
                    " CurrencyOTE= " + ContractPosition.CurrencyOTE +
                    " CurrencyREALIZED= " + (ContractPosition.CurrencyGain - ContractPosition.CurrencyOTE) +
                    " GAIN= " + ContractPosition.Gain +
                    " OTE= " + ContractPosition.OTE +
                    " REALIZED= " + (ContractPosition.Gain - ContractPosition.OTE) +
                    " CurrencyInitialMargin= " + ContractPosition.CurrencyInitialMargin +
                    " CurrencyMaintenanceMargin= " + ContractPosition.CurrencyMaintenanceMargin +
                    " CurrencyMarketValue= " + ContractPosition.CurrencyMarketValue +
                    " CurrencySettlePnL= " + ContractPosition.CurrencySettlePnL +
                    " InitialMargin= " + ContractPosition.InitialMargin +
                    " MaintenanceMargin= " + ContractPosition.MaintenanceMargin +
                    " MarketPrice= " + ContractPosition.MarketPrice +
                    " MarketValue= " + ContractPosition.MarketValue +
                    " SettlePnL= " + ContractPosition.SettlePnL +
                    " Net.Volume= " + ContractPosition.Net.Volume +
                    " ContractPosition.Net.Price= " + ContractPosition.Net.Price);
                account_event.m_Contract = GetContractName(ContractPosition.Contract);
                account_event.m_Size = ContractPosition.Net.Volume;
                account_event.m_OpenPL = ContractPosition.CurrencyOTE;
                account_event.m_RealizedPL = ContractPosition.CurrencyGain - ContractPosition.CurrencyOTE;
                account_event.m_Flags = 0;
                if (ContractPosition.CurrencyGain == ContractPosition.CurrencyOTE)
                {
                    account_event.m_Flags |= (Int32)(TORLAFENAvgPositionChangedFlags.OP_CHANGED_RECALC_UNREALIZED);
                }
                // Asterisks are stripped from the contract currency. An empty result falls back to
                // the account's recorded currency.
                account_event.m_Currency = GetCurrencyName(ContractPosition.Contract.Currency.Name);
                // The average open price is sent only for a non-zero net size, and is 0 when flat.
                account_event.m_AvgOpenFillPrice = 0 != account_event.m_Size ? ContractPosition.Net.Price : 0;
                if (0 == account_event.m_Currency.Length && AccountCurrencyList.ContainsKey(account_event.m_Account))
                {
                    account_event.m_Currency = AccountCurrencyList[account_event.m_Account];
                }
                if (OnAvgPositionChanged != null)
                {
                    OnAvgPositionChanged(account_event);
                }
            }
        }
        /// <summary>
        /// Fills account-level fields with zeroed position fields. The first currency seen for an
        /// account is recorded and never replaced.
        /// </summary>
        void GetAccountAttrs(IAccount Account, ref TORLAFENAvgPositionChangedEvent AccountChangedEvent)
        {
            AccountChangedEvent.m_Account = GetAccountName(Account);
            AccountChangedEvent.m_Contract = "";
            AccountChangedEvent.m_Currency = "";
            AccountChangedEvent.m_AccountCurrency = "";
            AccountChangedEvent.m_Size = 0;
            AccountChangedEvent.m_OpenPL = 0;
            AccountChangedEvent.m_RealizedPL = 0;
            AccountChangedEvent.m_Flags = 0;

            InitAccountValue(Account, ref AccountChangedEvent);

            if (!AccountCurrencyList.ContainsKey(AccountChangedEvent.m_Account))
            {
                AccountCurrencyList[AccountChangedEvent.m_Account] = AccountChangedEvent.m_AccountCurrency;
            }
        }
        /// <summary>
        /// Cash is net liquidating value minus settle PnL, and net liquidation is cash plus open
        /// PnL. For example, NLV 10000, settle 300 and open 200 give cash 9700 and net liquidation
        /// 9900.
        /// </summary>
        void InitAccountValue(IAccount Account, ref TORLAFENAvgPositionChangedEvent account_event)
        {
            account_event.m_AccountCash = Account.TotalBalance.NetLiquidatingValue - Account.TotalBalance.SettlePnL;
            account_event.m_AccountOpenPL = Account.TotalBalance.OpenPnL;
            account_event.m_AccountNetLiq = account_event.m_AccountCash + account_event.m_AccountOpenPL;
            account_event.m_AccountCurrency = GetCurrencyName((Account.TotalBalance != null) ? Account.TotalBalance.Currency.Name : Account.BaseCurrency.Name);
        }
        /// <summary>
        /// The account's Spec string is its name everywhere events and order drafts identify an
        /// account.
        /// </summary>
        string GetAccountName(IAccount Account)
        {
            return Account.Spec;
        }

        /// <summary>
        /// Removes leading and trailing asterisks from a currency name.
        /// </summary>
        string GetCurrencyName(String cur_text)
        {
            return cur_text.Trim(new char[] { '*' });
        }

        /// <summary>
        /// Publishes accounts. On success it sets the flag that lets CheckNeedReplay skip its wait.
        /// </summary>
        public int RequestAccountList()
        {
            int Res = UpdateAccountList(false);
            if (RES_OK == Res)
            {
                bAccountListRequested = true;
            }
            return Res;
        }

        /// <summary>
        /// Fails when the client has no accounts. Otherwise it raises OnAccountList with the same
        /// name array for both arguments, then one snapshot per account.
        /// </summary>
        int UpdateAccountList(bool bOnLoginComplete)
        {
            int Res = RES_FAIL;
            if (null != torlafenClient1)
            {
                int accounts_count = torlafenClient1.Accounts.Get().Count;
                if (accounts_count > 0)
                {
                    String[] AccStringList = new String[accounts_count];
                    int i = 0;
                    foreach (IAccount Account in torlafenClient1.Accounts.Get())
                    {
                        AccStringList[i] = GetAccountName(Account);
                        i++;
                    }
                    if (null != OnAccountList)
                    {
                        OnAccountList(AccStringList, AccStringList);
                    }
                    foreach (IAccount Account in torlafenClient1.Accounts.Get())
                    {
                        OnAccountChanged(Account);
                    }

                    Res = RES_OK;
                }
            }
            return Res;
        }

        

        #region Events

        public event OnConnectedDelegate OnConnected;
        public event OnConnectFailedDelegate OnConnectFailed;
        public event OnDisconnectedDelegate OnDisconnected;
        public event OnAccountListDelegate OnAccountList;
        /// <summary>
        /// Receives the whole realtime buffer on each flush, and the caller reads up to the empty
        /// contract id. Without a subscriber, price updates are not even buffered.
        /// </summary>
        public event OnPriceChangedDelegate OnPriceChanged;
        public event OnTicksReceivedDelegate OnTicksReceived;
        public event OnBarsReceivedDelegate OnBarsReceived;
        public event OnErrorDelegate OnError;
        public event OnContractDataDelegate OnContractData;
        public event OnOrderStateDelegate OnOrderState;
        public event OnOrderFilledDelegate OnOrderFilled;
        /// <summary>
        /// Carries account snapshots, position updates and the empty end-of-batch marker sent by
        /// SendMPsEnd.
        /// </summary>
        public event OnAvgPositionChangedDelegate OnAvgPositionChanged;
        public event OnDOMChangedDelegate OnDOMChanged;
        public event OnContractStatusDelegate OnContractStatus;
        #endregion
    }
}
