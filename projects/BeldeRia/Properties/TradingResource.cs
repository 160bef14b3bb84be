namespace BeldeRia.Properties
{
    /// <summary>Strongly typed access to Properties/TradingResource.resx (trading pages).</summary>
    public class TradingResource
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("BeldeRia.Properties.TradingResource", typeof(TradingResource).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Warning
        {
            get { return ResourceManager.GetString("Warning", resourceCulture); }
        }

        public static string EPriceOrdersEmulation_Native
        {
            get { return ResourceManager.GetString("EPriceOrdersEmulation_Native", resourceCulture); }
        }

        public static string EPriceOrdersEmulation_EmulateBidAsk
        {
            get { return ResourceManager.GetString("EPriceOrdersEmulation_EmulateBidAsk", resourceCulture); }
        }

        public static string EPriceOrdersEmulation_EmulateTrade
        {
            get { return ResourceManager.GetString("EPriceOrdersEmulation_EmulateTrade", resourceCulture); }
        }

        public static string AutoTradingActivateMessage
        {
            get { return ResourceManager.GetString("AutoTradingActivateMessage", resourceCulture); }
        }

        public static string AutoTradingSessionOffMessage
        {
            get { return ResourceManager.GetString("AutoTradingSessionOffMessage", resourceCulture); }
        }

        public static string BrokerSettings
        {
            get { return ResourceManager.GetString("BrokerSettings", resourceCulture); }
        }

        public static string ShowAlerts
        {
            get { return ResourceManager.GetString("ShowAlerts", resourceCulture); }
        }
    }
}
