using System.Diagnostics;
using System.Net;

namespace HttpNamespaceManger
{
    /// <summary>HTTP namespace check made before the BridaRo services are advised.</summary>
    internal static class Utils
    {
        /// <summary>True when this system can serve HTTP namespaces (http.sys / the HttpListener); traced otherwise.</summary>
        public static bool CheckHttpRegistered()
        {
            if (HttpListener.IsSupported) return true;
            Trace.TraceWarning("HTTP namespaces are not supported on this system.");
            return false;
        }
    }
}
