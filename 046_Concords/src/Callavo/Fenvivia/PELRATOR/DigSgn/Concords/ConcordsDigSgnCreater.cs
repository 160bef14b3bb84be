/*
 * Builds comma-separated clear text for new orders and for change or cancel requests, then signs
 * it through one Concord client instance. CreateSigner must run first: it stores IDNO, which every
 * later GetSignature call signs under, and it rejects an unknown status or an expired certificate.
 * Each sign call overwrites ClearText, Signature and CertNo, and a failure leaves its reason in
 * LastErr. Callers get the signature string back, or null on failure.
 */
using System;
using System.Runtime;

namespace Almedor.PELRATOR.DigSgn.Concords
{
    public class ConcordsDigSgnCreater : Fenvivia.IBOrderDigSgnCreater
    {
        /// <summary>
        /// Shared by the certificate check in CreateSigner and the signing in GetSignature.
        /// </summary>
        Concord.API.Future.Client.ucClient Signer_ = new Concord.API.Future.Client.ucClient();
        /// <summary>Create string of this signer for AccRec.LoadDigSgnCreater (type name, assembly).</summary>
        public static readonly string CreateString = typeof(ConcordsDigSgnCreater).FullName + ", " + typeof(ConcordsDigSgnCreater).Assembly.GetName().Name;

        public string IDNO { get; private set; }

        public string ClearText { get; private set; }

        public string Signature { get; private set; }

        public string CertNo { get; private set; }

        public bool CreateSigner(string subjectName, string userid, Fenvivia.AccRec accRec)
        {
            // IDNO is kept even when the check below fails.
            IDNO = userid;
            string ret, n_nb, n_na, err;
            // A "999" status means failure, and err explains it.
            ret = Signer_.GetCertStatus(userid, out n_nb, out n_na, out err);
            if (ret == "999")
            {
                LastErr = string.Format("{0} {1}", userid, err);
                return false;
            }

            DateTime dtNa;
            // Only an expiry date that parses and is before today rejects the signer. An empty or
            // unparseable n_na passes.
            if (DateTime.TryParse(n_na, out dtNa) && dtNa < DateTime.Today)
            {
                LastErr = string.Format("{0} 憑證逾期. {1}-{2}", userid, n_nb, n_na);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 新單電子簽章
        /// </summary>
        public string SignNewBrokerOrder(Fenvivia.BrokerOrder border, Fenvivia.BrokerSymbol outSymbol, Fenvivia.OrderPType ptype, char poType, char tif, int shUnit)
        {
            // Subtracting 19110000 from YYYYMMDD moves the year back by 1911, so year 2000 becomes
            // 89. Month and day are then printed without zero padding, so 03 prints as 3.
            int ymd = Fenvivia.Tools.GetDateYYYYMMDD(border.TimeCreated) - 19110000;
            string clearText;
            if (outSymbol.Kind1 == Fenvivia.BrokerSymbolKind.Stock)
            {
                // The first numbered field is 0 when the quantity reaches shUnit and 20 otherwise.
                // Side "B" maps to 1 and any other side to 2.
                clearText = string.Format("0,{0},{1}/{2}/{3},{4},{5},{6},{7},{8}"
                , border.OrigQuantity >= shUnit ? 0 : 20, ymd / 10000, ymd / 100 % 100, ymd % 100, border.AccRec.BrokerNo, border.AccRec.AccNo, outSymbol.SymbolID, border.StrBSCode1 == "B" ? "1" : "2", border.OrigQuantity);
            }
            else
            {   //期貨/選擇權

                string symbolID = outSymbol.SymbolID;
                // The second symbol is joined with "|" only when a second leg exists, differs from
                // the first and is non-empty.
                if (outSymbol.HasLeg2 && outSymbol.SymbolID != outSymbol.SymbolID2 && string.IsNullOrEmpty(outSymbol.SymbolID2) == false)
                {  //非複式單
                    symbolID += "|" + outSymbol.SymbolID2;
                }
                clearText = string.Format("0,{0},{1}/{2}/{3},{4},{5},{6},{7},{8},{9},{10}"
                    , outSymbol.Kind1 == Fenvivia.BrokerSymbolKind.Future ? "1" : "2", ymd / 10000, ymd / 100 % 100, ymd % 100, border.AccRec.BrokerNo, border.AccRec.AccNo, symbolID, outSymbol.DeliveryYYYYMM1, outSymbol.StrikePrice1
                    , outSymbol.Kind1 == Fenvivia.BrokerSymbolKind.Call ? "1" : outSymbol.Kind1 == Fenvivia.BrokerSymbolKind.Put ? "2" : "0"
                    , border.StrBSCode1 == "B" ? "1" : "2");
                if (outSymbol.HasLeg2)
                {
                    clearText += string.Format(",{0},{1},{2},{3}"
                    , outSymbol.DeliveryYYYYMM2, outSymbol.StrikePrice2 * 10, outSymbol.Kind2 == Fenvivia.BrokerSymbolKind.Call ? "1" : outSymbol.Kind2 == Fenvivia.BrokerSymbolKind.Put ? "2" : "0", string.IsNullOrEmpty(border.StrBSCode2) ? "0" : border.StrBSCode2 == "B" ? "1" : "2");
                }
                else
                {
                    // Four zeros stand in for the missing second leg, so the field count matches
                    // two-leg orders.
                    clearText += ",0,0,0,0";
                }
                clearText += string.Format(",{0}", border.OrigQuantity);
            }

            // A market order gets an empty price followed by 10. Any other price type sends
            // OrigPrice followed by 0.
            clearText += ptype == Fenvivia.OrderPType.Market ? string.Format(",{0},{1}", "", 10) : string.Format(",{0},{1}", border.OrigPrice, 0);
            // Stocks take one position code only. Futures and options take a position code and
            // then a time-in-force code, which is 10 for 'F', 20 for 'I' and 0 otherwise.
            if (outSymbol.Kind1 == Fenvivia.BrokerSymbolKind.Stock)
            {
                switch (poType)
                {
                    case 'C': clearText += ",3"; break;
                    case 'D': clearText += ",4"; break;
                    default: clearText += ",0"; break;
                }
            }
            else
            {
                switch (poType)
                {
                    case 'O':
                        clearText += ",0";
                        break;
                    case 'C':
                        clearText += ",1";
                        break;
                    case 'D':
                        clearText += ",4";
                        break;
                    default:
                        clearText += ",2";
                        break;
                }
                switch (tif)
                {
                    case 'F':
                        clearText += ",10";
                        break;
                    case 'I':
                        clearText += ",20";
                        break;
                    default:
                        clearText += ",0";
                        break;
                }
            }
            // On failure this returns null, and LastErr holds the reason.
            if (GetSignature(clearText))
            {
                return Signature;
            }
            return null;
        }

        public string SignChgBrokerOrder(Fenvivia.BrokerOrder border, Fenvivia.BrokerSymbol outSymbol, int qtyDel, int shUnit)
        {
            int pt;
            // This code is 0 or 20 for stock lots, 1 for futures and 2 for anything else.
            switch (outSymbol.Kind1)
            {
                case Fenvivia.BrokerSymbolKind.Stock:
                    // 閤手單:0, 零股手單:20
                    pt = border.OrigQuantity >= shUnit ? 0 : 20;
                    break;
                case Fenvivia.BrokerSymbolKind.Future:
                    pt = 1;
                    break;
                default:
                    pt = 2;
                    break;
            }
            int ymd = Fenvivia.Tools.GetDateYYYYMMDD(border.TimeCreated) - 19110000;
            // The leading field is 30 when qtyDel is zero and 20 otherwise. The order's amend key
            // and order number follow the date.
            string clearText = string.Format("{0},{1},{2}/{3}/{4},{5},{6},{7},{8}"
                , qtyDel == 0 ? 30 : 20, pt, ymd / 10000, ymd / 100 % 100, ymd % 100, border.AmendOrderKey, border.OrderNo, border.AccRec.BrokerNo, border.AccRec.AccNo);

            if (qtyDel != 0)
            {
                // A negative qtyDel sends its absolute value. A positive one sends the quantity
                // left after the cut, so LeavesQty 10 with qtyDel 3 sends 7, and qtyDel -4 sends
                // 4.
                clearText += string.Format(",{0}", qtyDel < 0 ? -qtyDel : border.LeavesQty - qtyDel);
            }

            if (GetSignature(clearText))
            {
                return Signature;
            }

            return null;
        }

        public string LastErr { get; private set; }

        bool GetSignature(string clearText)
        {
            ClearText = clearText;
            // These are cleared first so that a failed call leaves no stale signature from an
            // earlier order.
            Signature = CertNo = null;
            string ret, na, caCertNum, err;
            ret = Signer_.GetSignature(IDNO, clearText, out na, out caCertNum, out err);
            // Only return code "120" counts as success. Any other code goes into LastErr together
            // with err.
            if (ret != "120")
            {
                LastErr = string.Format("{0} {1}", ret, err);
                return false;
            }
            Signature = na;
            CertNo = caCertNum;
            return true;
        }
    }
}
