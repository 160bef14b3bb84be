/*
 * Shows one extension's line settings in a WPF view and writes the user's edits back to a settings
 * object. The constructor copies the settings into bindable properties, then subscribes to its own
 * PropertyChanged, so every later change runs SaveToContainer. SaveToContainer copies back only
 * the values that differ and pushes through the settings repository once. An instance built with a
 * dependency VM watches it and clears its own selection when the dependency is deselected, so a
 * chain of instances switches off from the front. Dispose detaches both handlers and passes the
 * settings references to COMUtils.ReleaseComRef.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using torlelio.interop;
using BeldeRia.TPO.Interfaces;
using BrineLia;
using BrineLia;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    public class IBRExtentionVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        /// <summary>
        /// The preceding extension in a chain, or null for the first one. Only its deselection is
        /// acted on, as dependencyVM_PropertyChanged shows.
        /// </summary>
        private IBRExtentionVM _dependencyVM;
        /// <summary>
        /// True only while the constructor loads values, so SaveToContainer writes nothing back
        /// during loading.
        /// </summary>
        private bool isInit;

        #region Items property
        private bool _isSelectedEnable = true;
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
        private bool _isSelected;
        /// <summary>
        /// Setting this also notifies IsEnabled, because IsEnabled reads and writes this same
        /// field; a binding to either name stays in step.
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
                this.OnPropertyChanged(() => this.IsSelected);
                this.OnPropertyChanged(() => this.IsEnabled);
            }
        }

        private bool _isOpen;
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                _isOpen = value;
                this.OnPropertyChanged(() => this.IsOpen);
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                this.OnPropertyChanged(() => this.Name);
            }
        }




        public event ViewItem EventViewItem;
        /// <summary>
        /// A new BaseCommand is built on each read. Executing it raises EventViewItem with this
        /// instance, or does nothing if no handler is attached.
        /// </summary>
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
            get
            {
                return IsSelected;
            }
            set
            {
                IsSelected = value;
            }
        }
        #endregion
        #region Extra items

        private int _sizePercent = 50;
        public int SizePercent
        {
            get
            {
                return _sizePercent;
            }

            set
            {
                _sizePercent = value;
                OnPropertyChanged(() => SizePercent);
            }
        }

        private int[] _sizesThickness = new int[15] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

        public int[] SizesThickness
        {
            get
            {
                return _sizesThickness;
            }
            set
            {
                _sizesThickness = value;
                OnPropertyChanged(() => SizesThickness);
            }
        }
        private int _sizeThickness = 1;

        public int SizeThickness
        {
            get
            {
                return _sizeThickness;
            }
            set
            {
                _sizeThickness = value;
                OnPropertyChanged(() => SizeThickness);
            }
        }

        private bool _isLinesView;
        public bool IsLinesView
        {
            get
            {
                return _isLinesView;
            }
            set
            {
                _isLinesView = value;
                OnPropertyChanged(() => IsLinesView);
            }
        }

        private int _sizeThicknessHLine = 1;
        public int SizeThicknessHLine
        {
            get
            {
                return _sizeThicknessHLine;
            }
            set
            {
                _sizeThicknessHLine = value;
                OnPropertyChanged(() => SizeThicknessHLine);
            }
        }

        private Color _fillUpColor = Colors.Green;
        public Color FillUpColor
        {
            get
            {
                return _fillUpColor;
            }
            set
            {
                _fillUpColor = value;
                this.OnPropertyChanged(() => this.FillUpColor);
            }
        }

        private Color _fillDownColor = Colors.Red;
        public Color FillDownColor
        {
            get
            {
                return _fillDownColor;
            }
            set
            {
                _fillDownColor = value;
                this.OnPropertyChanged(() => this.FillDownColor);
            }
        }
        #endregion

        #region Dependency Items
        /// <summary>
        /// The settings object this view model mirrors. When it is null, the properties keep their
        /// defaults and SaveToContainer never writes.
        /// </summary>
        private IIBRExtensionSettings _iIBRExtSettings { get; set; }

        private ISettingsRepository _settingsRepository;
        /// <summary>
        /// Obtained lazily by casting the settings object. If the object does not implement
        /// ISettingsRepository, the cast gives null, nothing is pushed, and the cast is tried again
        /// on the next read.
        /// </summary>
        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_iIBRExtSettings != null && _settingsRepository == null)
                    _settingsRepository = _iIBRExtSettings as ISettingsRepository;
                return _settingsRepository;
            }
        }

        /// <summary>
        /// Compares each mirrored value with the settings object, writes only those that differ,
        /// then pushes once if any changed. Example: changing only SizePercent from 50 to 60 writes
        /// size and makes a single Push call.
        /// </summary>
        private void SaveToContainer()
        {
            bool needUpdate = false;
            if (_iIBRExtSettings != null && !isInit)
            {
                if (_iIBRExtSettings.Active != this.IsSelected)
                {
                    _iIBRExtSettings.Active = this.IsSelected;
                    needUpdate = true;
                }
                if (_iIBRExtSettings.size != this.SizePercent)
                {
                    _iIBRExtSettings.size = this.SizePercent;
                    needUpdate = true;
                }
                // IsLinesView drives both the Up and the Down extension. A stored mismatch (Up
                // active, Down inactive) loads as true, and the next save makes both sides active.
                if (_iIBRExtSettings.UpExtension.Active != this.IsLinesView
                    || _iIBRExtSettings.DownExtension.Active != this.IsLinesView)
                {
                    _iIBRExtSettings.UpExtension.Active = _iIBRExtSettings.DownExtension.Active = this.IsLinesView;
                    needUpdate = true;
                }
                // The current color is converted to the stored integer form each time and compared
                // with the stored value, so only an actual color change causes a write.
                if (_iIBRExtSettings.UpExtension.color != ColorHelper.MediaColorToInt(FillUpColor, AlphaType.DontUse, ARGBScheme.Common))
                {
                    _iIBRExtSettings.UpExtension.color = ColorHelper.MediaColorToInt(FillUpColor, AlphaType.DontUse, ARGBScheme.Common);
                    needUpdate = true;
                }
                if (_iIBRExtSettings.UpExtension.Width != SizeThicknessHLine
                    || _iIBRExtSettings.DownExtension.Width != SizeThicknessHLine)
                {
                    _iIBRExtSettings.UpExtension.Width = _iIBRExtSettings.DownExtension.Width = SizeThicknessHLine;
                    needUpdate = true;
                }
                if (_iIBRExtSettings.DownExtension.color != ColorHelper.MediaColorToInt(FillDownColor, AlphaType.DontUse, ARGBScheme.Common))
                {
                    _iIBRExtSettings.DownExtension.color = ColorHelper.MediaColorToInt(FillDownColor, AlphaType.DontUse, ARGBScheme.Common);
                    needUpdate = true;
                }
            }
            if (needUpdate && SettingsRepository != null)
                SettingsRepository.Push();
        }
        #endregion



        /// <summary>
        /// Property assignments here raise PropertyChanged before this instance's own handler is
        /// attached and while isInit is true, so loading never writes back.
        /// </summary>
        public IBRExtentionVM(IBRExtentionVM dependencyVM, IIBRExtensionSettings iIBRExtSettings = null)
            : base(null)
        {
            isInit = true;
            _iIBRExtSettings = iIBRExtSettings;
            if (_iIBRExtSettings != null)
            {
                IsSelected = _iIBRExtSettings.Active;
                SizePercent = _iIBRExtSettings.size;

                // The lines view counts as on if either side is active.
                IsLinesView = _iIBRExtSettings.UpExtension.Active || _iIBRExtSettings.DownExtension.Active;
                FillUpColor = ColorHelper.IntToMediaColor(_iIBRExtSettings.UpExtension.color, AlphaType.Skip, ARGBScheme.Common);
                // Only the Up width is loaded; the save writes this one value to both sides.
                SizeThicknessHLine = _iIBRExtSettings.UpExtension.Width;
                FillDownColor = ColorHelper.IntToMediaColor(_iIBRExtSettings.DownExtension.color, AlphaType.Skip, ARGBScheme.Common);
            }

            _dependencyVM = dependencyVM;
            if (_dependencyVM != null)
            {
                _dependencyVM.PropertyChanged += dependencyVM_PropertyChanged;
            }
            PropertyChanged += IBRExtentionVM_PropertyChanged;
            isInit = false;
        }

        /// <summary>
        /// Reacts only when the dependency turns IsSelected false while this instance is selected;
        /// turning the dependency on leaves this one unchanged. Clearing IsSelected here raises
        /// this instance's PropertyChanged, which saves and in turn reaches any instance that
        /// depends on this one.
        /// </summary>
        void dependencyVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == _dependencyVM)
            {
                if (e.PropertyName == Notify.GetPropertyName(() => _dependencyVM.IsSelected)
                    && !_dependencyVM.IsSelected 
                    && IsSelected)
                {
                    IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Any property change, including IsOpen or Name, runs the comparison; a push happens only
        /// when a stored value actually differs.
        /// </summary>
        void IBRExtentionVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveToContainer();
        }

        /// <summary>
        /// Unsubscribes from the dependency and from itself, then passes the repository and the
        /// settings object to COMUtils.ReleaseComRef and sets both fields to null.
        /// </summary>
        public override void Dispose()
        {
            if (_dependencyVM != null
                && _dependencyVM.isPropertyChanged)
            {
                _dependencyVM.PropertyChanged -= dependencyVM_PropertyChanged;
            }
            if (isPropertyChanged)
            {
                PropertyChanged -= IBRExtentionVM_PropertyChanged;
            }
            // After the cast, the repository is normally the settings object itself. It is passed
            // separately only when it is a different reference, so one object is not released
            // twice.
            if (!ReferenceEquals(_settingsRepository, _iIBRExtSettings)) COMUtils.ReleaseComRef(_settingsRepository);
            COMUtils.ReleaseComRef(_iIBRExtSettings);
            _iIBRExtSettings = null;

            _settingsRepository = null;
        }
    }
}
