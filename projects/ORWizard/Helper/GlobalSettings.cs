namespace ORWizard.Helper
{
    /// <summary>Settings shared by the optimization dialogs and reports: the currency of the report being shown.</summary>
    public class GlobalSettings
    {
        private static readonly GlobalSettings _instance = new GlobalSettings();

        public static GlobalSettings Instance
        {
            get { return _instance; }
        }

        /// <summary>Currency code (EtagTSCURRENCY) read from the report file.</summary>
        public int CurrencyCode { get; set; }
    }
}
