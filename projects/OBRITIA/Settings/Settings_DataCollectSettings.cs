namespace OBRITIA.Settings
{
    /// <summary>The data collection settings file (DataCollectSettings.xml).</summary>
    public class Settings_DataCollectSettings : SettingsFilesBase
    {
        public Settings_DataCollectSettings(string name, bool isCalcWeight = true)
            : base(TypeSettings.DataCollectSettings, name, isCalcWeight)
        {
        }

        public Settings_DataCollectSettings(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.DataCollectSettings, name, arhiveSettings)
        {
        }

        protected override HelperFiles Source
        {
            get { return new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.DataCollectSettingsFilePath); }
        }
    }
}
