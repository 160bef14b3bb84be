// The host's chart resolutions (IxteTo.DataFeeds family A numbering, as 050 IxteTo/Types/Common.cs has them; that file is
// not linked here because its SymbolInfo stands in 055 TSDataFeeds.cs), with the names the Bitfinex server (039) uses.
namespace IxteTo.DataFeeds
{
    public enum Resolution
    {
        eR_TICK = 1,
        eR_MINUTE = 2,
        eR_HOUR = 3,
        eR_DAY = 4,
        eR_WEEK = 5,
        eR_MONTH = 6,
        eR_YEAR = 7,
        eR_VALUE = 8,
        eR_SECOND = 9,
        eR_QUARTER = 10,
        eR_POINTS = 11,
        Tick = eR_TICK, Minute = eR_MINUTE, Hour = eR_HOUR, Day = eR_DAY,
        HistoryTick = eR_TICK, HistoryMinute = eR_MINUTE, HistoryDaily = eR_DAY
    }
}
