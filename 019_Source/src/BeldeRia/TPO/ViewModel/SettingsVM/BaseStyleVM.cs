using BeldeRia.TPO.Interfaces;
using BrineLia;
using BrineLia;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    public class BaseStyleVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        #region Field Vars

        /// <summary>
        /// Color of Last Price Marker
        /// </summary>
        private Color _lastPriceMarkerColor = Colors.LightGreen;

        #endregion Field Vars

        #region Properties

        private bool _isSelectedEnable;
        /// <summary>
        /// Check if IsSelected is enabled.
        /// </summary>
        public bool IsSelectedEnable
        {
            get
            {
                return _isSelectedEnable;
            }
            private set
            {
                _isSelectedEnable = value;
                OnPropertyChanged(() => IsSelectedEnable);
            }
        }

        /// <summary>
        /// Always true
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return true;
            }
            set
            {
                // The value is not stored. The setter only raises change notifications for
                // IsSelected and for IsEnabled, which depends on it.
                OnPropertyChanged(() => IsSelected);
                OnPropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// If its Open or not
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// If its Open or not
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                _isOpen = value;
                OnPropertyChanged(() => IsOpen);
            }
        }

        /// <summary>
        /// Tab title
        /// </summary>
        public string Name
        {
            get
            {
                return Properties.TPOResource.TAB_LastPriceMarker;
            }
        }

        /// <summary>
        /// Data Context to Use
        /// </summary>
        public object DContext
        {
            get;
            set;
        }

        /// <summary>
        /// Event to send back.
        /// </summary>
        public event ViewItem EventViewItem;

        #region Interfaces

        /// <summary>
        /// View Item Command - "Not Used"
        /// </summary>
        public ICommand ViewItemCommand
        {
            get
            {
                // Each read builds a new command. It does nothing when no handler is attached to
                // EventViewItem.
                return new BaseCommand(() =>
                {
                    if (EventViewItem != null)
                    {
                        EventViewItem(this);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Check if Tab is enabled (not open/close)
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // IsEnabled mirrors IsSelected, so it always reads true.
                return IsSelected;
            }
            set
            {
                IsSelected = value;
            }
        }

        /// <summary>
        /// Set while the settings are being loaded
        /// </summary>
        private bool isInit;

        #endregion Interfaces

        /// <summary>
        /// Color of Last Price Marker
        /// </summary>
        public Color LastPriceMarkerColor
        {
            get
            {
                return _lastPriceMarkerColor;
            }
            set
            {
                _lastPriceMarkerColor = value;
                OnPropertyChanged(() => LastPriceMarkerColor);

            }
        }

        /// <summary>
        /// Current Active Market Profile Settings
        /// </summary>
        private torlelio.interop.IMarketProfileSettings _mpSettings { get; set; }

        /// <summary>
        /// Gets the Settings Repository
        /// </summary>
        private torlelio.interop.ISettingsRepository SettingsRepository
        {
            get
            {
                // The repository is the settings object cast to the repository interface. If that
                // cast yields null, it is tried again on the next access.
                if (_mpSettings != null && _settingsRepository == null)
                {
                    _settingsRepository = _mpSettings as torlelio.interop.ISettingsRepository;
                }
                return _settingsRepository;
            }
        }

        /// <summary>
        /// Settings Repository
        /// </summary>
        private torlelio.interop.ISettingsRepository _settingsRepository;
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mpSettings">Current Market Profile Settings</param>
        public BaseStyleVM(torlelio.interop.IMarketProfileSettings mpSettings = null)
            : base(null)
        {
            isInit = true; // dirty, since the variables aren't loaded from file yet.
            _mpSettings = mpSettings;

            if (_mpSettings != null)
            {
                //Import Colors from ProfileSettings
                LastPriceMarkerColor = ColorHelper.IntToMediaColor(_mpSettings.LastPriceMarkerColor, AlphaType.Ensure, ARGBScheme.RGB);
            }

            #region OnPropertyChanged
            // when the viewmodel's property has changed.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(BaseStyleVM_PropertyChanged);

            #endregion OnPropertyChanged

            isInit = false;
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// BaseStyleVM PropertyChanged - Check Changed Settings
        /// </summary>
        void BaseStyleVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every property change, including IsOpen and IsSelected, comes here. SaveToContainer
            // acts only on a changed marker colour.
            SaveToContainer();
        }

        #endregion Events

        #region Functions

        /// <summary>
        /// Save settings to Container
        /// </summary>
        private void SaveToContainer()
        {
            bool notifyCasSettings = false;
            // isInit keeps the constructor's import from being written back. Comparing the integer
            // forms means a change that leaves the stored value the same neither writes nor
            // pushes.
            if (_mpSettings != null && !isInit && _mpSettings.LastPriceMarkerColor != LastPriceMarkerColor.MediaColorToInt())
            {
                _mpSettings.LastPriceMarkerColor = LastPriceMarkerColor.MediaColorToInt();
                notifyCasSettings = true;
            }

            // The repository is pushed only when a value was actually written.
            if (notifyCasSettings && SettingsRepository != null)
            {
                SettingsRepository.Push();
            }
        }

        #endregion Functions

        #region IDisposable Members

        /// <summary>
        /// Dispose for Garbage Collector not make high usage of memory
        /// </summary>
        public override void Dispose()
        {
            if (isPropertyChanged)
            {
                PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(BaseStyleVM_PropertyChanged);
            }
            // When the repository is the same COM object as the settings, it is released only
            // once, by the next line, so the reference is not released twice.
            if (!ReferenceEquals(_settingsRepository, _mpSettings)) COMUtils.ReleaseComRef(_settingsRepository);
            COMUtils.ReleaseComRef(_mpSettings);
            // With both fields cleared, a later property change makes SaveToContainer do nothing
            // and SettingsRepository return null.
            _mpSettings = null;
            _settingsRepository = null;
        }

        #endregion IDisposable Members
    }
}
