/*
 * Connects a COM host to a ddfplus real-time quote feed, its historical-data service and an HTTP
 * instrument lookup, all through one event-raising class. Connect builds the feed client, buffers
 * and lookup tables on first use. Subscribe and Unsubscribe edit a pending symbol set that
 * SendRTRequests pushes to the feed. Incoming quotes are batched in an array under rt_lock and
 * handed to OnPriceChanged by a 160 ms timer, or sooner when a batch fills or ages. History
 * requests are assembled per type, tracked by transaction id and answered through record and
 * status callbacks. Symbol lists are fetched over HTTP and streamed into XML fragments, with
 * sl_lock and the Disconnecting event coordinating those callbacks with disconnection.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Timers;
using System.Net;
using System.Threading;
using ddfplus;

namespace belrato
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this class only through IBC_APIInterface.
    /// ComSourceInterfaces makes the public events below fire as COM connection-point events
    /// through the two listed event interfaces.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [GuidAttribute("c1a70828-8fe9-438d-ac2a-fb67866e57cb")]
    [ComSourceInterfaces( typeof(IBC_APIEvents), typeof(IBC_APIHTEvents2))]
    [ComVisible(true)]
    public class BELRATOClass : IBC_APIInterface
    {
        /// <summary>
        /// Events raised back to the host. Each is checked for null before it is raised, so an
        /// unsubscribed host simply receives nothing. Connection events come from the feed status
        /// handler, price batches from UpdateRT, history data from the record handlers and symbol
        /// lists from ReadCallBack.
        /// </summary>
        public event OnConnectionReadyDelegate OnConnectionReady;
        public event OnConnectionErrorDelegate OnConnectionError;
        public event OnConnectionLostDelegate OnConnectionLost;
        public event OnDisconnectedDelegate OnDisconnected;
        public event OnErrorDelegate OnError;
        public event OnPriceChangedDelegate OnPriceChanged;
        public event OnTicksReceivedDelegate OnTicksReceived;
        public event OnMinutesReceivedDelegate OnMinutesReceived;
        public event OnDaysReceivedDelegate OnDaysReceived;
        public event OnHistoryRequestCanceledDelegate OnHistoryRequestCanceled;
        public event OnHistoryRequestCompletedDelegate OnHistoryRequestCompleted;
        public event OnSymbolListDelegate OnSymbolList;

        /// <summary>
        /// Result codes returned by the public int methods: 1 for success, 0 for failure.
        /// </summary>
        private const int RES_OK = 1;
        private const int RES_FAIL = 0;
        /// <summary>
        /// A symbol argument equal to this makes RequestSymbolList skip the by-name lookup and
        /// request only the exchange list.
        /// </summary>
        private const string SYMLIST_ALL = "*";
        /// <summary>
        /// CRYPTO_EXCHANGE is the exchange code used toward the instrument service and
        /// CRYPTO_EXCHANGE_NAME the code the host sees. AddExchanges maps one to the other, and
        /// ReadCallBack swaps the first for the second when it reports an exchange list.
        /// </summary>
        private const string CRYPTO_EXCHANGE = "CRYPTO";
        private const string CRYPTO_EXCHANGE_NAME = "BCCY";
        /// <summary>
        /// A by-name lookup with this exchange is re-issued even when one for the same symbol is
        /// pending, and its state records an empty exchange.
        /// </summary>
        private const string UNK_EXCHANGE = "[Any]";

        /// <summary>
        /// Created in CheckCreated and set to null by Disconnect, so the next Connect builds a
        /// fresh client.
        /// </summary>
        private ddfplus.Client m_client;
        /// <summary>
        /// When null or empty, AssembleRequest calls Connection.RefreshUserInfo instead of copying
        /// credentials and a server into each request.
        /// </summary>
        private string m_sHistoryServer;
        /// <summary>
        /// Real-time subscriptions, keyed and valued by the symbol without its '@' prefix.
        /// UpdateSymbols joins the values into the feed's symbol string.
        /// </summary>
        private Hashtable m_Symbols;
        private UInt16 m_HistoryTimeout;
        private DateTime m_ConnOKTime;
        /// <summary>
        /// Set when m_Symbols changed since the last SendRTRequests, including after a disconnect
        /// or backoff clears it.
        /// </summary>
        private bool m_bNeedUpdate;
        /// <summary>
        /// Running history requests keyed by the Int64 transaction id. Entries leave on cancel, on
        /// a final status or on Disconnect.
        /// </summary>
        private Hashtable m_HistoryRequests;
        /// <summary>
        /// Only the first m_CurRTIndex entries of m_RTData hold quotes awaiting delivery; the array
        /// may be longer. m_CurRTData is filled for each quote before it is stored. All three are
        /// guarded by rt_lock.
        /// </summary>
        private BCRTData[] m_RTData;
        private BCRTData m_CurRTData;
        private int m_CurRTIndex;
        /// <summary>
        /// Calls OnTimedEvent every 160 ms while enabled. Connect enables it and Disconnect
        /// disables it.
        /// </summary>
        private System.Timers.Timer m_RTTimer;
        /// <summary>
        /// Re-entry guard for OnTimedEvent. It is static, so it is shared by every instance of the
        /// class.
        /// </summary>
        private static bool bInTimer = false;
        /// <summary>
        /// Null when no log file could be opened, in which case Log writes nothing.
        /// </summary>
        private StreamWriter m_LogFile;
        /// <summary>
        /// Pending by-name lookups keyed by the looked-up symbol. ReadCallBack also reads it to
        /// filter exchange lists.
        /// </summary>
        private Hashtable m_SymListRequests;
        /// <summary>
        /// Pending exchange-list downloads keyed by the exchange name the host passed.
        /// </summary>
        private Hashtable m_ExchListRequests;
        /// <summary>
        /// Host-to-service names hold only entries registered for conversion. Service-to-host names
        /// hold every registered entry.
        /// </summary>
        private Hashtable m_MCExchToBCExchMap;
        private Hashtable m_BCExchToMCExchMap;
        /// <summary>
        /// Set by StartDisconnect and Disconnect and reset by Connect. HTTP callbacks poll it with
        /// 1 ms waits and stop starting new reads once it is set.
        /// </summary>
        public ManualResetEvent Disconnecting =new ManualResetEvent(false);
        /// <summary>
        /// Serializes the HTTP response and read callbacks with Disconnect and CallGC.
        /// </summary>
        private object sl_lock=new object();
        /// <summary>
        /// Guards the quote buffer, which the feed thread, the timer and the status handler all
        /// touch.
        /// </summary>
        private object rt_lock=new object();

        /// <summary>
        /// Sets defaults only. Collections, the feed client and the timer are created by
        /// CheckCreated inside Connect, so Connect must run before Subscribe, Unsubscribe,
        /// RequestSymbolList or the history requests, which use those collections without creating
        /// them.
        /// </summary>
        public BELRATOClass()
        {
            m_client = null;
            SetHistoryTimeout(30);
            m_bNeedUpdate = false;
            m_HistoryRequests = null;
            m_Symbols = null;
            m_RTData = null;
            m_RTTimer = null;
            m_CurRTIndex = 0;
        }

        /// <summary>
        /// Registers the pairs of host and service exchange names. It runs on every CheckCreated,
        /// but Hashtable indexer assignment replaces existing keys, so repeated runs leave the same
        /// contents. CXMI is registered for the reverse direction only.
        /// </summary>
        private void AddExchanges()
        {
            AddExchange("CME", "XCME",true);
            AddExchange("GLOBEX", "GBLX",true);
            AddExchange("CXMI","CXMI",false);
            AddExchange("NYSE","XNYS",true);
            AddExchange("NASDAQ","XNAS",true);
            AddExchange("AMEX","XASE",true);
            AddExchange("CFE","XCBF",true);
            AddExchange("WCE","XWCE",true);
            AddExchange("NYMEX","XNYM",true);
            AddExchange( CRYPTO_EXCHANGE_NAME, CRYPTO_EXCHANGE,true );
        }

        /// <summary>
        /// For example, AddExchange("CME","XCME",true) stores CME→XCME and XCME→CME. With false
        /// only XCME→CME-style reverse entries are stored, so a request for that name is sent
        /// unchanged while the name in returned XML still maps back.
        /// </summary>
        private void AddExchange(string MCExch,string BCExch,bool ConvReqName)
        {
            if (ConvReqName)
            {
                m_MCExchToBCExchMap[MCExch] = (object)BCExch;
            }
            m_BCExchToMCExchMap[BCExch] = (object)MCExch;
        }
        /// <summary>
        /// Truncates the buffer to its valid count, hands it to OnPriceChanged and then shrinks it
        /// to length 0 so the next quote regrows it. Exceptions from the host handler are
        /// swallowed. For example, a 60-slot array holding 37 quotes is delivered as 37 entries.
        /// </summary>
        private void UpdateRT()
        {
            lock (rt_lock)
            {
                if (m_RTData.Length > 0 && OnPriceChanged != null)
                {
                    Array.Resize(ref m_RTData, m_CurRTIndex);
                    try
                    {
                        OnPriceChanged(m_RTData);
                    }
                    catch (Exception ex)
                    {
                    }
                    // An empty array makes _client_NewQuote grow it by 30 slots on the next stored
                    // quote.
                    Array.Resize(ref m_RTData, 0);
                }
                // The count is reset even when no handler is attached, so buffered quotes are
                // discarded in that case.
                m_CurRTIndex = 0;
            }
        }
        /// <summary>
        /// If a previous tick is still inside UpdateRT, this tick is skipped rather than queued
        /// behind it.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (bInTimer == true)
                return;
            bInTimer = true;
            UpdateRT();
            bInTimer = false;
        }
        /// <summary>
        /// The timer is null until CheckCreated runs, so starting or stopping it before then does
        /// nothing.
        /// </summary>
        private void StartRTTimer()
        {
            if (m_RTTimer != null)
                m_RTTimer.Enabled = true;
        }
        private void StopRTTimer()
        {
            if (m_RTTimer != null)
                m_RTTimer.Enabled = false;
        }
        /// <summary>
        /// Returns RES_FAIL only when CheckCreated fails. RES_OK means the settings were applied,
        /// not that the feed connected; the outcome arrives later through the status handler as
        /// OnConnectionReady, OnConnectionError or OnConnectionLost.
        /// </summary>
        public int Connect(string strServer, UInt16 numPort, string strLogin, string strPassword)
        {
            int bRes = (int)RES_FAIL;
            if ( CheckCreated() == false)
                return bRes;

            // Resetting Disconnecting lets HTTP reads chain again after an earlier StartDisconnect
            // or Disconnect.
            StartRTTimer(); 
            Disconnecting.Reset();

            // Connection is a static settings object of the ddfplus library. AssembleRequest later
            // copies these credentials into history requests. An empty server string selects Auto
            // mode, and the port is then ignored.
            Connection.Username = strLogin;
            Connection.Password = strPassword;
            if (strServer.Length > 0)
            {
                Connection.Server = strServer;
                Connection.Port = numPort;
                Connection.Mode = ConnectionMode.Specified;
            }
            else
            {
                Connection.Mode = ConnectionMode.Auto;
            }
            // Removing the handler before adding it keeps exactly one subscription across repeated
            // Connect calls. Removing a delegate that is not attached does nothing.
            Connection.StatusChange -= new Connection.StatusChangeEventHandler(_client_StatusChangeEventHandler);
            Connection.StatusChange += new Connection.StatusChangeEventHandler(_client_StatusChangeEventHandler);
            bRes = (int)RES_OK;
            return bRes;
        }

        /// <summary>
        /// Passing an empty string restores the RefreshUserInfo path in AssembleRequest.
        /// </summary>
        public int SetHistoryServer(string strServer)
        {
            m_sHistoryServer = strServer;
            return (int)RES_OK;
        }
        /// <summary>
        /// The constructor stores 30 here.
        /// </summary>
        public int SetHistoryTimeout(UInt16 Timeout)
        {
            m_HistoryTimeout = Timeout;
            return (int)RES_OK;
        }
        /// <summary>
        /// Holding sl_lock keeps the forced collection from overlapping an HTTP callback.
        /// </summary>
        public void CallGC()
        {
            lock (sl_lock)
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }
        /// <summary>
        /// By-name lookups are aborted at once. Each exchange download first gets up to 5000 ms to
        /// signal allDone, and a timeout is only logged. Abort errors are logged, not rethrown.
        /// Both tables end up null and are recreated by CheckCreated on the next Connect.
        /// </summary>
        private void ClearSymReqs()
        {
            if (m_SymListRequests != null)
            {

                foreach (SymListRequestState myRequestState in m_SymListRequests.Values)
                {
                    try
                    {
                        myRequestState.request.Abort();
                    }
                    catch (Exception ee)
                    {
                        Log(ee.Message);
                    }
                }
                m_SymListRequests.Clear();
                m_SymListRequests = null;
            }
            if (m_ExchListRequests != null)
            {
                foreach (SymListRequestState myRequestState in m_ExchListRequests.Values)
                {
                    try
                    {
                        if (false == myRequestState.allDone.WaitOne(5000))
                        {
                            Log("!!!!!!!!ACTIVE_READ");
                        }
                        myRequestState.request.Abort();
                    }
                    catch (Exception ee)
                    {
                        Log(ee.Message);
                    }
                }
                m_ExchListRequests.Clear();
                m_ExchListRequests = null;
            }
        }
        /// <summary>
        /// A non-blocking probe. It sets Disconnecting so ReadCallBack stops chaining reads, then
        /// returns RES_FAIL as soon as any pending request's allDone is still unsignaled after 1
        /// ms. A host can call it repeatedly until it returns RES_OK and then call Disconnect.
        /// </summary>
        public int StartDisconnect()
        {
            Log("Disconnecting..");
            Disconnecting.Set();
            if (m_SymListRequests != null)
            {
                foreach (SymListRequestState myRequestState in m_SymListRequests.Values)
                {
                    if (false == myRequestState.allDone.WaitOne(1))
                    {
                        return (int)RES_FAIL;
                    }
                }
            }
            if (m_ExchListRequests != null)
            {
                foreach (SymListRequestState myRequestState in m_ExchListRequests.Values)
                {
                    if (false == myRequestState.allDone.WaitOne(1))
                    {
                        return (int)RES_FAIL;
                    }
                }
            }
            return (int)RES_OK;
        }

        /// <summary>
        /// Disconnecting is set before sl_lock is taken, so a callback waiting on the lock sees it
        /// and starts no new read. Under the lock the timer stops, history entries are dropped
        /// without calling Cancel, subscriptions are cleared and HTTP requests are aborted, before
        /// the client is released.
        /// </summary>
        public int Disconnect()
        {
            Disconnecting.Set();
            lock (sl_lock)
            {
                StopRTTimer();
                if (m_HistoryRequests != null)
                {
                    m_HistoryRequests.Clear();
                }
                if (m_Symbols != null)
                    m_Symbols.Clear();
                ClearSymReqs();
                if (m_client != null)
                {
                    // Clears the feed's symbol string before the client reference is dropped.
                    SetSymbols("");
                    m_client = null;
                }
            }
            return RES_OK;
        }
        /// <summary>
        /// Ignored when no client exists.
        /// </summary>
        private void SetSymbols(string sSymbols)
        {
            if (m_client != null)
                m_client.Symbols = sSymbols;
        }

        /// <summary>
        /// For example, m_Symbols holding ESZ4 and CLF5 yields "ESZ4,CLF5", in Hashtable
        /// enumeration order. Quote and error handlers are attached only when the client's string
        /// goes from empty to non-empty, and are detached when the new string is empty, so changes
        /// between non-empty lists do not add duplicate handlers.
        /// </summary>
        private bool UpdateSymbols()
        {
            string sSymbols = "";
            foreach (string Symbol in m_Symbols.Values)
            {
                if (sSymbols.Length > 0)
                {
                    sSymbols += ",";
                }
                sSymbols += Symbol;
            }
            if (m_client.Symbols.Length == 0 && sSymbols.Length > 0)
            {
                m_client.NewQuote += new ddfplus.Client.NewQuoteEventHandler(_client_NewQuote);
                m_client.Error += new ddfplus.Client.ErrorEventHandler(_client_ErrorEventHandler);
            }
            else if (sSymbols.Length == 0)
            {
                m_client.Error -= new ddfplus.Client.ErrorEventHandler(_client_ErrorEventHandler);
                m_client.NewQuote -= new ddfplus.Client.NewQuoteEventHandler(_client_NewQuote);
            }

            SetSymbols(sSymbols);
            return true;
        }
        private static string GetReqSymbol(string Symb, ref bool bContFut)
        {
            bContFut = false;
            string Symbol=Symb;
            if (Symbol.Length > 0 && Symbol[0] == '@')
            {
                Symbol = Symbol.Substring(1);
                bContFut = true;
            }
            return Symbol;
        }
        public int Subscribe(string strContract)
        {
            int bRes = (int)RES_FAIL;
            bool bIsContFut = false;
            string Symbol = GetReqSymbol( strContract,ref bIsContFut);
            if (m_Symbols.Contains(Symbol) == false)
            {
                m_Symbols[Symbol] = (object)Symbol;
                m_bNeedUpdate = true;
                bRes = (int)RES_OK;
            }
            return bRes;
        }

        /// <summary>
        /// Mirrors Subscribe: returns RES_FAIL for a symbol that is not subscribed, and the removal
        /// reaches the feed only through SendRTRequests.
        /// </summary>
        public int Unsubscribe(string strContract)
        {
            int bRes = (int)RES_FAIL;
            bool bIsContFut = false;
            string Symbol = GetReqSymbol(strContract, ref bIsContFut);
            if (m_Symbols.Contains(Symbol) == true)
            {
                m_Symbols.Remove(Symbol);
                m_bNeedUpdate = true;
                bRes = (int)RES_OK;
            }
            return bRes;
        }
        /// <summary>
        /// Rebuilds the feed's symbol string once per batch of changes. Calling it again without
        /// changes does nothing.
        /// </summary>
        public int SendRTRequests()
        {
            if (m_bNeedUpdate == true)
            {
                m_bNeedUpdate = false;
                UpdateSymbols();
            }
            return RES_OK;
        }

        /// <summary>
        /// Runs when BeginGetResponse completes. It does nothing when both request tables are empty
        /// or a disconnect has been flagged. Otherwise it takes the response stream and starts the
        /// first read of up to 1048576 bytes into bufferRead, with ReadCallBack continuing the
        /// chain. WebExceptions are logged and other exceptions are swallowed.
        /// </summary>
        private void RespCallback(IAsyncResult asynchronousResult)
        {
            lock (sl_lock)
            {
                try
                {
                    if (m_SymListRequests.Count > 0 || m_ExchListRequests.Count > 0)
                    {
                        if (false == Disconnecting.WaitOne(1))
                        {
                            // State of request is asynchronous.
                            SymListRequestState myRequestState = (SymListRequestState)asynchronousResult.AsyncState;
                            HttpWebRequest myWebRequest = myRequestState.request;

                            // End the Asynchronous response.
                            WebResponse res = myWebRequest.GetResponse();
                            myRequestState.responseStream = res.GetResponseStream();

                            // allDone is reset before the read so StartDisconnect and ClearSymReqs
                            // see a read in progress until ReadCallBack sets it again.
                            myRequestState.allDone.Reset();
                            // Read the response into a Stream object.
                            myRequestState.responseStream.BeginRead(myRequestState.bufferRead, 0, 1048576, new AsyncCallback(ReadCallBack), myRequestState);
                        }
                    }

                }
                catch (WebException ee)
                {
                    Log("RespCallback WebException raised! " + ee.Message);
                }
                catch (Exception ee)
                { }
            }
        }
        /// <summary>
        /// Returns "" for an absent attribute.
        /// </summary>
        private static string GetAttrAsStr(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
                return node.Attributes[name].Value;
            return "";
        }
        /// <summary>
        /// Returns the first character, or def_val when the attribute is absent or empty. For
        /// example, "F" gives 'F' and "" gives def_val.
        /// </summary>
        private static char GetAttrAsChar(XmlNode node, string name, char def_val)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr != null && attr.Value.Length > 0)
                return attr.Value[0];
            return def_val;
        }
        /// <summary>
        /// Parses with the current culture and returns 0 when the attribute is absent. A malformed
        /// value throws to the caller.
        /// </summary>
        private static double GetAttrAsDouble(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
                return double.Parse(node.Attributes[name].Value);
            return 0;
        }
        /// <summary>
        /// Same pattern as GetAttrAsDouble: 0 when absent, and an exception on malformed text.
        /// </summary>
        private static int GetAttrAsInt(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
                return int.Parse(node.Attributes[name].Value);
            return 0;
        }
        /// <summary>
        /// Parses with en-US rules, converts to UTC (a value with no zone is taken as local time)
        /// and subtracts six hours. For example, a value that parses to 12:00 UTC becomes 06:00. A
        /// result outside the range checked below becomes DateTime(0), and an absent attribute
        /// yields the current local time.
        /// </summary>
        private static DateTime GetAttrAsDate(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
            {
                DateTime dt;
                DateTime tt = DateTime.Parse(node.Attributes[name].Value, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                dt = tt.ToUniversalTime().AddHours(-6);
                if (dt < (new DateTime(2000, 1, 1)) || dt>(new DateTime(2078, 1, 1)))
                {
                     dt= new DateTime(0);
                }
                return dt;
            }
            return System.DateTime.Now;
        }
        /// <summary>
        /// Tries the channel name first, then the MIC, and otherwise returns the channel unchanged.
        /// For example, channel GBLX gives GLOBEX; an unknown channel with MIC XNYS gives NYSE; if
        /// neither is mapped, the channel text is returned.
        /// </summary>
        private string GetMCExchangeName(string Exchange, string strExchangeMic)
        {
            string ExchCode = Exchange;
            if (m_BCExchToMCExchMap.ContainsKey(Exchange))
            {
                ExchCode = (string)m_BCExchToMCExchMap[Exchange];
            }
            else if (m_BCExchToMCExchMap.ContainsKey(strExchangeMic))
            {
                ExchCode = (string)m_BCExchToMCExchMap[strExchangeMic];
            }
            return ExchCode;
        }

        /// <summary>
        /// Uses only the conversion entries. For example, CME gives XCME, while CXMI and
        /// unregistered names come back unchanged.
        /// </summary>
        private string GetBCExchangeName(string Exchange)
        {
            string ExchCode = Exchange;
            if (m_MCExchToBCExchMap.ContainsKey(Exchange))
            {
                ExchCode = (string)m_MCExchToBCExchMap[Exchange];
            }
            return ExchCode;
        }

        /// <summary>
        /// Accumulates ASCII text across chained reads in requestData. Each time the text holds at
        /// least one complete instrument element, that part is parsed and reported through
        /// OnSymbolList and the rest is carried over. Reads keep chaining while OnSymbolList has a
        /// handler and no disconnect is flagged. A zero-byte read ends the request.
        /// </summary>
        private void ReadCallBack(IAsyncResult asyncResult)
        {
            lock (sl_lock)
            {
                // Disconnect nulls the tables and an emptied pair means no request is pending; in
                // either case the callback leaves without touching the stream.
                if (m_SymListRequests == null && m_ExchListRequests == null)
                    return;

                if (m_SymListRequests.Count == 0 && m_ExchListRequests.Count == 0)
                    return;
                Log("ReadCallBack: " + System.Threading.Thread.CurrentThread.ManagedThreadId);
                try
                {
                    // Fetch the State object.
                    SymListRequestState myRequestState = (SymListRequestState)asyncResult.AsyncState;
                    Stream resStream = myRequestState.responseStream;
                    int read = 0;
                    try
                    {
                        // A failed EndRead leaves read at 0, which sends control to the
                        // end-of-stream branch.
                        read = resStream.EndRead(asyncResult);
                    }
                    catch (Exception ee) { }
                    Log("ReadCallBack: " + System.Threading.Thread.CurrentThread.ManagedThreadId + " read= " + read);
                    // Read the Text response
                    if (read > 0)
                    {
                        myRequestState.requestData.Append(ASCIIEncoding.ASCII.GetString(myRequestState.bufferRead, 0, read));
                        string str = myRequestState.requestData.ToString();
                        // ind is the first opening instrument tag and rind the last "/>". Both
                        // must be present before anything is parsed; otherwise the text simply
                        // waits for more data.
                        int ind = str.IndexOf("<instrument ");
                        int rind = str.LastIndexOf("/>");
                        if (-1 != ind && -1 != rind)
                        {
                            Log("MSG= " + str);
                            // The text after the last "/>" moves into a fresh builder, so an
                            // element cut off by the buffer boundary is completed by the next
                            // read.
                            myRequestState.requestData = new System.Text.StringBuilder("");
                            myRequestState.requestData.Append(str.Substring( rind+2));
                            Log("OST= " + myRequestState.requestData.ToString());
                            // The parsed span runs from the first opening tag through the last
                            // "/>", plus one further character when more text follows. Otherwise
                            // it runs to the end of the text.
                            str = (rind + 3 < str.Length) ? str.Substring(ind, (rind - ind + 3)) : str.Substring(ind);
                            Log("DATA= " + str);
                            XmlDocument doc = new XmlDocument();
                            try
                            {
                                // Several sibling elements are not a valid document on their own,
                                // so they are wrapped in one root element. A parse failure is only
                                // logged.
                                str = "<instruments>" + str + "</instruments>";
                                doc.LoadXml(str);
                            }
                            catch (Exception ex)
                            {
                                Log("SL LOAD XML EXC= " + ex.Message);
                            }
                            XmlNodeList contracts = doc.GetElementsByTagName("instrument");
                            BCContractData[] aContracts = new BCContractData[contracts.Count];
                            int i = 0;
                            foreach (XmlNode node in contracts)
                            {
                                // Elements without symbol_ddf are skipped entirely.
                                if (node.Attributes["symbol_ddf"] != null)
                                {
                                    Log(GetAttrAsStr(node, "guid") + " base_code= " + GetAttrAsStr(node, "base_code") + " symbol_ddf= " + GetAttrAsStr(node, "symbol_ddf") + " exchange= " + GetAttrAsStr(node, "exchange_channel") + " exchangemic= " + GetAttrAsStr(node, "exchange") + " mc_exch= " + GetMCExchangeName( GetAttrAsStr(node, "exchange_channel"), GetAttrAsStr(node, "exchange")));
                                    BCContractData ContrDName = new BCContractData();
                                    // Fields are read in order. The first attribute that fails to
                                    // parse ends the assignments, leaving later fields at their
                                    // defaults, and the contract is still considered below.
                                    try
                                    {
                                        ContrDName.m_Symbol = GetAttrAsStr(node, "symbol_ddf");
                                        ContrDName.m_Description = GetAttrAsStr(node, "symbol_description");
                                        ContrDName.m_ExchangeCode = GetMCExchangeName(GetAttrAsStr(node, "exchange_channel"), GetAttrAsStr(node, "exchange"));
                                        ContrDName.m_ExpMonth = GetAttrAsChar(node, "symbol_ddf_expire_month", '\0');
                                        ContrDName.m_PointValue = GetAttrAsDouble(node, "point_value");
                                        ContrDName.m_TickIncr = GetAttrAsInt(node, "tick_increment");
                                        ContrDName.m_UnitCode = GetAttrAsInt(node, "unit_code");
                                        ContrDName.m_ExpDate = GetAttrAsDate(node, "symbol_expire");
                                        // base_code is read only for crypto contracts, defaulting
                                        // to '8' when absent or empty.
                                        if (CRYPTO_EXCHANGE_NAME == ContrDName.m_ExchangeCode)
                                        {
                                            ContrDName.m_BaseCode = GetAttrAsChar(node, "base_code", '8');
                                        }
                                    }
                                    catch (Exception eeee)
                                    {
                                    }
                                    // By-name lookups keep every contract. An exchange list, whose
                                    // symbol is empty, skips a contract when a by-name lookup for
                                    // that symbol exists and has already counted results.
                                    if (myRequestState.symbol.Length > 0 || (myRequestState.symbol.Length == 0 && (!m_SymListRequests.ContainsKey(ContrDName.m_Symbol) || ((SymListRequestState)m_SymListRequests[ContrDName.m_Symbol]).count == 0)))
                                    {
                                        myRequestState.count++;
                                        aContracts[i++] = ContrDName;
                                    }
                                }
                            }
                            // count accumulates over all batches of the request, so a later batch
                            // with nothing kept still sends its array once earlier batches found
                            // contracts. A CRYPTO exchange is reported under the host's name.
                            if (OnSymbolList != null)
                            {
                                OnSymbolList(myRequestState.symbol, CRYPTO_EXCHANGE==myRequestState.exchange?CRYPTO_EXCHANGE_NAME:myRequestState.exchange, myRequestState.count > 0 ? aContracts : (BCContractData[])(new BCContractData[0]));
                            }
                        }
                        //continue reading
                        if (OnSymbolList != null)
                        {
                            if (false == Disconnecting.WaitOne(1))
                            {
                                myRequestState.allDone.Reset();
                                resStream.BeginRead(myRequestState.bufferRead, 0, 1048576, new AsyncCallback(ReadCallBack), myRequestState);
                            }
                            else
                            {
                                // On disconnect the stream's read timeout drops to 1 ms and
                                // allDone is set, so StartDisconnect and ClearSymReqs stop waiting
                                // on this request.
                                Log("DISCONNECTED");
                                resStream.ReadTimeout = 1;
                                myRequestState.allDone.Set();
                                Log("DISCONNECTED FIN");
                            }
                        }
                    }
                    else
                    {
                        // Completion is marked only when more than one character was left over.
                        // Exchange lists then get one more OnSymbolList call with no contracts
                        // after their data. allDone is set only in this branch.
                        if (myRequestState.requestData.Length > 1)
                        {
                            myRequestState.completed = true;
                            if (myRequestState.symbol.Length == 0 && OnSymbolList != null)
                            {
                                OnSymbolList(myRequestState.symbol, myRequestState.exchange, (BCContractData[])(new BCContractData[0]));
                            }

                            myRequestState.allDone.Set();
                        }
                        // The stream is closed and the state is removed from the exchange table
                        // under its exchange key.
                        resStream.Close();
                        m_ExchListRequests.Remove(myRequestState.exchange);

                    }
                }
                catch (WebException e)
                {
                    Log("ReadCallBack WebException raised! " + e.Message);
                }
                catch (Exception e)
                { 

                }
                Log("ReadCallBackEND: " + System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Starts a new lookup only when none is pending for the symbol, or when the exchange is
        /// "[Any]", which replaces the stored state. The state is stored before the request starts,
        /// so the callbacks find the table non-empty. Returns RES_OK also when skipped, and
        /// RES_FAIL only when building or starting the request throws.
        /// </summary>
        private int RequestSymbolListByName(string strSymbol, string strExchange)
        {
            int bRes = (int)RES_FAIL;
            //Create a temporary state object and put it in the hashtable
            //this is to better track the objects in the cache and allows us to
            //access the cached object directly

            try
            {
                if (!m_SymListRequests.ContainsKey(strSymbol) || strExchange == UNK_EXCHANGE)
                {
                    SymListRequestState myState = new SymListRequestState();
                    m_SymListRequests[strSymbol] = myState;

                    // The query is "?lookup=" plus the symbol, appended to the base address
                    // returned by InstrumentsUrl.Get; the literal argument is what that call
                    // receives. Responses may be gzip-compressed.
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(InstrumentsUrl.Get("http://extras.ddfplus.com/instruments/") + "?lookup=" + strSymbol);
                    req.AutomaticDecompression = DecompressionMethods.GZip;
                    myState.request = req;
                    myState.symbol = strSymbol;
                    // This exchange value is what ReadCallBack reports back with the list.
                    myState.exchange = strExchange == UNK_EXCHANGE ? "" : strExchange;

                    //now create an asyncrhonous request to get the page
                    AsyncCallback respCallback = new AsyncCallback(RespCallback);
                    req.BeginGetResponse(respCallback, myState);
                }
                bRes = (int)RES_OK;
            }
            catch (WebException e)
            {
                Log("RequestSymbolList WebException raised! " + e.Message);
            }
            catch (Exception e)
            {
            }
            return bRes;
        }
        /// <summary>
        /// Allows one pending download per exchange name. Returns RES_OK also when a download is
        /// already pending, and RES_FAIL only when building or starting the request throws.
        /// </summary>
        private int RequestSymbolListByExchange(string strExchange)
        {
            int bRes = (int)RES_FAIL;
            //Create a temporary state object and put it in the hashtable
            //this is to better track the objects in the cache and allows us to
            //access the cached object directly

            try
            {
                if (!m_ExchListRequests.ContainsKey(strExchange))
                {
                    SymListRequestState myState = new SymListRequestState();
                    m_ExchListRequests[strExchange] = myState;

                    string sExch = GetBCExchangeName(strExchange);
                    // CXMI,XCME,GBLX, BCCY
                    string sExchArg =((sExch != strExchange && 'X' == sExch[0]) || CRYPTO_EXCHANGE_NAME == sExch) ? "exchangemic=" + sExch : "exchange=" + sExch;
                    Log("RequestSymbolListByExchange: " + sExchArg);

                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(InstrumentsUrl.Get("http://extras.ddfplus.com/instruments/") + "?" + sExchArg);
                    req.AutomaticDecompression = DecompressionMethods.GZip;
                    myState.request = req;
                    myState.exchange = strExchange;


                    //now create an asyncrhonous request to get the page
                    AsyncCallback respCallback = new AsyncCallback(RespCallback);
                    req.BeginGetResponse(respCallback, myState);
                }
                bRes = (int)RES_OK;
            }
            catch (WebException e)
            {
                Log("RequestSymbolList WebException raised! " + e.Message);
            }
            catch (Exception e)
            {
            }
            return bRes;
        }
        /// <summary>
        /// "*" skips the by-name lookup and a non-empty exchange adds an exchange download, so both
        /// can run for one call. Always returns RES_OK; failures of the individual starts are not
        /// reported here.
        /// </summary>
        public int RequestSymbolList(string strSymbol, string strExchange)
        {
            int bRes = (int)RES_FAIL;

            Log("RequestSymbolList Symbol= " + strSymbol + " Exchange= " + strExchange);

            if (SYMLIST_ALL != strSymbol)
            {
                RequestSymbolListByName(strSymbol, strExchange);
            }
            if (strExchange.Length > 0)
            {
                RequestSymbolListByExchange(strExchange);
            }
            bRes = (int)RES_OK;
            return bRes;
        }

        /// <summary>
        /// Minute requests use the nearby-minute class for '@' symbols and the plain minute class
        /// otherwise. Tick requests use the tick class, and every other type is an end-of-day
        /// request whose data kind depends on the continuous flag. The '@' is stripped from the
        /// symbol sent, and the common settings below are applied to every type.
        /// </summary>
        ddfplus.Historical.Client.Request AssembleRequest(long TransID, string Symb, string Exch, EHistoryRequestType HTType, DateTime StartTime, DateTime FinishTime)
        {
            ddfplus.Historical.Client.Request request = null;
            bool bIsContFut = false;
            string Symbol = GetReqSymbol( Symb, ref bIsContFut);
            if (EHistoryRequestType.HT_Minute == HTType)
            {
                if (bIsContFut)
                {
                    CBC_HistoryNearbyMinuteRequest cbRequest = new CBC_HistoryNearbyMinuteRequest();
                    cbRequest.SetTransID(TransID);
                    request = cbRequest;
                }
                //default
                if (request == null)
                {
                    CBC_HistoryMinuteRequest cbRequest = new CBC_HistoryMinuteRequest();
                    cbRequest.SetTransID(TransID);
                    request = cbRequest;
                }
            }
            else if (EHistoryRequestType.HT_Tick == HTType)
            {
                CBC_HistoryTickRequest cbRequest = new CBC_HistoryTickRequest();
                cbRequest.SetTransID(TransID);
                request = cbRequest;
            }
            else//EODRequest
            {
                // Enum.Parse with ignoreCase true picks the enum member named by the string.
                ddfplus.Historical.Client.EODData enType = (ddfplus.Historical.Client.EODData)Enum.Parse(typeof(ddfplus.Historical.Client.EODData), (bIsContFut ? "dailynearest" : "daily"), true);
                CBC_HistoryEODRequest cbRequest = new CBC_HistoryEODRequest(enType);
                cbRequest.SetTransID(TransID);
                request = cbRequest;
            }

            // With no history server set, the library refreshes user information; otherwise the
            // stored credentials and server are copied into the request.
            string sHistoryServer = m_sHistoryServer;
            if (String.IsNullOrEmpty(sHistoryServer) == true)
            {
                Connection.RefreshUserInfo();
            }
            else
            {
                request.Username = Connection.Username;
                request.Password = Connection.Password;
                request.Server = sHistoryServer;
            }
            request.Symbol = Symbol;
            // Nearby-minute requests are tested first. Both minute kinds get a 1-minute interval,
            // and tick requests get an empty session filter.
            if (request is ddfplus.Historical.Client.NearbyMinuteRequest)
            {
                ((ddfplus.Historical.Client.MinuteRequest)(ddfplus.Historical.Client.NearbyMinuteRequest)request).Interval = 1;
            }
            else if (request is ddfplus.Historical.Client.MinuteRequest)
            {
                ((ddfplus.Historical.Client.MinuteRequest)request).Interval = 1;
            }
            else if (request is ddfplus.Historical.Client.TickRequest)
            {
                ((ddfplus.Historical.Client.TickRequest)request).SessionFilter = "";
            }

            // Every request downloads CSV in ascending order, with gzip and deflate enabled and
            // batches of 10000 in megabyte units.
            request.Timeout = 0;
            request.Start = StartTime;
            request.End = FinishTime;
            request.DownloadFormat = ddfplus.Historical.Client.DownloadFormat.Csv;

            request.ServerBufferSize = 0;
            request.GZip = true;
            request.Deflate = true;
            request.MaxRecords = 0;

            request.SortOrder = ddfplus.Historical.Client.SortOrder.Ascending;
            // Timestamp normalization is turned off only for the exchange arguments "CXE" and
            // "EURNXT_EQ_PT". Every other value, including an empty one, turns it on.
            bool bNormalizeTimestamps = (Exch != "CXE" && Exch != "EURNXT_EQ_PT") ? true : false;
            request.Properties["normalizetimestamps"] = bNormalizeTimestamps;
            request.BatchUnits = ddfplus.Historical.Client.BatchUnits.Megabytes;
            request.BatchSize = 10000;

            return request;
        }

        /// <summary>
        /// Handlers are attached before BeginResponse so the request has its listeners when it
        /// starts. Nearby-minute requests are tested before plain minute ones so they get the
        /// intraday handler, which forwards to the minute handler. Returns RES_FAIL only for a null
        /// request.
        /// </summary>
        int StartHistoryRequest(long TransID, ddfplus.Historical.Client.Request request)
        {
            if (request != null)
            {
                request.StatusChange += new ddfplus.Historical.Client.Request.StatusChangeEventHandler(_history_client_OnStatusChange);
                //handle request type-specific events
                if (request is ddfplus.Historical.Client.EODRequest)//EODRequest
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewEODRecord);
                }
                else if (request is ddfplus.Historical.Client.NearbyMinuteRequest)//NearbyMinuteRequest
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewIntradayRecord);
                }
                else if (request is ddfplus.Historical.Client.MinuteRequest)//MinuteRequest
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewMinute);
                }
                else if (request is ddfplus.Historical.Client.TickRequest)//TickRequest
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewTick);
                }
                else if (request is ddfplus.Historical.Client.LatestMinutesRequest)//LatestMinutesRequest
                {
                    request.NewRecord += new ddfplus.Historical.Client.Request.NewRecordEventHandler(_history_client_OnNewIntradayRecord);
                }
                request.BeginResponse();
                // Stored under its transaction id, so a later request with the same id replaces
                // the entry.
                m_HistoryRequests[TransID] = request;
                return RES_OK;
            }
            return RES_FAIL;
        }
        /// <summary>
        /// Builds and starts a tick request, returning StartHistoryRequest's code. Ticks arrive
        /// through OnTicksReceived.
        /// </summary>
        public int RequestTicks(Int64 TransID, string strContract, string strExchange, DateTime StartTime, DateTime FinishTime)
        {
            ddfplus.Historical.Client.Request request = AssembleRequest( TransID,strContract, strExchange, EHistoryRequestType.HT_Tick, StartTime, FinishTime);
            int iRes=StartHistoryRequest(TransID,request);
            return iRes;
        }

        /// <summary>
        /// Builds and starts a minute request; an '@' symbol becomes a nearby-minute request. Bars
        /// arrive through OnMinutesReceived.
        /// </summary>
        public int RequestMinutes(Int64 TransID, string strContract, string strExchange, DateTime StartTime, DateTime FinishTime)
        {
            ddfplus.Historical.Client.Request request = AssembleRequest(TransID,strContract, strExchange, EHistoryRequestType.HT_Minute, StartTime, FinishTime);
            int iRes=StartHistoryRequest(TransID,request);
            return iRes;
        }

        /// <summary>
        /// Builds and starts an end-of-day request; an '@' symbol selects the nearest-contract data
        /// kind. Bars arrive through OnDaysReceived.
        /// </summary>
        public int RequestDays(Int64 TransID, string strContract, string strExchange, DateTime StartTime, DateTime FinishTime)
        {
            ddfplus.Historical.Client.Request request = AssembleRequest(TransID,strContract, strExchange, EHistoryRequestType.HT_Day, StartTime, FinishTime);
            int iRes=StartHistoryRequest(TransID,request);
            return iRes;
        }

        /// <summary>
        /// Cancels and forgets a known request and ignores an unknown id; RES_OK is returned either
        /// way. A Canceled status later removes the id again, and Hashtable.Remove of a missing key
        /// does nothing.
        /// </summary>
        public int CancelHistoryRequest(Int64 TransID)
        {
            int bRes = (int)RES_OK;
            if (m_HistoryRequests.Contains(TransID) == true)
            {
                ddfplus.Historical.Client.Request request = (ddfplus.Historical.Client.Request)m_HistoryRequests[TransID];
                request.Cancel();
                m_HistoryRequests.Remove(TransID);
                bRes = (int)RES_OK;
            }
            return bRes;
        }

        /// <summary>
        /// Forces a garbage collection through CallGC and returns RES_OK.
        /// </summary>
        public int OnDestroy()
        {
            int bRes = (int)RES_OK;
            CallGC();
            bRes = (int)RES_OK;
            return bRes;
        }
        /// <summary>
        /// Connected records the time used by the quote handler's 40-second window and raises
        /// OnConnectionReady. Disconnected and Backoff flush buffered quotes, clear subscriptions
        /// and flag an update, so the next SendRTRequests rebuilds the symbol string from whatever
        /// m_Symbols then holds. Error only flushes and raises OnConnectionError.
        /// </summary>
        private void _client_StatusChangeEventHandler(object sender, ddfplus.Net.StatusChangeEventArgs e)
        {
            ddfplus.Net.Status CurStatus = e.NewStatus;
            if (ddfplus.Net.Status.Connected == CurStatus) // connected
            {
                m_ConnOKTime = DateTime.UtcNow;
                if (OnConnectionReady != null)
                {
                    OnConnectionReady();
                }
            }
            else if (CurStatus == ddfplus.Net.Status.Disconnected) // disconnected
            {
                UpdateRT();
                m_bNeedUpdate = true;
                if (m_Symbols != null)
                    m_Symbols.Clear();
                if (OnDisconnected != null)
                {
                    OnDisconnected();
                }

            }
            else if (ddfplus.Net.Status.Error == CurStatus) // connection error
            {
                UpdateRT();
                if (OnConnectionError != null)
                {
                    OnConnectionError();
                }
            }
            else if (ddfplus.Net.Status.Backoff == CurStatus) // connection lost
            {
                UpdateRT();
                m_bNeedUpdate = true;
                if (m_Symbols != null)
                    m_Symbols.Clear();
                if (OnConnectionLost != null)
                {
                    OnConnectionLost();
                }
            }
        }

        /// <summary>
        /// Reads the "combined" session of each quote. For 40 seconds after Connected, any symbol
        /// the feed sends is added to m_Symbols, which refills the set cleared on a disconnect or
        /// backoff. Exceptions anywhere in the handler are swallowed.
        /// </summary>
        private void _client_NewQuote(object sender, ddfplus.Client.NewQuoteEventArgs e)
        {
            try
            {
                ddfplus.Quote objQuote = e.Quote;
                ddfplus.Session objSession = objQuote != null ? objQuote.Sessions["combined"] : null;
                DateTime now = DateTime.UtcNow;
                if (objQuote != null)
                {
                    if (m_ConnOKTime.AddSeconds(40) > now)
                    {
                        if (!m_Symbols.Contains(objQuote.Symbol))
                        {
                            m_Symbols[objQuote.Symbol] = objQuote.Symbol;
                        }
                    }
                    else
                    {
                        // If the clock stepped back so the connect time lies in the future, it is
                        // clamped to now, which keeps the window at no more than 40 seconds.
                        if (m_ConnOKTime > now)
                            m_ConnOKTime = now;
                    }
                    // A quote is buffered only when it carries the session and a price handler is
                    // attached.
                    if (objSession != null && OnPriceChanged != null)
                    {
                        m_CurRTData.m_Symbol = objQuote.Symbol;
                        m_CurRTData.m_Element = objQuote.Element;
                        m_CurRTData.m_Last = objSession.Last;
                        m_CurRTData.m_LastVol = objSession.LastSize;
                        m_CurRTData.m_Ask = objQuote.Ask;
                        m_CurRTData.m_AskVol = objQuote.AskSize;
                        m_CurRTData.m_Bid = objQuote.Bid;
                        m_CurRTData.m_BidVol = objQuote.BidSize;
                        m_CurRTData.m_Open = objSession.Open1;
                        m_CurRTData.m_High = objSession.High;
                        m_CurRTData.m_Low = objSession.Low;
                        m_CurRTData.m_Prev = objSession.Previous;
                        m_CurRTData.m_TotalVol = objSession.Volume;
                        m_CurRTData.m_LastTime = objQuote.Timestamp;
                        m_CurRTData.m_ExchangeCode = objQuote.Exchange;
                        m_CurRTData.m_LastTimeLocal = now;
                        lock (rt_lock)
                        {
                            // Grows by 30 slots, or to one past the index if that is still too
                            // small. For example, a length of 30 with index 30 becomes 60.
                            if (m_RTData.Length <= m_CurRTIndex)
                            {
                                int nNewLength = m_RTData.Length + 30;
                                if (nNewLength <= m_CurRTIndex)
                                {
                                    nNewLength = m_CurRTIndex + 1;
                                }
                                Array.Resize(ref m_RTData, nNewLength);
                            }
                            if (m_RTData.Length > m_CurRTIndex)
                            {
                                m_RTData.SetValue(m_CurRTData, m_CurRTIndex);
                                ++m_CurRTIndex;
                            }
                        }
                    }
                }
                // Flushes at once when 400 quotes are buffered, or when the oldest buffered quote
                // was received more than 5 seconds ago; otherwise the timer delivers them.
                lock (rt_lock)
                {
                    if (m_CurRTIndex > (400 - 1))
                    {
                        UpdateRT();
                    }
                    else if (m_CurRTIndex > 0)
                    {
                        DateTime dt;
                        dt = m_RTData[0].m_LastTimeLocal;
                        if (dt.AddSeconds(5) < now)
                        {
                            UpdateRT();
                        }
                    }
                }

            }
            catch (Exception ee)
            {
            }
        }
        /// <summary>
        /// Forwards the event arguments' ToString text to OnError.
        /// </summary>
        private void _client_ErrorEventHandler(object sender, ddfplus.Client.ErrorEventArgs e)
        {
            string sMsg = e.ToString();
            if (OnError != null)
                OnError(sMsg);
        }
        private void _client_NewBookQuote(object sender, ddfplus.Client.NewBookQuoteEventArgs e)
        {
        }

        private void _client_NewTimestamp(object sender, ddfplus.Client.NewTimestampEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing before CheckCreated has created the table.
        /// </summary>
        private void OnRemoveHistoryRequest(Int64 TransID)
        {
            if (m_HistoryRequests != null)
            {
                m_HistoryRequests.Remove(TransID);
            }
        }
        private void SendHTCompleted(Int64 TransID,string symbol)
        {
            if (OnHistoryRequestCompleted != null)
                OnHistoryRequestCompleted(TransID,symbol);
        }
        private void SendHTCanceled(Int64 TransID, string symbol)
        {
            if (OnHistoryRequestCanceled != null)
                OnHistoryRequestCanceled(TransID,symbol);
        }
        /// <summary>
        /// The symbol and id come from IBC_HistoryRequest, or "" and -1 when the sender does not
        /// implement it. Any error text is forwarded with the symbol appended, for example "timeout
        /// (Symbol= ESZ4)". Completed, Error and Canceled each remove the entry and raise
        /// OnHistoryRequestCompleted; Loading, LoadingBackup and NoData change nothing.
        /// </summary>
        private void _history_client_OnStatusChange(object sender, ddfplus.Historical.Client.StatusChangeEventArgs e)
        {
            string sSymbol = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            Int64 TransID = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetTransID() : -1;
            string sError = (sender is ddfplus.Historical.Client.Request) ? ((ddfplus.Historical.Client.Request)sender).ErrorMessage : "";
            if (sError.Length > 0 && OnError != null)
            {
                OnError(sError+" (Symbol= "+ sSymbol+")");
            }
            if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.Loading) // LOADING STATE
            {
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.LoadingBackup) // LOADING BACKUP STATE
            {
            }

            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.NoData) // NO DATA
            {

            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.Completed) // COMPLETED
            {
                OnRemoveHistoryRequest(TransID);
                SendHTCompleted(TransID,sSymbol);
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.Error) // ERROR
            {
                OnRemoveHistoryRequest(TransID);
                SendHTCompleted(TransID, sSymbol);
            }
            else if (e.CurrentState == ddfplus.Historical.Client.RequestStatus.Canceled) // CANCELED
            {
                OnRemoveHistoryRequest(TransID);
                SendHTCompleted(TransID,sSymbol);
            }
        }
        /// <summary>
        /// Copies one batch of end-of-day records into parallel arrays that share an index. An
        /// empty batch raises nothing, and each batch is a separate OnDaysReceived call, so a long
        /// history arrives in several calls.
        /// </summary>
        private void _history_client_OnNewEODRecord(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            string sSymbol = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            Int64 TransID = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetTransID() : -1;
            int nRecNumber = e.Records.Count;
            if (nRecNumber < 1)
                return;
            DateTime[] Times = new DateTime[nRecNumber];
            float[] Open = new float[nRecNumber];
            float[] High = new float[nRecNumber];
            float[] Low = new float[nRecNumber];
            float[] Close = new float[nRecNumber];
            int[] Volume = new int[nRecNumber];
            int[] OpenInt= new int[nRecNumber];
            int index = 0;
            foreach (ddfplus.Historical.Client.IRecord tr in e.Records)
            {
                // Guards the arrays in case the enumeration yields more records than Count
                // reported.
                if (index < nRecNumber)
                {
                    ddfplus.Historical.Client.IEODRecord bar = (ddfplus.Historical.Client.IEODRecord)tr;
                    Times[index] = bar.Timestamp;
                    Open[index] = bar.Open;
                    High[index] = bar.High;
                    Low[index] = bar.Low;
                    Close[index] = bar.Close;
                    Volume[index] = bar.Volume;
                    OpenInt[index] = bar.OpenInterest;
                    index++;
                }
            }
            if (OnDaysReceived != null)
            {
                OnDaysReceived(TransID,sSymbol,Times,Open,High,Low,Close,Volume,OpenInt);
            }
        }
        /// <summary>
        /// Forwards to the minute handler, which casts every record to IMinute.
        /// </summary>
        private void _history_client_OnNewIntradayRecord(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            _history_client_OnNewMinute(sender,e);
       }
        /// <summary>
        /// Works like the end-of-day handler without the open-interest array, raising one
        /// OnMinutesReceived call per batch.
        /// </summary>
        private void _history_client_OnNewMinute(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            string sSymbol = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            Int64 TransID = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetTransID() : -1;
            int nRecNumber = e.Records.Count;
            if (nRecNumber < 1)
                return;
            DateTime[] Times = new DateTime[nRecNumber];
            float[] Open = new float[nRecNumber];
            float[] High = new float[nRecNumber];
            float[] Low = new float[nRecNumber];
            float[] Close = new float[nRecNumber];
            int[] Volume = new int[nRecNumber];
            int index = 0;
            foreach (ddfplus.Historical.Client.IRecord tr in e.Records)
            {
                if (index < nRecNumber)
                {
                    ddfplus.Historical.Client.IMinute bar = (ddfplus.Historical.Client.IMinute)tr;
                    Times[index] = bar.Timestamp;
                    Open[index] = bar.Open;
                    High[index] = bar.High;
                    Low[index] = bar.Low;
                    Close[index] = bar.Close;
                    Volume[index] = bar.Volume;
                    index++;
                }
            }
            if (OnMinutesReceived != null)
            {
                OnMinutesReceived(TransID,sSymbol, Times, Open, High, Low, Close, Volume);
            }
        }

        /// <summary>
        /// Tick prices are narrowed to float. Each batch raises one OnTicksReceived call with
        /// parallel time, price and size arrays.
        /// </summary>
        private void _history_client_OnNewTick(object sender, ddfplus.Historical.Client.NewRecordEventArgs e)
        {
            string sSymbol = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetReqSymb() : "";
            Int64 TransID = sender is IBC_HistoryRequest ? ((IBC_HistoryRequest)sender).GetTransID() : -1;
            int nRecNumber = e.Records.Count;
            if (nRecNumber < 1)
                return;
            DateTime[] Times = new DateTime[nRecNumber];
            float[] Price = new float[nRecNumber];
            int[] Volume = new int[nRecNumber];
            int index = 0;
            foreach (ddfplus.Historical.Client.IRecord tr in e.Records)
            {
                if (index < nRecNumber)
                {
                    ddfplus.Historical.Client.ITick tick = (ddfplus.Historical.Client.ITick)tr;
                    Times[index] = tick.Timestamp;
                    Price[index] = (float)tick.Price;
                    Volume[index] = tick.Size;
                    index++;
                }
            }
            if (OnTicksReceived != null)
            {
                OnTicksReceived(TransID,sSymbol, Times, Price, Volume);
            }
        }

        /// <summary>
        /// Each line is the local time, a dot, the milliseconds and the message. Write errors are
        /// swallowed.
        /// </summary>
        private void Log(string msg)
        {
            try
            {
                DateTime dt = DateTime.Now;
                if (m_LogFile != null)
                {
                    m_LogFile.WriteLine(dt + "." + dt.Millisecond + ": " + msg);
                }
            }
            catch (Exception ex) 
            {            
            }
        }
        private static string EnsurePathExists(string s)
        {
            System.IO.Directory.CreateDirectory(s);
            return s;
        }
        /// <summary>
        /// Uses a log directory from a registry value under the current user's Software key,
        /// falling back to local application data when it is missing, empty or unreadable. The
        /// current process's company, product and version names are appended, followed by
        /// Logs\BELRATO, and the folder is created before the file name is returned.
        /// </summary>
        private string GetLogFileName(string Name)
        {
            string sb = null;
            try
            {
                Microsoft.Win32.RegistryKey o = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
                Microsoft.Win32.RegistryKey b = o.OpenSubKey("IxteTo\\BugSlayer");
                sb = (string)b.GetValue("BugSlayer\\Log Directory");
            }
            catch (Exception ex)
            { }
            string sAppDir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (sb == null)
            {
                sb = sAppDir;
            }
            else if (sb.Length == 0)
            {
                sb = sAppDir;
            }
            sb = sb.TrimEnd('\\') + "\\" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName + "\\" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + "\\" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion + "\\Logs\\BELRATO";
            EnsurePathExists(sb);
            string sName = sb+ "\\" + Name + ".log";
            return sName;
        }

        /// <summary>
        /// Creates missing state on first use and leaves existing state alone, so repeated Connect
        /// calls keep subscriptions and tables. The log file tries belrato.log0 through
        /// belrato.log29 and keeps the first that opens; if none opens, logging stays off. Returns
        /// true once the feed client exists.
        /// </summary>
        private bool CheckCreated()
        {
            if (m_LogFile == null)
            {
                for (int n = 0; n < 30; n++)
                {
                    string sName = GetLogFileName("belrato");
                    try
                    {
                        m_LogFile = new System.IO.StreamWriter(sName + n);
                        m_LogFile.AutoFlush = true;
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                    break;
                }
            }
            if (m_client == null)
            {
                m_client = new ddfplus.Client();
            }
            if (m_Symbols == null)
            {
                m_Symbols = new System.Collections.Hashtable();
            }
            if (m_HistoryRequests == null)
            {
                m_HistoryRequests = new System.Collections.Hashtable();
            }
            if (m_RTData == null)
            {
                m_RTData = new BCRTData[0];
            }

            if (m_RTTimer == null)
            {
                m_RTTimer = new System.Timers.Timer();
                m_RTTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                // 40 * 4 gives a 160 ms interval. m_CurRTData is created together with the timer.
                m_RTTimer.Interval = (40 * 4);
                m_CurRTData = new BCRTData();
            }

            if (m_SymListRequests == null)
            {
                m_SymListRequests = new Hashtable();
            }
            if (m_ExchListRequests == null)
            {
                m_ExchListRequests = new Hashtable();
            }

            if (m_MCExchToBCExchMap == null)
            {
                m_MCExchToBCExchMap = new Hashtable();
            }
            if (m_BCExchToMCExchMap == null)
            {
                m_BCExchToMCExchMap = new Hashtable();
            }
            // Runs on every call; re-registering overwrites the same keys.
            AddExchanges();
            return m_client != null;
        }
    }
}
