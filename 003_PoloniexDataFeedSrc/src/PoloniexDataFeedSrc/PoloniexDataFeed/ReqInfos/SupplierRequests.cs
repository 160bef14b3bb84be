/*
 * Tracks live data-feed subscriptions by transaction id (real-time bars, status lines, DOM and
 * historical bars), plus a per-symbol index of which ids of each kind point at a symbol. The Add
 * and Remove methods for real-time, status and DOM requests update both the id map and the symbol
 * index inside one lock on syncRequests. Historical requests are kept only in m_HTTrans and never
 * enter the symbol index. Apart from GetRTReq, the single-item getters index their dictionary
 * directly, so callers test the matching IsContains method first or get a KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

using IxteTo.DataFeeds;
using PoloniexDataFeedProxy.interop;
using System.Linq;
using PoloniexDataFeed;

namespace IxteTo.ReqInfos
{
    public class SupplierRequests
    {
        /// <summary>
        /// Real-time bar requests by transaction id; m_started marks whether GetRTReqs has already
        /// handed a request out to be started.
        /// </summary>
        private Dictionary<int, SBarRequestData> m_RTTrans = null;

        private Dictionary<int, SStatusRequestData> m_StatusTrans = null;

        private Dictionary<int, SDOMRequestData> m_DomTrans = null;

        /// <summary>
        /// Per-symbol index: each entry holds the real-time, status and DOM ids currently attached
        /// to that symbol name.
        /// </summary>
        private Dictionary<string, SSymbolRequest> m_SymbolsRequest = null;

        private Dictionary<int, SBarRequestData> m_HTTrans;

        private object syncRequests = new object();

        public SupplierRequests()
        {
            m_RTTrans = new Dictionary<int, SBarRequestData>();
            m_StatusTrans = new Dictionary<int, SStatusRequestData>();
            m_DomTrans = new Dictionary<int, SDOMRequestData>();
            m_SymbolsRequest = new Dictionary<string, SSymbolRequest>();
            m_HTTrans = new Dictionary<int, SBarRequestData>();
        }

        public bool IsContainsRTReq(int Id)
        {
            return (m_RTTrans.ContainsKey(Id));
        }

        /// <summary>
        /// A missing id yields a fresh SBarRequestData with an empty symbol, not an exception, so
        /// callers can't tell a miss from the result alone.
        /// </summary>
        public SBarRequestData GetRTReq(int Id)
        {
            if (m_RTTrans.ContainsKey(Id))
            {
                return (m_RTTrans[Id]);
            }
            else
            {
                return (new SBarRequestData(""));
            }
        }

        public bool IsContainsStatusReq(int Id)
        {
            return (m_StatusTrans.ContainsKey(Id));
        }

        public SStatusRequestData GetStatusReq(int Id)
        {
            return ((SStatusRequestData)m_StatusTrans[Id]);
        }

        public bool IsContainsSymbolReq(string symbol)
        {
            return (m_SymbolsRequest.ContainsKey(symbol));
        }

        public SSymbolRequest GetSymbolReq(string symbol)
        {
            return ((SSymbolRequest)m_SymbolsRequest[symbol]);
        }

        /// <summary>
        /// Only replaces an existing entry. An unknown symbol is ignored rather than added, so new
        /// symbols enter the index only through AddSymbolReq.
        /// </summary>
        public void SetSymbolReq(string symbol, SSymbolRequest req)
        {
            lock (syncRequests)
            {
                if (IsContainsSymbolReq(symbol))
                {
                    m_SymbolsRequest[symbol] = req;
                }
            }
        }

        /// <summary>
        /// Called only from methods that already hold syncRequests. It creates the symbol entry on
        /// first use, then merges the id into the list for the given advise type. Union drops
        /// duplicates: with SBars {4}, adding 7 gives {4, 7}, and adding 4 again leaves {4, 7}.
        /// </summary>
        private void AddSymbolReq(string symbolName, AdviseType advise_Type, int id)
        {
            SSymbolRequest symbol = null;
            if (!m_SymbolsRequest.ContainsKey(symbolName))
            {
                symbol = new SSymbolRequest(symbolName);
                symbol.m_symbol = symbolName;
            }
            else
            {
                symbol = m_SymbolsRequest[symbolName];
            }

            switch (advise_Type)
            {
                case AdviseType.RealTime:
                    symbol.SBars = symbol.SBars.Union(new int[] { id }).ToArray();
                    break;
                case AdviseType.StatusLine:
                    symbol.SStatuses = symbol.SStatuses.Union(new int[] { id }).ToArray();
                    break;
                case AdviseType.Dom:
                    symbol.SDoms = symbol.SDoms.Union(new int[] { id }).ToArray();
                    break;
            }

            m_SymbolsRequest[symbolName] = symbol;
        }

        /// <summary>
        /// Strips the id from the list for its advise type. The entry is then kept only while
        /// GetIsJob reports true, so a symbol leaves the index once that check fails.
        /// </summary>
        private void RemoveSymbol(string symbolName, AdviseType advise_Type, int id)
        {
            if (IsContainsSymbolReq(symbolName))
            {
                SSymbolRequest symbol = GetSymbolReq(symbolName);

                switch (advise_Type)
                {
                    case AdviseType.RealTime:
                        symbol.SBars = symbol.SBars.Where(v => v != id).ToArray();
                        break;
                    case AdviseType.StatusLine:
                        symbol.SStatuses = symbol.SStatuses.Where(v => v != id).ToArray();
                        break;
                    case AdviseType.Dom:
                        symbol.SDoms = symbol.SDoms.Where(v => v != id).ToArray();
                        break;
                }

                if (symbol.GetIsJob())
                {
                    m_SymbolsRequest[symbolName] = symbol;
                }
                else
                {
                    m_SymbolsRequest.Remove(symbolName);
                }
            }
        }

        /// <summary>
        /// A repeated id overwrites the stored request. The request starts unstarted, so the next
        /// GetRTReqs(false, ...) call picks it up.
        /// </summary>
        public void AddRTReq(int id, string symbolName, int field, DateTime start, DateTime finish)
        {
            lock (syncRequests)
            {
                SBarRequestData reqInfo = new SBarRequestData(symbolName);
                reqInfo.m_ID = id;
                reqInfo.m_Field = field;
                reqInfo.m_start = start;
                reqInfo.m_finish = finish;
                reqInfo.m_started = false;

                m_RTTrans[id] = reqInfo;

                AddSymbolReq(symbolName, AdviseType.RealTime, id);
            }
        }

        /// <summary>
        /// The symbol index is trimmed before the id entry is dropped, because the symbol name is
        /// read from that entry.
        /// </summary>
        public void RemoveRTReq(int Id)
        {
            lock (syncRequests)
            {
                if (IsContainsRTReq(Id))
                {
                    SBarRequestData reqInfo = GetRTReq(Id);
                    RemoveSymbol(reqInfo.m_Symbol, AdviseType.RealTime, Id);
                    m_RTTrans.Remove(Id);
                }
            }
        }

        public void AddStatusReq(int id, string symbolName)
        {
            lock (syncRequests)
            {
                SStatusRequestData reqInfo = new SStatusRequestData(symbolName);
                reqInfo.m_ID = id;

                m_StatusTrans[id] = reqInfo;

                AddSymbolReq(symbolName, AdviseType.StatusLine, id);
            }
        }

        public void RemoveStatusReq(int Id)
        {
            lock (syncRequests)
            {
                if (IsContainsStatusReq(Id))
                {
                    SStatusRequestData reqInfo = GetStatusReq(Id);

                    RemoveSymbol(reqInfo.m_Symbol, AdviseType.StatusLine, Id);
                    m_StatusTrans.Remove(Id);
                }
            }
        }

        /// <summary>
        /// Returns the requests whose m_started equals bStarted. When asking for unstarted ones
        /// with bStart set, it also marks each returned request started, all inside the lock.
        /// Example: ids 1 and 2 unstarted and 3 started; GetRTReqs(false, true) returns 1 and 2 and
        /// flags them, and an immediate repeat returns an empty array.
        /// </summary>
        public SBarRequestData[] GetRTReqs(bool bStarted, bool bStart)
        {
            lock (syncRequests)
            {
                // Keys are copied first because the loop writes back into m_RTTrans, which would
                // break an enumeration over the live key collection.
                Int32[] Ids = new Int32[m_RTTrans.Keys.Count];
                m_RTTrans.Keys.CopyTo(Ids, 0);
                // The result goes through a Hashtable, so the order of the returned array is not
                // defined.
                System.Collections.Hashtable Res = new System.Collections.Hashtable();
                foreach (Int32 Id in Ids)
                {
                    SBarRequestData Info = GetRTReq(Id);

                    if (bStarted == Info.m_started)
                    {
                        Res[Id] = Info;
                        if (!bStarted)
                        {
                            if (bStart)
                            {
                                Info.m_started = true;
                                // Storing Info back keeps the dictionary entry in step with the
                                // flag change, whatever kind of type SBarRequestData is.
                                m_RTTrans[Id] = Info;
                            }
                        }
                    }
                }

                SBarRequestData[] MatchingReqInfos = new SBarRequestData[Res.Values.Count];
                Res.Values.CopyTo(MatchingReqInfos, 0);
                return MatchingReqInfos;
            }
        }

        public SStatusRequestData[] GetStatusReqs()
        {
            SStatusRequestData[] Res = new SStatusRequestData[m_StatusTrans.Values.Count];
            m_StatusTrans.Values.CopyTo(Res, 0);

            return Res;
        }

        public SSymbolRequest[] GetSymbolReqs()
        {
            lock (syncRequests)
            {
                SSymbolRequest[] Res = new SSymbolRequest[m_SymbolsRequest.Values.Count];
                m_SymbolsRequest.Values.CopyTo(Res, 0);
                return Res;
            }
        }

        /// <summary>
        /// Lets a caller flip a request's started flag, for example to have GetRTReqs(false, ...)
        /// hand it out again. Unknown ids are ignored.
        /// </summary>
        public void SetRTReqs(Int32 Id, bool isStarted)
        {
            lock (syncRequests)
            {
                if (IsContainsRTReq(Id))
                {
                    SBarRequestData Info = GetRTReq(Id);
                    Info.m_started = isStarted;
                    m_RTTrans[Id] = Info;
                }
            }
        }

        /// <summary>
        /// Replaces the whole stored request, but only for an id already present; it never adds
        /// one.
        /// </summary>
        public void SetRTReqs(Int32 Id, SBarRequestData req)
        {
            lock (syncRequests)
            {
                if (IsContainsRTReq(Id))
                {
                    m_RTTrans[Id] = req;
                }
            }
        }

        // // #// HT ============================================================
        public void AddHTReq(int id, string symbolName, int field, int resolution, DateTime start, DateTime finish)
        {
            SBarRequestData reqInfo = new SBarRequestData(symbolName);
            reqInfo.m_ID = id;
            reqInfo.m_Field = field;
            reqInfo.m_Resolution = resolution;
            reqInfo.m_start = start;
            reqInfo.m_finish = finish;
            reqInfo.m_started = false;

            m_HTTrans[id] = reqInfo;
        }

        public void RemoveHTReq(int Id)
        {
            if (IsContainsHTReq(Id))
            {
                m_HTTrans.Remove(Id);
            }
        }

        public SBarRequestData GetHTReq(int Id)
        {
            return (m_HTTrans[Id]);
        }

        public bool IsContainsHTReq(int Id)
        {
            return m_HTTrans.ContainsKey(Id);
        }

        public bool IsContainsDomReq(int Id)
        {
            return m_DomTrans.ContainsKey(Id);
        }

        public SDOMRequestData GetDomReq(int Id)
        {
            return m_DomTrans[Id];
        }

        /// <summary>
        /// pSink is cast to ItsDOMListener before anything is stored, so an object of another type
        /// throws InvalidCastException and leaves both maps unchanged. The map key is the request's
        /// TransactionId, so a repeated id replaces the earlier sink.
        /// </summary>
        public void AddDomReq(object pSink, SDOMRequest DOMRequest)
        {
            lock (syncRequests)
            {
                SDOMRequestData reqInfo;
                reqInfo.m_Req = DOMRequest;
                reqInfo.m_pSink = (ItsDOMListener)pSink;
                m_DomTrans[DOMRequest.TransactionId] = reqInfo;

                AddSymbolReq(DOMRequest.SymbolName, AdviseType.Dom, DOMRequest.TransactionId);
            }
        }
        public void RemoveDomReq(int Id)
        {
            lock (syncRequests)
            {
                if (IsContainsDomReq(Id))
                {
                    // The entry is read before removal because the symbol name and the sink are
                    // both needed after m_DomTrans drops it.
                    SDOMRequestData reqInfo = GetDomReq(Id);

                    RemoveSymbol(reqInfo.m_Req.SymbolName, AdviseType.Dom, Id);
                    m_DomTrans.Remove(Id);
                    // The COM reference taken with the sink in AddDomReq is released only after
                    // the request has left both maps.
                    Utils.ReleaseComRef(reqInfo.m_pSink);
                }
            }
        }
        public SDOMRequestData[] GetDomReqs()
        {
            SDOMRequestData[] Res = new SDOMRequestData[m_DomTrans.Values.Count];
            m_DomTrans.Values.CopyTo(Res, 0);
            return Res;
        }

        /// <summary>
        /// Reports whether any symbol still has an attached real-time, status or DOM request.
        /// Historical requests don't count, since they never enter the index.
        /// </summary>
        public bool IsSymbolsAny()
        {
            if (null != m_SymbolsRequest)
            {
                return m_SymbolsRequest.Any();
            }
            return false;
        }

        /// <summary>
        /// Despite its name, this empties all five maps, historical and DOM included. Afterwards
        /// IsSymbolsAny returns false and every IsContains check fails.
        /// </summary>
        public void ClearRT()
        {
            m_RTTrans.Clear();
            m_StatusTrans.Clear();
            m_DomTrans.Clear();
            m_SymbolsRequest.Clear();
            m_HTTrans.Clear();
        }
    }
}
