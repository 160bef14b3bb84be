/*
 * Mutable per-request state for a bar request on one symbol, held in public fields.
 */
using System;
using IxteTo.DataFeeds;

namespace IxteTo.ReqInfos
{
    public class SBarRequestData
    {
        public int m_ID;
        public string m_Symbol;
        public int m_Field;
        public int m_Resolution;
        public DateTime m_start, m_finish;
        public bool m_started;
        public ConnectionStatus m_status;//CS_STALLED, CS_CONNECTED, CS_DISCONNECTED

        public SBarRequestData(string symbol)
        {
            m_Symbol = symbol;
            // The ID starts at -1. The request starts not started, with zero field and resolution,
            // MinValue times and a disconnected status.
            m_ID = -1;
            m_started = false;

            m_Field = 0;
            m_finish = m_start = DateTime.MinValue;
            
            m_Resolution = 0;
            m_status = ConnectionStatus.CS_DISCONNECTED;
        }
    }
}
