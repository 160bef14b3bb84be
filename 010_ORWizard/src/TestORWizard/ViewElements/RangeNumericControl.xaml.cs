/*
 * User control that edits either one value (ExtValue) or a range (StartValue..EndValue,StepValue)
 * through TooltipPopup. Dependency-property callbacks push values into named elements: titles go
 * into labels, Start/End/Step rebuild the range text, and IsTitleOne switches which parts are
 * shown. IsEdit turns true when range mode is checked or the range text is clicked. It turns false
 * on OK, on Cancel, on unchecking, or when focus leaves the control. Opening the popup snapshots
 * five values. Closing it restores them unless OK ran first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ORWizard.ViewElements
{
    /// <summary>
    /// Interaction logic for RangeNumericControl.xaml
    /// </summary>
    public partial class RangeNumericControl : UserControl
    {
        /// <summary>
        /// Set only by the OK button and read and cleared in TooltipPopup_Closed; it is false by
        /// default, so closing the popup by any other route reverts the edits.
        /// </summary>
        bool _isApply = false;
        /// <summary>
        /// Snapshot taken in TooltipPopup_Opened and written back in TooltipPopup_Closed on cancel.
        /// </summary>
        double _oldExtValue;
        double _oldStartValue;
        double _oldEndValue;
        double _oldStepValue;
        bool _oldIsRange;
        /// <summary>
        /// Text shown in txtRangeValue, e.g. Start 1, End 10, Step 0.5 gives "1..10,0.5";
        /// string.Format uses the current culture, so with a comma decimal separator the same
        /// values read "1..10,0,5".
        /// </summary>
        private string _visualRange
        {
            get { return string.Format("{0}..{1},{2}", StartValue, EndValue, StepValue); }
        }
        #region Title
        public static readonly DependencyProperty TitleProperty =
                    DependencyProperty.Register("Title", typeof(string), typeof(RangeNumericControl),
                    new UIPropertyMetadata(string.Empty, TitlePropertyChanged));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>
        /// WPF does not call this callback for the default value, so lblTitle keeps its markup
        /// content until Title is actually set.
        /// </summary>
        private static void TitlePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RangeNumericControl me = obj as RangeNumericControl;
            if (me != null)
            {
                me.lblTitle.Content = me.Title;
            }
        }


        /// <summary>
        /// Registered under the name "Title2", which is the name used for binding, even though the
        /// field is called TitleProperty2.
        /// </summary>
        public static readonly DependencyProperty TitleProperty2 =
                    DependencyProperty.Register("Title2", typeof(string), typeof(RangeNumericControl),
                    new UIPropertyMetadata(string.Empty, Title2PropertyChanged));
        public string Title2
        {
            get { return (string)GetValue(TitleProperty2); }
            set { SetValue(TitleProperty2, value); }
        }
        private static void Title2PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RangeNumericControl me = obj as RangeNumericControl;
            if (me != null)
            {
                me.lblTitle2.Content = me.Title2;
            }
        }

        #endregion

        #region ExtValue
        /// <summary>
        /// No change callback: setting ExtValue does not update any text in this code-behind.
        /// </summary>
        public static readonly DependencyProperty ExtValueProperty =
                   DependencyProperty.Register("ExtValue", typeof(double), typeof(RangeNumericControl),
                    new UIPropertyMetadata((double)0));
        public double ExtValue
        {
            get { return (double)GetValue(ExtValueProperty); }
            set { SetValue(ExtValueProperty, value); }
        }
        #endregion

        #region StartValue
        public static readonly DependencyProperty StartValueProperty =
                   DependencyProperty.Register("StartValue", typeof(double), typeof(RangeNumericControl),
                    new UIPropertyMetadata((double)0, StartValuePropertyChanged));
        public double StartValue
        {
            get { return (double)GetValue(StartValueProperty); }
            set { SetValue(StartValueProperty, value); }
        }
        /// <summary>
        /// Start, End and Step each rebuild the whole range string, so setting all three in turn
        /// shows intermediate strings. The text stays as set in markup until one of them first
        /// changes.
        /// </summary>
        private static void StartValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RangeNumericControl me = obj as RangeNumericControl;
            if (me != null)
            {
                me.txtRangeValue.Text = me._visualRange;
            }
        }
        #endregion

        #region EndValue
        public static readonly DependencyProperty EndValueProperty =
                   DependencyProperty.Register("EndValue", typeof(double), typeof(RangeNumericControl),
                    new UIPropertyMetadata((double)0, EndValuePropertyChanged));
        public double EndValue
        {
            get { return (double)GetValue(EndValueProperty); }
            set { SetValue(EndValueProperty, value); }
        }
        private static void EndValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RangeNumericControl me = obj as RangeNumericControl;
            if (me != null)
            {
                me.txtRangeValue.Text = me._visualRange;
            }
        }
        #endregion

        #region StepValue
        public static readonly DependencyProperty StepValueProperty =
                   DependencyProperty.Register("StepValue", typeof(double), typeof(RangeNumericControl),
                    new UIPropertyMetadata((double)0, StepValuePropertyChanged));
        public double StepValue
        {
            get { return (double)GetValue(StepValueProperty); }
            set { SetValue(StepValueProperty, value); }
        }
        private static void StepValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RangeNumericControl me = obj as RangeNumericControl;
            if (me != null)
            {
                me.txtRangeValue.Text = me._visualRange;
            }
        }
        #endregion

        #region RangeTitle
        public static readonly DependencyProperty RangeTitleProperty =
                    DependencyProperty.Register("RangeTitle", typeof(string), typeof(RangeNumericControl),
                    new UIPropertyMetadata("Range of Values"));
        public string RangeTitle
        {
            get { return (string)GetValue(RangeTitleProperty); }
            set { SetValue(RangeTitleProperty, value); }
        }
        #endregion

        #region IsRange
        /// <summary>
        /// IsRange has no callback. Changing it does not swap txtValue and txtRangeValue here; that
        /// swap happens only in the chkRange handlers and in IsTitleOnePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsRangeProperty =
                   DependencyProperty.Register("IsRange", typeof(bool), typeof(RangeNumericControl),
                    new UIPropertyMetadata(false));
        public bool IsRange
        {
            get { return (bool)GetValue(IsRangeProperty); }
            set { SetValue(IsRangeProperty, value); }
        }
        #endregion

        #region IsRangeEnabled
        public static readonly DependencyProperty IsRangeEnabledProperty =
                   DependencyProperty.Register("IsRangeEnabled", typeof(bool), typeof(RangeNumericControl),
                    new UIPropertyMetadata(true));
        public bool IsRangeEnabled
        {
            get { return (bool)GetValue(IsRangeEnabledProperty); }
            set { SetValue(IsRangeEnabledProperty, value); }
        }

        #endregion

        #region IsTitleOne
        public static readonly DependencyProperty IsTitleOneProperty =
          DependencyProperty.Register("IsTitleOne", typeof(bool), typeof(RangeNumericControl),
           new UIPropertyMetadata(false, IsTitleOnePropertyChanged));
        public bool IsTitleOne
        {
            get { return (bool)GetValue(IsTitleOneProperty); }
            set { SetValue(IsTitleOneProperty, value); }
        }
        /// <summary>
        /// IsTitleOne true shows lblTitle alone. False shows lblTitle2 plus the editor that matches
        /// IsRange at that moment. A later change to IsRange is not reflected by this callback.
        /// </summary>
        private static void IsTitleOnePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RangeNumericControl me = obj as RangeNumericControl;
            if (me != null)
            {
                if (me.IsTitleOne)
                {
                    me.lblTitle.Visibility = System.Windows.Visibility.Visible;
                    me.lblTitle2.Visibility = System.Windows.Visibility.Collapsed;
                    me.txtValue.Visibility = System.Windows.Visibility.Collapsed;
                    me.txtRangeValue.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    me.lblTitle.Visibility = System.Windows.Visibility.Collapsed;
                    me.lblTitle2.Visibility = System.Windows.Visibility.Visible;
                    me.txtValue.Visibility = me.IsRange ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    me.txtRangeValue.Visibility = me.IsRange ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Minimum
        /// <summary>
        /// Minimum (default 1) and Maximum (default double.MaxValue) are not read anywhere in this
        /// code-behind.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
                   DependencyProperty.Register("Minimum", typeof(double), typeof(RangeNumericControl),
                    new UIPropertyMetadata((double)1));
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        #endregion

        #region Maximum
        public static readonly DependencyProperty MaximumProperty =
                   DependencyProperty.Register("Maximum", typeof(double), typeof(RangeNumericControl),
                    new UIPropertyMetadata(double.MaxValue));
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        #endregion

        #region IsEdit
        public static readonly DependencyProperty IsEditProperty =
                   DependencyProperty.Register("IsEdit", typeof(bool), typeof(RangeNumericControl),
                    new UIPropertyMetadata(false));
        public bool IsEdit
        {
            get { return (bool)GetValue(IsEditProperty); }
            set { SetValue(IsEditProperty, value); }
        }
        #endregion

        #region MinWidthTitle2
        public static readonly DependencyProperty MinWidthTitle2Property =
                 DependencyProperty.Register("MinWidthTitle2", typeof(double), typeof(RangeNumericControl),
                  new UIPropertyMetadata((double)150));
        public double MinWidthTitle2
        {
            get { return (double)GetValue(MinWidthTitle2Property); }
            set { SetValue(MinWidthTitle2Property, value); }
        }
        #endregion

        #region VisibilityTitle2
        public static readonly DependencyProperty VisibilityTitle2Property =
              DependencyProperty.Register("VisibilityTitle2", typeof(Visibility), typeof(RangeNumericControl),
               new UIPropertyMetadata((Visibility)Visibility.Visible));
        public Visibility VisibilityTitle2
        {
            get { return (Visibility)GetValue(VisibilityTitle2Property); }
            set { SetValue(VisibilityTitle2Property, value); }
        }
        #endregion

        public RangeNumericControl()
        {
            InitializeComponent();
            this.LostFocus += new RoutedEventHandler(RangeNumericControl_LostFocus);
            TooltipPopup.Closed += new EventHandler(TooltipPopup_Closed);
            TooltipPopup.Opened += new EventHandler(TooltipPopup_Opened);
        }

        /// <summary>
        /// LostFocus is a routed event that also bubbles up from child elements. Edit mode
        /// therefore ends only when the newly focused element is outside this control, or when
        /// nothing has keyboard focus.
        /// </summary>
        void RangeNumericControl_LostFocus(object sender, RoutedEventArgs e)
        {
            IInputElement focusedControl = Keyboard.FocusedElement;
            if (focusedControl == null || !isContainedControl(focusedControl, this))
            {
                IsEdit = false;
            }
        }
        /// <summary>
        /// Walks up from the focused element, preferring the logical parent and falling back to the
        /// visual parent. The logical link crosses into a Popup, whose content sits in a separate
        /// visual tree. Only ancestors are compared: the focused element itself is not, so focus on
        /// this control as such returns false.
        /// </summary>
        bool isContainedControl(IInputElement focusedControl, DependencyObject findElement)
        {
            bool _result = false;
            DependencyObject item = focusedControl as DependencyObject;
            while (item != null && !_result)
            {
                // The visual parent is read from the same item before item is replaced by its
                // logical parent, so the fallback comes from the same level.
                DependencyObject itemVisual = VisualTreeHelper.GetParent(item);
                item = LogicalTreeHelper.GetParent(item);
                if (item == null)
                {
                    item = itemVisual;
                }
                if (item == findElement)
                {
                    _result = true;
                }
            }
            return _result;
        }
        /// <summary>
        /// Refreshes the range text before showing it, because the callbacks may not have run since
        /// it was last hidden; also enters edit mode.
        /// </summary>
        private void chkRange_Checked(object sender, RoutedEventArgs e)
        {
            txtValue.Visibility = System.Windows.Visibility.Collapsed;
            txtRangeValue.Visibility = System.Windows.Visibility.Visible;
            txtRangeValue.Text = _visualRange;
            IsEdit = true;
        }

        /// <summary>
        /// Switches back to the single-value editor and leaves edit mode without changing any
        /// stored values.
        /// </summary>
        private void chkRange_Unchecked(object sender, RoutedEventArgs e)
        {
            txtValue.Visibility = System.Windows.Visibility.Visible;
            txtRangeValue.Visibility = System.Windows.Visibility.Collapsed;
            IsEdit = false;
        }

        /// <summary>
        /// Marking the preview event handled stops the click from reaching the text box, so a click
        /// starts editing instead of placing a caret.
        /// </summary>
        private void txtRangeValue_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            IsEdit = true;
            e.Handled = true;
        }


        /// <summary>
        /// Only sets the flag; the values are kept because TooltipPopup_Closed then skips the
        /// restore.
        /// </summary>
        private void btn_OKClick(object sender, RoutedEventArgs e)
        {
            _isApply = true;
            IsEdit = false;
        }

        private void btn_CancelClick(object sender, RoutedEventArgs e)
        {
            _isApply = false;
            IsEdit = false;
        }

        /// <summary>
        /// Captures the values as they were before editing so that a cancelled popup can put them
        /// back.
        /// </summary>
        private void TooltipPopup_Opened(object sender, EventArgs e)
        {
            _oldExtValue = ExtValue;
            _oldStartValue = StartValue;
            _oldEndValue = EndValue;
            _oldStepValue = StepValue;
            _oldIsRange = IsRange;
        }

        /// <summary>
        /// Restoring StartValue, EndValue and StepValue fires their callbacks, so the range text is
        /// rebuilt as well. The flag is cleared afterwards, so each new opening starts out as a
        /// cancel.
        /// </summary>
        private void TooltipPopup_Closed(object sender, EventArgs e)
        {
            if (!_isApply)
            {
                ExtValue = _oldExtValue;
                StartValue = _oldStartValue;
                EndValue = _oldEndValue;
                StepValue = _oldStepValue;
                IsRange = _oldIsRange;
            }
            _isApply = false;
        }

        /// <summary>
        /// Focusing the single-value editor switches to single mode; UDRange_GotFocus switches to
        /// range mode. On cancel, both are undone by the IsRange restore on close.
        /// </summary>
        private void UDExt_GotFocus(object sender, RoutedEventArgs e)
        {
            IsRange = false;
        }

        private void UDRange_GotFocus(object sender, RoutedEventArgs e)
        {
            IsRange = true;
        }


    }
}
