/*
 * View model used as the settings dialog's data context. It holds a collection of SettingsPair
 * rows, which starts empty, along with the flags and the seconds count behind the dialog's
 * options. Every setter raises a change notification through the inherited OnPropertyChanged so
 * that bound controls refresh.
 */
using System.Windows;
using BrineLia;
using System.Linq.Expressions;
using System.Collections.ObjectModel;

namespace PoloniexDataFeed.ViewModel
{
    public class SettingsVM : BaseViewModel
    {
        public ObservableCollection<SettingsPair> SettingsPairs { get; set; }

        private bool _htMinuteBarOfTicks;
        public bool htMinuteBarOfTicks
        {
            get { return _htMinuteBarOfTicks; }
            set
            {
                // The notification is raised on every assignment, even when the value does not
                // change.
                _htMinuteBarOfTicks = value;
                OnPropertyChanged(() => htMinuteBarOfTicks);
            }
        }

        private bool _resetRTOnPassive;
        public bool ResetRTOnPassive
        {
            get { return _resetRTOnPassive; }
            set
            {
                _resetRTOnPassive = value;
                OnPropertyChanged(() => ResetRTOnPassive);
            }
        }
        
        private int _resetRTOnPassiveSeconds;
        public int ResetRTOnPassiveSeconds
        {
            get { return _resetRTOnPassiveSeconds; }
            set
            {
                _resetRTOnPassiveSeconds = value;
                OnPropertyChanged(() => ResetRTOnPassiveSeconds);
            }
        }

        private bool _isShowMessageWarning;
        public bool IsShowMessageWarning
        {
            get { return _isShowMessageWarning; }
            set
            {
                _isShowMessageWarning = value;
                OnPropertyChanged(() => IsShowMessageWarning);
            }
        }

        public SettingsVM()
            :
            base((Window)null)
        {
            SettingsPairs = new ObservableCollection<SettingsPair>();
        }

        /// <summary>
        /// This override does no work, since nothing here holds a resource.
        /// </summary>
        public override void Dispose()
        {            
        }
    }
}
