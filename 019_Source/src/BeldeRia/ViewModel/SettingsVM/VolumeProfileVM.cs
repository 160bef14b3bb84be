/*
 * A view model that exposes volume-profile display settings (histogram, border, column width,
 * alignment, two value areas, point of control, text info) as bindable properties. The constructor
 * copies values from an optional IVolumeProfileSettings object and only afterwards subscribes to
 * its own PropertyChanged event. From then on, every property change runs SaveToContainer, which
 * writes back only the fields that differ and calls Push once if any did. The repository used for
 * Push is obtained lazily by casting the same settings object, and Dispose detaches the handler
 * and releases both COM references.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using BeldeRia.TPO.Interfaces;
using BrineLia;
using VisualLibrary.Utils;
using VisualLibrary.Enum;
using BeldeRia.Properties;
using System.Windows.Media;
using torlelio.interop;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    public class VolumeProfileVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        #region ITPOBaseItem
        /// <summary>
        /// Starts true and has a private setter, so bindings can read it but only this class can
        /// change it.
        /// </summary>
        private bool _isSelectedEnable = true;
        public bool IsSelectedEnable
        {
            get
            {
                return _isSelectedEnable;
            }
            private set
            {
                _isSelectedEnable = value; OnPropertyChanged(() => IsSelectedEnable);
            }
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // IsEnabled is a pure alias of IsSelected, so its notification is raised here too;
                // without it, controls bound to IsEnabled would keep showing the old value.
                _isSelected = value; OnPropertyChanged(() => IsSelected); OnPropertyChanged(() => IsEnabled);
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
                _isOpen = value; OnPropertyChanged(() => IsOpen);
            }
        }
        /// <summary>
        /// A fixed resource string with no backing field, so it never raises a change notification.
        /// </summary>
        public string Name 
        { 
            get
            {
                return TPOResource.TAB_VolumeProfile;
            }
        }

        /// <summary>
        /// Used when item select
        /// </summary>
        public event ViewItem EventViewItem;

        /// <summary>
        /// Each read builds a new BaseCommand. Executing it passes this view model to
        /// EventViewItem, and does nothing when no handler is attached.
        /// </summary>
        public ICommand ViewItemCommand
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

        /// <summary>
        /// Reads and writes go straight through IsSelected, so setting this also raises both
        /// IsSelected and IsEnabled notifications.
        /// </summary>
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

        /// <summary>
        /// These field initializers are the values shown when the view model is built without a
        /// settings object; otherwise the constructor overwrites them.
        /// </summary>
        private Color _histogramColor = Colors.Red;
        public Color HistogramColor
        {
            get
            {
                return _histogramColor;
            }
            set
            {
                _histogramColor = value; OnPropertyChanged(() => HistogramColor);
            }
        }

        private bool _isActiveBorderColor;
        public bool IsActiveBorderColor
        {
            get
            {
                return _isActiveBorderColor;
            }
            set
            {
                _isActiveBorderColor = value; OnPropertyChanged(() => IsActiveBorderColor);
            }
        }

        private Color _borderColor = Colors.Pink;
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value; OnPropertyChanged(() => BorderColor);
            }
        }

        /// <summary>
        /// The identifier begins with a non-Latin С character, so code or bindings typed with a
        /// Latin C will not resolve to this property.
        /// </summary>
        private int _сolumnThickness = 80;
        public int СolumnThickness
        {
            get
            {
                return _сolumnThickness;
            }
            set
            {
                _сolumnThickness = value; OnPropertyChanged(() => СolumnThickness);
            }
        }

        private bool _isAlignRight;
        public bool IsAlignRight
        {
            get
            {
                return _isAlignRight;
            }
            set
            {
                _isAlignRight = value;
                OnPropertyChanged(() => IsAlignRight);
                // SelectedIndexAlign is derived from IsAlignRight, so it is notified here as well
                // to keep an alignment selector in step.
                OnPropertyChanged(() => SelectedIndexAlign);
            }
        }

        /// <summary>
        /// Maps the flag to a selector index: 0 is left, 1 is right. The setter treats only 1 as
        /// right, so any other value, such as -1 from a cleared selection, means left.
        /// </summary>
        public int SelectedIndexAlign
        {
            get
            {
                if (!IsAlignRight)
                {
                    return 0;
                }
                return 1;
            }
            set
            {
                IsAlignRight = value == 1;
            }
        }

        /// <summary>
        /// The array order must match SelectedIndexAlign: index 0 is Left, index 1 is Right.
        /// </summary>
        string[] _nameAlign = { TPOResource.Left, TPOResource.Right };
        public IEnumerable<string> NameAlign
        {
            get
            {
                return _nameAlign;
            }
        }

        private bool _isHighLightValueArea;
        public bool IsHighLightValueArea
        {
            get
            {
                return _isHighLightValueArea;
            }
            set
            {
                _isHighLightValueArea = value; OnPropertyChanged(() => IsHighLightValueArea);
            }
        }

        private Color _valueAreaColor = Colors.Blue;
        public Color ValueAreaColor
        {
            get
            {
                return _valueAreaColor;
            }
            set
            {
                _valueAreaColor = value; OnPropertyChanged(() => ValueAreaColor);
            }
        }

        private bool _isHighlightPointofControl;
        public bool IsHighlightPointofControl
        {
            get
            {
                return _isHighlightPointofControl;
            }
            set
            {
                _isHighlightPointofControl = value; OnPropertyChanged(() => IsHighlightPointofControl);
            }
        }

        private Color _pointofControlColor = Colors.Blue;
        public Color PointofControlColor
        {
            get
            {
                return _pointofControlColor;
            }
            set
            {
                _pointofControlColor = value; OnPropertyChanged(() => PointofControlColor);
            }
        }

        private int _vaSize = 20;
        public int VASize
        {
            get
            {
                return _vaSize;
            }
            set
            {
                _vaSize = value; OnPropertyChanged(() => VASize);
            }
        }

        private bool _isTextInfo;
        public bool IsTextInfo
        {
            get
            {
                return _isTextInfo;
            }
            set
            {
                _isTextInfo = value; OnPropertyChanged(() => IsTextInfo);
            }
        }

        private Color _textInfoColor = Colors.Blue;
        public Color TextInfoColor
        {
            get
            {
                return _textInfoColor;
            }
            set
            {
                _textInfoColor = value; OnPropertyChanged(() => TextInfoColor);
            }
        }

        private bool _isHighLightValueArea2;
        public bool IsHighLightValueArea2
        {
            get
            {
                return _isHighLightValueArea2;
            }
            set
            {
                _isHighLightValueArea2 = value; OnPropertyChanged(() => IsHighLightValueArea2);
            }
        }

        private Color _valueArea2Color = Colors.Blue;
        public Color ValueArea2Color
        {
            get
            {
                return _valueArea2Color;
            }
            set
            {
                _valueArea2Color = value; OnPropertyChanged(() => ValueArea2Color);
            }
        }

        private int _va2Size = 20;
        public int VA2Size
        {
            get
            {
                return _va2Size;
            }
            set
            {
                _va2Size = value; OnPropertyChanged(() => VA2Size);
            }
        }

        /// <summary>
        /// Null when the view model is built without settings or after Dispose; in both cases
        /// SaveToContainer writes and pushes nothing.
        /// </summary>
        private IVolumeProfileSettings _vProfileSettings { get; set; }
        private ISettingsRepository _settingsRepository;

        /// <summary>
        /// Resolved by casting the settings object on first use and cached once the cast succeeds.
        /// If the object does not implement ISettingsRepository, the cast yields null, the cast is
        /// retried on every read, and Push is skipped.
        /// </summary>
        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_vProfileSettings != null && _settingsRepository == null)
                {
                    _settingsRepository = _vProfileSettings as ISettingsRepository;
                }
                return _settingsRepository;
            }
        }

        /// <summary>
        /// True while the constructor copies the stored values; SaveToContainer ignores calls while
        /// it is set.
        /// </summary>
        bool isInit;

        public VolumeProfileVM(IVolumeProfileSettings vProfileSettings = null) : base(null)
        {
            isInit = true;
            _vProfileSettings = vProfileSettings;
            if (_vProfileSettings != null)
            {
                IsSelected = _vProfileSettings.Active;
                // Colours are read with AlphaType.Opaque but written back with AlphaType.Ignore
                // under the same COREDEF scheme. SaveToContainer compares in the integer form, so
                // an untouched colour counts as unchanged only when the two conversions give the
                // same integer.
                HistogramColor = ColorHelper.IntToMediaColor(_vProfileSettings.color, AlphaType.Opaque, ARGBScheme.COREDEF);
                IsActiveBorderColor = _vProfileSettings.Border.Active;
                BorderColor = ColorHelper.IntToMediaColor(_vProfileSettings.Border.color, AlphaType.Opaque, ARGBScheme.COREDEF);
                СolumnThickness = _vProfileSettings.Width;
                // Only the Right enum value loads as right-aligned; every other stored orientation
                // loads as left.
                IsAlignRight = _vProfileSettings.Orientation == EVolumeProfileOrientation.Right;

                IsHighLightValueArea = _vProfileSettings.ValueArea.Active;
                VASize = _vProfileSettings.ValueArea.Value;
                ValueAreaColor = ColorHelper.IntToMediaColor(_vProfileSettings.ValueArea.color, AlphaType.Opaque, ARGBScheme.COREDEF);

                IsHighlightPointofControl = _vProfileSettings.POC.Active;
                PointofControlColor = ColorHelper.IntToMediaColor(_vProfileSettings.POC.color, AlphaType.Opaque, ARGBScheme.COREDEF);

                IsTextInfo = _vProfileSettings.TextInfo.Active;
                TextInfoColor = ColorHelper.IntToMediaColor(_vProfileSettings.TextInfo.color, AlphaType.Opaque, ARGBScheme.COREDEF);

                IsHighLightValueArea2 = _vProfileSettings.ValueArea2.Active;
                VA2Size = _vProfileSettings.ValueArea2.Value;
                ValueArea2Color = ColorHelper.IntToMediaColor(_vProfileSettings.ValueArea2.color, AlphaType.Opaque, ARGBScheme.COREDEF);
            }
            // Subscribing only after the copy keeps the assignments above from reaching
            // SaveToContainer through this handler.
            PropertyChanged += VolumeProfileVM_PropertyChanged;
            isInit = false;
        }

        /// <summary>
        /// Runs for every property change, including ones not stored in the settings such as IsOpen
        /// or IsSelectedEnable. Those calls compare the fields but find no difference, so they do
        /// not Push.
        /// </summary>
        void VolumeProfileVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveToContainer();
        }

        #region PickFormHistogramCommand
        public ICommand PickFormHistogramCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    // Copies the histogram colour to the border; the BorderColor setter raises
                    // PropertyChanged, which saves the new value through the handler.
                    BorderColor = HistogramColor;
                });
            }
        }
        #endregion

        /// <summary>
        /// Compares each of the 16 stored fields with the current property value, overwrites only
        /// those that differ, and pushes once at the end. Because it runs after each single
        /// property change, usually at most one field differs per call.
        /// </summary>
        private void SaveToContainer()
        {
            bool needPush = false;
            if (_vProfileSettings != null && !isInit)
            {
                if (_vProfileSettings.Active != IsSelected)
                {
                    _vProfileSettings.Active = IsSelected;
                    needPush = true;
                }
                // The colour is converted twice, once for the comparison and once for the
                // assignment; both calls use the same arguments.
                if (_vProfileSettings.color != ColorHelper.MediaColorToInt(HistogramColor, AlphaType.Ignore, ARGBScheme.COREDEF))
                {
                    _vProfileSettings.color = ColorHelper.MediaColorToInt(HistogramColor, AlphaType.Ignore, ARGBScheme.COREDEF);
                    needPush = true;
                }
                if (_vProfileSettings.Border.Active != IsActiveBorderColor)
                {
                    _vProfileSettings.Border.Active = IsActiveBorderColor;
                    needPush = true;
                }
                if (_vProfileSettings.Border.color != ColorHelper.MediaColorToInt(BorderColor, AlphaType.Ignore, ARGBScheme.COREDEF))
                {
                    _vProfileSettings.Border.color = ColorHelper.MediaColorToInt(BorderColor, AlphaType.Ignore, ARGBScheme.COREDEF);
                    needPush = true;
                }
                if (_vProfileSettings.Width != СolumnThickness)
                {
                    _vProfileSettings.Width = СolumnThickness;
                    needPush = true;
                }
                // Orientation is compared as a raw integer, with 2 written for right and 1 for
                // left. Example: a stored value of 0 with IsAlignRight false gives 0 != 1, so 1 is
                // written and a push follows.
                if ((int)_vProfileSettings.Orientation != (IsAlignRight ? 2 : 1))
                {
                    _vProfileSettings.Orientation = (EVolumeProfileOrientation)(IsAlignRight ? 2 : 1);
                    needPush = true;
                }
                if (_vProfileSettings.ValueArea.Active != IsHighLightValueArea)
                {
                    _vProfileSettings.ValueArea.Active = IsHighLightValueArea;
                    needPush = true;
                }
                if (_vProfileSettings.ValueArea.Value != VASize)
                {
                    _vProfileSettings.ValueArea.Value = VASize;
                    needPush = true;
                }
                if (_vProfileSettings.ValueArea.color != ColorHelper.MediaColorToInt(ValueAreaColor, AlphaType.Ignore, ARGBScheme.COREDEF))
                {
                    _vProfileSettings.ValueArea.color = ColorHelper.MediaColorToInt(ValueAreaColor, AlphaType.Ignore, ARGBScheme.COREDEF);
                    needPush = true;
                }
                if (_vProfileSettings.POC.Active != IsHighlightPointofControl)
                {
                    _vProfileSettings.POC.Active = IsHighlightPointofControl;
                    needPush = true;
                }
                if (_vProfileSettings.POC.color != ColorHelper.MediaColorToInt(PointofControlColor, AlphaType.Ignore, ARGBScheme.COREDEF))
                {
                    _vProfileSettings.POC.color = ColorHelper.MediaColorToInt(PointofControlColor, AlphaType.Ignore, ARGBScheme.COREDEF);
                    needPush = true;
                }
                if (_vProfileSettings.TextInfo.Active != IsTextInfo)
                {
                    _vProfileSettings.TextInfo.Active = IsTextInfo;
                    needPush = true;
                }
                if (_vProfileSettings.TextInfo.color != ColorHelper.MediaColorToInt(TextInfoColor, AlphaType.Ignore, ARGBScheme.COREDEF))
                {
                    _vProfileSettings.TextInfo.color = ColorHelper.MediaColorToInt(TextInfoColor, AlphaType.Ignore, ARGBScheme.COREDEF);
                    needPush = true;
                }
                if (_vProfileSettings.ValueArea2.Active != IsHighLightValueArea2)
                {
                    _vProfileSettings.ValueArea2.Active = IsHighLightValueArea2;
                    needPush = true;
                }
                if (_vProfileSettings.ValueArea2.Value != VA2Size)
                {
                    _vProfileSettings.ValueArea2.Value = VA2Size;
                    needPush = true;
                }
                if (_vProfileSettings.ValueArea2.color != ColorHelper.MediaColorToInt(ValueArea2Color, AlphaType.Ignore, ARGBScheme.COREDEF))
                {
                    _vProfileSettings.ValueArea2.color = ColorHelper.MediaColorToInt(ValueArea2Color, AlphaType.Ignore, ARGBScheme.COREDEF);
                    needPush = true;
                }
            }
            // Short-circuit evaluation means the repository getter, and its cast, runs only when
            // something actually changed.
            if (needPush && SettingsRepository != null)
            {
                SettingsRepository.Push();
            }
        }

        /// <summary>
        /// Detaches the save handler first, so property changes made during or after disposal no
        /// longer write to the released object. Afterwards both fields are null, so any later
        /// SaveToContainer call does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (isPropertyChanged)
            {
                PropertyChanged -= VolumeProfileVM_PropertyChanged;
            }
            // _settingsRepository is only ever assigned by casting _vProfileSettings, so when the
            // two refer to the same object this check skips a second release of that object.
            if (!ReferenceEquals(_settingsRepository, _vProfileSettings)) BrineLia.COMUtils.ReleaseComRef(_settingsRepository);
            BrineLia.COMUtils.ReleaseComRef(_vProfileSettings);
            _vProfileSettings = null;
            _settingsRepository = null;
        }
    }
}
