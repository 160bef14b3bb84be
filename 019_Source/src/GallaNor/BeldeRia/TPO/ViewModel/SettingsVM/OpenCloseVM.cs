/*
 * Holds the user-editable settings for one open or close marker, with the kind fixed at
 * construction. The constructor copies values from an optional IOpenCloseSettings object while
 * isInit is set, so these loads are not written back. After that, every PropertyChanged event runs
 * SaveToContainer. It compares each bound value with the settings object, copies over only the
 * ones that differ, and pushes through the repository once if anything changed. Dispose detaches
 * the handler and releases the settings COM references.
 */
using torlelio.interop;
using BeldeRia.Properties;
using BeldeRia.TPO.Enums;
using BeldeRia.TPO.Interfaces;
using BrineLia;
using BrineLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    /// <summary>
    /// Представление для выбора видимости объектов
    /// </summary>
    public class OpenCloseVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        /// <summary>
        /// Settings object that values are read from and written back to; when null, the view model
        /// only keeps its own state and saves nothing.
        /// </summary>
        private IOpenCloseSettings _openCloseSettings { get; set; }
        private ISettingsRepository _settingsRepository;
        /// <summary>
        /// Obtained lazily by casting the settings object and cached after the first successful
        /// cast; it stays null when there are no settings or the cast fails.
        /// </summary>
        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_openCloseSettings != null && _settingsRepository == null)
                    _settingsRepository = _openCloseSettings as ISettingsRepository;
                return _settingsRepository;
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            // IsEnabled simply mirrors this value, so both notifications are raised to keep
            // bindings on either property current.
            set { _isSelected = value; OnPropertyChanged(() => IsSelected); OnPropertyChanged(() => IsEnabled); }
        }

        private bool _isSelectedEnable = true;
        public bool IsSelectedEnable
        {
            get { return _isSelectedEnable; }
            private set { _isSelectedEnable = value; OnPropertyChanged(() => IsSelectedEnable); }
        }

        private bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; OnPropertyChanged(() => IsOpen); }
        }

        public string Name
        {
            // The label depends only on the kind fixed in the constructor, so it never needs a
            // change notification.
            get { return _isTypeOpen ? TPOResource.TAB_MarkerOpen : TPOResource.TAB_MarkerClose; }
        }

        #region ITPOBaseItem Implement
        public event ViewItem EventViewItem;
        /// <summary>
        /// A new BaseCommand is built on every read, and it raises EventViewItem with this instance
        /// as the argument.
        /// </summary>
        public System.Windows.Input.ICommand ViewItemCommand
        {
            get
            {
                return new BaseCommand(() =>
                    {
                        if (EventViewItem != null)
                        {
                            EventViewItem(this);
                        }
                    });
            }
        }

        public bool IsEnabled
        {
            get
            {
                return (IsSelected);
            }
            set
            {
                IsSelected = value;
            }
        }
        #endregion

        private bool _isTypeOpen;
        public bool IsTypeOpen { get { return _isTypeOpen; } }

        private bool _isViewAsMarker;
        public bool IsViewAsMarker
        {
            get { return _isViewAsMarker; }
            set { _isViewAsMarker = value; OnPropertyChanged(() => IsViewAsMarker); }
        }

        private bool _isMBlockLetter;
        public bool IsMBlockLetter
        {
            get { return _isMBlockLetter; }
            set { _isMBlockLetter = value; OnPropertyChanged(() => IsMBlockLetter); }
        }

        /// <summary>
        /// The constructor overwrites this default with 'O' for the open kind or '#' for the close
        /// kind, writing the field directly so no notification is raised.
        /// </summary>
        private char _blockLetter = 'O';
        public char BlockLetter
        {
            get { return _blockLetter; }
            set
            {
                _blockLetter = value;
                OnPropertyChanged(() => BlockLetter);
                // BlockLetterView is computed from BlockLetter, so its binding must be refreshed
                // whenever the letter changes.
                OnPropertyChanged(() => BlockLetterView);
            }
        }

        public string BlockLetterView
        {
            get { return String.Format(TPOResource.rbUseLetter, BlockLetter); }
        }

        private System.Windows.Media.Color _openCloseColor = System.Windows.Media.Colors.Red;
        public System.Windows.Media.Color OpenCloseColor
        {
            get { return _openCloseColor; }
            set { _openCloseColor = value; OnPropertyChanged(() => OpenCloseColor); }
        }

        private bool _isMarkerChevron;
        public bool IsMarkerChevron
        {
            get { return _isMarkerChevron; }
            set
            {
                _isMarkerChevron = value;
                OnPropertyChanged(() => IsMarkerChevron);
                // Keeps the combo-box index binding in step when the flag is set directly, for
                // example from the constructor.
                OnPropertyChanged(() => SelectedIndexTypeMarker);
            }
        }

        /// <summary>
        /// Index 1 means chevron and 0 means the other type; any other value written is treated as
        /// 0. Setting 1 makes IsMarkerChevron true, and the next save writes EMarkerType.Chevron.
        /// </summary>
        public int SelectedIndexTypeMarker
        {
            get { return IsMarkerChevron ? 1 : 0; }
            set { IsMarkerChevron = value == 1 ? true : false; }
        }

        /// <summary>
        /// Built on first read and cached, which works because IsTypeOpen cannot change after
        /// construction. Position 0 is the non-chevron marker and position 1 is the chevron,
        /// matching SelectedIndexTypeMarker.
        /// </summary>
        private MarkerType[] _typeMarkers;
        public IEnumerable<MarkerType> TypeMarkers
        {
            get
            {
                if (_typeMarkers == null)
                    if (IsTypeOpen)
                        _typeMarkers = new MarkerType[] { default(MarkerType), MarkerType.LeftChevron };
                    else
                        _typeMarkers = new MarkerType[] { MarkerType.RightArrow, MarkerType.RightChevron };

                return _typeMarkers;
            }
        }

        private bool _isMarkerAlignPrice;
        public bool IsMarkerAlignPrice
        {
            get { return _isMarkerAlignPrice; }
            set
            {
                _isMarkerAlignPrice = value;
                OnPropertyChanged(() => IsMarkerAlignPrice);
                OnPropertyChanged(() => SelectedIndexMarkerAlign);
            }
        }

        /// <summary>
        /// Index 1 aligns the marker by price and 0 aligns it to the time line, in the same order
        /// as the names in NameMarkerAlign.
        /// </summary>
        public int SelectedIndexMarkerAlign
        {
            get { return IsMarkerAlignPrice ? 1 : 0; }
            set { IsMarkerAlignPrice = value == 1 ? true : false; }
        }

        public IEnumerable<string> NameMarkerAlign
        {
            get { return _nameMarkerAlign; }
        }
        private string[] _nameMarkerAlign = new string[] { TPOResource.Block, TPOResource.Price };

        private MarketProfileVM _mProfile;
        public MarketProfileVM MProfile
        {
            get { return _mProfile; }
            private set
            {
                _mProfile = value;
                OnPropertyChanged(() => MProfile);
            }
        }

        /// <summary>
        /// Set only while the constructor runs, so property changes raised during loading skip the
        /// write-back in SaveToContainer.
        /// </summary>
        private bool isInit;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="isTypeOpen">Тип маркера (открытия/закрытия)</param>
        /// <param name="mProfile">Ссылка на родительский объект</param>
        /// <param name="openCloseSettings">Настройки маркера</param>
        public OpenCloseVM(bool isTypeOpen, MarketProfileVM mProfile, IOpenCloseSettings openCloseSettings = null)
        {
            isInit = true;

            _isTypeOpen = isTypeOpen;
            // The letter is assigned to the field here, before any settings are read. It is not
            // among the values SaveToContainer writes back.
            _blockLetter = _isTypeOpen ? 'O' : '#';

            _openCloseSettings = openCloseSettings;
            if (_openCloseSettings != null)
            {
                IsSelected = _openCloseSettings.Active;
                IsViewAsMarker = _openCloseSettings.Marker.Active;
                IsMBlockLetter = _openCloseSettings.Overridden;
                // Read as opaque, but written without alpha in SaveToContainer, so the comparisons
                // there work on the alpha-free integer.
                OpenCloseColor = ColorHelper.IntToMediaColor(_openCloseSettings.color, AlphaType.Opaque, ARGBScheme.ColorRef);

                IsMarkerAlignPrice = _openCloseSettings.Marker.Alignment == EMarkerAlignment.byPrice ? true : false;
                IsMarkerChevron = _openCloseSettings.Marker.Type == EMarkerType.Chevron ? true : false;
            }

            // Attached after loading, so every later property change triggers a save attempt. That
            // includes MProfile on the next line, but isInit is still true at that point, so
            // nothing is written.
            this.PropertyChanged += OpenCloseVM_PropertyChanged;
            this.MProfile = mProfile;

            isInit = false;
        }

        void OpenCloseVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SaveToContainer();
        }

        private void SaveToContainer()
        {
            bool isChanged = false;

            // Each field below is written only when it differs, so a change to a property with no
            // settings counterpart, such as IsOpen, results in no push.
            if (_openCloseSettings != null && !isInit)
            {
                if (_openCloseSettings.Active != this.IsSelected)
                {
                    _openCloseSettings.Active = this.IsSelected;
                    isChanged = true;
                }

                if (_openCloseSettings.Overridden != this.IsMBlockLetter)
                {
                    _openCloseSettings.Overridden = this.IsMBlockLetter;
                    // Highlighted is always kept as the inverse of Overridden, and it is updated
                    // only when Overridden changes.
                    _openCloseSettings.Highlighted = !this.IsMBlockLetter;
                    isChanged = true;
                }

                if (_openCloseSettings.color != ColorHelper.MediaColorToInt(this.OpenCloseColor, AlphaType.WithoutAlpha, ARGBScheme.ColorRef))
                {
                    _openCloseSettings.color = ColorHelper.MediaColorToInt(this.OpenCloseColor, AlphaType.WithoutAlpha, ARGBScheme.ColorRef);
                    // The marker color is kept equal to the main color, and the same alpha-free
                    // conversion is used for both.
                    _openCloseSettings.Marker.color = ColorHelper.MediaColorToInt(this.OpenCloseColor, AlphaType.WithoutAlpha, ARGBScheme.ColorRef);
                    isChanged = true;
                }

                if (_openCloseSettings.Marker.Active != this.IsViewAsMarker)
                {
                    _openCloseSettings.Marker.Active = this.IsViewAsMarker;
                    isChanged = true;
                }

                // A false flag maps to ToTimeLine, matching index 0 of SelectedIndexMarkerAlign.
                if (_openCloseSettings.Marker.Alignment != (this.IsMarkerAlignPrice ? EMarkerAlignment.byPrice : EMarkerAlignment.ToTimeLine))
                {
                    _openCloseSettings.Marker.Alignment = (this.IsMarkerAlignPrice ? EMarkerAlignment.byPrice : EMarkerAlignment.ToTimeLine);
                    isChanged = true;
                }

                if (_openCloseSettings.Marker.Type != (this.IsMarkerChevron ? EMarkerType.Chevron : EMarkerType.Arrow))
                {
                    _openCloseSettings.Marker.Type = (this.IsMarkerChevron ? EMarkerType.Chevron : EMarkerType.Arrow);
                    isChanged = true;
                }
            }

            // Push runs at most once per property change, however many fields were copied, and
            // only when a repository is available.
            if (isChanged && SettingsRepository != null)
            {
                SettingsRepository.Push();
            }
        }

        public string GroupRadioRealUniqueName
        {
            // Gives the open and close instances different radio-button group names, such as
            // GroupRealOpen and GroupRealClose, so their radio buttons do not share a group.
            get { return String.Format("GroupReal{0}", this._isTypeOpen ? "Open" : "Close"); }
        }

        public string GroupRadioFakeUniqueName
        {
            get { return String.Format("GroupFake{0}", this._isTypeOpen ? "Open" : "Close"); }
        }

        public override void Dispose()
        {
            if (MProfile != null)
                MProfile = null;

            if (isPropertyChanged)
            {
                this.PropertyChanged -= OpenCloseVM_PropertyChanged;
            }

            // The repository is released separately only when it is a different object from the
            // settings, so one object is not released twice.
            if (!ReferenceEquals(_settingsRepository, _openCloseSettings)) _settingsRepository.ReleaseComRef();
            _openCloseSettings.ReleaseComRef();
            _openCloseSettings = null;
            _settingsRepository = null;
        }
    }
}
