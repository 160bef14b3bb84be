/*
 * Collects COM identifiers for the plugin, its property window and two interfaces, plus a ProgID
 * and a default data feed name. They are const strings, so they can be used directly as attribute
 * arguments.
 */
using System;

namespace IxteTo.GuidsDefinitions {
    public static class GUIDS {
        /// <summary>
        /// Type library IDs for COM version
        /// </summary>
        public const string GUID_DEFINE_PaperTradingPlugin_TypeLib = "5cf3fafa-f69f-4db3-9b4c-490481554919";

        public const string CLSID_PaperTradingPluginPropWindow = "9d463064-4a38-4d3d-895a-3ee3fafdb483";
        public const string PROG_ID_PaperTradingPlugin = "MCx86.PaperTradingPlugin.1";
        public const string CLSID_PaperTradingPlugin = "7f3e829a-5cbc-43dd-b043-f4115b9ea0af";

        /// <summary>
        /// Default data feed
        /// </summary>
        public const string PaperTradingDefaultDataFeed = "IQFeed";

        public const string CLSID_IPersistentDataProxy = "34e05776-b807-4b92-8062-701ae63bd9f3";
        public const string CLSID_IPluginNativeChannel = "47f01b20-1347-47b3-bf53-81f56e0e5959";
    }
}
