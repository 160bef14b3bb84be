/*
 * Connects the host platform's history, order and logging calls to a REST trading API client.
 * StartHTReqs first unsubscribes ids queued for resend, then starts history subscriptions that are
 * not yet running, trimming their end time to the last heartbeat. It passes parsed chart data or
 * error messages to HistoryCallback and ErrorCallback. PlaceOrder and CancelOrder resolve the
 * account, build JSON bodies through the generic request-body builders and send them
 * asynchronously; their response delegates turn success, rejection or an empty reply into order
 * state events through OnNewOrderState and OnNewOrderReject. ActiveOrderParams, InProcOrderIDs and
 * LastOrderStates are shared between these paths, keyed by the internal order id, and Log appends
 * timestamped lines to a file under a registry-configured or local application data folder.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using RestApi20;
using RestApi20.DataTypes;
using RestApi20.Communications;
using SAXO_API;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace SAXO_API
{
    public sealed partial class SAXO20_APIClass : ITS_APIInterface
    {
        /// <summary>
        /// Runs in two phases. Ids in NeedResendHTReqs are unsubscribed and dropped from
        /// StartedHTReqs, then each request in HTReqs that is not in StartedHTReqs is subscribed.
        /// Because of the first phase, a resent id is subscribed again in the second.
        /// </summary>
        private void StartHTReqs()
        {
            // Iterates over a copy so that changes to NeedResendHTReqs while the loop runs do not
            // break enumeration.
            Dictionary<int, int> ReqList1 = new Dictionary<int, int>(NeedResendHTReqs);
            foreach (int id in ReqList1.Keys)
            {
                Log("RESEND UNSUBSCRIBE START ID= " + id);
                rest_api.UnsubscribeSymbolHT(id);
                Log("RESEND AFTER UNSUBSCRIBE START ID= " + id);
                // Removing the id here is what lets the second loop treat it as not started and
                // subscribe it again from HTReqs.
                StartedHTReqs.Remove(id);
                Log("RESEND UNSUBSCRIBE FINISH ID= " + id);
            }
            // The loop walks a snapshot of HTReqs for the same reason as the first loop, because
            // the subscribe callbacks and other paths may touch the live dictionary.
            Dictionary<int, TORLAFENHistoryRequestParams> ReqList2 = new Dictionary<int, TORLAFENHistoryRequestParams>(HTReqs);
            int nStarted = 0;
            foreach (int id in ReqList2.Keys)
            {
                // Ids already in StartedHTReqs are skipped, so a request is subscribed only once
                // until the resend phase removes it.
                if (!StartedHTReqs.ContainsKey(id))
                {
                    TORLAFENHistoryRequestParams HistoryRequestParams = ReqList2[id];

                    string gran = GetGranularity(HistoryRequestParams.m_Type);
                    string name = "";
                    // When the contract cannot be resolved to an internal name (any result other
                    // than 1), nothing is sent and the request stays unstarted, so it is tried
                    // again on a later call.
                    if (1 == GetSymbolInternalName(HistoryRequestParams.m_Contract, ref name))
                    {
                        string format = GetCandleFmt2(HistoryRequestParams.m_Type);
                        DateTime start = HistoryRequestParams.m_StartTime;
                        DateTime finish = HistoryRequestParams.m_FinishTime;
                        TORLAFENHistoryType type = HistoryRequestParams.m_Type;
                        // For tick histories the window is widened outward to whole minutes. A
                        // start of 10:15:30 becomes 10:15:00, and a start already on 10:15:00
                        // moves back to 10:14:00. A finish of 10:20:45 becomes 10:21:00, and
                        // 10:20:00 also becomes 10:21:00.
                        if (type == TORLAFENHistoryType.TickHistory ||
                            type == TORLAFENHistoryType.AskTickHistory ||
                            type == TORLAFENHistoryType.BidTickHistory)
                        {
                            if (start.Second != 0)
                                start = start.AddSeconds(-start.Second);
                            else
                                start = start.AddMinutes(-1);
                            if (finish.Second != 0)
                                finish = finish.AddSeconds(-finish.Second).AddMinutes(1);
                            else
                                finish = finish.AddMinutes(1);
                        }
                        // A finish later than the last heartbeat time (in UTC) is pulled back to
                        // that time. For granularity "S5" the heartbeat seconds are kept; for any
                        // other granularity they are cut to zero. For example, with a heartbeat at
                        // 11:58:37 and granularity other than "S5", finish becomes 11:58:00 and is
                        // then pushed forward by the offset seconds.
                        if (last_hbeat.heartbeat.IsTimeInited())
                        {
                            DateTime hb_time = last_hbeat.heartbeat.time.ToUniversalTime();
                            if (finish > hb_time)
                            {
                                finish = hb_time;
                                int hb_offs_secs = (DateTime.Now - last_hbeat_time).Seconds;
                                finish = new DateTime(finish.Year, finish.Month, finish.Day, finish.Hour, finish.Minute, "S5" != gran ? 0 : finish.Second).AddSeconds(hb_offs_secs);
                                // Keeps the window non-empty: if the clamped finish is at or
                                // before start, start is set to one second before finish.
                                if (finish <= start)
                                    start = finish.AddSeconds(-1);
                                Log("SubscribeSymbolHT CORRECT_INTERVAL: id= " + HistoryRequestParams.m_ID + " Start= " + start + ", Finish= " + finish +
                                    " PrevStart= " + HistoryRequestParams.m_StartTime + " PrevFinish= " + HistoryRequestParams.m_FinishTime +
                                    " HBTime= " + hb_time + " hb_offs_secs= " + hb_offs_secs);
                            }
                        }
                        // The id is recorded as started before the subscribe call, so a later
                        // resend pass can find it and unsubscribe it even while the reply is still
                        // pending.
                        StartedHTReqs[id] = HistoryRequestParams;
                        rest_api.SubscribeSymbolHT(
                            HistoryRequestParams.m_ID,
                            HistoryRequestParams.m_Contract,
                            gran,
                            start,
                            finish,
                            format, 0, 0,
                            delegate(string responseString)
                            {
                                // The reply is parsed first as chart data. If it has no Data
                                // array, it is parsed as DataErrorInfo_v2 and then as
                                // OrderErrorResponse_v2, and the first one that carries a message
                                // is reported through ErrorCallback with id -1 and the contract
                                // name.
                                ChartUpdate_v1 history = Newtonsoft.Json.JsonConvert.DeserializeObject<ChartUpdate_v1>(responseString);
                                if ((history != null) && (history.Data != null))
                                {
                                    Log("REQ_RES_COUNT= " + history.Data.Length);
                                    HistoryCallback(HistoryRequestParams.m_ID, history.Data, EHistoryRequestStatus.HistoryOK);
                                }
                                else
                                {
                                    DataErrorInfo_v2 data_error = Newtonsoft.Json.JsonConvert.DeserializeObject<DataErrorInfo_v2>(responseString);
                                    if (data_error != null && data_error.ErrorCode != null && data_error.Message != null)
                                    {
                                        ErrorCallback(-1, "History Chart request - Symbol: " + HistoryRequestParams.m_Contract + "; Message: " + data_error.Message);
                                    }
                                    else
                                    {
                                        OrderErrorResponse_v2 order_error = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderErrorResponse_v2>(responseString);
                                        if (order_error != null && order_error.ErrorInfo != null)
                                            ErrorCallback(-1, "History Chart request - Symbol: " + HistoryRequestParams.m_Contract + "; Message: " + order_error.ErrorInfo.Message);
                                    }
                                }
                                HistoryCallback(HistoryRequestParams.m_ID, new ChartRec_v1[0], EHistoryRequestStatus.HistoryOK);
                            });
                        numHTReq++;
                        nStarted++;
                        if (numHTReq < 10)
                            break;
                        if (nStarted > 6)
                            return;
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Logs a single order id from a one-order response under a fixed separator header.
        /// </summary>
        private void LogOrderResponse(OrderInfoExResponse_v2 o)
        {
            Log("=========== ORDER_RESPONSE =======================");
            Log("ID= " + o.OrderId);
        }
        /// <summary>
        /// Logs one line per order id contained in a multi-order response. It expects Orders to be
        /// non-null.
        /// </summary>
        private void LogOrderResponse(OrderExResponse_v2 order_response)
        {
            Log("=========== ORDER_RESPONSE =======================");
            foreach (OrderInfoExResponse_v2 o in order_response.Orders)
            {
                Log("ID= " + o.OrderId);
            }
        }
        /// <summary>
        /// Writes an event line with the order's id, price and quantity and the caller's extra
        /// text. The overload below does the same for trading activity records.
        /// </summary>
        private void LogOrderEvent(OpenOrderRec_v1 order, string EventName, string sAddInfo)
        {
            Log(EventName + ": OriginalID= " + order.OrderId + " PRICE= " + order.OrderPrice() + " UNITS= " + order.Qty() + " " + sAddInfo);
        }
        private void LogOrderEvent(TradingActivityRec_v1 order, string EventName, string sAddInfo)
        {
            Log(EventName + ": OriginalID= " + order.OrderId + " PRICE= " + order.OrderPrice() + " UNITS= " + order.Qty() + " " + sAddInfo);
        }
        /// <summary>
        /// Logs only the exception message, not its type or stack trace.
        /// </summary>
        private void Log(string op, Exception e)
        {
            Log(op + " err= " + e.Message);
        }
        /// <summary>
        /// When m_LogFile is null, opens a new file for this call, writes one line and closes it
        /// again, so a file opened here is never kept between calls. Every exception, including a
        /// failure to create the file, is swallowed so logging cannot throw into the order or
        /// history paths.
        /// </summary>
        private void Log(string msg)
        {
            try
            {
                bool bDelLogFile = false;
                if (m_LogFile == null)
                {
                    // Each open asks GetLogFileName for a name stamped to the current second, so
                    // calls within the same second append to the same file and later calls create
                    // new files.
                    string s = GetLogFileName("saxoserver", 0);
                    try
                    {
                        m_LogFile = new StreamWriter(s, true);
                        m_LogFile.AutoFlush = true;
                        bDelLogFile = true;
                    }
                    catch (Exception)
                    {
                    }
                }
                // Lines carry the UTC time in its default string form followed by the raw
                // millisecond count, so a millisecond of 7 is printed as ".7" rather than ".007".
                DateTime t = DateTime.UtcNow;
                if (m_LogFile != null)
                    m_LogFile.WriteLine(t + "." + t.Millisecond + ": " + msg);
                if (bDelLogFile)
                {
                    m_LogFile.Close();
                    m_LogFile = null;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Directory.CreateDirectory creates every missing parent folder and does nothing if the
        /// folder already exists, so this can be called on every log open.
        /// </summary>
        private static string EnsurePathExists(string s)
        {
            System.IO.Directory.CreateDirectory(s);
            return s;
        }
        /// <summary>
        /// Builds the log path as base folder, company, product, product version, "Logs" and Name,
        /// then the file name as Name, an underscore, a UTC timestamp and ".log". The parameter i
        /// is not used in the path.
        /// </summary>
        private string GetLogFileName(string Name, int i)
        {
            string sLogDir = null;
            try
            {
                // A missing key or value makes OpenSubKey return null or the cast fail; the
                // resulting exception is caught and sLogDir stays null.
                sLogDir = (string)
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true).
                    OpenSubKey(@"IxteTo\BugSlayer").
                    GetValue(@"BugSlayer\Log Directory");
            }
            catch (Exception)
            {
            }
            string ldir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // A null or empty registry value falls back to the current user's local application
            // data folder.
            if (sLogDir == null)
                sLogDir = ldir;
            else if (sLogDir.Length == 0)
                sLogDir = ldir;
            // Trailing backslashes are removed so the join below does not produce a doubled
            // separator.
            sLogDir = sLogDir.TrimEnd(new char[] { '\\' });
            string fullLogDir = sLogDir + "\\" +
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + "\\" +
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + "\\" +
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion + "\\Logs" + "\\"
                + Name;
            EnsurePathExists(fullLogDir);
            // The pattern MMddyyyy HH_mm_ss uses underscores between hour, minute and second
            // because colons are not allowed in Windows file names.
            string dt = System.DateTime.UtcNow.ToString("MMddyyyy HH_mm_ss");
            return fullLogDir + "\\" + Name + "_" + dt + ".log";
        }
        /// <summary>
        /// Reads the logging level value from the data feed's registry key under the current user,
        /// built from the executable's company and product names. Level 1 maps to LogLevel.NoRT;
        /// every other value, and any failure while reading, maps to LogLevel.All.
        /// </summary>
        private LogLevel GetLogLevel()
        {
            RegistryKey HKEY_CURRENT_USER = Registry.CurrentUser;
            RegistryKey opensubkeyFALSE = HKEY_CURRENT_USER.OpenSubKey("Software", true);
            string registryBase = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + "\\" +
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + @"\Datafeeds\tsSAXODataFeed";
            // If this key is absent, hkcu is null; the GetValue call below then throws inside the
            // try block and the level stays 0.
            RegistryKey hkcu = opensubkeyFALSE.OpenSubKey(registryBase.TrimStart('\\'), true);
            string str = "";
            int nLogLevel = 0;
            try
            {
                // A missing value gives null, so ToUpper throws; a non-numeric string makes
                // Int32.Parse throw. Both are caught and leave nLogLevel at 0, and an empty string
                // also gives 0.
                str = ((string)hkcu.GetValue(LOGGING_LEVEL)).ToUpper();
                nLogLevel = (str.Length == 0) ? 0 : Int32.Parse(str);
            }
            catch (Exception)
            {
            }
            switch (nLogLevel)
            {
                case 0: return LogLevel.All;
                case 1: return LogLevel.NoRT;
            }
            return LogLevel.All;
        }


        /// <summary>
        /// Sends a new order, or a modify when ActiveOrderParams already holds the internal id. It
        /// returns 1 once a request is dispatched and 0 when nothing is sent. The actual outcome
        /// arrives later through the response delegates as order state events.
        /// </summary>
        public int PlaceOrder(string strContract, TORLAFENOrderParams _OrderParams)
        {
            // get account_id
            string account_id = GetAccountIDByAlias(_OrderParams.m_AddParams.m_Account);
            Log("PlaceOrder: Symbol= " + strContract + " Price1= " + _OrderParams.m_Price1 + " Price2= " + _OrderParams.m_Price2 + " Qty= " + _OrderParams.m_Quantity +
                " IntID= " + _OrderParams.m_IntOrderID + " TIF= " + _OrderParams.m_AddParams.m_Flags + " Expiry= " + _OrderParams.m_AddParams.m_Expiry +
                " Account= " + _OrderParams.m_AddParams.m_Account + " account_id= " + account_id + " bModify= " + _OrderParams.m_bModify.ToString());

            // The contract is recorded under its account before any early return, so contracts
            // with NoRT status or a missing account are also listed.
            if (!PlacedOrderContracts.ContainsKey(account_id))
                PlacedOrderContracts[account_id] = new Dictionary<string, string>();
            PlacedOrderContracts[account_id][strContract] = strContract;

            // Contracts that IsNoRTContract reports are not sent at all, and the method returns 0.
            if (IsNoRTContract(strContract))
                return 0;

            int result = 0;
            long IntOrderID = _OrderParams.m_IntOrderID;
            TORLAFENOrderParams NewOrderParams = _OrderParams;
            // ConvertOrderParams may rewrite NewOrderParams through ref, and every request body
            // below is built from the converted values. IntOrderID was read from the input
            // beforehand and is used as the key throughout.
            ConvertOrderParams(strContract, ref NewOrderParams);
            if (!IsAccountExist(account_id))
                return 0;
            string AName = GetAccountNameByID(account_id);
            NeedUpdateAccount(account_id);

            // create request body
            string requestBody = "";
            Log("PlaceOrderStart: IntID= " + NewOrderParams.m_IntOrderID);

            // An existing entry in ActiveOrderParams always selects the modify path, whatever
            // m_bModify says.
            if (ActiveOrderParams.ContainsKey(IntOrderID))
            {
                // The previous parameters are copied before ActiveOrderParams is overwritten with
                // the new ones.
                SOrderInfo prev_params = new SOrderInfo(ActiveOrderParams[IntOrderID]);
                // ModifyOrder
                long BrokerID = GetBrokerIDByIntID(IntOrderID);
                // GetBrokerIDByIntID returns -1 when no broker id is known. In that case nothing
                // is sent, ActiveOrderParams keeps its old entry, and 0 is returned.
                if (-1 != BrokerID)
                {
                    // Marks the order as in progress. OnNewOrderState removes the mark when a new
                    // state is processed.
                    InProcOrderIDs[IntOrderID] = IntOrderID;
                    ActiveOrderParams[IntOrderID] = new SOrderInfo(strContract, NewOrderParams);
                    // Good-till-date orders are serialized with ExpiredOrderDuration and all other
                    // time-in-force values with OrderDuration. The request body class is chosen by
                    // order type: market orders use the plain class, limit and stop orders share
                    // the price class, and stop-limit orders use their own class.
                    if (NewOrderParams.m_AddParams.m_Flags == TORLAFENOrderTIF.OrderGTD)
                    {
                        switch (NewOrderParams.m_Type)
                        {
                            case TORLAFENOrderType.MarketOrder:
                                requestBody = GetOrderModifyRequestBody<ExpiredOrderDuration>(new OrderExModify_v2<ExpiredOrderDuration>(), strContract, BrokerID, NewOrderParams);
                                break;
                            case TORLAFENOrderType.LimitOrder:
                            case TORLAFENOrderType.StopOrder:
                                requestBody = GetOrderModifyRequestBody<ExpiredOrderDuration>(new PriceOrderExModify_v2<ExpiredOrderDuration>(), strContract, BrokerID, NewOrderParams);
                                break;
                            case TORLAFENOrderType.StopLimitOrder:
                                requestBody = GetOrderModifyRequestBody<ExpiredOrderDuration>(new StopLimitExModify_v2<ExpiredOrderDuration>(), strContract, BrokerID, NewOrderParams);
                                break;
                        }
                    }
                    else
                    {
                        switch (NewOrderParams.m_Type)
                        {
                            case TORLAFENOrderType.MarketOrder:
                                requestBody = GetOrderModifyRequestBody<OrderDuration>(new OrderExModify_v2<OrderDuration>(), strContract, BrokerID, NewOrderParams);
                                break;
                            case TORLAFENOrderType.LimitOrder:
                            case TORLAFENOrderType.StopOrder:
                                requestBody = GetOrderModifyRequestBody<OrderDuration>(new PriceOrderExModify_v2<OrderDuration>(), strContract, BrokerID, NewOrderParams);
                                break;
                            case TORLAFENOrderType.StopLimitOrder:
                                requestBody = GetOrderModifyRequestBody<OrderDuration>(new StopLimitExModify_v2<OrderDuration>(), strContract, BrokerID, NewOrderParams);
                                break;
                        }
                    }
                    Log("ModifyOrder Start BrokerID= " + BrokerID + " account= " + NewOrderParams.m_AddParams.m_Account + " order_params: " + requestBody);
                    // A reply that parses as OrderErrorResponse_v2 with ErrorInfo, or one that
                    // makes the serializer throw, is treated as a rejected modify; the broker's
                    // current order is then read back through RefreshOrderState. An accepted
                    // modify raises no event here.
                    Rest20.ModifyOrder(AName, BrokerID, requestBody, delegate(string responseString)
                    {
                        var jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        try
                        {
                            jsSerializer.Deserialize<OrderInfoExResponse_v2>(responseString);
                        }
                        catch (Exception)
                        {
                        }
                        OrderErrorResponse_v2 order_error_data = null;
                        try
                        {
                            order_error_data = jsSerializer.Deserialize<OrderErrorResponse_v2>(responseString);
                            if (order_error_data != null && order_error_data.ErrorInfo != null)
                            {
                                Log("ModifyReject!!! IntID= " + NewOrderParams.m_IntOrderID);
                                RefreshOrderState(ref prev_params, IntOrderID, AName, BrokerID);
                            }
                        }
                        catch (Exception)
                        {
                            Log("ModifyRejectOnError!!! IntID= " + NewOrderParams.m_IntOrderID);
                            RefreshOrderState(ref prev_params, IntOrderID, AName, BrokerID);
                        }
                    });
                    Log("ModifyOrder Finish BrokerID= " + BrokerID);
                    // A result of 1 means only that the modify was dispatched, not that it was
                    // accepted.
                    result = 1;
                }
                return result;
            }

            // A modify request for an internal id that has no active entry is dropped, and 0 is
            // returned.
            if (NewOrderParams.m_bModify)
            {
                Log("!!!Modify on Place ID= " + IntOrderID);
                return 0; // ignore modify
            }

            // New orders use the same duration and body class choice as the modify path, through
            // GetOrderNewRequestBody.
            if (NewOrderParams.m_AddParams.m_Flags == TORLAFENOrderTIF.OrderGTD)
            {
                switch (NewOrderParams.m_Type)
                {
                    case TORLAFENOrderType.MarketOrder:
                        requestBody = GetOrderNewRequestBody<ExpiredOrderDuration>(new OrderEx_v2<ExpiredOrderDuration>(), strContract, NewOrderParams);
                        break;
                    case TORLAFENOrderType.LimitOrder:
                    case TORLAFENOrderType.StopOrder:
                        requestBody = GetOrderNewRequestBody<ExpiredOrderDuration>(new PriceOrderEx_v2<ExpiredOrderDuration>(), strContract, NewOrderParams);
                        break;
                    case TORLAFENOrderType.StopLimitOrder:
                        requestBody = GetOrderNewRequestBody<ExpiredOrderDuration>(new StopLimitEx_v2<ExpiredOrderDuration>(), strContract, NewOrderParams);
                        break;
                }
            }
            else
            {
                switch (NewOrderParams.m_Type)
                {
                    case TORLAFENOrderType.MarketOrder:
                        requestBody = GetOrderNewRequestBody<OrderDuration>(new OrderEx_v2<OrderDuration>(), strContract, NewOrderParams);
                        break;
                    case TORLAFENOrderType.LimitOrder:
                    case TORLAFENOrderType.StopOrder:
                        requestBody = GetOrderNewRequestBody<OrderDuration>(new PriceOrderEx_v2<OrderDuration>(), strContract, NewOrderParams);
                        break;
                    case TORLAFENOrderType.StopLimitOrder:
                        requestBody = GetOrderNewRequestBody<OrderDuration>(new StopLimitEx_v2<OrderDuration>(), strContract, NewOrderParams);
                        break;
                }
            }

            // The order is registered in ActiveOrderParams before it is posted, so a later
            // PlaceOrder call with the same internal id takes the modify path.
            ActiveOrderParams[IntOrderID] = new SOrderInfo(strContract, NewOrderParams);
            Log("PlaceOrderStart2: IntID= " + NewOrderParams.m_IntOrderID + " account= " + NewOrderParams.m_AddParams.m_Account + " order_params: " + requestBody);
            // Every new order type is sent through PostMarketOrder; the order type itself travels
            // in the request body.
            Rest20.PostMarketOrder(AName, requestBody, delegate(string responseString)
            {
                var jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                OrderInfoExResponse_v2 order_response = null;
                OrderErrorResponse_v2 order_error_data = null;
                try
                {
                    order_response = jsSerializer.Deserialize<OrderInfoExResponse_v2>(responseString);
                }
                catch (Exception)
                {
                }
                try
                {
                    order_error_data = jsSerializer.Deserialize<OrderErrorResponse_v2>(responseString);
                }
                catch (Exception)
                {
                }
                // A reply counts as placed only when it has an OrderId. Even then, if the same
                // text also parses as an error for which IsRejectError is true, it is reported as
                // a rejection.
                if (order_response != null && order_response.OrderId != null)
                {
                    if (order_error_data != null && order_error_data.IsRejectError())
                    {
                        OnNewOrderReject(strContract, account_id, ref NewOrderParams, order_error_data.ErrorInfo.Message);
                    }
                    else
                    {
                        LogOrderResponse(order_response);
                        // A first broker id of 0 leaves no internal-to-broker mapping, but the
                        // state event is still raised.
                        long BrokerID = order_response.GetFirstOrderID();
                        if (BrokerID != 0)
                            AddOrder(IntOrderID, BrokerID);
                        OnOrderPlace();
                        OnNewOrderState(strContract, account_id, ref NewOrderParams, order_response);
                    }
                }
                else
                {
                    try
                    {
                        Log("PlaceOrder: IntID= " + NewOrderParams.m_IntOrderID + " REJECT!!");
                        if( order_error_data != null && order_error_data.ErrorInfo != null )
                        {
                            string message = order_error_data.ErrorInfo.Message;
                            // The comparison ignores case, so "Forbidden" or "forbidden" also gets
                            // the approval message naming the contract.
                            if( message.ToUpper() == "FORBIDDEN" )
                            {
                                message = "Product " + strContract + " cannot be traded without prior approval";
                            }
                            OnNewOrderReject(strContract, account_id, ref NewOrderParams, message);
                        }
                        else
                        {
                            // A null or empty reply is reported with REJECT_MSG_TIMEOUT; any other
                            // reply text without ErrorInfo is passed through as the reject
                            // message.
                            OnNewOrderReject(strContract, account_id, ref NewOrderParams, (responseString == null || "" == responseString) ? REJECT_MSG_TIMEOUT : responseString);
                        }
                    }
                    catch (Exception)
                    {
                        // If building the reject message throws, for example because
                        // ErrorInfo.Message is null, the same fallback message is used.
                        OnNewOrderReject(strContract, account_id, ref NewOrderParams, (responseString == null || "" == responseString) ? REJECT_MSG_TIMEOUT : responseString);
                    }
                }
            });
            return 1;
        }
        /// <summary>
        /// Fetches the order synchronously by the client key and broker id and, when the order is
        /// found, passes it to OnNewOrderState so listeners see the broker's actual state. The
        /// other parameters only appear in the log lines, if at all.
        /// </summary>
        private void RefreshOrderState(ref SOrderInfo prev_ord_info, long IntOrderID, string AName, long BrokerID)
        {
            Log("RefreshOrderState START IntOrderID= " + IntOrderID);
            OpenOrderRec_v1 order = RestApi20.Rest20.GetOrderInfo(client_info.ClientKey, BrokerID.ToString());
            Log("RefreshOrderState FINISH IntOrderID= " + IntOrderID);
            if (order != null)
                OnNewOrderState(order);
        }
        /// <summary>
        /// Fills a new-order body from the platform parameters and serializes it. The caller must
        /// pass a DurationType matching what GetOrderDuration returns for these flags; otherwise
        /// the cast throws InvalidCastException.
        /// </summary>
        private string GetOrderNewRequestBody<DurationType>(OrderEx_v2<DurationType> order, string strContract, TORLAFENOrderParams OrderParams) where DurationType : OrderDuration
        {
            order.BuySell = OrderParams.m_bBuy ? POSITION_BUY : POSITION_SELL;
            order.Amount = OrderParams.m_Quantity;
            // The amount is always sent as a cash amount taken straight from m_Quantity.
            order.AmountType = "CashAmount";
            string sSymbol = "", sForwardDate = "";
            // ParseSymbolName splits the contract into asset type, symbol and forward date. The
            // symbol must be numeric, because long.Parse throws on anything else and that
            // exception reaches the PlaceOrder caller.
            Rest20.ParseSymbolName(strContract, ref order.AssetType, ref sSymbol, ref sForwardDate);
            order.Uic = long.Parse(sSymbol);
            order.AccountKey = GetAccountNameByID(GetAccountIDByAlias(OrderParams.m_AddParams.m_Account));
            order.ManualOrder = OrderParams.m_bManualTrading;
            order.OrderDuration = (DurationType)GetOrderDuration(OrderParams.m_AddParams);
            // A forward date is sent only for the "FxForwards" asset type; for every other type it
            // is null.
            if ("FxForwards" == order.AssetType)
                order.ForwardDate = sForwardDate;
            else
                order.ForwardDate = null;
            order.SetPrice1(OrderParams.m_Price1);
            order.SetPrice2(OrderParams.m_Price2);
            // Limit maps to "Limit", stop to "Stop" and market to "Market"; any other type,
            // stop-limit included, maps to "StopLimit".
            order.OrderType = TORLAFENOrderType.LimitOrder == OrderParams.m_Type ?
                "Limit" : (TORLAFENOrderType.StopOrder == OrderParams.m_Type ?
                "Stop" : (TORLAFENOrderType.MarketOrder == OrderParams.m_Type ? "Market" : "StopLimit"));
            order.OrderType = CheckOrderType(strContract, order.OrderType);

            // create request body
            return GetOrderRequestBody<OrderEx_v2<DurationType>>(order);
        }
        /// <summary>
        /// Builds the modify body the same way as GetOrderNewRequestBody and also sets OrderId to
        /// the broker id, which tells the service which order to change.
        /// </summary>
        private string GetOrderModifyRequestBody<DurationType>(OrderExModify_v2<DurationType> order, string strContract, long BrokerID, TORLAFENOrderParams OrderParams) where DurationType : OrderDuration
        {
            string sSym = "";
            GetSymbolInternalName(strContract, ref sSym);
            order.BuySell = OrderParams.m_bBuy ? POSITION_BUY : POSITION_SELL;
            order.Amount = OrderParams.m_Quantity;
            order.AmountType = "CashAmount";
            string sSymbol = "", sForwardDate = "";
            Rest20.ParseSymbolName(strContract, ref order.AssetType, ref sSymbol, ref sForwardDate);
            order.OrderId = BrokerID.ToString();
            order.Uic = long.Parse(sSymbol);
            order.AccountKey = GetAccountNameByID(GetAccountIDByAlias(OrderParams.m_AddParams.m_Account));
            order.ManualOrder = OrderParams.m_bManualTrading;
            order.OrderDuration = (DurationType)GetOrderDuration(OrderParams.m_AddParams);
            if ("FxForwards" == order.AssetType)
                order.ForwardDate = sForwardDate;
            else
                order.ForwardDate = null;
            order.SetPrice1(OrderParams.m_Price1);
            order.SetPrice2(OrderParams.m_Price2);
            order.OrderType = TORLAFENOrderType.LimitOrder == OrderParams.m_Type ?
                "Limit" : (TORLAFENOrderType.StopOrder == OrderParams.m_Type ?
                "Stop" : (TORLAFENOrderType.MarketOrder == OrderParams.m_Type ? "Market" : "StopLimit"));
            order.OrderType = CheckOrderType(strContract, order.OrderType);

            // create request body
            return GetOrderRequestBody<OrderExModify_v2<DurationType>>(order);
        }
        /// <summary>
        /// Replaces "Stop" with "StopIfTraded" only when the instrument is found, does not list
        /// "Stop" and does list "StopIfTraded". For example, an instrument supporting only Limit
        /// and StopIfTraded turns a "Stop" into "StopIfTraded". Every other type is returned
        /// unchanged.
        /// </summary>
        private string CheckOrderType(string strContract, string OrderType)
        {
            InfoRequestStatus status = new InfoRequestStatus();
            Instrument_v1 symbol_data = null;
            if (1 == GetContractByString(strContract, ref symbol_data, ref status) &&
                !symbol_data.SupportedOrderTypes.Contains(OrderType) && OrderType == "Stop" && symbol_data.SupportedOrderTypes.Contains("StopIfTraded"))
            {
                OrderType = "StopIfTraded";
            }
            return OrderType;
        }
 
        /// <summary>
        /// JavaScriptSerializer writes the public fields and properties of the body object as JSON;
        /// null members are included as null.
        /// </summary>
        private static string GetOrderRequestBody<T>(T order)
        {
            var jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return jsSerializer.Serialize(order);
        }
        /// <summary>
        /// Cancels by internal id. It returns 0 when the order is unknown or has no broker id, and
        /// 1 once a cancel request is sent. The result arrives later through the delegate.
        /// </summary>
        public int CancelOrder(long IntOrderID)
        {
            int result = 0;
            SOrderInfo order_info = GetOrderInfoByIntID(IntOrderID);
            if (order_info.IsInitailized())
            {
                long order_id = GetBrokerIDByIntID(IntOrderID);
                Log("CancelOrder ID= " + order_id);
                // Marks the order as in progress before the cancel is sent, as the modify path
                // does.
                InProcOrderIDs[IntOrderID] = IntOrderID;
                string account_id = GetAccountID(ref order_info);
                Log("CancelOrder ID= " + order_id + " account_id= " + account_id);

                if (-1 != order_id)
                {
                    Rest20.CancelOrder(GetAccountNameByID(account_id), order_id, delegate(string responseString)
                    {
                        var jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        OrderExResponse_v2 order_data = null;
                        try
                        {
                            order_data = jsSerializer.Deserialize<OrderExResponse_v2>(responseString);
                        }
                        catch (Exception)
                        {
                        }
                        // A reply with a non-null Orders list counts as accepted. A reply without
                        // Orders, or one that does not parse, makes RefreshOrderState read back
                        // the broker's order so the platform sees its real state.
                        if (order_data != null)
                        {
                            if (order_data.Orders != null)
                            {
                                // CANCEL SUCSESS AND WE HAVE GOT ORDERS TO CANCEL
                                if (order_id == IntOrderID)
                                    SendFinalStatus(IntOrderID, TORLAFENOrderState.OrderCancelled);
                            }
                            else
                            {
                                Log("CancelReject!!! IntID= " + IntOrderID);
                                RefreshOrderState(ref order_info, IntOrderID, GetAccountNameByID(account_id), order_id);
                            }
                        }
                        else
                        {
                            Log("CancelReject!!! IntID= " + IntOrderID);
                            RefreshOrderState(ref order_info, IntOrderID, GetAccountNameByID(account_id), order_id);
                        }
                        // The account is flagged for update after every cancel reply, accepted or
                        // not.
                        NeedUpdateAccount(account_id);

                    });
                    result = 1;
                }
            }
            return result;
        }
        public int PlaceOrderColl(string strContract, TORLAFENOrderCollParams OrderCollParams)
        {
            return 0;
        }
        public int RequestOrderListHistory(TORLAFENHistoryRequestParams HistoryRequestParams)
        {
            return 1;
        }
        private void OnNewOrderState(OpenOrderActivityRec_v1 orderActivity)
        {
            if (orderActivity.OrderId != null && orderActivity.OrderId.Length > 0)
            {
                SOrderInfo order_info = GetOrderInfoByBrokerID(long.Parse(orderActivity.OrderId));
                order_info.IsInitailized();
            }
            return;
        }
        /// <summary>
        /// Builds a state event from a successful placement reply and raises it only when it
        /// differs from the last state stored for the internal id.
        /// </summary>
        private void OnNewOrderState(string strContract, string accountID, ref TORLAFENOrderParams OrderParams, OrderInfoExResponse_v2 order)
        {
            ResetOrderPlaceTime();
            TORLAFENOrderStateEvent OrderStateEvent = new TORLAFENOrderStateEvent();

            OrderStateEvent = GetOrderState(strContract, OrderParams, order);
            // A state of OrderSent is promoted: limit orders become OrderActive and every other
            // type becomes OrderAccepted.
            if (TORLAFENOrderState.OrderSent == OrderStateEvent.m_OrderState)
                OrderStateEvent.m_OrderState = ((TORLAFENOrderType.LimitOrder == OrderStateEvent.m_BaseData.m_Type) ? TORLAFENOrderState.OrderActive : TORLAFENOrderState.OrderAccepted);
            OrderStateEvent.m_OldOrderState = TORLAFENOrderState.OrderUnknown;
            OrderStateEvent.m_Text = "";
            OrderStateEvent.m_BaseData.m_IntOrderID = OrderParams.m_IntOrderID;
            // When the broker id already maps to a known order, that order's internal id replaces
            // the one from the request parameters.
            SOrderInfo order_info = GetOrderInfoByBrokerID(OrderStateEvent.m_BaseData.m_BrokerOrderID);
            if (order_info.IsInitailized())
            {
                OrderStateEvent.m_BaseData.m_IntOrderID = order_info.m_OrderParams.m_IntOrderID;
            }
            // IsNoChangesState filters repeats. Only a changed state is stored in LastOrderStates
            // and passed to OnOrderState.
            if (!IsNoChangesState(OrderStateEvent.m_BaseData.m_IntOrderID, ref OrderStateEvent))
            {
                LastOrderStates[OrderStateEvent.m_BaseData.m_IntOrderID] = OrderStateEvent;
                OrderStateEvent.m_BaseData.m_Account = OrderParams.m_AddParams.m_Account;
                OnOrderState(OrderStateEvent);
            }
            // The in-progress mark is cleared whether or not an event was raised.
            InProcOrderIDs.Remove(OrderStateEvent.m_BaseData.m_IntOrderID);
        }
        /// <summary>
        /// Raises an OrderRejected event with the given message and the account alias. It does not
        /// go through IsNoChangesState or LastOrderStates, so each rejection is always raised.
        /// </summary>
        private void OnNewOrderReject(string strContract, string accountID, ref TORLAFENOrderParams OrderParams, string message)
        {
            ResetOrderPlaceTime();
            TORLAFENOrderStateEvent OrderStateEvent = new TORLAFENOrderStateEvent();
            OrderStateEvent = GetOrderState(strContract, OrderParams, TORLAFENOrderState.OrderRejected);
            OrderStateEvent.m_Text = message;
            OrderStateEvent.m_BaseData.m_Account = GetAccountAliasByID(accountID);
            OnOrderState(OrderStateEvent);
        }
    }
}
