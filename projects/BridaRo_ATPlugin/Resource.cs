// Strings of Resource.resx (the trading plug-in's PrireVio.Resource, the data feed's CynoDor.Resource).
#if BRIDARO_DATAFEED
namespace CynoDor
#else
namespace PrireVio
#endif
{
    internal class Resource
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager(typeof(Resource).Namespace + ".Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }

        /// <summary>Connecting to BridaRo T3 OPEN: TCP {0}:{1}, HTTP {2}:{3}.</summary>
        internal static string Connecting { get { return ResourceManager.GetString("Connecting"); } }
        internal static string ConnectionOK { get { return ResourceManager.GetString("ConnectionOK"); } }
        internal static string ConnectionFailed { get { return ResourceManager.GetString("ConnectionFailed"); } }
        internal static string ConnectionLost { get { return ResourceManager.GetString("ConnectionLost"); } }
        internal static string ConnectionRestored { get { return ResourceManager.GetString("ConnectionRestored"); } }
#if !BRIDARO_DATAFEED
        internal static string Disconnect { get { return ResourceManager.GetString("Disconnect"); } }
        internal static string ModifyOrderError_FinalState { get { return ResourceManager.GetString("ModifyOrderError_FinalState"); } }
        internal static string ModifyOrderError_CancelFail { get { return ResourceManager.GetString("ModifyOrderError_CancelFail"); } }
        internal static string ModifyOrderError_PlaceNewFail { get { return ResourceManager.GetString("ModifyOrderError_PlaceNewFail"); } }
#endif
    }
}
