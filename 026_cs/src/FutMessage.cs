/*
 * Builds futures order request strings. Each public method fills the header from the base class,
 * then the order fields, then the signature tail, and returns the builder's string form. Cancel
 * requests also carry the original local ID and the order number ahead of the shared order fields.
 */
using System;

namespace FENBEREL.Concord
{
    class FutMessage : TradeMessage
    {
        public FutMessage() : base() { }

        /// <summary>
        /// 期貨基本委託單資料
        /// </summary>
        private void SetMessageOrder(
            string brokerNo, string accNo, string commodityType, string legType,
            string symbolID, string ordCond, string offset,
            string priceType, string bsCode, string qty, double pri, string aeNo)
        {
            //ACTUAL_ACCT='1' 客戶帳號
            //BROKER_ID='50' 15碼款
            //OrderQty='38' 委託數量
            //SYMBOL='55' 原始商品名稱
            //OrderType='40' 委託型態
            //OffsetFlag='77' 新、平倉別
            this["50"] = brokerNo;
            this["1"] = accNo;
            this["56"] = commodityType;
            this["20003"] = legType;
            this["55"] = symbolID;
            this["59"] = ordCond;
            this["77"] = offset;
            this["40"] = priceType;
            this["54"] = bsCode;
            this["38"] = qty;
            // A market order ignores pri: the sign is set to "+" and the price to "0".
            if (priceType == "M") // Market
            {
                this["20004"] = "+";
                this["44"] = "0";
            }
            else
            {
                // The sign goes in its own field, so the price field below holds only the absolute
                // value.
                this["20004"] = (pri < 0.0) ? "-" : "+"; // 價格正負號
                string strPri = string.Format("{0:0.000}", Math.Abs(pri));
                // The price is rounded to three decimals, then the last digit is dropped, leaving
                // two; for example pri = -12.3456 gives sign "-", then "12.346", then "12.34".
                strPri = strPri.Substring(0, strPri.Length - 1);
                this["44"] = strPri;
            }
            this["20001"] = aeNo;
        }

        public string NewOrder(
            string brokerNo, string accNo, string commodityType, string legType,
            string symbolID, string ordCond, string offset,
            string priceType, string bsCode, string qty, double pri, string aeNo,
            string sigData, string sigMsg, string cano, string idno)
        {
            // Header, order and tail are written in this order, and only then does ToString build
            // the result.
            SetMessageHeader();
            SetMessageOrder(
                brokerNo, accNo, commodityType, legType,
                symbolID, ordCond, offset,
                priceType, bsCode, qty, pri, aeNo);
            SetMessageTail(sigData, sigMsg, cano, idno);
            return ToString();
        }

        /// <param name="origID">Local_ID of  原單(for PersistentRestore, WebAPI)</param>
        /// <param name="ordNo">令號 for RF/FT/OF, or OP_RemNo</param>
        public string CancelOrder(string origID, string ordNo,
            string brokerNo, string accNo, string commodityType, string legType,
            string symbolID, string ordCond, string offset,
            string priceType, string bsCode, string qty, double pri, string aeNo,
            string sigData, string sigMsg, string cano, string idno)
        {
            SetMessageHeader();
            // The original ID and order number are set before the shared order fields, and
            // SetMessageOrder does not write these keys.
            this["41"] = origID;
            this["37"] = ordNo;
            SetMessageOrder(
                brokerNo, accNo, commodityType, legType,
                symbolID, ordCond, offset,
                priceType, bsCode, qty, pri, aeNo);
            SetMessageTail(sigData, sigMsg, cano, idno);
            return ToString();
        }
    }
}
