/*
 * Coordinates one market-data connection shared by several plug-in clients: a reference count kept
 * by Advise and Unadvise starts the connection guide for the first client and schedules a delayed
 * shutdown when the count reaches zero. While the connection runs, two background loops call
 * repair and refresh on every registered transaction, each call on its own short-lived thread. The
 * class also serves as a get-or-create registry for datafeeds, views, symbols, exchanges, session
 * strings and time-zone strings. It answers symbol searches against the guide's exchange and
 * symbol tables, caching a built SymbolInfo on each matched symbol. The nested guide subclass logs
 * connection and pipe events and, while a symbol reload is in progress, shows status message boxes
 * for each session.
 */
using System;
using System.Collections.Generic;
using MdcCSApi;
using System.Windows.Forms;
using SvcGuide;
using System.Threading;
using IxteTo.DataFeeds;
using IxteTo;

namespace DataFeed
{
    /// <summary>
    /// Holds the connection guide, the registries and the worker threads for all clients. Start,
    /// Stop, Advise and Unadvise change the shared thread fields without a lock, so they are
    /// expected to be called from one controlling thread.
    /// </summary>
    public class DatafeedCenter
    {
        // Centeral
        internal MyGuide Guide;
        /// <summary>
        /// Runs the delayed shutdown that Stop schedules. While it is alive, a Start or another
        /// Stop can still cancel it, as long as the teardown has not begun.
        /// </summary>
        Thread thDelayStop;
        /// <summary>
        /// Held by the delayed-stop thread for the whole teardown. Start and Stop try it with a
        /// zero timeout: if they get it, the teardown has not begun and can be cancelled; if they
        /// don't, the teardown is already running.
        /// </summary>
        Mutex mtxDelayStop = new Mutex(false);
        public DatafeedCenter()
        {
            Datafeeds = new Dictionary<int, Datafeed>();
            Views = new Dictionary<int, View>();
            Symbols = new Dictionary<int, Symbol>();
            Key_Symbols_ = new Dictionary<SymbolKey, Symbol>();
            Exchanges = new Dictionary<int, Exchange>();
            Sessions_ = new Dictionary<string, Sessions>();
            TimeZoneInformations_ = new Dictionary<string, TimeZoneInformation>();
            Transactions_ = new Dictionary<int, TransactionBase>();

            // Reads the executing assembly's file version and passes it to the guide together with
            // the datafeed name.
            string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
            Guide = new MyGuide(this, "Contoso Brokerage64",version);
            // Routes the guide's own log messages into the shared log under the PublicWork flag.
            Guide.OnLog += new ConnectGuide.OnLogEvent(Guide_OnLog);
        }

        void Guide_OnLog(string log)
        {
            Log.Write(LogFlag.PublicWork, log);
        }

        public int PlugInRefCount { get; private set; }

        /// <summary>
        /// Registers one more client. Only the first client starts the connection; a later one only
        /// triggers a symbol reload, and only when a reload has been requested.
        /// </summary>
        public void Advise(bool waitThread = true)
        {
            PlugInRefCount++;
            if (Log.IsLog(LogFlag.PublicWork))
            {
                Log.Write(LogFlag.PublicWork, string.Format("[DatafeedCenter] Advise RefCount={0}", PlugInRefCount));
            }
            // The check uses <= and then forces the count to 1, so a count pushed below zero by
            // extra Unadvise calls still restarts cleanly. Example: a count of -1 becomes 0 after
            // the increment, is set to 1, and Start runs.
            if (PlugInRefCount <= 1)
            {
                PlugInRefCount = 1;
                Start(true,true);
            }
            else if (Guide.ReloadCommoditys_)
            {
                // Reached only when the connection is already up for other clients: the running
                // guide reloads its symbol list instead of being started again.
                Guide.ReloadSymbols();
            }
        }

        /// <summary>
        /// Drops one client and returns the remaining count. Stop is scheduled only when the count
        /// reaches exactly zero; a further call that takes the count negative does not stop the
        /// connection again.
        /// </summary>
        public int Unadvise()
        {
            PlugInRefCount--;
            if (Log.IsLog(LogFlag.PublicWork))
            {
                Log.Write(LogFlag.PublicWork, string.Format("[DatafeedCenter] Unadvise RefCount={0}", PlugInRefCount));
            }
            if (PlugInRefCount == 0)
            {
                Stop();
            }
            return PlugInRefCount;
        }

        /// <summary>
        /// Starts the guide and the worker threads. If a delayed stop is still pending, it is
        /// cancelled instead, and the running session is kept.
        /// </summary>
        public void Start(bool connect, bool waitThread = true)
        {
            if (thDelayStop != null && thDelayStop.IsAlive)
            {
                // Getting the mutex at once means the delayed-stop thread is still sleeping or
                // waiting, so interrupting it cancels the shutdown. The session and its threads
                // are still up, so the method returns without starting them again.
                if (mtxDelayStop.WaitOne(0))
                {
                    thDelayStop.Interrupt();
                    mtxDelayStop.ReleaseMutex();
                    return;
                }
                else
                    thDelayStop.Join();
            }

            if (Log.IsLog(LogFlag.PublicWork))
            {
                Log.Write(LogFlag.PublicWork, "[Session] Start");
            }
            Guide.Start(connect, waitThread);

            // The refresh loop runs only when a positive refresh interval is configured and no
            // symbol reload is in progress.
            if (Guide.Params.Refresh > 0 &&
                !Guide.ReloadCommoditys_)
            {
                thRefresh = new Thread(new ParameterizedThreadStart(Refresh_Thread_Callback));
                thRefresh.Start();
            }

            // The repair loop starts on every Start, whatever the settings are.
            thRepair = new Thread(new ParameterizedThreadStart(Repair_Thread_Callback));
            thRepair.Start();

            
        }

        /// <summary>
        /// Schedules a shutdown three seconds ahead instead of stopping at once, so that a quick
        /// Unadvise followed by Advise can keep the connection open.
        /// </summary>
        public void Stop()
        {
            if (thDelayStop != null && thDelayStop.IsAlive)
            {
                // A pending delayed stop that has not begun its teardown is cancelled here, and a
                // new one is scheduled below, which restarts the three-second countdown.
                if (mtxDelayStop.WaitOne(0))
                {
                    thDelayStop.Interrupt();
                    mtxDelayStop.ReleaseMutex();
                }
                else
                    return;
            }

            thDelayStop = new Thread(new ThreadStart(
            () =>
            {
                try
                {
                    if (Log.IsLog(LogFlag.PublicWork))
                    {
                        Log.Write(LogFlag.PublicWork, "[Session] Close after 3 seconds");
                    }
                    // The wait window in which Start or Stop may still interrupt this thread. The
                    // ThreadInterruptedException lands in the catch below and the close is
                    // cancelled.
                    Thread.Sleep(3000);
                    // Taking the mutex marks the point after which the shutdown can no longer be
                    // cancelled. A caller that holds the mutex at this moment can still interrupt
                    // the wait here.
                    mtxDelayStop.WaitOne();

                    if (Log.IsLog(LogFlag.PublicWork))
                    {
                        Log.Write(LogFlag.PublicWork, "[Session] Closing...");
                    }

                    // The guide is stopped first, and after it the refresh and repair loops are
                    // aborted and joined. The thread fields are cleared so a later Start creates
                    // new threads.
                    Guide.Stop();

                    if (thRefresh != null && thRefresh.IsAlive)
                    {
                        thRefresh.Abort();
                        thRefresh.Join();
                        thRefresh = null;
                    }

                    if (thRepair != null && thRepair.IsAlive)
                    {
                        thRepair.Abort();
                        thRepair.Join();
                        thRepair = null;
                    }
                    // Releasing the mutex lets a Start that is waiting in Join or Stop continue.
                    mtxDelayStop.ReleaseMutex();
                    if (Log.IsLog(LogFlag.PublicWork))
                    {
                        Log.Write(LogFlag.PublicWork, "[Session] Closed");
                    }
                }
                catch (Exception)
                {
                    if (Log.IsLog(LogFlag.PublicWork))
                    {
                        Log.Write(LogFlag.PublicWork, "[Session] Cancel to close");
                    }
                }
            }));
            thDelayStop.Start();
        }

        /// <summary>
        /// Marks the symbol list for reload, then goes through Advise. This adds one to the client
        /// count, and either starts the connection in reload mode or asks the running guide to
        /// reload.
        /// </summary>
        public void ReloadSymbols()
        {
            Guide.ReloadCommoditys_ = true;
            Advise(true);
        }

        /// <summary>
        /// Builds the SymbolInfo for one guide symbol. The contract details come from the symbol's
        /// commodity root when it can be found; otherwise the defaults set below are kept.
        /// </summary>
        internal SymbolInfo CreateSymbolInfo(MiddSymbol msymb)
        {
            PriceScaleCodes price_scale = PriceScaleCodes.BASECODE_E;
            double point = 0;
            double min_movement = 0;
            string currency = "";

            // The expiry is held as an integer year*10000 + month*100 + day and is split by
            // division and remainder. A value that is zero or negative leaves the current time,
            // and a value that does not form a valid date throws, is logged, and also leaves the
            // current time.
            DateTime expiration = DateTime.Now;
            if (msymb.MdcExpire > 0)
            {
                try { expiration = new DateTime(msymb.MdcExpire / 10000, msymb.MdcExpire / 100 % 100, msymb.MdcExpire % 100); }
                catch(System.Exception e)
                {
                    Log.Write(e, "CreateSymbolInfo");
                }
            }

            // A failed root lookup is logged and handled like a missing root, so symbol creation
            // never fails because of it.
            CommodityRoot symbRoot = null;
            try
            {
                symbRoot = Guide.GetSymboolRoot(msymb);
            }
            catch (System.Exception e)
            {

                Log.Write(e, "GetSymboolRoot(" + msymb.ToString() + ")");
            }
            if (symbRoot != null)
            {
                // Only the first price scale entry is used. The tick size is MinMovement times
                // Numerator, for example 5 × 1 = 5, and the denominator picks the price-scale
                // code.
                min_movement = symbRoot.PriceScales[0].MinMovement * symbRoot.PriceScales[0].Numerator;
                point = symbRoot.ContractMultiplier;
                currency = symbRoot.Currency;
                price_scale = ParseUtils.DenominatorToPriceScaleCode(symbRoot.PriceScales[0].Denominator);
            }

            // The four option categories use the overload that also carries the strike price and
            // the option type. Every other category uses the shorter overload.
            if ((msymb.McCate == (int)SymbolCategory.CurrencyOption) || (msymb.McCate == (int)SymbolCategory.FutureOption) || (msymb.McCate == (int)SymbolCategory.IndexOption) || (msymb.McCate == (int)SymbolCategory.StockOption))
            {
                return SymbolInfoPack.CreateSymbolInfo(msymb.McName, (SymbolCategory)msymb.McCate, msymb.McRoot, msymb.McDesc,
                                                       msymb.McExch, expiration, msymb.MdcStrikPrice, msymb.McOptType,
                                                       currency, price_scale, point, min_movement);
            }

            return SymbolInfoPack.CreateSymbolInfo(msymb.McName, (SymbolCategory)msymb.McCate, msymb.McRoot, msymb.McDesc,
                                                  msymb.McExch, expiration, currency, price_scale, point, min_movement);
        }

        /// <summary>
        /// Fixed table of contract details keyed by root code. Currency and minimum movement get
        /// their common values first, so each case sets only the fields that differ.
        /// </summary>
        private void GetContractDetail(string _root, out string _currency,
                                    out PriceScaleCodes _price_scale, out double _point_value,out double _min_movement)
        {
            _currency = "TWD";
            _min_movement = 1;
            switch (_root)
            {
                case "TXF":
                    _price_scale = PriceScaleCodes.BASECODE_E;
                    _point_value = 200;
                    return;
                case "EXF":
                    _price_scale = PriceScaleCodes.BASECODE_M;
                    _point_value = 4000;
                    _min_movement = 5;
                    return;
                case "FXF":
                    _price_scale = PriceScaleCodes.BASECODE_I;
                    _point_value = 1000;
                    _min_movement = 2;
                    return;
                case "MXF":
                case "MX1":
                case "MX2":
                case "MX4":
                case "MX5":
                    _price_scale = PriceScaleCodes.BASECODE_E;
                    _point_value = 50;
                    return;
                case "RHF":
                    _price_scale = PriceScaleCodes.BASECODE_O;
                    _point_value = 100000;
                    _currency = "CNY";
                    return;
                case "RTF":
                    _price_scale = PriceScaleCodes.BASECODE_O;
                    _point_value = 20000;
                    _currency = "CNY";
                    return;
                case "TJF":
                    _price_scale = PriceScaleCodes.BASECODE_M;
                    _point_value = 200;
                    _min_movement = 25;
                    return;
                case "I5F":
                    _price_scale = PriceScaleCodes.BASECODE_M;
                    _point_value = 50;
                    return;
                case "XEF":
                    _price_scale = PriceScaleCodes.BASECODE_O;
                    _point_value = 2;
                    _currency = "USD";
                    return;
                case "XJF":
                    _price_scale = PriceScaleCodes.BASECODE_M;
                    _point_value = 200;
                    _currency = "JPY";
                    return;
                case "TXO":
                case "TX1":
                case "TX2":
                case "TX3":
                case "TX4":
                case "TX5":
                    _price_scale = PriceScaleCodes.BASECODE_I;
                    _point_value = 50;
                    return;
                case "TEO":
                    _price_scale = PriceScaleCodes.BASECODE_N;
                    _point_value = 1000;
                    _min_movement = 5;
                    return;
                case "TFO":
                    _price_scale = PriceScaleCodes.BASECODE_M;
                    _point_value = 250;
                    _min_movement = 2;
                    return;
                case "XIO":
                    _price_scale = PriceScaleCodes.BASECODE_I;
                    _point_value = 25;
                    _min_movement = 2;
                    return;
                case "GTO":
                    _price_scale = PriceScaleCodes.BASECODE_N;
                    _point_value = 1000;
                    _min_movement = 5;
                    return;
                case "TGO":
                    _price_scale = PriceScaleCodes.BASECODE_I;
                    _point_value = 50;
                    _min_movement = 5;
                    return;
                case "MSO":
                    _currency = "USD";
                    _price_scale = PriceScaleCodes.BASECODE_N;
                    _point_value = 20;
                    _min_movement = 5;
                    return;
                case "CAO":
                case "CBO":
                case "CCO":
                case "CDO":
                case "CEO":
                case "CFO":
                case "CGO":
                case "CHO":
                case "CJO":
                case "CKO":
                case "CLO":
                case "CMO":
                case "CNA":
                case "CNO":
                case "CQO":
                case "CRO":
                case "CSO":
                case "CTO":
                case "CVO":
                case "CXO":
                case "CZO":
                case "DAO":
                case "DBO":
                case "DCO":
                case "DDO":
                case "DEO":
                case "DFO":
                case "DGO":
                case "DHO":
                case "DIO":
                case "DJO":
                case "DKO":
                case "DLO":
                case "DNO":
                case "DOO":
                case "DPO":
                case "DQO":
                case "DSO":
                case "DTO":
                case "DUO":
                case "DVO":
                case "DWO":
                case "DXO":
                case "LOO":
                case "NYO":
                case "NZO":
                case "OAO":
                case "OBO":
                case "OCO":
                case "OJO":
                case "OKO":
                    _price_scale = PriceScaleCodes.BASECODE_M;
                    _point_value = 2000;
                    _min_movement = 1;
                    return;
                default:
                    // A root that is not in the table gets scale BASECODE_M and a point value of
                    // 1, plus the common currency and minimum movement.
                    _price_scale = PriceScaleCodes.BASECODE_M;
                    _point_value = 1;
                    return;
            }
        }

        const string SL_ALLSYMBOLS = "*";
        const string SL_EMPTYVALUE = "EMPTY_VALUE";

        /// <summary>
        /// Searches guide symbols by category, exchange and name text, and returns at most max
        /// results, or all of them when max is -1.
        /// </summary>
        public SymbolInfo[] Find(string Symbol, string Exchange, SymbolCategory Category, int max = -1)
        {
            List<MiddSymbol> list = new List<MiddSymbol>();
            // The "*" pattern lists every symbol of the category, in table order, with no sorting.
            bool isFirst = (Symbol == SL_ALLSYMBOLS);
            // Locks on the guide while walking its exchange and symbol tables, and while writing
            // the cached SymbolInfo into each symbol's Tag.
            lock (Guide)
            {
                foreach (KeyValuePair<string, MCExchange> i in Guide.SymbolCenter.McExchanges)
                {
                    if (IsEqExchange(Exchange, i.Value.ExchCode))
                    {
                        int cate = (int)Category;
                        foreach (KeyValuePair<string, MiddSymbol> j in i.Value.Symbols)
                        {
                            MiddSymbol s = j.Value;
                            // The category must match exactly. The name text matches as a
                            // case-insensitive substring of the symbol name, its description or
                            // its alternate name.
                            if (s.McCate == cate && (isFirst ||
                                IsLikeName(Symbol, s.McName) || IsLikeName(Symbol, s.McDesc) || IsLikeName(Symbol, s.MdcName)))
                            {
                                // The SymbolInfo is built once per symbol and stored in Tag, so
                                // later searches and ToSymbolInfoArray read the cached object.
                                if (s.Tag == null)
                                {
                                    s.Tag = CreateSymbolInfo(s);
                                }
                                list.Add(s);
                                // Stopping early is allowed only in list-all mode. A real search
                                // has to collect every match before sorting, so that the best ones
                                // are kept.
                                if (max != -1 && list.Count >= max && isFirst)
                                    break;
                            }
                        }
                    }
                    // The inner break leaves only the symbol loop; this check also leaves the
                    // exchange loop.
                    if (max != -1 && list.Count >= max && isFirst)
                        break;
                }
            }

            // Search results are sorted with null descriptions first, then by ascending
            // description length, so the shortest descriptions, which are likely the closest
            // matches, survive the cut to max. Example: descriptions of length 12, null and 5 come
            // out as null, 5, 12.
            if (!isFirst)
            {
                list.Sort(
                    new Comparison<MiddSymbol>(
                    (x, y) =>
                    {
                        if (x.McDesc == null && y.McDesc == null)
                            return 0;
                        if (x.McDesc == null)
                            return -1;
                        if (y.McDesc == null)
                            return 1;
                        return x.McDesc.Length - y.McDesc.Length;
                    }
                    ));
            }

            return ToSymbolInfoArray(list, max);
        }

        /// <summary>
        /// Copies the cached SymbolInfo from each symbol's Tag into an array. Any max of zero or
        /// less means no limit; otherwise the first max entries are kept.
        /// </summary>
        SymbolInfo[] ToSymbolInfoArray(List<MiddSymbol> symbols, int max)
        {
            int count = (max > 0 && symbols.Count > max) ? max : symbols.Count;
            SymbolInfo[] array = new SymbolInfo[count];
            for (int n = 0; n < count; n++)
            {
                array[n] = (SymbolInfo)symbols[n].Tag;
            }
            return array;
        }

        /// <summary>
        /// True for the "*" wildcard or for any case-insensitive substring match.
        /// </summary>
        static bool IsEqName(string s, string symbol)
        {
            return SL_ALLSYMBOLS == s || IsLikeName(s, symbol);
        }

        /// <summary>
        /// Case-insensitive ordinal substring test; a null candidate never matches.
        /// </summary>
        static bool IsLikeName(string s, string symbol)
        {
            return symbol != null && symbol.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The EMPTY_VALUE marker matches any exchange. Otherwise the codes are compared
        /// case-insensitively.
        /// </summary>
        static bool IsEqExchange(string s, string exchange)
        {
            return (SL_EMPTYVALUE == s || string.Compare(s, exchange, true) == 0);
        }

        // Datafeeds
        public Dictionary<int, Datafeed> Datafeeds { get; private set; }
        /// <summary>
        /// Get-or-create by id. A failure is logged instead of thrown, so the caller may get null.
        /// </summary>
        public Datafeed GetDatafeed(int id)
        {
            Datafeed ret = null;
            try
            {
                if (!Datafeeds.TryGetValue(id, out ret))
                {
                    ret = new Datafeed(this, id);
                    if (Log.IsLog(LogFlag.PublicWork))
                    {
                        Log.Write(LogFlag.PublicWork, string.Format("Add Datafeed Id={0}", ret.Id));
                    }
                    Datafeeds.Add(id, ret);
                }
            }
            catch (Exception exp)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("GetDatafeed fail, id = {0}, msg = {1}", id, exp.ToString()));
                }
            }

            return ret;
        }

        // Views
        public Dictionary<int, View> Views;
        /// <summary>
        /// Get-or-create by id. A new view starts with an advise count of zero.
        /// </summary>
        public View GetView(int id)
        {
            View ret;
            if (!Views.TryGetValue(id, out ret))
            {
                ret = new View(id);
                Views.Add(id, ret);
            }
            return ret;
        }

        // Symbols
        public Dictionary<int, Symbol> Symbols;
        /// <summary>
        /// Second index over symbols, keyed by category and name. Each Symbol is stored as its own
        /// key, so Symbol has to be usable as a SymbolKey, and its Name becomes part of the key.
        /// </summary>
        private Dictionary<SymbolKey, Symbol> Key_Symbols_;
        public Symbol GetSymbol(int id)
        {
            Symbol ret;
            if (Symbols.TryGetValue(id, out ret))
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Finds or creates a symbol by category and name alone. A new one gets id 0 and goes only
        /// into the key index; a later id-based lookup with the same category and name picks it up
        /// and gives it a real id.
        /// </summary>
        public Symbol GetSymbol(SymbolCategory category, string name, string description)
        {
            SymbolKey key = new SymbolKey(category, name);
            Symbol ret;
            if (!Key_Symbols_.TryGetValue(key, out ret))
            {
                ret = new Symbol(this, 0, category, name, description);
                Key_Symbols_.Add(ret, ret);
            }
            return ret;
        }

        /// <summary>
        /// Looks up a symbol by id first, then by category and name, creating it only when both
        /// miss. In every case the returned symbol is filed under this id, and under the given
        /// name.
        /// </summary>
        public Symbol GetSymbol(int id, SymbolCategory category, string name, string description)
        {
            Symbol ret;
            if (!Symbols.TryGetValue(id, out ret))
            {
                SymbolKey key = new SymbolKey(category, name);
                // Reuses a symbol first created through the id-less overload, and gives it this
                // id.
                if (Key_Symbols_.TryGetValue(key, out ret))
                {
                    ret.Id = id;
                }
                else
                {
                    ret = new Symbol(this, id, category, name, description);
                    try { Key_Symbols_.Add(ret, ret); }
                    catch (ArgumentException e)
                    { Log.Write(e, "Key_Symbols_"); }
                }
                // Duplicate-key failures in either index are logged rather than thrown, so the
                // caller still gets the symbol.
                try { Symbols.Add(id, ret); }
                catch (ArgumentException e)
                { Log.Write(e, "Symbols"); }
            }
            // The key hash depends on Name, so a symbol whose name changed is removed, renamed and
            // re-added. Changing Name in place would leave it under a stale hash where lookups
            // could not find it.
            if (ret.Name != name)
            {
                Key_Symbols_.Remove(ret);
                ret.Name = name;
                Key_Symbols_[ret] = ret;
            }
            return ret;
        }
        // Exchanges
        public Dictionary<int, Exchange> Exchanges;
        /// <summary>
        /// Lookup only: returns null for an unknown id and never creates one.
        /// </summary>
        public Exchange GetExchange(int id)
        {
            Exchange ret;
            if (Exchanges.TryGetValue(id, out ret))
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Get-or-create by id. An exchange built with id 0 is returned but never cached, so each
        /// such call builds a new one. A constructor failure is logged and leaves null.
        /// </summary>
        public Exchange GetExchange(int id, string name, string sessions, string timeZoneInformation)
        {
            Exchange ret = null;
            try
            {
                if (!Exchanges.TryGetValue(id, out ret))
                {
                    ret = new Exchange(this, id, name, sessions, timeZoneInformation);
                    if (Log.IsLog(LogFlag.PublicWork))
                    {
                        Log.Write(LogFlag.PublicWork, string.Format("Add Exchange {0}", ret.ToString()));
                    }
                    if (id != 0)
                        Exchanges.Add(id, ret);
                }
            }
            catch (Exception exp)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("GetExchange fail, id = {0}, name = {1}, sessions = {2}, timeZoneInformation = {3}, e = {4}", id, name, sessions, timeZoneInformation, exp));
                }
            }
            return ret;
        }

        private Dictionary<string, Sessions> Sessions_;
        /// <summary>
        /// Caches one parsed Sessions object per distinct input string, so exchanges with the same
        /// session text share a single instance.
        /// </summary>
        public Sessions GetSessions(string data)
        {
            Sessions ret;
            if (!Sessions_.TryGetValue(data, out ret))
            {
                ret = new Sessions(data);
                Sessions_.Add(data, ret);
            }
            return ret;
        }

        private Dictionary<string, TimeZoneInformation> TimeZoneInformations_;
        /// <summary>
        /// Caches one parsed TimeZoneInformation per distinct input string, like the sessions cache
        /// above.
        /// </summary>
        public TimeZoneInformation GetTimeZoneInformation(string data)
        {
            TimeZoneInformation ret;
            if (!TimeZoneInformations_.TryGetValue(data, out ret))
            {
                ret = new TimeZoneInformation(data);
                TimeZoneInformations_.Add(data, ret);
            }
            return ret;
        }

        // Transactions
        private Dictionary<int, TransactionBase> Transactions_;
        /// <summary>
        /// Registers a transaction under its id, under the same lock the worker loops use. A
        /// duplicate id throws inside Add, is logged, and keeps the existing entry.
        /// </summary>
        public void TransactionAdd(TransactionBase tran)
        {
            try
            {
                lock (Transactions_)
                {
                    Transactions_.Add(tran.Id, tran);
                }
            }
            catch (Exception exp)
            {
                Log.Write(exp, "TransactionAdd");
            }
        }
        /// <summary>
        /// Returns true only when the id was present and has been removed.
        /// </summary>
        public bool TransactionRemove(int id)
        {
            lock (Transactions_)
            {
                if (Transactions_.ContainsKey(id))
                {
                    Transactions_.Remove(id);
                    return true;
                }
            }
            return false;
        }
        public TransactionBase GetTransaction(int id)
        {
            lock (Transactions_)
            {
                TransactionBase ret;
                if (Transactions_.TryGetValue(id, out ret))
                {
                    return ret;
                }
            }
            return null;
        }

        private Thread thRepair;
        /// <summary>
        /// Every second, starts one new thread per registered transaction to run its repair step.
        /// The table is locked only while the threads are being started, so a slow repair does not
        /// block add or remove calls.
        /// </summary>
        private void Repair_Thread_Callback(object state)
        {
            while (true)
            {
                lock (Transactions_)
                {
                    foreach (TransactionBase tran in Transactions_.Values)
                    {
                        Thread th = new Thread(new ThreadStart(
                            () =>
                            {
                                tran.onRepair();
                            })
                        );
                        th.Start();
                    }
                }
                Thread.Sleep(1000);
            }
        }

        Thread thRefresh;
        /// <summary>
        /// Same fan-out as the repair loop, but it calls the refresh step and waits the configured
        /// refresh interval in milliseconds between passes.
        /// </summary>
        void Refresh_Thread_Callback(object state)
        {
            while (true)
            {
                lock (Transactions_)
                {
                    foreach (TransactionBase tran in Transactions_.Values)
                    {
                        Thread th = new Thread(new ThreadStart(
                            () =>
                            {
                                tran.onRefresh();
                            })
                        );
                        th.Start();
                    }
                }
                Thread.Sleep((int)Guide.Params.Refresh);
            }
        }

        /// <summary>
        /// Guide subclass that ties connection callbacks to this center and to the log. While
        /// ReloadCommoditys_ is set, it also shows per-session message boxes for logon progress and
        /// failures.
        /// </summary>
        internal class MyGuide : ConnectGuide
        {
            public MyGuide(DatafeedCenter datafeedCenter, string DatafeedName, string version) : base(EnBrokerage.Datafeed, DatafeedName, version)
            {
                DatafeedCenter = datafeedCenter;
            }

            public DatafeedCenter DatafeedCenter { get; private set; }

            protected override void onBeginLogon(ConnectSession ses)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    //连线开始
                    Log.Write(LogFlag.PublicWork, string.Format("[Connect] Logon Id:{0}[{1}], {2}", ses.ID, ses.Name, Params.ToInfoString()));
                }

                // During a reload, any earlier box for this session is closed before the progress
                // box opens, so each session shows at most one box.
                if ((ReloadCommoditys_ ))
                {
                    m_MsgBox.Close(ses);
                    m_MsgBox.Show(ses, "Reloading symbol list...", MessageBoxButtons.AbortRetryIgnore);
                }
            }

            /// <summary>
            /// Sessions that have already shown the connection-failure box during a reload. Each
            /// session id is shown that box only once, even if it fails again.
            /// </summary>
            List<ConnectSession> firstSess = new List<ConnectSession>();
            protected override void onLogonOK(ConnectSession ses)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    //连线成功
                    Log.Write(LogFlag.PublicWork, "Logon OK!");
                }
            }

            protected override void onLogonFail(string message, ConnectSession ses)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    if (ses == null)
                    {
                        Log.Write(LogFlag.PublicWork, string.Format("Logon fail {0}", message));
                    }
                    else
                    {
                        //连线失败
                        Log.Write(LogFlag.PublicWork, string.Format("Logon fail Id:{0}[{1}], {2}", ses.ID, ses.Name, message));
                    }
                }

                if ((ReloadCommoditys_ ))
                {
                    m_MsgBox.Close(ses);
                    m_MsgBox.Show(ses, string.Format("Logon fail ({0})", message), MessageBoxButtons.OK);
                }
            }

            protected override void onBeginPipeConnect(string pipeName)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("[Pipe] connect name = {0}", pipeName));
                }
            }

            protected override void onPipeDisconnect(string pipeName)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("[Pipe] disconnect name = {0}", pipeName));
                }
            }

            protected override void onPipeConnectOK()
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("[Pipe] accepted, id = {0}", pipeAcceptID));
                }
            }

            protected override void onPipeConnectFail(string message)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format(string.Format("[Pipe] connect fail {0}", message)));
                }
            }

            protected override void onPipeDisconnect()
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format(string.Format("[Pipe] disconnect id = {0}", pipeDisconID)));
                }
            }

            protected override void onConnectionState(ConnectSession session, MdcCSApi.ConnectionState state, string description)
            {
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    //连线状态
                    Log.Write(LogFlag.PublicWork, string.Format("[ConnectionState] Id:{0}[{1}] State:{2} Thread:{3} Msg:{4}",
                        session.ID, session.Name, state, AppDomain.GetCurrentThreadId(), description));
                }
            }

            protected override void onQuotationChange(Mdcs_Quotation Quotation, QuotationState State)
            {
            }

            protected override void onHistoryResponse(RequestArgument Argument, HistoryResponse Response)
            {
            }

            /// <summary>
            /// Delegates the subscription to the base guide and only adds a log line. The base
            /// result is returned unchanged.
            /// </summary>
            public override SubscribeProxy Subscribe(string McExch, string McName, QuotationType TypeFlag, SubscribeProxy.ChangeEvent eventChange)
            {
                SubscribeProxy ret = base.Subscribe(McExch, McName, TypeFlag, eventChange);
                if (Log.IsLog(LogFlag.PublicWork))
                {
                    Log.Write(LogFlag.PublicWork, string.Format("Subcribe quotation exch = {0}, symbol = {1}, type = {2}", McExch, McName, TypeFlag));
                }

                return ret;
            }

            protected override void onConnectionFail(MdcCSApi.ConnectionState state, string description, ConnectSession sess)
            {

                // The failure box is shown only during a reload and only for a session id that is
                // not yet in firstSess; the id is recorded right after.
                if ((ReloadCommoditys_) && firstSess.FindIndex(x => x.ID == sess.ID) < 0)
                {
                    m_MsgBox.Close(sess);
                    m_MsgBox.Show(sess, "ConnectionFail fail, Msg: 重新連線中.", MessageBoxButtons.OK);
                    firstSess.Add(sess);
                }
            }
        }
    }

    /// <summary>
    /// Handle for one datafeed id, created and cached by GetDatafeed, keeping a link back to the
    /// owning center.
    /// </summary>
    public class Datafeed
    {
        public Datafeed(DatafeedCenter center, int id)
        {
            Center = center;
            Id = id;
        }
        public DatafeedCenter Center { get; private set; }
        public int Id { get; private set; }
        public override string ToString()
        {
            return string.Format("Id={0}", Id);
        }
    }

    /// <summary>
    /// Per-id view record whose advise counter only counts upward, through Inc.
    /// </summary>
    public class View
    {
        public View(int id)
        {
            Id = id;
            AdviseCount = 0;
        }
        public int Id { get; private set; }
        public int AdviseCount { get; private set; }
        public void Inc() { AdviseCount++; }
    };

    /// <summary>
    /// Dictionary key made of category plus name. Name is a public writable field, so a key's hash
    /// changes whenever its name changes.
    /// </summary>
    public class SymbolKey
    {
        public SymbolKey(IxteTo.DataFeeds.SymbolCategory category, string name)
        {
            Category = category;
            Name = name;
        }
        public IxteTo.DataFeeds.SymbolCategory Category { get; private set; }
        public string Name;
        public override int GetHashCode()
        {
            // Combines the category and name hashes with XOR. Two keys that are Equal always
            // produce the same hash.
            return Category.GetHashCode() ^ Name.GetHashCode();
        }
        /// <summary>
        /// Two keys are equal when both the category and the exact, case-sensitive name match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            SymbolKey key = (SymbolKey)obj;
            if (key.Category == Category && key.Name == Name)
                return true;
            return false;
        }
    }
}
