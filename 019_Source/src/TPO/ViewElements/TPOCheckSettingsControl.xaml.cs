/*
 * User control whose template holds a StackPanel named NamePanel; a left press on that panel
 * toggles a selection state. OnApplyTemplate finds the panel and hooks a preview mouse handler to
 * it. When the data context is an ITPOBaseItem, the handler flips the item's IsSelected if
 * IsSelectedEnable is true, and otherwise flips the control's own IsCheckToogle. The other
 * dependency properties hold display and enabled flags and a tooltip string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrineLia;
using BeldeRia.TPO.Interfaces;
using BeldeRia.TPO.ViewModel.SettingsVM;

namespace BeldeRia.TPO.ViewElements
{
  /// <summary>
  /// Interaction logic for TPOCheckSettingsControl.xaml
  /// </summary>
  [TemplatePart(Name = NamePanel, Type = typeof(StackPanel))]
  public partial class TPOCheckSettingsControl : UserControl
  {
    /// <summary>
    /// This must match the panel's name in the control template, or no click handler is attached.
    /// </summary>
    private const string NamePanel = "NamePanel";

    #region | IsCheckToogle |

    public bool IsCheckToogle
    {
      get { return (bool)GetValue(IsCheckToogleProperty); }
      set { SetValue(IsCheckToogleProperty, value); }
    }

    /// <summary>
    /// Defaults to false and changes only through the click handler or outside callers.
    /// </summary>
    public static readonly DependencyProperty IsCheckToogleProperty = DependencyProperty.Register("IsCheckToogle", typeof(bool), typeof(TPOCheckSettingsControl), new UIPropertyMetadata((bool)false));

    #endregion
    #region | IsViewToogle |

    public bool IsViewToogle
    {
      get { return (bool)GetValue(IsViewToogleProperty); }
      set { SetValue(IsViewToogleProperty, value); }
    }

    /// <summary>
    /// Defaults to true, as do IsViewLineHeader and IsControlEnabled below.
    /// </summary>
    public static readonly DependencyProperty IsViewToogleProperty = DependencyProperty.Register("IsViewToogle", typeof(bool), typeof(TPOCheckSettingsControl), new UIPropertyMetadata((bool)true));

    #endregion
    #region | IsViewLineHeader |

    public bool IsViewLineHeader
    {
      get { return (bool)GetValue(IsViewLineHeaderProperty); }
      set { SetValue(IsViewLineHeaderProperty, value); }
    }

    public static readonly DependencyProperty IsViewLineHeaderProperty = DependencyProperty.Register("IsViewLineHeader", typeof(bool), typeof(TPOCheckSettingsControl), new UIPropertyMetadata((bool)true));

    #endregion

    #region | IsControlEnabled |

    public bool IsControlEnabled
    {
      get { return (bool)GetValue(IsControlEnabledProperty); }
      set { SetValue(IsControlEnabledProperty, value); }
    }

    public static readonly DependencyProperty IsControlEnabledProperty =
        DependencyProperty.Register("IsControlEnabled", typeof(bool), 
            typeof(TPOCheckSettingsControl), new UIPropertyMetadata(true));

    #endregion

    #region | ToolTipDisabledControl |

    public string ToolTipDisabledControl
    {
      get { return (string)GetValue(ToolTipDisabledControlProperty); }
      set { SetValue(ToolTipDisabledControlProperty, value); }
    }

    public static readonly DependencyProperty ToolTipDisabledControlProperty =
        DependencyProperty.Register("ToolTipDisabledControl", typeof(string),
            typeof(TPOCheckSettingsControl), new UIPropertyMetadata(""));

    #endregion

    #region | Business logic |

    public TPOCheckSettingsControl()
    {
      this.InitializeComponent();
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // The lookup runs against the applied template with this control as its templated parent.
      var panel = this.Template.FindName(NamePanel, this) as StackPanel;
      // A template without a StackPanel of that name leaves the control without click toggling.
      if (panel != null)
      {
        // The preview event reaches this handler before child elements see the press, and because
        // it is not marked handled, the children still receive it.
        panel.PreviewMouseLeftButtonDown += PanelCheck_PreviewMouseLeftButtonDown;
      }
    }

    void PanelCheck_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // A data context that does not implement ITPOBaseItem makes the press do nothing.
      var viewModel = this.DataContext as ITPOBaseItem;
      if (viewModel != null)
      {
        if (viewModel.IsSelectedEnable)
        {            
          // When selection is allowed, the press toggles the item itself, so a false IsSelected
          // becomes true; otherwise only the control-level IsCheckToogle flips.
          viewModel.IsSelected = !viewModel.IsSelected;
        }
        else
        {
          IsCheckToogle = !IsCheckToogle;
        }
      }
    }

    #endregion
 }
}
