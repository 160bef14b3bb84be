/*
 * Holds point-of-control settings as bindable properties and writes them back to an IPOCSettings
 * object. The constructor copies the stored values into the properties while isInit is true, then
 * attaches PointOfControlVM_PropertyChanged to its own PropertyChanged. From then on every change
 * notification runs SaveToContainer, which copies only the differing values back and pushes the
 * repository once. Changes on the linked MarketProfileVM re-raise IsEnabledMarkerStyle. Dispose
 * detaches both handlers and releases the settings and repository through ReleaseComRef.
 */
namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    #region

    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using System.Windows.Media;

    using BeldeRia.Properties;
    using BeldeRia.TPO.Enums;
    using BeldeRia.TPO.Interfaces;

    using torlelio.interop;

    using BrineLia;

    using BrineLia;

    using VisualLibrary.Controls.TabControlExt;
    #endregion

    /// <summary>
    ///     View Model для настроек Точки Управления
    /// </summary>
    public class PointOfControlVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        #region Свойства
        

        #region IsSelected

        private bool _isSelected;

        private bool _isSelectedEnable = true;

        /// <summary>
        ///     Значение выделено
        /// </summary>
        public bool IsSelectedEnable
        {
            get
            {
                return _isSelectedEnable;
            }
            private set
            {
                this._isSelectedEnable = value;
                OnPropertyChanged(() => IsSelectedEnable);
            }
        }
        
        /// <summary>
        ///     Значение выделено
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged(() => IsSelected);
                // IsEnabled is an alias of IsSelected, so both names are notified. Each
                // notification also triggers SaveToContainer through the constructor's
                // subscription.
                OnPropertyChanged(() => IsEnabled);
            }
        }

        #endregion

        #region IsOpen

        private bool _isOpen;

        /// <summary>
        /// Тотигается ли вкладка
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                // IsOpen has no counterpart in IPOCSettings. Its notification still runs
                // SaveToContainer, which pushes only if some stored value differs.
                _isOpen = value;
                OnPropertyChanged(() => IsOpen);
            }
        }

        #endregion

        #region Name

        /// <summary>
        ///     Название настройки
        /// </summary>
        public string Name
        {
            get
            {
                // This is a fixed caption from the TPO resources; there is no setter.
                return TPOResource.TAB_MarkerPOC;
            }
        }
        #endregion

        #region ViewItemCommand

        /// <summary>
        /// Событие клика по фону вкладки левого периода
        /// </summary>
        public event ViewItem EventViewItem;

        /// <summary>
        /// Команда клика по фону вкладки левого периода
        /// </summary>
        public ICommand ViewItemCommand
       {
           get
           {
               // A new BaseCommand is built on every get. Executing it raises EventViewItem with
               // this view model as the argument, but only when a handler is attached.
               return new BaseCommand(()=>
               {
                   if(EventViewItem!=null)
                       EventViewItem(this);
               });
           }
       }

        #endregion
        
        #region IsEnabled

        /// <summary>
        /// Выключен\выключен
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return IsSelected;
            }
            set
            {
                // This goes through the IsSelected setter, which raises both IsSelected and
                // IsEnabled.
                IsSelected = value;
            }
        } 

        #endregion

        #region IsLeftMarker

        private bool _isLeftMarker;

        /// <summary>
        /// Левый маркер
        /// </summary>
        public bool IsLeftMarker
        {
            get
            {
                return _isLeftMarker;
            }
            set
            {
                this._isLeftMarker = value;
                this.OnPropertyChanged(() => IsLeftMarker);
                // IsEnabledMarkerStyle simply returns IsLeftMarker, so bindings to it must be told
                // whenever this flag changes.
                this.OnPropertyChanged(() => IsEnabledMarkerStyle);
            }
        }

        #endregion

        #region POCColor

        private Color _pOCColor = Colors.Red;

        /// <summary>
        /// Цвет линии точки управления
        /// </summary>
        public Color POCColor
        {
            get
            {
                return _pOCColor;
            }
            set
            {
                this._pOCColor = value;
                this.OnPropertyChanged(() => POCColor);
            }
        }

        #endregion

        #region IsMarkerChevron

        private bool _isMarkerChevron;

        /// <summary>
        /// MarkerChevron
        /// </summary>
        public bool IsMarkerChevron
        {
            get
            {
                return _isMarkerChevron;
            }
            set
            {
                _isMarkerChevron = value;
                this.OnPropertyChanged(() => IsMarkerChevron);
                // SelectedIndexTypeMarker is derived from this flag, so its bindings are refreshed
                // here as well.
                this.OnPropertyChanged(() => SelectedIndexTypeMarker);
            }
        }

        /// <summary>
        /// Выбранный тип используемого маркера 0 - стрелка, 1 - шеврон
        /// </summary>
        public int SelectedIndexTypeMarker
        {
            get
            {
                // The index follows the order of _typeMarkers: 0 is LeftArrow and 1 is
                // LeftChevron.
                return IsMarkerChevron ? 1 : 0;
            }

            set
            {
                // 1 это Шеврон, 0 - стрелка
                IsMarkerChevron = (value == 1);
            }
        }

        /// <summary>
        /// <see cref="MarkerType"/>
        /// </summary>
        public System.Collections.Generic.IEnumerable<MarkerType> TypeMarkers
        {
            get
            {
                return _typeMarkers;
            }
        }

        /// <summary>
        /// These are the combo box items; their positions are the indexes used by
        /// SelectedIndexTypeMarker.
        /// </summary>
        private MarkerType[] _typeMarkers = new MarkerType[2]
        { 
          MarkerType.LeftArrow,
          MarkerType.LeftChevron
        };

        #endregion

        #region IsViewLine

        private bool _isViewLine;

        /// <summary>
        ///     Показывать продление линии
        /// </summary>
        public bool IsViewLine
        {
            get
            {
                return _isViewLine;
            }
            set
            {
                _isViewLine = value;
                OnPropertyChanged(() => IsViewLine);
            }
        }
        #endregion

        #region MProfile

        private MarketProfileVM _mProfile;

        /// <summary>
        /// Профиль рыночный
        /// </summary>
        public MarketProfileVM MProfile
        {
            get
            {
                return _mProfile;
            }
            // This is private: the value is set in the constructor and cleared in Dispose.
            private set
            {
                _mProfile = value;
                this.OnPropertyChanged(() => MProfile);
            }
        }

        /// <summary>
        ///     ВКлючить настройки маркера
        /// </summary>
        public bool IsEnabledMarkerStyle
        {
            get
            {
                return IsLeftMarker;
            }
        }

        #endregion

        #region SettingsRepository

        /// <summary>
        ///     Исходные настройки точки управления
        /// </summary>
        private IPOCSettings _pocSettings { get; set; }

        private ISettingsRepository _settingsRepository = null;

        /// <summary>
        /// The repository is cast from _pocSettings on the first read and then cached. It stays
        /// null while _pocSettings is null or does not implement ISettingsRepository.
        /// </summary>
        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_pocSettings != null && _settingsRepository == null)
                {
                    _settingsRepository = _pocSettings as ISettingsRepository;
                }

                return _settingsRepository;
            }
        }
        #endregion

        /// <summary>
        /// This is true only while the constructor runs. It makes SaveToContainer skip all writes,
        /// for example when assigning MProfile raises PropertyChanged after the save handler has
        /// been attached.
        /// </summary>
        private bool isInit;
        #endregion Свойства

        #region Методы

        /// <summary>
        /// Сохранить
        /// </summary>
        private void SaveToContainer()
        {
            // This flag collects whether any field was written, so Push runs at most once per
            // call, however many values differ.
            var save = false;
            if (_pocSettings != null && !isInit)
            {
                if (_pocSettings.Active != IsSelected)
                {
                    _pocSettings.Active = IsSelected;
                    save = true;
                }

                if (_pocSettings.Marker.Active != IsLeftMarker)
                {
                    _pocSettings.Marker.Active = IsLeftMarker;
                    // The stored Highlighted flag is kept as the inverse of the marker flag. For
                    // example, IsLeftMarker true writes Marker.Active true and Highlighted false.
                    _pocSettings.Highlighted = !IsLeftMarker;
                    save = true;
                }

                // The color is written opaque into the main, extension and marker colors, but only
                // the main color is compared. The other two are therefore rewritten only when the
                // main color differs.
                if (_pocSettings.color !=
                    POCColor.MediaColorToInt(AlphaType.Opaque, ARGBScheme.INT_REPO_TPO))
                {
                    _pocSettings.color = POCColor.MediaColorToInt(AlphaType.Opaque, ARGBScheme.INT_REPO_TPO);
                    _pocSettings.Extension.color = POCColor.MediaColorToInt(AlphaType.Opaque, ARGBScheme.INT_REPO_TPO);
                    _pocSettings.Marker.color = POCColor.MediaColorToInt(AlphaType.Opaque, ARGBScheme.INT_REPO_TPO);

                    save = true;
                }

                // The stored type is compared as an int against the value the chevron flag maps
                // to: chevron true means Chevron, otherwise Arrow.
                if ((int)_pocSettings.Marker.Type != (IsMarkerChevron ? (int)EMarkerType.Chevron : (int)EMarkerType.Arrow))
                {
                    _pocSettings.Marker.Type = IsMarkerChevron ? EMarkerType.Chevron : EMarkerType.Arrow; 
                    save = true;
                }

                if (_pocSettings.Extension.Active != IsViewLine)
                {
                    _pocSettings.Extension.Active = IsViewLine;
                    save = true;
                }
            }

            // Push is skipped when nothing differed or when _pocSettings does not implement
            // ISettingsRepository.
            if (save && SettingsRepository != null)
            {
                SettingsRepository.Push();
            }
        }

        #endregion

        /// <summary>
        ///     Создает экземляр PointOfControlVM
        /// </summary>
        /// <param name="pocSettings">Исходные настройки</param>
        public PointOfControlVM(MarketProfileVM mProfile, IPOCSettings pocSettings = null)
        {
            // This is set before loading so that any save triggered during construction is
            // skipped.
            isInit = true;

            _pocSettings = pocSettings;
            if (_pocSettings != null)
            {
                IsSelected = _pocSettings.Active;
                IsLeftMarker = _pocSettings.Marker.Active;
                // The stored color is read with AlphaType.Ignore, while SaveToContainer writes it
                // back with AlphaType.Opaque.
                POCColor = _pocSettings.color.IntToMediaColor(AlphaType.Ignore, ARGBScheme.INT_REPO_TPO);
                IsMarkerChevron = (_pocSettings.Marker.Type == EMarkerType.Chevron);
                IsViewLine = _pocSettings.Extension.Active;
            }

            // The handler is attached after loading, so the assignments above save nothing. From
            // here on, every property notification of this object runs SaveToContainer.
            PropertyChanged += PointOfControlVM_PropertyChanged;

            this.MProfile = mProfile;
            // mProfile must not be null, because it is dereferenced here without a check.
            this.MProfile.PropertyChanged += MProfile_PropertyChanged;

            isInit = false;
        }

        private void PointOfControlVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveToContainer();
        }

        /// <summary>
        /// Сработало измнение
        /// </summary>
        private void MProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a MarketProfileVM sender is handled. A change to IsLetters, IsBars or IsBlocks
            // re-raises IsEnabledMarkerStyle, which in turn runs SaveToContainer through this
            // object's own handler.
            var mProfile = sender as MarketProfileVM;
            if (mProfile != null)
            {
                if (e.PropertyName == GetPropertyName(() => mProfile.IsLetters)
                    || e.PropertyName == GetPropertyName(() => mProfile.IsBars)
                    || e.PropertyName == GetPropertyName(() => mProfile.IsBlocks))
                {
                    this.OnPropertyChanged(() => IsEnabledMarkerStyle);
                }
            }
        }

        #region Dispose
        /// <summary>
        /// Правильное удаление
        /// </summary>
        public override void Dispose()
        {
            if (MProfile != null)
            {
                if (MProfile.isPropertyChanged)
                {
                    this.MProfile.PropertyChanged -= MProfile_PropertyChanged;
                }

                // Clearing MProfile raises PropertyChanged while this object's own handler is
                // still attached, so SaveToContainer runs once more here; it pushes only if some
                // value differs.
                MProfile = null;
            }

            if (isPropertyChanged)
            {
                this.PropertyChanged -= PointOfControlVM_PropertyChanged;
            }

            // SettingsRepository is normally _pocSettings itself cast to the interface. This
            // reference check keeps the same object from being released twice, since _pocSettings
            // is released just below.
            if (!ReferenceEquals(_settingsRepository, _pocSettings))
            {
                _settingsRepository.ReleaseComRef();
            }
            _settingsRepository = null;

            _pocSettings.ReleaseComRef();
           _pocSettings = null;
        }

        #endregion Dispose
    }
}
