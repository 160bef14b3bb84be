namespace IxteTo.Common
{
    public enum EMessageAddressee
    {
        All,
        BrokerProfile,
        Datafeed,
    }

    public enum EMessageCodes
    {
        Info,
        Warning,
        Error,
    }

    public enum EConnectionStates
    {
        /// <summary>
        /// API is disconnected
        /// </summary>
        Disconnected = 1,

        /// <summary>
        /// API is connecting (not yet connected)
        /// </summary>
        Connecting = 2,

        /// <summary>
        /// API has connected at the TCP/IP level only
        /// </summary>
        TcpConnectedOnly = 3,

        /// <summary>
        /// API has connected at the HTTP level only
        /// </summary>
        HttpConnectedOnly = 4,

        /// <summary>
        /// API has connected at both the TCP/TP and HTTP levels
        /// </summary>
        Connected = 5,

        /// <summary>
        /// The connection is in process of preparation
        /// </summary>
        ConnectionPrepare = 6,

        /// <summary>
        /// The API is in the process of shutting down
        /// </summary>
        ShutDown = 7,
    }
}
