/*
 * Draws a diagram on the CanvasWfo canvas: a stack of rows, each made of two adjacent filled
 * rectangles whose widths split one row length in the ratio (100 - OOS) : OOS, with every later
 * row shifted right (or, when anchored, lengthened) by one grid step. Every registered dependency
 * property change callback, as well as the Loaded and SizeChanged handlers, calls OnRenderWFO,
 * which clears the canvas and rebuilds all shapes from the current property values and actual
 * size. OnRenderWFO first sizes the rows in a loop. It then adds optional braces with the run
 * count and the 100% / OOS% labels, and finally vertical grid lines labelled with dates or bar
 * numbers. GetFigureElement and MeasureTextSize supply the brace shapes and text sizes, and mouse
 * wheel events are forwarded to onMouseWheel subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace ORWizard.ViewElements.WFO
{
    /// <summary>
    /// Логика взаимодействия для WFOVisualControl.xaml
    /// </summary>
    public partial class WFOVisualControl : UserControl
    {
        /// <summary>
        /// Всего циклов
        /// </summary>
        public static readonly DependencyProperty RunsProperty =
            DependencyProperty.Register(
                "Runs",
                typeof(int),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(5, RunsPropertyChanged));

        /// <summary>
        /// Максимум отображаемых циклов
        /// </summary>
        public static readonly DependencyProperty MaxViewRunsProperty =
            DependencyProperty.Register(
                "MaxViewRuns",
                typeof(int),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(35, RunsPropertyChanged));

        /// <summary>
        /// Использовать ограничения
        /// </summary>
        public static readonly DependencyProperty IsBreakLogicProperty =
            DependencyProperty.Register(
                "IsBreakLogic",
                typeof(bool),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(true, RunsPropertyChanged));

        /// <summary>
        /// OOS
        /// </summary>
        public static readonly DependencyProperty OOSProperty =
            DependencyProperty.Register(
                "OOS",
                typeof(int),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(20, OOSPropertyChanged));

        /// <summary>
        /// Дата начала периода
        /// </summary>
        public static readonly DependencyProperty InDateTimeProperty =
            DependencyProperty.Register(
                "InDateTime",
                typeof(DateTime),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(DateTime.MinValue, InDateTimePropertyChanged));

        /// <summary>
        /// Дата конца периода
        /// </summary>
        public static readonly DependencyProperty OutDateTimeProperty =
            DependencyProperty.Register(
                "OutDateTime",
                typeof(DateTime),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(DateTime.MinValue, OutDateTimePropertyChanged));

        /// <summary>
        /// Привязка к началу
        /// </summary>
        public static readonly DependencyProperty IsAnchoredProperty =
            DependencyProperty.Register(
                "IsAnchored",
                typeof(bool),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(false, IsAnchoredPropertyChanged));

        /// <summary>
        /// Отображать счётчик циклов
        /// </summary>
        public static readonly DependencyProperty IsViewTotalRunsProperty =
            DependencyProperty.Register(
                "IsViewTotalRuns",
                typeof(bool),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(false, IsViewTotalRunsPropertyChanged));

        /// <summary>
        /// Отображать счётчик OOS
        /// </summary>
        public static readonly DependencyProperty IsViewTotalOOSProperty =
            DependencyProperty.Register(
                "IsViewTotalOOS",
                typeof(bool),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(false, IsViewTotalOOSPropertyChanged));

        /// <summary>
        /// Отображать даты
        /// </summary>
        public static readonly DependencyProperty IsViewDatesProperty =
            DependencyProperty.Register(
                "IsViewDates",
                typeof(bool),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(true, IsViewDatesPropertyChanged));
                
        /// <summary>
        /// Отобразать линии
        /// </summary>
        public static readonly DependencyProperty IsViewLinesProperty =
            DependencyProperty.Register(
                "IsViewLines",
                typeof(bool),
                typeof(WFOVisualControl),
                new UIPropertyMetadata(true, IsViewLinesPropertyChanged));

        /// <summary>
        /// Высота блоков порцессинга
        /// </summary>
        public static readonly DependencyProperty HeightBlockProcProperty =
            DependencyProperty.Register(
                "HeightBlockProc",
                typeof(int),
                typeof(WFOVisualControl),
                new UIPropertyMetadata((int)99, HeightBlockProcPropertyChanged ));

        /// <summary>
        /// Количество баров
        /// </summary>
        public static readonly DependencyProperty CountBarsProperty =
            DependencyProperty.Register(
                "CountBars",
                typeof(int),
                typeof(WFOVisualControl),
                new UIPropertyMetadata((int)0, HeightBlockProcPropertyChanged));

        /// <summary>
        /// Отображать номер бара
        /// </summary>
        public static readonly DependencyProperty IsViewBarsProperty =
            DependencyProperty.Register(
                "IsViewBars",
                typeof(bool),
                typeof(WFOVisualControl),
                new UIPropertyMetadata((bool)false, IsViewBarsPropertyChanged));

        /// <summary>
        /// Всего циклов  
        /// </summary>
        public int Runs
        {
            // Reads and writes go through the dependency property store, so setting Runs from code
            // or a binding fires RunsPropertyChanged and redraws; Runs of zero or less makes
            // OnRenderWFO return before drawing anything.
            get { return (int)GetValue(RunsProperty); }
            set { SetValue(RunsProperty, value); }
        }

        /// <summary>
        /// Максимум отображаемых циклов
        /// </summary>
        public int MaxViewRuns
        {
            // MaxViewRuns caps the drawn rows only when IsBreakLogic is false and Runs exceeds it,
            // and in that case the run counter brace is also shown. It shares RunsPropertyChanged,
            // so a change redraws.
            get { return (int)GetValue(MaxViewRunsProperty); }
            set { SetValue(MaxViewRunsProperty, value); }
        }

        /// <summary>
        /// Использовать ограничения
        /// </summary>
        public bool IsBreakLogic
        {
            // When true, OnRenderWFO ignores MaxViewRuns and instead starts from one row, adding
            // rows while they still fit (both rectangles at least 1 wide and rows taller than 5);
            // when false, Runs rows are drawn, limited by MaxViewRuns.
            get { return (bool)GetValue(IsBreakLogicProperty); }
            set { SetValue(IsBreakLogicProperty, value); }
        }

        /// <summary>
        /// Same shape as every change callback here: the sender is cast with as, so a sender of
        /// another type is ignored, and the whole canvas is rebuilt rather than patched.
        /// </summary>
        private static void RunsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// OOS
        /// </summary>
        public int OOS
        {
            // OOS is a percentage; OnRenderWFO returns without clearing or drawing unless it lies
            // strictly between 0 and 100, so the previous picture stays on screen.
            get { return (int)GetValue(OOSProperty); }
            set { SetValue(OOSProperty, value); }
        }

        private static void OOSPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Дата начала периода
        /// </summary>
        public DateTime InDateTime
        {
            // Only used for date labels: grid tick i shows InDateTime plus i / delimIOS of the
            // span to OutDateTime. Both default to DateTime.MinValue, giving a zero span.
            get { return (DateTime)GetValue(InDateTimeProperty); }
            set { SetValue(InDateTimeProperty, value); }
        }

        private static void InDateTimePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Дата конца периода
        /// </summary>
        public DateTime OutDateTime
        {
            // The last grid tick is labelled with OutDateTime itself rather than with InDateTime
            // plus the accumulated step.
            get { return (DateTime)GetValue(OutDateTimeProperty); }
            set { SetValue(OutDateTimeProperty, value); }
        }

        private static void OutDateTimePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Привязка к началу
        /// </summary>
        public bool IsAnchored
        {
            // When true, every row's first rectangle starts at the same x and grows by one grid
            // step per row; when false, rows keep their widths and each starts one grid step to
            // the right of the previous one.
            get { return (bool)GetValue(IsAnchoredProperty); }
            set { SetValue(IsAnchoredProperty, value); }
        }

        private static void IsAnchoredPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Отображать счётчик циклов
        /// </summary>
        public bool IsViewTotalRuns
        {
            // Reserves a left column (counter text width plus 20) for the vertical brace and the
            // Runs number; the same column also appears without this flag when rows were cut off.
            get { return (bool)GetValue(IsViewTotalRunsProperty); }
            set { SetValue(IsViewTotalRunsProperty, value); }
        }

        private static void IsViewTotalRunsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Отображать счётчик OOS
        /// </summary>
        public bool IsViewTotalOOS
        {
            // Reserves a 30-unit band above and below the rows for the 100% brace over the first
            // row and the OOS% brace under the last one.
            get { return (bool)GetValue(IsViewTotalOOSProperty); }
            set { SetValue(IsViewTotalOOSProperty, value); }
        }

        private static void IsViewTotalOOSPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Отображать даты
        /// </summary>
        public bool IsViewDates
        {
            // Date labels take precedence over bar labels when both IsViewDates and IsViewBars are
            // true.
            get { return (bool)GetValue(IsViewDatesProperty); }
            set { SetValue(IsViewDatesProperty, value); }
        }

        private static void IsViewDatesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Отобразать линии
        /// </summary>
        public bool IsViewLines
        {
            // Only controls whether grid lines are added; label positions are still computed from
            // the same line coordinates when the lines are hidden.
            get { return (bool)GetValue(IsViewLinesProperty); }
            set { SetValue(IsViewLinesProperty, value); }
        }

        private static void IsViewLinesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Высота блоков порцессинга
        /// </summary>
        public int HeightBlockProc
        {
            // Percentage of each row slot filled by the rectangles, with the rest becoming the gap
            // between rows. Values outside 1..99 are not applied.
            get { return (int)GetValue(HeightBlockProcProperty); }
            set { SetValue(HeightBlockProcProperty, value); }
        }

        private static void HeightBlockProcPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Количество баров
        /// </summary>
        public int CountBars
        {
            // Total used for bar-number labels: tick i shows i times (CountBars / delimIOS) in
            // integer division, at least 1, and the last tick shows CountBars itself. Its
            // registered callback redraws on change.
            get { return (int)GetValue(CountBarsProperty); }
            set { SetValue(CountBarsProperty, value); }
        }

        private static void CountBarsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }

        /// <summary>
        /// Отображать номер бара
        /// </summary>
        public bool IsViewBars
        {
            // Bar numbers are shown only when IsViewDates is false, since dates are checked first.
            get { return (bool)GetValue(IsViewBarsProperty); }
            set { SetValue(IsViewBarsProperty, value); }
        }

        private static void IsViewBarsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

            WFOVisualControl c = obj as WFOVisualControl;
            if (c != null)
            {
                c.OnRenderWFO();
            }

        }
        /// <summary>
        /// Хелпер отрисовки
        /// </summary>
        VisualLibrary.DawHelper dpiHelper = new VisualLibrary.DawHelper();

        /// <summary>
        /// Отступ
        /// </summary>
        int indent = 10;

        /// <summary>
        /// Отступ слева
        /// </summary>
        int leftIdent = 2;

        /// <summary>
        /// Кисть сетки
        /// </summary>
        Brush bGrid = new SolidColorBrush(Colors.Blue);

        /// <summary>
        /// Кисть IS
        /// </summary>
        Brush bIS = new SolidColorBrush(Colors.Green);

        /// <summary>
        /// Кисть OOS
        /// </summary>
        Brush bOOS = new SolidColorBrush(Colors.LightBlue);

        /// <summary>
        /// Конструктор
        /// </summary>
        public WFOVisualControl()
        {
            // Both Loaded and SizeChanged trigger a redraw because drawing depends on CanvasWfo's
            // ActualWidth and ActualHeight, which are zero before layout; a canvas 20 units or
            // smaller in either direction is only cleared.
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WFOVisualControl_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(WFOVisualControl_SizeChanged);
        }

        private void WFOVisualControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnRenderWFO();
        }

        private void WFOVisualControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnRenderWFO();
        }

        /// <summary>
        /// Отрисовка
        /// </summary>
        private void OnRenderWFO()
        {
            // Any exception during sizing or drawing is swallowed, leaving the canvas with
            // whatever children were added before it.
            try
            {
                // Guards the divisions below: with OOS of 0 or 100, either 100 / OOS or 100 / (100
                // - OOS) would be an integer division by zero.
                if (Runs <= 0 || OOS <= 0 || OOS >= 100)
                {
                    return;
                }

                // Marks that rows are cut off and the counter brace must show the full Runs. It is
                // set here only in non-break mode when Runs exceeds MaxViewRuns, and later by the
                // sizing loop in break mode.
                bool isMrkBreakIfMoreThanMax = !IsBreakLogic && Runs > MaxViewRuns;
                // Starting row count: MaxViewRuns when cut off, 1 in break mode (the loop grows
                // it), otherwise Runs. E.g. Runs 50, MaxViewRuns 35 and IsBreakLogic false give
                // 35.
                int countRunsReal = isMrkBreakIfMoreThanMax ? MaxViewRuns : (IsBreakLogic ? 1 : Runs);

                // Cleared after the guard but before the size check, so an undersized canvas ends
                // up empty.
                CanvasWfo.Children.Clear();

                double wCanvas = CanvasWfo.ActualWidth - indent * 2;
                double hCanvas = CanvasWfo.ActualHeight - indent * 2;

                // Created up front so its measured width can reserve the left counter column
                // during sizing; it is added to the canvas only if the counter is shown.
                TextBlock textBlockCountRuns = new TextBlock()
                {
                    Text = String.Format("{0}", Runs),
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontSize = 12
                };
                Size textSizeCountRuns = MeasureTextSize(textBlockCountRuns.Text, textBlockCountRuns.FontFamily, textBlockCountRuns.FontStyle, textBlockCountRuns.FontWeight, textBlockCountRuns.FontStretch, textBlockCountRuns.FontSize);

                if (wCanvas > 0 && hCanvas > 0)
                {

                    double counterRunsDrawWidth = 0;
                    double counterOOSDrawHeight = 0;

                    double wCanvasDraw = 0;
                    double hCanvasDraw = 0;

                    TimeSpan totalTime = OutDateTime - InDateTime;

                    int delimIOS = 0;
                    double wInMaxAll = 0;
                    double wIS = 0;
                    double wOOS = 0;
                    double hRunAll = 0;
                    double hRunBlock = 0;
                    double hRunIndent = 0;
                    // Sizing loop that recomputes every dimension for the current countRunsReal.
                    // Outside break mode it runs once. In break mode it adds a row per pass while
                    // rows still fit; on the first misfit it removes one row, turns on the counter
                    // column and makes one final pass.
                    while (true)
                    {

                        // Recomputed on each pass because isMrkBreakIfMoreThanMax can switch on
                        // inside the loop, which then takes width for the counter column.
                        counterRunsDrawWidth = IsViewTotalRuns || isMrkBreakIfMoreThanMax ? textSizeCountRuns.Width + 20 : 0;
                        counterOOSDrawHeight = IsViewTotalOOS ? 30 : 0;

                        wCanvasDraw = wCanvas - counterRunsDrawWidth;
                        hCanvasDraw = hCanvas - counterOOSDrawHeight * 2;

                        // Number of grid steps for one row, from integer division, where the
                        // smaller of the two parts sets the step. E.g. OOS 20 gives 100 / 20 = 5,
                        // OOS 70 gives 100 / 30 = 3, and OOS 30 also gives 3.
                        delimIOS = OOS <= 50 ? 100 / OOS : 100 / (100 - OOS);
                        // Each extra row needs one more step of horizontal shift: 5 rows with OOS
                        // 20 give 5 + 4 = 9 steps.
                        delimIOS = delimIOS + (countRunsReal - 1);//Зазор между старым канвасом и анкором
                        // Row length is the drawing width minus the shift of the last row. E.g.
                        // wCanvasDraw 900 with 9 steps gives a step of 100 and wInMaxAll = 900 -
                        // 100 * 4 = 500, so the last row ends exactly at the right edge.
                        wInMaxAll = wCanvasDraw - wCanvasDraw / delimIOS * (countRunsReal - 1);
                        // Splits the row length: with 500 and OOS 20, wIS = 400 and wOOS = 100, so
                        // the second rectangle is one grid step wide whenever OOS divides 100
                        // evenly.
                        wIS = wInMaxAll / 100 * (100 - OOS);
                        wOOS = wInMaxAll / 100 * OOS;

                        // Height slot per row after a further indent at the top and bottom; it is
                        // clamped to zero below when the area is too small.
                        hRunAll = (hCanvasDraw - indent * 2) / countRunsReal;

                        if (hRunAll < 0)
                        {
                            hRunAll = 0;
                        }

                        // Carves the gap between rows out of the slot: a slot of 40 with
                        // HeightBlockProc 90 gives a gap of 4 and a rectangle height of 36. A gap
                        // under 1 is raised to 1 and taken from the rectangle height.
                        if (hRunAll > 0 && HeightBlockProc > 0 && HeightBlockProc < 100)
                        {
                            hRunBlock = hRunAll - hRunAll / 100 * HeightBlockProc;
                            hRunAll -= hRunBlock;

                            if (hRunBlock < 1)
                            {
                                hRunBlock = 1;
                                hRunAll = hRunAll - 1;
                            }
                        }

                        // Moves the fraction of the rectangle height into the gap and floors both,
                        // so rectangles land on whole units: 32.4 and 1 become 32 and floor(1.4) =
                        // 1.
                        hRunBlock = hRunBlock + (hRunAll - Math.Floor(hRunAll));//Округление вверх
                        hRunAll = hRunAll - (hRunAll - Math.Floor(hRunAll));//Округление вниз
                        hRunBlock = Math.Floor(hRunBlock);//Дробная
                        // Half of the vertical space left over after all whole-unit slots, used to
                        // centre the stack of rows.
                        hRunIndent = (hCanvasDraw - ((hRunAll + hRunBlock) * countRunsReal + indent * 2)) / 2;

                        //Решение проблемы с минимальными блоками
                        if (!IsBreakLogic || countRunsReal >= Runs) { break; }
                        // Growth test for break mode: another row is tried while both rectangles
                        // are at least 1 wide and rows are taller than 5. Once all Runs fit, the
                        // check above ends the loop.
                        if (!isMrkBreakIfMoreThanMax && (wIS >= 1 && wOOS >= 1) && hRunAll > 5)
                        {
                            countRunsReal++;
                        }
                        else
                        {
                            // First misfit: the count steps back to the last one that fit and
                            // truncation is marked. This reserves the counter column and forces
                            // exactly one more pass, after which the set flag sends control to the
                            // break.
                            if (isMrkBreakIfMoreThanMax)
                            {
                                break;
                            }
                            else
                            {
                                isMrkBreakIfMoreThanMax = true;
                                countRunsReal--;
                            }
                        }

                    }//EOW

                    #region Отрисовка элементов

                    // Negative sentinels mark the first row, whose top and left are set
                    // differently from later rows.
                    double hTopCounterBlock = -1;
                    double wLeftIndent = -1;

                    //Всего циклов
                    if (IsViewTotalRuns || isMrkBreakIfMoreThanMax)
                    {
                        // Draws a brace rotated -90 degrees spanning the row area height just left
                        // of the rows, with the Runs number vertically centred beside it. It is
                        // always shown when rows were cut off, so the true total stays visible.
                        int widthFigureCountRuns = 10;
                        Path figureCountRuns1 = GetFigureElement(widthFigureCountRuns, Math.Floor(hCanvasDraw - indent * 2), 1 * dpiHelper.PixelSize, -90);
                        Canvas.SetLeft(figureCountRuns1, counterRunsDrawWidth - widthFigureCountRuns + 2);
                        Canvas.SetTop(figureCountRuns1, indent + counterOOSDrawHeight);
                        CanvasWfo.Children.Add(figureCountRuns1);
                        double y = counterOOSDrawHeight + hCanvasDraw / 2 - textSizeCountRuns.Height / 2;

                        Canvas.SetLeft(textBlockCountRuns, 0);
                        Canvas.SetTop(textBlockCountRuns, y);

                        CanvasWfo.Children.Add(textBlockCountRuns);
                    }

                    //Рисуем старый канвас ниже
                    double widthFigureVisualRunOld = wIS;
                    // One pass per row. Row tops come out as indent + hRunIndent + hRunBlock / 2 +
                    // i * (hRunAll + hRunBlock), so each rectangle has half a gap above and below
                    // it.
                    for (int i = 0; i < countRunsReal; i++)
                    {

                        if (hTopCounterBlock < 0)
                        {
                            hTopCounterBlock = indent + hRunIndent;
                        }
                        else
                        {
                            hTopCounterBlock = hTopCounterBlock + hRunAll + hRunBlock / 2;
                        }

                        hTopCounterBlock += hRunBlock / 2;


                        // The horizontal offset grows by one grid step per row: with a step of 100
                        // and no anchoring, rows start at 12, 112, 212 and so on, plus the counter
                        // column width.
                        if (wLeftIndent < 0)
                        {
                            wLeftIndent = IsAnchored ? 0 : indent + leftIdent;
                        }
                        else
                        {
                            wLeftIndent = wLeftIndent + (wCanvasDraw / delimIOS);
                        }

                        // When anchored, the offset starts at 0 and lengthens the first rectangle
                        // instead of moving it: row i gets the original wIS plus i steps. wIS is
                        // overwritten here and used in that form for the rest of the iteration.
                        if (IsAnchored)
                        {
                            wIS = widthFigureVisualRunOld + wLeftIndent;
                        }

                        //Рисуем IsRect view 
                        Rectangle visualRunIS = new Rectangle()
                        {
                            Stroke = bIS,
                            StrokeThickness = 1 * dpiHelper.PixelSize,
                            Width = wIS,
                            Height = hRunAll,
                            Fill = bIS,
                            SnapsToDevicePixels = true
                        };

                        // Anchored rows all start at indent + leftIdent, other rows at the running
                        // offset; the counter column width shifts everything right.
                        double locationIS = IsAnchored ? indent + leftIdent : wLeftIndent;
                        locationIS = locationIS + counterRunsDrawWidth;


                        Canvas.SetLeft(visualRunIS, locationIS);
                        Canvas.SetTop(visualRunIS, hTopCounterBlock + counterOOSDrawHeight);
                        CanvasWfo.Children.Add(visualRunIS);


                        //Рисуем OOS view 
                        Rectangle visualRunOOS = new Rectangle()
                        {
                            Stroke = bOOS,
                            StrokeThickness = 1 * dpiHelper.PixelSize,
                            Width = wOOS,
                            Height = hRunAll,
                            Fill = bOOS,
                            SnapsToDevicePixels = true
                        };

                        // The second rectangle starts where the first one ends.
                        Canvas.SetLeft(visualRunOOS, (IsAnchored ? wIS + indent + leftIdent : wLeftIndent + wIS) + counterRunsDrawWidth);
                        Canvas.SetTop(visualRunOOS, hTopCounterBlock + counterOOSDrawHeight);
                        CanvasWfo.Children.Add(visualRunOOS);

                        // Over the first row only: a brace spanning both rectangles, with a 100%
                        // label centred above it inside the reserved top band.
                        if (IsViewTotalOOS && i == 0)
                        {
                            // The brace height is a quarter of the 30-unit band (7.5); the label
                            // font size is the rest of the band divided by 1.6, about 14.1.
                            double heightFigureOOSOld = counterOOSDrawHeight / 100 * 25;
                            Path figureOOSOld = GetFigureElement(heightFigureOOSOld, wIS + wOOS, 1 * dpiHelper.PixelSize, 0);
                            Canvas.SetLeft(figureOOSOld, (IsAnchored ? indent + leftIdent : wLeftIndent) + counterRunsDrawWidth);
                            Canvas.SetTop(figureOOSOld, counterOOSDrawHeight - heightFigureOOSOld + 2);
                            CanvasWfo.Children.Add(figureOOSOld);

                            Label lblcounterOOSDrawHeightOld = new Label()
                            {
                                Content = "100%",
                                Foreground = new SolidColorBrush(Colors.Black),
                                FontSize = (counterOOSDrawHeight - heightFigureOOSOld) / 1.6
                            };
                            // Measured with unlimited space so that DesiredSize gives the natural
                            // width needed to centre the label.
                            lblcounterOOSDrawHeightOld.Measure(new Size(Double.MaxValue, Double.MaxValue));
                            double locationOOSHeaderOld = (IsAnchored ? indent + leftIdent : wLeftIndent) + counterRunsDrawWidth - lblcounterOOSDrawHeightOld.DesiredSize.Width / 2 + (wIS + wOOS) / 2;
                            Canvas.SetLeft(lblcounterOOSDrawHeightOld, locationOOSHeaderOld);
                            Canvas.SetTop(lblcounterOOSDrawHeightOld, 0);
                            CanvasWfo.Children.Add(lblcounterOOSDrawHeightOld);
                        }

                        // Under the last row only: a brace rotated 180 degrees spanning just the
                        // second rectangle, with the OOS percentage below it. For anchored rows
                        // wIS already holds the last row's grown width, so the brace sits under
                        // that row's second rectangle.
                        if (IsViewTotalOOS && i == countRunsReal - 1)
                        {
                            double heightFigureOOSNew = counterOOSDrawHeight / 100 * 25;
                            Path figureOOSNew = GetFigureElement(heightFigureOOSNew, wOOS, 1 * dpiHelper.PixelSize, 180);
                            Canvas.SetLeft(figureOOSNew, IsAnchored ? wIS + counterRunsDrawWidth + indent + leftIdent : wIS + counterRunsDrawWidth + wLeftIndent);
                            Canvas.SetTop(figureOOSNew, hCanvasDraw + counterOOSDrawHeight - 2);
                            CanvasWfo.Children.Add(figureOOSNew);

                            Label lblcounterOOSDrawHeightNew = new Label()
                            {
                                Content = String.Format("{0}%", OOS),
                                Foreground = new SolidColorBrush(Colors.Black),
                                FontSize = (counterOOSDrawHeight - heightFigureOOSNew) / 1.6
                            };
                            lblcounterOOSDrawHeightNew.Measure(new Size(Double.MaxValue, Double.MaxValue));
                            double locationOOSHeaderNew = (IsAnchored ? wIS + counterRunsDrawWidth + indent + leftIdent : wIS + counterRunsDrawWidth + wLeftIndent) - lblcounterOOSDrawHeightNew.DesiredSize.Width / 2 + wOOS / 2;
                            Canvas.SetLeft(lblcounterOOSDrawHeightNew, locationOOSHeaderNew);
                            Canvas.SetTop(lblcounterOOSDrawHeightNew, hCanvasDraw + counterOOSDrawHeight + heightFigureOOSNew - 2);
                            CanvasWfo.Children.Add(lblcounterOOSDrawHeightNew);
                        }
                    }

                    //Сетка и бары
                    double distance = -999;
                    // distance holds the x from which the next label may start. Starting it at
                    // -999 lets the first label always be placed, and lblTmpValCounterBlock keeps
                    // the most recently placed label.
                    TextBlock lblTmpValCounterBlock = null;
                    // Draws delimIOS + 1 lines, one at each step boundary from the left edge
                    // (indent plus counter column) to the right edge of the drawing width, with x
                    // values floored to whole units.
                    for (int i = 0; i <= delimIOS; i++)
                    {
                        Line visualGrid = new Line()
                        {
                            SnapsToDevicePixels = true
                        };

                        visualGrid.Stroke = bGrid;
                        visualGrid.StrokeThickness = 1 * dpiHelper.PixelSize;
                        visualGrid.X1 = Math.Floor(i * (wCanvasDraw / delimIOS) + indent + counterRunsDrawWidth);
                        visualGrid.X2 = visualGrid.X1;
                        visualGrid.Y1 = Math.Floor(indent + counterOOSDrawHeight);
                        visualGrid.Y2 = Math.Floor(hCanvasDraw - indent + counterOOSDrawHeight);

                        if (IsViewLines)
                        {
                            CanvasWfo.Children.Add(visualGrid);
                        }

                        // Label text is chosen for each tick even when lines are hidden.
                        if (IsViewDates || IsViewBars)
                        {
                            string valViewCounterBlock = "";
                            if (IsViewDates)
                            {
                                if (i != delimIOS)
                                {
                                    // Dates are spaced evenly over the period by seconds.
                                    double d = i * (totalTime.TotalSeconds / delimIOS);
                                    DateTime dt = InDateTime;
                                    valViewCounterBlock = dt.AddSeconds(d).ToShortDateString();
                                }
                                else
                                {
                                    valViewCounterBlock = OutDateTime.ToShortDateString();
                                }
                            }
                            else
                            {
                                if (i != delimIOS)
                                {
                                    // Uses integer division per step: CountBars 1000 over 9 steps
                                    // gives 111, so the ticks read 1 (raised from 0), 111, 222 and
                                    // so on, and the last tick reads 1000.
                                    int val = i * (CountBars / delimIOS);

                                    if (val < 1)
                                    {
                                        val = 1;
                                    }
                                    valViewCounterBlock = val.ToString();
                                }
                                else
                                {
                                    valViewCounterBlock = CountBars.ToString();
                                }
                            }

                            // Skips a label that would overlap the previous one: a label is placed
                            // 20 units left of its line only if that x is at or past where the
                            // previous label and its spacing end.
                            if (distance <= visualGrid.X1 - indent * 2)
                            {
                                lblTmpValCounterBlock = new TextBlock()
                                {
                                    Text = valViewCounterBlock,
                                    Foreground = new SolidColorBrush(Colors.Black),
                                    FontSize = 9
                                };

                                distance = visualGrid.X1 - indent * 2;
                                Canvas.SetLeft(lblTmpValCounterBlock, Math.Floor(distance));
                                Canvas.SetTop(lblTmpValCounterBlock, Math.Floor(hCanvasDraw + counterOOSDrawHeight * 2));
                                CanvasWfo.Children.Add(lblTmpValCounterBlock);
                                // Advances past this label's measured width plus 5 units of
                                // spacing, floored.
                                distance += Math.Floor(MeasureTextSize(lblTmpValCounterBlock.Text, lblTmpValCounterBlock.FontFamily, lblTmpValCounterBlock.FontStyle, lblTmpValCounterBlock.FontWeight, lblTmpValCounterBlock.FontStretch, lblTmpValCounterBlock.FontSize).Width + 5);
                            }

                            // At the last tick the most recently placed label is rewritten with
                            // the end value, so the period end (or CountBars) is shown even when
                            // its own label was skipped for lack of space.
                            if (i == delimIOS && lblTmpValCounterBlock != null)
                            {
                                lblTmpValCounterBlock.Text = valViewCounterBlock;
                            }
                        }
                    }
                    #endregion
                }//EOC
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Фигурная скобка
        /// </summary>
        private Path GetFigureElement(double height, double width, double strokeThickness, double angle)
        {
            // Path markup needs a dot as the decimal separator, so numbers are formatted with this
            // format info rather than the current culture, where a comma would break
            // Geometry.Parse.
            System.Globalization.NumberFormatInfo nf = new System.Globalization.NumberFormatInfo();
            nf.NumberDecimalSeparator = ".";

            // Brace outline from (0, height) to (width, height) with its point at (width / 2, 0).
            // A curve leads into a horizontal run at height / 1.9, which goes up to the point and
            // back down across a notch 5 units either side of centre (20% of the half width when
            // that is 5 or less). A closing curve returns down at width. E.g. width 400 puts the
            // notch at 195 and 205. LayoutTransform applies the rotation so layout uses the
            // rotated bounds.
            return new Path()
            {
                Data = Geometry.Parse(String.Format("M 0,{0} C 0,{0} 0,{1} {2},{1} L {2},{1} {3},{1} L {3},{1} {4},0 {5},{1} L {5},{1} {6},{1} C {6},{1} {7},{1} {7},{0} H{7}",
                height.ToString(nf),
                (height / 1.9).ToString(nf),
                (width / 52).ToString(nf),
                (width / 2 > 5 ? width / 2 - 5 : width / 2 - width / 2 / 100 * 20).ToString(nf),
                (width / 2).ToString(nf),
                (width / 2 > 5 ? width / 2 + 5 : width / 2 + width / 2 / 100 * 20).ToString(nf),
                (width / 52 * 51).ToString(nf),
                width.ToString(nf)
                )),
                LayoutTransform = new RotateTransform(angle),
                UseLayoutRounding = false,
                Stroke = Brushes.Black,
                StrokeThickness = strokeThickness,
                SnapsToDevicePixels = true
            };
        }

        /// <summary>
        /// Определеить линейный размер объекта
        /// </summary>
        public static Size MeasureTextSize(string text, FontFamily fontFamily,
                                            FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            // Measures with the current culture and left-to-right flow and returns the
            // unconstrained text width and height; used to reserve the counter column and to space
            // the grid labels.
            var ft = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
                fontSize,
                Brushes.Black);

            return new Size(ft.Width, ft.Height);
        }

        /// <summary>
        /// Внешний обработчик для элемента
        /// </summary>
        public event CanvasPreviewMouseWheel onMouseWheel;
        /// <summary>
        /// Делегат для внешнего события
        /// </summary>
        public delegate void CanvasPreviewMouseWheel(MouseWheelEventArgs e);
        /// <summary>
        /// Forwards the wheel event args to onMouseWheel subscribers and ignores the sender; with
        /// no subscribers nothing happens and the event is not marked handled.
        /// </summary>
        private void Control_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (onMouseWheel != null) onMouseWheel(e);
        }
    }
}
