/*
 * Connects a broker API client to the trading framework for two markets, Fut and FrFut, and covers
 * login, account discovery, order sending, asynchronous order and fill reports, and position and
 * order recovery. The client raises separate general, error and order events for each market, and
 * each is forwarded to one shared handler tagged with an APIMarket value. Login advances per
 * market in LoginState; accounts are published only when every entry reaches AccountReady. Logout
 * flags accumulate in LogoutState until every entry reaches LogoutFinish, which can arm a one-shot
 * reconnect timer marshalled through a control. Sent orders wait in SendingOrders_ under their
 * work ID until a result report supplies the broker order ID, and fills whose order lookup fails
 * are parked per market and replayed later.
 */
using System;
using System.Collections.Generic;
using Concord.API.Future.Client;
using System.Diagnostics;
using System.Timers;


using System.Windows.Forms;
using Fenvivia;

namespace FENBEREL.Concord
{
    /// <summary>
    /// Overrides the base connection's connect, disconnect, reconnect, send, cancel, query and
    /// clear hooks. Every broker callback enters through the six event wrappers and then the three
    /// shared report handlers.
    /// </summary>
    class ConcordsConnection : Fenvivia.BrokerConnection
    {
        //协会交易客户端
        private ucClient client;

        /// <summary>
        /// Used with WorkingOrders_ in every TryGetWorkingOrder lookup made by the report handlers.
        /// It is emptied on reconnect, on either clear, and whenever SendingOrdersFinished runs.
        /// </summary>
        Fenvivia.BrokerApiUnmappedOrders UnmappedOrders_ = new Fenvivia.BrokerApiUnmappedOrders();
        /// <summary>
        /// Holds orders that have been sent but not yet answered, keyed by the work ID the order
        /// object carries after sending. OnOrderResultImp removes each one when its "I" report
        /// arrives, and SendingOrdersFinished runs once the collection is empty. Whether it is
        /// empty is also passed to every TryGetWorkingOrder call.
        /// </summary>
        Fenvivia.BrokerApiSendingOrders<string, FENBEREL.Concord.ConcordsOrder> SendingOrders_ = new Fenvivia.BrokerApiSendingOrders<string, FENBEREL.Concord.ConcordsOrder>();

        /// <summary>
        /// None is used only for failures that happen before any market-specific report exists,
        /// such as the initial Login call or an exception in ConnectToBroker.
        /// </summary>
        enum APIMarket
        {
            None = 0,
            Fut = 1,
            FrFut = 2
        }

        /// <summary>
        /// Stores the seven comma fields of one account line from QueryAccountInfo, filled in
        /// declaration order from fields 0 to 6. Being a struct, it has to be written back into
        /// AccountMap_ after every change.
        /// </summary>
        struct AccountInfo
        {
            public string Market;
            public string IDNO;
            public string Name;
            public string BrkNo;
            public string AcNo;
            public string AeNo;
            public string FirstTmLogin;
        }

        /// <summary>
        /// CheckAccReady treats every value other than AccountReady as not ready, so a market left
        /// in LoginFail or LoginError holds back account publication.
        /// </summary>
        enum ClientState
        {
            Idle = 0,      //未连接服务器
            Loging = 101, //登录中
            LoginSuccess = 102, //登录成功
            OrdDisconn = 210,  //交易服务器断开
            LoginFail = 211,   //登陆失败
            LoginError = 212, //登录错误
            RptDisconn = 214,	// 报价服务器断开
            AccountReady = 1021,  //帳號登入完成
        }

        private enum ConnectType
        {
            Order = 0,
            report = 1
        }

        /// <summary>
        /// LogoutFinish is the bitwise OR of the other three flags (1 | 16 | 256 = 273). A market
        /// counts as logged out only after a logout success and both link-off reports have been
        /// OR-ed into its entry, in any order.
        /// </summary>
        [Flags]
        private enum clientLogOutState
        {
            None = 0,
            LogoutSuccess = 1,
            OrderLinkOff = 16,
            ReportLinkOff = 256,
            LogoutFinish = 273
        }

        /// <summary>
        /// Keyed by AccRec.AccKey. An entry is written only when an account is first registered in
        /// AccRecs; an account that is already known keeps its first AccountInfo.
        /// </summary>
        System.Collections.Generic.SortedDictionary<string, AccountInfo> AccountMap_ = new System.Collections.Generic.SortedDictionary<string, AccountInfo>();

        /// <summary>
        /// Holds one row of the FrFut commodity reply as strings, with fields 0 to 13 in reply
        /// order. Field 1, the commodity number, is both Comno and the row's key in CommMap_.
        /// </summary>
        public struct RfCommodityInfo
        {
            public string ExhID;
            public string Comno;
            public string Display;
            public string ContractSize;
            public string Denominator;
            public string Tickunit;
            public string Limitqty;
            public string Opentime;
            public string Closetime;
            public string Currency;
            public string Tradeflag;
            public string Showflag;
            public string Dtradeflag;
            public string Dtovertime;
        }
        /// <summary>
        /// Filled by QueryCommodity and read by GetRfExchengID and GetRfCommdityInfo. A later
        /// refresh overwrites the row for each commodity number it contains.
        /// </summary>
        System.Collections.Generic.SortedDictionary<string, RfCommodityInfo> CommMap_ = new System.Collections.Generic.SortedDictionary<string, RfCommodityInfo>();
        /// <summary>
        /// Used for FrFut only. It maps the order key in field 37 of a status report to the request
        /// key the order is tracked by, because OnOrdMatImp finds FrFut fills through field 37. The
        /// first mapping for a key is kept, and ClearOrders and ClearForeignOrders empty the map.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> ClOrdIDMap_ = new System.Collections.Generic.Dictionary<string, string>();

        //用來執行重新連線
        System.Windows.Forms.Control m_invoker = new Control();


        /// <summary>
        /// One-shot timer that CheckLogoutReady arms. System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, so the handler posts ConnectToBroker through m_invoker and the login
        /// runs on the thread that created the control.
        /// </summary>
        System.Timers.Timer ReConnectTimer = new System.Timers.Timer();
        void ReConnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_invoker.BeginInvoke(new MethodInvoker(delegate()
            {
                ConnectToBroker();
            }));
        }

        //改單時,需將sentOrderid轉換為請求連線時的sentOrdeorid
        System.Collections.Generic.SortedDictionary<string, string> CancelKeyMap = new System.Collections.Generic.SortedDictionary<string, string>();

        /// <summary>
        /// Holds fills whose order lookup failed, collected per request key as UnMapDeal.
        /// OnOrderResultImp replays them by the broker order ID from field 11, and OnOrdRptImpl
        /// replays them by request key. Reconnect clears the dictionary.
        /// </summary>
        System.Collections.Generic.SortedDictionary<string, UnMapDeal> UnmapedFutDealOrder_ = new System.Collections.Generic.SortedDictionary<string, UnMapDeal>();
        /// <summary>
        /// FrFut counterpart of the parked Fut fills, with the same replay and clearing rules.
        /// </summary>
        System.Collections.Generic.SortedDictionary<string, UnMapDeal> UnmapedRFDealOrder_ = new System.Collections.Generic.SortedDictionary<string, UnMapDeal>();

        /// <summary>
        /// An entry is created the first time a market is set. The no-market overload writes both
        /// Fut and FrFut, so after one login attempt both keys exist; LoginFail or LoginError with
        /// APIMarket.None can add a third key.
        /// </summary>
        System.Collections.Generic.Dictionary<APIMarket, ClientState> LoginState = new System.Collections.Generic.Dictionary<APIMarket, ClientState>();
        /// <summary>
        /// Uses the same create-on-first-set rule as LoginState. CheckLogoutReady needs every entry
        /// here to reach LogoutFinish.
        /// </summary>
        System.Collections.Generic.Dictionary<APIMarket, clientLogOutState> LogoutState = new System.Collections.Generic.Dictionary<APIMarket, clientLogOutState>();

        /// <summary>
        /// Creates the client and subscribes its six report events, three per market, to thin
        /// wrappers. The invoker control is created here on the constructing thread before the
        /// reconnect timer can ever post to it. Dispose removes exactly these handlers.
        /// </summary>
        public ConcordsConnection(Fenvivia.BrokerConnectionParam param, Fenvivia.BaseTradingCenter tradingCenter) 
            : base(param, tradingCenter)
        {
            //注册用户登陆结果委托
            client = new ucClient();
            client.OnFGeneralReport += new ucClient.dlgFGeneralReport(OnFGeneralReport);
            client.OnFErrorReport += new ucClient.dlgFErrorReport(OnFErrorReport);
            client.OnFOrderReport += new ucClient.dlgFOrderReport(OnFOrderReport);

            client.OnFFGeneralReport += new ucClient.dlgFFGeneralReport(OnFFGeneralReport);
            client.OnFFErrorReport += new ucClient.dlgFFErrorReport(OnFFErrorReport);
            client.OnFFOrderReport += new ucClient.dlgFFOrderReport(OnFFOrderReport);
            m_invoker.CreateControl();

            ReConnectTimer.Elapsed += new ElapsedEventHandler(ReConnectTimer_Elapsed);
        }

        /// <summary>
        /// Removes the handlers with new delegate instances; this works because delegate removal
        /// compares target and method. Setting client to null makes DisconnectToBroker and
        /// LoginFail skip their Logout calls afterwards.
        /// </summary>
        public override void Dispose()
        {
            if (client != null)
            {
                client.OnFGeneralReport -= new ucClient.dlgFGeneralReport(OnFGeneralReport);
                client.OnFErrorReport -= new ucClient.dlgFErrorReport(OnFErrorReport);
                client.OnFOrderReport -= new ucClient.dlgFOrderReport(OnFOrderReport);

                client.OnFFGeneralReport -= new ucClient.dlgFFGeneralReport(OnFFGeneralReport);
                client.OnFFErrorReport -= new ucClient.dlgFFErrorReport(OnFFErrorReport);
                client.OnFFOrderReport -= new ucClient.dlgFFOrderReport(OnFFOrderReport);
                client.Dispose();
                client = null;
            }

            // Errors from timer teardown are swallowed so that base.Dispose still runs.
            try
            {
                ReConnectTimer.Elapsed -= new ElapsedEventHandler(ReConnectTimer_Elapsed);
                ReConnectTimer.Dispose();
            }
            catch { }
            base.Dispose();
        }

        /// <summary>
        /// Private login routine shared by the public override and the reconnect timer. It creates
        /// a signer for the user ID, marks both markets Loging and calls Login. Everything after a
        /// "101" reply continues asynchronously in OnGeneralReport. Returns false on signer
        /// failure, on a login code other than "101", or on any exception, and each of these also
        /// moves the connection to LoginError.
        /// </summary>
        bool ConnectToBroker()
        {
            try
            {
                string error;//临时变量
                string error1;//临时变量

                string userID = base.ConnectionParam.UserID;
   
                Almedor.PELRATOR.DigSgn.Concords.ConcordsDigSgnCreater digsgn = new Almedor.PELRATOR.DigSgn.Concords.ConcordsDigSgnCreater();
                // A signer failure ends the attempt before SetLoginState runs, so LoginState keeps
                // whatever it held from an earlier session.
                if (!digsgn.CreateSigner(null, userID, null))
                {
                    SetConnectionState(Fenvivia.BrokerConnectionState.LoginError, digsgn.LastErr);
                    return false;
                }
                SetLoginState(ClientState.Loging);
                //登陆
                string IP = base.ConnectionParam.HostParam;

                WriteLogMsg(Fenvivia.MessageLevel.Detail, string.Format("user={0}, host={1}", userID, IP));

                // Login returns a status code and passes its message out through error1. On
                // failure LoginFail is given APIMarket.None, so the failure is stored under a None
                // key beside Fut and FrFut.
                error = client.Login(userID, base.ConnectionParam.PassWD, IP, out error1);
                if (error != "101")  //登录失败
                {//通知无法登陆
                    WriteLogMsg(Fenvivia.MessageLevel.Critical, "LoginFail:" + error);
                    LoginFail(APIMarket.None, error1);
                    return false;
                }

                // This commodity reply is only logged, at Critical level; CommMap_ is filled
                // separately by QueryCommodity when FrFut reports "102".
                error = client.FFQueryCommo(out error1);
                if (error == "000")
                {
                    WriteLogMsg(Fenvivia.MessageLevel.Critical, "外期商品:" + error1);
                }
                else
                {
                    WriteLogMsg(Fenvivia.MessageLevel.Critical, "外期商品資料查詢失敗:" + error);
                }
            }
            catch (Exception ex)
            {
                WriteLogMsg(Fenvivia.MessageLevel.Critical, "LoginFail" + ex.Message);
                LoginFail(APIMarket.None, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lets the base class handle the API log path first, then runs the private login routine
        /// and returns its result.
        /// </summary>
        public override bool ConnectToBroker(string apiLogPath)
        {
            base.ConnectToBroker(apiLogPath);
            return ConnectToBroker();
        }

        /// <summary>
        /// Logs the message returned by Logout and then disconnects through the base class. Logout
        /// completion reports are not waited for here.
        /// </summary>
        public override bool DisconnectToBroker()
        {
            if (client != null)
            {
                string error;
                client.Logout(out error);
                WriteLogMsg(Fenvivia.MessageLevel.Detail | Fenvivia.MessageLevel.Error, error);
            }

            return base.DisconnectToBroker();

        }

        /// <summary>
        /// Logs out and clears all in-flight, unmapped and parked-fill state, so that reports from
        /// the old session cannot be matched after reconnecting. The new login is not started here:
        /// CheckLogoutReady arms the timer once every market's logout flags reach LogoutFinish.
        /// </summary>
        protected override void Reconnect()
        {
            SetConnectionState(Fenvivia.BrokerConnectionState.Reconnecting, "Reconnecting...");
            string error;
            string error1;
            //登出
            error = client.Logout(out error1);

            SetConnectionState(Fenvivia.BrokerConnectionState.Reconnecting, string.Format("Reconnecting...Logout_{0}", error1));

            //清除送出委託
            SendingOrders_.Clear();

            //清除未對應委託
            UnmappedOrders_.Clear();

            //清除委託成交回報
            UnmapedFutDealOrder_.Clear();

            UnmapedRFDealOrder_.Clear();

            // If Logout does not return "103", no LogoutSuccess bit is set, so link-off reports
            // alone cannot reach 273. Example: "103" sets 1 on both markets, a later "113" adds 16
            // and a "118" adds 256, giving 273 for that market.
            if (error == "103")  //登出成功
            {
                SetLogoutState(clientLogOutState.LogoutSuccess);
                CheckLogoutReady();
            }
        }

        /// <summary>
        /// Gives both markets the same state; it is used when a login attempt starts.
        /// </summary>
        private void SetLoginState(ClientState state)
        {
            SetLoginState(APIMarket.Fut, state);
            SetLoginState(APIMarket.FrFut, state);
        }

        /// <summary>
        /// Upsert: replaces the market's state if it has one, otherwise adds it.
        /// </summary>
        private void SetLoginState(APIMarket market, ClientState state)
        {
            if (LoginState.ContainsKey(market))
            {
                LoginState[market] = state;
            }
            else
            {
                LoginState.Add(market, state);
            }
        }

        /// <summary>
        /// Applies the same flag to both markets. With None it resets both for the next session.
        /// </summary>
        private void SetLogoutState(clientLogOutState state)
        {
            SetLogoutState(APIMarket.Fut, state);
            SetLogoutState(APIMarket.FrFut, state);
        }
        /// <summary>
        /// None replaces the stored flags outright, and any other value is OR-ed in, so a repeated
        /// report leaves the flags unchanged. A market with no entry yet takes the value exactly as
        /// given.
        /// </summary>
        private void SetLogoutState(APIMarket market, clientLogOutState state)
        {
            if (LogoutState.ContainsKey(market))
            {
                if (state == clientLogOutState.None) LogoutState[market] = state;  //No Init , close socket
                else LogoutState[market] |= state; //only off flag
            }
            else
            {
                LogoutState.Add(market, state);
            }
        }

        /// <summary>
        /// Returns false while any LoginState entry is not AccountReady. When all are ready, it
        /// publishes AccRecs through SetAccReady, or sets LoginError if no account was found. It
        /// returns true in both of those cases, so true means every market has settled, not that
        /// accounts exist.
        /// </summary>
        bool CheckAccReady()
        {
            foreach (var item in LoginState.Values)
            {
                if (item != ClientState.AccountReady)
                    return false;
            }
            if (AccRecs.Count != 0)
            {
                SetAccReady(this.AccRecs);
            }
            else
            {
                SetConnectionState(Fenvivia.BrokerConnectionState.LoginError, "無可用帳號");
            }
            return true;
        }

        /// <summary>
        /// Every LogoutState entry must equal 273. A partial value such as 17 (logout plus order
        /// link off) returns false and waits for the next report. When all entries are finished, a
        /// reconnect is armed if the trading center asks for one. The flags are then reset to None
        /// so the next session counts from zero.
        /// </summary>
        private bool CheckLogoutReady()
        {
            foreach (var item in LogoutState)
            {
                WriteLogMsg(Fenvivia.MessageLevel.Critical, String.Format("CheckLogoutReady:{0}_{1}", item.Key, item.Value));
                if (item.Value != clientLogOutState.LogoutFinish)
                {
                    return false;
                }
            }
            if ((this.TradingCenter as Fenvivia.BrokerConnectionsTradingCenter).NeedReconn)
            {
                WriteLogMsg(Fenvivia.MessageLevel.Critical, String.Format("Reconnect......{0}秒後重新連線", (this.TradingCenter as Fenvivia.BrokerConnectionsTradingCenter).ReconnectInterval));
                // The trading center gives the interval in seconds and the timer needs
                // milliseconds, so 30 becomes 30000. With AutoReset false the timer fires once per
                // arming.
                ReConnectTimer.Interval = (this.TradingCenter as Fenvivia.BrokerConnectionsTradingCenter).ReconnectInterval * 1000;
                ReConnectTimer.AutoReset = false;
                ReConnectTimer.Start();
            }

            SetLogoutState(clientLogOutState.None);
            return true;
        }

        //连接服务器结果消息
        void OnGeneralReport(APIMarket market, ref string strMsgCode, ref string strMsg)
        {
            // Dispatches session-level codes for one market. "102" starts account discovery, and
            // for FrFut also the commodity refresh. "104" and "105" mark the market ready, "113"
            // and "118" feed the logout flags, and "211", "998" and "999" set failure states.
            // Other codes are ignored apart from the optional log line.
            if (LogDetailFlag >= Fenvivia.MessageLevel.MessageComm)
                WriteLogMsg(Fenvivia.MessageLevel.Debug, String.Format("OnGeneralReport code={0}, msg={1}, market={2}", strMsgCode, strMsg, market));
            switch (strMsgCode)
            {
                case "102": //登录成功
                    // QueryAccountInfo also sets AccountReady when it succeeds, but CheckAccReady
                    // is called only from the "104"/"105" branch.
                    SetLoginState(market, ClientState.LoginSuccess);
                    string error;
                    // A failed account query marks the market LoginFail, but the FrFut commodity
                    // query below still runs.
                    if (!(QueryAccountInfo(market, out error))) LoginFail(market, error);
                    if (market == APIMarket.FrFut)
                    {
                        QueryCommodity();
                    }
                    break;
                case "104":
                case "105": //連線設定完成 104:交易完成 105:交易&報價
                    SetLoginState(market, ClientState.AccountReady);
                    CheckAccReady();
                    break;
                case "211":
                    LoginFail(market, strMsg);
                    break;
                case "998":
                    LoginError(market, strMsg);
                    break;
                case "999":
                    LoginError(market, strMsg);
                    break;
                case "113": //委託連線中斷
                    // A market's order link dropping adds 16 to its logout flags. CheckLogoutReady
                    // goes on only if every market has reached 273.
                    SetLogoutState(market, clientLogOutState.OrderLinkOff);
                    CheckLogoutReady();
                    break;
                case "118": //報價連線中斷
                    SetLogoutState(market, clientLogOutState.ReportLinkOff);
                    CheckLogoutReady();
                    break;
            }
        }

        //登入和更改密码错误消息
        void OnErrorReport(APIMarket market, ref string strMsgCode, ref string strMsg)
        {
            // Only the five listed codes end the login through LoginFail. Any other error code is
            // only logged.
            if (LogDetailFlag >= Fenvivia.MessageLevel.Error)
                WriteLogMsg(MessageLevel.Debug, String.Format("OnErrorReport code={0}, msg={1}, market={2}", strMsgCode, strMsg, market));

            switch (strMsgCode)
            {
                case "201": //!交易執行系統故障！
                case "203": //!交易執行系統故障！
                case "211": //!帳號認證失敗！
                case "215": //!交易執行系統故障！
                case "999": //!系統連線錯誤！
                    LoginFail(market, strMsg);
                    break;
            }

        }
        //接受所有委托回报信息
        void OnOrderReport(APIMarket market, ref string strMsgCode, ref string strMsg)
        {
            // Only reports with code "000" are parsed. The text is wrapped in a tag-indexed
            // MessageBuilder, and reports whose field 35 is "8" or "9" are routed on field 150.
            // Field 20103 carries the same work ID that SendNewBrokerOrder registered in
            // SendingOrders_, which is how OnOrderResultImp finds the sent order.
            if (LogDetailFlag >= Fenvivia.MessageLevel.Error)
                WriteLogMsg(MessageLevel.Debug, String.Format("OnOrderReport code={0},market={1}, msg={2}", strMsgCode, market, strMsg));

            if (strMsgCode != "000")
                return;

            Fenvivia.MessageBuilder message = new Fenvivia.MessageBuilder(strMsg);

            string messageType = message["35"];
            if (messageType == null)
                return;

            //委託執行結果，委託回應報告，委託執行報告
            if (messageType == "8" || messageType == "9")
            {
                string execType = message["150"];
                string workOrderID = message["20103"];
                string code = message["103"];

                switch (execType)
                {
                    case "I": //委託執行結果
                        OnOrderResultImp(market, message, workOrderID);
                        break;

                    case "8":
                    case "P8":	//申报效验失败委托回报
                        OnOrdErrImp(market, message, execType);
                        break;

                    // For FrFut every "F" report is handled as a fill. For Fut, field 103 decides:
                    // "00" is a fill, "47" or "48" goes to the dynamic-reject handler, and any
                    // other value drops the report.
                    case "F":	//成交和刪除
                        if (market != APIMarket.Fut)
                            OnOrdMatImp(market, message);
                        else if (code == "00")
                            OnOrdMatImp(market, message);
                        else if ((code == "48") || (code == "47"))
                            OnOrdDymanicRejectImp(market, message, execType);
                        break;

                    case "0":	//未成交
                    case "4":	//已刪除
                    case "5":	//已改單
                    case "M":  //部分成交/刪除
                    case "P0":	//申报待刪除
                    case "P4":	//申报待更改
                        OnOrdRptImpl(market, message, execType);
                        break;
                }
            }
        }

        /// <summary>
        /// The six wrappers tag each client event with its market and pass the strings by ref to
        /// the shared handlers, which never reassign them.
        /// </summary>
        void OnFGeneralReport(string strMsgCode, string strMsg)
        {
            OnGeneralReport( APIMarket.Fut, ref strMsgCode, ref strMsg);
        }

        void OnFErrorReport(string strMsgCode, string strMsg)
        {
            OnErrorReport( APIMarket.Fut, ref strMsgCode, ref strMsg);
        }

        void OnFOrderReport(string strMsgCode, string strMsg)
        {
            OnOrderReport(APIMarket.Fut, ref strMsgCode, ref strMsg);
        }

        void OnFFGeneralReport(string strMsgCode, string strMsg)
        {
            OnGeneralReport( APIMarket.FrFut, ref strMsgCode, ref strMsg);
        }

        void OnFFErrorReport(string strMsgCode, string strMsg)
        {
            OnErrorReport( APIMarket.FrFut, ref strMsgCode, ref strMsg);
        }

        void OnFFOrderReport(string strMsgCode, string strMsg)
        {
            OnOrderReport( APIMarket.FrFut, ref strMsgCode, ref strMsg);
        }

        //*********************************************************
        //各项操作/信息查询
        //*********************************************************

        bool QueryAccountInfo(APIMarket market, out string error)
        {
            // Fetches the account list for one market and merges it into AccRecs. The reply has
            // one account per line with at least seven comma fields. The account key is built from
            // fields 3 and 4 plus an empty third part, for example "B1-A2-". The same account
            // reported by both markets therefore maps to one AccRec whose AccMarket gains both
            // market bits.
            error = null;
            string rCode = null;//查询回传代码
            string strMsg = string.Empty;
            switch (market)
            {
                case APIMarket.Fut:
                    rCode = client.FQueryAccountInfo(out strMsg);
                    break;
                case APIMarket.FrFut:
                    rCode = client.FFQueryAccountInfo(out strMsg);
                    break;
            }

            if (LogDetailFlag >= Fenvivia.MessageLevel.Detail)
                WriteLogMsg(Fenvivia.MessageLevel.Detail, string.Format("QueryAccountInfo market={0}, rCode={1}, msg={2}", market, rCode, (strMsg ?? string.Empty).Replace('\n', ';')));

            // A null code, any code other than "000", or a null message fails the query, and the
            // caller turns that into LoginFail for the market.
            if (rCode == null || rCode != "000" || strMsg == null)
            {
                error = string.Format("查詢帳號失敗. market={0} rCode={1}, msg={2}", market, rCode, strMsg);
                return false;
            }

            string userID = base.ConnectionParam.UserID;

            string[] info = strMsg.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string msg in info)
            {
                string[] strAccItems = msg.Split(',');
                // Lines with fewer fields are skipped. A reply with no valid line still succeeds
                // with no accounts, and CheckAccReady later reports that no account is usable.
                if (strAccItems.Length < 7)
                    continue;

                //記得hostparam要設定好
                string accKey = String.Format("{0}-{1}-{2}", strAccItems[3], strAccItems[4], string.Empty);
                Fenvivia.AccMarket newAccMarket = 0;

                Fenvivia.AccRec accrec = Fenvivia.AccRec.FetchAccRec(accKey);

                switch (market)
                {
                    case APIMarket.Fut:
                        newAccMarket = Almedor.PELRATOR.TW.MarketLoader.TwFutAccMarket.AccMarket;
                        break;

                    case APIMarket.FrFut:
                        newAccMarket = Almedor.PELRATOR.TW.MarketLoader.FrFutAccMarket.AccMarket;
                        break;
                }

                // GetAccRec takes the record by ref. When it reports the account as already known,
                // only the new market bit is OR-ed into the record it leaves in accrec.
                if (AccRecs.GetAccRec(ref accrec))
                {
                    //changed
                    accrec.AccMarket |= newAccMarket;
                }
                else
                {
                    accrec.AccMarket = newAccMarket;
                    accrec.AccName = strAccItems[2];
                    accrec.BrokerConnection = this;
                    // A new account must have its signer loaded for the login user before it is
                    // added. A failure ends the whole query, but accounts from earlier lines stay
                    // added.
                    if (!accrec.LoadDigSgnCreater(Almedor.PELRATOR.DigSgn.Concords.ConcordsDigSgnCreater.CreateString, userID))
                    {
                        error = string.Format("載入簽章失敗. uid={0}", userID);
                        return false;
                    }

                    AccRecs.Add(accrec);

                    // AccountInfo is a struct, so TryGetValue returns a copy. The filled copy
                    // takes effect only through the indexer write below.
                    AccountInfo accountInfo = new AccountInfo();
                    if (!AccountMap_.TryGetValue(accrec.AccKey, out accountInfo))
                    {
                        AccountMap_.Add(accrec.AccKey, accountInfo);

                    }

                    accountInfo.Market = strAccItems[0];
                    accountInfo.IDNO = strAccItems[1];
                    accountInfo.Name = strAccItems[2];
                    accountInfo.BrkNo = strAccItems[3];
                    accountInfo.AcNo = strAccItems[4];
                    accountInfo.AeNo = strAccItems[5];
                    accountInfo.FirstTmLogin = strAccItems[6];

                    AccountMap_[accrec.AccKey] = accountInfo;
                }


                // Order creators are rebuilt from the combined AccMarket for every line, so an
                // account seen in both markets ends up with creators for both.
                accrec.OrderCreaters = ConcordsOrderCreaters.Creaters.CreateAccCreaters(accrec.AccMarket);
            }
            // Marks the market ready here as well as on the "104"/"105" report.
            SetLoginState(market, ClientState.AccountReady);
            return true;
        }

        /// <summary>
        /// Refreshes CommMap_ from the FrFut commodity list. Lines with fewer than 14 fields are
        /// skipped, and fields 0 to 13 map in order onto RfCommodityInfo, keyed by field 1. A code
        /// other than "000" leaves the map unchanged.
        /// </summary>
        private void QueryCommodity()
        {
            string RCode, msg;
            RCode = client.FFQueryCommo(out msg);

            if (LogDetailFlag >= Fenvivia.MessageLevel.MessageComm)
                WriteLogMsg(MessageLevel.Detail, String.Format("QueryCommodity rCode={0}", RCode));

            if (RCode != "000")
                return;

            string[] infoArr = msg.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string info in infoArr)
            {
                string[] strarr = info.Split(',');

                if (strarr.Length < 14)  //不是所有品項都會回傳所有欄位
                    continue;

                string comno = strarr[1];
                RfCommodityInfo comms = new RfCommodityInfo();
                // On a miss TryGetValue resets comms to default, and the Add only reserves the
                // key. The updated copy is stored by the indexer write at the end, as it must be
                // for a struct.
                if (!CommMap_.TryGetValue(comno, out comms))
                {
                    comms.Comno = comno;
                    CommMap_.Add(comno, comms);
                }

                comms.ExhID = strarr[0];
                comms.Display = strarr[2];
                comms.ContractSize = strarr[3];
                comms.Denominator = strarr[4];
                comms.Tickunit = strarr[5];
                comms.Limitqty = strarr[6];
                comms.Opentime = strarr[7];
                comms.Closetime = strarr[8];
                comms.Currency = strarr[9];
                comms.Tradeflag = strarr[10];
                comms.Showflag = strarr[11];
                comms.Dtradeflag = strarr[12];
                comms.Dtovertime = strarr[13];
                CommMap_[comno] = comms;
            }
        }

        /// <summary>
        /// Records the failure for the market and forces the connection into LoginError. If the
        /// connection had already reached LoginSuccessful, the client is logged out first.
        /// </summary>
        private void LoginFail(APIMarket market, string msg)
        {
            SetLoginState(market, ClientState.LoginFail);

            // 更改顶层的连接状态。
            if (this.ConnectionState == Fenvivia.BrokerConnectionState.LoginSuccessful)
            {
                if (client != null)
                {
                    string error;
                    client.Logout(out error);
                }
            }

            SetConnectionState(Fenvivia.BrokerConnectionState.LoginError, msg);

        }
        /// <summary>
        /// Unlike LoginFail, this makes no Logout call.
        /// </summary>
        private void LoginError(APIMarket market, string msg)
        {
            SetLoginState(market, ClientState.LoginError);
            // 更改顶层的连接状态。
            SetConnectionState(BrokerConnectionState.LoginError, msg);
        }

        //*********************************************************
        //送出委託,改單,刪單
        //*********************************************************
        #region Send Order

        protected override bool SendNewBrokerOrder(BrokerOrder order, out string sendResult)
        {
            // Sends a new order through the client and registers it in SendingOrders_ under its
            // work ID so the later "I" report can find it. Returns false, with nothing registered,
            // when the order is not this connection's order type, the reply cannot be parsed, or
            // ResultCode is non-zero. An order with no work ID is accepted but never registered,
            // so no result report can attach to it.
            ConcordsOrder concords = order as ConcordsOrder;
            if (concords == null) // wrongly sent to me.
            {
                sendResult = order.SetUnknowBrokerOrder("Concords");
                return false;
            }

            sendResult = concords.SendNewOrder(client);
            if (!concords.ParseResult(sendResult, Fenvivia.BrokerResultType.Requested))
                return false;

            if (concords.ResultCode != 0)
                return false;

            if (concords.WorkID != null)
            {
                SendingOrders_.AddBrokerOrder(concords.WorkID, concords);
            }

            return true;
        }

        protected override void SendCancelOrder(BrokerOrder order)
        {
            // Sends a cancel or amend. Any pending entry under the order's current work ID is
            // dropped first. Then the request is sent and its reply parsed. If the order is still
            // working and has a work ID afterwards, it is registered again to wait for its own "I"
            // report.
            ConcordsOrder concords = order as ConcordsOrder;
            if (concords == null) // wrongly sent to me.
                return;

            // A null work ID becomes an empty key, so the removal finds nothing.
            string csrequestkey = concords.WorkID ?? "";
            SendingOrders_.TryGetBrokerOrderAndRemove(csrequestkey);

            string sendresult = concords.SendCancel(client);

            concords.ParseResult(sendresult, Fenvivia.BrokerResultType.Cancel);

            //預估會重新掛單
            if (concords.WorkID != null && concords.IsWorkingOrder)
            {
                SendingOrders_.AddBrokerOrder(concords.WorkID, concords);
            }
        }

        protected override void SendingOrdersFinished()
        {
            // Runs each time SendingOrders_ drains, so unmapped orders never outlive the in-flight
            // batch.
            UnmappedOrders_.Clear(); //Concords不會有對不到的單
            base.SendingOrdersFinished();
        }

        void OnOrderResultImp(APIMarket market, Fenvivia.MessageBuilder message, string workID)
        {
            // Handles the send-result report. Field 11 is the broker order ID and field 20102 an
            // error text. They are packed as "id|code|text" for ParseResult, for example "A123|0|"
            // on success. Orders with an OrigOrderKey are parsed as cancel results and also record
            // sentOrderID → OrigOrderKey in CancelKeyMap, which FrFut cancel reports later use to
            // find the original key.
            ConcordsOrder sendingOrder = SendingOrders_.TryGetBrokerOrderAndRemove(workID);
            if (sendingOrder != null)
            {
                string sentOrderID = message["11"];  //一定要存起來，後面刪單要用...
                string errMsg = message["20102"];
                WriteLogMsg(Fenvivia.MessageLevel.Critical, String.Format("OrdResult[{0}/{1}] {2}", workID, sentOrderID, errMsg));

                // Any non-empty error text becomes IssuerReject; only an empty text gives code 0.
                long code = string.IsNullOrEmpty(errMsg) ? 0 : (long)Fenvivia.BrokerResultCode.IssuerReject;

                string resultString = string.Format("{0}|{1}|{2}", sentOrderID, code, errMsg);

                sendingOrder.ParseResult(resultString, string.IsNullOrEmpty(sendingOrder.OrigOrderKey) ? Fenvivia.BrokerResultType.Requested : Fenvivia.BrokerResultType.Cancel);

                if (!string.IsNullOrEmpty(sendingOrder.OrigOrderKey))
                {
                    // Replaces an existing mapping for the same ID instead of letting Add throw on
                    // a duplicate key.
                    if (CancelKeyMap.ContainsKey(sentOrderID))
                    {
                        CancelKeyMap.Remove(sentOrderID);
                    }
                    CancelKeyMap.Add(sentOrderID, sendingOrder.OrigOrderKey);
                }

                // Runs before the parked-fill replay below, and that replay looks the order up
                // again through WorkingOrders_.
                UnmappedOrders_.AssignTo(WorkingOrders_, sendingOrder);

                //拿已收到成交單卻還沒對應到sendingorder的單
                if (market == APIMarket.Fut && UnmapedFutDealOrder_.ContainsKey(sentOrderID))
                {
                    UnMapDeal decunmapdeal;
                    if (UnmapedFutDealOrder_.TryGetValue(sentOrderID, out decunmapdeal))
                    {
                        UnmapedFutDealOrder_.Remove(sentOrderID);
                        OnOrdMatImp(market, decunmapdeal.MSB);
                    }
                }
                else if (market == APIMarket.FrFut && UnmapedRFDealOrder_.ContainsKey(sentOrderID))
                {
                    UnMapDeal decunmapdeal;
                    if (UnmapedRFDealOrder_.TryGetValue(sentOrderID, out decunmapdeal))
                    {
                        UnmapedRFDealOrder_.Remove(sentOrderID);
                        OnOrdMatImp(market, decunmapdeal.MSB);
                    }
                }
            }

            // Runs whether or not the work ID matched, so a stray result report still triggers the
            // drain check.
            if (SendingOrders_.IsEmpty)
            {
                SendingOrdersFinished();
            }
        }

        //有錯誤時
        void OnOrdErrImp(APIMarket market, Fenvivia.MessageBuilder message, string execType)
        {
            // Handles the "8" and "P8" rejection reports. The request key comes from field 11 for
            // Fut and field 41 for FrFut. The matched unmapped order or working order gets
            // IssuerReject with field 58 as text, and a working order is also removed from
            // WorkingOrders_.
            string rejCode = message["103"];
            string text = message["58"];
            string requestKey = null;

            switch (market)
            {
                case APIMarket.Fut:
                    requestKey = message["11"];
                    break;
                case APIMarket.FrFut:
                    requestKey = message["41"];
                    break;
            }

            if (string.IsNullOrEmpty(requestKey))
                return;  //doesnt exist

            // Field 60 is padded to at least six characters and parsed whole as the order date.
            // Any value int.TryParse rejects falls back to today in yyyyMMdd form, including the
            // six spaces an empty field becomes.
            string ordTime = message["60"] ?? string.Empty;
            ordTime = ordTime.PadRight(6);
            int ordDate;
            if (!int.TryParse(ordTime, out ordDate))
                ordDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));


            Fenvivia.BrokerOrder order;
            Fenvivia.BrokerOrderUnmapped unmappedOrder;

            // The lookup receives the report date, the request key and whether orders are still in
            // flight. On false the report is dropped.
            if (!UnmappedOrders_.TryGetWorkingOrder(WorkingOrders_, ordDate, requestKey, out order, out unmappedOrder, !SendingOrders_.IsEmpty))
                return;

            if (unmappedOrder != null)
            {
                unmappedOrder.SetResult(BrokerResultCode.IssuerReject, text, Fenvivia.BrokerResultType.ErrorResult);
                return;
            }


            order.SetResult(BrokerResultCode.IssuerReject, text, Fenvivia.BrokerResultType.ErrorResult);

            WorkingOrders_.RemoveBrokerOrder(order);
        }

        //有錯誤時 改單或刪單依然會有委託編號。但有錯誤。
        void OnOrdDymanicRejectImp(APIMarket market, Fenvivia.MessageBuilder message, string execType)
        {
            // Handles Fut "F" reports whose field 103 is "47" or "48", always keyed by field 41.
            // As in OnOrdErrImp, the order is rejected and removed from WorkingOrders_. A "48"
            // whose order is no longer working is taken from FinishedOrders_ instead, and after a
            // "47" the order is filed into FinishedOrders_ under the request key.
            string rejCode = message["103"];
            string text = message["58"];
            string execrptType = message["103"]; //47:Reject, 48:CancelReject
            string requestKey = message["41"];

            if (string.IsNullOrEmpty(requestKey))
                return;  //doesnt exist

            string ordTime = message["60"] ?? string.Empty;
            ordTime = ordTime.PadRight(6);
            int ordDate;
            if (!int.TryParse(ordTime, out ordDate))
                ordDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));


            Fenvivia.BrokerOrder order;
            Fenvivia.BrokerOrderUnmapped unmappedOrder;

            if (!UnmappedOrders_.TryGetWorkingOrder(WorkingOrders_, ordDate, requestKey, out order, out unmappedOrder, !SendingOrders_.IsEmpty))
                return;

            if (unmappedOrder != null)
            {
                unmappedOrder.SetResult(BrokerResultCode.IssuerReject, text, Fenvivia.BrokerResultType.ErrorResult);
                return;
            }


            // For "48" the order may already have finished. Taking it out of FinishedOrders_ lets
            // the reject still be applied to it.
            if (order == null && execrptType == "48")
            {
                order = FinishedOrders_.TryGetBrokerOrderAndRemove(requestKey);
            }

            if (order == null)
                return;

            order.SetResult(BrokerResultCode.IssuerReject, text, Fenvivia.BrokerResultType.ErrorResult);

            WorkingOrders_.RemoveBrokerOrder(order);

            if (execrptType == "47" && order != null) //對方拒絕
            {
                FinishedOrders_.AddBrokerOrder(requestKey, order);
            }
        }

        //存在委係回報 通知委託狀態變更 新委託成功 刪除 刪除失敗 改單成功 改單失敗
        //新委託成功 (requestKey會改變) 沒有 redqQty,resQty,reqPrice,resPrice OrderNo=11 requestkey=sesskey
        //刪除 (requestkey會改變)，成交刪改??
        void OnOrdRptImpl(APIMarket market, Fenvivia.MessageBuilder message, string execType)
        {
            // Handles status reports. Fut uses field 41 for types "5", "4" and "P4" and field 11
            // otherwise. FrFut uses field 41, but for "4" and "P4" it translates that field
            // through CancelKeyMap back to the original order key, and drops the report if no
            // mapping exists.
            string requestKey = null;

            switch (market)
            {
                case APIMarket.Fut:
                    if (execType == "5" || execType == "4" || execType == "P4")
                    {
                        requestKey = message["41"];
                    }
                    else
                    {
                        requestKey = message["11"];
                    }

                    break;
                case APIMarket.FrFut:

                    //刪單報告
                    //20001	交易系統委託流水號	string,20	O
                    //20002	交易系統上次委託流水號	string,20	O
                    //20003	交易系統當初委託流水號	string,20	O

                    if (execType == "4" || execType == "P4")
                    {
                        if (!CancelKeyMap.TryGetValue(message["41"], out requestKey))
                            return;
                    }
                    else
                    {
                        requestKey = message["41"];
                    }

                    break;
            }

            if (string.IsNullOrEmpty(requestKey))
                return;  //doesnt exist

            string ordTime = message["60"] ?? string.Empty;
            ordTime = ordTime.PadRight(6);
            int ordDate;
            if (!int.TryParse(ordTime, out ordDate))
                ordDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));

            // The time is the last six characters of the padded field, so "093015" gives 93015. It
            // stays 0 if those characters are not numeric.
            int ordtime = 0;
            int.TryParse(ordTime.Substring(ordTime.Length - 6), out ordtime);

            Fenvivia.BrokerOrder order;
            Fenvivia.BrokerOrderUnmapped unmappedOrder;
            if (!UnmappedOrders_.TryGetWorkingOrder(WorkingOrders_, ordDate, requestKey, out order, out unmappedOrder, !SendingOrders_.IsEmpty))
            {
                return;
            }

            string orderKey = message["37"];

            // FrFut records the broker order key from field 37 against the request key the first
            // time it appears. Later fills need this mapping in OnOrdMatImp.
            if (market == APIMarket.FrFut && !string.IsNullOrEmpty(orderKey) && !ClOrdIDMap_.ContainsKey(orderKey))
            {
                ClOrdIDMap_.Add(orderKey, requestKey);
            }


            WriteLogMsg(Fenvivia.MessageLevel.Critical, String.Format("OrdRpt[{0}/{1}] execType={2}", requestKey, orderKey, execType));

            // The cancelled quantity is derived per market. Fut reads field 38 directly for cancel
            // and amend types. FrFut reads the remaining quantity from field 20010, with -1
            // standing for a missing or non-numeric value.
            int cancelQty = 0;
            int mifQty = -1;
            switch (market)
            {
                case APIMarket.Fut:
                    if (execType == "5" || execType == "4" || execType == "P4")
                    {
                        int.TryParse(message["38"], out cancelQty);
                    }
                    break;
                case APIMarket.FrFut:
                    if (!int.TryParse(message["20010"], out mifQty))
                        mifQty = -1;
                    break;
            }


            if (unmappedOrder != null)
            {
                unmappedOrder.OrderNo = orderKey;
                unmappedOrder.AmendOrderKey = orderKey;

                if (cancelQty > 0)
                {
                    unmappedOrder.CanceledQuantity += cancelQty;
                }
                else if (mifQty > -1 && unmappedOrder.LeavesQty > mifQty)
                {
                    unmappedOrder.CanceledQuantity += unmappedOrder.LeavesQty - mifQty;
                }

                unmappedOrder.TTime = ordtime;

                // The update reaches the order through SetResult with code 0 and empty text;
                // working orders below use the same call.
                unmappedOrder.SetResult(0, string.Empty, Fenvivia.BrokerResultType.ErrorResult);

                return;
            }
            if (order == null)
            {
                return;
            }

            order.OrderNo = orderKey;
            order.AmendOrderKey = orderKey;
            order.TTime = ordtime;

            if (cancelQty > 0)
            {
                order.SetTotalCanceledQuantity(order.CanceledQuantity + cancelQty);
            }
            else if (mifQty > -1 && order.LeavesQty > mifQty)
            {
                order.SetTotalCanceledQuantity(order.CanceledQuantity + order.LeavesQty - mifQty);
            }

            order.SetResult(0, string.Empty, Fenvivia.BrokerResultType.ErrorResult);

            //先執行在刪除

            if (market == APIMarket.Fut && UnmapedFutDealOrder_.ContainsKey(requestKey))
            {
                UnMapDeal decunmapdeal;
                if (UnmapedFutDealOrder_.TryGetValue(requestKey, out decunmapdeal))
                {
                    UnmapedFutDealOrder_.Remove(requestKey);
                    OnOrdMatImp(market, decunmapdeal.MSB);
                }


            }
            else if (market == APIMarket.FrFut && UnmapedRFDealOrder_.ContainsKey(requestKey))
            {
                UnMapDeal decunmapdeal;
                if (UnmapedRFDealOrder_.TryGetValue(requestKey, out decunmapdeal))
                {
                    UnmapedRFDealOrder_.Remove(requestKey);
                    OnOrdMatImp(market, decunmapdeal.MSB);
                }
            }

            if (!order.IsWorkingOrder)
            {
                WorkingOrders_.RemoveBrokerOrder(order);
            }



        }

        void OnOrdMatImp(APIMarket market, Fenvivia.MessageBuilder message)
        {
            // Applies one fill. Fut finds the order by field 41, and FrFut by field 37 through
            // ClOrdIDMap_, so a FrFut fill that arrives before its status report set the mapping
            // is dropped, not parked. If the working-order lookup fails, the message is parked per
            // market under the request key for a later replay.
            string requestKey = null;

            switch (market)
            {
                case APIMarket.Fut:
                    requestKey = message["41"];
                    break;
                case APIMarket.FrFut:
                    //裡面有41和20070(orderKey)
                    string msgValue = message["37"];
                    if (string.IsNullOrEmpty(msgValue))
                        return;

                    if (!ClOrdIDMap_.TryGetValue(msgValue, out requestKey))
                        return;
                    break;
            }

            if (string.IsNullOrEmpty(requestKey))
                return;  //doesnt exist

            string ordTime = message["60"] ?? string.Empty;
            ordTime = ordTime.PadRight(6);
            int ordDate;
            if (!int.TryParse(ordTime, out ordDate))
                ordDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));

            Fenvivia.BrokerOrder order;
            Fenvivia.BrokerOrderUnmapped unmappedOrder;
            //matQty,matPrice
            if (!UnmappedOrders_.TryGetWorkingOrder(WorkingOrders_, ordDate, requestKey, out order, out unmappedOrder, !SendingOrders_.IsEmpty))
            {
                //被下單執行緒加鎖，存起來等一下補。
                switch (market)
                {
                    case APIMarket.Fut:
                        {
                            // A second fill for the same key is added to the existing UnMapDeal;
                            // otherwise a new one is parked.
                            UnMapDeal decunmapdeal;        //遇下單沒有成功時該怎麼辦....
                            if (UnmapedFutDealOrder_.TryGetValue(requestKey, out decunmapdeal))
                            {
                                decunmapdeal.adddeal(message);
                            }
                            else
                            {
                                decunmapdeal = new UnMapDeal(message);
                                UnmapedFutDealOrder_.Add(requestKey, decunmapdeal);
                            }
                        }
                        break;
                    case APIMarket.FrFut:
                        {
                            UnMapDeal decunmapdeal;        //遇下單沒有成功時該怎麼辦....
                            if (UnmapedRFDealOrder_.TryGetValue(requestKey, out decunmapdeal))
                            {
                                decunmapdeal.adddeal(message);
                            }
                            else
                            {
                                decunmapdeal = new UnMapDeal(message);
                                UnmapedRFDealOrder_.Add(requestKey, decunmapdeal);
                            }
                        }
                        break;
                }

                return;
            }

            string orderId = message["37"];

            string matQtyS = message["32"];
            string matPriceS = message["31"];
            //matQty,matPrice
            string[] lastTime = (message["60"] ?? string.Empty).Split(new char[] { '-' });
            string matTime = lastTime.Length >= 2 ? lastTime[1] : message["60"];

            WriteLogMsg(Fenvivia.MessageLevel.Detail, String.Format("OrdMat[{0}/{1}] 成交={2}, 價格={3:#,0}", requestKey, orderId, matQtyS, matPriceS));

            int noMatchQty = 0;

            int matQty = 0;
            double matPrice = 0;
            //期貨剩餘口數
            //外期剩餘口數
            string LeaveQtyStr = message["151"];
            // FrFut works out quantities here only when field 151 is present: noMatchQty is field
            // 151 minus the fill quantity, so 5 and 2 give 3. Other markets use CalcMatchAmount,
            // and noMatchQty stays 0.
            switch (market)
            {
                case APIMarket.FrFut:
                    if (!string.IsNullOrEmpty(LeaveQtyStr))
                    {

                        int.TryParse(matQtyS, out matQty);
                        int.TryParse(message["151"], out noMatchQty);
                        double.TryParse(matPriceS, out matPrice);


                        noMatchQty -= matQty;
                        WriteLogMsg(Fenvivia.MessageLevel.Detail, String.Format("OrdMat[{0}/{1}] 未成交取消數量={2}", requestKey, orderId, noMatchQty));
                    }
                    break;
                default:
                    Fenvivia.BrokerOrder.CalcMatchAmount(matQtyS, matPriceS, out matQty, out matPrice);
                    break;
            }

            if (unmappedOrder != null)
            {
                // A positive noMatchQty replaces CanceledQuantity on an unmapped order instead of
                // adding to it.
                if (noMatchQty > 0)
                {
                    unmappedOrder.CanceledQuantity = noMatchQty;
                }

                unmappedOrder.SetOrderMatch(matQty, matPrice, Fenvivia.MatchRptType.OrderMatch);

                return;
            }
            if (order == null)
            {
                return;
            }

            order.OrderNo = orderId;
            order.AmendOrderKey = orderId;

            order.StrLastTime = matTime;
            order.FDayYYYYMMDD = ordDate;

            int excQty;
            double excPrice;
            // The working order is matched with CalcMatchAmount's result for every market, not
            // with the FrFut values parsed above.
            Fenvivia.BrokerOrder.CalcMatchAmount(matQtyS, matPriceS, out excQty, out excPrice);


            order.SetOrderMatch(excQty, excPrice, Fenvivia.MatchRptType.OrderMatch);

            if (noMatchQty > 0)
            {
                order.SetTotalCanceledQuantity(noMatchQty);
            }


            if (!order.IsWorkingOrder)
            {
                WorkingOrders_.RemoveBrokerOrder(order);
            }
        }
        #endregion Send Order
        #region INVENTORY

        //*********************************************************
        //查詢庫存,歷史委託
        //*********************************************************

        #region query

        // 查庫存。
        protected override void QueryInventory(Fenvivia.AccRec accRec)
        {
            // Rebuilds positions for one account in each market it holds. newAccExceptionFlag is
            // true only for the first AddInventory call across both markets and false after that.
            WriteLogMsg(Fenvivia.MessageLevel.Critical, "庫存查詢:" + accRec.PersistentString);
            bool newAccExceptionFlag = true;
            string RCode, msg;
            int tmpNum;
            Fenvivia.AccMarket queryMarket = Almedor.PELRATOR.TW.MarketLoader.TwFutAccMarket.AccMarket;
            // The bit test needs every bit of queryMarket to be set in AccMarket.
            if ((accRec.AccMarket & queryMarket) == queryMarket)
            {
                RCode = client.FQueryPositionIndex(accRec.BrokerNo, accRec.AccNo, out msg);
                if (RCode == "000")
                {
                    string[] lines = msg.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines)
                    {
                        WriteLogMsg(Fenvivia.MessageLevel.Critical, "庫存查詢結果:" + line.ToString());
                        string[] dirs = line.Split(',');

                        //TDay 品項大分類 交易所代碼 年月 買1賣2 商品中文短名(後面的是商品代號照理說不用找) 學名 總可沖銷口數 買總成交口數 賣總成交口數 前日結餘 今日淨部位 未沖銷地買價 未沖銷基準賣價 沖銷後結餘 買未沖銷口數 賣未沖銷口數 授信前擔保品結餘 購得得價 擔保品價金 價差損益 
                        // (剛剛是27個....昨天是29, TDay Pos*Cancel_Pos_Index Exh No Cor *S/*W *Cod1 *Cod2 Cancel_VPQty Purch_Accu_Lots Unload_Accu_Lots Yesterday_Inven Today_Net_Holding Open_BuyP Open_SelP TReward1 BuyLegal_Qty Sell_Legal_Qty TReward2 P_L_Cnt
                        //*Cod1軌前只有1和2

                        if (dirs.Length >= 22)
                        {
                            string lostProductBigClass = dirs[16];
                            string exchangeNode = dirs[2]; //交易所代號
                            string dateStr = dirs[3];
                            int dateVal = 0;
                            int.TryParse(dateStr, out dateVal);


                            string productName = dirs[4];


                            string sTM = dirs[5];//學名


                            //集中市場品項大分類('1':期貨
                            //'2':選擇權)

                            string compareStr = null;
                            switch (lostProductBigClass)
                            {
                                case "1":
                                    // Futures symbols are exchange code, a dot and the numeric
                                    // field 3 split into two-digit-padded parts. For example, code
                                    // "EX" with 105 gives "EX.0105".
                                    compareStr = string.Format("{0}.{1:00}{2:00}", exchangeNode, dateVal / 100, dateVal % 100);
                                    break;
                                case "2":
                                    // Options symbols append a dot, field 5 and then field 4 to
                                    // the futures form. Any other value in field 16 skips the
                                    // line.
                                    compareStr = string.Format("{0}.{1:00}{2:00}.{3}{4}", exchangeNode, dateVal / 100, dateVal % 100, sTM, productName);
                                    break;
                                default://其他
                                    continue;
                            }

                            if (compareStr == null)
                                continue;

                            int ownedTotalQty = 0;
                            int revertedTotalQty = 0;

                            // The loop only reads fields 13 and 14. The position is field 13 minus
                            // field 14, so 3 and 1 give 2, and a zero position is not reported.
                            for (int i = 13; i <= 14; i++)
                            {
                                switch (i)
                                {
                                    case 13:
                                        int.TryParse(dirs[i], out ownedTotalQty);
                                        break;
                                    case 14:
                                        int.TryParse(dirs[i], out revertedTotalQty);
                                        break;
                                }
                            }

                            int inventory = ownedTotalQty - revertedTotalQty;

                            if (inventory != 0)
                            {
                                //引發交易事件通知
                                AddInventory(accRec, new BrokerSymbol(compareStr), inventory, newAccExceptionFlag);
                                newAccExceptionFlag = false;
                            }
                        }
                    }

                }
            }

            queryMarket = Almedor.PELRATOR.TW.MarketLoader.FrFutAccMarket.AccMarket;
            if ((accRec.AccMarket & queryMarket) == queryMarket)
            {
                RCode = client.FFQueryPositionIndex(accRec.BrokerNo, accRec.AccNo, out msg);

                if (RCode == "000")
                {
                    string[] lines = msg.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines)
                    {
                        WriteLogMsg(Fenvivia.MessageLevel.Critical, "外期庫存查詢結果:" + line.ToString());
                        string[] dirs = line.Split(',');

                        //母帳號	子帳號	商品類別	商品代號	合約月
                        //	履約價	賣權標誌	買方總成交口數	賣方總成交口數
                        //	前日結餘	今日淨部位	未沖銷買方均價	未沖銷賣方均價	沖銷後結餘	賣餘轉入買方累計沖銷口數	買餘轉入賣方累計沖銷口數	原始擔保品	原始擔保品價金	未沖銷部位浮動損益	擔保品現值	擔保品餘額

                        if (dirs.Length >= 23)
                        {
                            string productKind = dirs[3];		//期權或期貨

                            string baseSym = dirs[4];

                            string contractPeriod = dirs[5];
                            int contractPeriodVal = 0;
                            int.TryParse(contractPeriod, out contractPeriodVal);
                            double exercisePrice;
                            double.TryParse(dirs[6], out exercisePrice);		//若為期貨則為空字串		

                            string callPutFlag = dirs[7];		//"C" 買權								


                            BrokerSymbol sym = null;

                            // Field 3 "0" builds a futures symbol from field 4 and the month in
                            // field 5. "1" builds an option whose kind comes from field 7 ("C",
                            // "P" or Unknown) and whose strike is field 6, or 0 when field 6 is
                            // empty. Other kinds are skipped.
                            switch (productKind)
                            {
                                case "0"://期貨

                                    sym = new BrokerSymbol(baseSym, contractPeriodVal);

                                    break;

                                case "1":
                                    sym = new BrokerSymbol(baseSym, contractPeriodVal,
                                        (callPutFlag == "C") ? BrokerSymbolKind.Call : ((callPutFlag == "P") ? BrokerSymbolKind.Put : BrokerSymbolKind.Unknown),
                                            exercisePrice,
                                        0);
                                    break;
                            }

                            if (sym != null)
                            {
                                int ownedTotalQty = 0;
                                int revertedTotalQty = 0;

                                // The position is field 10 minus field 11, and only non-zero
                                // results go to AddInventory.
                                for (int i = 10; i <= 11; i++)
                                {
                                    switch (i)
                                    {
                                        case 10:
                                            int.TryParse(dirs[i], out ownedTotalQty);
                                            break;
                                        case 11:
                                            int.TryParse(dirs[i], out revertedTotalQty);
                                            break;
                                    }
                                }

                                int inventory = ownedTotalQty - revertedTotalQty;

                                if (inventory != 0)
                                {
                                    //引發交易事件通知
                                    AddInventory(accRec, sym, inventory, newAccExceptionFlag);
                                    newAccExceptionFlag = false;
                                }
                            }
                        }
                    }

                }
            }
        }

        // 查委託。
        protected override void QueryOrders(Fenvivia.AccRec accRec)
        {
            // Runs recovery for each market the account holds, then calls OnQueryEnd once after
            // both.
            Fenvivia.AccMarket queryMarket = Almedor.PELRATOR.TW.MarketLoader.TwFutAccMarket.AccMarket;
            if ((accRec.AccMarket & queryMarket) == queryMarket)
            {
                QueryOrdersFut(accRec);
            }
            queryMarket = Almedor.PELRATOR.TW.MarketLoader.FrFutAccMarket.AccMarket;
            if ((accRec.AccMarket & queryMarket) == queryMarket)
            {
                QueryOrdersFrFut(accRec);
            }
            OnQueryEnd();
        }

        //期貨回報
        void QueryOrdersFut(Fenvivia.AccRec accRec)
        {
            // Recovers today's Fut orders. For each line, field 0 (trading day) and field 1 (order
            // key) locate an existing order. Lines whose record type in field 12 is "1" or "2" and
            // whose status in field 43 is 0, 1, 2, 4 or 9 then get cumulative quantity from field
            // 30, average price from 24 and leaves quantity from 28.
            string RCode, msg;
            RCode = client.FQueryTOrder(accRec.BrokerNo, accRec.AccNo, out msg);

            if (LogDetailFlag >= Fenvivia.MessageLevel.MessageComm)
                WriteLogMsg(Fenvivia.MessageLevel.Debug, String.Format("FOrderRecover: strBhno={0}, strCseq={1}, code={2}", accRec.BrokerNo, accRec.AccNo, RCode));

            if (RCode == "000")
            {
                //20152	交易系統委託書號
                //20181	委託價格 保留字
                //20146	委託數量 保留字

                string[] lines = msg.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    string[] dirs = line.Split(new char[] { ',' });
                    string brokerDayStr = dirs[0];//Tday
                    string orderKey = dirs[1];
                    var broderOrder = ParseOrdReportQty(accRec, brokerDayStr, orderKey);
                    if (broderOrder != null)
                    {
                        string RecType = dirs[12];
                        string nOrdType = dirs[21];
                        string cOrdStaus = dirs[19];
                        string rLastQty = dirs[23];

                        if (RecType == "1" || RecType == "2") //1、文字訊息2、成交紀錄
                        {
                            string orderStatus = dirs[43];	//TradeUproc_Flag
                            switch (orderStatus)
                            {
                                case "0":	//未成交
                                case "1":	//部分成交
                                case "2":	//完全成交
                                case "4":	//已取消
                                case "9":	//本餘額失效(因IOC or FOK)
                                    ParseOrdReportQty(broderOrder, dirs[30], dirs[24], dirs[28]); //cumQty avgPri lvesQty, as in the foreign record
                                    break;
                            }
                        }
                    }
                }
            }
        }

        //外期回報
        void QueryOrdersFrFut(Fenvivia.AccRec accRec)
        {
            // Recovers today's FrFut orders the same way, with the same field positions, but
            // without the record-type filter.
            string RCode, msg;
            RCode = client.FFQueryTOrder(accRec.BrokerNo, accRec.AccNo, out msg);

            if (LogDetailFlag >= Fenvivia.MessageLevel.MessageComm)
                WriteLogMsg(Fenvivia.MessageLevel.Debug, String.Format("FFQueryTOrder: strBhno={0}, strCseq={1}, code={2}", accRec.BrokerNo, accRec.AccNo, RCode));

            if (RCode == "000")
            {
                string[] lines = msg.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);//把\n解析掉
                foreach (string line in lines)
                {
                    string[] dirs = line.Split(new char[] { ',' });
                    string brokerDayStr = dirs[0];
                    string orderKey = dirs[1];  //20152 交易系統委託書號
                    var broderOrder = ParseOrdReportQty(accRec, brokerDayStr, orderKey);

                    if (broderOrder != null)
                    {
                        //20164 餘額失效即刪除(整批成交或取消 orderPartition 為System Match(39) 或 Client Cancel(4))
                        string orderStatus = dirs[43];
                        switch (orderStatus)
                        {
                            //0:未成交  1:部分成交 2:全部成交  3:委託失效 delete use
                            //4:已取消  5:已更改 9:本餘額失效(因IOC or FOK) a:數量調整 b:改單中
                            case "0":	//未成交
                            case "1":	//部分成交(0) match rpt(8)
                            case "2":	//完全成交
                            case "4":	//已取消
                            case "9":	//本餘額失效(因IOC or FOK)
                                //cumQty lvesQty avgPri
                                string lvesQty = dirs[28];
                                string avgPri = dirs[24];
                                string cumQty = dirs[30];

                                ParseOrdReportQty(broderOrder, cumQty, avgPri, lvesQty);
                                break;
                        }
                    }
                }
            }
        }

        //解析目前數量，當日有委託指示及有實際下單
        private Fenvivia.BrokerOrder ParseOrdReportQty(Fenvivia.AccRec accRec, string tday, string ordkey)
        {
            // Returns null when the day is not an integer or the key is empty. Otherwise the key
            // is recorded for the account and day, and the order is taken out of
            // TDayUnchangeWorkingOrders_ or, failing that, looked up on the account.
            int fday;
            if (!int.TryParse(tday, out fday))
                return null;

            if (string.IsNullOrEmpty(ordkey))
                return null;

            Fenvivia.BrokerOrder broderOrder = null;

            //保證最後一筆ORDERKEY正常
            AccTDayOrderKeys_.AddOrderKey(accRec, fday, ordkey);//增加到AccTDayOrderKeys_的鍵集合AccKeys_,如果集合中沒有此鍵的話

            //未變動委託，之前尚未更新
            broderOrder = TDayUnchangeWorkingOrders_.TryGetAndRemove(fday, ordkey);

            if (broderOrder == null)
            {
                //未變動委託，進入到下一個TDay，且為重送委託，所以原始TDAy對應不到broderOrder,要直接查出來
                broderOrder = accRec.TryGetBrokerOrder(fday, ordkey);
            }

            return broderOrder;
        }

        /// <summary>
        /// Applies recovered figures. The match summary comes from the cumulative values, and
        /// LeavesQty is read only after SetOrderMatchSummary has run. Any drop in leaves quantity
        /// becomes extra cancelled quantity: LeavesQty 5, CanceledQuantity 1 and a reported 2 give
        /// a total of 4, while a reported 5 or more changes nothing.
        /// </summary>
        private void ParseOrdReportQty(Fenvivia.BrokerOrder border, string cumQty, string avgMatchPri, string leavesQty)
        {
            if (cumQty != null)
            {
                border.SetOrderMatchSummary(cumQty, avgMatchPri);
            }

            int editLeavesQty;
            if (leavesQty != null && int.TryParse(leavesQty, out editLeavesQty))
            {
                if ((editLeavesQty = border.LeavesQty - editLeavesQty) > 0)
                {
                    border.SetTotalCanceledQuantity(editLeavesQty + border.CanceledQuantity);
                }
            }
        }
        #endregion query
        #endregion INVENTORY

        /// <summary>
        /// After the base clear, also drops in-flight and unmapped orders and the FrFut order-key
        /// mappings.
        /// </summary>
        protected override void ClearOrders()
        {
            base.ClearOrders();
            SendingOrders_.Clear();
            UnmappedOrders_.Clear();
            ClOrdIDMap_.Clear();
        }

        //重登時當沖負口制 ConcordsOrders1之前的下單都會受影響
        protected override void ClearForeignOrders()
        {
            // Applies the same extra clearing as ClearOrders after the base foreign-order clear.
            base.ClearForeignOrders();
            SendingOrders_.Clear();
            UnmappedOrders_.Clear();
            ClOrdIDMap_.Clear();
        }

        /// <summary>
        /// Returns the AeNo stored for the account key, or null if QueryAccountInfo never
        /// registered that account.
        /// </summary>
        public string GetAeNo(AccRec accrec)
        {
            AccountInfo accountInfo = new AccountInfo();
            if (!AccountMap_.TryGetValue(accrec.AccKey, out accountInfo)) return null;
            return accountInfo.AeNo;
        }

        /// <summary>
        /// Returns the exchange ID of a foreign commodity looked up by its commodity number, or
        /// null for a null or unknown ID.
        /// </summary>
        public string GetRfExchengID(String symbolID)
        {
            RfCommodityInfo sym = new RfCommodityInfo();
            if (symbolID == null || !CommMap_.TryGetValue(symbolID, out sym)) return null;
            return sym.ExhID;
        }

        /// <summary>
        /// Returns the stored row, or a default struct with every field null when the ID is null or
        /// unknown. Callers can tell the two apart only by checking the fields.
        /// </summary>
        public RfCommodityInfo GetRfCommdityInfo(string symbolID)
        {
            RfCommodityInfo sym = new RfCommodityInfo();
            if (symbolID == null || !CommMap_.TryGetValue(symbolID, out sym)) return sym;
            return sym;
        }
    }
}
