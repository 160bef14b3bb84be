namespace IxteTo.ReqInfos
{
    // Depth of Market (DOM, 市场深度，又称交易深度，美国交易所与期交所交易档次揭示)
    public struct SDOMRequestData
    {
        public PoloniexDataFeedProxy.interop.SDOMRequest m_Req;
        public PoloniexDataFeedProxy.interop.ItsDOMListener m_pSink;
    }
}
