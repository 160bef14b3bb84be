// Stand-in for the project-modified Bittrex.Net client library: its log (to System.Diagnostics.Trace).
using System.Diagnostics;

namespace Bittrex.Net.Logging
{
    public static class Log
    {
        public static void Write(string format, params object[] args)
        {
            Trace.TraceInformation("Bittrex.Net: " + format, args);
        }
    }
}
