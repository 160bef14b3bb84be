/*
 * Backs the initial balance range settings tab. The constructor loads the main range values from a
 * settings object into bindable properties and builds four extension view models chained one after
 * another, each given its own extension settings. After construction, every property change of
 * this instance runs SaveToContainer, which writes back only the values that differ and pushes
 * through the settings repository once; the extensions save themselves on their own. Dispose
 * detaches the handler, disposes the four extensions and passes the settings references to
 * COMUtils.ReleaseComRef.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using torlelio.interop;
using BeldeRia.Properties;
using BeldeRia.TPO.Interfaces;
using BrineLia;
using BrineLia;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    public class IBRVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        /// <summary>
        /// True while the constructor loads values; SaveToContainer skips writing during that time.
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
        /// Also notifies IsEnabled, since IsEnabled reads and writes this same field.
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

        /// <summary>
        /// Read-only text from the TAB_IBR resource. It has no setter, so it never raises a change.
        /// </summary>
        public string Name
        {
            get
            {
                return TPOResource.TAB_IBR;
            }
        }

        public event ViewItem EventViewItem;
        /// <summary>
        /// Each read builds a new BaseCommand that raises EventViewItem with this instance when a
        /// handler is attached.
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

        private int _sizeCount = 1;
        public int SizeCount
        {
            get
            {
                return _sizeCount;
            }

            set
            {
                _sizeCount = value;
                OnPropertyChanged(() => SizeCount);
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

        private int _sizeLineThickness = 1;
        public int SizeLineThickness
        {
            get
            {
                return _sizeLineThickness;
            }
            set
            {
                _sizeLineThickness = value;
                OnPropertyChanged(() => SizeLineThickness);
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

        private Color _fillColor = Colors.Red;
        public Color FillColor
        {
            get
            {
                return _fillColor;
            }
            set
            {
                _fillColor = value;
                this.OnPropertyChanged(() => this.FillColor);
            }
        }

        #endregion

        #region Items extentions
        /// <summary>
        /// The four extension tabs built by the constructor. IBRExt2 to IBRExt4 each watch the
        /// previous one, so deselecting IBRExt1 clears IBRExt2, which clears IBRExt3, which clears
        /// IBRExt4. Each of them saves its own settings along the way.
        /// </summary>
        public IBRExtentionVM IBRExt1
        {
            get;
            set;
        }

        public IBRExtentionVM IBRExt2
        {
            get;
            set;
        }

        public IBRExtentionVM IBRExt3
        {
            get;
            set;
        }

        public IBRExtentionVM IBRExt4
        {
            get;
            set;
        }
        #endregion

        private ITPOBaseItem _settings_Selected;
        /// <summary>
        /// Setting this raises PropertyChanged and so runs SaveToContainer, which pushes only if a
        /// stored value differs.
        /// </summary>
        public ITPOBaseItem Settings_Selected
        {
            get
            {
                return _settings_Selected;
            }
            set
            {
                _settings_Selected = value;
                this.OnPropertyChanged(() => this.Settings_Selected);
            }
        }

        #region Dependency Items
        /// <summary>
        /// The settings object mirrored here. When it is null, all properties keep their defaults
        /// and nothing is saved.
        /// </summary>
        private IInitialBalanceRangeSettings _IBRSettings { get; set; }

        private ISettingsRepository _settingsRepository;
        /// <summary>
        /// Cast lazily from the settings object. A null result means SaveToContainer still updates
        /// the object but never calls Push.
        /// </summary>
        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_IBRSettings != null && _settingsRepository == null)
                    _settingsRepository = _IBRSettings as ISettingsRepository;
                return _settingsRepository;
            }
        }

        /// <summary>
        /// Writes only the values that differ from the settings object and calls Push once if any
        /// did. The four extension settings objects are left to their IBRExtentionVM instances;
        /// only the shared Extension sub-object is written here.
        /// </summary>
        private void SaveToContainer()
        {
            bool needUpdate = false;
            if (_IBRSettings != null && !isInit)
            {
                if (_IBRSettings.Active != this.IsSelected)
                {
                    _IBRSettings.Active = this.IsSelected;
                    needUpdate = true;
                }
                if (_IBRSettings.size != this.SizeCount)
                {
                    _IBRSettings.size = this.SizeCount;
                    needUpdate = true;
                }
                // The stored integer is compared with the current color converted the same way, so
                // reassigning an equal color writes nothing.
                if (_IBRSettings.color != ColorHelper.MediaColorToInt(FillColor, AlphaType.DontUse, ARGBScheme.Common))
                {
                    _IBRSettings.color = ColorHelper.MediaColorToInt(FillColor, AlphaType.DontUse, ARGBScheme.Common);
                    // The Extension line color has no property of its own here. It follows the
                    // main color and is copied in the same step.
                    _IBRSettings.Extension.color = _IBRSettings.color;
                    needUpdate = true;
                }
                if (_IBRSettings.Width != SizeThickness)
                {
                    _IBRSettings.Width = SizeThickness;
                    needUpdate = true;
                }
                if (_IBRSettings.Extension.Active != IsLinesView)
                {
                    _IBRSettings.Extension.Active = IsLinesView;
                    needUpdate = true;
                }

                if (_IBRSettings.Extension.Width != SizeThicknessHLine)
                {
                    _IBRSettings.Extension.Width = SizeThicknessHLine;
                    needUpdate = true;
                }
            }
            if (needUpdate && SettingsRepository != null)
                SettingsRepository.Push();
        }
        #endregion

        /// <summary>
        /// Loading happens while isInit is true and before this instance's handler is attached, so
        /// no value is written back. With a null argument, each extension also receives null and
        /// keeps its defaults.
        /// </summary>
        public IBRVM(IInitialBalanceRangeSettings iIBRSettings = null)
            : base(null)
        {
            isInit = true;

            _IBRSettings = iIBRSettings;
            if (_IBRSettings != null)
            {
                IsSelected = _IBRSettings.Active;
                SizeCount = _IBRSettings.size;
                FillColor = ColorHelper.IntToMediaColor(_IBRSettings.color, AlphaType.Skip, ARGBScheme.Common);
                SizeThickness = _IBRSettings.Width;
                IsLinesView = _IBRSettings.Extension.Active;
                SizeThicknessHLine = _IBRSettings.Extension.Width;
            }

            // IBRExt1 has no dependency and heads the chain; each later one receives the previous
            // instance. Name becomes the TAB_Extension text followed by a space and the tab
            // number. The object initializer sets Name after the extension's constructor has
            // attached its handler, so that assignment already runs the extension's save
            // comparison.
            IBRExt1 = new IBRExtentionVM(null, iIBRSettings != null ? iIBRSettings.IBRExtension1 : null)
            {
                Name = string.Format("{0} 1", TPOResource.TAB_Extension)
            };
            IBRExt2 = new IBRExtentionVM(IBRExt1, iIBRSettings != null ? iIBRSettings.IBRExtension2 : null)
            {
                Name = string.Format("{0} 2", TPOResource.TAB_Extension)
            };
            IBRExt3 = new IBRExtentionVM(IBRExt2, iIBRSettings != null ? iIBRSettings.IBRExtension3 : null)
            {
                Name = string.Format("{0} 3", TPOResource.TAB_Extension)
            };
            IBRExt4 = new IBRExtentionVM(IBRExt3, iIBRSettings != null ? iIBRSettings.IBRExtension4 : null)
            {
                Name = string.Format("{0} 4", TPOResource.TAB_Extension)
            };

            // Attached last so that the loading assignments above do not trigger saves.
            PropertyChanged += IBRVM_PropertyChanged;
            isInit = false;
        }

        /// <summary>
        /// Runs on every property change of this instance, whatever the property's name.
        /// </summary>
        void IBRVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveToContainer();
        }

        /// <summary>
        /// Detaches the handler and disposes the extensions in chain order. It then releases the
        /// repository, but only when it is a separate reference from the settings object, so one
        /// object is not released twice, and then the settings object itself. Both fields end as
        /// null.
        /// </summary>
        public override void Dispose()
        {
            if (isPropertyChanged)
            {
                PropertyChanged -= IBRVM_PropertyChanged;
            }

            // The extensions are disposed without a null check, relying on the constructor having
            // created all four.
            IBRExt1.Dispose();
            IBRExt2.Dispose();
            IBRExt3.Dispose();
            IBRExt4.Dispose();

            if (!ReferenceEquals(_settingsRepository, _IBRSettings)) COMUtils.ReleaseComRef(_settingsRepository);
            COMUtils.ReleaseComRef(_IBRSettings);
            _IBRSettings = null;

            _settingsRepository = null;
        }
    }
}
