namespace OBRITIA.Settings
{
    /// <summary>The feedback settings file (Feedback.config).</summary>
    public class Settings_FeedBack : SettingsFilesBase
    {
        public Settings_FeedBack(string name, bool isCalcWeight = true)
            : base(TypeSettings.FeedBack, name, isCalcWeight)
        {
        }

        public Settings_FeedBack(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.FeedBack, name, arhiveSettings)
        {
        }

        protected override HelperFiles Source
        {
            get { return new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.FeedbackSettingsFilePath); }
        }
    }
}
