// Stand-in for SvcGuide, the Taiwanese quote SDK: the connection guide (pipe to the local quote process, logon of one
// session per exchange, connection states and log), its symbol centre (exchanges and their symbols), the connection
// parameters saved per brokerage, subscriptions to quotations and history requests. Answers come from the simulated
// market in SimMarket.cs.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MdcCSApi;

namespace SvcGuide
{
    /// <summary>The brokerage (product) a guide and its saved settings belong to.</summary>
    public enum EnBrokerage
    {
        BrokNull = 0,
        BrokCathay,
        BrokYuanta,
        BrokWorld,
        BrokTeletron,
        BrokUTRUST,
        Datafeed,
        KGIDemo,
        President,
        fenvivia2,
    }

    /// <summary>The field of a quote a symbol stands for: 0 a plain commodity (its trades), 1..10 the book prices, the
    /// rest the fields of the broker's virtual commodities.</summary>
    public enum DataField
    {
        TradePrice = 0,
        MDC_UNKNOWN = TradePrice,
        BidPrice1 = 1, AskPrice1, BidPrice2, AskPrice2, BidPrice3, AskPrice3, BidPrice4, AskPrice4, BidPrice5, AskPrice5,
        BidCount = 12,
        AskCount = 13,
        InnVolume = 14,
        OutVolume = 15,
        DepthBid = 16,
        DepthAsk = 17,
        BidCount2 = 18,
        AskCount2 = 19,
        TradeVolume = 20,
        AVERAGE = 21, CHANGE, CHANGE_RATE, HIGH, LAST, LOW, OPEN, VOLUME, OHLC,
        BEST_BID1 = 31, BEST_BID2, BEST_BID3, BEST_BID4, BEST_BID5,
        BEST_ASK1 = 41, BEST_ASK2, BEST_ASK3, BEST_ASK4, BEST_ASK5,
    }

    /// <summary>Server ids of the brokerages' quote servers.</summary>
    public static class APILib
    {
        static readonly EnBrokerage[] Inter = { EnBrokerage.BrokNull, EnBrokerage.BrokYuanta, EnBrokerage.BrokWorld, EnBrokerage.BrokUTRUST };

        public static string ToSerID(EnBrokerage brok) { return brok == EnBrokerage.BrokNull ? "" : ((int)brok).ToString(); }
        public static string ToInterSerID(EnBrokerage brok) { return Array.IndexOf(Inter, brok) > 0 ? "I" + (int)brok : ""; }
        public static string ToInterSerID(int index) { return index > 0 && index < Inter.Length ? ToInterSerID(Inter[index]) : ""; }
        public static string ToAfterSerID(string id) { return id ?? ""; }

        public static EnBrokerage ToInterBrokerage(string serID)
        {
            int n;
            if (string.IsNullOrEmpty(serID) || serID[0] != 'I' || !int.TryParse(serID.Substring(1), out n))
                return EnBrokerage.BrokNull;
            return (EnBrokerage)n;
        }
    }

    /// <summary>Connection settings of a brokerage's quote connection, saved under HKCU\Software\SvcGuide\&lt;brokerage&gt;.</summary>
    [Serializable]
    public class ConnectionParams
    {
        public string Account = "";
        public string Pws = "";
        public short Refresh;
        public bool IsTWMinute = true;
        public bool FindLimit = true;
        public string ArkIP = "";
        public string ArkAddress_Inter = "";
        public string AfterIP = "";
        public bool TWConnect = true;
        public bool INTERConnect;
        public bool TWAfterConnect;
        public string SerID = "";
        public string SerID_Inter = "";
        public string SerID_After = "";
        public string AcNo = "";
        public string BranchID = "";
        public string SubAcNo = "";
        public string StrategyName = "";

        public ConnectionParams() { }

        public ConnectionParams(string account, string pws, short refresh, bool isTWMinute, bool findLimit, string arkIP, string arkInter,
            string afterIP, bool twConnect, bool interConnect, bool twAfterConnect, string serID, string serIDInter, string serIDAfter)
        {
            Account = account; Pws = pws; Refresh = refresh; IsTWMinute = isTWMinute; FindLimit = findLimit;
            ArkIP = arkIP; ArkAddress_Inter = arkInter; AfterIP = afterIP;
            TWConnect = twConnect; INTERConnect = interConnect; TWAfterConnect = twAfterConnect;
            SerID = serID; SerID_Inter = serIDInter; SerID_After = serIDAfter;
        }

        static string Key(EnBrokerage brok) { return @"Software\SvcGuide\" + brok; }

        /// <summary>The default settings of a brokerage: the local quote process, realtime (no refresh period).</summary>
        public void Preset(EnBrokerage brok)
        {
            Refresh = 0; IsTWMinute = true; FindLimit = true; TWConnect = true; INTERConnect = false; TWAfterConnect = false;
            ArkIP = "127.0.0.1:21490"; AfterIP = ""; SerID = APILib.ToSerID(brok);
            ArkAddress_Inter = LoadInterAddress(brok, APILib.ToInterBrokerage(SerID_Inter), false);
        }

        public static ConnectionParams LoadFromStorage(EnBrokerage brok)
        {
            var p = new ConnectionParams();
            p.Preset(brok);
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key(brok)))
            {
                if (key == null)
                    return p;
                foreach (var f in typeof(ConnectionParams).GetFields())
                {
                    object v = key.GetValue(f.Name);
                    if (v != null)
                        f.SetValue(p, Convert.ChangeType(v, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return p;
        }

        public static void SaveToStorage(ConnectionParams p, EnBrokerage brok)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key(brok)))
                foreach (var f in typeof(ConnectionParams).GetFields())
                    key.SetValue(f.Name, Convert.ToString(f.GetValue(p), System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>The quote addresses of a foreign-futures brokerage (the local quote process when one is chosen).</summary>
        public static string LoadInterAddress(EnBrokerage brok, EnBrokerage inter, bool preset)
        {
            return inter == EnBrokerage.BrokNull ? "" : "127.0.0.1:21491";
        }

        public string ToInfoString()
        {
            return string.Format("Account={0} Refresh={1} TWMinute={2} FindLimit={3} ArkIP={4} Inter={5} After={6}",
                Account, Refresh, IsTWMinute, FindLimit, ArkIP, ArkAddress_Inter, AfterIP);
        }
    }

    /// <summary>One logon session (one per exchange).</summary>
    public class ConnectSession
    {
        public ConnectSession(int id, string name) { ID = id; Name = name; }
        public int ID { get; private set; }
        public string Name { get; private set; }
        public bool Ready { get; internal set; }
    }

    /// <summary>A symbol as the platform names it (Mc*) and as the quote service names it (Mdc*).</summary>
    public class MiddSymbol
    {
        public MiddSymbol(string mcExch, string mcName, string mcDesc, string mcRoot, int week, string mdcExch, string mdcName,
            DataField mdcField, int mcCate, Condition condition, string currency, double strike, string optType)
        {
            McExch = mcExch; McName = mcName; McDesc = mcDesc; McRoot = mcRoot; Week = week; MdcExch = mdcExch; MdcName = mdcName;
            MdcField = mdcField; McCate = mcCate; MdcCondition = condition; Currency = currency; MdcStrikPrice = strike; McOptType = optType;
        }

        public string McExch, McName, McDesc, McRoot, McOptType, Currency;
        public int McCate, Week, MdcExpire;
        public string MdcExch, MdcName;
        public DataField MdcField;
        public Condition MdcCondition;
        public double MdcStrikPrice;
        public object Tag;

        public string MdcNameForHistory { get { return MdcName; } }

        public override string ToString() { return string.Format("{0}.{1}({2}.{3})", McExch, McName, MdcExch, MdcName); }
    }

    public class PriceScale
    {
        public double MinMovement = 1;
        public int Numerator = 1;
        public int Denominator = 1;
    }

    /// <summary>Contract details of a symbol's root.</summary>
    public class CommodityRoot
    {
        public List<PriceScale> PriceScales = new List<PriceScale>();
        public double ContractMultiplier;
        public string Currency;
    }

    /// <summary>An exchange of the symbol centre with its symbols by platform name.</summary>
    public class MCExchange
    {
        public MCExchange(string code) { ExchCode = code; Symbols = new Dictionary<string, MiddSymbol>(); }
        public string ExchCode { get; private set; }
        public Dictionary<string, MiddSymbol> Symbols { get; private set; }
        public int StartForwardBuffer;
        public int EndBackwardBuffer;

        /// <summary>(Re)loads the exchange's symbols from the quote service's symbol list.</summary>
        public void LoadSymbolFile(EnBrokerage brok)
        {
            lock (SimMarket.Instruments)
                foreach (var i in SimMarket.Instruments.Values)
                    if (i.Symbol.McExch == ExchCode)
                        Symbols[i.Symbol.McName] = i.Symbol;
        }

        /// <summary>The quote-service name of a platform name, or null.</summary>
        public string McName2Mdc(string name, out string mcName, out DataField field)
        {
            MiddSymbol s;
            Symbols.TryGetValue(name, out s);
            mcName = s == null ? null : s.McName;
            field = s == null ? DataField.MDC_UNKNOWN : s.MdcField;
            return s == null ? null : s.MdcName;
        }
    }

    public class SymbolCenter
    {
        public Dictionary<string, MCExchange> McExchanges = new Dictionary<string, MCExchange>();
    }

    /// <summary>A fixed-size queue: when full, the oldest entry is dropped.</summary>
    public class CycleQueue
    {
        readonly Queue<object> queue_ = new Queue<object>();
        readonly int capacity_;

        public CycleQueue(int capacity) { capacity_ = capacity; }

        public int Count { get { lock (queue_) return queue_.Count; } }

        public void Enqueue(object o)
        {
            lock (queue_)
            {
                if (queue_.Count >= capacity_)
                    queue_.Dequeue();
                queue_.Enqueue(o);
            }
        }

        public object Dequeue() { lock (queue_) return queue_.Count == 0 ? null : queue_.Dequeue(); }
    }

    /// <summary>The last quotation of a subscribed commodity.</summary>
    public class CommodityItem
    {
        public bool ExistLast;
        public Mdcs_Quotation LastQuotation;
    }

    /// <summary>A subscription to one commodity's quotations.</summary>
    public class SubscribeProxy : IDisposable
    {
        public delegate void ChangeEvent(object sender, Mdcs_Quotation Quotation, QuotationState State);
        public event ChangeEvent Change;

        internal SubscribeProxy(ConnectGuide guide, SimInstrument inst, MiddSymbol symbol, QuotationType type)
        {
            Guide = guide; Instrument = inst; Symbol = symbol; TypeFlag = type;
            CommodityItem = new CommodityItem();
        }

        internal SimInstrument Instrument;
        public ConnectGuide Guide { get; private set; }
        public MiddSymbol Symbol { get; private set; }
        public QuotationType TypeFlag { get; private set; }
        public CommodityItem CommodityItem { get; private set; }
        public bool IsDisposed { get; private set; }

        internal void Fire(Mdcs_Quotation q, QuotationState state)
        {
            if (IsDisposed) return;
            CommodityItem.LastQuotation = q;
            CommodityItem.ExistLast = true;
            var h = Change;
            if (h != null) h(this, q, state);
            Guide.RaiseQuotationChange(q, state);
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            SimMarket.Unsubscribe(this);
        }
    }

    /// <summary>A history request; the answer comes once, on a worker thread.</summary>
    public class RequestProxy : IDisposable
    {
        public delegate void ResponseEvent(object sender, RequestArgument Argument, HistoryResponse Response);
        public delegate void ErrorEvent(object sender, RequestArgument Argument, int error_code, string error_message);
        public event ResponseEvent Response;
        public event ErrorEvent Error;

        internal RequestProxy(RequestArgument arg) { Argument = arg; }
        public RequestArgument Argument { get; private set; }
        public bool IsDisposed { get; private set; }

        internal void Answer(HistoryResponse resp, int code, string message)
        {
            if (IsDisposed) return;
            if (resp != null) { var h = Response; if (h != null) h(this, Argument, resp); }
            else { var e = Error; if (e != null) e(this, Argument, code, message); }
        }

        public void Dispose() { IsDisposed = true; }
    }

    /// <summary>The guide's message box per session (shown while the symbol list reloads); here it only logs.</summary>
    public class SessionMsgBox
    {
        readonly ConnectGuide guide_;
        internal SessionMsgBox(ConnectGuide guide) { guide_ = guide; }
        public void Show(ConnectSession ses, string text, MessageBoxButtons buttons) { guide_.Log("[MsgBox] " + (ses == null ? "" : ses.Name + ": ") + text); }
        public void Close(ConnectSession ses) { }
    }

    /// <summary>The connection guide: pipe to the quote process, logon per exchange session, symbols, subscriptions, requests.</summary>
    public abstract class ConnectGuide
    {
        public delegate void OnLogEvent(string log);
        public event OnLogEvent OnLog;

        public enum EPriceScaleGroup { None = 0, R1 = 1, R2, R3, R4, R5, R6, R7 }

        readonly List<ConnectSession> sessions_ = new List<ConnectSession>();
        protected SessionMsgBox m_MsgBox;
        protected int pipeAcceptID;
        protected int pipeDisconID;
        static int pipeIds_;

        protected ConnectGuide(EnBrokerage brok, string name, string version)
        {
            Brokerage = brok;
            Name = name;
            Version = version;
            m_MsgBox = new SessionMsgBox(this);
            Params = ConnectionParams.LoadFromStorage(brok);
            SymbolCenter = new SymbolCenter();
            ReloadSymbols();
        }

        public EnBrokerage Brokerage { get; private set; }
        public string Name { get; private set; }
        public string Version { get; private set; }
        public ConnectionParams Params { get; set; }
        public SymbolCenter SymbolCenter { get; private set; }
        public bool ReloadCommoditys_;
        public bool IsStarted { get; private set; }

        internal void Log(string s) { var h = OnLog; if (h != null) h(s); }

        /// <summary>Reads the symbol list of every exchange again.</summary>
        public void ReloadSymbols()
        {
            lock (this)
            {
                foreach (var i in SimMarket.Instruments.Values)
                {
                    MCExchange ex;
                    if (!SymbolCenter.McExchanges.TryGetValue(i.Symbol.McExch, out ex))
                        SymbolCenter.McExchanges.Add(i.Symbol.McExch, ex = new MCExchange(i.Symbol.McExch));
                    ex.LoadSymbolFile(Brokerage);
                }
            }
            ReloadCommoditys_ = false;
        }

        /// <summary>Connects the pipe to the quote process and, if connect, logs every exchange session on.</summary>
        public void Start(bool connect, bool waitThread)
        {
            Log(string.Format("Start {0} {1} ({2})", Name, Version, Brokerage));
            IsStarted = true;
            string pipe = "SvcGuide." + Brokerage;
            Safe(() => onBeginPipeConnect(pipe));
            pipeAcceptID = Interlocked.Increment(ref pipeIds_);
            Safe(() => onPipeConnectOK());
            if (connect)
                DoLogin(Params.Account);
        }

        /// <summary>Logs the sessions on (one per exchange of the symbol centre).</summary>
        public void DoLogin(string id)
        {
            lock (sessions_)
            {
                sessions_.Clear();
                int n = 0;
                foreach (var ex in SymbolCenter.McExchanges.Keys)
                    sessions_.Add(new ConnectSession(++n, ex));
            }
            // the quote process recovers its data before the sessions log on: the logon is the guide's last state
            Safe(() => onConnectionState(null, ConnectionState.DataReadyRecover, "data ready"));
            Safe(() => onConnectionState(null, ConnectionState.RecoverComplete, "recover complete"));
            foreach (var s in sessions_.ToArray())
            {
                Safe(() => onBeginLogon(s));
                Safe(() => onConnectionState(s, ConnectionState.Connecting, "connecting " + s.Name));
                s.Ready = true;
                Safe(() => onConnectionState(s, ConnectionState.Connected, "connected " + s.Name));
                Safe(() => onLogonOK(s));
            }
        }

        /// <summary>Runs a callback of the guide's user; an exception there is logged, as the SDK's dispatcher does.</summary>
        void Safe(Action callback)
        {
            try { callback(); }
            catch (Exception ex) { Log("callback failed: " + ex.Message); }
        }

        public void Stop()
        {
            Log("Stop " + Name);
            IsStarted = false;
            lock (sessions_)
            {
                foreach (var s in sessions_) s.Ready = false;
                sessions_.Clear();
            }
            pipeDisconID = pipeAcceptID;
            Safe(() => onPipeDisconnect());
        }

        public bool SessionReady(string exchange)
        {
            lock (sessions_)
                return sessions_.Exists(s => s.Ready && s.Name == exchange);
        }

        public bool SessionReadyAnyOne { get { lock (sessions_) return sessions_.Exists(s => s.Ready); } }

        public MiddSymbol GetSymbolItem(string mcName) { return GetSymbolItem(null, mcName); }

        public MiddSymbol GetSymbolItem(string exchange, string mcName)
        {
            foreach (var ex in SymbolCenter.McExchanges.Values)
            {
                MiddSymbol s;
                if ((exchange == null || ex.ExchCode == exchange) && ex.Symbols.TryGetValue(mcName ?? "", out s))
                    return s;
            }
            return null;
        }

        public CommodityRoot GetSymboolRoot(MiddSymbol symb)
        {
            var inst = SimMarket.Find(symb.MdcExch, symb.MdcName);
            var root = new CommodityRoot { Currency = symb.Currency ?? "TWD", ContractMultiplier = symb.McRoot == "MXF" ? 50 : symb.McRoot == "TXF" ? 200 : 1 };
            double tick = inst == null ? 1 : inst.Tick;
            root.PriceScales.Add(tick >= 1 ? new PriceScale { MinMovement = tick, Numerator = 1, Denominator = 1 } : new PriceScale { MinMovement = tick * 100, Numerator = 1, Denominator = 100 });
            return root;
        }

        /// <summary>The month code a continuous code (ROOT1 near, ROOT2 next month) stands for today, or null.</summary>
        public string ContiuousCodeGet(string exchange, string mcName, bool history)
        {
            var s = GetSymbolItem(exchange, mcName);
            return s == null ? null : s.McName;
        }

        public EPriceScaleGroup GetPriceScaleGroup(string symbol)
        {
            var inst = SimMarket.Find(null, symbol);
            if (inst == null) return EPriceScaleGroup.None;
            double p = inst.Quotation.Deal.LastPrice;
            return p < 10 ? EPriceScaleGroup.R1 : p < 50 ? EPriceScaleGroup.R2 : p < 100 ? EPriceScaleGroup.R3 : p < 500 ? EPriceScaleGroup.R4 : p < 1000 ? EPriceScaleGroup.R5 : EPriceScaleGroup.R6;
        }

        public virtual SubscribeProxy Subscribe(string McExch, string McName, QuotationType TypeFlag, SubscribeProxy.ChangeEvent eventChange)
        {
            var symb = GetSymbolItem(McExch, McName) ?? GetSymbolItem(McName);
            return symb == null ? null : Subscribe(symb, TypeFlag, eventChange);
        }

        /// <summary>Subscribes a commodity: the first event (QS_INITIAL) carries the snapshot, then every trade.</summary>
        public SubscribeProxy Subscribe(MiddSymbol symb, QuotationType TypeFlag, SubscribeProxy.ChangeEvent eventChange)
        {
            var inst = SimMarket.Find(symb.MdcExch, symb.MdcName);
            if (inst == null)
            {
                Log("Subscribe: unknown commodity " + symb);
                return null;
            }
            var proxy = new SubscribeProxy(this, inst, symb, TypeFlag);
            if (eventChange != null) proxy.Change += eventChange;
            Mdcs_Quotation snapshot;
            lock (inst) snapshot = inst.Quotation;
            proxy.CommodityItem.LastQuotation = snapshot;
            proxy.CommodityItem.ExistLast = true;
            ThreadPool.QueueUserWorkItem(_ => proxy.Fire(snapshot, QuotationState.QS_INITIAL | QuotationState.eMdQsBasic));
            SimMarket.Subscribe(proxy);
            return proxy;
        }

        public void UnSubscribe(SubscribeProxy proxy)
        {
            if (proxy != null) proxy.Dispose();
        }

        /// <summary>Requests history of a commodity; the answer (or an error for an unknown one) comes on a worker thread.</summary>
        public RequestProxy Request(string MdcExch, string MdcName, DataType type, DockMode dock, bool reverse, DateTime start, DateTime end,
            int count, Condition condition, RequestProxy.ResponseEvent response, RequestProxy.ErrorEvent error)
        {
            var arg = new RequestArgument { Exchange = MdcExch, Commodity = MdcName, DataType = type, DockMode = dock, Start = start, End = end, Condition = condition };
            var proxy = new RequestProxy(arg);
            if (response != null) proxy.Response += response;
            if (error != null) proxy.Error += error;
            var inst = SimMarket.Find(MdcExch, MdcName);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(50);
                if (inst == null)
                {
                    proxy.Answer(null, 404, "unknown commodity " + MdcExch + "." + MdcName);
                    return;
                }
                var resp = SimMarket.History(inst, arg);
                proxy.Answer(resp, 0, null);
                onHistoryResponse(arg, resp);
            });
            return proxy;
        }

        internal void RaiseQuotationChange(Mdcs_Quotation q, QuotationState state) { onQuotationChange(q, state); }

        protected virtual void onBeginLogon(ConnectSession ses) { }
        protected virtual void onLogonOK(ConnectSession ses) { }
        protected virtual void onLogonFail(string message, ConnectSession ses) { }
        protected virtual void onBeginPipeConnect(string pipeName) { }
        protected virtual void onPipeDisconnect(string pipeName) { }
        protected virtual void onPipeConnectOK() { }
        protected virtual void onPipeConnectFail(string message) { }
        protected virtual void onPipeDisconnect() { }
        protected virtual void onConnectionState(ConnectSession session, ConnectionState state, string description) { }
        protected virtual void onQuotationChange(Mdcs_Quotation Quotation, QuotationState State) { }
        protected virtual void onHistoryResponse(RequestArgument Argument, HistoryResponse Response) { }
        protected virtual void onConnectionFail(ConnectionState state, string description, ConnectSession sess) { }
    }
}
