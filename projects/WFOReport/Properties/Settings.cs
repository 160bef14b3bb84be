namespace WFOReport.Properties
{
    /// <summary>Settings of the reports: the registry key (under the product key) that keeps what they show and where.</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WFO Report")]
        public string RegMain
        {
            get { return (string)this["RegMain"]; }
        }
    }
}
