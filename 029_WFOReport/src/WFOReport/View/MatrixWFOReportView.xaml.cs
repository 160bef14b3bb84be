/*
 * Hosts a matrix summary grid in which each cell selects one report from the view model, and shows
 * the selected report in an embedded report control with a zoom-in animation. Rows of the matrix
 * are the distinct PlainSizeOOS values and columns the distinct PlainCountRuns values, both sorted
 * ascending; DGSumary_SelectedCellsChanged turns a cell's row and column index back into that pair
 * to pick the report. Window size, position and state are read from the registry on the first
 * legacy size change and written back in OnClosing. A background wait in
 * MatrixWFOReportVM_PropertyChanged re-selects the remembered cell once the grid has caught up
 * with the view model's table. The remembered indexes selRow and selCol link that wait with the
 * selection handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BrineLia.SyraRia;
using BrineLia;
using VisualLibrary;
using VisualLibrary.Converters;
using WFOReport.ViewModel;
using IOP = OptimizeManager.interop;
using GR = System.Drawing;
using WF = System.Windows.Forms;
using SimplesNET.DevTools;
using System.Windows.Forms;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using SystemColors = System.Windows.SystemColors;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Brushes = System.Windows.Media.Brushes;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using DataGridCell = System.Windows.Controls.DataGridCell;

namespace WFOReport.View
{
    /// <summary>
    /// Interaction logic for MatrixWFOReportView.xaml
    /// </summary>
    public partial class MatrixWFOReportView : PerMonitorDPIWindow
    {
        /// <summary>
        /// Captured in init and used by background threads to post work back to the UI thread.
        /// </summary>
        protected SynchronizationContext syncContext { set; get; }
        /// <summary>
        /// False until the first legacy size change has placed the window; later size changes only
        /// keep the window inside its screen.
        /// </summary>
        private bool IsSizeInit = false;
        /// <summary>
        /// Set by the DPIChanged event so that the next legacy size change skips the bottom-edge
        /// clamp once.
        /// </summary>
        private bool IsDpiChanged = false;
        /// <summary>
        /// Plays the transition from a cell snapshot to the full report control; its four
        /// animations are set up once in init and retargeted on each selection.
        /// </summary>
        Storyboard storyboard = new Storyboard();
        DoubleAnimation WidthAnimation = new DoubleAnimation();
        DoubleAnimation HeightAnimation = new DoubleAnimation();
        ThicknessAnimation ThickAnimation = new ThicknessAnimation();
        /// <summary>
        /// Fades the snapshot image in from half to full opacity.
        /// </summary>
        DoubleAnimation ViewAnimation = new DoubleAnimation();
        DawHelper dh = new DawHelper();
        /// <summary>
        /// Makes DGSumary_LoadingRow trigger the cell re-selection only for the first row loaded.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// Display index of the last selected summary column; starts at 0, so the first
        /// re-selection picks the top-left cell.
        /// </summary>
        private int selCol;
        /// <summary>
        /// Row index of the last selected summary row, paired with selCol.
        /// </summary>
        private int selRow;

        public MatrixWFOReportView()
        {
            InitializeComponent();
            // The DataContext must already be set, here by the XAML, for init to subscribe to the
            // view model's PropertyChanged.
            this.init();
        }

        public MatrixWFOReportView(MatrixWFOReportVM model)
        {
            storyboard = new Storyboard();
            WidthAnimation = new DoubleAnimation();
            HeightAnimation = new DoubleAnimation();
            ThickAnimation = new ThicknessAnimation();
            ViewAnimation = new DoubleAnimation();
            dh = new DawHelper();

            InitializeComponent();
            // Set before init so that init finds the view model and subscribes to its
            // PropertyChanged.
            this.DataContext = model;
            this.init();

            // The table may already be filled before the subscription, so the handler is called
            // directly to start the initial cell selection.
            this.MatrixWFOReportVM_PropertyChanged(model, new PropertyChangedEventArgs(Notify.GetPropertyName<System.Data.DataTable>(() => model.ViewTableReports)));
        }



        public MatrixWFOReportView(IOP.IMOResults helper, string filePath) : this()
        {
            // Only a view model already assigned by the parameterless constructor is loaded; with
            // none, the report data is left untouched.
            MatrixWFOReportVM vm = this.DataContext as MatrixWFOReportVM;
            if (vm != null)
            {
                vm.InitFromIMOResults(helper, filePath);
            }
        }

        public MatrixWFOReportView(StreamReader sr) : this()
        {
            MatrixWFOReportVM vm = this.DataContext as MatrixWFOReportVM;
            if (vm != null)
            {
                vm.InitFromStreamTest(sr);
            }
        }

        private void init()
        {
            // Background threads later post through this context, so the window needs a
            // dispatcher-bound one even when created off a WPF thread.
            if (SynchronizationContext.Current == null)
            {
                // if we are not in a WPF Thread, set one as the SynchronizationContext
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }

            // The report control stays hidden until the first legacy size change has placed the
            // window.
            WFOReportControl.Visibility = Visibility.Hidden;

            this.syncContext = SynchronizationContext.Current;

            ButtonsHidder.CreateHidder(this);
            SizeChangedLegacy += MatrixWFOReportView_SizeChangedLegacy;
            // The flag is cleared either by the next legacy size change or by the first sizing
            // pass.
            DPIChanged += (e, a) =>
            {
                IsDpiChanged = true;
            };
            this.Loaded += WFOReportView_Loaded;

            MatrixWFOReportVM vm = this.DataContext as MatrixWFOReportVM;
            if (vm != null)
            {
                vm.PropertyChanged += MatrixWFOReportVM_PropertyChanged;
            }

            // Each animation targets a different property of imgAnimation, the element the
            // storyboard is begun on.
            Storyboard.SetTargetProperty(ViewAnimation, new PropertyPath(OpacityProperty));
            Storyboard.SetTargetProperty(ThickAnimation, new PropertyPath(MarginProperty));
            Storyboard.SetTargetProperty(WidthAnimation, new PropertyPath(WidthProperty));
            Storyboard.SetTargetProperty(HeightAnimation, new PropertyPath(HeightProperty));
            ViewAnimation.Duration = ThickAnimation.Duration = WidthAnimation.Duration = HeightAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            ViewAnimation.From = 0.5;
            ViewAnimation.To = 1.0;

            storyboard.Children.Add(ViewAnimation);
            storyboard.Children.Add(WidthAnimation);
            storyboard.Children.Add(HeightAnimation);
            storyboard.Children.Add(ThickAnimation);

            // When the transition ends, the snapshot image is removed and the live report control
            // is shown in its place.
            storyboard.Completed += (obj, args) =>
            {
                imgAnimation.Visibility = Visibility.Collapsed;
                WFOReportControl.Visibility = Visibility.Visible;
            };
        }

        private void MatrixWFOReportView_SizeChangedLegacy(object sender, EventArgs e)
        {
            // First call: compute a default size and a centred position, let saved registry values
            // override them, then apply them through SetWindowPos.
            if (!IsSizeInit)
            {
                IsSizeInit = true;
                IsDpiChanged = false;
                var workingArea = Screen.PrimaryScreen.WorkingArea;
                // Example: with ScaleFactorBy96DPI at 1.25 the default width is 800, capped to the
                // primary working area's width.
                double defaultMaxWidth = 1000 / ScaleFactorBy96DPI;
                if (defaultMaxWidth > workingArea.Width)
                {
                    defaultMaxWidth = workingArea.Width;
                }

                double w = defaultMaxWidth;
                // ReadRegistryDouble leaves w at the default when it reads no value.
                RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "MOWFOW_Width", ref w);

                double defaultMaxHeight = 800 / ScaleFactorBy96DPI;
                if (defaultMaxHeight > workingArea.Height)
                {
                    defaultMaxHeight = workingArea.Height;
                }

                double h = defaultMaxHeight;
                RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "MOWFOW_Height", ref h);

                // Centres the window vertically using the final height; for a working area at Y 0
                // and 1040 tall, with h of 800, the top is 520 - 400 = 120.
                double defTop = workingArea.Y + (workingArea.Height/2 - h/2);
                double t = defTop;
                RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "MOWFOW_Top", ref t);

                double defLeft = workingArea.X + (workingArea.Width / 2 - w / 2);
                double l = defLeft;
                RegHelpers.ReadRegistryDouble(Properties.Settings.Default.RegMain, "MOWFOW_Left", ref l);

                // A saved position whose top-left corner is on no current screen falls back to the
                // centred default, while the saved size is kept.
                if (!Screen.AllScreens.Any(s => s.WorkingArea.Contains((int)l, (int)t)))
                {
                    t = defTop;
                    l = defLeft;
                }



                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                SetWindowPos(hwnd, IntPtr.Zero, (int)l, (int)t, (int)w, (int)h, SetWindowPosFlags.ASYNCWINDOWPOS);

                String save_windowState = WindowState.Maximized.ToString();
                // Without a saved state the window opens maximized; a saved string is parsed back
                // into the WindowState enum.
                if (RegHelpers.ReadRegistryString(Properties.Settings.Default.RegMain, "MOWFOW_WindowState", ref save_windowState))
                {
                    WindowState = (WindowState)Enum.Parse(typeof(WindowState), save_windowState);
                }
                else
                {
                    WindowState = WindowState.Maximized;
                }

                WFOReportControl.Visibility = Visibility.Visible;

                // Called with null to queue the delayed move of focus into the content.
                OnGotKeyboardFocus(null);

                // Subscribed only here, on the first pass, so the hosted grid's keys are handled
                // once.
                WFOReportControl.WfoGrid.GridKeyDown += WfoGrid_KeyDown;
            }
            else
            { // Действия при открытом окне
                if (IsDpiChanged == false)
                {
                    // The screen is found by the window's top-left corner; if that corner is on no
                    // screen, nothing is adjusted.
                    Screen screen = Screen.AllScreens.SingleOrDefault(s => s.WorkingArea.Contains(WindowPosLegacy.Left, WindowPosLegacy.Top));
                    if (screen != null)
                    {
                        // If the bottom edge runs past the screen's working area, the window is
                        // moved up by the overflow while its size is kept.
                        if (WindowPosLegacy.Top + WindowPosLegacy.Height > screen.WorkingArea.Y + screen.WorkingArea.Height)
                        {
                            int newTopPos = screen.WorkingArea.Y + screen.WorkingArea.Height - WindowPosLegacy.Height;
                            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                            SetWindowPos(hwnd, IntPtr.Zero, WindowPosLegacy.Left, newTopPos, WindowPosLegacy.Width, WindowPosLegacy.Height, SetWindowPosFlags.ASYNCWINDOWPOS);
                        }
                    }
                }
                else
                {
                    // Skips this one clamp right after a DPI change and clears the flag for later
                    // size changes.
                    IsDpiChanged = false;
                }
            }
        }

        /// <summary>
        /// Handles keys from the WinForms grid hosted in the report control, which do not reach the
        /// WPF Window_KeyDown handler.
        /// </summary>
        private void WfoGrid_KeyDown(object sender, WF.KeyEventArgs e)
        {

            if (e.Handled)
            {
                return;
            }

            if (e.KeyCode == WF.Keys.Escape)
            {
                this.Close();
                e.Handled = true;
            }
            else if (e.KeyCode == WF.Keys.Tab)
            {
                // Tab is swallowed inside the grid and focus is moved to the next WPF element
                // instead.
                e.Handled = true;
                this.OnGotKeyboardFocus(null);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Acts when called with null, or when focus lands on the window itself rather than on
            // one of its children.
            if (e == null || e.NewFocus == null || e.NewFocus == this)
            {
                var sync = SynchronizationContext.Current;
                // Waits 200 ms on a background thread, then posts MoveFocus to the UI context so
                // that focus goes to the first focusable element after the window has finished its
                // current work.
                new Thread(() =>
                 {
                     Thread.Sleep(200);
                     sync.Post(__ =>
                     {

                         this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                     }, null);

                 }).Start();
            }
        }

        private void WFOReportView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the first sizing pass on load as well, in case no legacy size change came
            // before it.
            MatrixWFOReportView_SizeChangedLegacy(null, null);

            MatrixWFOReportVM vm = this.DataContext as MatrixWFOReportVM;

            if (vm != null && vm.Reports != null)
            {
                // Same distinct ascending OOS list as in DGSumary_SelectedCellsChanged, so label i
                // matches summary row i.
                var ooss = vm.Reports.Select(r => r.PlainSizeOOS).Distinct().OrderBy(r => r).ToArray();

                if (ooss.Any())
                {
                    extraRowDGSummary.Children.Clear();
                    extraRowDGSummary.RowDefinitions.Clear();

                    for (int i = 0; i < ooss.Length; i++)
                    {
                        var oos = ooss[i];
                        // Each label row is 40 units high, the row height that the scroll and size
                        // handlers also assume.
                        extraRowDGSummary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                        var b = new Border
                        {
                            SnapsToDevicePixels = true,
                            BorderBrush = Brushes.LightGray,
                            BorderThickness = (Thickness)new ThicknessSizeByDPIAwareConverter().Convert(new Thickness(0, 0, 0, 1), typeof(Thickness), null, null)
                        };

                        var tb = new TextBlock
                        {
                            Text = string.Format("{0} %", oos),
                            Padding = new Thickness(0),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };

                        b.Child = tb;

                        // Places the border in the row just added, so labels stack in ascending
                        // OOS order.
                        Grid.SetRow(b, extraRowDGSummary.RowDefinitions.Count-1);


                        extraRowDGSummary.Children.Add(b);
                    }
                }
            }
        }

        void MatrixWFOReportVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as MatrixWFOReportVM;
            if (vm != null)
            {
                // Reacts only to ViewTableReports changes that carry a table with at least one row
                // and one column.
                if (e.PropertyName == Notify.GetPropertyName<System.Data.DataTable>(() => vm.ViewTableReports) &&
                    vm.ViewTableReports != null && vm.ViewTableReports.Columns.Count > 0 && vm.ViewTableReports.Rows.Count > 0)
                {
                    // On a background thread, polls the UI every 100 ms until DGSumary shows as
                    // many items and columns as the table; after 3000 ms, or if a dispatcher call
                    // throws, it gives up without selecting.
                    ThreadStart fn = () =>
                    {

                        int expTime = 3000;
                        bool waitSuccess = true;
                        try
                        {
                            while (Dispatcher.Invoke(new Func<bool>(() => DGSumary.Items == null || DGSumary.Items.Count != vm.ViewTableReports.Rows.Count || DGSumary.Columns.Count != vm.ViewTableReports.Columns.Count)))
                            {
                                Thread.Sleep(100);
                                expTime -= 100;
                                if (expTime <= 0)
                                {
                                    waitSuccess = false;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            waitSuccess = false;
                        }

                        if (waitSuccess)
                        {
                            // Re-selects the remembered cell on the UI thread, which raises
                            // SelectedCellsChanged and so loads and animates the matching report.
                            syncContext.Post(__ =>
                            {
                                DataGridCellInfo di = new DataGridCellInfo(DGSumary.Items[selRow], DGSumary.Columns[selCol]);
                                DGSumary.SelectedCells.Clear();
                                DGSumary.SelectedCells.Add(di);
                                DGSumary.CurrentCell = di;
                            }, null);
                        }
                    };

                    new Thread(fn).Start();
                }
            }
        }

        private void DGSumary_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            MatrixWFOReportVM vm = this.DataContext as MatrixWFOReportVM;
            if (vm != null && e.AddedCells.Count > 0)
            {
                // Only the first selected cell is used, even when several are selected.
                var selectedCells = DGSumary.SelectedCells.ToList();

                DataGridCellInfo cell = selectedCells[0];
                int columnNumber = cell.Column.DisplayIndex;
                int currRow = DGSumary.Items.IndexOf(selectedCells[0].Item);

                // Re-selecting the same cell does nothing, which also stops the programmatic
                // re-selection from restarting the animation.
                if (selCol != columnNumber || selRow != currRow)
                {
                    selCol = columnNumber;
                    selRow = currRow;

                    // Column display indexes map onto these ascending distinct run counts and row
                    // indexes onto the OOS values; for example, column 1 and row 0 pick the
                    // second-smallest run count and the smallest OOS.
                    uint[] runs = vm.Reports.Select(r => r.PlainCountRuns).Distinct().OrderBy(r => r).ToArray();
                    uint[] ooss = vm.Reports.Select(r => r.PlainSizeOOS).Distinct().OrderBy(r => r).ToArray();

                    FrameworkElement obj = cell.Column.GetCellContent(cell.Item);
                    if (obj != null)
                    {
                        // Walks up from the cell content to its DataGridCell so that the whole
                        // cell is measured; if none is found, obj ends as null.
                        for (; obj != null; obj = obj.Parent as FrameworkElement)
                        {
                            DataGridCell c = obj as DataGridCell;
                            if (c != null)
                                break;
                        }
                    }

                    // A null obj gives Rect.Empty, which skips the animation below while the
                    // report is still selected.
                    Rect pos = GetAbsolutePlacement(obj);

                    // ReportSelected becomes null when no report has this run and OOS pair.
                    vm.ReportSelected = vm.Reports.SingleOrDefault(r => r.PlainCountRuns == runs[columnNumber] && r.PlainSizeOOS == ooss[currRow]);

                    if (pos != Rect.Empty && pos.Width > 0 && pos.Height > 0)
                    {
                        // Stops any transition still running before its animations are retargeted.
                        storyboard.Stop(imgAnimation);

                        Rect winPos = GetAbsolutePlacement(WFOReportControl);

                        WidthAnimation.From = pos.Width;
                        HeightAnimation.From = pos.Height;
                        WidthAnimation.To = winPos.Width;
                        HeightAnimation.To = winPos.Height;

                        Rect imgPos = GetAbsolutePlacement(imgAnimation);

                        // imgPos minus the image's current margin gives where the image sits with
                        // a zero margin, so the margin is the target minus that origin; for
                        // example, an image at 110 with margin 10 has origin 100, and a cell at
                        // 300 needs margin 200.
                        ThickAnimation.From = new Thickness(pos.Left - (imgPos.Left - imgAnimation.Margin.Left), pos.Top - (imgPos.Top - imgAnimation.Margin.Top), 0, 0);
                        ThickAnimation.To = new Thickness(winPos.Left - (imgPos.Left - imgAnimation.Margin.Left), winPos.Top - (imgPos.Top - imgAnimation.Margin.Top), 0, 0);

                        // Brings the report control's layout up to date at its current size before
                        // it is rendered into a bitmap.
                        WFOReportControl.Measure(new Size(WFOReportControl.ActualWidth, WFOReportControl.ActualHeight));
                        WFOReportControl.Arrange(new Rect(new Size(WFOReportControl.ActualWidth, WFOReportControl.ActualHeight)));
                        WFOReportControl.UpdateLayout();

                        Bitmap grid = null;

                        // The hosted WinForms grid is drawn to its own bitmap with DrawToBitmap,
                        // because WPF rendering of the control does not include hosted WinForms
                        // content.
                        if (WFOReportControl.WfoGrid.WinFormHost.ActualWidth > 0 && WFOReportControl.WfoGrid.WinFormHost.ActualHeight > 0)
                        {
                            // Pixel size is the host's layout size divided by dh.PixelSize; the
                            // same division sizes the render target below.
                            grid = new Bitmap((int)(WFOReportControl.WfoGrid.WinFormHost.ActualWidth / dh.PixelSize), (int)(WFOReportControl.WfoGrid.WinFormHost.ActualHeight / dh.PixelSize));
                            WFOReportControl.WfoGrid.WinFormHost.Child.DrawToBitmap(grid, new GR.Rectangle(0, 0, grid.Width, grid.Height));
                        }

                        var renderTargetRawBmp = new RenderTargetBitmap((int)(WFOReportControl.ActualWidth / dh.PixelSize), (int)(WFOReportControl.ActualHeight / dh.PixelSize), dh.DpiX, dh.DpiY, PixelFormats.Pbgra32);
                        DrawingVisual drRaw = new DrawingVisual();
                        using (DrawingContext dcRaw = drRaw.RenderOpen())
                        {
                            // Renders the control through a VisualBrush into a DrawingVisual,
                            // which is then rendered into the bitmap at dh's DPI.
                            VisualBrush vRaw = new VisualBrush(WFOReportControl);
                            dcRaw.DrawRectangle(vRaw, null, new Rect(new Point(0, 0), new Size(WFOReportControl.ActualWidth, WFOReportControl.ActualHeight)));
                        }
                        renderTargetRawBmp.Render(drRaw);

                        // Round-trips the render through PNG into a BitmapImage; OnLoad caching
                        // reads the whole stream during EndInit, so the image stays valid after
                        // the stream is disposed.
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        BitmapImage getBitmap = new BitmapImage();

                        encoder.Frames.Add(BitmapFrame.Create(renderTargetRawBmp));
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            encoder.Save(memStream);
                            memStream.Seek(0, SeekOrigin.Begin);

                            getBitmap.BeginInit();
                            getBitmap.CacheOption = BitmapCacheOption.OnLoad;
                            getBitmap.StreamSource = memStream;
                            getBitmap.EndInit();
                        }
                        // Frozen so that the image is immutable and can go into the drawing below.
                        getBitmap.Freeze();

                        DrawingVisual dr = new DrawingVisual();
                        using (DrawingContext dc = dr.RenderOpen())
                        {
                            // The grid image is drawn over the control's render at the host's
                            // position inside the control, filling the gap left by the hosted
                            // content.
                            dc.DrawImage(getBitmap, new Rect(0, 0, getBitmap.Width, getBitmap.Height));
                            if (grid != null)
                            {
                                var gridpos = WFOReportControl.WfoGrid.WinFormHost.TranslatePoint(new Point(0, 0), WFOReportControl);
                                dc.DrawImage(grid.ToWpfBitmap(), new Rect(gridpos.X, gridpos.Y, WFOReportControl.WfoGrid.WinFormHost.ActualWidth, WFOReportControl.WfoGrid.WinFormHost.ActualHeight));
                            }
                        }

                        // The grid bitmap is disposed once the drawing holds its WPF copy.
                        if (grid != null) grid.Dispose();

                        imgAnimation.Source = new DrawingImage(dr.Drawing);
                        // The live control stays hidden while the snapshot animates; the
                        // storyboard's Completed handler swaps them back.
                        WFOReportControl.Visibility = Visibility.Hidden;
                        imgAnimation.Visibility = Visibility.Visible;
                        storyboard.Begin(imgAnimation);
                    }
                }
            }
        }



        /// <summary>
        /// The first loaded row shows that the grid has begun filling, so the re-selection wait
        /// starts once at that point.
        /// </summary>
        private void DGSumary_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (isInit == false)
            {
                var model = this.DataContext as MatrixWFOReportVM;
                if (model != null)
                    this.MatrixWFOReportVM_PropertyChanged(model, new PropertyChangedEventArgs(Notify.GetPropertyName<System.Data.DataTable>(() => model.ViewTableReports)));
                isInit = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Saves the values that the first legacy size change reads back on the next opening.
            RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "MOWFOW_Height", WindowPosLegacy.Height.ToString());
            RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "MOWFOW_Width", WindowPosLegacy.Width.ToString());
            RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "MOWFOW_Top", WindowPosLegacy.Top.ToString());
            RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "MOWFOW_Left", WindowPosLegacy.Left.ToString());
            RegHelpers.SaveRegistryString(Properties.Settings.Default.RegMain, "MOWFOW_WindowState", WindowState.ToString());

            var vm = this.DataContext as BaseViewModel;
            if (vm != null)
            {
                // Unsubscribes only when the view model reports that it has property-changed
                // handlers.
                if (vm.isPropertyChanged)
                {
                    vm.PropertyChanged -= MatrixWFOReportVM_PropertyChanged;
                }

                vm.Dispose();
            }
            if (this.WFOReportControl != null)
            {
                // Releases the report control after its view model has been disposed.
                this.WFOReportControl.Dispose();
            }


            base.OnClosing(e);
        }

        /// <summary>
        /// Escape closes the window for WPF focus; WfoGrid_KeyDown covers the hosted grid.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void DGSumary_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        /// <summary>
        /// Sizes the label column to whole 40-unit rows that fit in the grid height minus 52, with
        /// at most one label per item, then scrolls it by the grid's offset times 40; a 300-high
        /// grid with many items leaves room for 248, so 6 rows and a height of 240.
        /// </summary>
        private void DGSumary_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double extraRowHeight = 0;
            for (int i = 0; i < DGSumary.Items.Count; i++)
            {
                if (extraRowHeight + 40 > DGSumary.ActualHeight - 52)
                {
                    break;
                }
                extraRowHeight += 40;
            }
            scrollExtraRowDGSummary.Height = extraRowHeight;
            // The grid's offset is taken as a row count, so each row scrolls the labels by 40
            // units.
            scrollExtraRowDGSummary.ScrollToVerticalOffset(e.VerticalOffset * 40);
        }
        private void PerMonitorDPIWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the criteria list at 52 plus 40 per summary row; for example, 5 rows give 252.
            ListCriterion.MaxHeight = 52+ DGSumary.Items.Count * 40;
            // The summary table gets what is left of the expander width after the criteria list
            // and its margins, the expander padding, the matrix grid margins and the toolbar
            // width.
            MainGridTableSummary.MaxWidth = expanderMatrix.ActualWidth - 
                (ListCriterion.ActualWidth + ListCriterion.Margin.Left + ListCriterion.Margin.Right + 
                expanderMatrix.Padding.Left + expanderMatrix.Padding.Right + gridMatrix.Margin.Left + gridMatrix.Margin.Right + 
                MOToolBar.ActualWidth);
        }

        /// <summary>
        /// Copies a screen rectangle into a new bitmap that the caller owns and must dispose; the
        /// coordinates are truncated to integers.
        /// </summary>
        public System.Drawing.Bitmap GetImage(System.Windows.Rect rect)
        {
            System.Drawing.Bitmap Image = new System.Drawing.Bitmap((int)rect.Width, (int)rect.Height);
            using (System.Drawing.Graphics ImgGraphics = System.Drawing.Graphics.FromImage(Image))
            {
                ImgGraphics.CopyFromScreen(new System.Drawing.Point((int)rect.Left, (int)rect.Top), new System.Drawing.Point(0, 0), new System.Drawing.Size((int)rect.Width, (int)rect.Height));
            }
            return Image;
        }

        /// <summary>
        /// Returns the element's top-left relative to the screen or to its window, scaled by
        /// dh.PixelSize, with ActualWidth and ActualHeight left unscaled; a null element gives
        /// Rect.Empty.
        /// </summary>
        public Rect GetAbsolutePlacement(FrameworkElement element, bool relativeToScreen = false)
        {
            if (element != null)
            {
                var absolutePos = element.PointToScreen(new Point(0, 0));
                if (relativeToScreen == true)
                {
                    return new Rect(absolutePos.X * dh.PixelSize, absolutePos.Y * dh.PixelSize, element.ActualWidth, element.ActualHeight);
                }
                else
                {
                    // Subtracts the owning window's screen origin so that the position is relative
                    // to the window's client area.
                    var absPos2 = System.Windows.Window.GetWindow(element).PointToScreen(new Point(0, 0));

                    absolutePos = new Point(absolutePos.X - absPos2.X, absolutePos.Y - absPos2.Y);

                    return new Rect(absolutePos.X * dh.PixelSize, absolutePos.Y * dh.PixelSize, element.ActualWidth, element.ActualHeight);
                }
            }

            return Rect.Empty;
        }
        /// <summary>
        /// Each read returns a new command that forwards to the inner report view model, passing
        /// the hosted grid as the parameter; without a WFOReportVM it does nothing.
        /// </summary>
        public ICommand CopyContentCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    var vm = WFOReportControl.DataContext as WFOReportVM;
                    if (vm != null)
                    {
                        vm.CopyContentCommand.Execute(this.WFOReportControl.WfoGrid);
                    }
                });
            }
        }

        /// <summary>
        /// Each read returns a new command that runs the inner report view model's save command
        /// with a null parameter; without a WFOReportVM it does nothing.
        /// </summary>
        public ICommand SaveContentCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    var vm = WFOReportControl.DataContext as WFOReportVM;
                    if (vm != null)
                    {
                        vm.SaveContentCommand.Execute(null);
                    }
                });
            }
        }
    }
}
