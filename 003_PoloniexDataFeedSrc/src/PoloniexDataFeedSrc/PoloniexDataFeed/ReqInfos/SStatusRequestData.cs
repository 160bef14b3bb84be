/*
 * Pairs a symbol with a status request ID, which the constructor sets to -1.
 */
namespace IxteTo.ReqInfos
{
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
}
