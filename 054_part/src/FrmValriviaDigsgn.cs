/*
 * Sends position queries for futures accounts through a SorClient, turns the returned tables into
 * per-symbol net quantities for BrokerConnection.AddInventory, and signs new and changed orders.
 * QueryInventory sends one request for each futures market the account belongs to, with a
 * five-character tag. ParseQueryResult reads that tag back from the result's WorkID to pick a
 * parser. Both parsers share ParseInv, which calls OnBeforeTable once per table to find the
 * columns and then OnGetInvRec for each row, so the column fields hold state between the two
 * calls. DigSgnCreater loads a certificate from the parts of a subject name and signs a
 * comma-formatted text for each order.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using Fenvivia;
using Almedor.PELRATOR.TW;
using SorApi;

public class QueryAgent : SorApiQryAgent
{
    public void SendQueryInventoryStr(
        AccRec accRec, SorClient sorcli, string taskName, string myid)
    {
        // The request is "-----", then myid and the account key written together, then fields
        // separated by the \x1 character. Both myid values used here are five characters long,
        // which is the prefix length that ParseQueryResult cuts from WorkID before it treats the
        // rest as the account key.
        string str1 = "-----" + myid + accRec.AccKey + "\x1" + taskName
            + "\x1" + "bkno=" + accRec.BrokerNo + "\x1" + "ivac=" + accRec.AccNo;

        // The sub-account field is added only when SubNo has text, so a null or empty SubNo leaves
        // it out.
        if (!string.IsNullOrEmpty(accRec.SubNo))
        {
            str1 += "\x1" + "subac=" + accRec.SubNo;
        }

        sorcli.SendSorRequest(128, str1); // #define SOR_REQ_SENDASYNC 0x00000080
    }

    /// <summary>
    /// Returns -1 for a stock account, otherwise the number of requests sent: 0 when neither
    /// futures market matches, and 2 when the account holds both market bits.
    /// </summary>
    public override int QueryInventory(AccRec accRec, SorClient sorcli)
    {
        // This is an exact equality test, not a bit test, so only an account whose market value is
        // exactly the stock market is refused.
        if (accRec.AccMarket == MarketLoader.TwStkAccMarket.AccMarket)
        {
            return -1; // 證券不用查庫存
        }

        int taskCount = 0;
        // The null check covers a market that was never loaded. The mask test needs every bit of
        // that market to be set in AccMarket.
        if (MarketLoader.TwFutAccMarket != null && (accRec.AccMarket & MarketLoader.TwFutAccMarket.AccMarket)
            == MarketLoader.TwFutAccMarket.AccMarket)
        {
            // 期貨送查詢部位/庫存的要求
            taskCount++;
            SendQueryInventoryStr(accRec, sorcli, "QINV", "qinv:");
        }

        // 2013/4/8 外匯
        if (MarketLoader.FrFutAccMarket != null && (accRec.AccMarket & MarketLoader.FrFutAccMarket.AccMarket)
            == MarketLoader.FrFutAccMarket.AccMarket)
        {
            // 期貨送查詢部位/庫存的要求
            taskCount++;
            SendQueryInventoryStr(accRec, sorcli, "QINVF", "finv:");
        }
        return taskCount;
    }

    public override bool ParseQueryResult(BrokerConnection conn, SorTaskResult taskResult)
    {
        string WorkID_ = taskResult.WorkID; // 固定前五碼,是主控端傳來的值
        // Any prefix other than the two tags returns false, so another agent can claim the result.
        string prefix = WorkID_.Substring(0, 5);
        if (prefix.CompareTo("qinv:") == 0)
        {
            TwfInvParser_.ParseInv(conn, taskResult, WorkID_.Substring(5));
            return true;
        }
        else if (prefix.CompareTo("finv:") == 0)
        {
            FrfInvParser_.ParseInv(conn, taskResult, WorkID_.Substring(5));
            return true;
        }

        // 不是本查詢Agent的結果交易回報, 返回 false
        return false;
    }

    abstract class TInvParser
    {
        /// <summary>
        /// Holds the columns whose values are summed for one side. A null field is dropped on Add,
        /// so a column missing from the table adds nothing.
        /// </summary>
        protected class TQtys : List<SorField>
        {
            public void Add(SorField fld)
            {
                if (fld != null) base.Add(fld);
            }
            /// <summary>
            /// Cells that do not parse as int, including empty ones, count as zero. For example,
            /// cells "3" and "" give 3.
            /// </summary>
            public int SumQty(SorTable table, uint rowL)
            {
                int qty = 0, iqty;
                foreach (SorField fld in this)
                {
                    if (int.TryParse(table.RecordField(rowL, fld), out iqty))
                        qty += iqty;
                }
                return qty;
            }
        }

        /// <summary>
        /// One list for buy columns and one for sell columns. They are cleared and refilled for
        /// each table in OnBeforeTable, so they always match the table being read.
        /// </summary>
        protected TQtys fldBQtys = new TQtys(), fldSQtys = new TQtys();
        public TInvParser()
        {
        }

        protected abstract bool OnBeforeTable(BrokerConnection conn, SorTable table, AccRec acc);
        protected abstract bool OnGetInvRec(SorTable table, uint rowL, out string symbid, out int qty);

        /// <summary>
        /// An unknown account key ends the call without reporting anything. The syms list spans
        /// every table of one result, so isNew is true only the first time a symbol appears, and
        /// later rows for that symbol reuse the same BrokerSymbol.
        /// </summary>
        public void ParseInv(BrokerConnection conn, SorTaskResult taskResult, string acckey)
        {
            AccRec accRec = Fenvivia.AccRec.TryGetAccRec(acckey);
            if (accRec == null)
                return;

            SortedList<string, BrokerSymbol> syms = new SortedList<string, BrokerSymbol>();
            uint tlen = taskResult.TablesCount;
            for (uint tI = 0; tI < tlen; tI++)
            {
                SorTable table = taskResult.IndexTable(tI);
                uint len = table.RecordsCount;
                // Tables with no records, or tables whose columns OnBeforeTable rejects, are
                // skipped, and no rows are read from them.
                if (len <= 0 || !OnBeforeTable(conn, table, accRec))
                    continue;

                for (uint rowL = 0; rowL < len; rowL++)
                {
                    string symbid; int qty;
                    if (!OnGetInvRec(table, rowL, out symbid, out qty))
                        continue;

                    // Rows that produce an empty symbol are ignored and never reach AddInventory.
                    if (string.IsNullOrEmpty(symbid))
                        continue;

                    BrokerSymbol symb;
                    bool isNew = !syms.TryGetValue(symbid, out symb);
                    if (isNew)
                        syms.Add(symbid, symb = new BrokerSymbol(symbid));

                    conn.AddInventory(accRec, symb, qty, isNew);
                }
            }
        }

    }

    class TTwfInvParser : TInvParser
    {
        private SorField fldSymb;

        protected override bool OnBeforeTable(BrokerConnection conn, SorTable table, AccRec acc)
        {
            SorFields fields = table.Fields;
            // A table with a single field is treated as an error reply. Its first cell is logged
            // as critical and the table is skipped.
            if (fields.Count == 1)
            {
                conn.WriteLogMsg(MessageLevel.mlCritical,
                    string.Format("twf庫存查詢失敗:{0}:{1}",
                    acc.ToString(), table.RecordIndexField(0, 0)));
                return false;
            }

            // *TwfqInventoryPosition_OTrpt 期貨評價部位檔
            fldSymb = fields.NameField("ProductId");  // 商品別+到期月份+履約價格+買賣權別(example: WTXP6100003 )
            if (fldSymb == null)
                return false;

            fldBQtys.Clear();
            fldSQtys.Clear();
            fldBQtys.Add(fields.NameField("NowOTQtyB"));
            fldSQtys.Add(fields.NameField("NowOTQtyS"));

            return true;
        }

        protected override bool OnGetInvRec(
            SorTable table, uint rowL, out string symbid, out int qty)
        {
            symbid = table.RecordField(rowL, fldSymb);
            // Net quantity is buy minus sell and can be negative. For example, NowOTQtyB 5 and
            // NowOTQtyS 2 give 3.
            qty = fldBQtys.SumQty(table, rowL) - fldSQtys.SumQty(table, rowL); // 2013/11/12: 只算未沖銷

            return true;
        }
    }

    class TFrfInvParser : TInvParser
    {
        private SorField fldCOMNO, fldCOMYM, fldCP, fldSP, fldExg;

        protected override bool OnBeforeTable(BrokerConnection conn, SorTable table, AccRec acc)
        {
            SorFields fields = table.Fields;
            if (fields.Count == 1)
            {
                conn.WriteLogMsg(MessageLevel.mlCritical,
                    string.Format("frf庫存查詢失敗:{0}:{1}",
                    acc.ToString(), table.RecordIndexField(0, 0)));
                return false;
            }

            // 外匯期貨部位檔
            if ((fldCOMNO = fields.NameField("COMNO")) == null)
            {
                // 期貨商品識別碼
                return false;
            }

            if ((fldCOMYM = fields.NameField("COMYM")) == null)
            {
                // 契約月份
                return false;
            }

            if ((fldCP = fields.NameField("CALLPUT")) == null)
            {
                // 買權賣權別
                return false;
            }

            if ((fldSP = fields.NameField("STKPRC")) == null)
            {
                // 選擇權履約價
                return false;
            }

            if ((fldExg = fields.NameField("EXG")) == null)
            {
                // 交易所別
                return false;
            }

            fldBQtys.Clear();
            fldSQtys.Clear();
            fldBQtys.Add(fields.NameField("BCOPTQTY"));     // 數量
            fldSQtys.Add(fields.NameField("SCOPTQTY"));     // 數量

            return true;
        }

        protected override bool OnGetInvRec(SorTable table, uint rowL,
            out string symbid, out int qty)
        {
            // The symbol is COMNO.COMYM, then the put/call letter and strike for options, then
            // .EXG. For example, "X", "M", "C", "1.50", "E" give "X.MC1.5.E", because
            // double.ToString drops trailing zeros. A strike that does not parse leaves out both
            // the letter and the strike.
            symbid = table.RecordField(rowL, fldCOMNO) + '.' +
                table.RecordField(rowL, fldCOMYM);

            string cp = table.RecordField(rowL, fldCP);
            if (!string.IsNullOrEmpty(cp))
            {
                if (cp == "C" || cp == "P")
                {
                    double sp;
                    if (double.TryParse(table.RecordField(rowL, fldSP), out sp))
                    {
                        symbid += cp + sp.ToString();
                    }
                }
            }

            string exg = table.RecordField(rowL, fldExg);
            if (!string.IsNullOrEmpty(exg))
            {
                symbid += '.' + exg;
            }

            qty = fldBQtys.SumQty(table, rowL) - fldSQtys.SumQty(table, rowL); // 2013/11/12: 只算未沖銷

            return true;
        }
    }

    /// <summary>
    /// One parser of each kind serves every result. Their column fields are overwritten on each
    /// table.
    /// </summary>
    TTwfInvParser TwfInvParser_ = new TTwfInvParser();
    TFrfInvParser FrfInvParser_ = new TFrfInvParser();
}

/// <summary>
/// !!! 注意需要修改!!! (1)不同環境, 的簽章範例. (2)自己作業系統的簽章版本及檔案版本
/// </summary>
public class DigSgnCreater : DefaultDigSgnCreater
{
    override public bool CreateSigner(string subjectName, string userid, AccRec accRec)
    {
        // Each '/'-separated piece of the subject name is passed to LoadCert. Content detaching is
        // switched off before loading.
        string[] certParts = subjectName.Split('/');
        Signer_.IsDetachContent = false;
        return Signer_.LoadCert(certParts);
    }

    override public string SignNewBrokerOrder(
        BrokerOrder border, BrokerSymbol outSymbol,
        OrderPType ptype, char poType, char tif, int shUnit)
    {
        // A preset signature, when present, is returned as is, and no signing takes place.
        string preSgn = GetPreDigsgn(); // 檢查若有設定 Preferences["PRE_DIGSGN"] 時傳回它原始內容.
        if (!string.IsNullOrEmpty(preSgn)) return preSgn;

        // Index symbols keep their own SymbolID. Every other kind goes through the full Taiwan
        // futures ID.
        string symbid = outSymbol.Kind1 == BrokerSymbolKind.Index ? 
            outSymbol.SymbolID : MarketLoader.GetTwFutSymbolIDFull(outSymbol);
        string priceStr;
        // Limit orders use the price, market orders use "M", and any other price type uses its
        // enum name followed by the price.
        switch (ptype)
        {
            case OrderPType.LimitPrice: priceStr = border.OrigPrice.ToString(); break;
            case OrderPType.MarketPrice:priceStr = "M"; break;
            default: priceStr = ptype.ToString() + border.OrigPrice.ToString(); break;
        }

        // For example, key "K", symbol "S", poType 'R', tif 0, side "B", limit 100 and quantity 2
        // give "K,S,R B$100x2". A tif of 0 becomes a space, so the side letter keeps the same
        // position.
        string pltxt = string.Format("{0},{1},{2}{3}{4}${5}x{6}", border.AccRec.AccKey,
            symbid, poType, tif == 0 ? ' ' : tif, border.StrOrigBS, priceStr, border.OrigQuantity);

        // 使簽章失效的方法: 如將 Signer_.SignAndEncrypt 改成 Signer_.Sign 即為無效簽章
        return Signer_.SignAndEncrypt(pltxt);
    }

    override public string SignChgBrokerOrder(
        BrokerOrder border, BrokerSymbol outSymbol, int qtyDel, int shUnit)
    {
        string preSgn = GetPreDigsgn(); // 檢查若有設定 Preferences["PRE_DIGSGN"] 時傳回它原始內容.
        if (!string.IsNullOrEmpty(preSgn)) return preSgn;

        // 底下是文件中的簽章參考格式
        string pltxt = string.Format("{0},{1},{2},{3},{4}",
            qtyDel == 0 ? "Del" : "Chg:" + qtyDel, border.BrokerSymbolKey, border.AccRec.AccKey,
            border.OrderNo, border.AmendOrderKey);

        // 使簽章失效的方法: 如將 Signer_.SignAndEncrypt 改成 Signer_.Sign 即為無效簽章
        return Signer_.SignAndEncrypt(pltxt);
    }

    override public string LastErr { get { return Signer_.LastErr; } }
    override public Signer Signer { get { return Signer_; } }
    /// <summary>
    /// Built with no certificate parts. Both signing methods use this instance, so they depend on
    /// CreateSigner having loaded a certificate into it.
    /// </summary>
    Signer Signer_ = new Signer(new string[0]);
}
