/*
 * View model that turns an online-mode preference object into switches for online, on-demand,
 * show-dialog and hide-setting state. Initialize reads the mode and flags from the object,
 * SaveSettings writes the mode and show-dialog flag back to it, and Dispose calls ReleaseComRef on
 * it and drops the reference.
 */
using torlelio.interop;
using BrineLia;
using BrineLia;

namespace BeldeRia.DataServerMode.ViewModel
{
  public class DataServerModeVM : BaseViewModel
  {
    #region | Constructors |

    public DataServerModeVM()
      : base(null) { }
    public DataServerModeVM(ref IMCPrefOnline mcProps)
      : base(null)
    {
      Initialize(ref mcProps);
    }

    #endregion

    private IMCPrefOnline _mcProps;

    #region | IsOnline |

    public bool IsOnline
    {
      get { return _isOnline; }
      set
      {
        _isOnline = value;
        // Turning online on also forces IsDemand to true, while turning it off leaves IsDemand
        // unchanged.
        if (value)
        {
          IsDemand = value;
        }
        OnPropertyChanged(()=>IsOnline);
      }
    }
    private bool _isOnline;

    #endregion
    #region | IsDemand |

    public bool IsDemand
    {
      get { return _isDemand; }
      set
      {
        _isDemand = value;
        OnPropertyChanged(()=>IsDemand);
      }
    }
    private bool _isDemand;

    #endregion

    #region | IsShowDlg |

    public bool IsShowDlg
    {
      get { return _isShowDlg; }
      set
      {
        _isShowDlg = value;
        OnPropertyChanged(()=>IsShowDlg);
      }
    }
    private bool _isShowDlg;

    #endregion

    #region | IsHideSettingsShowDlg |

    public bool IsHideSettingsShowDlg
    {
      get { return _isHideSettingsShowDlg; }
      set
      {
        _isHideSettingsShowDlg = value;
        OnPropertyChanged(()=>IsHideSettingsShowDlg);
      }
    }
    private bool _isHideSettingsShowDlg;

    #endregion

    #region | Public interface |

    public void Initialize(ref IMCPrefOnline mcProps)
    {
      _mcProps = mcProps;
      // With no preference object the mode stays on-demand, so both IsOnline and IsDemand end up
      // true and the dialog flags keep their current values.
      var mode = EOnlineMode.EOM_OnDemand;
  
      if (_mcProps!=null)
      {
        mode = (EOnlineMode)_mcProps.Mode;
        IsShowDlg = _mcProps.ShowDialog == 1; 
        IsHideSettingsShowDlg = _mcProps.HideShowOnStartupCheck == 1; 
      }

      // The order matters because setting IsOnline to true forces IsDemand to true, and the next
      // line then corrects it. For example, in Real mode IsOnline becomes true, IsDemand is
      // briefly true, then IsDemand is set to false.
      IsOnline = (mode != EOnlineMode.EOM_Offline);
      IsDemand = (mode == EOnlineMode.EOM_OnDemand);
    }

    public void SaveSettings()
    {
      if (_mcProps != null)
      {
        // When IsOnline is false the mode is Offline and IsDemand is ignored; otherwise IsDemand
        // chooses between OnDemand and Real.
        _mcProps.Mode = (!IsOnline ? (int) EOnlineMode.EOM_Offline : (IsDemand ? (int) EOnlineMode.EOM_OnDemand : (int)EOnlineMode.EOM_Real));
        _mcProps.ShowDialog = IsShowDlg ? 1 : 0;
      }
    }

    #endregion

    public override void Dispose()
    {
      _mcProps.ReleaseComRef();
      _mcProps = null;
    }
  }
}
