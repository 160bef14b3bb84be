namespace BridaRoAPI
{
    /// <summary>
    /// Kind of a real-time price the wrapper reports (RTTick.Field). Numbered as IxteTo.DataFeeds.Field, which the
    /// clients read: bid 200, trade 201, ask 202.
    /// </summary>
    public enum ETickType
    {
        TICK_TYPE_BID = 200,
        TICK_TYPE_TRADE = 201,
        TICK_TYPE_ASK = 202,
    }
}
