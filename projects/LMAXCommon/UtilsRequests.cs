using System;
using System.Globalization;
using System.Threading;
using Com.Lmax.Api;

namespace LMAX.Common
{
    // Members of Utils the server (005 ServerCoreImpl.cs, Symbology.cs) calls that the first commit's Utils lacks.
    public static partial class Utils
    {
        static long s_request_id = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

        /// <summary>A new id for an instruction, history request or heartbeat.</summary>
        public static long RequestIDGen
        {
            get { return Interlocked.Increment(ref s_request_id); }
        }

        public static string RequestIDGenStr
        {
            get { return RequestIDGen.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>A vendor-API failure callback that raises the failure as an LMAXException naming the action.</summary>
        public static OnFailure FailureCallback(string _action)
        {
            return _failure =>
            {
                throw new LMAXException(string.Format("{0} failed: {1}", _action, null == _failure ? "" : _failure.Message));
            };
        }
    }
}
