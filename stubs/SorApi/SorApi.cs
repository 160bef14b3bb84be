// Stand-in for the SOR (smart order routing) client SDK "SorApi" of the Taiwanese broker: the client that sends SOR requests
// and the result tables it gets back. A small simulated SOR server keeps the open positions of each account
// (domestic futures: ProductId/NowOTQtyB/NowOTQtyS; foreign futures: COMNO/COMYM/CALLPUT/STKPRC/EXG/BCOPTQTY/SCOPTQTY)
// and answers the inventory tasks QINV and QINVF from them.
using System;
using System.Collections.Generic;

namespace SorApi
{
    /// <summary>One field (column) of a SOR table.</summary>
    public class SorField
    {
        public SorField(uint index, string name) { Index = index; Name = name; }
        public uint Index { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>The fields of a SOR table.</summary>
    public class SorFields
    {
        readonly List<SorField> fields_ = new List<SorField>();
        public SorFields(params string[] names)
        {
            foreach (string n in names)
                fields_.Add(new SorField((uint)fields_.Count, n));
        }
        public int Count { get { return fields_.Count; } }
        public SorField NameField(string name) { return fields_.Find(f => f.Name == name); }
    }

    /// <summary>A table of a SOR task result: fields and records.</summary>
    public class SorTable
    {
        readonly List<string[]> records_ = new List<string[]>();
        public SorTable(SorFields fields) { Fields = fields; }
        public SorFields Fields { get; private set; }
        public uint RecordsCount { get { return (uint)records_.Count; } }
        public void AddRecord(params string[] values) { records_.Add(values); }
        public string RecordField(uint row, SorField field)
        {
            return field == null ? null : RecordIndexField(row, field.Index);
        }
        public string RecordIndexField(uint row, uint index)
        {
            if (row >= records_.Count) return null;
            string[] r = records_[(int)row];
            return index < r.Length ? r[index] : null;
        }
    }

    /// <summary>The result of an asynchronous SOR task: its work id and tables.</summary>
    public class SorTaskResult
    {
        readonly List<SorTable> tables_ = new List<SorTable>();
        public SorTaskResult(string workID) { WorkID = workID; }
        public string WorkID { get; private set; }
        public uint TablesCount { get { return (uint)tables_.Count; } }
        public SorTable IndexTable(uint index) { return tables_[(int)index]; }
        public void AddTable(SorTable t) { tables_.Add(t); }
    }

    /// <summary>The SOR client; requests go to the simulated SOR server below, results come back by TaskResult.</summary>
    public class SorClient
    {
        public const int SOR_REQ_SENDASYNC = 0x80;
        public delegate void TaskResultHandler(SorClient sender, SorTaskResult result);
        public event TaskResultHandler TaskResult;

        readonly SimSorServer server_;
        public SorClient(SimSorServer server) { server_ = server; }

        public void SendSorRequest(int reqKind, string text)
        {
            SorTaskResult r = server_.Execute(reqKind, text);
            if (r != null && TaskResult != null)
                TaskResult(this, r);
        }
    }

    /// <summary>The simulated SOR server: open positions per broker/account, inventory tasks.</summary>
    public class SimSorServer
    {
        class Pos { public string Symbol, Exg, CallPut, Strike; public int Buy, Sell; public bool Foreign; }
        readonly Dictionary<string, List<Pos>> positions_ = new Dictionary<string, List<Pos>>();

        static string Key(string bkno, string acc) { return bkno + "-" + acc; }

        /// <summary>Books a fill of qty (positive buy, negative sell) into an account's domestic position of productId.</summary>
        public void FillTwf(string bkno, string acc, string productId, int qty) { Fill(bkno, acc, productId, null, null, null, qty, false); }

        /// <summary>Books a fill into an account's foreign-futures position (symbol "COMNO.COMYM").</summary>
        public void FillFrf(string bkno, string acc, string comno, string comym, string exg, string callPut, string strike, int qty)
        {
            Fill(bkno, acc, comno + "." + comym, exg, callPut, strike, qty, true);
        }

        void Fill(string bkno, string acc, string sym, string exg, string cp, string sp, int qty, bool foreign)
        {
            List<Pos> l;
            if (!positions_.TryGetValue(Key(bkno, acc), out l))
                positions_.Add(Key(bkno, acc), l = new List<Pos>());
            Pos p = l.Find(x => x.Symbol == sym && x.Foreign == foreign && x.CallPut == cp && x.Strike == sp);
            if (p == null)
                l.Add(p = new Pos { Symbol = sym, Exg = exg, CallPut = cp, Strike = sp, Foreign = foreign });
            if (qty > 0) p.Buy += qty; else p.Sell -= qty;
        }

        public SorTaskResult Execute(int reqKind, string text)
        {
            // "-----<workid>\x1<task>\x1bkno=..\x1ivac=..[\x1subac=..]"
            string[] parts = text.Split('\x1');
            string workID = parts[0].StartsWith("-----") ? parts[0].Substring(5) : parts[0];
            var args = new Dictionary<string, string>();
            for (int i = 2; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq > 0) args[parts[i].Substring(0, eq)] = parts[i].Substring(eq + 1);
            }
            string task = parts.Length > 1 ? parts[1] : "";
            var result = new SorTaskResult(workID);
            string bkno, acc;
            if (!args.TryGetValue("bkno", out bkno) || !args.TryGetValue("ivac", out acc))
            {
                var err = new SorTable(new SorFields("ErrMsg"));
                err.AddRecord("missing bkno/ivac");
                result.AddTable(err);
                return result;
            }
            List<Pos> l;
            positions_.TryGetValue(Key(bkno, acc), out l);
            l = l ?? new List<Pos>();
            SorTable t;
            switch (task)
            {
                case "QINV":
                    t = new SorTable(new SorFields("ProductId", "NowOTQtyB", "NowOTQtyS"));
                    foreach (Pos p in l.FindAll(x => !x.Foreign))
                        t.AddRecord(p.Symbol, p.Buy.ToString(), p.Sell.ToString());
                    break;
                case "QINVF":
                    t = new SorTable(new SorFields("COMNO", "COMYM", "CALLPUT", "STKPRC", "EXG", "BCOPTQTY", "SCOPTQTY"));
                    foreach (Pos p in l.FindAll(x => x.Foreign))
                    {
                        string[] s = p.Symbol.Split('.');
                        t.AddRecord(s[0], s[1], p.CallPut ?? "", p.Strike ?? "", p.Exg ?? "", p.Buy.ToString(), p.Sell.ToString());
                    }
                    break;
                default:
                    t = new SorTable(new SorFields("ErrMsg"));
                    t.AddRecord("unknown task " + task);
                    break;
            }
            result.AddTable(t);
            return result;
        }
    }
}
