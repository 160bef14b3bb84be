// Stand-in for the platform's crash-reporter client (BugSlayerNETClient4). The real client hooks unhandled
// exceptions and sends crash dumps to the maker's service; here activation only notes that it was asked for.
using System.Diagnostics;

namespace BugSlayerClientNET
{
    public static class BSClient
    {
        public static bool IsActive { get; private set; }

        public static void Activate()
        {
            IsActive = true;
            Trace.TraceInformation("BugSlayer stand-in: crash reporting activated");
        }

        public static void ActivateMain()
        {
            Activate();
        }
    }

    public static class BSClientNET
    {
        public static void Activate()
        {
            BSClient.Activate();
        }
    }
}
