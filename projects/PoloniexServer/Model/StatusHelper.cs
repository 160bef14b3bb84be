// Gate for the calls to the Poloniex public REST API (at most CallsPerSecond per second, the exchange's limit) and
// the state of the last call (connected or the error).
using System;
using System.Collections.Generic;

namespace PoloniexServer.Model
{
    public class StatusHelper
    {
        const int CallsPerSecond = 6;

        private static readonly StatusHelper s_instance = new StatusHelper();

        public static StatusHelper Instance { get { return s_instance; } }

        private readonly Queue<DateTime> m_calls = new Queue<DateTime>();

        public bool StatusConnect { get; private set; }

        public string Error { get; private set; }

        private StatusHelper()
        {
            StatusConnect = true;
        }

        /// <summary>True (and counted) when a call may go out now.</summary>
        public bool IsCallRequest()
        {
            lock (m_calls)
            {
                DateTime now = DateTime.UtcNow;
                while (m_calls.Count > 0 && (now - m_calls.Peek()).TotalSeconds >= 1)
                    m_calls.Dequeue();
                if (m_calls.Count >= CallsPerSecond)
                    return false;
                m_calls.Enqueue(now);
                return true;
            }
        }

        public void SetStatusConnect(bool status, string error)
        {
            StatusConnect = status;
            Error = error;
        }
    }
}
