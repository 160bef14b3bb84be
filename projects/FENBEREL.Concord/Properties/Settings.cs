namespace FENBEREL.Concord.Properties
{
    /// <summary>User settings of the Concord login (the server chosen last).</summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());
        public static Settings Default { get { return defaultInstance; } }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0")]
        public int SeverSelect { get { return (int)this["SeverSelect"]; } set { this["SeverSelect"] = value; } }
    }
}
