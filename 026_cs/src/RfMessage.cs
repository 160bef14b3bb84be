/*
 * Builds the text of forex order messages as numbered tag/value pairs through the TradeMessage
 * indexer. NewOrder and CancelOrder each set the header, write the order tags through
 * SetMessageOrder, add the signature tail and return the rendered string, in that order, on this
 * object's own fields. CancelOrder also sets tag 37 to the order number, and its quantity goes
 * under 20046 instead of 38. The price type decides which price and stop tags carry real values
 * and which are sent as zeros.
 */
namespace FENBEREL.Concord
{
    class RfMessage : TradeMessage
    {
        public RfMessage() : base() { }

        /// <summary>
        /// Writes every order tag for one message. Both leg groups are always written, so a
        /// single-leg order still sends its leg 2 strings as they stand and a strike of 0.
        /// </summary>
        private void SetMessageOrder(
            MessageType msgType, string brokerNo, string accNo, string commodityType, string symbExchange,
            string legType,
            string strBSCode1, string symbMarket1, string symbol1, string deliveryYYYYMM1,
            double strikePrice1, string symbKind1,
            string strBSCode2, string symbMarket2, string symbol2, string deliveryYYYYMM2,
            double strikePrice2, string symbKind2,
            string priType, double pri, double priNumerator, int priDenominator,
            double stopPri, double stopPriNumerator, int stopPriDenominator,
            string qty, string dayTrade, string ordCond, string offset)
        {
            this["50"] = brokerNo;
            this["1"] = accNo;

            this["20025"] = commodityType; //新增 品別
            this["20026"] = symbExchange; //新增 交易所
            this["20003"] = legType; //新增 委託類別

            this["20012"] = strBSCode1; //新增 新舊倉Code
            this["20015"] = symbMarket1; //新增 交易識別碼
            this["20011"] = symbol1; //新增 商品代號
            this["20021"] = deliveryYYYYMM1; //新增 遠(近)月份
            this["20044"] = strikePrice1.ToString(); //新增 選擇權價格
            this["20022"] = symbKind1; //新增 選擇權型態

            this["20017"] = strBSCode2;  //新增 第二Leg新舊倉Code
            this["20020"] = symbMarket2;  //新增 第二Leg交易識別碼
            this["20016"] = symbol2; //新增 第二Leg商品代號
            this["20023"] = deliveryYYYYMM2;  //新增 第二Leg遠(近)月份
            this["20045"] = strikePrice2.ToString();  //新增 第二Leg選擇權價格
            this["20024"] = symbKind2; //新增 第二Leg選擇權型態

            this["40"] = priType; //新增 委託條件

            // MKT and STP send a zero price block with sign "+". Any other type sends the sign of
            // pri together with its value and fractions; for LMT with pri -1.5, tag 20004 is "-"
            // and tag 44 is "-1.5".
            if ((priType == "MKT") || (priType == "STP"))
            {
                this["20004"] = "+";  //新增 正負號
                this["44"] = "0"; //新增 價格
                this["20027"] = "0";   //新增 價格分子
                this["20028"] = "0";    //新增 價格分母
            }
            else
            {
                this["20004"] = (pri < 0) ? "-" : "+";  //新增 正負號
                this["44"] = pri.ToString(); //新增 價格
                this["20027"] = priNumerator.ToString();   //新增 價格分子
                this["20028"] = priDenominator.ToString();    //新增 價格分母
            }

            // Only STP and SWL carry a stop price block; every other type sends zeros for all
            // three stop tags.
            if ((priType == "STP") || (priType == "SWL"))
            {
                this["99"] = stopPri.ToString(); //新增 停損停利價
                this["20029"] = stopPriNumerator.ToString();   //新增 停損停利分子
                this["20030"] = stopPriDenominator.ToString();    //新增 停損停利分母
            }
            else
            {
                this["99"] = "0";   //新增 停損停利
                this["20029"] = "0";   //新增 停損停利分子
                this["20030"] = "0";    //新增 停損停利分母
            }

            // New messages put the quantity in tag 38; every other message type uses 20046.
            switch (msgType)
            {
                case MessageType.New:
                    this["38"] = qty; //新增 數量
                    break;
                default:
                    this["20046"] = qty;//新增 數量 (刪、改單專用, 送出前 OrigQty>=CanDelQty>RemQty)
                    break;
            }
            this["20032"]= dayTrade; //新增 當沖或ROD
            this["59"]= ordCond;
            this["77"]= offset;
            this["10000"] = "R"; //新增 來源別
        }

        /// <summary>
        /// 查詢 送出外匯新倉單
        /// </summary>
        public string NewOrder(
            string brokerNo, string accNo, string commodityType, string symbExchange,
            string legType,
            string strBSCode1, string symbMarket1, string symbol1, string deliveryYYYYMM1,
            double strikePrice1, string symbKind1,
            string strBSCode2, string symbMarket2, string symbol2, string deliveryYYYYMM2,
            double strikePrice2, string symbKind2,
            string priType, double pri, double priNumerator, int priDenominator,
            double stopPri, double stopPriNumerator, int stopPriDenominator,
            string qty, string dayTrade, string ordCond, string offset, // NewOrder有qty
            string aeNo, string sigData, string sigMsg, string cano, string idno)
        {
            // Header, order tags and signature tail are written in this order, then the whole
            // message is rendered by ToString.
            SetMessageHeader();
            SetMessageOrder(MessageType.New,
                brokerNo, accNo, commodityType, symbExchange,
                legType,
                strBSCode1, symbMarket1, symbol1, deliveryYYYYMM1,
                strikePrice1, symbKind1,
                strBSCode2, symbMarket2, symbol2, deliveryYYYYMM2,
                strikePrice2, symbKind2,
                priType, pri, priNumerator, priDenominator,
                stopPri, stopPriNumerator, stopPriDenominator,
                qty, dayTrade, ordCond, offset);
            SetMessageTail(sigData, sigMsg, cano, idno);
            return ToString();
        }

        /// <summary>
        /// 查詢 送出外匯刪單
        /// </summary>
        public string CancelOrder(string ordNo,
             string brokerNo, string accNo, string commodityType, string symbExchange,
             string legType,
            string strBSCode1, string symbMarket1, string symbol1, string deliveryYYYYMM1,
             double strikePrice1, string symbKind1,
             string strBSCode2, string symbMarket2, string symbol2, string deliveryYYYYMM2,
             double strikePrice2, string symbKind2,
             string priType, double pri, double priNumerator, int priDenominator,
             double stopPri, double stopPriNumerator, int stopPriDenominator,
             string qty, string dayTrade, string ordCond, string offset,
             string aeNo, string sigData, string sigMsg, string cano, string idno)
        {
            // 20025_CommodityType, 20026_SymbolExchange, (20004_Product), (20005_Increm),
            // 20012_StrBSCode1, 20015_MarketPlace, 20011_StrikeNo, 20021_DeliveryMonth, 20044_OPStrikePrice, 20022_OptionKind==20022,
            // 20017_StrBSCode2, 20020_MarketPlace2, 20016_StrikeNo2, 20023_DeliveryMonth2, 20045_OptionStrikePrice2, 20024_OptionKind2==20024,
            // 40_PriceType,
            // 20004_PriceFlag, 44_Price, 20027_PriceNumerator, 20028_PriceDenominator,
            // 99_StopPrice, 20029_StopPriceNumerator, 20030_StopPriceDenominator,
            // 20046_Qty, 38_Qty? 不議, BS代號
            // 20032_DayTradeFlag, 59_OrderCondition, 77_OffetFlag, 
            // 20001_AffecBHno, 20002_AffecInternalAcNo, 35_MessageSeq

            SetMessageHeader();
            // The number of the order being cancelled goes in tag 37 ahead of the shared order
            // tags. Because the type is Cancel, the quantity then lands in 20046.
            this["37"] = ordNo;
            SetMessageOrder(MessageType.Cancel,
                brokerNo, accNo, commodityType, symbExchange,
                legType,
                strBSCode1, symbMarket1, symbol1, deliveryYYYYMM1,
                strikePrice1, symbKind1,
                strBSCode2, symbMarket2, symbol2, deliveryYYYYMM2,
                strikePrice2, symbKind2,
                priType, pri, priNumerator, priDenominator,
                stopPri, stopPriNumerator, stopPriDenominator,
                qty, dayTrade, ordCond, offset);

            // The signature tail is added last, after all order tags, before the message is
            // rendered.
            SetMessageTail(sigData, sigMsg, cano, idno);
            return ToString();
        }

    }
}
