/*
 * User control whose BackgroundControl dependency property sets the background of its inner
 * BorderControl border. When the property changes, a static callback binds the border's Background
 * to the control's own BackgroundControl, so later values reach the border through that binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BeldeRia.DataServerMode.ViewModel;
using BrineLia;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace BeldeRia.DataServerMode.ViewElements
{
  /// <summary>
  /// Interaction logic for DataServerModeControl.xaml
  /// </summary>
  public partial class DataServerModeControl : UserControl
  {
    #region | BackgroundControl |

    public Brush BackgroundControl
    {
      get { return (Brush)GetValue(BackgroundControlProperty); }
      set { SetValue(BackgroundControlProperty, value); }
    }

    /// <summary>
    /// The default is null and the callback runs only when the effective value changes, so the
    /// border keeps its markup background until a non-null brush is first set.
    /// </summary>
    public static readonly DependencyProperty BackgroundControlProperty =
        DependencyProperty.Register("BackgroundControl", typeof(Brush),
            typeof(DataServerModeControl), new UIPropertyMetadata(null, BackgroundControlPropertyChanged));

    private static void BackgroundControlPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      var current = obj as DataServerModeControl;
      if (current != null)
      {
        // The binding is made again on every change, but setting a binding on the same property
        // replaces the previous one, so the border only ever has one.
        current.BorderControl.SetBinding(Border.BackgroundProperty,
          new Binding("BackgroundControl") { Source = current, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged});
      }
    }

    #endregion

    #region | Constructor |

    public DataServerModeControl()
    {
      InitializeComponent();
    }
    #endregion
  }
}
