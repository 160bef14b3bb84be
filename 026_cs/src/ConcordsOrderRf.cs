/*
 * Builds, persists and sends forex-category orders of one or two legs. Each building constructor
 * fills the leg fields from a BrokerSymbol, then calls the account-level SetField. That method
 * derives the price type, offset and day-trade flags, and converts the price and stop price
 * through GetRFPrice using commodity info from the connection. Another constructor restores an
 * order from a PersistentSplitter in the same order BuildPersistentString writes it. SendOrderF
 * dispatches to SendNewOrderRf or SendCancelRf, which sign the order, format it with RfMessage,
 * hand it to the client and turn the reply code into an "id=...|code|text" result.
 */
using System;
using Fenvivia;
using Concord.API.Future.Client;
using Almedor.PELRATOR.DigSgn.Concords;
using System.Runtime.InteropServices;

namespace FENBEREL.Concord
{
    [ComVisible(false)]
    class ConcordsOrderRf : ConcordsOrder
    {
        /// <summary>
        /// Value reported by RestorerName for every instance of this order type.
        /// </summary>
        public static readonly string PersistentName = "ConcordsRf";

        /// <summary>
        /// Second-leg symbol; set only when the symbol has a second leg or when a reverse order
        /// rolls into a new delivery month, otherwise it stays null.
        /// </summary>
        protected string OrderSymbolID2_;

        /// <summary>
        /// Always "O" once SetField has run; sent as tag 20025.
        /// </summary>
        protected string CommodityType_;
        /// <summary>
        /// Taken from the symbol's ExchangeID, or looked up from the connection by symbol ID when
        /// that is null or empty.
        /// </summary>
        protected string SymbolExchange_;

        /// <summary>
        /// Always "N" once SetField has run; the fields below are grouped per leg and sent as the
        /// leg 1 and leg 2 tag groups in RfMessage.
        /// </summary>
        protected string LegType_;
        protected string OrderMarket1_;
        /// <summary>
        /// Delivery month as the symbol's DeliveryYYYYMM1 value turned to text.
        /// </summary>
        protected string DeliveryYYYYMM1_;
        protected double StrikePrice1_;
        /// <summary>
        /// C or P for options and N for futures, chosen by the kind-based SetField; any other kind
        /// leaves it null.
        /// </summary>
        protected string CallPutType1_;

        /// <summary>
        /// On single-leg orders the second-leg fields stay null or 0 and are still sent that way.
        /// </summary>
        protected string OrderMarket2_;
        protected string DeliveryYYYYMM2_;
        protected double StrikePrice2_;
        protected string CallPutType2_;

        /// <summary>
        /// One of STP, LMT, MKT or SWL, chosen from OrderPType in SetField; RfMessage uses it to
        /// decide which price and stop tags carry values.
        /// </summary>
        protected string PriceType_;

        /// <summary>
        /// 轉換取得後的價格
        /// </summary>
        protected double caPrice_;
        /// <summary>
        /// 價格的分子
        /// </summary>
        protected double Price_numerator_;
        /// <summary>
        /// 價格的分母
        /// </summary>
        protected int Price_denominator_;
        /// <summary>
        /// 設定的停損價
        /// </summary>
        protected double StopPrice_;
        /// <summary>
        /// 轉換取得後的停損價
        /// </summary>
        protected double caStopPrice_;
        /// <summary>
        /// 停損價的分子
        /// </summary>
        protected double stopPrice_numerator_;
        /// <summary>
        /// 停損價的分母
        /// </summary>
        protected int stopPrice_denominator_;

        /// <summary>
        /// "Y" only for OrderEType.Default, otherwise "N".
        /// </summary>
        protected string DayTradeFlag_;
        /// <summary>
        /// "Y" for the New, Reverse and Default entry types and "N" for Offset; any other entry
        /// type leaves it unset.
        /// </summary>
        protected string OffSet_;

        /// <summary>
        /// Commodity info looked up by symbol ID from the connection; it supplies the tick unit and
        /// denominator used to convert prices. It is not persisted, so a restored order has no
        /// value here.
        /// </summary>
        protected ConcordsConnection.RfCommodityInfo Info_;

        #region implement BrokerOrder abstract method/property
        public override string RestorerName
        {
            get { return PersistentName; }
        }

        /// <summary>
        /// Appends this type's fields after the base fields. The restoring constructor reads them
        /// back in the same order, so any field added, removed or moved here must be matched there,
        /// or every later field is read into the wrong member. Converted prices, numerators,
        /// denominators and Info_ are not written.
        /// </summary>
        protected override void BuildPersistentString(PersistentBuilder sb)
        {
            base.BuildPersistentString(sb);
            sb.Append(OrderSymbolID2_);
            sb.Append(CommodityType_);
            sb.Append(SymbolExchange_);
            sb.Append(LegType_);
            sb.Append(OrderMarket1_);
            sb.Append(DeliveryYYYYMM1_);
            sb.Append(StrikePrice1_);
            sb.Append(CallPutType1_);
            sb.Append(OrderMarket2_);
            sb.Append(DeliveryYYYYMM2_);
            sb.Append(StrikePrice2_);
            sb.Append(CallPutType2_);

            sb.Append(PriceType_);
            sb.Append(StopPrice_);
            sb.Append(DayTradeFlag_);
            sb.Append(OrderCond_);
            sb.Append(OffSet_);
        }
        #endregion

        #region Add/Edit/Del
        /// <summary>
        /// Order condition, empty on orders built here; it is persisted and sent as tag 59.
        /// </summary>
        protected string OrderCond_ = "";

        /// <summary>
        /// Restores an order by reading each field in the order BuildPersistentString appended it.
        /// A strike or stop price that fails to parse becomes 0. SetField is not called, so
        /// caPrice_, caStopPrice_ and Info_ keep their defaults.
        /// </summary>
        public ConcordsOrderRf(IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol bsymb, PersistentSplitter ps)
            : base(owner, accRec, bsymb, ps)
        {
            OrderSymbolID2_ = ps.FetchStr();

            CommodityType_ = ps.FetchStr();
            SymbolExchange_ = ps.FetchStr();

            LegType_ = ps.FetchStr();

            OrderMarket1_ = ps.FetchStr();
            DeliveryYYYYMM1_ = ps.FetchStr();
            Double.TryParse(ps.FetchStr(), out StrikePrice1_);
            CallPutType1_ = ps.FetchStr();

            OrderMarket2_ = ps.FetchStr();
            DeliveryYYYYMM2_ = ps.FetchStr();
            Double.TryParse(ps.FetchStr(), out StrikePrice2_);
            CallPutType2_ = ps.FetchStr();

            PriceType_ = ps.FetchStr();
            Double.TryParse(ps.FetchStr(), out StopPrice_);
            DayTradeFlag_ = ps.FetchStr();
            OrderCond_ = ps.FetchStr();
            OffSet_ = ps.FetchStr();
        }

        /// <summary>
        /// 新刪減單
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="accRec"></param>
        /// <param name="brokerSymbol"></param>
        /// <param name="ptype"></param>
        /// <param name="pri"></param>
        /// <param name="qty"></param>
        /// <param name="etype">新倉/平倉</param>
        /// <param name="marketFlags"></param>
        public ConcordsOrderRf(
            IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol brokerSymbol,
            OrderPType ptype, double pri, int qty, OrderEType etype, SymbolMarketFlags marketFlags)
            : base(owner, accRec, brokerSymbol, ptype, pri, qty, etype)
        {
            this.OrderSymbolID_ = brokerSymbol.SymbolID;

            // This call reads OrigPrice and StpLmtPrice from the base order and may overwrite
            // Price_, so it runs after the base constructor.
            SetField(accRec, brokerSymbol, ptype, etype);

            // OTTBS.SymbolKind: F1,F2,F3 / CC..C9, PP..P9
            DeliveryYYYYMM1_ = brokerSymbol.DeliveryYYYYMM1.ToString();
            StrikePrice1_ = brokerSymbol.StrikePrice1;
            // Fills the leg 1 market and call/put code from the symbol kind; a kind other than
            // Call, Put or Future leaves both null.
            SetField(brokerSymbol.Kind1, ref OrderMarket1_, ref CallPutType1_);

            // The second leg is copied only for symbols that have one.
            if (brokerSymbol.HasLeg2)
            {
                OrderSymbolID2_ = brokerSymbol.SymbolID2;
                DeliveryYYYYMM2_ = brokerSymbol.DeliveryYYYYMM2.ToString();
                StrikePrice2_ = brokerSymbol.StrikePrice2;
                SetField(brokerSymbol.Kind2, ref OrderMarket2_, ref CallPutType2_);
            }
        }

        /// <summary>
        /// 沖銷
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="accRec"></param>
        /// <param name="brokerSymbol"></param>
        /// <param name="newDeliveryYYYYMM">若 Symbol 有 Leg2 則為遠期合約月份(建立時用切換通知), 否則為 0(建立用沖銷通知)(傳回用.ctor傳回null)</param>
        /// <param name="qty"></param>
        public ConcordsOrderRf(
            IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol brokerSymbol,
            int newDeliveryYYYYMM, int qty)
            : base(owner, accRec, brokerSymbol, qty)
        {
            this.OrderSymbolID_ = brokerSymbol.SymbolID;

            // Reverse orders are market orders with entry type Reverse, so SetField yields price
            // type MKT, a zero price and offset flag Y.
            SetField(accRec, brokerSymbol, OrderPType.Market, OrderEType.Reverse);

            // OTTBS.SymbolKind: F1,F2,F3 / CC..C9, PP..P9
            DeliveryYYYYMM1_ = brokerSymbol.DeliveryYYYYMM1.ToString();
            StrikePrice1_ = brokerSymbol.StrikePrice1;
            SetField(brokerSymbol.Kind1, ref OrderMarket1_, ref CallPutType1_);

            // A non-zero month turns the order into a roll: leg 1 sells the current contract and
            // leg 2 buys the same symbol, strike, market and call/put type. For example, with leg
            // 1 in month M and newDeliveryYYYYMM set to a later month N, leg 1 gets S and leg 2
            // gets B with delivery N as text. With 0, only leg 1 is filled.
            if (newDeliveryYYYYMM != 0) // has new delivery
            {
                this.StrBSCode1_ = "S";
                this.StrBSCode2_ = "B";
                this.OrderSymbolID2_ = this.OrderSymbolID_;
                DeliveryYYYYMM2_ = newDeliveryYYYYMM.ToString();
                StrikePrice2_ = StrikePrice1_;
                OrderMarket2_ = OrderMarket1_;
                CallPutType2_ = CallPutType1_;
            }
        }

        /// <summary>
        /// 送出圈存/興存
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="accRec"></param>
        /// <param name="brokerSymbol"></param>
        /// <param name="newDeliveryYYYYMM"></param>
        /// <param name="qty"></param>
        /// <param name="etype"></param>
        public ConcordsOrderRf(
            IBrokerOrderOwner owner, AccRec accRec, BrokerSymbol brokerSymbol,
            int newDeliveryYYYYMM, int qty, OrderEType etype)
            : base(owner, accRec, brokerSymbol, qty, etype)
        {
            this.OrderSymbolID_ = brokerSymbol.SymbolID;

            // A single-leg market-price order with the caller's entry type; leg 2 is never filled
            // here.
            SetField(accRec, brokerSymbol, OrderPType.Market, etype);

            // OTTBS.SymbolKind: F1,F2,F3 / CC..C9, PP..P9
            DeliveryYYYYMM1_ = brokerSymbol.DeliveryYYYYMM1.ToString();
            StrikePrice1_ = brokerSymbol.StrikePrice1;
            SetField(brokerSymbol.Kind1, ref OrderMarket1_, ref CallPutType1_);
        }


        /// <summary>
        /// Maps a symbol kind to the order market (O for options, F for futures) and the call/put
        /// code; the refs are written only for the three listed kinds.
        /// </summary>
        private void SetField(BrokerSymbolKind kind, ref string orderMarket, ref string callPutType)
        {
            switch (kind)
            {
                default: // No field value
                    break;
                case BrokerSymbolKind.Call:
                case BrokerSymbolKind.Put:
                    orderMarket = "O";
                    callPutType = (kind == BrokerSymbolKind.Call) ? "C" : "P";
                    break;
                case BrokerSymbolKind.Future:
                    orderMarket = "F";
                    callPutType = "N";
                    break;
            }
        }

        /// <summary>
        /// Sets the fields shared by the building constructors, then fetches commodity info and
        /// converts both prices with its tick unit and denominator.
        /// </summary>
        private void SetField(AccRec accRec, BrokerSymbol brokerSymbol, OrderPType ptype, OrderEType etype)
        {
            CommodityType_ = "O"; // Forex
            if (String.IsNullOrEmpty(brokerSymbol.ExchangeID))
                SymbolExchange_ = ((ConcordsConnection)accRec.BrokerConnection)
                    .GetRfExchengID(brokerSymbol.SymbolID);
            else
                SymbolExchange_ = brokerSymbol.ExchangeID;

            LegType_ = "N"; // SL/SP/Ntrl
            switch (ptype)
            {
                // Chase and any price type not listed become a stop order, with a zero limit price
                // and OrigPrice as the stop.
                case OrderPType.Chase:
                default:
                    PriceType_ = "STP";
                    Price_ = 0.0;
                    StopPrice_ = OrigPrice;
                    break;
                case OrderPType.Limit:
                    PriceType_ = "LMT";
                    break;
                case OrderPType.Market:
                    PriceType_ = "MKT";
                    Price_ = 0.0;
                    break;
                // A Reverse price type sends StpLmtPrice as the limit and OrigPrice as the stop.
                case OrderPType.Reverse:
                    PriceType_ = "SWL";
                    Price_ = StpLmtPrice;
                    StopPrice_ = OrigPrice;
                    break;
            }
            DayTradeFlag_ = "N";

            switch (etype)
            {
                case OrderEType.New:
                    OffSet_ = "Y"; // OO
                    break;
                case OrderEType.Offset:
                    OffSet_ = "N"; // EC
                    break;
                case OrderEType.Reverse:
                    OffSet_ = "Y";
                    break;
                case OrderEType.Default:
                    OffSet_ = "Y"; // OO
                    // Only the Default entry type marks the order as day trade.
                    DayTradeFlag_ = "Y"; // DT
                    break;
            }
            Info_ = ((ConcordsConnection)accRec.BrokerConnection).GetRfCommdityInfo(brokerSymbol.SymbolID);

            this.caPrice_ = Price_;
            this.caStopPrice_ = StopPrice_;
            // A failed parse leaves the numerator or denominator at 0. The converted results go
            // into caPrice_ and caStopPrice_, which the send methods put on the wire; Price_ and
            // StopPrice_ keep their unconverted values.
            Double.TryParse(Info_.Tickunit, out this.Price_numerator_);       //價格分子
            Int32.TryParse(Info_.Denominator, out this.Price_denominator_);   //價格分母
            GetRFPrice(Price_denominator_, Price_numerator_, Price_.ToString(), Price_, out this.caPrice_);
            GetRFPrice(Price_denominator_, Price_numerator_, StopPrice_.ToString(), StopPrice_, out this.caStopPrice_);
        }

        /// <summary>
        /// Builds a replacement order for the same account and symbol key, with the new price type
        /// and price and the original entry type. The quantity carries the side as its sign: with
        /// qty 3, an original buy gives 3 and an original sell gives -3.
        /// </summary>
        public override Fenvivia.BrokerOrder CreateChgPriOrder(uint qty, Fenvivia.OrderPType ptype, double newPri)
        {
            return new ConcordsOrderRf(base.BrokerOrderOwner, base.AccRec, new Fenvivia.BrokerSymbol(base.BrokerSymbolKey),
                ptype, newPri, StrOrigBS == "B" ? (int)qty : -(int)qty, base.OrigEType, SymbolMarketFlags.None);
        }
        /// <summary>
        /// Only function codes 01 (new) and 03 (cancel) are handled; any other code returns a
        /// failure string in the pipe format without contacting the client.
        /// </summary>
        protected override string SendOrderF(ucClient client, string FCode)
        {
            switch (FCode)
            {
                case "01": return this.SendNewOrderRf(client);
                case "03": return this.SendCancelRf(client);
                default:
                    return string.Format("|99999999|不支援的FCode={0}", FCode);
            }
        }

        /// <summary>
        /// 查詢 送出外匯新倉單
        /// </summary>
        public virtual string SendNewOrderRf(ucClient client)
        {
            // 包含外匯, 與一般單不同處有
            // MessageType=6400,
            // 20025_CommodityType, 20026_SymbolExchange, (20004_Product), (20005_Increm),
            // 20012_StrBSCode1, 20015_MarketPlace, 20011_StrikeNo, 20021_DeliveryMonth, 20044_OPStrikePrice, 20022_OptionKind==20022,
            // 20017_StrBSCode2, 20020_MarketPlace2, 20016_StrikeNo2, 20023_DeliveryMonth2, 20045_OptionStrikePrice2, 20024_OptionKind2==20024,
            // 40_PriceType,
            // 20004_PriceFlag, 44_Price, 20027_PriceNumerator, 20028_PriceDenominator,
            // 99_StopPrice, 20029_StopPriceNumerator, 20030_StopPriceDenominator,
            // 20046_Qty, 38_Qty? 不議, BS代號
            // 20032_DayTradeFlag, 59_OrderCondition, 77_OffetFlag, 
            // 20001_AffecBHno, 20002_AffecInternalAcNo, 35_MessageSeq
            AccRec accRec = this.AccRec;
            // Offset flag for signing: D for Default, A for New, C for Offset, and A for every
            // other entry type.
            char OffsetFlag = (OrigEType == OrderEType.Default) ? 'D'
                : (OrigEType == OrderEType.New) ? 'A'
                : (OrigEType == OrderEType.Offset) ? 'C' : 'A';
            char OffsetType = ' ';

            // The WorkID of this message object is logged and returned in the result string.
            RfMessage rfMessage = new RfMessage();
            string workID = rfMessage.WorkID;
            accRec.BrokerConnection.WriteLogMsg(MessageLevel.KeyMonitor, string.Format("簽章作業. WorkID={0}", workID));

            // The account's signer must be a ConcordsDigSgnCreater. ClearText, CertNo and IDNO are
            // read after the signing call, and together with the signature they form the message
            // tail.
            ConcordsDigSgnCreater csDigSgn = accRec.DigSgnCreater as ConcordsDigSgnCreater;
            string sigMsg = csDigSgn.SignNewBrokerOrder(this, Symb_,OrigPType,OffsetFlag,OffsetType, 0);
            string sigText = csDigSgn.ClearText;
            string cano = csDigSgn.CertNo;
            string idno = csDigSgn.IDNO;
            string aeNo = ((ConcordsConnection)accRec.BrokerConnection).GetAeNo(AccRec);

            // Sends the converted prices with zero numerators and denominators, and the original
            // quantity as text.
            string msg = rfMessage.NewOrder(
                accRec.BrokerNo, accRec.AccNo,
                CommodityType_, SymbolExchange_,
                LegType_,
                StrBSCode1_, OrderMarket1_, OrderSymbolID_, DeliveryYYYYMM1_, StrikePrice1_, CallPutType1_,
                StrBSCode2_, OrderMarket2_, OrderSymbolID2_, DeliveryYYYYMM2_, StrikePrice2_, CallPutType2_,
                PriceType_,
                caPrice_, 0.0, 0, caStopPrice_, 0.0, 0, (OrigQuantity).ToString(),
                DayTradeFlag_, OrderCond_, OffSet_,
                aeNo, sigText, sigMsg, cano, idno);

            // The full message is logged only when the connection's detail level is at least
            // Forced.
            if (accRec.BrokerConnection.LogDetailFlag >= MessageLevel.Forced)
                accRec.BrokerConnection.WriteLogMsg(MessageLevel.KeyMonitor, msg);

            //4278190084 送出失敗錯誤碼
            string th, fsMsg;
            th = client.FFOrderNew(msg, out fsMsg);

            accRec.BrokerConnection.WriteLogMsg(MessageLevel.KeyMonitor, string.Format("FFOrderNew[{0}] {1}. WorkID={2}", th, fsMsg, workID));
            // Reply code 121 counts as accepted and yields "id=<WorkID>|0|121". Any other reply
            // yields the failure code with the reply code and text, as
            // "id=<WorkID>|4278190084|<th> <fsMsg>".
            if (th == "121")
            {
                return string.Format("id={0}|{1}|{2}", workID, 0L, th);
            }
            else
                return string.Format("id={0}|{1}|{2}"
                    , workID, 4278190084L, string.Format("{0} {1}", th, fsMsg));
        }

        /// <summary>
        /// 查詢 送出外匯刪單
        /// </summary>
        public virtual string SendCancelRf(ucClient client)
        {
            // 包含外匯, 與一般單不同處有
            // MessageType=6400,
            // 20025_CommodityType, 20026_SymbolExchange, (20004_Product), (20005_Increm),
            // 20012_StrBSCode1, 20015_MarketPlace, 20011_StrikeNo, 20021_DeliveryMonth, 20044_OPStrikePrice, 20022_OptionKind==20022,
            // 20017_StrBSCode2, 20020_MarketPlace2, 20016_StrikeNo2, 20023_DeliveryMonth2, 20045_OptionStrikePrice2, 20024_OptionKind2==20024,
            // 40_PriceType,
            // 20004_PriceFlag, 44_Price, 20027_PriceNumerator, 20028_PriceDenominator,
            // 99_StopPrice, 20029_StopPriceNumerator, 20030_StopPriceDenominator,
            // 20046_Qty, 38_Qty? 不議, BS代號
            // 20032_DayTradeFlag, 59_OrderCondition, 77_OffetFlag, 
            // 20001_AffecBHno, 20002_AffecInternalAcNo, 35_MessageSeq
            AccRec accRec = this.AccRec;
            ConcordsDigSgnCreater csDigSgn = accRec.DigSgnCreater as ConcordsDigSgnCreater;
            // Cancel signs through SignChgBrokerOrder with zero arguments; the fields sent match
            // the new order apart from the order number in tag 37.
            string sigMsg = csDigSgn.SignChgBrokerOrder(this, Symb_,0,0);
            string sigText = csDigSgn.ClearText;
            string cano = csDigSgn.CertNo;
            string idno = csDigSgn.IDNO;
            string aeNo = ((ConcordsConnection)accRec.BrokerConnection).GetAeNo(AccRec);

            RfMessage rfMessage = new RfMessage();
            // "37": OrigOrder.OrderNo for RF/FT/OF
            string msg = rfMessage.CancelOrder(OrderNo,
                accRec.BrokerNo, accRec.AccNo,
                CommodityType_, SymbolExchange_,
                LegType_,
                StrBSCode1_, OrderMarket1_, OrderSymbolID_, DeliveryYYYYMM1_, StrikePrice1_, CallPutType1_,
                StrBSCode2_, OrderMarket2_, OrderSymbolID2_, DeliveryYYYYMM2_, StrikePrice2_, CallPutType2_,
                PriceType_,
                caPrice_, 0.0, 0, caStopPrice_, 0.0, 0, OrigQuantity.ToString(),
                DayTradeFlag_, OrderCond_, OffSet_,
                aeNo, sigText, sigMsg, cano, idno);

            if (AccRec.BrokerConnection.LogDetailFlag >= MessageLevel.Forced)
                AccRec.BrokerConnection.WriteLogMsg(MessageLevel.KeyMonitor, msg);

            //4278190085 送出失敗錯誤碼
            string th, fsMsg;
            string WorkID = rfMessage.WorkID;

            th = client.FFOrderDelete(msg, out fsMsg);
            AccRec.BrokerConnection.WriteLogMsg(MessageLevel.KeyMonitor, string.Format("FFOrderDelete[{0}] {1}. WorkID={2}", th, fsMsg, WorkID));
            // Reply code 123 counts as accepted; otherwise the result carries 4278190085 with the
            // reply code and text.
            if (th == "123")
            {
                return string.Format("id={0}|{1}|{2}", WorkID, 0L, th);
            }
            else
                return string.Format("id={0}|{1}|{2}"
                    , WorkID, 4278190085L, string.Format("{0} {1}", th, fsMsg));
        }

        /// <summary>
        /// Converts a price using the commodity's denominator and tick unit.
        /// Fenvivia.Tools.AssignPrice123 splits the price into two text parts, and any part that
        /// fails to parse counts as 0. With denominator 1, the two parts are simply added.
        /// </summary>
        public void GetRFPrice(int Denominator, double Jump, string strPrice, double dPrice, out double Price)
        {
            string strNewPrice1 = "0";
            string strNewPrice2 = "0";
            string strPricePoint = string.Empty;
            Fenvivia.Tools.AssignPrice123(strPrice, dPrice, ref strNewPrice1, ref strNewPrice2, ref strPricePoint, Denominator, Jump);
            double newPrice1 = 0;
            double newPrice2 = 0;
            double.TryParse(strNewPrice1, out newPrice1);
            double.TryParse(strNewPrice2, out newPrice2);
            // Digit count of denominator plus tick unit with the decimal point removed:
            // denominator 32 and tick 1 give 33, so 2 digits; denominator 4 and tick 0.25 give
            // 4.25, so 3 digits.
            int iStrPriceLength = (Denominator + Jump).ToString().Replace(".", string.Empty).Length;
            if (Denominator != 1)
            {
                if (Jump < 1)
                {
                    int jumpPointLength = Jump.ToString().IndexOf('.') < 0 ? 0 : Jump.ToString().Substring(Jump.ToString().IndexOf('.'), Jump.ToString().Length - Jump.ToString().IndexOf('.') - 1).Length;
                    newPrice2 = (newPrice2 * (System.Math.Pow(10, jumpPointLength))) / (System.Math.Pow(10, jumpPointLength));

                }
                else
                {
                    // With a whole-number tick, the second part is shifted right by that digit
                    // count. With 2 digits, a second part of 16 becomes 0.16 and is added to the
                    // first part.
                    newPrice2 = newPrice2 / (System.Math.Pow(10, iStrPriceLength));
                }
                Price = newPrice1 + newPrice2;
            }
            else
            {
                Price = newPrice1 + newPrice2;
            }
        }
        #endregion Add/Edit/Del
    }
}
