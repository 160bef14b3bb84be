/*
 * Supplies the shared parts of a trade request: a header with a per-instance request ID and
 * today's date, and a tail with a fixed source marker and the caller's signature and certificate
 * data.
 */
using System;
using Fenvivia;

namespace FENBEREL.Concord
{
    class TradeMessage : MessageBuilder
    {
        protected enum MessageType
        {
            New,
            Cancel,
        }
        //HEADER_80='20103' Request_ID**堅持新下發則由下單端產生uuid，不堅持則空值
        //HEADER_70='60' Tradedate** 格式：YYYYMMDD 範例：20080520
        private readonly string Src_ = "R";

        public TradeMessage()
        {
            // The ID is created once per instance, so every message built by the same object
            // carries the same request ID.
            WorkID = Guid.NewGuid().ToString();
        }

        public string WorkID { get; private set; }

        protected void SetMessageHeader()
        {
            this["20103"] = WorkID;
            this["60"] = DateTime.Today.ToString("yyyyMMdd");
         }

        //ENCRYPT_80='21001' 加密資料**
        //SIGN_70='21002' 簽章資料**
        //CERT_SERIE_NO='21003' 憑證伺服器序號**
        //CERT_OWNER_ID='21004' 憑證持有者**
        protected void SetMessageTail(
            string sigData, string sigMsg, string cano, string idno)
        {
            this["10000"] = Src_;
            this["21001"] = sigData;
            this["21002"] = sigMsg;
            this["21003"] = cano;
            this["21004"] = idno;
        }
    }
}
