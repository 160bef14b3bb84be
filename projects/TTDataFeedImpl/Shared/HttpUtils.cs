// IxteTo.HttpReg.HttpUtils: the system checks the TT clients make before they start (compiled by TTDataFeedImpl and TTATPlugin).
using System;
using System.Diagnostics;

namespace IxteTo.HttpReg
{
    internal static class HttpUtils
    {
        /// <summary>The TT .NET SDK needs Windows 7 (6.1) or later; other systems run the service over the stand-in SDK.</summary>
        public static bool CheckOS()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform != PlatformID.Win32NT || os.Version >= new Version(6, 1);
        }

        /// <summary>The TT service is reached over net.pipe (or net.tcp on loopback): no HTTP namespace has to be reserved.</summary>
        public static bool CheckHttpRegistered()
        {
            Trace.TraceInformation("TT service transport: {0}", Environment.GetEnvironmentVariable(WCFConfiguration.TcpPortVariable) == null ? "net.pipe" : "net.tcp");
            return true;
        }
    }
}
