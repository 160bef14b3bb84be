// The server's hold on the Bittrex REST client's call rate (the data-feed setting CountRateLimitPerSeconds).
using Bittrex.Net;

namespace BittrexServer.Model
{
    public class StatusHelper
    {
        private static readonly StatusHelper s_instance = new StatusHelper();

        public static StatusHelper Instance { get { return s_instance; } }

        /// <summary>At most count REST calls per second.</summary>
        public void SetCallLimit(int count)
        {
            BittrexClient.CallLimitPerSecond = count;
        }
    }
}
