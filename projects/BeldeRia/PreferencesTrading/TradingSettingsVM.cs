using BrineLia;

namespace BeldeRia.PreferencesTrading.ViewModel
{
    /// <summary>
    /// Preferences > Trading: the platform-wide trading settings kept in the registry. "Show alerts" is the value
    /// the auto-trading page reads (TraderServer\GlobalMessenger ShowAlerts).
    /// </summary>
    public class TradingSettingsVM : BaseViewModel
    {
        private const string RegGlobalMessenger = @"TraderServer\GlobalMessenger";
        private const string RegShowAlerts = @"ShowAlerts";

        private bool _isShowAlerts;
        public bool IsShowAlerts
        {
            get { return _isShowAlerts; }
            set
            {
                _isShowAlerts = value;
                OnPropertyChanged(() => IsShowAlerts);
            }
        }

        /// <param name="isLoadSettings">read the current values from the registry</param>
        public TradingSettingsVM(bool isLoadSettings)
            : base(null)
        {
            if (isLoadSettings)
                LoadSettings();
        }

        public void LoadSettings()
        {
            string regString = string.Empty;
            bool isShowAlerts;
            RegHelpers.ReadRegistryString(RegGlobalMessenger, RegShowAlerts, ref regString, bool.FalseString);
            bool.TryParse(regString, out isShowAlerts);
            IsShowAlerts = isShowAlerts;
        }

        public void SaveSettings()
        {
            RegHelpers.SaveRegistryString(RegGlobalMessenger, RegShowAlerts, IsShowAlerts.ToString());
        }
    }
}
