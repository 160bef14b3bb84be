using System.Configuration;

namespace UserDataRestore.Properties
{
    /// <summary>The restore program's user settings (the last archive chosen).</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BackupFilePath
        {
            get { return (string)this["BackupFilePath"]; }
            set { this["BackupFilePath"] = value; }
        }
    }
}
