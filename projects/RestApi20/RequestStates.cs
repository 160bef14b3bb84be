using System;
using System.IO;
using System.Net;
using System.Text;
using RestApi20.DataTypes;

namespace RestApi20
{
    public static class XmlConstants
    {
        public const int BUFFER_SIZE = 4096;
    }

    /// <summary>One asynchronous HttpWebRequest of Rest20 (a stream or a long GET) and what has been read of it.</summary>
    public class RequestState
    {
        public HttpWebRequest request;
        public HttpWebResponse response;
        public Stream responseStream;
        public byte[] bufferRead = new byte[XmlConstants.BUFFER_SIZE];
        public StringBuilder requestData = new StringBuilder();
        public string prev_str = "";
        public bool nodata_read;
        public bool completed;
        public string symbol = "";
        public string request_str = "";
        public string key = "";

        DateTime m_started = DateTime.MinValue;

        /// <summary>Sends the request; callback gets the response. False (and the reason) if it could not be sent.</summary>
        public bool Start(AsyncCallback callback, ref string err_msg)
        {
            if (request == null)
            {
                err_msg = "No request for " + request_str;
                return false;
            }
            try
            {
                completed = false;
                nodata_read = false;
                prev_str = "";
                requestData.Length = 0;
                m_started = DateTime.UtcNow;
                request.BeginGetResponse(callback, this);
                return true;
            }
            catch (Exception ex)
            {
                err_msg = ex.Message + " " + request_str;
                return false;
            }
        }

        /// <summary>Ends the request: the reader sees no stream any more and the connection is dropped.</summary>
        public void Stop()
        {
            completed = true;
            Stream stream = responseStream;
            responseStream = null;
            HttpWebRequest req = request;
            try { if (req != null) req.Abort(); } catch (Exception) { }
            try { if (stream != null) stream.Close(); } catch (Exception) { }
            try { if (response != null) response.Close(); } catch (Exception) { }
        }

        public bool IsStarted()
        {
            return request != null && m_started != DateTime.MinValue && !completed;
        }

        /// <summary>Still running after the request's own timeout.</summary>
        public bool IsTimeouted()
        {
            return IsStarted() && request.Timeout > 0 && (DateTime.UtcNow - m_started).TotalMilliseconds > request.Timeout;
        }

        public virtual string GetKey()
        {
            key = symbol;
            return key;
        }
    }

    public class RatesRequestState : RequestState
    {
        public PriceCallback callback;
        public HeartbeatCallback hbit_callback;
    }

    public class OrdersListenerState : RequestState
    {
        public OrdersListenerState(int account_id)
        {
            this.account_id = account_id;
        }

        public int account_id;
        public TransactionCallback trans_callback;
        public HeartbeatCallback hbit_callback;

        public override string GetKey()
        {
            key = "orders_" + account_id;
            return key;
        }
    }

    public class HistoryRequestState : RequestState
    {
        public int id;
        public DateTime start;
        public DateTime end;
        public string granularity = "";
        public string candle_fmt = "";
        public int dailyAlignment;
        public int alignmentTimezone;
        public HistoryCallback callback;

        public override string GetKey()
        {
            key = symbol + "_" + granularity + "_" + id;
            return key;
        }
    }

    /// <summary>One of the three GETs of an account refresh; id is the account.</summary>
    public class AccountState : RequestState
    {
        public AccountState(string id)
        {
            this.id = id;
        }

        public string id;
    }

    /// <summary>An account refresh (Rest20.UpdateAccount): details and positions unless only the transactions since
    /// trans_id are asked for, and those when trans_id is given.</summary>
    public class AccountDetailsState
    {
        public AccountState account_details_state;
        public AccountState account_positions_state;
        public AccountState account_transactions_state;
        public AccountCallbacks account_callbacks;
        public long trans_id;
        readonly string m_id;
        readonly bool m_onlyTransactions;

        public AccountDetailsState(string id, long trans_id, bool onlyTransactions, AccountCallbacks account_callbacks)
        {
            m_id = id;
            this.trans_id = trans_id;
            m_onlyTransactions = onlyTransactions;
            this.account_callbacks = account_callbacks;
            account_details_state = new AccountState(id);
            account_positions_state = new AccountState(id);
            account_transactions_state = new AccountState(id);
        }

        public string AccountID() { return m_id; }

        public bool IsNeedDetails() { return !m_onlyTransactions; }
        public bool IsNeedPositions() { return !m_onlyTransactions; }
        public bool IsNeedTransactions() { return 0 != trans_id; }

        /// <summary>The transactions since trans_id are still being fetched.</summary>
        public bool IsWaitTransactions()
        {
            return IsNeedTransactions() && account_transactions_state.IsStarted();
        }

        public bool IsCompleted()
        {
            return (!IsNeedDetails() || account_details_state.completed)
                && (!IsNeedPositions() || account_positions_state.completed)
                && (!IsNeedTransactions() || account_transactions_state.completed);
        }

        public bool IsTimeouted()
        {
            return account_details_state.IsTimeouted() || account_positions_state.IsTimeouted() || account_transactions_state.IsTimeouted();
        }

        public void Stop()
        {
            account_details_state.Stop();
            account_positions_state.Stop();
            account_transactions_state.Stop();
        }
    }
}
