namespace IxteTo.Common
{
    public enum EMessageAddressee
    {
        All,
        BrokerProfile,
        Datafeed,

        MSG_ADDRESS_CONNECTIONS = All, MSG_ADDRESS_ORDERS = BrokerProfile, MSG_ADDRESS_HISTORY_DATA = Datafeed,
        Broker = BrokerProfile, DataFeed = Datafeed,
    }

    public enum EMessageCodes
    {
        Info,
        Warning,
        Error,

        MSG_CODE_INFO = Info, MSG_CODE_WARNING = Warning, MSG_CODE_ERROR = Error,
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

        CONNECTION_STATE_DISCONNECTED = Disconnected, CONNECTION_STATE_CONNECTED_API = TcpConnectedOnly,
        CONNECTION_STATE_CONNECTED_DATA_FEED = HttpConnectedOnly, CONNECTION_STATE_CONNECTED = Connected,
        Failed = Disconnected, Disconnecting = ShutDown,
        esConnecting = Disconnected, esTrying = Connecting, esTcp = TcpConnectedOnly, esHttp = HttpConnectedOnly,
        esConnected = Connected, esIdle = ConnectionPrepare, esFinalizing = ShutDown,
        // TT family (015 service and 036 wrapper, 013 data feed, 033 plug-in)
        Error = 8, TooManyConnections = 9,
        Registered = Connected, TryToConnect = Connecting, ServerConnected = TcpConnectedOnly, BrokerServerConnected = HttpConnectedOnly,
        ConnectionLost = Disconnected, ConnectionShutDown = ShutDown, ConnectionFailed = Error,
        csConnected = Connected, csError = Error, csTooManyConnections = TooManyConnections,
    }
}
