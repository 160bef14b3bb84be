using System;

namespace RestApi20
{
    /// <summary>The SAXO servers' fixed URLs, or, when the setting SAXO_OPENAPI_URL (environment, e.g.
    /// "http://127.0.0.1:5000") is given, the same paths on that server (a stand-in): REST gateway, streaming
    /// (ws for http), OAuth.</summary>
    public static class ServerUrl
    {
        public const string SETTING = "SAXO_OPENAPI_URL";

        public static string Get(string fixedUrl)
        {
            string setting = Environment.GetEnvironmentVariable(SETTING);
            if (string.IsNullOrEmpty(setting))
                return fixedUrl;
            Uri server = new Uri(setting);
            Uri url = new Uri(fixedUrl);
            string scheme = server.Scheme;
            if (url.Scheme == "wss" || url.Scheme == "ws")
                scheme = server.Scheme == "https" ? "wss" : "ws";
            return scheme + "://" + server.Authority + url.PathAndQuery;
        }
    }
}
