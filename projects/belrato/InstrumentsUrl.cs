using System;

namespace belrato
{
    /// <summary>The Barchart instrument lookup's fixed URL, or the one the setting DDF_INSTRUMENTS_URL (environment, e.g.
    /// "http://127.0.0.1:5000/instruments/") names instead: a stand-in on 127.0.0.1.</summary>
    static class InstrumentsUrl
    {
        public const string SETTING = "DDF_INSTRUMENTS_URL";

        public static string Get(string fixedUrl)
        {
            string url = Environment.GetEnvironmentVariable(SETTING);
            if (string.IsNullOrEmpty(url))
                return fixedUrl;
            return url.EndsWith("/") ? url : url + "/";
        }
    }
}
