/*
 * Tracks data-feed subscription requests by transaction id in separate tables for real-time bars,
 * status lines, DOM and historical bars. It also keeps a per-symbol index of which ids of each
 * kind are attached to each symbol. Adding a real-time, status or DOM request stores it by id and
 * merges the id into its symbol's entry. Removing one drops the id from that entry, and the entry
 * itself is deleted once it holds no ids of any kind. Most mutators run under the shared
 * syncRequests lock, but historical requests are neither locked nor indexed by symbol. GetRTReqs
 * can select requests by their started flag and mark the unstarted ones as started in a single
 * locked pass.
 */
namespace IxteTo.ReqInfos
{
    using BittrexDataFeed;
    using BittrexDataFeedProxy.interop;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using IxteTo.DataFeeds;


    /// <summary>
    /// Serves both real-time and historical bar requests; only AddHTReq sets m_Resolution. As a
    /// class, the instance returned by GetRTReq is the same object held in the table.
    /// </summary>
    public class SBarRequestData
    {
        public DateTime m_finish;
        public int m_Field;
        public int m_ID;
        public int m_Resolution;
        public DateTime m_start;
        public bool m_started;
        public string m_Symbol;
        /// <summary>
        /// Starts as CS_DISCONNECTED; nothing in these classes changes it.
        /// </summary>
        public ConnectionStatus m_status;

        public SBarRequestData(string symbol)
        {
            m_Symbol = symbol;
            m_ID = -1;
            m_started = false;
            m_Field = 0;
            // DateTime.MinValue marks a start or finish that has not been set.
            m_finish = m_start = DateTime.MinValue;
            m_Resolution = 0;
            m_status = ConnectionStatus.CS_DISCONNECTED;
        }
    }

    public class SStatusRequestData
    {
        public int m_ID;
        public string m_Symbol;

        public SStatusRequestData(string symbol)
        {
            m_Symbol = symbol;
            m_ID = -1;
        }
    }

    /// <summary>
    /// Per-symbol index holding the transaction ids of each request kind attached to one symbol.
    /// </summary>
    public class SSymbolRequest
    {
        public string m_symbol;
        public int[] SBars;
        public int[] SStatuses;
        public int[] SDoms;
        public DateTime LastUpdateRealTime { get; set; }

        public SSymbolRequest(string symbol)
        {
            m_symbol = symbol;

            // Empty arrays rather than null, so Union, Where and Length work without null checks.
            SBars = new int[0];
            SStatuses = new int[0];
            SDoms = new int[0];

            LastUpdateRealTime = DateTime.Now;
        }

        /// <summary>
        /// True while any kind still has an id; for example SBars {5} with the others empty gives 1
        /// &gt; 0.
        /// </summary>
        public bool GetIsJob()
        {
            return SBars.Length + SStatuses.Length + SDoms.Length > 0;
        }
    }

    public class SupplierRequests
    {
        /// <summary>
        /// Keyed by transaction id; Add methods overwrite an existing entry with the same id.
        /// </summary>
        Dictionary<int, SBarRequestData> m_RTTrans;
        Dictionary<int, SStatusRequestData> m_StatusTrans;
        Dictionary<int, SDOMRequestData> m_DomTrans;


        /// <summary>
        /// Keyed by symbol name with the default string comparer, so lookups are case-sensitive.
        /// </summary>
        Dictionary<string, SSymbolRequest> m_SymbolsRequest;
        Dictionary<int, SBarRequestData> m_HTTrans;

        /// <summary>
        /// Guards the tables in the methods that lock it; callees such as AddSymbolReq and
        /// RemoveSymbol rely on the caller holding it.
        /// </summary>
        object syncRequests = new object();

        public SupplierRequests()
        {
            m_RTTrans = new Dictionary<int, SBarRequestData>();
            m_StatusTrans = new Dictionary<int, SStatusRequestData>();
            m_DomTrans = new Dictionary<int, SDOMRequestData>();

            m_SymbolsRequest = new Dictionary<string, SSymbolRequest>();

            m_HTTrans = new Dictionary<int, SBarRequestData>();
        }

        #region Bars(RT)
        public bool IsContainsRTReq(int Id)
        {
            return m_RTTrans.ContainsKey(Id);
        }

        /// <summary>
        /// For an unknown id this returns a new unstored placeholder with an empty symbol and m_ID
        /// -1 instead of throwing.
        /// </summary>
        public SBarRequestData GetRTReq(int Id)
        {
            if(m_RTTrans.ContainsKey(Id))
            {
                return m_RTTrans[Id];
            }
            else
            {
                return new SBarRequestData("");
            }
        }
        #endregion

        #region StatusLine

        public bool IsContainsStatusReq(int Id)
        {
            return m_StatusTrans.ContainsKey(Id);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown id, so RemoveStatusReq checks
        /// IsContainsStatusReq first.
        /// </summary>
        public SStatusRequestData GetStatusReq(int Id)
        {
            return m_StatusTrans[Id];
        }

        #endregion

        #region Symbols
        public bool IsContainsSymbolReq(string symbol)
        {
            return this.m_SymbolsRequest.ContainsKey(symbol);
        }

        public SSymbolRequest GetSymbolReq(string symbol)
        {
            return this.m_SymbolsRequest[symbol];
        }

        /// <summary>
        /// Only replaces an existing entry; an unknown symbol is ignored, not added.
        /// </summary>
        public void SetSymbolReq(string symbol, SSymbolRequest req)
        {
            lock (this.syncRequests)
            {
                if(this.IsContainsSymbolReq(symbol))
                {
                    this.m_SymbolsRequest[symbol] = req;
                }
            }
        }

        /// <summary>
        /// Creates the symbol entry if it is absent. Union removes duplicates, so adding id 7 to
        /// SBars {7} leaves {7}.
        /// </summary>
        void AddSymbolReq(string symbolName, AdviseType advise_Type, int id)
        {
            SSymbolRequest symbolReq = null;

            if (this.m_SymbolsRequest.ContainsKey(symbolName) == false)
            {
                symbolReq = new SSymbolRequest(symbolName);
                symbolReq.m_symbol = symbolName;
            }
            else
            {
                symbolReq = this.m_SymbolsRequest[symbolName];
            }

            switch(advise_Type)
            {
                case AdviseType.RealTime:
                    symbolReq.SBars = symbolReq.SBars.Union(new int[] { id }).ToArray();
                    break;

                case AdviseType.StatusLine:
                    symbolReq.SStatuses = symbolReq.SStatuses.Union(new int[] { id }).ToArray();
                    break;

                case AdviseType.Dom:
                    symbolReq.SDoms = symbolReq.SDoms.Union(new int[] { id }).ToArray();
                    break;
            }

            // Writes the entry back so that a newly created entry gets registered.
            this.m_SymbolsRequest[symbolName] = symbolReq;
        }

        /// <summary>
        /// Filters the id out of the list for its kind. For example, SBars {3} with the other lists
        /// empty becomes all empty after removing 3, so the symbol entry is removed.
        /// </summary>
        void RemoveSymbol(string symbolName, AdviseType advise_Type, int id)
        {
            if (this.IsContainsSymbolReq(symbolName))
            {
                SSymbolRequest symbolReq = this.GetSymbolReq(symbolName);
                
                switch(advise_Type)
                {
                    case AdviseType.RealTime:
                        symbolReq.SBars = symbolReq.SBars.Where(v => v != id).ToArray();
                        break;

                    case AdviseType.StatusLine:
                        symbolReq.SStatuses = symbolReq.SStatuses.Where(v => v != id).ToArray();
                        break;

                    case AdviseType.Dom:
                        symbolReq.SDoms = symbolReq.SDoms.Where(v => v != id).ToArray();
                        break;
                }

                if(symbolReq.GetIsJob())
                {
                    this.m_SymbolsRequest[symbolName] = symbolReq;
                }
                else
                {
                    this.m_SymbolsRequest.Remove(symbolName);
                }
            }
        }
        #endregion

        #region RT

        public void AddRTReq(int id, string symbolName, int field, DateTime start, DateTime finish)
        {
            lock (syncRequests)
            {
                SBarRequestData data = new SBarRequestData(symbolName);
                data.m_ID = id;
                data.m_Field = field;
                data.m_start = start;
                data.m_finish = finish;
                data.m_started = false;
                m_RTTrans[id] = data;

                this.AddSymbolReq(symbolName, AdviseType.RealTime, id);
            }
        }

        /// <summary>
        /// The stored request is read before it is removed by id, because its m_Symbol is needed to
        /// update the symbol index.
        /// </summary>
        public void RemoveRTReq(int Id)
        {
            lock (syncRequests)
            {
                if (IsContainsRTReq(Id))
                {
                    SBarRequestData data = this.GetRTReq(Id);
                    this.RemoveSymbol(data.m_Symbol, AdviseType.RealTime, Id);

                    m_RTTrans.Remove(Id);
                }
            }
        }
        #endregion

        #region Status

        public void AddStatusReq(int id, string symbolName)
        {
            lock (syncRequests)
            {
                SStatusRequestData data = new SStatusRequestData(symbolName);
                data.m_ID = id;

                m_StatusTrans[id] = data;

                this.AddSymbolReq(symbolName, AdviseType.StatusLine, id);
            }
        }

        public void RemoveStatusReq(int Id)
        {
            lock (syncRequests)
            {
                if (IsContainsStatusReq(Id))
                {
                    SStatusRequestData data = GetStatusReq(Id);
                    this.RemoveSymbol(data.m_Symbol, AdviseType.StatusLine, Id);

                    m_StatusTrans.Remove(Id);
                }
            }
        }
        #endregion

        #region BarRTS

        /// <summary>
        /// get bar realtime reqs by ready
        /// </summary>
        /// <param name="bStarted">ready requests or not ready</param>
        public SBarRequestData[] GetRTReqs(bool bStarted, bool bStart)
        {
            lock (syncRequests)
            {
                // Keys are copied to an array first, so the loop does not enumerate the dictionary
                // while the loop body writes m_RTTrans[key].
                int[] array = new int[m_RTTrans.Keys.Count];
                m_RTTrans.Keys.CopyTo(array, 0);
                Hashtable table = new Hashtable();

                foreach (int key in array)
                {
                    SBarRequestData data = this.GetRTReq(key);

                    if (data.m_started == bStarted)
                    {
                        table[key] = data;
                        // With bStarted false and bStart true, each returned request is flagged as
                        // started. For example, with id 1 started and id 2 not, GetRTReqs(false,
                        // true) returns [2] and marks 2, so a repeat call returns nothing.
                        if (!bStarted && bStart)
                        {
                            data.m_started = true;
                            // Stores back the same reference already modified above.
                            m_RTTrans[key] = data;
                        }
                    }
                }

                // The result comes from Hashtable.Values, so its order does not follow the key
                // order.
                SBarRequestData[] dataArray = new SBarRequestData[table.Values.Count];
                table.Values.CopyTo(dataArray, 0);

                return dataArray;
            }
        }

        /// <summary>
        /// Unlike GetSymbolReqs, this copy is taken without the lock.
        /// </summary>
        public SStatusRequestData[] GetStatusReqs()
        {
            SStatusRequestData[] dataArray = new SStatusRequestData[m_StatusTrans.Values.Count];
            m_StatusTrans.Values.CopyTo(dataArray, 0);

            return dataArray;
        }

        public SSymbolRequest[] GetSymbolReqs()
        {
            lock (syncRequests)
            {
                SSymbolRequest[] dataArray = new SSymbolRequest[m_SymbolsRequest.Values.Count];
                m_SymbolsRequest.Values.CopyTo(dataArray, 0);

                return dataArray;
            }
        }

        /// <summary>
        /// Only flips the flag of an existing request; an unknown id is ignored.
        /// </summary>
        public void SetRTReqs(int Id, bool isStarted)
        {
            lock (syncRequests)
            {
                if (IsContainsRTReq(Id))
                {
                    SBarRequestData data = GetRTReq(Id);
                    data.m_started = isStarted;
                    m_RTTrans[Id] = data;
                }
            }
        }

        /// <summary>
        /// Replaces an existing request object only when its id is present.
        /// </summary>
        public void SetRTReqs(int Id, SBarRequestData req)
        {
            lock (syncRequests)
            {
                if (IsContainsRTReq(Id))
                {
                    m_RTTrans[Id] = req;
                }
            }
        }
        #endregion

        #region HT

        /// <summary>
        /// Historical requests are not added to the symbol index and are not taken under the lock.
        /// </summary>
        public void AddHTReq(int id, string symbolName, int field, int resolution, DateTime start, DateTime finish)
        {
            SBarRequestData data = new SBarRequestData(symbolName);
            data.m_ID = id;
            data.m_Field = field;
            data.m_Resolution = resolution;
            data.m_start = start;
            data.m_finish = finish;
            data.m_started = false;
            m_HTTrans[id] = data;
        }

        public void RemoveHTReq(int Id)
        {
            if (IsContainsHTReq(Id))
            {
                m_HTTrans.Remove(Id);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id; IsContainsHTReq guards RemoveHTReq.
        /// </summary>
        public SBarRequestData GetHTReq(int Id)
        {
            return m_HTTrans[Id];
        }

        public bool IsContainsHTReq(int Id)
        {
            return m_HTTrans.ContainsKey(Id);
        }
        #endregion

        #region DOM

        public bool IsContainsDomReq(int Id)
        {
            return m_DomTrans.ContainsKey(Id);
        }

        /// <summary>
        /// SDOMRequestData is filled field by field without new, which C# allows only for a struct,
        /// so this returns a copy.
        /// </summary>
        public SDOMRequestData GetDomReq(int Id)
        {
            return m_DomTrans[Id];
        }

        /// <summary>
        /// pSink must be an ItsDOMListener, or the cast throws InvalidCastException before anything
        /// is stored.
        /// </summary>
        public void AddDomReq(object pSink, SDOMRequest DOMRequest)
        {
            lock (syncRequests)
            {
                SDOMRequestData data;
                data.m_Req = DOMRequest;
                data.m_pSink = (ItsDOMListener)pSink;
                // The DOM table and the symbol index both use DOMRequest.TransactionId as the id.
                m_DomTrans[DOMRequest.TransactionId] = data;

                AddSymbolReq(DOMRequest.SymbolName, AdviseType.Dom, DOMRequest.TransactionId);
            }
        }

        public void RemoveDomReq(int Id)
        {
            lock (syncRequests)
            {
                if (IsContainsDomReq(Id))
                {
                    SDOMRequestData data = GetDomReq(Id);
                    // The symbol index is updated first, using the symbol name kept in the stored
                    // request.
                    RemoveSymbol(data.m_Req.SymbolName, AdviseType.Dom, Id);
                    m_DomTrans.Remove(Id);

                    // The listener's COM reference is released only after the entry has left both
                    // tables.
                    Utils.ReleaseComRef(data.m_pSink);
                }
            }
        }

        public SDOMRequestData[] GetDomReqs()
        {
            SDOMRequestData[] dataArray = new SDOMRequestData[m_DomTrans.Values.Count];
            m_DomTrans.Values.CopyTo(dataArray, 0);

            return dataArray;
        }
        #endregion

        #region Base

        public bool IsSymbolsAny()
        {
            // True while at least one symbol still has a request attached.
            return this.m_SymbolsRequest != null && this.m_SymbolsRequest.Any();
        }

        /// <summary>
        /// Empties all five tables, including historical requests, and takes no lock.
        /// </summary>
        public void ClearRT()
        {
            this.m_RTTrans.Clear();
            this.m_StatusTrans.Clear();
            this.m_DomTrans.Clear();

            this.m_SymbolsRequest.Clear();

            this.m_HTTrans.Clear();
        }
        #endregion
    }
}
