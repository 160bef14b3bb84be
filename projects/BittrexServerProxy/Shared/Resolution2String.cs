// Names of the host's resolutions (IxteTo.DataFeeds family A) for messages.
namespace IxteTo.DataFeeds
{
    public static class Resolution2String
    {
        public static string ToString(Resolution resolution)
        {
            switch (resolution)
            {
                case Resolution.eR_TICK: return "Tick";
                case Resolution.eR_SECOND: return "Second";
                case Resolution.eR_MINUTE: return "Minute";
                case Resolution.eR_HOUR: return "Hour";
                case Resolution.eR_DAY: return "Day";
                case Resolution.eR_WEEK: return "Week";
                case Resolution.eR_MONTH: return "Month";
                case Resolution.eR_QUARTER: return "Quarter";
                case Resolution.eR_YEAR: return "Year";
                default: return ((int)resolution).ToString();
            }
        }
    }
}
