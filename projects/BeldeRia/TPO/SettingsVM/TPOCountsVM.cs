using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using BeldeRia.Properties;
using BeldeRia.TPO.Interfaces;
using BrineLia;
using torlelio.interop;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    /// <summary>TPO counts section: on/off and colour of the counts, written into the core's Counts element.</summary>
    public class TPOCountsVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        private bool _isSelectedEnable = true;
        public bool IsSelectedEnable
        {
            get { return _isSelectedEnable; }
            private set { _isSelectedEnable = value; OnPropertyChanged(() => IsSelectedEnable); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(() => IsSelected); OnPropertyChanged(() => IsEnabled); }
        }

        private bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; OnPropertyChanged(() => IsOpen); }
        }

        public string Name
        {
            get { return TPOResource.TAB_TPOCounts; }
        }

        public event ViewItem EventViewItem;

        public ICommand ViewItemCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    if (EventViewItem != null)
                        EventViewItem(this);
                });
            }
        }

        public bool IsEnabled
        {
            get { return IsSelected; }
            set { IsSelected = value; }
        }

        private Color _countsColor = Colors.Black;
        public Color CountsColor
        {
            get { return _countsColor; }
            set { _countsColor = value; OnPropertyChanged(() => CountsColor); }
        }

        private IColoredElement _countsSettings { get; set; }
        private ISettingsRepository _settingsRepository;

        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_countsSettings != null && _settingsRepository == null)
                    _settingsRepository = _countsSettings as ISettingsRepository;
                return _settingsRepository;
            }
        }

        private bool isInit;

        public TPOCountsVM(IColoredElement countsSettings = null)
            : base(null)
        {
            isInit = true;
            _countsSettings = countsSettings;
            if (_countsSettings != null)
            {
                IsSelected = _countsSettings.Active;
                CountsColor = _countsSettings.color.IntToMediaColor(AlphaType.Ignore, ARGBScheme.INT_REPO_TPO);
            }
            PropertyChanged += TPOCountsVM_PropertyChanged;
            isInit = false;
        }

        void TPOCountsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveToContainer();
        }

        private void SaveToContainer()
        {
            bool isChanged = false;
            if (_countsSettings != null && !isInit)
            {
                if (_countsSettings.Active != IsSelected) { _countsSettings.Active = IsSelected; isChanged = true; }
                int color = CountsColor.MediaColorToInt(AlphaType.Opaque, ARGBScheme.INT_REPO_TPO);
                if (_countsSettings.color != color) { _countsSettings.color = color; isChanged = true; }
            }
            if (isChanged && SettingsRepository != null)
                SettingsRepository.Push();
        }

        public override void Dispose()
        {
            if (isPropertyChanged)
                PropertyChanged -= TPOCountsVM_PropertyChanged;
            COMUtils.ReleaseComRef<IColoredElement>(_countsSettings);
            _countsSettings = null;
            COMUtils.ReleaseComRef<ISettingsRepository>(_settingsRepository);
            _settingsRepository = null;
        }
    }
}
