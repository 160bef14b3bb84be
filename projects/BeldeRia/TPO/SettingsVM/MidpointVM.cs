using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using BeldeRia.Properties;
using BeldeRia.TPO.Enums;
using BeldeRia.TPO.Interfaces;
using BrineLia;
using torlelio.interop;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    /// <summary>Midpoint section: line colour, marker (arrow/chevron) or highlight, extension; same shape as the POC section.</summary>
    public class MidpointVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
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
            get { return TPOResource.TAB_Midpoint; }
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

        private bool _isLeftMarker;
        public bool IsLeftMarker
        {
            get { return _isLeftMarker; }
            set
            {
                _isLeftMarker = value;
                OnPropertyChanged(() => IsLeftMarker);
                OnPropertyChanged(() => IsEnabledMarkerStyle);
            }
        }

        private Color _midpointColor = Colors.Blue;
        public Color MidpointColor
        {
            get { return _midpointColor; }
            set { _midpointColor = value; OnPropertyChanged(() => MidpointColor); }
        }

        private bool _isMarkerChevron;
        public bool IsMarkerChevron
        {
            get { return _isMarkerChevron; }
            set
            {
                _isMarkerChevron = value;
                OnPropertyChanged(() => IsMarkerChevron);
                OnPropertyChanged(() => SelectedIndexTypeMarker);
            }
        }

        /// <summary>0 - arrow, 1 - chevron</summary>
        public int SelectedIndexTypeMarker
        {
            get { return IsMarkerChevron ? 1 : 0; }
            set { IsMarkerChevron = (value == 1); }
        }

        private readonly MarkerType[] _typeMarkers = { MarkerType.LeftArrow, MarkerType.LeftChevron };
        public IEnumerable<MarkerType> TypeMarkers
        {
            get { return _typeMarkers; }
        }

        private bool _isViewLine;
        public bool IsViewLine
        {
            get { return _isViewLine; }
            set { _isViewLine = value; OnPropertyChanged(() => IsViewLine); }
        }

        public MarketProfileVM MProfile { get; private set; }

        public bool IsEnabledMarkerStyle
        {
            get { return IsLeftMarker; }
        }

        private IMidpointSettings _midpointSettings { get; set; }
        private ISettingsRepository _settingsRepository;

        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_midpointSettings != null && _settingsRepository == null)
                    _settingsRepository = _midpointSettings as ISettingsRepository;
                return _settingsRepository;
            }
        }

        private bool isInit;

        public MidpointVM(MarketProfileVM mProfile, IMidpointSettings midpointSettings = null)
            : base(null)
        {
            isInit = true;
            _midpointSettings = midpointSettings;
            if (_midpointSettings != null)
            {
                IsSelected = _midpointSettings.Active;
                IsLeftMarker = _midpointSettings.Marker.Active;
                MidpointColor = _midpointSettings.color.IntToMediaColor(AlphaType.Ignore, ARGBScheme.INT_REPO_TPO);
                IsMarkerChevron = _midpointSettings.Marker.Type == EMarkerType.Chevron;
                IsViewLine = _midpointSettings.Extension.Active;
            }
            PropertyChanged += MidpointVM_PropertyChanged;

            MProfile = mProfile;
            if (MProfile != null)
                MProfile.PropertyChanged += MProfile_PropertyChanged;
            isInit = false;
        }

        private void MidpointVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveToContainer();
        }

        private void MProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var mProfile = sender as MarketProfileVM;
            if (mProfile != null
                && (e.PropertyName == GetPropertyName(() => mProfile.IsLetters)
                    || e.PropertyName == GetPropertyName(() => mProfile.IsBars)
                    || e.PropertyName == GetPropertyName(() => mProfile.IsBlocks)))
                OnPropertyChanged(() => IsEnabledMarkerStyle);
        }

        private void SaveToContainer()
        {
            bool save = false;
            if (_midpointSettings != null && !isInit)
            {
                if (_midpointSettings.Active != IsSelected)
                {
                    _midpointSettings.Active = IsSelected;
                    save = true;
                }
                if (_midpointSettings.Marker.Active != IsLeftMarker)
                {
                    _midpointSettings.Marker.Active = IsLeftMarker;
                    _midpointSettings.Highlighted = !IsLeftMarker;
                    save = true;
                }
                int color = MidpointColor.MediaColorToInt(AlphaType.Opaque, ARGBScheme.INT_REPO_TPO);
                if (_midpointSettings.color != color)
                {
                    _midpointSettings.color = color;
                    _midpointSettings.Extension.color = color;
                    _midpointSettings.Marker.color = color;
                    save = true;
                }
                EMarkerType markerType = IsMarkerChevron ? EMarkerType.Chevron : EMarkerType.Arrow;
                if (_midpointSettings.Marker.Type != markerType)
                {
                    _midpointSettings.Marker.Type = markerType;
                    save = true;
                }
                if (_midpointSettings.Extension.Active != IsViewLine)
                {
                    _midpointSettings.Extension.Active = IsViewLine;
                    save = true;
                }
            }
            if (save && SettingsRepository != null)
                SettingsRepository.Push();
        }

        public override void Dispose()
        {
            if (MProfile != null)
            {
                if (MProfile.isPropertyChanged)
                    MProfile.PropertyChanged -= MProfile_PropertyChanged;
                MProfile = null;
            }
            if (isPropertyChanged)
                PropertyChanged -= MidpointVM_PropertyChanged;
            COMUtils.ReleaseComRef<IMidpointSettings>(_midpointSettings);
            _midpointSettings = null;
            COMUtils.ReleaseComRef<ISettingsRepository>(_settingsRepository);
            _settingsRepository = null;
        }
    }
}
