/*
 * Wraps an HTTP trading REST service in static helpers that follow two paths: blocking requests
 * built on HttpWebRequest (MakeRequest, MakeRequestWithErrors), which return the response text,
 * and async void calls on two shared HttpClient instances (SendRequest, CancelRequest,
 * PatchRequest, MakeSequenceHttpRequests), which deliver response or error JSON to a caller's
 * Action<string>. Those callbacks run through m_Events.Invoke, so Initialize must be called first
 * to create that control and to register the log and error callbacks. Every subscription and
 * unsubscribe URL uses one process-wide context ID, and each subscription gets a prefixed
 * reference ID from a shared counter. Paged GETs follow "__next" links and end with a finish
 * marker string. After a 429 response, the blocking requests are skipped for two minutes.
 */
using System.Net;
using System.IO;
using RestApi20.DataTypes;
using System.Web.Script.Serialization;
using System;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Linq;
using RestApi20.Communications;
using System.Windows.Forms;

namespace RestApi20
{
    /// <summary>
    /// Holds no per-instance state: every field is static, so all instances share the same HTTP
    /// clients, callbacks, throttle time and completed-request table. Instance methods such as
    /// Initialize and SubscribeSymbolHT only touch that shared state.
    /// </summary>
    public class Rest20 : RestBase
    {
        /// <summary>
        /// Base address returned by GetTradingServerURL while bDemoMode is set. Every REST path
        /// below is appended directly to it, so the value is expected to end with a slash.
        /// </summary>
        private static readonly string s_apiServer = ServerUrl.Get("https://gateway.saxobank.com/sim/openapi/");
        /// <summary>
        /// Base address returned by GetTradingServerURL while bDemoMode is clear; it is used the
        /// same way as s_apiServer.
        /// </summary>
        private static readonly string s_apiRealServer = ServerUrl.Get("https://gateway.saxobank.com/openapi/");
        /// <summary>
        /// Streaming authorization address that UpdateAccessToken uses when it is called with
        /// bDemoMode true. The context ID is appended as a query parameter.
        /// </summary>
        private static readonly string _webSocketAuthorizationUrl_SIM = ServerUrl.Get("https://streaming.saxobank.com/sim/openapi/streamingws/authorize");
        /// <summary>
        /// Streaming authorization address that UpdateAccessToken uses when it is called with
        /// bDemoMode false.
        /// </summary>
        private static readonly string _webSocketAuthorizationUrl_LIVE = ServerUrl.Get("https://streaming.saxobank.com/openapi/streamingws/authorize");
        /// <summary>
        /// Marker string passed to a paging callback after the last page of a
        /// MakeSequenceHttpRequests chain. Callers compare incoming text with GetFinishStatus() to
        /// detect that the chain has ended.
        /// </summary>
        private const string FINISH_STATUS = "!!!!END";

        /// <summary>
        /// Masking with Int32.MaxValue clears the sign bit, so a negative TickCount still gives a
        /// non-negative number. For example, -5 &amp; Int32.MaxValue is 2147483643. The value is
        /// fixed for the life of the process, so every subscription and every DELETE URL built by
        /// GetContextID addresses the same streaming context.
        /// </summary>
        private static string _contextId = (Environment.TickCount & Int32.MaxValue).ToString();

        /// <summary>
        /// Time of the most recent 429 response. MinValue means no 429 has been seen yet. Both
        /// blocking request methods return "" without sending anything while this time plus two
        /// minutes is still in the future.
        /// </summary>
        private static DateTime lastTooManyRequestsTime = DateTime.MinValue;

        /// <summary>
        /// Seeded from the masked tick count, like the context ID, so reference IDs from one run
        /// are unlikely to repeat those of an earlier run. GetNextRefID pre-increments it before
        /// each use.
        /// </summary>
        static private long RefID = Environment.TickCount & Int32.MaxValue;

        /// <summary>
        /// Return codes for the public int methods. Initialize, SubscribeErrors, SubscribeLogs and
        /// UnsubscribeSymbolHT return only RES_OK.
        /// </summary>
        const int RES_OK = 1;
        const int RES_FAIL = 0;

        /// <summary>
        /// Age in seconds after which CheckTimeotedHTRequests drops an entry from
        /// htCompletedRequests.
        /// </summary>
        const int REQ_CLEAR_INFO_TIMEOUT = 30;

        /// <summary>
        /// Maps a history request id to the UTC time at which it was marked complete.
        /// SubscribeSymbolHT creates it on first use; until then AddCompletedHTReq does nothing and
        /// CheckTimeotedHTRequests returns false.
        /// </summary>
        static Dictionary<int, DateTime> htCompletedRequests = null;

        /// <summary>
        /// Set by SubscribeErrors and called by the SendError overloads with code -1. While it is
        /// null, errors are dropped.
        /// </summary>
        private static ErrorCallback errCallback = null;
        /// <summary>
        /// Set by SubscribeLogs and called by Log. While it is null, all logging here is a no-op.
        /// </summary>
        private static LogCallback logCallback = null;

        /// <summary>
        /// Created lazily by CheckHttpCreated with a 40-second timeout. Used for snapshots, paged
        /// GETs, order PATCH and DELETE calls, and any subscription sent with subscrClient false.
        /// </summary>
        static HttpClient httpClient = null;
        /// <summary>
        /// Created lazily by CheckHttpCreated with a 5-second timeout. Used only when subscrClient
        /// is true: the account, open order, balance and net position subscriptions and their
        /// cancels.
        /// </summary>
        static HttpClient httpSubscrClient = null;
        /// <summary>
        /// CheckHttpCreated assigns a new container before building each client, so after both are
        /// built this field refers to the subscription client's container. Each client keeps its
        /// own cookies.
        /// </summary>
        static CookieContainer _cookieContainer;

        /// <summary>
        /// Every async result reaches its callback through m_Events.Invoke, which runs the callback
        /// on the thread that created this control. Initialize should therefore be called on the UI
        /// thread, and before any request that takes a callback.
        /// </summary>
        private static Control m_Events = null; // Control used to invoke on the main thread

        // Initialize Rest class, should be called first
        public int Initialize(LogCallback log_callback, ErrorCallback err_callback)
        {
            // The control is created first because the subscription calls that follow Initialize
            // rely on m_Events for delivering results.
            CreateEventsControl();
            SubscribeErrors(err_callback);
            SubscribeLogs(log_callback);
            return RES_OK;
        }

        /// <summary>
        /// Only the first call creates the control; later calls keep the existing one.
        /// CreateControl forces the control to be created now, because Invoke cannot marshal calls
        /// on a control that has not been created yet.
        /// </summary>
        void CreateEventsControl()
        {
            if(m_Events == null)
            {
                m_Events = new Control();        //Control used to invoke on the main thread
                m_Events.CreateControl();
            }
        }

        /// <summary>
        /// Does nothing and always returns true. Account subscriptions are cancelled through
        /// UnsubscribeAccountEvents instead.
        /// </summary>
        public bool UnadviseAccounts()
        {
            return(true);
        }

        /// <summary>
        /// Fetches the account list for a client in one blocking GET. Unlike MakeRequest, it calls
        /// GetResponse directly, so the two-minute 429 skip window is not checked and a
        /// WebException from a failed request reaches the caller. A body that cannot be
        /// deserialized gives null, and GetAccountList treats that as no accounts.
        /// </summary>
        public static AccountList_v1 GetAllAccounts(string clientKey)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetTradingServerURL() + "port/v1/accounts" + "?ClientKey=" + clientKey);
            request.Method = "GET";
            Set_HTTP_Header(ref request);

            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                var responseString = reader.ReadToEnd().Trim();
                var serializer = new JavaScriptSerializer();
                AccountList_v1 rowData = null;

                try
                {
                    // The raw response is logged before parsing, so a body that fails to
                    // deserialize still shows up in the log.
                    Log("GetAllAccounts clientKey= " + clientKey + " responseString= " + responseString);
                    rowData = serializer.Deserialize<AccountList_v1>(responseString);
                }
                catch (Exception)
                {
                }

                return rowData;
            }

        }

        /// <summary>
        /// Reads the current user through MakeRequest and copies the 401 flag into unauth, so the
        /// caller can tell an expired token from other failures. When MakeRequest fails it returns
        /// "", and a failed deserialization leaves rowData null.
        /// </summary>
        public static User_v1 GetUserInfo(ref bool unauth)
        {
            User_v1 rowData = null;
            InfoRequestStatus status = new InfoRequestStatus();

            var responseString = MakeRequest(GetTradingServerURL() + "root/v1/user"
                                                , ""
                                                , "GET"
                                                , null
                                                , ref status
                                                );
            unauth = status.unauth;
            var serializer = new JavaScriptSerializer();
            try
            {
                rowData = serializer.Deserialize<User_v1>(responseString);
            }
            catch (Exception)
            {
            }
            // A record whose ClientId and UserId are both zero counts as no user. For example, a
            // body of "{}" deserializes to an object with default ints, and this turns it into
            // null.
            if (rowData != null && rowData.ClientId == 0 && rowData.UserId == 0)
                rowData = null;
            return rowData;
        }

        /// <summary>
        /// Reads the logged-in client's record through a blocking GET. Parse failures are logged
        /// and return null. Status flags such as unauth are collected but not passed back.
        /// </summary>
        public static Client_v1 GetClientInfo()
        {
            Client_v1 rowData = null;
            InfoRequestStatus status = new InfoRequestStatus();

            var responseString = MakeRequest(GetTradingServerURL() + "port/v1/clients/me"
                                                , ""
                                                , "GET"
                                                , null
                                                , ref status
                                                );
            var serializer = new JavaScriptSerializer();
            try
            {
                rowData = serializer.Deserialize<Client_v1>(responseString);
            }
            catch (Exception)
            {
                Log("GetClientInfo error");
            }

            return rowData;
        }

        /// <summary>
        /// Sends a PATCH to the session capabilities with a fixed JSON body: true requests
        /// "FullTradingAndChat" and false requests "OrdersOnly". The outcome is only logged, so
        /// callers cannot tell whether the change took effect.
        /// </summary>
        public static void SetTradeLevel(bool bPrimary)
        {
            InfoRequestStatus status = new InfoRequestStatus();

            var responseString = MakeRequest(GetTradingServerURL() + "root/v1/sessions/capabilities"
                                                , ""
                                                , "PATCH"
                                                , bPrimary ? "{\"TradeLevel\": \"FullTradingAndChat\"}" : "{\"TradeLevel\": \"OrdersOnly\"}"
                                                , ref status
                                                );
            Log("SetTradeLevel responseString= " + responseString);
        }

        /// <summary>
        /// Sends a PATCH that sets the client's new-position netting mode to "EndOfDay". The client
        /// key goes into the query string, and the response is only logged.
        /// </summary>
        public static void SetEODNetting(string clientKey)
        {
            InfoRequestStatus status = new InfoRequestStatus();

            var responseString = MakeRequest(GetTradingServerURL() + "port/v1/clients/?ClientKey=" + clientKey
                                                , ""
                                                , "PATCH"
                                                , "{\"NewPositionNettingMode\": \"EndOfDay\"}"
                                                , ref status
                                                );
            Log("SetEODNetting responseString= " + responseString);
        }

        /// <summary>
        /// Fetches one order and returns the first element of the snapshot's Data array. An empty
        /// array returns null. A missing Data array throws inside the try, and that path is logged
        /// and also returns null.
        /// </summary>
        public static OpenOrderRec_v1 GetOrderInfo(string ClientKey, string OrderID)
        {
            OpenOrderRec_v1 rowData = null;
            InfoRequestStatus status = new InfoRequestStatus();

            var responseString = MakeRequest(GetTradingServerURL() + "port/v1/orders/" + ClientKey + "/" + OrderID
                                                , ""
                                                , "GET"
                                                , null
                                                , ref status
                                                );
            var serializer = new JavaScriptSerializer();
            try
            {
                OpenOrderSnapshot_v1 obj = serializer.Deserialize<OpenOrderSnapshot_v1>(responseString);
                if (obj != null && obj.Data.Length > 0)
                {
                    rowData = obj.Data[0];
                }
            }
            catch (Exception)
            {
                Log("GetOrderInfo error");
            }

            return rowData;
        }

        /// <summary>
        /// Fetches instrument details by UIC and asset type, with a 5-second default timeout that
        /// is passed on to the request. The status comes back through ref so the caller can see
        /// timeout, 404 and 429 flags. The body is parsed only when status.IsOK() reports success;
        /// otherwise the method returns null.
        /// </summary>
        public static Instrument_v1 GetInstrumentInfo(
                                         string AssetType
                                        , string Ric
                                        , string ForwardDate
                                        , ref InfoRequestStatus status
                                        , int timeout = 5000)
        {
            Instrument_v1 rowData = null;

            string requestString = GetTradingServerURL() + "ref/v1/instruments/details/" + Ric + "/" + AssetType;

            var responseString = MakeRequest(requestString, "", "GET", null, ref status, timeout);

            if (status.IsOK())
            {
                var serializer = new JavaScriptSerializer();
                try
                {
                    rowData = serializer.Deserialize<Instrument_v1>(responseString);
                    Log("GetInstrumentInfo OK requestString= " + requestString + " responseString= " + responseString);
                }
                catch (Exception)
                {
                    Log("GetInstrumentInfo error");
                }
            }

            return rowData;
        }

        /// <summary>
        /// Sends the new token as the raw body of a PUT to the streaming authorize URL for this
        /// process's context ID. The address is chosen by the bDemoMode parameter, not by the
        /// class-wide flag that GetTradingServerURL reads. Returns status.IsOK(), so a skipped call
        /// during the 429 window is reported through the flags MakeRequest sets.
        /// </summary>
        public static bool UpdateAccessToken(bool bDemoMode, string newAccessToken)
        {
            InfoRequestStatus status = new InfoRequestStatus();

            var requestString = (bDemoMode ? _webSocketAuthorizationUrl_SIM : _webSocketAuthorizationUrl_LIVE)
                                        + "?contextid=" + GetContextID();

            Log("UpdateAccessToken Start requestString= " + requestString);
            var responseString = MakeRequest(requestString
                                                , ""
                                                , "PUT"
                                                , newAccessToken
                                                , ref status
                                                );

            bool res = status.IsOK();

            Log("UpdateAccessToken Finish responseString= " + responseString + " res= " + res.ToString());
            return res;
        }

        /// <summary>
        /// Builds the detailed account list with one GET per account key returned by
        /// GetAllAccounts. An account whose detail request fails or does not parse is left out
        /// without notice. A null list or null Data returns an empty list, never null.
        /// </summary>
        public static List<AccountDetailsInfo_v1> GetAccountList(string clientKey)
        {
            List<AccountDetailsInfo_v1> reqInfoList = new List<AccountDetailsInfo_v1>();
            var accts = GetAllAccounts(clientKey);
            if (accts == null || accts.Data == null)
                return reqInfoList;

            // next check our accounts
            foreach (AccountListInfo_v1 accountInfo in accts.Data)
            {
                string requestString = GetTradingServerURL() + "port/v1/accounts/" + accountInfo.AccountKey;
                InfoRequestStatus status = new InfoRequestStatus();

                var responseString = MakeRequest(requestString
                                                , ""
                                                , "GET"
                                                , null
                                                , ref status
                                                );

                Log("AccountKey= " + accountInfo.AccountKey + " responseString= " + responseString);
                var serializer = new JavaScriptSerializer();
                AccountDetailsInfo_v1 rowData = null;

                try
                {
                    rowData = serializer.Deserialize<AccountDetailsInfo_v1>(responseString);
                    if (rowData != null)
                    {
                        reqInfoList.Add(rowData);
                    }
                }
                catch (Exception)
                {
                }
            }
            return reqInfoList;
        }

        /// <summary>
        /// Returns true only for a non-empty UIC whose last character is not '#'. For example, "21"
        /// gives true, while "21#" and "" give false. A null argument throws, because Length is
        /// read first.
        /// </summary>
        static bool IsReqUIC(string uic)
        {
            if (uic.Length > 0 && uic[uic.Length - 1] != '#')
            {
                return true;
            }
            return false;
        }

        // RT HistoricalDataProvider Subscribe   
        public static string Subscribe_RT(
                                         string AssetType
                                        , string Uic
                                        , string ForwardDate
                                        , Action<string> init_command = null)
        {
            // A reference ID is consumed and returned even when no request is sent. In that case
            // init_command is never invoked, so the caller must not wait for it.
            string sRefID = GetNextRefID("RT");

            // No chart subscription is made for FxForwards or for UICs ending in '#'.
            if (IsReqUIC(Uic) && "FxForwards" != AssetType)
            {
                string requestString = GetTradingServerURL() + "chart/v1/charts/subscriptions";

                // The JSON is built by hand. Uic is inserted without quotes, so it must be numeric
                // text or the body is invalid. Count 2 and Horizon "1" ask for the two most recent
                // bars at a horizon of "1". ContextId and ReferenceId are the pair that
                // Unsubscribe_RT later puts in its DELETE path.
                string req = ("{\"Arguments\": " 
                                    + "{\"AssetType\": \"" + AssetType + "\"" 
                                        + ",\"Count\": 2" 
                                        + ",\"Horizon\": \"1\"" 
                                        + ",\"FieldGroups\": [\"ChartInfo\",\"Data\",\"DisplayAndFormat\"]" 
                                        + ",\"Uic\": " + Uic 
                                    + "}" 
                                + ",\"ContextId\": \"" + GetContextID() + "\"" 
                                + ",\"ReferenceId\": \"" + sRefID + "\"" 
                                + ",\"RefreshRate\": 300" 
                                + "}");
                // Sent as a POST on the 40-second client. Any failure reaches init_command in the
                // flat ErrorCode/Message shape, because the URL contains "/charts".
                SendRequest(sRefID, requestString, req, init_command, false);
            }

            return sRefID;
        }

        // RT HistoricalDataProvider Unsubscribe   
        public static void Unsubscribe_RT(string refID, Action<string> on_cancelled_command)
        {
            // The DELETE path is context ID followed by reference ID, matching the pair sent in
            // Subscribe_RT. A different context would leave the subscription running.
            string requestString = GetTradingServerURL() + "chart/v1/charts/subscriptions/" + GetContextID() + "/" + refID;

            // numTry 0 allows three retries when the body carries an error code. The main client
            // is used, matching the client that created the subscription.
            CancelRequest(requestString, on_cancelled_command, 0, false);
        }

        /// <summary>
        /// Subscribes to info prices for one asset type and a UIC list, which is sent as a quoted
        /// string. The returned reference ID is what Unsubscribe_InfoPricesRT expects.
        /// </summary>
        public static string Subscribe_InfoPricesRT(string AccountKey
                                        , string AssetType
                                        , string Uics
                                        , Action<string> init_command = null)
        {
            string sRefID = GetNextRefID("IP");

            string requestString = GetTradingServerURL() + "trade/v1/infoprices/subscriptions";

            Log("Subscribe_InfoPricesRT AssetType= " + AssetType + " Uics= " + Uics + " sRefID= " + sRefID);
            string req = ("{\"Arguments\": " 
                                + "{" 
                                    + (AccountKey.Length > 0 ? "\"AccountKey\": \"" + AccountKey + "\"," : "")
                                    + "\"AssetType\": \"" + AssetType + "\"" 
                                    + ",\"FieldGroups\": [\"DisplayAndFormat\",\"PriceInfo\",\"PriceInfoDetails\",\"Quote\"]" 
                                    + ",\"Uics\": \"" + Uics + "\"}" 
                        + ",\"ContextId\": \"" + GetContextID()+ "\""
                        + ",\"ReferenceId\": \"" + sRefID + "\"" 
                        + ",\"RefreshRate\": 300"
                        + "}");
            SendRequest(sRefID, requestString, req, init_command, false);

            return sRefID;
        }

        /// <summary>
        /// Cancels an info-price subscription without a callback, so its outcome appears only in
        /// the log.
        /// </summary>
        public static void Unsubscribe_InfoPricesRT(string refID)
        {
            Log("Unsubscribe_InfoPricesRT sRefID= " + refID);
            string requestString = GetTradingServerURL() + "trade/v1/infoprices/subscriptions/" + GetContextID() + "/" + refID;
            CancelRequest(requestString, null, 0, false);
        }

        /// <summary>
        /// Opens an activity stream for account fundings, margin calls, orders and positions,
        /// including sub-accounts, from FromTime onward. The request goes on the 5-second
        /// subscription client. refID is set only after SendRequest has started the request; the
        /// response arrives later through command.
        /// </summary>
        public static void SubscribeAccountEvents( 
                                         string ClientKey
                                        , ref string refID
                                        , DateTime FromTime
                                        , Action<string> command)
        {
            string sRefID = GetNextRefID("AS");

            DateTime fromTime = FromTime;
            // FromDateTime uses GetReqDateStr, which keeps plain colons because the value sits
            // inside a JSON body, not in a URL.
            string req = ("{\"Arguments\": {" 
                            + "\"Activities\": [\"AccountFundings\", \"MarginCalls\", \"Orders\", \"Positions\"]"
                            + ", \"ClientKey\": \"" + ClientKey + "\""
                            + ",\"FieldGroups\": [\"DisplayAndFormat\", \"ExchangeInfo\"]"
                            + ", \"FromDateTime\": \"" + GetReqDateStr(fromTime) + "\""
                            + ",\"IncludeSubAccounts\": true"
                        + "},\"ContextId\": \"" + GetContextID() + "\""
                        + ",\"ReferenceId\": \"" + sRefID + "\""                                                            
                        + ",\"RefreshRate\": 300"
                        + "}");

            string requestString = GetTradingServerURL() + "ens/v1/activities/subscriptions";
            SendRequest(sRefID, requestString, req, command, true);

            Log("SubscribeAccountEvents req= " + req + " args= " + req + " sRefID= " + sRefID);
            refID = sRefID;
        }

        /// <summary>
        /// Deletes the activity subscription named by refID under the shared context, using the
        /// same subscription client. command receives the response body, or the error body after
        /// three retries.
        /// </summary>
        public static void UnsubscribeAccountEvents( 
                                         string refID
                                        , Action<string> command)
        {
            string requestString = GetTradingServerURL() + "ens/v1/activities/subscriptions/" + GetContextID() + "/" + refID;
            CancelRequest(requestString, command, 0, true);
            Log("UnsubscribeAccountEvents refID= " + refID);
        }

        /// <summary>
        /// Subscribes to the client's open orders on the subscription client. Only ClientKey is
        /// sent as an argument.
        /// </summary>
        public static void SubscribeOpenOrdersEvents(
                                        string ClientKey
                                        , ref string refID
                                        , Action<string> command)
        {
            string sRefID = GetNextRefID("OS");

            string req = ("{\"Arguments\": {" + "\"ClientKey\": \"" + ClientKey + "\"}"
                        + ",\"ContextId\": \"" + GetContextID() + "\""
                        + ",\"ReferenceId\": \"" + sRefID + "\""
                        + ",\"RefreshRate\": 300"
                        + "}");

            string requestString = GetTradingServerURL() + "port/v1/orders/subscriptions";
            SendRequest(sRefID, requestString, req, command, true);

            Log("SubscribeOpenOrdersEvents req= " + req + " args= " + req + " sRefID= " + sRefID);
            refID = sRefID;
            
        }

        /// <summary>
        /// Cancels the open-order subscription named by refID, using the same path layout and
        /// client as the subscribe call.
        /// </summary>
        public static void UnsubscribeOpenOrdersEvents(
                                          string refID
                                        , Action<string> command)
        {
            string requestString = GetTradingServerURL() + "port/v1/orders/subscriptions/" + GetContextID() + "/" + refID;
            CancelRequest(requestString, command, 0, true);
            Log("UnsubscribeOpenOrdersEvents refID= " + refID);
        }

        /// <summary>
        /// Subscribes to balance updates for one account of a client on the subscription client.
        /// The fixed Tag groups this subscription under "MyBalancesRelatedSubscriptions".
        /// </summary>
        public static void SubscribeBalancesEvents(
                                          string ClientKey
                                        , string AccountKey
                                        , ref string refID
                                        , Action<string> command)
        {
            string sRefID = GetNextRefID("BS");

            string req = ("{\"Arguments\": "
                        + "{"
                            + "\"AccountKey\": \"" + AccountKey + "\""
                            + ",\"ClientKey\": \"" + ClientKey + "\""
                        + "}" 
                        + ",\"ContextId\": \"" + GetContextID() + "\""
                        + ",\"ReferenceId\": \"" + sRefID + "\""                        
                        + ",\"RefreshRate\": 300"
                        + ",\"Tag\": \"MyBalancesRelatedSubscriptions\""
                        + "}");

            string requestString = GetTradingServerURL() + "port/v1/balances/subscriptions";
            SendRequest(sRefID, requestString, req, command, true);
            
            Log("SubscribeBalancesEvents req= " + req + " args= " + req + " sRefID= " + sRefID);
            refID = sRefID;
        }

        /// <summary>
        /// Cancels the balance subscription named by refID under the shared context.
        /// </summary>
        public static void UnsubscribeBalancesEvents(
                                           string refID
                                        , Action<string> command)
        {
            string requestString = GetTradingServerURL() + "port/v1/balances/subscriptions/" + GetContextID() + "/" + refID;
            CancelRequest(requestString, command, 0, true);
            Log("UnsubscribeBalancesEvents refID= " + refID);
        }

        /// <summary>
        /// Subscribes to net positions for one account, asking for the NetPositionView and
        /// NetPositionBase field groups. The request goes on the subscription client.
        /// </summary>
        public static void SubscribePositionEvents(
                                         string ClientKey
                                        , string AccountKey
                                        , ref string refID
                                        , Action<string> command)
        {
            string sRefID = GetNextRefID("PS");

            string req = ("{\"Arguments\": "
                                + "{"
                                    + "\"ClientKey\": \"" + ClientKey + "\""                          
                                    + ",\"AccountKey\": \"" + AccountKey + "\""
                                    + ",\"FieldGroups\": [\"NetPositionView\", \"NetPositionBase\"]" //Netting positions FieldGroups
                                + "}"
                        + ",\"ContextId\": \"" + GetContextID() + "\""
                        + ",\"ReferenceId\": \"" + sRefID + "\""                        
                        + ",\"RefreshRate\": 300"
                        + ",\"Format\": \"application/json\""
                        + "}");

            string requestString = GetTradingServerURL() + "port/v1/netpositions/subscriptions";
            Log("SubscribePositionEvents req= " + requestString + " args= " + req + " sRefID= " + sRefID);
            SendRequest(sRefID, requestString, req, command, true);

            refID = sRefID;
        }

        /// <summary>
        /// Cancels a net-position subscription. The path must match the one used by
        /// SubscribePositionEvents, or the DELETE addresses a different resource.
        /// </summary>
        public static void UnsubscribePositionEvents(
                                           string refID
                                        , Action<string> command)
        {
            string requestString = GetTradingServerURL() + "port/v1/netpositions/subscriptions/" + GetContextID() + "/" + refID;

            CancelRequest(requestString, command, 0, true);
            Log("UnsubscribePositionEvents refID= " + refID);
        }

        /// <summary>
        /// Subscribes to closed positions. Unlike the other portfolio subscriptions, this one is
        /// sent on the 40-second main client (subscrClient false).
        /// </summary>
        public static void SubscribeClosedPositionEvents(
                                         string ClientKey
                                        , string AccountKey
                                        , ref string refID
                                        , Action<string> command)
        {
            string sRefID = GetNextRefID("CPS");

            string req = ("{\"Arguments\": "
                                + "{"
                                    + "\"ClientKey\": \"" + ClientKey + "\""                          
                                    + ",\"AccountKey\": \"" + AccountKey + "\""
                                    + ",\"FieldGroups\": [\"ClosedPosition\", \"DisplayAndFormat\"]" //ClosedPosition FieldGroups
                                + "}"
                        + ",\"ContextId\": \"" + GetContextID() + "\""
                        + ",\"ReferenceId\": \"" + sRefID + "\""
                        + ",\"RefreshRate\": 300"
                        + ",\"Format\": \"application/json\""
                        + "}");

            string requestString = GetTradingServerURL() + "port/v1/closedpositions/subscriptions";
            Log("SubscribeClosedPositionEvents req= " + requestString + " args= " + req + " sRefID= " + sRefID);
            SendRequest(sRefID, requestString, req, command, false);

            refID = sRefID;
        }

        /// <summary>
        /// Uses CancelRequest's defaults: numTry 0 and the main client, which is the client the
        /// subscription was created on.
        /// </summary>
        public static void UnsubscribeClosedPositionEvents(
                                           string refID
                                        , Action<string> command)
        {
            string requestString = GetTradingServerURL() + "port/v1/closedpositions/subscriptions/" + GetContextID() + "/" + refID;
            CancelRequest(requestString, command);
            Log("UnsubscribeClosedPositionEvents refID= " + refID);
        }

        /// <summary>
        /// Pages through the client's open orders at 100 records per page. command receives each
        /// page's JSON, or error JSON, and then FINISH_STATUS after the last page.
        /// </summary>
        public static void UpdateOpenOrders(
                                         string clientKey
                                        , Action<string> command)
        {
            string requestString = GetTradingServerURL() + "port/v1/orders/"
                                                + "?$top=100" //restrict number of records to be retrieved per each request
                                                + "&ClientKey=" + clientKey;
            MakeSequenceHttpRequests(requestString, command);
        }

        /// <summary>
        /// Same paging scheme as UpdateOpenOrders, applied to net positions.
        /// </summary>
        public static void UpdateOpenPositions(
                                         string clientKey
                                        , Action<string> command)
        {
            string requestString = GetTradingServerURL() + "port/v1/netpositions/"
                                                + "?$top=100" //restrict number of records to be retrieved per each request
                                                + "&ClientKey=" + clientKey;
            MakeSequenceHttpRequests(requestString, command);
        }

        /// <summary>
        /// Same paging scheme, applied to the exchange reference list.
        /// </summary>
        public static void UpdateAllExchanges(
                                         string clientKey
                                        , Action<string> command)
        {

            string requestString = GetTradingServerURL() + "ref/v1/exchanges/"
                                                + "?$top=100" //restrict number of records to be retrieved per each request
                                                + "&ClientKey=" + clientKey;
            MakeSequenceHttpRequests(requestString, command);
        }

        // Returns true if any order or position found
        public static bool IsAnyOrderPositionExist(string clientKey)
        {
            // Two blocking probes, each asking for only one record and reading the "__count"
            // total: orders first, then net positions. The method returns true as soon as either
            // total is above zero.
            string requestString = GetTradingServerURL() + "port/v1/orders/"
                                                + "?$top=1" //restrict number of records to be retrieved per each request
                                                + "&ClientKey=" + clientKey;

            InfoRequestStatus status = new InfoRequestStatus();

            var responseString = MakeRequest(requestString
                                                , ""
                                                , "GET"
                                                , null
                                                , ref status
                                                );

            var serializer = new JavaScriptSerializer();

            CountOfRecordsData count_data = new CountOfRecordsData();
            // Any parse failure falls through to the next probe, and after the last probe the
            // result is false. This includes the "" that MakeRequest returns when a request fails
            // or is skipped: that text either throws or leaves count_data null, and the null then
            // throws on __count inside the try.
            try
            {
                count_data = serializer.Deserialize<CountOfRecordsData>(responseString);
                if (count_data.__count > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            requestString = GetTradingServerURL() + "port/v1/netpositions/"
                                                + "?$top=1" //restrict number of records to be retrieved per each request
                                                + "&ClientKey=" + clientKey;

            status = new InfoRequestStatus();

            responseString = MakeRequest(requestString
                                                , ""
                                                , "GET"
                                                , null
                                                , ref status
                                                );

            try
            {
                count_data = serializer.Deserialize<CountOfRecordsData>(responseString);
                if (count_data.__count > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        //---------------------------------------------------------------------
        public static void PostMarketOrder(string account
                                        , string requestParams
                                        , Action<string> command = null)
        {
            string requestString = GetTradingServerURL() + "trade/v2/orders";
            MakeRequest(requestString, requestParams, command);
        }

        /// <summary>
        /// Sends requestParams as a PATCH to the orders endpoint on the main client. The response
        /// body, or error JSON, goes to command.
        /// </summary>
        public static void ModifyOrder(string account
                                        , Int64 orderID
                                        , string requestParams
                                        , Action<string> command = null)
        {
            string requestString = GetTradingServerURL() + "trade/v2/orders";
            PatchRequest(orderID.ToString(), requestString, requestParams, command);

        }

        /// <summary>
        /// Sends a DELETE for the order with the account key in the query. An error-coded body is
        /// retried up to three times at 100 ms intervals before command receives it.
        /// </summary>
        public static void CancelOrder(string account
                                        , Int64 orderID
                                        , Action<string> command )
        {
            string requestString = GetTradingServerURL() + "trade/v2/orders/" + orderID.ToString() + "/?AccountKey=" + account;
            CancelRequest(requestString, command);
        }

        //---------------------------------------------------------------------
        public static List<InstrumentListData> GetInstrumentsByKeywords(string keywords, string assetType)
        {
            List<InstrumentListData> res = new List<InstrumentListData>();

            string requestString = GetTradingServerURL() + "ref/v1/instruments/"
                                                + "?$top=1000" //restrict number of records to be retrieved per each request
                                                + "&AssetTypes=" + assetType;
            requestString += "&IncludeNonTradable=true";
            // A keyword of "*" means no keyword filter: the Keywords parameter is left out, so the
            // search covers all instruments of that asset type.
            if ("*" != keywords)
            {
                requestString += "&Keywords=" + keywords;
            }

            InfoRequestStatus status = new InfoRequestStatus();

            var responseString = MakeRequest(requestString, "", "GET", null, ref status, 60000 /*1 minute timeout*/);
            if (assetType == "CfdOnFutures")
            {
                Log("!!!!CfdOnFutures requestString= " + requestString + " responseString= " + responseString);
            }

            var serializer = new JavaScriptSerializer();
            while(true)
            {
                var instrument_list_obj = serializer.Deserialize<InstrumentListData>(responseString);
                if (instrument_list_obj == null)
                    break;
                if (instrument_list_obj.Data.Count > 0)
                {
                    res.Add(instrument_list_obj);
                }

                if (instrument_list_obj.__next == null)
                    break;

                // The "__next" link is a complete URL and replaces the request string. The same
                // status object is reused, so the flags reflect only the most recent page.
                requestString = instrument_list_obj.__next;
                responseString = MakeRequest(requestString, "", "GET", null, ref status, 60000 /*1 minute timeout*/);
            }

            return res;
        }

        /// <summary>
        /// Requests underlying details for a UIC list through the paging path. For CfdOnIndex the
        /// search covers both StockIndex and ContractFutures; every other asset type searches
        /// ContractFutures only.
        /// </summary>
        public static void GetUnderlInfo(
                                         string uics
                                        , string assetType
                                        , Action<string> command)
        {
            string requestString;
            if (assetType == "CfdOnIndex")
            {
                requestString = GetTradingServerURL()
                                                + "ref/v1/instruments/details/"
                                                + "?$top=1000"
                                                + "&AssetTypes=StockIndex,ContractFutures"
                                                + "&Uics=" + uics;
            }
            else
            {
             requestString = GetTradingServerURL()
                                            + "ref/v1/instruments/details/"
                                            + "?$top=1000"
                                            + "&AssetTypes=ContractFutures"
                                            + "&Uics=" + uics;
            }

            MakeSequenceHttpRequests(requestString, command);
        }

        /// <summary>
        /// Splits every instrument identifier into comma-separated UIC batches. A batch is sent
        /// once its URL grows past 2000 characters, and the rest go in a final request. All batches
        /// use the asset type of the first instrument in the first list, so the input should hold
        /// one asset type. The shared reqResp table makes FINISH_STATUS reach command once, after
        /// the last batch finishes.
        /// </summary>
        public static void RequestSymbolAttrs(List<InstrumentListData> InstrListData, Action<string> command)
        {
            if (InstrListData.Count > 0)
            {
                // Reads InstrListData[0].Data[0], so a first list with an empty Data array throws
                // here.
                string requestString = GetTradingServerURL() 
                                                    + "ref/v1/instruments/details/"
                                                    + "?$top=1000"
                                                    + "&AssetTypes=" + InstrListData[0].Data[0].AssetType
                                                    + "&Uics="
                                                    ;
                string requestStringSrc = requestString;
                Dictionary<Int64, Int64> reqResp = new Dictionary<Int64, Int64>();
                Int64 idRequestSrc = 0;
                foreach (InstrumentListData list in InstrListData)
                {
                    foreach (InstrumentListElem_v1 instrInfo in list.Data)
                    {
                        requestString += instrInfo.Identifier.ToString();
                        
                        // No comma follows the very last identifier, so the final URL never ends
                        // in a trailing separator.
                        if (instrInfo != list.Data.Last() || list != InstrListData.Last())
                        {
                            // Checked only after an identifier has been added. For example, once a
                            // URL reaches 2003 characters it is sent as batch n, and the string is
                            // reset to the prefix for the next identifier. Sending stops before
                            // the URL grows much past 2000 characters.
                            if (requestString.Length > 2000)
                            {
                                Log("SYMBOL_ATTRS requestString= " + requestString);
                                // Each batch gets the next number, and MakeSequenceHttpRequests
                                // records that number in reqResp before its first await. Batches
                                // sent later are therefore already counted when earlier ones
                                // finish.
                                idRequestSrc++;
                                MakeSequenceHttpRequests(requestString, command, idRequestSrc, reqResp);
                                requestString = requestStringSrc;
                            }
                            else
                            {
                                requestString += ",";
                            }
                        }
                    }
                }
                Log("SYMBOL_ATTRS_FIN requestString= " + requestString);
                // The final batch is always sent. If a batch was flushed right before the last
                // identifier, this request carries only that one UIC.
                idRequestSrc++;
                MakeSequenceHttpRequests(requestString, command, idRequestSrc, reqResp);
            }
        }

        /// <summary>
        /// Starts one history request for a symbol in the comma-separated form that ParseSymbolName
        /// reads. If the symbol parses but SendHTRequest declines it, init_command receives "" so
        /// the caller is not left waiting. If parsing fails, nothing is sent or reported. The
        /// completion table is created here on first use.
        /// </summary>
        public void SubscribeSymbolHT(int id, string curPair, string granularity
                                        , DateTime start
                                        , DateTime finish
                                        , string candle_fmt
                                        , int dailyAlignment, int alignmentTimezone
                                        , Action<string> init_command)
        {
            if (htCompletedRequests == null)
            {
                htCompletedRequests = new Dictionary<int, DateTime>();
            }

            string AssetType = "";
            string Uic = "";
            string ForwardDate = "";

            if (ParseSymbolName(curPair, ref AssetType, ref Uic, ref ForwardDate))
            {
                if (!SendHTRequest(id, curPair, AssetType, Uic, ForwardDate, granularity
                                                , start
                                                , finish
                                                , init_command))
                {
                    if (init_command != null)
                        m_Events.Invoke(init_command, "");
                }
            }
        }

        /// <summary>
        /// Builds a chart GET that asks for cnt bars at the given horizon, ending at finish.
        /// Returns false without sending when the HTTP clients are missing or the asset type is
        /// FxForwards.
        /// </summary>
        bool SendHTRequest(int id, string Symbol, string AssetType, string Uic, string ForwardDate, string granularity
                                    , DateTime start
                                    , DateTime finish
                                    , Action<string> init_command)
        {
            if (!CheckHttpCreated())
                return false;

            if ("FxForwards" == AssetType)
            {
                return false;
            }
            // Request to Default URL with GET operation
            string sTimeFrom = GetDateStr(start);
            // For horizon "1440" the end time is moved one day later, so bars up to the end of the
            // finish day are included.
            string sTimeTo = GetDateStr(finish.AddDays(granularity == "1440" ? 1 : 0));

            // For horizon "1" the bar count is the number of minutes in the range; for any other
            // horizon it is whole days plus one. For example, a range from midnight to midnight
            // two days later gives 2880 at "1", which is capped to 1200, and 3 at "1440". A finish
            // before start gives a count below 1, which is raised to 1.
            int cnt = (int)(granularity == "1" ? (finish - start).TotalMinutes : (finish - start).TotalDays + 1);
            if (cnt < 1)
                cnt = 1;
            if (cnt > 1200)
                cnt = 1200;

            // Mode=UpTo with Time=sTimeTo asks for cnt bars ending at that time. The time has been
            // formatted by GetDateStr with escaped colons because it is part of the query string.
            string requestString = GetTradingServerURL()
                                    + "chart/v1/charts/"
                                    + "?AssetType=" + AssetType
                                    + "&Count=" + cnt
                                    + "&Horizon=" + granularity
                                    + "&Mode=UpTo"
                                    + "&Time=" + sTimeTo
                                    + "&Uic=" + Uic
                                ;
            Log("HT_REQ_STR= " + requestString);

            // Sent as a GET (sendAsPost false) on the main client with no body. Because the URL
            // contains "/charts", failures come back in the flat error shape.
            SendRequest(id.ToString(), requestString, "", init_command, false, false);
            return true;
        }

        /// <summary>
        /// Forgets the completion entry for id and always returns RES_OK. It sends no cancel to the
        /// server. If the table was never created, the exception is swallowed.
        /// </summary>
        public int UnsubscribeSymbolHT(int id)
        {
            try
            {
                Log("UnsubscribeSymbolHT id= " + id);

                Log("UnsubscribeSymbolHT Start id= " + id);
                htCompletedRequests.Remove(id);
                Log("UnsubscribeSymbolHT Finish id= " + id);
            }
            catch (Exception)
            {
            }
            return RES_OK;
        }

        /// <summary>
        /// Drops completion entries that are more than 30 seconds old. For example, an entry
        /// stamped 12:00:00 UTC is removed by a call made at 12:00:31. Keys are gathered first
        /// because removing entries while enumerating the dictionary would throw. Returns false
        /// only when the table has never been created.
        /// </summary>
        public bool CheckTimeotedHTRequests()
        {
            if (htCompletedRequests == null)
            {
                return false;
            }

            List<int> remList = new List<int>();

            foreach (int k in htCompletedRequests.Keys)
            {
                if (htCompletedRequests[k].AddSeconds(REQ_CLEAR_INFO_TIMEOUT) < DateTime.UtcNow)
                {
                    remList.Add(k);
                }
            }

            foreach (int k in remList)
            {
                htCompletedRequests.Remove(k);
            }

            return true;
        }

        /// <summary>
        /// Sends an HTTP DELETE. When the body deserializes to an error with an ErrorCode, it waits
        /// 100 ms and calls itself again with numTry + 1. Tries 0, 1 and 2 retry, and try 3 passes
        /// the error body to command, so at most four DELETEs are sent. A body without an ErrorCode
        /// goes straight to command. A body that fails to parse, and any transport error, is only
        /// logged, so command is not called.
        /// </summary>
        static async void CancelRequest(string requestString, Action<string> command = null, int numTry = 0, bool subscrClient = false)
        {
            if (CheckHttpCreated() == false)
                return;

            Uri requestUri = new Uri(requestString);

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, requestUri))
            {
                // Add headers
                SetRequestHeaders(request.Headers);

                try
                {
                    HttpResponseMessage response = subscrClient ? await httpSubscrClient.SendAsync(request) : await httpClient.SendAsync(request);
                    var content = await response.Content.ReadAsStringAsync();
                    Log("CancelRequest= " + content.ToString() + " reqStr= " + requestString);

                    var serializer = new JavaScriptSerializer();
                    OrderErrorInfo_v2 order_error_info = null;
                    try
                    {
                        order_error_info = serializer.Deserialize<OrderErrorInfo_v2>(content);
                        if (order_error_info != null && order_error_info.ErrorCode != null)
                        {
                            Log("CancelReject!!! requestString= " + requestString + " msg= " + order_error_info.Message + " numTry= " + numTry);
                            if (numTry < 3)
                            {
                                Thread.Sleep(100);
                                // The retry is not awaited. The retried call takes over
                                // responsibility for invoking command, and this call returns at
                                // once.
                                CancelRequest(requestString, command, numTry + 1, subscrClient);
                                return;
                            }
                            if (command != null)
                            {
                                m_Events.Invoke(command, content.ToString());
                            }
                        }
                        else if (command != null)
                        {
                            m_Events.Invoke(command, content.ToString());
                        }
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (HttpRequestException e)
                {
                    Log("!!!CancelRequest error " + e.Message);
                    //We ignore HttpRequestException for CancelRequest
                }
                catch (Exception e)
                {
                    Log("!!!CancelRequest error " + e.Message);
                    //We ignore Exception for CancelRequest
                }
            }
        }

        // Make POST request
        static void MakeRequest(string requestString, string postData, Action<string> command = null, int timeout = 40000)
        {
            bool unauth = false;
            bool tooManyReqs = false;
            var responseString = MakeRequestWithErrors(requestString
                                                , ""
                                                , "POST"
                                                , postData
                                                , ref unauth
                                                , ref tooManyReqs
                                                , timeout
                                                );

            if (command != null)
            {
                m_Events.Invoke(command, responseString.ToString());
            }
        }

        // Make POST request
        static async void SendRequest(string ID, string requestString, string postData, Action<string> command = null, bool subscrClient = false, bool sendAsPost = true)
        {
            if (CheckHttpCreated() == false)
                return;

            Uri requestUri = new Uri(requestString);
            // Chart callbacks expect the flat ErrorCode/Message error shape; all other callbacks
            // get the nested ErrorInfo shape.
            bool bSymbolRequest = requestString.Contains("/charts");

            using (HttpRequestMessage request = new HttpRequestMessage(sendAsPost ? HttpMethod.Post : HttpMethod.Get, requestUri))
            {
                // Add headers
                SetRequestHeaders(request.Headers);

                // Post data
                if (postData.Length > 0)
                {
                    request.Content = new StringContent(postData, System.Text.Encoding.UTF8, "application/json");
                }

                try
                {
                    HttpResponseMessage response = subscrClient ? await httpSubscrClient.SendAsync(request) : await httpClient.SendAsync(request);
                    var content = await response.Content.ReadAsStringAsync();
                    Log("HttpSendRequest= requestString= " + requestString + " response= " + content.ToString());

                    if (command != null)
                    {
                        m_Events.Invoke(command, content.ToString());
                    }
                }
                catch (HttpRequestException e)
                {
                    Log("!!!SendRequest error " + e.Message);
                    if (command != null)
                    {
                        m_Events.Invoke(command, bSymbolRequest ? GetErrorSymbolData(e) : GetErrorData(e));
                    }
                }
                catch (Exception e)
                {
                    Log("!!!SendRequest error " + e.Message);
                    if (command != null)
                    {
                        m_Events.Invoke(command, bSymbolRequest ? GetErrorSymbolData(e) : GetErrorData(e));
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one page, hands it to command, then follows a non-empty "__next" link with a
        /// recursive call. When a page has no next link, its batch is done. With reqs null the
        /// chain finishes at once; with reqs set, the batch number is removed and FINISH_STATUS is
        /// sent only once the table is empty. For example, batches {1,2}: when 1 ends, one batch is
        /// still open and nothing is sent; when 2 ends, the table is empty and command receives
        /// FINISH_STATUS.
        /// </summary>
        public static async void MakeSequenceHttpRequests(string requestString, Action<string> command = null, Int64 num = 0, Dictionary<long, long> reqs = null)
        {
            if (CheckHttpCreated() == false)
                return;

            Uri requestUri = new Uri(requestString);
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri))
            {
                // Add headers
                SetRequestHeaders(request.Headers);
                string responseString = "";

                try
                {
                    if (reqs != null)
                    {
                        // Registers this batch before the first await, so a sibling batch that
                        // finishes quickly cannot empty the table while this one is still running.
                        reqs[num] = num;
                    }
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    var content = await response.Content.ReadAsStringAsync();
                    responseString = content.ToString();
                    // Instrument responses are not logged.
                    if(requestString.Contains("/instruments") == false)
                        Log("HttpGetRequest requestString= " + requestString + " response= " + responseString);

                    
                    if (command != null)
                    {
                        m_Events.Invoke(command, responseString);
                    }
                }
                catch (Exception e)
                {
                    Log("!!!MakeSequenceHttpRequests error " + e.Message);
                    if (command != null)
                    {
                        m_Events.Invoke(command, GetErrorData(e));
                    }
                }

                //Continiue requests if any
                var serializer = new JavaScriptSerializer();
                try
                {
                    // Runs after both the success and failure paths. If the response cannot be
                    // parsed, the method returns without sending FINISH_STATUS and without
                    // removing the batch from reqs.
                    RequestNextData rawResultNext = serializer.Deserialize<RequestNextData>(responseString);
                    if (rawResultNext != null && rawResultNext.__next != null)
                    {
                        if (rawResultNext.__next.Length > 0)
                        {
                            // Follow-up pages are requested without num and reqs, so the last page
                            // of a follow-up chain sends FINISH_STATUS by itself.
                            MakeSequenceHttpRequests(rawResultNext.__next, command);
                        }
                        else
                        {
                            bool fin = false;
                            if (reqs != null)
                            {
                                reqs.Remove(num);
                                fin = reqs.Count == 0;
                            }
                            else
                            {
                                fin = true;
                            }
                            if (command != null && fin)
                            {
                                m_Events.Invoke(command, GetFinishStatus());
                            }
                        }
                    }
                    else
                    {
                        bool fin = false;
                        if (reqs != null)
                        {
                            reqs.Remove(num);
                            fin = reqs.Count == 0;
                        }
                        else
                        {
                            fin = true;
                        }
                        if (command != null && fin)
                        {
                            m_Events.Invoke(command, GetFinishStatus());
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        // Make POST request
        static async void PostRequest(string requestString, string postData, Action<string> command = null)
        {
            if (CheckHttpCreated() == false)
                return;

            Uri requestUri = new Uri(requestString);
            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), requestUri))
            {
                // Add headers
                SetRequestHeaders(request.Headers);

                // Post data
                if (postData.Length > 0)
                {
                    request.Content = new StringContent(postData, System.Text.Encoding.UTF8, "application/json");
                }

                try
                {
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    var content = await response.Content.ReadAsStringAsync();
                    Log("HttpPostRequest= requestString= " + requestString + " response= " + content.ToString());

                    if (command != null)
                    {
                        m_Events.Invoke(command, content.ToString());
                    }
                }
                catch (HttpRequestException e)
                {
                    Log("!!!PostRequest error " + e.Message);
                    if (command != null)
                    {
                        m_Events.Invoke(command, GetErrorData(e));
                    }
                }
                catch (Exception e)
                {
                    Log("!!!PostRequest error " + e.Message);
                    if (command != null)
                    {
                        m_Events.Invoke(command, GetErrorData(e));
                    }
                }
            }
        }

        /// <summary>
        /// Sends a PATCH with a JSON body on the main client. Non-success responses reach command
        /// as their raw body, and transport failures as nested ErrorInfo JSON. ID does not affect
        /// the request.
        /// </summary>
        static async void PatchRequest(string ID, string requestString, string postData, Action<string> command = null)
        {
            if (CheckHttpCreated() == false)
                return;

            Uri requestUri = new Uri(requestString);
            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri))
            {
                // Add headers
                SetRequestHeaders(request.Headers);

                // Post data
                if (postData.Length > 0)
                {
                    request.Content = new StringContent(postData, System.Text.Encoding.UTF8, "application/json");
                }

                try
                {
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    var content = await response.Content.ReadAsStringAsync();
                    Log("HttpPatchRequest= requestString= " + requestString + " response= " + content.ToString());

                    if (command != null)
                    {
                        m_Events.Invoke(command, content.ToString());
                    }
                }
                catch (HttpRequestException e)
                {
                    Log("!!!PatchRequest error " + e.Message);
                    if (command != null)
                    {
                        m_Events.Invoke(command, GetErrorData(e));
                    }
                }
                catch (Exception e)
                {
                    Log("!!!PatchRequest error " + e.Message);
                    if (command != null)
                    {
                        m_Events.Invoke(command, GetErrorData(e));
                    }
                }
            }
        }

        /// <summary>
        /// Blocking request that reports 401 and 429 through ref flags and returns error text
        /// instead of "" where it can. That text is the server's error body, generated "Forbidden"
        /// JSON for 403, or generated JSON for non-web exceptions. Status codes are found by
        /// searching the exception message for text such as "(429)", which is how .NET
        /// HttpWebRequest words protocol errors.
        /// </summary>
        static string MakeRequestWithErrors(string requestString, String Host, string method, string postData, ref bool unauth, ref bool tooManyReqs, int timeout = 40000)
        {
            unauth = false;
            tooManyReqs = false;
            // Shared throttle window: after a 429 at 10:00:00, every call made before 10:02:00
            // returns "" at once with tooManyReqs set, and no network traffic is sent.
            if (lastTooManyRequestsTime.AddMinutes(2) > DateTime.Now)
            {
                tooManyReqs = true;
                Log("MakeRequestWithErrors SKIP!!!! requestString= " + requestString + " method= " + method + " postData= " + postData);
                return "";
            }
            var responseString = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                Set_HTTP_Header(ref request);

                if (Host.Length > 0)
                {
                    request.Host = Host;
                }
                request.Method = method;
                request.Timeout = timeout;

                // Write body
                if (method == "POST" || method == "PATCH" || method == "PUT" && postData != null)
                {
                    Byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                    request.ContentType = "application/json";
                    request.ContentLength = data.Length;
                    using (Stream sr = request.GetRequestStream())
                    {
                        sr.Write(data, 0, data.Length);
                        sr.Close();
                    }
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    responseString = reader.ReadToEnd().Trim();
                    response.Close();
                    reader.Close();
                }
            }
            catch (WebException webException)
            {
                Log("!!!!WebException");
                if (webException.Message != null)
                {
                    Log("!!!!WebException Message= " + webException.Message + " req= " + requestString);
                }
                if (webException.Response != null)
                {
                    Log("!!!!!WebException Message= " + webException.Message + " req= " + requestString);
                    if (webException.Message.Contains("(429)"))
                    {
                        tooManyReqs = true;
                        lastTooManyRequestsTime = DateTime.Now;
                    }
                    if (webException.Message.Contains("(401)"))
                        unauth = true;
                    // A 409 conflict blocks the calling thread for one second before returning,
                    // which spaces out the caller's next attempt.
                    if (webException.Message.Contains("(409)"))
                    {
                        Thread.Sleep(1000);
                    }
                }

                // The server's error body, read only for protocol errors, becomes the return
                // value. A 403 replaces it with a fixed "Forbidden" ErrorInfo JSON.
                responseString = GetErrorData(webException);
                if (webException.Message != null && webException.Message.Contains("(403)"))
                    responseString = GetErrorDataMsg("Forbidden");

            }
            catch (System.Exception e)
            {
                Log("!!!!Exception");
                responseString = GetErrorData(e);
            }

            return responseString;
        }

        /// <summary>
        /// Blocking request that resets status and then sets its flags: reqTimeouted from the
        /// exception status, and unauth, tooManyReqs and notFounded from the message codes 401, 429
        /// and 404. Unlike MakeRequestWithErrors, any failure returns "", so callers must rely on
        /// status. Error responses other than 409 are also reported through the error callback by
        /// SendWebError.
        /// </summary>
        static string MakeRequest(string requestString, String Host, string method, string postData, ref InfoRequestStatus status, int timeout = 40000)
        {
            status.Reset();
            // The same two-minute 429 window as MakeRequestWithErrors, with status.tooManyReqs set
            // so callers can tell a skip from an empty reply.
            if (lastTooManyRequestsTime.AddMinutes(2) > DateTime.Now)
            {
                status.tooManyReqs = true;
                Log("MakeRequest SKIP!!!! requestString= " + requestString + " method= " + method + " postData= " + postData);
                return "";
            }

            var responseString = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                Set_HTTP_Header(ref request);

                if (Host.Length > 0)
                {
                    request.Host = Host;
                }
                // Requests connection reuse across these blocking calls, which
                // MakeRequestWithErrors does not set explicitly.
                request.KeepAlive = true;
                request.Method = method;
                request.Timeout = timeout;

                // Write body
                if (method == "POST" || method == "PATCH" || method == "PUT" && postData != null)
                {
                    Byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                    request.ContentType = "application/json";
                    request.ContentLength = data.Length;
                    using (Stream sr = request.GetRequestStream())
                    {
                        sr.Write(data, 0, data.Length);
                        sr.Close();
                    }
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    responseString = reader.ReadToEnd().Trim();
                    response.Close();
                    reader.Close();
                }
            }
            catch (WebException webException)
            {
                Log("!!!!WebException");
                if (WebExceptionStatus.Timeout == webException.Status)
                    status.reqTimeouted = true;

                if (webException.Message != null)
                {
                    Log("!!!!WebException Message= " + webException.Message + " req= " + requestString + " status= " + webException.Status);
                }
                if (webException.Response != null)
                {
                    Log("!!!!!WebException Message= " + webException.Message + " req= " + requestString + " status= " + webException.Status);
                    if (webException.Message.Contains("(429)"))
                    {
                        status.tooManyReqs = true;
                        lastTooManyRequestsTime = DateTime.Now;
                    }
                    if (webException.Message.Contains("(401)"))
                        status.unauth = true;
                    if (webException.Message.Contains("(404)"))
                        status.notFounded = true;

                    // A 409 only waits one second and is not passed to the error callback; every
                    // other error response is.
                    if (webException.Message.Contains("(409)"))
                    {
                        Thread.Sleep(1000);
                    }
                    else
                        SendWebError(webException, requestString, method);
                }

            }
            catch (System.Exception)
            {
                Log("!!!!Exception");
            }

            return responseString;
        }

        /// <summary>
        /// Stamps id with the current UTC time so that CheckTimeotedHTRequests can expire it 30
        /// seconds later. Does nothing until SubscribeSymbolHT has created the table.
        /// </summary>
        public void AddCompletedHTReq(int id)
        {
            if (htCompletedRequests != null)
            {
                htCompletedRequests[id] = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Rejects only the empty string. A null UIC passes this check.
        /// </summary>
        static private bool IsValidUic(string uic)
        {
            if ("" == uic)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a comma-separated symbol of the form "name,ASSETTYPE,UIC[,FORWARDDATE]"; the first
        /// part is not used. For example, "EURUSD,FXSPOT,21" gives FxSpot, "21" and "". Returns
        /// true only when the normalized asset type and the UIC are non-empty. With fewer than
        /// three parts it returns false and leaves the ref arguments unchanged.
        /// </summary>
        public static bool ParseSymbolName(string strContract, ref string AssetType, ref string Uic, ref string ForwardDate)
        {
            //source of strContract - AssetType,UIC ...
            var name_parts = strContract.Split(',');
            if (name_parts.Length >= 3)
            {
                AssetType = NormAssetType(name_parts[1]);
                Uic = name_parts[2];
                if (name_parts.Length >= 4)
                {
                    ForwardDate = name_parts[3];
                }
                else
                {
                    ForwardDate = "";
                }

                return (AssetType.Length > 0 && IsValidUic(Uic));
            }
            return false;
        }

        // Httep clients
        static bool CheckHttpCreated()
        {
            if (httpClient == null)
            {
                _cookieContainer = new CookieContainer();
                httpClient = new HttpClient(new HttpClientHandler()
                {
                    CookieContainer = _cookieContainer,
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                    UseDefaultCredentials = true
                });
                httpClient.Timeout = new TimeSpan(0, 0, 40); //40 sec
            }

            if (httpSubscrClient == null)
            {
                _cookieContainer = new CookieContainer();
                httpSubscrClient = new HttpClient(new HttpClientHandler()
                {
                    CookieContainer = _cookieContainer,
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                    UseDefaultCredentials = true
                });
                httpSubscrClient.Timeout = new TimeSpan(0, 0, 5); //5 sec
            }

            if (httpClient != null && httpSubscrClient != null)
                return true;

            return false;
        }

        /// <summary>
        /// Pre-increments the shared counter and prefixes it. For example, with RefID at 1000,
        /// GetNextRefID("IP") returns "IP1001".
        /// </summary>
        static private string GetNextRefID(string Prefix)
        {
            RefID++;
            return Prefix + RefID.ToString();
        }

        /// <summary>
        /// Passes an error to the error callback only when GetWebErrorText finds some text. Any
        /// exception while building the message is swallowed, so reporting never interrupts
        /// MakeRequest.
        /// </summary>
        static void SendWebError(WebException err, string requestString, string method)
        {
            try
            {
                string errMsgText = GetWebErrorText(err);
                if (errMsgText.Length > 0)
                    SendError("MakeRequest (" + method + ") WebException : "
                                                    + "; Message= \"" + errMsgText + "\""
                                                    + "; requestString= \"" + requestString + "\""
                                                    + "; msg= \"" + (err.Message != null ? err.Message : "") + "\""
                                                    );
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the most specific error text available. If the server body parses and has an
        /// errorMessage field, that field is used; otherwise the raw body is used. If the body is
        /// empty, the HTTP status description is used. A WebException without a response gives "".
        /// </summary>
        public static string GetWebErrorText(WebException err)
        {
            var errText = "";
            try
            {
                if (err.Response == null)
                {
                    return "";
                }
                errText = GetErrorData(err);
                if (errText.Length > 0)
                {
                    var serializer = new JavaScriptSerializer();

                    RequestError_v2 rowRes = serializer.Deserialize<RequestError_v2>(errText);

                    if (rowRes != null && rowRes.errorMessage != null)
                    {
                        errText = rowRes.errorMessage;
                    }
                }
                else
                {
                    if (err.Response is HttpWebResponse)
                    {
                        string desc = ((HttpWebResponse)err.Response).StatusDescription;
                        if (desc != null)
                        {
                            errText = desc;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                //Nop
            }
            return errText;
        }

        /// <summary>
        /// Nested error JSON with ErrorCode 0, the shape non-chart callbacks expect. e.Message is
        /// inserted as is.
        /// </summary>
        static private string GetErrorData(HttpRequestException e)
        {
            return ("{\"ErrorInfo\" : {\"ErrorCode\" : " + 0 + ", \"Message\" : \"" + e.Message + "\"}}");
        }

        /// <summary>
        /// Same nested shape for any exception type. This overload handles timeouts, which
        /// SendAsync raises as cancellation exceptions.
        /// </summary>
        static private string GetErrorData(Exception e)
        {
            return ("{\"ErrorInfo\" : {\"ErrorCode\" : " + 0 + ", \"Message\" : \"" + e.Message + "\"}}");
        }

        /// <summary>
        /// Same nested shape with caller-supplied text, used for the 403 "Forbidden" case.
        /// </summary>
        static private string GetErrorDataMsg(string msg)
        {
            return ("{\"ErrorInfo\" : {\"ErrorCode\" : " + 0 + ", \"Message\" : \"" + msg + "\"}}");
        }
        
        /// <summary>
        /// Flat ErrorCode/Message JSON, used for requests whose URL contains "/charts".
        /// </summary>
        static private string GetErrorSymbolData(HttpRequestException e)
        {
            return ("{\"ErrorCode\" : " + 0 + ", \"Message\" : \"" + e.Message + "\"}");
        }

        /// <summary>
        /// Flat error shape for any exception on a chart request.
        /// </summary>
        static private string GetErrorSymbolData(Exception e)
        {
            return ("{\"ErrorCode\" : " + 0 + ", \"Message\" : \"" + e.Message + "\"}");
        }

        /// <summary>
        /// Returns the raw response body only for protocol errors, meaning the server answered with
        /// an error status. Connection failures, timeouts and read errors give "".
        /// </summary>
        static private string GetErrorData(WebException err)
        {
            if (err.Response == null)
            {
                return "";
            }
            try
            {
                if (err.Status == WebExceptionStatus.ProtocolError)
                {
                    using (var reader = new StreamReader(err.Response.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }

            }
            catch (System.Exception)
            {
                return "";
            }

            return "";
        }

        /// <summary>
        /// Replaces any earlier error callback; passing null turns error reporting off.
        /// </summary>
        public int SubscribeErrors(ErrorCallback callback)
        {
            errCallback = callback;
            return RES_OK;
        }

        /// <summary>
        /// Replaces any earlier log callback; passing null turns logging off.
        /// </summary>
        public int SubscribeLogs(LogCallback callback)
        {
            logCallback = callback;
            return RES_OK;
        }

        /// <summary>
        /// Converts the upper-case asset type names used in symbol strings into the mixed case the
        /// REST requests use, for example "CFDONINDEX" to "CfdOnIndex". Any other value, including
        /// one already in mixed case, is returned unchanged.
        /// </summary>
        static string NormAssetType(string AssetType)
        {
            switch(AssetType)
            {
                case "CONTRACTFUTURES":
                    return "ContractFutures";
                case "STOCK":
                    return "Stock";
                case "BOND":
                    return "Bond";
                case "FXSPOT":
                    return "FxSpot";
                case "FXFORWARDS":
                    return "FxForwards";
                case "CFDONFUTURES":
                    return "CfdOnFutures";
                case "CFDONINDEX":
                    return "CfdOnIndex";
                case "CFDONSTOCK":
                    return "CfdOnStock";
                default:
                    return AssetType;
            }
        }

        /// <summary>
        /// Passes the exception message to the error callback with code -1 when a callback is
        /// registered.
        /// </summary>
        static void SendError(WebException e)
        {
            if (errCallback != null)
                errCallback(-1, e.Message);
        }

        static void SendError(Exception e)
        {
            if (errCallback != null)
                errCallback(-1, e.Message);
        }

        /// <summary>
        /// Passes a prepared message to the error callback with code -1; SendWebError reports
        /// through this overload.
        /// </summary>
        static void SendError(string e)
        {
            if (errCallback != null)
                errCallback(-1, e);
        }

        /// <summary>
        /// Does nothing until SubscribeLogs has registered a callback.
        /// </summary>
        public static void Log(string txt)
        {
            if (logCallback != null)
                logCallback(txt);
        }

        /// <summary>
        /// Logs a WebException with its status, its message and the error text found in the server
        /// response. A null exception logs nothing.
        /// </summary>
        public static void Log(string method, WebException e)
        {
            if (e != null)
                Log(method + " WebException"
                    + " Status= " + e.Status.ToString()
                    + " Message= " + (e.Message != null ? e.Message : "")
                    + " errText= " + GetWebErrorText(e));
        }

        /// <summary>
        /// Logs the message of a general exception; a null exception logs nothing.
        /// </summary>
        public static void Log(string method, Exception e)
        {
            if (e != null)
                Log(method + " Exception Message= " + (e.Message != null ? e.Message : ""));
        }

        /// <summary>
        /// Prefixes the per-process number with "MC_". Subscription bodies and unsubscribe URLs
        /// both call this, so they always use the same context.
        /// </summary>
        public static string GetContextID()
        {
            return "MC_"+_contextId;
        }

        /// <summary>
        /// Chooses between the simulation and live base addresses using the static bDemoMode flag.
        /// It is read on every call, so a change to the flag affects all later requests.
        /// </summary>
        public static string GetTradingServerURL()
        {
            if (bDemoMode)
                return s_apiServer;

            return s_apiRealServer;
        }

        public static string GetFinishStatus()
        {
            return FINISH_STATUS;
        }

        /// <summary>
        /// Formats local time as yyyy-MM-ddTHH%3Amm%3Ass with the colons percent-encoded, because
        /// the value goes into a URL query string. No time-zone offset is added.
        /// </summary>
        static string GetDateStr(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd") + "T" + dt.ToString("HH") + "%3A" + dt.ToString("mm") + "%3A" + dt.ToString("ss");
        }

        /// <summary>
        /// The same layout with plain colons, for values placed in JSON bodies such as
        /// FromDateTime.
        /// </summary>
        internal static string GetReqDateStr(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd") + "T" + dt.ToString("HH") + ":" + dt.ToString("mm") + ":" + dt.ToString("ss");
        }

        /// <summary>
        /// Formats a time to the minute with plain colons and no seconds.
        /// </summary>
        internal static string GetExpiryTimeStr(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd") + "T" + dt.ToString("HH") + ":" + dt.ToString("mm");
        }
    }
}
