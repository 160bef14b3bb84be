/*
 * Per-symbol record holding three int arrays (SBars, SStatuses, SDoms), all empty at construction,
 * and a LastUpdateRealTime stamp set to local DateTime.Now.
 */
using System;

namespace IxteTo.ReqInfos
{
    public class SSymbolRequest
    {
        public string m_symbol;
        public int[] SBars;
        public int[] SStatuses;
        public int[] SDoms;
        public SSymbolRequest(string symbol)
        {
            m_symbol = symbol;
            SBars = new int[] { };
            SStatuses = new int[] { };
            SDoms = new int[] { };

            LastUpdateRealTime = DateTime.Now;
        }

        public bool GetIsJob()
        {
            // True when any array has entries. For example, lengths 0, 2 and 0 give true.
            return ((SBars.Length + SStatuses.Length + SDoms.Length) > 0);
        }

        public DateTime LastUpdateRealTime { get; set; }
    }
}
