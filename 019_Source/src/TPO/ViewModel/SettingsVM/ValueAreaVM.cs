/*
 * Edits one set of value-area display settings for a market profile and writes changes straight
 * back into the settings object it wraps. The constructor copies the settings into bindable
 * properties while isInit is set, then subscribes to its own PropertyChanged, so every later
 * notification runs SaveToContainer. SaveToContainer copies only the fields that differ back to
 * the settings and calls Push on the repository once when any differed. An optional second value
 * area is held as a nested instance with its own settings, and Dispose releases that child before
 * this instance's references.
 */
using BeldeRia.TPO.Interfaces;
using BrineLia;
using BrineLia;
using System.Linq.Expressions;
using torlelio.interop;
using System.Windows.Input;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
  /// <summary>
  /// Serves as a left-hand tab item: IsSelected, IsOpen, Name and ViewItemCommand are the parts the
  /// tab control binds to.
  /// </summary>
  public class ValueAreaVM : BaseViewModel, ITPOBaseItem, ITabControlLeft
  {
    private bool _isSelectedEnable = true;

    /// <summary>
    /// Доступность выделения
    /// </summary>
    public bool IsSelectedEnable
    {
      get { return _isSelectedEnable; }
      // The setter is private and nothing in this class calls it, so the value stays true unless
      // changed through reflection or binding internals.
      private set
      {
        _isSelectedEnable = value;
        OnPropertyChanged(() => IsSelectedEnable);
      }
    }

    #region | IsSelected |

    /// <summary>
    /// Айтем выделен
    /// </summary>
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        OnPropertyChanged(() => IsSelected);
        // IsEnabled reads IsSelected, so its binding must be told as well.
        OnPropertyChanged(() => IsEnabled);
      }
    }
    private bool _isSelected;

    #endregion

    #region | IsOpen |

    /// <summary>
    /// ПАраметр открытости айтема, используется только для отображения
    /// </summary>
    public bool IsOpen
    {
      get { return _isOpen; }
      set
      {
        _isOpen = value;
        OnPropertyChanged(() => IsOpen);
      }
    }
    private bool _isOpen;

    #endregion

    #region | Name |

    /// <summary>
    /// название айтема
    /// </summary>
    public string Name
    {
      get { return _name; }
      set
      {
        _name = value;
        OnPropertyChanged(() => Name);
      }
    }
    private string _name;

    #endregion

    #region | EventViewItem |

    public event ViewItem EventViewItem;

    #endregion

    #region | ViewItemCommand |

    /// <summary>
    /// Комманда для айтема
    /// </summary>
    public ICommand ViewItemCommand
    {
      get
      {
        // Each read of the property builds a new command object. Executing it raises EventViewItem
        // with this instance, or does nothing when no handler is attached.
        return new BaseCommand(() =>
        {
          if (EventViewItem != null)
          {
            EventViewItem(this);
          }
        });
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Alias of IsSelected: reading or writing it reads or writes the same field.
    /// </summary>
    public bool IsEnabled
    {
      get { return IsSelected; }
      set { IsSelected = value; }
    }

    #endregion

    /// <summary>
    /// Both settings arguments may be null. Without valueAreaSettings, every property keeps its
    /// field default (VASize 1, both colors red, all flags false) and nothing is saved.
    /// valueAreaExt is used only when valueAreaSettings is present.
    /// </summary>
    public ValueAreaVM(MarketProfileVM mProfile, IValueAreaSettings valueAreaSettings = null, IValueAreaSettings valueAreaExt = null)
      : base(null)
    {
      // Set first so that no notification raised during construction causes SaveToContainer to
      // write the values back. PropertyChanged is subscribed only at the end, and MProfile is
      // assigned after that.
      isInit = true;
      _valueAreaSettings = valueAreaSettings;
      if (_valueAreaSettings != null)
      {
        IsSelected = _valueAreaSettings.Active;
        VASize = _valueAreaSettings.size;
        IsCalcVolume = _valueAreaSettings.CalculationMethod == ECalculationMethod.ByVolumes;
        // The stored integer is read with an opaque alpha here, but SaveToContainer writes VaColor
        // back with the default alpha type.
        VaColor = _valueAreaSettings.color.IntToMediaColor(AlphaType.Opaque, ARGBScheme.DialogARGB);

        IsAsBoxView = _valueAreaSettings.BoxSettings.Active;
        BoxColor = _valueAreaSettings.BoxSettings.Background.color.IntToMediaColor(AlphaType.EmptyColor, ARGBScheme.DialogARGB);
        IsBracketsLeftView = _valueAreaSettings.BoxSettings.LeftBracket.Active;
        IsBracketsRightView = _valueAreaSettings.BoxSettings.RightBracket.Active;
        IsLinesView = _valueAreaSettings.BoxSettings.Extension.Active;
        
        if(valueAreaExt!=null)
        {
          // The child wraps the second settings object and has no second level of its own, because
          // its valueAreaExt argument is null.
          ValueAreaExt = new ValueAreaVM(mProfile, valueAreaExt) {Name = Properties.TPOResource.TAB_ValueArea2};
        }
      }
      // From here on, any property change on this instance, including IsEnabled, IsOpen and Name,
      // triggers a save attempt. Only the settings-backed fields can cause a Push.
      PropertyChanged += ValueAreaVM_PropertyChanged;
      MProfile = mProfile;
      isInit = false;

    }

    void ValueAreaVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      SaveToContainer();
    }

    #region | VASize |

    public int VASize
    {
      get { return _vASize; }
      set
      {
        _vASize = value;
        OnPropertyChanged(() => VASize);
      }
    }
    private int _vASize = 1;

    #endregion

    #region | IsCalcVolume |

    public bool IsCalcVolume
    {
      get { return _isCalcVolume; }
      set
      {
        _isCalcVolume = value;
        OnPropertyChanged(() => IsCalcVolume); 
      }
    }
    private bool _isCalcVolume;

    #endregion

    #region | IsAsBoxView |

    public bool IsAsBoxView
    {
      get { return _isAsBoxView; }
      set
      {
        _isAsBoxView = value;
        OnPropertyChanged(() => IsAsBoxView);
      }
    }
    private bool _isAsBoxView;

    #endregion

    #region | BoxColor |

    public System.Windows.Media.Color BoxColor
    {
      get { return _boxColor; }
      set
      {
        _boxColor = value;
        OnPropertyChanged(() => BoxColor);
      }
    }
    private System.Windows.Media.Color _boxColor = System.Windows.Media.Colors.Red;

    #endregion

    #region | VaColor |

    public System.Windows.Media.Color VaColor
    {
      get { return _vaColor; }
      set
      {
        _vaColor = value;
        OnPropertyChanged(() => VaColor);
      }
    }
    private System.Windows.Media.Color _vaColor = System.Windows.Media.Colors.Red;

    #endregion

    #region | IsBracketsLeftView |

    public bool IsBracketsLeftView
    {
      get { return _isBracketsLeftView; }
      set
      {
        _isBracketsLeftView = value;
        OnPropertyChanged(() => IsBracketsLeftView);
      }
    }
    private bool _isBracketsLeftView;

    #endregion

    #region | IsBracketsRightView |

    public bool IsBracketsRightView
    {
      get { return _isBracketsRightView; }
      set
      {
        _isBracketsRightView = value;
        OnPropertyChanged(() => IsBracketsRightView);
      }
    }
    private bool _isBracketsRightView;

    #endregion

    #region | IsLinesView |

    public bool IsLinesView
    {
      get { return _isLinesView; }
      set
      {
        _isLinesView = value;
        OnPropertyChanged(() => IsLinesView);
      }
    }
    private bool _isLinesView;

    #endregion

    #region | MProfile |

    public MarketProfileVM MProfile
    {
      get { return _mProfile; }
      private set
      {
        _mProfile = value;
        OnPropertyChanged(() => MProfile);
      }
    }
    private MarketProfileVM _mProfile;

    #endregion

    #region | ValueAreaExt |

    public ValueAreaVM ValueAreaExt
    {
      get { return _valueAreaExt; }
      set
      {
        _valueAreaExt = value;
        OnPropertyChanged(() => ValueAreaExt);
        OnPropertyChanged(() => IsShowValueAreaExt);
      }
    }
    private ValueAreaVM _valueAreaExt;

    public bool IsShowValueAreaExt{get { return ValueAreaExt != null; }}
    #endregion

    #region | ValueAreaSettings |
    /// <summary>
    /// The settings object read in the constructor and written by SaveToContainer. It is also the
    /// source that SettingsRepository tries to cast.
    /// </summary>
    private IValueAreaSettings _valueAreaSettings { get; set; }
    #endregion

    #region | SettingsRepository |
    private torlelio.interop.ISettingsRepository _settingsRepository;
    private torlelio.interop.ISettingsRepository SettingsRepository
    {
      get
      {
        // The cast is only attempted while the field is still null. If the settings object does
        // not implement ISettingsRepository, the result stays null and the next call tries again.
        if (_valueAreaSettings != null && _settingsRepository==null)
        {
          _settingsRepository = _valueAreaSettings as ISettingsRepository;
        }
        return _settingsRepository;
      }
    }
    #endregion


    private bool isInit;
    private void SaveToContainer()
    {
      // Set only when at least one field actually changed, so a notification whose value already
      // matches the stored settings does not cause a Push.
      bool isNeedPush = false;
      
      if (_valueAreaSettings != null && !isInit)
      {
        if (_valueAreaSettings.Active != IsSelected)
        {
          _valueAreaSettings.Active = IsSelected;
          isNeedPush = true;
        }
        if (_valueAreaSettings.size != VASize)
        {
          _valueAreaSettings.size = VASize;
          isNeedPush = true;
        }
        // The boolean maps to two methods: true gives ByVolumes and false gives ByCotracts.
        if (_valueAreaSettings.CalculationMethod != (IsCalcVolume ? ECalculationMethod.ByVolumes : ECalculationMethod.ByCotracts))
        {
          _valueAreaSettings.CalculationMethod = (IsCalcVolume ? ECalculationMethod.ByVolumes : ECalculationMethod.ByCotracts);
          isNeedPush = true;
        }
        // Example: if VaColor was changed in the dialog, the converted integer no longer equals
        // the stored color. The new integer is written and isNeedPush becomes true.
        if (_valueAreaSettings.color != VaColor.MediaColorToInt(AlphaType.Default,ARGBScheme.DialogARGB))
        {
          _valueAreaSettings.color = VaColor.MediaColorToInt(AlphaType.Default, ARGBScheme.DialogARGB);
          isNeedPush = true;
        }

        // The box flag controls two stored switches, the box itself and its background, so both
        // are kept equal to IsAsBoxView.
        if (_valueAreaSettings.BoxSettings.Active != IsAsBoxView)
        {
          _valueAreaSettings.BoxSettings.Active = IsAsBoxView;
          _valueAreaSettings.BoxSettings.Background.Active = IsAsBoxView;
          isNeedPush = true;
        }
        // The box color is written with the same EmptyColor alpha type the constructor used to
        // read it.
        if (_valueAreaSettings.BoxSettings.Background.color != BoxColor.MediaColorToInt(AlphaType.EmptyColor, ARGBScheme.DialogARGB))
        {
          _valueAreaSettings.BoxSettings.Background.color = BoxColor.MediaColorToInt(AlphaType.EmptyColor, ARGBScheme.DialogARGB);
          isNeedPush = true;
        }
        if (_valueAreaSettings.BoxSettings.LeftBracket.Active != IsBracketsLeftView)
        {
          _valueAreaSettings.BoxSettings.LeftBracket.Active = IsBracketsLeftView;
          isNeedPush = true;
        }
        if (_valueAreaSettings.BoxSettings.RightBracket.Active != IsBracketsRightView)
        {
          _valueAreaSettings.BoxSettings.RightBracket.Active = IsBracketsRightView;
          isNeedPush = true;
        }
        if (_valueAreaSettings.BoxSettings.Extension.Active != IsLinesView)
        {
          _valueAreaSettings.BoxSettings.Extension.Active = IsLinesView;
          isNeedPush = true;
        }

      }


      // Several differing fields still lead to a single Push. Example: VASize 70 against a stored
      // size of 68 updates only size and pushes once.
      if (isNeedPush)
      {
        if (SettingsRepository != null) SettingsRepository.Push();
      }
    }

    public override void Dispose()
    {
      // The nested value area holds its own settings references, so it is disposed first.
      if(ValueAreaExt != null)
      {
        ValueAreaExt.Dispose();
      }

      if (isPropertyChanged) PropertyChanged -= ValueAreaVM_PropertyChanged;
      _valueAreaSettings.ReleaseComRef();
      // The repository is usually the settings object itself through the cast above. The reference
      // check keeps the same object from being released twice.
      if (!ReferenceEquals(_settingsRepository, _valueAreaSettings)) _settingsRepository.ReleaseComRef();
    }
  }
}
