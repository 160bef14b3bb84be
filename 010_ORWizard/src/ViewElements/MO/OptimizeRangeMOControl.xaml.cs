/*
 * A WPF user control for editing an integer range (start, end, step) plus one fixed extra value.
 * It validates the range through IDataErrorInfo and shows a row of 200-pixel WFOVisualControl
 * tiles, one per point of the range. A change to start, end or step refreshes the other up-down
 * bindings, recomputes the error flag and rebuilds the tiles. In legacy mode every tile goes into
 * a scrolling panel. Otherwise only the tiles that fit the panel width are built, and
 * HScrollValue/HScrollCount page through the rest in response to the mouse wheel and the
 * scrollbar. Resize, wheel and scroll events raise countPreview and start a thread that coalesces
 * pending requests and posts InitPreview back to the captured UI context, while _previewJob under
 * _previewSync stops two rebuilds from overlapping.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ORWizard.ViewElements.WFO;
using BrineLia;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.Primitives;
using System.Linq.Expressions;
using System.Windows.Threading;
using System.Threading;
using ORWizard.Properties;

namespace ORWizard.ViewElements.MO
{
    /// <summary>
    /// Логика взаимодействия для OptimizeRangeMOControl.xaml
    /// </summary>
    public partial class OptimizeRangeMOControl : UserControl, IDataErrorInfo
    {
        #region Dependency Properties

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
            typeof(string),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(string.Empty, null)
            );

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleRemoveProperty =
            DependencyProperty.Register("TitleRemove",
            typeof(string),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(string.Empty, null)
            );

        public string TitleRemove
        {
            get { return (string)GetValue(TitleRemoveProperty); }
            set { SetValue(TitleRemoveProperty, value); }
        }

        /// <summary>
        /// The value held fixed on every tile while the range varies the other one: it becomes OOS
        /// when RangeType is Runs, and Runs otherwise. It defaults to 20.
        /// </summary>
        public static readonly DependencyProperty ExtValueProperty =
            DependencyProperty.Register("ExtValue",
            typeof(int),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(20, new PropertyChangedCallback(ExtValuePropertyChanged))
            );

        public int ExtValue
        {
            get { return (int)GetValue(ExtValueProperty); }
            set { SetValue(ExtValueProperty, value); }
        }

        /// <summary>
        /// ExtValue takes no part in validation, so a change only rebuilds the tiles. Every
        /// callback here uses the same 'as' cast and does nothing when the object is not this
        /// control.
        /// </summary>
        private static void ExtValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            OptimizeRangeMOControl control = obj as OptimizeRangeMOControl;
            if (control != null)
            {
                control.InitPreview();
            }
        }

        /// <summary>
        /// Start of the range, default 5; the indexer reports an error when it exceeds ToValue.
        /// </summary>
        public static readonly DependencyProperty FromValueProperty =
            DependencyProperty.Register("FromValue",
            typeof(int),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(5, new PropertyChangedCallback(FromValuePropertyChanged))
            );

        public int FromValue
        {
            get { return (int)GetValue(FromValueProperty); }
            set { SetValue(FromValueProperty, value); }
        }

        /// <summary>
        /// The other up-downs are refreshed because their error text depends on this value: ToValue
        /// is checked against FromValue, and StepCount uses both. IsHasErrors is recomputed before
        /// InitPreview, because both preview builders return at once while it is true, so an
        /// invalid range leaves the old tiles in place.
        /// </summary>
        private static void FromValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            OptimizeRangeMOControl control = obj as OptimizeRangeMOControl;
            if (control != null)
            {
                //Обновление значения привязки UpDown Control
                control.UDto.GetBindingExpression(UpDownBase<int?>.ValueProperty).UpdateTarget();
                control.UDstep.GetBindingExpression(UpDownBase<int?>.ValueProperty).UpdateTarget();
                control.IsHasErrors = control.GetHasErrors();
                control.InitPreview();
            }
        }

        /// <summary>
        /// End of the range, default 20; the last tile shows this value even when the step does not
        /// land on it.
        /// </summary>
        public static readonly DependencyProperty ToValueProperty =
            DependencyProperty.Register("ToValue",
            typeof(int),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(20, new PropertyChangedCallback(ToValuePropertyChanged))
            );

        public int ToValue
        {
            get { return (int)GetValue(ToValueProperty); }
            set { SetValue(ToValueProperty, value); }
        }

        /// <summary>
        /// This mirrors the FromValue callback: it refreshes the start and step up-downs, then the
        /// error flag, then the preview, in that order.
        /// </summary>
        private static void ToValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            OptimizeRangeMOControl control = obj as OptimizeRangeMOControl;
            if (control != null)
            {
                //Обновление значения привязки UpDown Control
                control.UDfrom.GetBindingExpression(UpDownBase<int?>.ValueProperty).UpdateTarget();
                control.UDstep.GetBindingExpression(UpDownBase<int?>.ValueProperty).UpdateTarget();
                control.IsHasErrors = control.GetHasErrors();
                control.InitPreview();
            }
        }

        /// <summary>
        /// Step of the range, default 5. The preview builders treat a step of 0 or less as 1, and
        /// StepCount accepts a negative step only when FromValue is greater than ToValue.
        /// </summary>
        public static readonly DependencyProperty StepValueProperty =
            DependencyProperty.Register("StepValue",
            typeof(int),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(5, new PropertyChangedCallback(StepValuePropertyChanged))
            );

        public int StepValue
        {
            get { return (int)GetValue(StepValueProperty); }
            set { SetValue(StepValueProperty, value); }
        }

        /// <summary>
        /// The start and end up-downs are refreshed because a new step can change the step-count
        /// error reported by the indexer.
        /// </summary>
        private static void StepValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            OptimizeRangeMOControl control = obj as OptimizeRangeMOControl;
            if (control != null)
            {
                //Обновление значения привязки UpDown Control
                control.UDto.GetBindingExpression(UpDownBase<int?>.ValueProperty).UpdateTarget();
                control.UDfrom.GetBindingExpression(UpDownBase<int?>.ValueProperty).UpdateTarget();
                control.IsHasErrors = control.GetHasErrors();
                control.InitPreview();
            }
        }

        /// <summary>
        /// Copied onto each tile when the preview is built, so a change triggers a rebuild.
        /// </summary>
        public static readonly DependencyProperty IsAnchoredProperty =
            DependencyProperty.Register("IsAnchored",
            typeof(bool),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(false, new PropertyChangedCallback(IsAnchoredPropertyChanged))
            );

        public bool IsAnchored
        {
            get { return (bool)GetValue(IsAnchoredProperty); }
            set { SetValue(IsAnchoredProperty, value); }
        }

        private static void IsAnchoredPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            OptimizeRangeMOControl control = obj as OptimizeRangeMOControl;
            if (control != null)
            {
                control.InitPreview();
            }
        }

        /// <summary>
        /// Has no change callback, so clearing it does not rebuild the preview; StepCount returns 1
        /// while it is false.
        /// </summary>
        public static readonly DependencyProperty IsRangeProperty =
            DependencyProperty.Register("IsRange",
            typeof(bool),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(false, null)
            );

        public bool IsRange
        {
            get { return (bool)GetValue(IsRangeProperty); }
            set { SetValue(IsRangeProperty, value); }
        }

        /// <summary>
        /// None produces no tiles, Runs varies each tile's Runs, and any other value varies each
        /// tile's OOS.
        /// </summary>
        public static readonly DependencyProperty RangeTypeProperty =
            DependencyProperty.Register("RangeType",
            typeof(RangeType),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(MO.RangeType.None, new PropertyChangedCallback(RangeTypePropertyChanged))
            );

        public RangeType RangeType
        {
            get { return (RangeType)GetValue(RangeTypeProperty); }
            set { SetValue(RangeTypeProperty, value); }
        }

        private static void RangeTypePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            OptimizeRangeMOControl control = obj as OptimizeRangeMOControl;
            if (control != null)
            {
                control.InitPreview();
            }
        }

        public static readonly DependencyProperty IsRemoveViewProperty =
            DependencyProperty.Register("IsRemoveView",
            typeof(bool),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(true, null)
            );

        public bool IsRemoveView
        {
            get { return (bool)GetValue(IsRemoveViewProperty); }
            set { SetValue(IsRemoveViewProperty, value); }
        }

        public static readonly DependencyProperty IsTitleGroupProperty =
            DependencyProperty.Register("IsTitleGroup",
            typeof(bool),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(true, null)
            );

        public bool IsTitleGroup
        {
            get { return (bool)GetValue(IsTitleGroupProperty); }
            set { SetValue(IsTitleGroupProperty, value); }
        }

        public static readonly DependencyProperty IsRoundBarsProperty =
            DependencyProperty.Register("IsRoundBars",
            typeof(bool),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(true, null)
            );

        public bool IsRoundBars
        {
            get { return (bool)GetValue(IsRoundBarsProperty); }
            set { SetValue(IsRoundBarsProperty, value); }
        }

        public static readonly DependencyProperty IsViewRoundMethodProperty =
            DependencyProperty.Register("IsViewRoundMethod",
            typeof(bool),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(true, null)
            );

        public bool IsViewRoundMethod
        {
            get { return (bool)GetValue(IsViewRoundMethodProperty); }
            set { SetValue(IsViewRoundMethodProperty, value); }
        }

        public static readonly DependencyProperty TitleRadioBarsProperty =
            DependencyProperty.Register("TitleRadioBars", 
            typeof(string), 
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata("Bars", null)
            );

        public string TitleRadioBars
        {
            get { return (string)GetValue(TitleRadioBarsProperty); }
            set { SetValue(TitleRadioBarsProperty, value); }
        }

        public static readonly DependencyProperty TitleRadioDaysProperty =
            DependencyProperty.Register("TitleRadioDays",
            typeof(string),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata("Days", null)
            );

        public string TitleRadioDays
        {
            get { return (string)GetValue(TitleRadioDaysProperty); }
            set { SetValue(TitleRadioDaysProperty, value); }
        }

        /// <summary>
        /// In custom mode this holds the number of tiles that do not fit the panel, which is the
        /// highest useful value for HScrollValue.
        /// </summary>
        public static readonly DependencyProperty HScrollCountProperty =
            DependencyProperty.Register("HScrollCount",
            typeof(double),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(0D, null)
            );

        public double HScrollCount
        {
            get { return (double)GetValue(HScrollCountProperty); }
            set { SetValue(HScrollCountProperty, value); }
        }

        /// <summary>
        /// The whole part is the number of leading points skipped in custom mode. The fractional
        /// part shifts the first tile left by fraction × 200 px; for example, 2.5 skips two points
        /// and gives a margin of −100.
        /// </summary>
        public static readonly DependencyProperty HScrollValueProperty =
            DependencyProperty.Register("HScrollValue",
            typeof(double),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(0D, null)
            );

        public double HScrollValue
        {
            get { return (double)GetValue(HScrollValueProperty); }
            set { SetValue(HScrollValueProperty, value); }
        }

        /// <summary>
        /// Zero turns off the step-count check in the indexer.
        /// </summary>
        public static readonly DependencyProperty MaxStepCountProperty =
            DependencyProperty.Register("MaxStepCount",
            typeof(int),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(0, null)
            );

        public int MaxStepCount
        {
            get { return (int)GetValue(MaxStepCountProperty); }
            set { SetValue(MaxStepCountProperty, value); }
        }

        /// <summary>
        /// Recomputed only by the start, end and step callbacks; while it is true, neither preview
        /// builder runs.
        /// </summary>
        public static readonly DependencyProperty IsHasErrorsProperty =
            DependencyProperty.Register("IsHasErrors",
           typeof(bool),
           typeof(OptimizeRangeMOControl),
           new UIPropertyMetadata(false, null)
           );

        public bool IsHasErrors
        {
            get { return (bool)GetValue(IsHasErrorsProperty); }
            set { SetValue(IsHasErrorsProperty, value); }
        }

        /// <summary>
        /// Default true. In legacy mode the control ignores resize events, because legacy tiles
        /// size themselves through a binding.
        /// </summary>
        public static readonly DependencyProperty IsPreviewLegacyProperty =
            DependencyProperty.Register("IsPreviewLegacy",
           typeof(bool),
           typeof(OptimizeRangeMOControl),
           new UIPropertyMetadata(true, null)
           );

        /// <summary>
        /// Свойство для определения типа предпросмотра (использовать образец из прошлой версии, или обычная область применения.)
        /// If true, if use pattern from previous sample, or use attend area. Default - use last.
        /// </summary>
        public bool IsPreviewLegacy
        {
            get { return (bool)GetValue(IsPreviewLegacyProperty); }
            set { SetValue(IsPreviewLegacyProperty, value); }
        }

        /// <summary>
        /// Captured on the constructing thread so that the worker thread in InitPreviewHelper can
        /// post the rebuild back to that thread, which owns the WPF elements.
        /// </summary>
        protected SynchronizationContext syncContext { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Counts the points of the range, both ends included, with a final partial step counted as
        /// one more point. For From 5, To 20, Step 5 the span is 15 and 15/5 = 3 exactly, giving 3
        /// + 1 = 4 points (5, 10, 15, 20). For To 22 the span is 17 and 17/5 = 3.4, giving 3 + 2 =
        /// 5 points (5, 10, 15, 20, 22).
        /// </summary>
        public decimal StepCount
        {
            get
            {
                Decimal result = new Decimal(0);

                if (StepValue != 0 && IsRange)
                {
                    // Working in decimal keeps To − From from overflowing int at extreme values.
                    Decimal fromValue = new Decimal(FromValue);
                    Decimal stepValue = new Decimal(StepValue);
                    Decimal toValue = new Decimal(ToValue);

                    //Обычный случай
                    if (fromValue < toValue && stepValue > new Decimal(0))
                    {
                        // Both branches shift the range to start at zero, leaving toValue equal to
                        // To − From.
                        if (fromValue < new Decimal(0))
                        {
                            toValue += Math.Abs(fromValue);
                            fromValue = new Decimal(0);
                        }
                        else
                        {
                            toValue -= fromValue;
                            fromValue = new Decimal(0);
                        }
                        Decimal tmp = toValue / stepValue;
                        // A nonzero remainder adds a point for the partial last step in addition
                        // to the starting point.
                        result = Math.Floor(tmp) + (tmp - Math.Floor(tmp) != new Decimal(0) ? 2 : 1);
                    }
                    //Инвертированный случай
                    else if (fromValue > toValue && stepValue < new Decimal(0))
                    {
                        if (toValue < new Decimal(0))
                        {
                            fromValue += Math.Abs(toValue);
                            toValue = new Decimal(0);
                        }
                        else
                        {
                            fromValue -= toValue;
                            toValue = new Decimal(0);
                        }
                        Decimal tmp = fromValue / Math.Abs(stepValue);
                        result = Math.Floor(tmp) + (tmp - Math.Floor(tmp) != new Decimal(0) ? 2 : 1);
                    }
                }
                else
                {
                    // Reached when StepValue is 0 or IsRange is false.
                    result = new Decimal(1);
                }
                // A range whose cases above left 0, for example From equal to To or a step whose
                // sign does not match the direction, is counted as one point; a non-range is
                // counted as one point.
                result = IsRange ? (result > new Decimal(0) ? result : new Decimal(1)) : new Decimal(1);
                return result;
            }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
            typeof(int),
            typeof(OptimizeRangeMOControl),
            new UIPropertyMetadata(Int32.MaxValue, null)
            );

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        #endregion
        #region Class Members
        /// <summary>
        /// Lock object guarding countPreview and _previewJob, which the UI thread and the worker
        /// threads both read and write.
        /// </summary>
        private object _previewSync = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// Конструктор класса OptimizeRangeMOControl
        /// </summary>
        public OptimizeRangeMOControl()
        {
            // Must run first, because the steps below use panelPreview, which is created from the
            // XAML.
            InitializeComponent();

            // Installs a dispatcher context when the thread has none, so that syncContext is not
            // null when the worker thread posts to it.
            if (SynchronizationContext.Current == null)
            {

                // Установить новый контекст синхронизации
                // для текущего потока
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

            }
            syncContext = SynchronizationContext.Current;

            //При изменении размеров, перестроить Preview
            SizeChanged += OptimizeRangeMOControl_SizeChanged;
            // The panel's own resizes also trigger a rebuild, not just the control's.
            panelPreview.SizeChanged += OptimizeRangeMOControl_SizeChanged;

            //Инициализация "программного" Preview
            InitPreview();
        }
        #endregion
        #region Event handler

        #region Preview Custom
        /// <summary>
        /// A positive wheel delta moves one tile forward, capped at HScrollCount; a negative delta
        /// moves one back, floored at 0. For example, 2.5 with a count of 3 becomes 3. A rebuild is
        /// queued only when the value actually changed. The tiles' wheel events also land here with
        /// a null sender.
        /// </summary>
        private void panelPreview_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            bool hScrollRefreshed = false;

            if (e.Delta > 0)
            {
                if (HScrollValue < HScrollCount)
                {
                    HScrollValue = HScrollValue + 1 < HScrollCount ? HScrollValue + 1 : HScrollCount;
                    hScrollRefreshed = true;
                }
            }
            else
            {
                if (HScrollValue > 0)
                {
                    HScrollValue = HScrollValue - 1 > 0 ? HScrollValue - 1 : 0;
                    hScrollRefreshed = true;
                }
            }

            // The counter is raised before the thread starts so that the thread sees its own
            // request counted.
            if (hScrollRefreshed)
            {
                lock (_previewSync)
                {
                    countPreview++;
                }
                InitPreviewHelper();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Legacy tiles take their width from a binding, so a resize needs no rebuild in that mode.
        /// </summary>
        private void OptimizeRangeMOControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsPreviewLegacy)
                return;
            lock (_previewSync)
            {
                countPreview++;
            }

            InitPreviewHelper();
        }

        /// <summary>
        /// Number of rebuild requests whose worker threads have not finished yet.
        /// </summary>
        private int countPreview = 0;
        /// <summary>
        /// True while InitPreviewCustom or InitPreviewLegacy is running.
        /// </summary>
        private bool _previewJob = false;
        /// <summary>
        /// Coalesces rapid requests. Each request gets a thread that checks every 200 ms. While
        /// more than one request is pending, the thread drops its own request. When its request is
        /// the only one left and no rebuild is running, it posts a single InitPreview. For example,
        /// three wheel clicks in quick succession raise the count to 3: the first two threads to
        /// check see more than one pending, drop out and lower the count to 1, and the third posts
        /// the rebuild.
        /// </summary>
        private void InitPreviewHelper()
        {
            
            Thread myNewThread =
                    new Thread(() =>
                    {
                        bool _syncStart = false;
                        do
                        {
                            lock (_previewSync)
                            {
                                if (!_previewJob)
                                {
                                    if (countPreview == 1)
                                    {
                                        // Post queues InitPreview on the UI thread without waiting
                                        // for it, so the count is lowered before the rebuild
                                        // actually runs.
                                        syncContext.Post((__) =>
                                        {
                                            InitPreview();
                                        }, null);
                                        _syncStart = true;
                                    }
                                }
                                // A newer request is pending, so this one ends without posting and
                                // leaves the rebuild to that later thread.
                                if (countPreview > 1)
                                {
                                    _syncStart = true;
                                }
                            }
                            // A rebuild is already running while this is the only request, so the
                            // thread waits and tries again.
                            if (!_syncStart)
                            {
                                Thread.Sleep(200);
                            }
                        }
                        while (!_syncStart);

                        // Each thread removes exactly the one request it was started for.
                        lock (_previewSync)
                        {
                            countPreview--;
                        }
                    });
            myNewThread.Start();
        }

        /// <summary>
        /// Вызывающий метод для инициализации "Своего Preview"
        /// </summary>
        private void InitPreview()
        {
            // Chooses the builder from the current mode; both builders check the error flag and
            // the _previewJob guard on their own.
            if (IsPreviewLegacy)
            {
                InitPreviewLegacy();
            }
            else
            {
                InitPreviewCustom();
            }
        }

        /// <summary>
        /// Инициализация "Своего Preview"
        /// </summary>
        private void InitPreviewCustom()
        {
            // An invalid range leaves the current tiles on screen.
            if (IsHasErrors)
            {
                return;
            }
            // A call that arrives while a rebuild is running returns at once and is dropped, not
            // deferred.
            lock (_previewSync)
            {
                if (_previewJob)
                {
                    return;
                }
                _previewJob = true;
            }
            // The wheel handlers are removed before clearing so that discarded tiles no longer
            // reference this control. The cast holds because this method only ever adds
            // WFOVisualControl tiles to the panel.
            foreach (WFOVisualControl _control in panelPreview.Children)
            {
                _control.onMouseWheel -= wfa_onMouseWheel;
            }
            panelPreview.Children.Clear();

            // The first pass counts all points (totalPreview) and how many 200 px tiles are needed
            // to reach the panel width, with the first tile shifted by marginPrev. For Width 500
            // and no margin the running width goes 0, 200, 400, 600, so 3 tiles are needed, the
            // last one partly visible.
            if (RangeType != MO.RangeType.None)
            {
                //Количество элементов Предпросмотра для вычисления количества блоков-страниц.
                int totalPreview = 0;
                //Кол-во Preview, которое можно вывести на панель
                int previewFittedByPanel = 0;
                //Ширина прямоугольника
                double previewWidthByPanel = 0;

                //Ступень
                int stepPage = StepValue > 0 ? StepValue : 1;
                //Самое начальное значение
                int fromValue = FromValue;

                //Отступ
                double marginPrev = (HScrollValue - Math.Floor(HScrollValue)) * 100 * 2 * (-1);
                // The steps advance by stepPage but are capped at ToValue, and from ToValue they
                // step by 1 to leave the loop, so when FromValue ≤ ToValue the last point is
                // ToValue. From 5 to 22 with step 5 gives 5, 10, 15, 20, 22, which matches
                // StepCount.
                do
                {
                    totalPreview += 1;
                    if (previewWidthByPanel < panelPreview.Width)
                    {
                        //Увеличение кол-ва превью для отображения
                        previewFittedByPanel++;
                        //Увеличение узоров для отображения
                        previewWidthByPanel += 200 + (previewWidthByPanel == 0 ? marginPrev : 0);
                    }

                    //Перемещение к следующей точке превью.
                    if (fromValue == ToValue)
                    {
                        fromValue++;
                    }
                    else
                    {
                        fromValue = fromValue + stepPage > ToValue ? ToValue : fromValue + stepPage;
                    }
                } while (fromValue <= ToValue);

                //Обновление количества и значения скроллинга
                int lastPrevPageViews = totalPreview - previewFittedByPanel;
                // lastPrevPageViews, the number of points that do not fit, becomes the new scroll
                // limit.
                double _hScrollValue = HScrollValue;

                //Заработала очистка из за страховки HScrollValue == HScrollCount
                if (HScrollCount != lastPrevPageViews)
                {
                    // A user who was at the old end of the scroll range stays at the new end; any
                    // other position is kept.
                    if (HScrollValue == HScrollCount)
                    {
                        _hScrollValue = lastPrevPageViews;
                    }

                    HScrollCount = lastPrevPageViews;
                    HScrollValue = _hScrollValue;
                }

                // At the last scroll position the first tile's margin right-aligns the row: with
                // 600 px of tiles in a 500 px panel the margin is −100, so the last tile ends at
                // the panel edge.
                if (HScrollValue == lastPrevPageViews && previewWidthByPanel > panelPreview.Width)
                {
                    marginPrev = (previewWidthByPanel - panelPreview.Width) * (-1);
                }

                // The second pass builds tiles. It skips the first HScrollValue points, but never
                // more than lastPrevPageViews, and then adds tiles until the panel width is
                // filled. With HScrollValue 1.5, point 1 is skipped and point 2 is shown first,
                // with a −100 margin.
                int previewCount = 0;
                previewWidthByPanel = 0;
                fromValue = FromValue;
                do
                {
                    previewCount++;
                    if (previewCount > HScrollValue || previewCount > lastPrevPageViews)
                    {
                        if (previewWidthByPanel < panelPreview.Width)
                        {
                            // Only the first tile shown takes the scroll offset margin.
                            double margin = (previewWidthByPanel == 0 ? marginPrev : 0);
                            previewWidthByPanel += 200 + margin;
                            // The fixed 200×200 size matches the 200 px per tile used in the width
                            // arithmetic above.
                            WFOVisualControl prev = new WFOVisualControl()
                            {
                                IsAnchored = IsAnchored,
                                IsViewLines = false,
                                IsViewDates = false,
                                MinWidth = 200,
                                MaxWidth = 200,
                                MinHeight = 200,
                                MaxHeight = 200,
                                Margin = new Thickness(margin, 0, 0, 0),
                                SnapsToDevicePixels = true,
                            };

                            // Scrolling the wheel over a tile pages the panel as well.
                            prev.onMouseWheel += wfa_onMouseWheel;
                            // Runs mode varies Runs and holds ExtValue as OOS; any other mode does
                            // the reverse.
                            if (RangeType == MO.RangeType.Runs)
                            {
                                prev.IsViewTotalRuns = true;
                                prev.OOS = ExtValue;
                                prev.Runs = fromValue;
                            }
                            else
                            {
                                prev.IsViewTotalOOS = true;
                                prev.Runs = ExtValue;
                                prev.OOS = fromValue;
                            }
                            panelPreview.Children.Add(prev);
                        }
                    }

                    //Перемещение к следующей точке превью.
                    if (fromValue == ToValue)
                    {
                        fromValue++;
                    }
                    else
                    {
                        fromValue = fromValue + stepPage > ToValue ? ToValue : fromValue + stepPage;
                    }
                } while (fromValue <= ToValue);
            }
            // Clearing the flag lets later requests rebuild again.
            lock (_previewSync)
            {
                _previewJob = false;
            }
        }
        
        /// <summary>
        /// Инициализация "Предыдущего Preview"
        /// </summary>
        private void InitPreviewLegacy()
        {
            // Builds one tile for every point with no paging, leaving scrolling to the scroll
            // panel. It uses the same guards and stepping rule as InitPreviewCustom.
            if (IsHasErrors)
            {
                return;
            }
            lock (_previewSync)
            {
                if (_previewJob)
                {
                    return;
                }
                _previewJob = true;
            }
            // No wheel handlers are attached to legacy tiles, so a plain clear is enough.
            panelPreviewLegacy.Children.Clear();

            if (RangeType != MO.RangeType.None)
            {
                //Ступень
                int stepPage = StepValue > 0 ? StepValue : 1;
                //Самое начальное значение
                int fromValue = FromValue;
                do
                {
                    WFOVisualControl prev = new WFOVisualControl()
                    {
                        IsAnchored = IsAnchored,
                        IsViewLines = false,
                        IsViewDates = false,
                        MinWidth = 200,
                        MinHeight = 200,
                        SnapsToDevicePixels = true,
                    };
                    // Binding each tile's width to the scroll panel's ActualHeight makes the tile
                    // as wide as the panel is tall.
                    Binding bnd = new Binding("ActualHeight")
                    {
                        Source = ScrollPanelPreviewLegacy
                    };
                    prev.SetBinding(WFOVisualControl.WidthProperty, bnd);

                    if (RangeType == MO.RangeType.Runs)
                    {
                        prev.IsViewTotalRuns = true;
                        prev.OOS = ExtValue;
                        prev.Runs = fromValue;
                    }
                    else
                    {
                        prev.IsViewTotalOOS = true;
                        prev.Runs = ExtValue;
                        prev.OOS = fromValue;
                    }
                    panelPreviewLegacy.Children.Add(prev);

                    //Перемещение к следующей точке превью.
                    if (fromValue == ToValue)
                    {
                        fromValue++;
                    }
                    else
                    {
                        fromValue = fromValue + stepPage > ToValue ? ToValue : fromValue + stepPage;
                    }
                } while (fromValue <= ToValue);
            }
            lock (_previewSync)
            {
                _previewJob = false;
            }
            
        }

        /// <summary>
        /// Прокручивание ScrollView
        /// </summary>
        /// <param name="e"></param>
        private void wfa_onMouseWheel(MouseWheelEventArgs e)
        {
            // The handler ignores the sender, so null is passed.
            panelPreview_MouseWheel(null, e);
        }
        #endregion

        #region Control events
        /// <summary>
        /// Обработчик нажатия кнопки для удаления контрола
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only clears IsRange: that property has no change callback, so the tiles are not
            // rebuilt here, and StepCount drops to 1.
            IsRange = false;
        }
        /// <summary>
        /// Unlike the resize handler, this queues a rebuild in either preview mode.
        /// </summary>
        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            lock (_previewSync)
            {
                countPreview++;
            }

            InitPreviewHelper();
        }

        /// <summary>
        /// Runs the indexer below for start, end and step and reports an error if any of them
        /// returns a non-blank message; ExtValue is not checked.
        /// </summary>
        private bool GetHasErrors()
        {
            var props =
                new[] {               
                    Notify.GetPropertyName(() => FromValue),
                    Notify.GetPropertyName(() => ToValue),
                    Notify.GetPropertyName(() => StepValue),
                };

            return props.Any(s => !string.IsNullOrWhiteSpace(this[s]));
        }

        #region IDataErrorInfo
        /// <summary>
        /// Object-level errors are not used; all messages are per property.
        /// </summary>
        public string Error { get { return ""; } }

        /// <summary>
        /// An empty result means the property is valid. FromValue &gt; ToValue is reported on both
        /// ends, and the step is flagged when StepCount exceeds a nonzero MaxStepCount.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var result = string.Empty;

                //Проверки на правильность установленных значений
                if (columnName == Notify.GetPropertyName(() => FromValue))
                {
                    if (FromValue > ToValue)
                    {
                        result = ORWizard.Properties.Resources.ErrorStartValue; //"Неверно указано начальное значение!";
                    }
                }
                else if (columnName == Notify.GetPropertyName(() => ToValue))
                {
                    if (ToValue < FromValue)
                    {
                        result = ORWizard.Properties.Resources.ErrorEndValue; //"Неверно указано конечное значение!";
                    }
                }
                else if (columnName == Notify.GetPropertyName(() => StepValue))
                {
                    if (MaxStepCount > 0 && StepCount > MaxStepCount)
                    {
                        // Builds a suggested step for the message. For From 0, To 100 and
                        // MaxStepCount 10, 99/10 = 9.9 is not a whole number, so it is recomputed
                        // as 99/9 = 11, whose ceiling is 11.
                        double stepcalc = (double)(ToValue - FromValue - 1)/MaxStepCount;
                        // True when stepcalc is not a whole number; the divisor is reduced only
                        // when it stays at least 1.
                        if (stepcalc - Math.Ceiling(stepcalc) < 0 && MaxStepCount > 1)
                        {
                            stepcalc = (double)(ToValue - FromValue - 1) / (MaxStepCount - 1);
                        }
                        // A value whose ceiling is 0 (between −1 and 0) is kept unrounded.
                        if (Math.Ceiling(stepcalc) != 0)
                        {
                            stepcalc = Math.Ceiling(stepcalc);
                        }
                        
                        // The suggested step is inserted into the localized resource text.
                        result = String.Format(ORWizard.Properties.Resources.ErrorStepValue, stepcalc); //"Слишком маленький шаг!";
                    }
                }

                return result;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
