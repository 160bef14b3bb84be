/*
 * Declares the advise kinds, a struct pairing a depth-of-market request with a listener, and
 * sentinel constants for an invalid request id, field or resolution.
 */
namespace IxteTo.ReqInfos
{
    #region Enums

    public enum AdviseType
    {
        /// <summary>
        /// Explicit values fix the integer each kind maps to when cast or stored.
        /// </summary>
        RealTime = 0,
        StatusLine = 1,
        Dom = 2
    }
    #endregion

    #region SDOMRequestData

    public struct SDOMRequestData
    {
        public BittrexDataFeedProxy.interop.SDOMRequest m_Req;
        public BittrexDataFeedProxy.interop.ItsDOMListener m_pSink;
    }

    #endregion

    public static class RequestInfo
    {
        public const int INVALID_REQUEST_ID   = -1;
        public const int INVALID_FIELD        = 0;
        public const int INVALID_RESOLUTION   = 0;
    }
}
