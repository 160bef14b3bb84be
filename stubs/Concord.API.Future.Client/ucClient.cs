// Stand-in for the Concord futures API (Concord.API.Future.Client.ucClient): login/logout, account, commodity, position and
// today's-order queries, new and cancel orders for domestic (F*) and foreign (FF*) futures, the user's e-signature
// certificate (GetCertStatus/GetSignature) and the six report events. It answers from a small simulated broker
// (SimBroker: accounts, instruments with moving prices, working orders, fills, positions). Order and report texts are
// tag=value pairs separated by SOH (\x01), the separator of Fenvivia.MessageBuilder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Concord.API.Future.Client
{
    /// <summary>Alias type of the API's message helper (imported by callers under another name; unused).</summary>
    public class Message
    {
    }

    public class ucClient : IDisposable
    {
        public delegate void dlgFGeneralReport(string strMsgCode, string strMsg);
        public delegate void dlgFErrorReport(string strMsgCode, string strMsg);
        public delegate void dlgFOrderReport(string strMsgCode, string strMsg);
        public delegate void dlgFFGeneralReport(string strMsgCode, string strMsg);
        public delegate void dlgFFErrorReport(string strMsgCode, string strMsg);
        public delegate void dlgFFOrderReport(string strMsgCode, string strMsg);

        public event dlgFGeneralReport OnFGeneralReport;
        public event dlgFErrorReport OnFErrorReport;
        public event dlgFOrderReport OnFOrderReport;
        public event dlgFFGeneralReport OnFFGeneralReport;
        public event dlgFFErrorReport OnFFErrorReport;
        public event dlgFFOrderReport OnFFOrderReport;

        /// <summary>The broker every client of this process talks to.</summary>
        public static SimBroker Broker = new SimBroker();

        /// <summary>Reports are raised on a worker thread, as the API does; set false to raise them before the call returns.</summary>
        public static bool AsyncReports = true;

        string user_;
        bool loggedIn_;

        public string Login(string userID, string password, string host, out string error)
        {
            error = "";
            if (!Broker.CheckUser(userID, password))
            {
                string msg = error = "帳號認證失敗";
                Raise(() => { if (OnFErrorReport != null) OnFErrorReport("211", msg); });
                return "211";
            }
            user_ = userID;
            loggedIn_ = true;
            Raise(() =>
            {
                if (OnFGeneralReport != null) OnFGeneralReport("102", "登入成功");
                if (OnFFGeneralReport != null) OnFFGeneralReport("102", "登入成功");
                if (OnFGeneralReport != null) OnFGeneralReport("105", "連線設定完成");
                if (OnFFGeneralReport != null) OnFFGeneralReport("105", "連線設定完成");
            });
            return "101";
        }

        public string Logout(out string error)
        {
            error = "登出成功";
            if (!loggedIn_)
                return "103";
            loggedIn_ = false;
            Raise(() =>
            {
                if (OnFGeneralReport != null) { OnFGeneralReport("113", "委託連線中斷"); OnFGeneralReport("118", "報價連線中斷"); }
                if (OnFFGeneralReport != null) { OnFFGeneralReport("113", "委託連線中斷"); OnFFGeneralReport("118", "報價連線中斷"); }
            });
            return "103";
        }

        public string FQueryAccountInfo(out string msg) { return Broker.Accounts(user_, false, out msg); }
        public string FFQueryAccountInfo(out string msg) { return Broker.Accounts(user_, true, out msg); }

        public string FFQueryCommo(out string msg)
        {
            msg = string.Join("\n", Broker.Instruments.Values.Where(i => i.Foreign).Select(i =>
                string.Join(",", i.Exchange, i.Root, i.Root, "1", "1", i.Tick.ToString(CultureInfo.InvariantCulture), "100", "0700", "0500", "USD", "Y", "Y", "Y", "0445")));
            return "000";
        }

        public string FQueryPositionIndex(string brkNo, string accNo, out string msg) { return Broker.Positions(brkNo, accNo, false, out msg); }
        public string FFQueryPositionIndex(string brkNo, string accNo, out string msg) { return Broker.Positions(brkNo, accNo, true, out msg); }
        public string FQueryTOrder(string brkNo, string accNo, out string msg) { return Broker.TodayOrders(brkNo, accNo, false, out msg); }
        public string FFQueryTOrder(string brkNo, string accNo, out string msg) { return Broker.TodayOrders(brkNo, accNo, true, out msg); }

        public string FOrderNew(string text, out string result) { return Order(text, false, false, out result); }
        public string FFOrderNew(string text, out string result) { return Order(text, true, false, out result); }
        public string FOrderDelete(string text, out string result) { return Order(text, false, true, out result); }
        public string FFOrderDelete(string text, out string result) { return Order(text, true, true, out result); }

        string Order(string text, bool foreign, bool cancel, out string result)
        {
            if (!loggedIn_)
            {
                result = "尚未登入";
                return "999";
            }
            Dictionary<string, string> tags = SimBroker.Parse(text);
            List<string> reports;
            string code = cancel ? Broker.Cancel(tags, foreign, out result, out reports) : Broker.NewOrder(tags, foreign, out result, out reports);
            Raise(() =>
            {
                foreach (string r in reports)
                {
                    if (foreign) { if (OnFFOrderReport != null) OnFFOrderReport("000", r); }
                    else if (OnFOrderReport != null) OnFOrderReport("000", r);
                }
            });
            return code;
        }

        /// <summary>The user's certificate: "000" and its validity, or "999" when the ID holds none.</summary>
        public string GetCertStatus(string userID, out string notBefore, out string notAfter, out string error)
        {
            SimBroker.Cert c;
            if (userID == null || !Broker.Certs.TryGetValue(userID, out c))
            {
                notBefore = notAfter = "";
                error = "查無憑證";
                return "999";
            }
            notBefore = c.NotBefore.ToString("yyyy/MM/dd");
            notAfter = c.NotAfter.ToString("yyyy/MM/dd");
            error = "";
            return "000";
        }

        /// <summary>Signs clearText with the user's certificate: "120", the signature (base64) and the certificate number.</summary>
        public string GetSignature(string userID, string clearText, out string signature, out string certNo, out string error)
        {
            SimBroker.Cert c;
            if (userID == null || !Broker.Certs.TryGetValue(userID, out c) || c.NotAfter < DateTime.Today)
            {
                signature = certNo = null;
                error = "憑證無效";
                return "999";
            }
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(c.CertNo)))
                signature = Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(clearText ?? "")));
            certNo = c.CertNo;
            error = "";
            return "120";
        }

        void Raise(Action a)
        {
            if (AsyncReports)
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(50); a(); });
            else
                a();
        }

        public void Dispose()
        {
        }
    }
}
