using System;

namespace RestApi20
{
    /// <summary>The OANDA server a base URL names, or the one setting OANDA_V20_URL (environment) names instead for all
    /// four (REST and stream, practice and live): a stand-in on 127.0.0.1.</summary>
    static class ServerUrl
    {
        public const string SETTING = "OANDA_V20_URL";

        public static string Get(string fixedUrl)
        {
            string url = Environment.GetEnvironmentVariable(SETTING);
            if (string.IsNullOrEmpty(url))
                return fixedUrl;
            return url.EndsWith("/") ? url : url + "/";
        }
    }
}
