using System.Collections.Specialized;
using System.Configuration;

namespace UserDataBackup.Properties
{
    /// <summary>The backup program's user choices, kept in %AppData%\&lt;Company&gt;\&lt;Product&gt;\UserDataBackup.config (BackupSettingsProvider).</summary>
    [SettingsProvider(typeof(BackupSettingsProvider))]
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        /// <summary>The folder the last backup went to.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BackupFilePath
        {
            get { return (string)this["BackupFilePath"]; }
            set { this["BackupFilePath"] = value; }
        }

        /// <summary>The category choices and user folders of the last backup (SettingsCategory.GetSettingsByFormat lines).</summary>
        [UserScopedSetting]
        public StringCollection UserPaths
        {
            get { return (StringCollection)this["UserPaths"]; }
            set { this["UserPaths"] = value; }
        }
    }
}
