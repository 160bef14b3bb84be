// One session of the host's SymbolInfo session table (IxteTo.DataFeeds family A; 050 Common.cs SymbolInfo.session0..,
// filled by 049 LMAXDataFeed): days as DayOfWeek, times in minutes from midnight.
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SSessionInfo
    {
        public int StartDay;
        public int StartSymbol;
        public int EndDay;
        public int EndSymbol;
        public int Reset;
    }

}
