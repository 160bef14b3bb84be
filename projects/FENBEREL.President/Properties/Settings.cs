namespace FENBEREL.President.Properties
{
    /// <summary>User settings of the President login dialog (remembered name, server chosen).</summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());
        public static Settings Default { get { return defaultInstance; } }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string LoginUserName { get { return (string)this["LoginUserName"]; } set { this["LoginUserName"] = value; } }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool CheckSaveState { get { return (bool)this["CheckSaveState"]; } set { this["CheckSaveState"] = value; } }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0")]
        public int SeverSelect { get { return (int)this["SeverSelect"]; } set { this["SeverSelect"] = value; } }
    }
}
