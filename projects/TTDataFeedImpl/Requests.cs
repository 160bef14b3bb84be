using System;
using System.Collections.Generic;
using System.Threading;
using IxteTo.DataFeeds;

namespace TTDataFeedImpl
{
    /// <summary>Bounded queue between the host's calls, the service callbacks and the feed's worker threads; Dequeue waits for an item.</summary>
    public class BlockingQueue
    {
        readonly Queue<object> m_queue = new Queue<object>();
        readonly int m_capacity;

        public BlockingQueue(int capacity)
        {
            m_capacity = capacity;
        }

        public void Enqueue(object item)
        {
            lock (m_queue)
            {
                while (m_queue.Count >= m_capacity)
                    Monitor.Wait(m_queue);
                m_queue.Enqueue(item);
                Monitor.PulseAll(m_queue);
            }
        }

        public object Dequeue()
        {
            lock (m_queue)
            {
                while (m_queue.Count == 0)
                    Monitor.Wait(m_queue);
                object item = m_queue.Dequeue();
                Monitor.PulseAll(m_queue);
                return item;
            }
        }
    }

    /// <summary>A host transaction for real-time ticks, the status line (bStatusLine) or depth (DomRequest); bAdvise false ends it.</summary>
    public class RealTimeRequest
    {
        public int Id;
        public string Symbol;
        public string Description;
        public SymbolCategory Category;
        public string Exchange;
        public Field Field;
        public DateTime From;
        public DateTime To;
        public bool bAdvise = true;
        public bool bStatusLine;
        public string DomRequest = "";

        public RealTimeRequest(int id, string symbol, string description, SymbolCategory category, string exchange, Field field, DateTime from, DateTime to)
        {
            Id = id;
            Symbol = symbol;
            Description = description;
            Category = category;
            Exchange = exchange;
            Field = field;
            From = from;
            To = to;
        }

        public RealTimeRequest(int id, string symbol, string description, SymbolCategory category, string exchange, string domRequest)
            : this(id, symbol, description, category, exchange, Field.Trade, DateTime.UtcNow, DateTime.MaxValue)
        {
            DomRequest = domRequest;
        }

        /// <summary>The symbol's hash as the service names it in ticks: the description up to ';'.</summary>
        public string HashString()
        {
            return (Description ?? "").Split(';')[0];
        }
    }

    public class HistoryRequest
    {
        public int Id;
        public string Symbol;
        public string Description;
        public SymbolCategory Category;
        public string Exchange;
        public DateTime From;
        public DateTime To;
        public Resolution Resolution;
        public int ResolutionSize;
        public string Sessions;
        public string SessionsTimeZone;

        public HistoryRequest(int id, string symbol, string description, SymbolCategory category, string exchange, DateTime from, DateTime to,
            Resolution resolution, int resolutionSize, string sessions, string sessionsTimeZone)
        {
            Id = id;
            Symbol = symbol;
            Description = description;
            Category = category;
            Exchange = exchange;
            From = from;
            To = to;
            Resolution = resolution;
            ResolutionSize = resolutionSize;
            Sessions = sessions;
            SessionsTimeZone = sessionsTimeZone;
        }
    }

    public class SearchRequest
    {
        public string m_pattern;

        public SearchRequest(string pattern)
        {
            m_pattern = pattern;
        }
    }

    /// <summary>Codes of ItsSymbolListSupplierListener.StatusChanged.</summary>
    public enum ESymbolListState
    {
        slComplete = 0,
        slAborted = 1,
    }

    /// <summary>Mode argument of ItsSupplierListener.Status for a transaction.</summary>
    public enum RequestStatus
    {
        Ok = 1,
    }
}
