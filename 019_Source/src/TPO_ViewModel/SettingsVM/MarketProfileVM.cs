/*
 * Backs a settings tab for a market profile display. It loads font, display style, colour, CAS
 * scheme, price increment and empty-level options from an IMarketProfileSettings object into
 * bindable properties, and writes edits back. The constructor copies values in while isInit is set
 * and hooks its own PropertyChanged only afterwards, so loading never triggers a write. After
 * that, every property notification runs SaveToContainer, which copies differing values into the
 * settings object and, if anything changed, calls PushEx through the same object viewed as
 * ISettingsRepository. The Letters, Blocks and Bars modes exclude one another, and letters and
 * blocks each keep their own CAS scheme, mirrored into the shared CAS_Settings taken from
 * Advanced_Settings.
 */
using torlelio.interop;
using BeldeRia.Properties;
using BeldeRia.TPO.CAS;
using BeldeRia.TPO.CAS.EnumTypes;
using BeldeRia.TPO.CAS.Model;
using BeldeRia.TPO.CAS.View;
using BeldeRia.TPO.CAS.ViewModel;
using BeldeRia.TPO.Interfaces;
using BrineLia;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    /// <summary>
    /// Every property setter stores into a private field and raises PropertyChanged. Because the
    /// class listens to its own PropertyChanged once construction ends, any setter call, including
    /// one made from inside another setter, starts a full SaveToContainer pass.
    /// </summary>
    public class MarketProfileVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
    {
        private bool _isSelectedEnable;
        public bool IsSelectedEnable
        {
            get { return _isSelectedEnable; }
            private set
            {
                _isSelectedEnable = value;
                OnPropertyChanged(() => IsSelectedEnable);
            }
        }

        /// <summary>
        /// Starts open; nothing in this class changes it except a caller setting IsOpen.
        /// </summary>
        private bool _isOpen = true;

        /// <summary>
        /// The getter is fixed at true and the setter discards its value. A set only raises
        /// notifications for IsSelected and IsEnabled, and each of those notifications still runs a
        /// SaveToContainer pass.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return true;
            }
            set
            {
                OnPropertyChanged(() => IsSelected);
                OnPropertyChanged(() => IsEnabled);
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                OnPropertyChanged(() => IsOpen);
            }
        }

        /// <summary>
        /// The tab caption comes from the localized TPOResource string, so it follows the resource
        /// culture rather than any stored setting.
        /// </summary>
        public string Name
        {
            get { return TPOResource.TAB_General; }
        }

        public object DContext { get; set; }

        public event ViewItem EventViewItem;
        /// <summary>
        /// A new BaseCommand is built on every read. When run, it raises EventViewItem with this
        /// instance as the argument, but only if a handler is attached.
        /// </summary>
        public ICommand ViewItemCommand
        {
            get
            {
                return new BaseCommand(
                    () =>
                    {
                        if (EventViewItem != null)
                            EventViewItem(this);
                    });
            }
        }

        /// <summary>
        /// Reads and writes pass straight through to IsSelected, so IsEnabled reports true in the
        /// same way.
        /// </summary>
        public bool IsEnabled
        {
            get { return IsSelected; }
            set
            {
                IsSelected = value;
            }
        }

        /// <summary>
        /// Default font: the first installed family with any name containing "Segoe UI", or null if
        /// none matches. The constructor replaces it when the settings object carries a non-blank
        /// FontName.
        /// </summary>
        private FontFamily _selectedFontFalmily = Fonts.SystemFontFamilies.FirstOrDefault(f => f.FamilyNames.Any(fn => fn.Value.Contains("Segoe UI")));
        public FontFamily SelectedFontFalmily
        {
            get { return _selectedFontFalmily; }
            set
            {
                _selectedFontFalmily = value;
                OnPropertyChanged(() => SelectedFontFalmily);
            }
        }


        
        /// <summary>
        /// The constructor overwrites these defaults when a settings object is given.
        /// SaveToContainer writes back only FontSize and the font name; MinFontSize and MaxFontSize
        /// are read but never written back.
        /// </summary>
        private int _fontSize = 12;
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                OnPropertyChanged(() => FontSize);
            }
        }

        private int _minFontSize = 6;
        public int MinFontSize
        {
            get { return _minFontSize; }
            set
            {
                _minFontSize = value;
                OnPropertyChanged(() => MinFontSize);
            }
        }

        private int _maxFontSize = 32;
        public int MaxFontSize
        {
            get { return _maxFontSize; }
            set
            {
                _maxFontSize = value;
                OnPropertyChanged(() => MaxFontSize);
            }
        }

        /// <summary>
        /// Turning Letters on switches Blocks and Bars off through their setters, so the three stay
        /// mutually exclusive. Each of those nested setters raises its own notification and save
        /// pass while this field is already true. Turning Letters off does not turn another mode
        /// on.
        /// </summary>
        private bool _isLetters = true;
        public bool IsLetters
        {
            get { return _isLetters; }
            set
            {
                _isLetters = value;
                if (value)
                {
                    IsBlocks = false;
                    IsBars = false;
                }

                OnPropertyChanged(() => IsLetters);

                // The mode being switched on clears the other modes through their setters. Their
                // false branch raises this notification, so the info text is refreshed for the
                // newly chosen mode as well.
                if (!value)
                    OnPropertyChanged(() => InfoDisplayMethodMarkerOrBlock);

                // When letters mode is chosen, the shared CAS settings switch to the letters
                // scheme. Nothing happens if the advanced settings or the scheme are missing.
                if (value)
                    if (CAS_Settings != null)
                        if (CasLettersSelected != null)
                            CAS_Settings.CAS_Scheme_Selected = CasLettersSelected;
            }
        }

        private bool _isLettersBackground = true;
        public bool IsLettersBackground
        {
            get { return _isLettersBackground; }
            set
            {
                _isLettersBackground = value;
                OnPropertyChanged(() => IsLettersBackground);
            }
        }

        /// <summary>
        /// This flag and IsLettersCASBackground together encode the three-way
        /// SelectedStyleTypeLetters choice, so both setters also notify that index.
        /// </summary>
        private bool _isUseCASLetters;
        public bool IsUseCASLetters
        {
            get { return _isUseCASLetters; }
            set
            {
                _isUseCASLetters = value;
                OnPropertyChanged(() => IsUseCASLetters);
                OnPropertyChanged(() => SelectedStyleTypeLetters);
            }
        }

        private bool _isLettersCASBackground;
        public bool IsLettersCASBackground
        {
            get { return _isLettersCASBackground; }
            set
            {
                _isLettersCASBackground = value;
                OnPropertyChanged(() => IsLettersCASBackground);
                OnPropertyChanged(() => SelectedStyleTypeLetters);
            }
        }

        /// <summary>
        /// These defaults apply only when no settings object is passed; otherwise the constructor
        /// loads stored colours.
        /// </summary>
        private Color _lettersColor = Colors.Red;
        public Color LettersColor
        {
            get { return _lettersColor; }
            set
            {
                _lettersColor = value;
                OnPropertyChanged(() => LettersColor);
            }
        }

        private Color _lettersBackgroundColor = Colors.Green;
        public Color LettersBackgroundColor
        {
            get { return _lettersBackgroundColor; }
            set
            {
                _lettersBackgroundColor = value;
                OnPropertyChanged(() => LettersBackgroundColor);
            }
        }

        /// <summary>
        /// Maps the two flags to a combo index that matches the order of NameStyleTypeLetters. With
        /// CAS off the result is 0 whatever IsLettersCASBackground holds. CAS on with background
        /// off gives 1, and both on give 2.
        /// </summary>
        public int SelectedStyleTypeLetters
        {
            get
            {
                if (!IsUseCASLetters)
                    return 0;
                else if (!IsLettersCASBackground)
                    return 1;
                else
                    return 2;
            }
            set
            {
                // The fields are written directly so the individual setters don't each fire a
                // save. The three notifications below follow instead. Index 0 leaves
                // _isLettersCASBackground untouched. Any value outside 0 to 2 changes no field but
                // still raises all three notifications.
                switch (value)
                {
                    case 0:
                        _isUseCASLetters = false;
                        break;
                    case 1:
                        _isUseCASLetters = true;
                        _isLettersCASBackground = false;
                        break;
                    case 2:
                        _isUseCASLetters = true;
                        _isLettersCASBackground = true;
                        break;
                    default:
                        break;
                }
                OnPropertyChanged(() => SelectedStyleTypeLetters);
                OnPropertyChanged(() => IsUseCASLetters);
                OnPropertyChanged(() => IsLettersCASBackground);
            }
        }

        /// <summary>
        /// Display names for SelectedStyleTypeLetters. Their position is the index: 0 plain colour,
        /// 1 CAS on letters, 2 CAS on background.
        /// </summary>
        private string[] _nameStyleTypeLetters = new string[]{
            TPOResource.StyleLetters_Color,
            TPOResource.StyleLetters_CAStoLetters,
            TPOResource.StyleLetters_CAStoBackground,
        };
        public IEnumerable<string> NameStyleTypeLetters
        {
            get { return _nameStyleTypeLetters; }
        }

        private bool _isOpenLetters;
        public bool IsOpenLetters
        {
            get { return _isOpenLetters; }
            set
            {
                _isOpenLetters = value;
                OnPropertyChanged(() => IsOpenLetters);
            }
        }

        /// <summary>
        /// Mirrors IsLetters: turning Blocks on clears Letters and Bars, then points the shared CAS
        /// settings at the blocks scheme.
        /// </summary>
        private bool _isBlocks;
        public bool IsBlocks
        {
            get { return _isBlocks; }
            set
            {
                _isBlocks = value;
                if (value)
                {
                    IsLetters = false;
                    IsBars = false;
                }

                OnPropertyChanged(() => IsBlocks);

                if (!value)
                    OnPropertyChanged(() => InfoDisplayMethodMarkerOrBlock);

                if (value)
                    if (CAS_Settings != null)
                        if (CasBlocksSelected != null)
                            CAS_Settings.CAS_Scheme_Selected = CasBlocksSelected;
            }
        }

        /// <summary>
        /// The only backing store for SelectedIndexCASBlocks, so it also notifies that index.
        /// </summary>
        private bool _isUseCASBlocks;
        public bool IsUseCASBlocks
        {
            get { return _isUseCASBlocks; }
            set
            {
                _isUseCASBlocks = value;
                OnPropertyChanged(() => IsUseCASBlocks);
                OnPropertyChanged(() => SelectedIndexCASBlocks);
            }
        }

        /// <summary>
        /// Index 1 means CAS colouring is used. Any other value, such as 0 or 2, turns CAS off
        /// because the setter only compares with 1.
        /// </summary>
        public int SelectedIndexCASBlocks
        {
            get
            {
                if (!IsUseCASBlocks)
                    return 0;
                else
                    return 1;
            }
            set
            {
                IsUseCASBlocks = value == 1;
            }

        }

        /// <summary>
        /// Entry order matches SelectedIndexCASBlocks: 0 plain colour, 1 CAS.
        /// </summary>
        private string[] _nameCASBlocks = new string[]{
            TPOResource.StyleBlocks_Color,
            TPOResource.StyleBlocks_CAS,
        };
        public IEnumerable<string> NameCASBlocks
        {
            get { return _nameCASBlocks; }
        }

        private bool _isBlocksBorder;
        public bool IsBlocksBorder
        {
            get { return _isBlocksBorder; }
            set
            {
                _isBlocksBorder = value;
                OnPropertyChanged(() => IsBlocksBorder);
            }
        }

        private Color _blocksColor = Colors.Green;
        public Color BlocksColor
        {
            get { return _blocksColor; }
            set
            {
                _blocksColor = value;
                OnPropertyChanged(() => BlocksColor);
            }
        }

        private Color _blocksBorderColor = Colors.Blue;
        public Color BlocksBorderColor
        {
            get { return _blocksBorderColor; }
            set
            {
                _blocksBorderColor = value;
                OnPropertyChanged(() => BlocksBorderColor);
            }
        }

        /// <summary>
        /// Persisted as BlocksSettings.Border.Active; BlocksBorderColor is stored as Border.color.
        /// </summary>
        private bool _isBlocksBorderColor = true;
        public bool IsBlocksBorderColor
        {
            get { return _isBlocksBorderColor; }
            set
            {
                _isBlocksBorderColor = value;
                OnPropertyChanged(() => IsBlocksBorderColor);
            }
        }

        /// <summary>
        /// Backing field for IsBarsBorderColor, which is declared after IsBars.
        /// </summary>
        private bool _isBarsBorderColor = true;
        private bool _isOpenBlocks;
        public bool IsOpenBlocks
        {
            get { return _isOpenBlocks; }
            set
            {
                _isOpenBlocks = value;
                OnPropertyChanged(() => IsOpenBlocks);
            }
        }

        /// <summary>
        /// Same exclusion rule as Letters and Blocks. Bars has no CAS scheme of its own, so
        /// enabling it leaves CAS_Scheme_Selected as it was.
        /// </summary>
        private bool _isBars;
        public bool IsBars
        {
            get { return _isBars; }
            set
            {
                _isBars = value;
                if (value)
                {
                    IsBlocks = false;
                    IsLetters = false;
                }

                OnPropertyChanged(() => IsBars);

                if (!value)
                    OnPropertyChanged(() => InfoDisplayMethodMarkerOrBlock);
            }
        }

        public bool IsBarsBorderColor
        {
            get { return _isBarsBorderColor; }
            set
            {
                _isBarsBorderColor = value;
                OnPropertyChanged(() => IsBarsBorderColor);
            }
        }

        private bool _isOpenBars;
        public bool IsOpenBars
        {
            get { return _isOpenBars; }
            set
            {
                _isOpenBars = value;
                OnPropertyChanged(() => IsOpenBars);
            }
        }

        
        /// <summary>
        /// The letters and blocks column options are read and written through the
        /// IGroupColumnSettings view of LettersSettings and BlocksSettings rather than through
        /// their own members.
        /// </summary>
        private bool _isLetterInColumn;
        public bool IsLettersInColumn
        {
            get { return _isLetterInColumn; }
            set
            {
                _isLetterInColumn = value;
                OnPropertyChanged(() => IsLettersInColumn);
            }
        }

        private bool _isBlockInColumn;
        public bool IsBlockInColumn
        {
            get { return _isBlockInColumn; }
            set
            {
                _isBlockInColumn = value;
                OnPropertyChanged(() => IsBlockInColumn);
            }
        }

        private bool _isCheckOpenLetters;
        public bool IsCheckOpenLetters
        {
            get { return _isCheckOpenLetters; }
            set
            {
                _isCheckOpenLetters = value;
                OnPropertyChanged(() => IsCheckOpenLetters);
            }
        }

        private bool _isCheckOpenBlocks;
        public bool IsCheckOpenBlocks
        {
            get { return _isCheckOpenBlocks; }
            set
            {
                _isCheckOpenBlocks = value;
                OnPropertyChanged(() => IsCheckOpenBlocks);
            }
        }

        private bool _isBarsBorder;
        public bool IsBarsBorder
        {
            get { return _isBarsBorder; }
            set
            {
                _isBarsBorder = value;
                OnPropertyChanged(() => IsBarsBorder);
            }
        }

        /// <summary>
        /// Both open-marker colours default to yellow and are saved into ColumnOpenMarkerColor of
        /// the matching group-column settings.
        /// </summary>
        private Color _checkOpenColorLetters = Colors.Yellow;
        public Color CheckOpenColorLetters
        {
            get { return _checkOpenColorLetters; }
            set
            {
                _checkOpenColorLetters = value;
                OnPropertyChanged(() => CheckOpenColorLetters);
            }
        }

        private Color _checkOpenColorBlocks = Colors.Yellow;
        public Color CheckOpenColorBlocks
        {
            get { return _checkOpenColorBlocks; }
            set
            {
                _checkOpenColorBlocks = value;
                OnPropertyChanged(() => CheckOpenColorBlocks);
            }
        }

        private Color _barsColor = Colors.Cyan;
        public Color BarsColor
        {
            get { return _barsColor; }
            set
            {
                _barsColor = value;
                OnPropertyChanged(() => BarsColor);
            }
        }

        private Color _barsBorderColor = Colors.LightPink;
        public Color BarsBorderColor
        {
            get { return _barsBorderColor; }
            set
            {
                _barsBorderColor = value;
                OnPropertyChanged(() => BarsBorderColor);
            }
        }

        /// <summary>
        /// Stored as BarsSettings.Width; 80 is used only when no settings object is given.
        /// </summary>
        private int _thicknessBar = 80;
        public int ThicknessBar
        {
            get { return _thicknessBar; }
            set
            {
                _thicknessBar = value;
                OnPropertyChanged(() => ThicknessBar);
            }
        }

        /// <summary>
        /// CAS_Settings is read through this object on every access, so a null value here makes
        /// CAS_Settings null and disables every CAS scheme sync below.
        /// </summary>
        private TPOAdvancedVM _advanced_Settings;
        public TPOAdvancedVM Advanced_Settings
        {
            get { return _advanced_Settings; }
            set
            {
                _advanced_Settings = value;
                OnPropertyChanged(() => Advanced_Settings);
            }
        }

        /// <summary>
        /// Also notifies IsViewLinkPriceIncrement, because that flag is recomputed from the
        /// increment values.
        /// </summary>
        private bool _isForcePriceIncrement;
        public bool IsForcePriceIncrement
        {
            get { return _isForcePriceIncrement; }
            set
            {
                _isForcePriceIncrement = value;
                OnPropertyChanged(() => IsForcePriceIncrement);
                OnPropertyChanged(() => IsViewLinkPriceIncrement);
            }
        }

        /// <summary>
        /// Effective price increment written to ForcePriceIncrement.Value64. SaveToContainer may
        /// also reset it from the settings object after a push.
        /// </summary>
        private long _forcePriceIncrement = 1;
        public long ForcePriceIncrement
        {
            get { return _forcePriceIncrement; }
            set
            {
                _forcePriceIncrement = value;
                OnPropertyChanged(() => ForcePriceIncrement);

                // Outside construction, with forcing on, the new value also becomes the remembered
                // user value, so the link flag clears. For example, setting 5 leaves
                // UserForcePriceIncrement at 5. During construction, or with forcing off, the user
                // value is left alone and only the link flag is refreshed.
                if (!isInit && IsForcePriceIncrement)
                {
                    UserForcePriceIncrement = value;
                }
                else
                {
                    OnPropertyChanged(() => IsViewLinkPriceIncrement);
                }
            }
        }

        /// <summary>
        /// Last increment the user chose, persisted as LastForcePI. It is kept apart from
        /// ForcePriceIncrement so it survives when the effective value is reset.
        /// </summary>
        private long _userForcePriceIncrement = 1;
        public long UserForcePriceIncrement
        {
            get { return _userForcePriceIncrement; }
            set
            {
                _userForcePriceIncrement = value;
                OnPropertyChanged(() => UserForcePriceIncrement);
                OnPropertyChanged(() => IsViewLinkPriceIncrement);
                OnPropertyChanged(() => UserSavedForcePriceIncrementInfo);
            }
        }

        private bool _isShowWithZeroTrades;
        public bool IsShowWithZeroTrades
        {
            get { return _isShowWithZeroTrades; }
            set
            {
                _isShowWithZeroTrades = value;
                OnPropertyChanged(() => IsShowWithZeroTrades);
            }
        }

        /// <summary>
        /// True when a positive remembered value differs from the effective one. User 5 with
        /// effective 1 gives true. User 5 with effective 5, or user 0, gives false.
        /// </summary>
        public bool IsViewLinkPriceIncrement
        {
            get { return UserForcePriceIncrement > 0 && UserForcePriceIncrement != ForcePriceIncrement; }
        }

        /// <summary>
        /// Formats the resource text with the remembered increment as its {0} argument.
        /// </summary>
        public string UserSavedForcePriceIncrementInfo
        {
            get { return string.Format(TPOResource.UserSavedForcePriceIncrementInfo, UserForcePriceIncrement); }
        }

        /// <summary>
        /// Returns a fixed hint for blocks or bars mode and an empty string in letters mode. Blocks
        /// is checked first, but the setters never leave both on.
        /// </summary>
        public string InfoDisplayMethodMarkerOrBlock
        {
            get
            {
                string text = "";

                if (IsBlocks)
                    text = "В данном режиме доступна возможность только изменять фон блока";
                else if (IsBars)
                    text = "В данном режиме доступен только способ отображения в виде маркера";

                return text;
            }
        }

        /// <summary>
        /// Letters-mode CAS scheme. The setter moves the SaveCASSchemeEvent subscription from the
        /// old scheme to the new one and then makes it the shared selection.
        /// </summary>
        private CASRelease _casLettersSelected;
        public CASRelease CasLettersSelected
        {
            get { return _casLettersSelected; }
            set
            {
                // Detach from the outgoing scheme first, so edits to a scheme that is no longer
                // selected stop reaching this view model.
                if (_casLettersSelected != null)
                    _casLettersSelected.SaveCASSchemeEvent -= CAS_Settings_SaveCASSchemeEvent;

                _casLettersSelected = value;

                if (_casLettersSelected != null)
                    _casLettersSelected.SaveCASSchemeEvent += CAS_Settings_SaveCASSchemeEvent;

                OnPropertyChanged(() => CasLettersSelected);

                // Making this the shared selection is not tied to IsLetters, so the most recent of
                // the letters or blocks assignments decides what CAS_Settings shows.
                if (CAS_Settings != null)
                    CAS_Settings.CAS_Scheme_Selected = _casLettersSelected;
            }
        }

        /// <summary>
        /// Blocks-mode counterpart of CasLettersSelected, with the same subscribe-then-select
        /// steps.
        /// </summary>
        private CASRelease _casBlocksSelected;
        public CASRelease CasBlocksSelected
        {
            get { return _casBlocksSelected; }
            set
            {
                if (_casBlocksSelected != null)
                    _casBlocksSelected.SaveCASSchemeEvent -= CAS_Settings_SaveCASSchemeEvent;

                _casBlocksSelected = value;

                if (_casBlocksSelected != null)
                    _casBlocksSelected.SaveCASSchemeEvent += CAS_Settings_SaveCASSchemeEvent;

                OnPropertyChanged(() => CasBlocksSelected);

                if (CAS_Settings != null)
                    CAS_Settings.CAS_Scheme_Selected = _casBlocksSelected;
            }
        }

        /// <summary>
        /// Null whenever Advanced_Settings is null; callers below check this before use.
        /// </summary>
        public CASVMExt CAS_Settings { get { return Advanced_Settings == null ? null : Advanced_Settings.CAS_Settings; } }


        /// <summary>
        /// Resolved lazily by casting the settings object on first use, then cached. It stays null
        /// while there is no settings object or when the cast fails, and then SaveToContainer never
        /// pushes.
        /// </summary>
        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (_mpSettings != null && _settingsRepository == null)
                    _settingsRepository = _mpSettings as ISettingsRepository;

                return _settingsRepository;
            }
        }

        /// <summary>
        /// Settings object being edited. It is cleared only in Dispose.
        /// </summary>
        private IMarketProfileSettings _mpSettings { get; set; }
        ISettingsRepository _settingsRepository;

        /// <summary>
        /// True only for the duration of the constructor. It blocks SaveToContainer and the
        /// ForcePriceIncrement-to-user copy while stored values are loaded.
        /// </summary>
        private bool isInit = false;

        /// <summary>
        /// Without a settings object, the fields keep their declared defaults and both CAS
        /// selections fall back to the first scheme.
        /// </summary>
        public MarketProfileVM(TPOAdvancedVM advanced_Settings, IMarketProfileSettings mpSettings = null)
            : base()
        {
            // Set before anything else, so no setter below can write back or push partly loaded
            // values.
            isInit = true;

            Advanced_Settings = advanced_Settings;

            _mpSettings = mpSettings;

            if (_mpSettings != null)
            {
                // A blank stored name keeps the Segoe UI default chosen at field initialisation.
                if (!string.IsNullOrWhiteSpace(_mpSettings.FontName))
                    _selectedFontFalmily = new System.Windows.Media.FontFamily((_mpSettings.FontName));
                _fontSize = _mpSettings.FontSize;
                _minFontSize = _mpSettings.MinFontSize;
                _maxFontSize = _mpSettings.MaxFontSize;

                // Written to fields, not through the setters, so the exclusion logic and CAS
                // scheme switching in IsLetters, IsBlocks and IsBars don't run during loading.
                _isLetters = (_mpSettings.style) == EMarketProfileStyle.Letters;
                _isBlocks = (_mpSettings.style) == EMarketProfileStyle.Blocks;
                _isBars = (_mpSettings.style) == EMarketProfileStyle.Bars;

                var settingLetters = (IGroupColumnSettings)_mpSettings.LettersSettings;
                IsLettersInColumn = settingLetters.GroupBlocksByColumns;
                IsCheckOpenLetters = settingLetters.ShowColumnOpenMarker;
                CheckOpenColorLetters = ColorHelper.IntToMediaColor(settingLetters.ColumnOpenMarkerColor, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);
                                
                var settingBlocks = (IGroupColumnSettings)_mpSettings.BlocksSettings;
                IsBlockInColumn = settingBlocks.GroupBlocksByColumns;
                IsCheckOpenBlocks = settingBlocks.ShowColumnOpenMarker;
                CheckOpenColorBlocks = ColorHelper.IntToMediaColor(settingBlocks.ColumnOpenMarkerColor, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);

                // From here on, values go through the public setters for their notifications. The
                // save handler is not attached yet and isInit is set, so nothing is written back.
                IsUseCASLetters = _mpSettings.LettersSettings.UseCAS;
                LettersColor = ColorHelper.IntToMediaColor( _mpSettings.LettersSettings.color, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);
                LettersBackgroundColor = ColorHelper.IntToMediaColor(_mpSettings.LettersSettings.Background.color, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);
                IsLettersBackground = _mpSettings.LettersSettings.Background.Active;
                IsLettersCASBackground = _mpSettings.LettersSettings.ApplyCASToBackground;
                // Finds the stored scheme by FileName. If no scheme matches, the first scheme in
                // the collection is used instead.
                var casLetter = CAS_Settings.CAS_Schemes.SingleOrDefault(s => s.FileName == _mpSettings.LettersSettings.CASId);
                CasLettersSelected = casLetter ?? CAS_Settings.CAS_Schemes.First();


                IsUseCASBlocks = _mpSettings.BlocksSettings.UseCAS;
                BlocksColor = ColorHelper.IntToMediaColor(_mpSettings.BlocksSettings.Background, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);
                BlocksBorderColor = ColorHelper.IntToMediaColor(_mpSettings.BlocksSettings.Border.color, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);
                IsBlocksBorderColor = _mpSettings.BlocksSettings.Border.Active;
                var casBlock = CAS_Settings.CAS_Schemes.SingleOrDefault(s => s.FileName == _mpSettings.BlocksSettings.CASId);
                CasBlocksSelected = casBlock ?? CAS_Settings.CAS_Schemes.First();


                ThicknessBar = _mpSettings.BarsSettings.Width;
                BarsColor = ColorHelper.IntToMediaColor(_mpSettings.BarsSettings.Background, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);
                BarsBorderColor = ColorHelper.IntToMediaColor(_mpSettings.BarsSettings.Border.color, AlphaType.AT_GDIBytesIgnoreHIByte, ARGBScheme.AS_ARGB);
                IsBarsBorderColor = _mpSettings.BarsSettings.Border.Active;

                // Forcing is loaded before the value. The increment setter sees isInit and leaves
                // the user value alone, so LastForcePI can be loaded separately on the next line.
                IsForcePriceIncrement = _mpSettings.ForcePriceIncrement.Active;
                ForcePriceIncrement = _mpSettings.ForcePriceIncrement.Value64;
                UserForcePriceIncrement = _mpSettings.LastForcePI;

                IsShowWithZeroTrades = _mpSettings.ShowEmptyLevels;

                // Translates the stored block size into the CAS scheme type: Day to Daily, Week to
                // Weekly, Month to Monthly, Intraday to HalfHourly. Any other value leaves the
                // current type unchanged.
                if (CAS_Settings != null)
                {
                    switch (_mpSettings.BlockSize)
                    {
                        case torlelio.interop.EBlockSize.Day:
                            CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.Daily;
                            break;
                        case torlelio.interop.EBlockSize.Week:
                            CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.Weekly;
                            break;
                        case torlelio.interop.EBlockSize.Month:
                            CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.Monthly;
                            break;
                        case torlelio.interop.EBlockSize.Intraday:
                            CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.HalfHourly;
                            break;
                        default:
                            break;
                    }

                    CAS_Settings.StartPoint = _mpSettings.StartPoint;
                }
            }
            else
            {
                // No stored choice exists here, so both modes start on the first available scheme.
                CasLettersSelected = CAS_Settings.CAS_Schemes.First();
                CasBlocksSelected = CAS_Settings.CAS_Schemes.First();
            }

            // Attached only after loading, so from now on every property notification leads to a
            // save pass.
            PropertyChanged += MarketProfileVM_PropertyChanged;

            // Lets removal of a selected scheme from the shared collection move the selection to
            // another scheme.
            if (CAS_Settings != null && CAS_Settings.CAS_Schemes != null)
                CAS_Settings.CAS_Schemes.CollectionChanged += CAS_Schemes_CollectionChanged;

            // Cleared last; the next setter call is the first that can write to the settings
            // object.
            isInit = false;
        }

        /// <summary>
        /// Repeats the constructor's block-size mapping and start point copy, so the shared CAS
        /// settings can be resynchronised from the settings object later. It does nothing if either
        /// object is missing.
        /// </summary>
        public void ReInitData()
        {
            if (CAS_Settings != null && _mpSettings != null)
            {
                switch (_mpSettings.BlockSize)
                {
                    case torlelio.interop.EBlockSize.Day:
                        CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.Daily;
                        break;
                    case torlelio.interop.EBlockSize.Week:
                        CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.Weekly;
                        break;
                    case torlelio.interop.EBlockSize.Month:
                        CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.Monthly;
                        break;
                    case torlelio.interop.EBlockSize.Intraday:
                        CAS_Settings.CAS_Scheme_Type_Selected = CASItemType.HalfHourly;
                        break;
                    default:
                        break;
                }

                CAS_Settings.StartPoint = _mpSettings.StartPoint;
            }
        }

        /// <summary>
        /// Only removed or replaced items matter. Any of them that was the letters or blocks
        /// selection is replaced with the first remaining scheme, which also updates CAS_Settings
        /// through the setter.
        /// </summary>
        private void CAS_Schemes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (CASRelease item in e.OldItems)
                {
                    if (item == CasLettersSelected)
                        CasLettersSelected = CAS_Settings.CAS_Schemes.First();

                    if (item == CasBlocksSelected)
                        CasBlocksSelected = CAS_Settings.CAS_Schemes.First();
                }
            }
        }

        /// <summary>
        /// Each notification, whatever property it names, leads to one full compare-and-push pass.
        /// </summary>
        void MarketProfileVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveToContainer();
        }

        /// <summary>
        /// Only Update events for a scheme with a non-blank file name are passed on, as that file
        /// name, to the settings object's CAS.Update.
        /// </summary>
        void CAS_Settings_SaveCASSchemeEvent(CASRelease cas, ChangeStateType state)
        {
            if (cas != null && state == ChangeStateType.Update && _mpSettings != null)
                if (!string.IsNullOrWhiteSpace(cas.FileName))
                    _mpSettings.CAS.Update(cas.FileName);
        }

        /// <summary>
        /// Opens the CAS dialog on the shared CAS settings. It preselects the letters scheme when
        /// CAS is in use, otherwise the first scheme flagged IsDefault. The command parameter x is
        /// passed to UIHelper.SetWindowOwner with the dialog.
        /// </summary>
        public ICommand EditCASLettersCommand
        {
            get
            {
                return new BaseCommand((x) =>
                {
                    CASDlgView dlg = new CASDlgView() { DataContext = Advanced_Settings.CAS_Settings };
                    Advanced_Settings.CAS_Settings.CAS_Scheme_Selected = IsUseCASLetters ? CasLettersSelected : CAS_Settings.CAS_Schemes.First(s => s.IsDefault);

                    UIHelper.SetWindowOwner(dlg, x);
                    // ShowDialog returns a nullable bool. Only an explicit true, with CAS in use,
                    // adopts the scheme selected in the dialog.
                    var t = dlg.ShowDialog();
                    if (t.HasValue && t.Value)
                        if (IsUseCASLetters)
                            CasLettersSelected = Advanced_Settings.CAS_Settings.CAS_Scheme_Selected;
                });
            }
        }
        /// <summary>
        /// Blocks counterpart of EditCASLettersCommand; it differs only in using IsUseCASBlocks and
        /// CasBlocksSelected.
        /// </summary>
        public ICommand EditCASBlocksCommand
        {
            get
            {
                return new BaseCommand((x) =>
                {
                    CASDlgView dlg = new CASDlgView() { DataContext = Advanced_Settings.CAS_Settings };
                    Advanced_Settings.CAS_Settings.CAS_Scheme_Selected = IsUseCASBlocks ? CasBlocksSelected : CAS_Settings.CAS_Schemes.First(s => s.IsDefault);

                    UIHelper.SetWindowOwner(dlg, x);
                    var t = dlg.ShowDialog();
                    if (t.HasValue && t.Value)
                        if (IsUseCASBlocks)
                            CasBlocksSelected = Advanced_Settings.CAS_Settings.CAS_Scheme_Selected;
                });
            }
        }
        /// <summary>
        /// Makes the remembered user increment the effective one. Forcing is switched on first, so
        /// the ForcePriceIncrement setter takes its forcing branch. Each assignment triggers its
        /// own save pass.
        /// </summary>
        public ICommand UserForcePriceIncrementCommand
        {
            get
            {
                return new BaseCommand(() =>
                    {
                        IsForcePriceIncrement = true;
                        ForcePriceIncrement = UserForcePriceIncrement;
                    });
            }
        }

        /// <summary>
        /// Detaches from both selected schemes, the scheme collection and this object's own
        /// PropertyChanged, then releases the settings references.
        /// </summary>
        public override void Dispose()
        {
            if (CasLettersSelected != null)
                CasLettersSelected.SaveCASSchemeEvent -= CAS_Settings_SaveCASSchemeEvent;

            if (CasBlocksSelected != null)
                CasBlocksSelected.SaveCASSchemeEvent -= CAS_Settings_SaveCASSchemeEvent;

            if (CAS_Settings != null && CAS_Settings.CAS_Schemes != null)
                CAS_Settings.CAS_Schemes.CollectionChanged -= CAS_Schemes_CollectionChanged;
            
            if(isPropertyChanged)
                PropertyChanged -= MarketProfileVM_PropertyChanged;

            
            // The repository is normally the settings object itself, obtained by a cast. It is
            // released separately only when it is a different object, so one reference is not
            // released twice.
            if (!ReferenceEquals(_settingsRepository, _mpSettings)) COMUtils.ReleaseComRef(_settingsRepository);
            COMUtils.ReleaseComRef(_mpSettings);
            _mpSettings = null;

            _settingsRepository = null;
        }

        /// <summary>
        /// Copies each property into the settings object only where it differs, and records whether
        /// anything changed. It skips the whole pass during construction and when no settings
        /// object exists.
        /// </summary>
        private void SaveToContainer()
        {
            bool needPush = false;

            if (_mpSettings != null && !isInit)
            {
                var dicStyles = new Dictionary<EMarketProfileStyle, bool>()
                {
                    {EMarketProfileStyle.Letters,_isLetters},
                    {EMarketProfileStyle.Blocks,_isBlocks},
                    {EMarketProfileStyle.Bars, _isBars}
                };

                // Writes only when exactly one mode is on. A mode switch passes through states
                // with two or zero modes, for example Letters just set true while Blocks is still
                // on, and those intermediate notifications are skipped.
                var count = dicStyles.Values.Where(v => v).Count();
                if (count == 1)
                {
                    // The font is stored as the FontFamily's ToString() text and compared in the
                    // same form.
                    if (_mpSettings.FontName != SelectedFontFalmily.ToString())
                    {
                        _mpSettings.FontName = SelectedFontFalmily.ToString();
                        needPush = true;
                    }

                    if (_mpSettings.FontSize != FontSize)
                    {
                        _mpSettings.FontSize = FontSize;
                        needPush = true;
                    }

                    // Single is safe here because the count check above guarantees exactly one
                    // true entry.
                    if (_mpSettings.style != dicStyles.Single(s => s.Value).Key)
                    {
                        _mpSettings.style = dicStyles.Single(s => s.Value).Key;
                        needPush = true;
                    }

                    var setLetters = (IGroupColumnSettings)_mpSettings.LettersSettings;
                    if (setLetters.GroupBlocksByColumns != IsLettersInColumn)
                    {
                        setLetters.GroupBlocksByColumns = IsLettersInColumn;
                        needPush = true;
                    }

                    if (setLetters.ShowColumnOpenMarker != IsCheckOpenLetters)
                    {
                        setLetters.ShowColumnOpenMarker = IsCheckOpenLetters;
                        needPush = true;
                    }

                    // Colours are read in the constructor with AT_GDIBytesIgnoreHIByte but written
                    // and compared with AT_GDIBytesWithHIByte. The comparison therefore uses the
                    // written form, and a stored value that differs from it is rewritten.
                    if (setLetters.ColumnOpenMarkerColor != ColorHelper.MediaColorToInt(CheckOpenColorLetters, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        setLetters.ColumnOpenMarkerColor = ColorHelper.MediaColorToInt(CheckOpenColorLetters, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    var setBlocks = (IGroupColumnSettings)_mpSettings.BlocksSettings;
                    if (setBlocks.GroupBlocksByColumns != IsBlockInColumn)
                    {
                        setBlocks.GroupBlocksByColumns = IsBlockInColumn;
                        needPush = true;
                    }

                    if (setBlocks.ShowColumnOpenMarker != IsCheckOpenBlocks)
                    {
                        setBlocks.ShowColumnOpenMarker = IsCheckOpenBlocks;
                        needPush = true;
                    }

                    if (setBlocks.ColumnOpenMarkerColor != ColorHelper.MediaColorToInt(CheckOpenColorBlocks, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        setBlocks.ColumnOpenMarkerColor = ColorHelper.MediaColorToInt(CheckOpenColorBlocks, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    if (_mpSettings.LettersSettings.UseCAS != IsUseCASLetters)
                    {
                        _mpSettings.LettersSettings.UseCAS = IsUseCASLetters;
                        needPush = true;
                    }

                    if (_mpSettings.LettersSettings.color != ColorHelper.MediaColorToInt(LettersColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        _mpSettings.LettersSettings.color = ColorHelper.MediaColorToInt(LettersColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    if (_mpSettings.LettersSettings.Background.color != ColorHelper.MediaColorToInt(LettersBackgroundColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        _mpSettings.LettersSettings.Background.color = ColorHelper.MediaColorToInt(LettersBackgroundColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    if (_mpSettings.LettersSettings.Background.Active != IsLettersBackground)
                    {
                        _mpSettings.LettersSettings.Background.Active = IsLettersBackground;
                        needPush = true;
                    }

                    if (_mpSettings.LettersSettings.ApplyCASToBackground != IsLettersCASBackground)
                    {
                        _mpSettings.LettersSettings.ApplyCASToBackground = IsLettersCASBackground;
                        needPush = true;
                    }

                    // A null selection leaves the stored CAS id unchanged instead of clearing it.
                    if (CasLettersSelected != null && _mpSettings.LettersSettings.CASId != CasLettersSelected.FileName)
                    {
                        _mpSettings.LettersSettings.CASId = CasLettersSelected.FileName;
                        needPush = true;
                    }

                    if (_mpSettings.BlocksSettings.UseCAS != IsUseCASBlocks)
                    {
                        _mpSettings.BlocksSettings.UseCAS = IsUseCASBlocks;
                        needPush = true;
                    }

                    if (_mpSettings.BlocksSettings.Background != ColorHelper.MediaColorToInt(BlocksColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        _mpSettings.BlocksSettings.Background = ColorHelper.MediaColorToInt(BlocksColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    if (_mpSettings.BlocksSettings.Border.color != ColorHelper.MediaColorToInt(BlocksBorderColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        _mpSettings.BlocksSettings.Border.color = ColorHelper.MediaColorToInt(BlocksBorderColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    if (_mpSettings.BlocksSettings.Border.Active != IsBlocksBorderColor)
                    {
                        _mpSettings.BlocksSettings.Border.Active = IsBlocksBorderColor;
                        needPush = true;
                    }

                    if (CasBlocksSelected != null && _mpSettings.BlocksSettings.CASId != CasBlocksSelected.FileName)
                    {
                        _mpSettings.BlocksSettings.CASId = CasBlocksSelected.FileName;
                        needPush = true;
                    }

                    if (_mpSettings.BarsSettings.Width != ThicknessBar)
                    {
                        _mpSettings.BarsSettings.Width = ThicknessBar;
                        needPush = true;
                    }

                    if (_mpSettings.BarsSettings.Background != ColorHelper.MediaColorToInt(BarsColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        _mpSettings.BarsSettings.Background = ColorHelper.MediaColorToInt(BarsColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    if (_mpSettings.BarsSettings.Border.color != ColorHelper.MediaColorToInt(BarsBorderColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB))
                    {
                        _mpSettings.BarsSettings.Border.color = ColorHelper.MediaColorToInt(BarsBorderColor, AlphaType.AT_GDIBytesWithHIByte, ARGBScheme.AS_ARGB);
                        needPush = true;
                    }

                    if (_mpSettings.BarsSettings.Border.Active != IsBarsBorderColor)
                    {
                        _mpSettings.BarsSettings.Border.Active = IsBarsBorderColor;
                        needPush = true;
                    }

                    // Forcing flag, effective value and remembered user value are saved as three
                    // separate fields.
                    if (_mpSettings.ForcePriceIncrement.Active != IsForcePriceIncrement)
                    {
                        _mpSettings.ForcePriceIncrement.Active = IsForcePriceIncrement;
                        needPush = true;
                    }

                    if (_mpSettings.ForcePriceIncrement.Value64 != ForcePriceIncrement)
                    {
                        _mpSettings.ForcePriceIncrement.Value64 = ForcePriceIncrement;
                        needPush = true;
                    }

                    if (_mpSettings.LastForcePI != UserForcePriceIncrement)
                    {
                        _mpSettings.LastForcePI = UserForcePriceIncrement;
                        needPush = true;
                    }

                    if (_mpSettings.ShowEmptyLevels != IsShowWithZeroTrades)
                    {
                        _mpSettings.ShowEmptyLevels = IsShowWithZeroTrades;
                        needPush = true;
                    }
                }
            }

            // Pushes at most once per pass, and only when a value changed and the settings object
            // can be used as a repository.
            if (needPush && SettingsRepository != null)
            {
                // PushEx returns bit flags. Bit 0x1 reloads the effective price increment and bit
                // 0x2 reloads the empty-levels flag from the settings object. A result of 3
                // reloads both, 0 neither.
                int result = SettingsRepository.PushEx();

                // Going through the setter raises a notification and a nested save pass. That pass
                // copies the reloaded value back as it is, and pushes again only if some other
                // value differs.
                if ((result & 0x1) > 0)
                    ForcePriceIncrement = _mpSettings.ForcePriceIncrement.Value64;

                if ((result & 0x2) > 0)
                    IsShowWithZeroTrades = _mpSettings.ShowEmptyLevels;
            }
            
        }
    }
}
