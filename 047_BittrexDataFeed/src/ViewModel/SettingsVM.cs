/*
 * View models for the settings dialog. SettingsPair holds one pair name with its volume factor.
 * SettingsVM holds the pair list plus options for passive real-time reset, rate limit and warning
 * messages. Each setter stores the value and then raises a property-change notification, which
 * keeps the bound controls up to date.
 */
using System.Windows;
using System.Collections.ObjectModel;
using BrineLia;
using BrineLia;

namespace BittrexDataFeed.ViewModel
{
    public class SettingsPair : Notify
    {
        private string _pair;
        public string Pair
        {
            get { return _pair; }
            set
            {
                _pair = value;
                OnPropertyChanged(() => this.Pair);
            }
        }

        /// <summary>
        /// A new pair starts with a factor of one instead of the decimal default of zero.
        /// </summary>
        private decimal _volumeFactor = decimal.One;
        public decimal VolumeFactor
        {
            get { return _volumeFactor; }
            set
            {
                _volumeFactor = value;
                OnPropertyChanged(() => this.VolumeFactor);
            }
        }
    }

    public class SettingsVM : BaseViewModel
    {
        #region Property
        /// <summary>
        /// The constructor creates this collection empty. Adding or removing items notifies
        /// bindings through ObservableCollection, but replacing the collection itself raises no
        /// notification.
        /// </summary>
        public ObservableCollection<SettingsPair> SettingsPairs { get; set; }

        private bool _resetRTOnPassive;
        public bool ResetRTOnPassive
        {
            get { return _resetRTOnPassive; }
            set
            {
                _resetRTOnPassive = value;
                OnPropertyChanged(() => this.ResetRTOnPassive);
            }
        }

        /// <summary>
        /// Stored as given, with no range check; zero and negative values are accepted.
        /// </summary>
        private int _resetRTOnPassiveSeconds;
        public int ResetRTOnPassiveSeconds
        {
            get { return _resetRTOnPassiveSeconds; }
            set
            {
                _resetRTOnPassiveSeconds = value;
                OnPropertyChanged(() => this.ResetRTOnPassiveSeconds);
            }
        }
        

        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        private int _countRateLimitPerSeconds;
        public int CountRateLimitPerSeconds
        {
            get { return _countRateLimitPerSeconds; }
            set
            {
                _countRateLimitPerSeconds = value;
                OnPropertyChanged(() => this.CountRateLimitPerSeconds);
            }
        }

        private bool _isShowMessageWarning;
        public bool IsShowMessageWarning
        {
            get { return _isShowMessageWarning; }
            set
            {
                _isShowMessageWarning = value;
                OnPropertyChanged(() => this.IsShowMessageWarning);
            }
        }
        #endregion

        /// <summary>
        /// The cast picks the base constructor that takes a Window and passes it no window.
        /// </summary>
        public SettingsVM() : base((Window)null)
        {
            this.SettingsPairs = new ObservableCollection<SettingsPair>();
        }

        /// <summary>
        /// Holds no resources of its own, so disposal does nothing.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
