namespace OBRITIA.Settings
{
    /// <summary>The add-ons' settings files (with their logins), &lt;AppData&gt;\&lt;Company&gt;\&lt;Product&gt;\AddOns.</summary>
    public class Settings_AddOns : SettingsFilesBase
    {
        public Settings_AddOns(string name, bool isCalcWeight = true)
            : base(TypeSettings.AddOns, name, isCalcWeight)
        {
        }

        public Settings_AddOns(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.AddOns, name, arhiveSettings)
        {
        }

        protected override HelperFiles Source
        {
            get { return new HelperFiles(TypeFiles.Path, string.Format(@"{0}\{1}", ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, "AddOns")); }
        }
    }
}
