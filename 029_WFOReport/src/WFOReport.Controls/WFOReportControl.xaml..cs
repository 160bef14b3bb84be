/*
 * Displays a hosted Windows Forms grid (WfoGrid.CustomDgv) inside a WPF user control and drives it
 * from a WFOReportVM data context. When a grid column is added, it is paired with the WFOItems
 * entry of the same Name, and that entry is stored in the column's Tag. Whenever the view model
 * raises ChangeShow, or a new data context arrives, CustomGridView_ApplyShow recomputes each
 * item's IsVisible from the view model's show flags, copies it onto the columns, and resizes them.
 * Cell formatting goes through the matching item's formatter. Header clicks rebuild the sort on
 * the view model's WFOView, and Ctrl+C hands the grid to the view model for copying.
 */
namespace WFOReport.Controls
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    using BrineLia.SyraRia;

    using VisualLibrary;

    using WFOReport.ViewModel;

    using KeyEventHandler = System.Windows.Forms.KeyEventHandler;
    using Label = System.Windows.Controls.Label;
    using MessageBox = System.Windows.Forms.MessageBox;
    using SortOrder = System.Windows.Forms.SortOrder;
    using TextBox = System.Windows.Controls.TextBox;
    using UserControl = System.Windows.Controls.UserControl;

    /// <summary>
    /// Логика взаимодействия для WFOReportControl.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class WFOReportControl : UserControl, IDisposable
    {
        /// <summary>
        /// Bindable command behind the reset button; the property-changed callback keeps the
        /// button's visibility in step with it.
        /// </summary>
        public static DependencyProperty ResetCommandProperty =
            DependencyProperty.Register(
                "ResetCommand",
                typeof(ICommand),
                typeof(WFOReportControl),
                new UIPropertyMetadata(new PropertyChangedCallback(ResetCommandPropertyChanged)));

        public ICommand ResetCommand
        {
            get { return (ICommand)GetValue(ResetCommandProperty); }
            set { SetValue(ResetCommandProperty, value); }
        }

        /// <summary>
        /// Shows btnReset only when the new command is non-null and CanExecute(null) returns true
        /// at the moment the property changes; it is not re-evaluated later, so a command that
        /// becomes executable afterwards leaves the button collapsed.
        /// </summary>
        private static void ResetCommandPropertyChanged(DependencyObject obj,
                                                  DependencyPropertyChangedEventArgs e)
        {
            var trainerControl = obj as WFOReportControl;
            if (trainerControl != null)
            {
                trainerControl.btnReset.Visibility = ((trainerControl.ResetCommand != null) &&
                                                      (trainerControl.ResetCommand.CanExecute(null))
                                                          ? Visibility.Visible
                                                          : Visibility.Collapsed);
            }
        }


        /// <summary>
        /// Supplies PixelSize, which is used to convert the measured WPF width of txtCorrelation
        /// into grid row-header pixels.
        /// </summary>
        private readonly DawHelper dh = new DawHelper();

        public WFOReportControl()
        {
            this.InitializeComponent();

            // Automatic column and row sizing is switched off so that WidthCorrect alone decides
            // column widths; header height still follows its content.
            this.WfoGrid.CustomDgv.AutoSizeColumnsMode =
                System.Windows.Forms.DataGridViewAutoSizeColumnsMode.None;
            this.WfoGrid.CustomDgv.AutoSizeRowsMode =
                System.Windows.Forms.DataGridViewAutoSizeRowsMode.None;
            this.WfoGrid.CustomDgv.ColumnHeadersHeightSizeMode =
                System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.WfoGrid.CustomDgv.RowHeadersWidthSizeMode =
                System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.EnableResizing;
            // ColumnAdded must be hooked before columns arrive from binding, because that handler
            // is where each column receives its Tag, minimum width and sort mode.
            this.WfoGrid.CustomDgv.ColumnAdded += this.CustomGridView_ColumnAdded;
            this.WfoGrid.CustomDgv.CellFormatting += this.WfoGrid_CellFormatting;
            this.WfoGrid.CustomDgv.ColumnHeaderMouseClick += this.WfoGrid_ColumnHeaderMouseClick;

            this.DataContextChanged += this.WFOReportControl_DataContextChanged;
            this.Loaded += this.WFOReportControl_Loaded;
        }

        private void WFOReportControl_Loaded(object sender, RoutedEventArgs e)
        {
            var item = this.DataContext as WFOReportVM;
            if (item != null)
            {
                item.ChangeShow += this.CustomGridView_ApplyShow;

                // txtCorrelation is measured and arranged by hand so that ActualWidth holds a real
                // value even before normal layout has run. For example, an ActualWidth of 99.2
                // with PixelSize 1 gives Ceiling(99.7) = 100 pixels of row-header width.
                this.txtCorrelation.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                this.txtCorrelation.Arrange(new Rect(this.txtCorrelation.DesiredSize));

                this.WfoGrid.CustomDgv.RowHeadersWidth = (int)Math.Ceiling((this.txtCorrelation.ActualWidth + 0.5) / this.dh.PixelSize);
                this.WfoGrid.CustomDgv.AllowUserToOrderColumns = false;
                
                this.CustomGridView_ApplyShow();
            }
        }

        /// <summary>
        /// Moves the ChangeShow subscription from the old view model to the new one, so a replaced
        /// view model no longer drives this grid. It then reapplies visibility and scrolls back to
        /// the top-left.
        /// </summary>
        private void WFOReportControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVM = e.OldValue as WFOReportVM;
            if (oldVM != null)
            {
                oldVM.ChangeShow -= this.CustomGridView_ApplyShow;
            }

            var vm = e.NewValue as WFOReportVM;
            if (vm != null)
            {
                vm.ChangeShow += this.CustomGridView_ApplyShow;

                this.CustomGridView_ApplyShow();
                this.WfoGrid.CustomHorizontalScroll.Value = 0;
                this.WfoGrid.CustomVerticalScroll.Value = 0;
            }
        }

        /// <summary>
        /// Visibility rules per item type. IS and OOS items follow IsShowIS and IsShowOOS. Their
        /// date columns additionally need IsShowDates; for example, IsShowIS true with IsShowDates
        /// false hides DateISBegin but shows IS. SingleInput follows IsShowSingleInput, while
        /// Allinputs is shown exactly when SingleInput is hidden. Items of any other type keep
        /// their current IsVisible.
        /// </summary>
        private void CustomGridView_ApplyShow()
        {
            var vm = this.DataContext as WFOReportVM;
            if (vm != null)
            {
                // Layout stays suspended while visibility and widths change; CellFormatting also
                // returns early during this time.
                this.WfoGrid.SuspendLayout();
                foreach (var wfoItem in vm.WFOItems)
                {
                    if (wfoItem.TypeWFOData == Enums.TypeWFOData.DateISBegin ||
                        wfoItem.TypeWFOData == Enums.TypeWFOData.DateISEnd)
                    {
                        wfoItem.IsVisible = (vm.IsShowIS && vm.IsShowDates);
                    }
                    else
                    {
                        if (wfoItem.TypeWFOData == Enums.TypeWFOData.DateOOSBegin ||
                            wfoItem.TypeWFOData == Enums.TypeWFOData.DateOOSEnd)
                        {
                            wfoItem.IsVisible = (vm.IsShowOOS && vm.IsShowDates);
                        }
                    }

                    if (wfoItem.TypeWFOData == Enums.TypeWFOData.IS)
                    {
                        wfoItem.IsVisible = vm.IsShowIS;
                    }
                    else
                    {
                        if (wfoItem.TypeWFOData == Enums.TypeWFOData.OOS)
                        {
                            wfoItem.IsVisible = vm.IsShowOOS;
                        }
                        else
                        {
                            if (wfoItem.TypeWFOData == Enums.TypeWFOData.SingleInput)
                            {
                                wfoItem.IsVisible = vm.IsShowSingleInput;
                            }
                            else
                            {
                                if (wfoItem.TypeWFOData == Enums.TypeWFOData.Allinputs)
                                {
                                    wfoItem.IsVisible = (!vm.IsShowSingleInput);
                                }
                            }
                        }
                    }
                }

                // Columns are matched to items by exact Name. SingleOrDefault throws if two items
                // share a name, and columns with no matching item are left as they are. Visible is
                // written only when it actually differs.
                foreach (System.Windows.Forms.DataGridViewColumn column in this.WfoGrid.CustomDgv.Columns)
                {
                    var wfoColumn = vm.WFOItems.SingleOrDefault(item => item.Name == column.Name);
                    if (wfoColumn != null && column.Visible != wfoColumn.IsVisible)
                    {
                        column.Visible = wfoColumn.IsVisible;
                    }
                }

                this.WidthCorrect();
                this.WfoGrid.ResumeLayout();
            }
        }

        /// <summary>
        /// Two passes over the visible columns. The first gives every tagged WFOColumn an equal
        /// share of the grid width, never below the column's MinimumWidth; a count of zero is
        /// treated as one. For example, 700 pixels over 5 columns gives 140 each, but over 12
        /// columns the share is 58, so the 70-pixel minimum applies instead. The second pass sets
        /// the actual width, but only for columns whose WidthType is Auto.
        /// </summary>
        private void WidthCorrect()
        {
            var count = this.WfoGrid.CustomDgv.Columns.GetColumnCount(System.Windows.Forms.DataGridViewElementStates.Visible);
            var width = (int)(this.WfoGrid.CustomDgv.Width / (count > 0 ? count : 1));

            foreach (System.Windows.Forms.DataGridViewColumn column in this.WfoGrid.CustomDgv.Columns)
            {
                if (column.Visible)
                {
                    var wfoColumn = column.Tag as WFOReport.Model.WFOColumn;
                    if (wfoColumn != null)
                    {
                        wfoColumn.Width = (width >= column.MinimumWidth ? width : column.MinimumWidth);
                    }
                }
            }

            foreach (System.Windows.Forms.DataGridViewColumn column in this.WfoGrid.CustomDgv.Columns)
            {
                if (column.Visible)
                {
                    var wfoColumn = column.Tag as WFOReport.Model.WFOColumn;
                    if (wfoColumn != null)
                    {
                        if (wfoColumn.WidthType == WFOReport.Model.WFOColumnWidthType.Auto)
                        {
                            // A negative MeasureWidth means the column has not been measured yet.
                            // Once measured, the value is cached and the values are not scanned
                            // again.
                            if (wfoColumn.MeasureWidth < 0)
                            {
                                var s = "";

                                var sValue = "";
                                // Picks the formatted value with the most characters, not the
                                // widest rendered text, and then measures only that one string in
                                // the grid font.
                                foreach (var value in wfoColumn.Values)
                                {
                                    sValue = wfoColumn.GetValueToStringFormat(value);
                                    if (sValue.Length > s.Length)
                                    {
                                        s = sValue;
                                    }
                                }

                                var bestSize = System.Windows.Forms.TextRenderer.MeasureText(s, this.WfoGrid.CustomDgv.Font);
                                var measureWidth = bestSize.Width;

                                // The longest single word of the column name is measured as well,
                                // so the header never gets narrower than its longest word. Twenty
                                // pixels are then added as padding.
                                string[] masStrName = wfoColumn.Name.Split(new char[] { ' ' });
                                int maxStrNameSizeWidth = System.Windows.Forms.TextRenderer.MeasureText(masStrName.OrderByDescending(o => o.Length).First(), this.WfoGrid.CustomDgv.Font).Width;
                                if (measureWidth < maxStrNameSizeWidth)
                                {
                                    measureWidth = maxStrNameSizeWidth;
                                }

                                wfoColumn.MeasureWidth = measureWidth + 20;
                            }

                            // The final width is the larger of the equal share and the measured
                            // content width.
                            column.Width = wfoColumn.Width < wfoColumn.MeasureWidth ? wfoColumn.MeasureWidth : wfoColumn.Width;
                        }
                    }
                }
            }
        }

        private void InitSumary()
        {
        }

        /// <summary>
        /// Pairs each new grid column with the WFOItems entry of the same Name. Columns without a
        /// matching entry get no Tag, so WidthCorrect skips them.
        /// </summary>
        private void CustomGridView_ColumnAdded(object sender, System.Windows.Forms.DataGridViewColumnEventArgs e)
        {
            var vm = this.DataContext as WFOReportVM;
            if (vm != null)
            {
                var wfoColumn = vm.WFOItems.SingleOrDefault(item => item.Name == e.Column.Name);
                if (wfoColumn != null)
                {
                    e.Column.Tag = wfoColumn;
                    e.Column.Visible = wfoColumn.IsVisible;
                    // The 70-pixel minimum here is also the lower bound used by WidthCorrect's
                    // first pass.
                    e.Column.MinimumWidth = 70;
                    if (wfoColumn.TypeWFOData == Enums.TypeWFOData.DateISBegin ||
                        wfoColumn.TypeWFOData == Enums.TypeWFOData.DateISEnd ||
                        wfoColumn.TypeWFOData == Enums.TypeWFOData.DateOOSBegin ||
                        wfoColumn.TypeWFOData == Enums.TypeWFOData.DateOOSEnd)
                    {
                        e.Column.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
                    }
                    else
                    {
                        e.Column.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
                    }

                    // Programmatic sort mode stops the grid from sorting on its own when a header
                    // is clicked. Sorting happens instead through WFOView in
                    // WfoGrid_ColumnHeaderMouseClick, which also sets the sort glyphs.
                    e.Column.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
                }
            }
        }

        /// <summary>
        /// Checks CanExecute again at click time, since the command's state may have changed after
        /// the button was shown.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (this.ResetCommand != null && this.ResetCommand.CanExecute(null))
            {
                this.ResetCommand.Execute(null);
            }
        }

        /// <summary>
        /// Ctrl+C is always marked handled, even when there is no view model or no grid to copy
        /// from, so the grid's own copy behaviour never runs.
        /// </summary>
        private void WfoGrid_GridKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == System.Windows.Forms.Keys.C)
            {
                var vm = this.DataContext as WFOReportVM;
                var grid = sender as System.Windows.Forms.DataGridView;
                if (vm != null && grid != null)
                {
                    vm.Copy2ClipBoardAsText(grid);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Skipped while layout is suspended. Outside that, the item is found by substring match on
        /// the header text, unlike the exact Name matches used elsewhere: the first entry in
        /// WFOItems order whose Name occurs inside the header wins.
        /// </summary>
        private void WfoGrid_CellFormatting(object sender, System.Windows.Forms.DataGridViewCellFormattingEventArgs e)
        {
            if (this.WfoGrid.IsLayoutSuspended)
                return;

            if (sender is System.Windows.Forms.DataGridView)
            {
                var column = ((System.Windows.Forms.DataGridView)sender).Columns[e.ColumnIndex];
                var sHeader = column.HeaderText.ToString();

                var items = (this.DataContext as WFOReportVM).WFOItems;
                var wfoColumn = items.Where(item => sHeader.Contains(item.Name)).FirstOrDefault();

                if (wfoColumn != null)
                {
                    e.Value = wfoColumn.GetValueToStringFormat(e.Value);
                    e.FormattingApplied = true;
                }
            }
        }

        /// <summary>
        /// When focus lands on the control itself, or the focus arguments are null, focus is passed
        /// on to the next element. This happens after a 200 ms delay on a background thread.
        /// </summary>
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (e == null || e.NewFocus == null || e.NewFocus == this)
            {
                // Captured on the calling thread, so that the later Post runs MoveFocus back on
                // that thread instead of on the background thread.
                var sync = System.Threading.SynchronizationContext.Current;

                new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(200);

                    sync.Post(_ =>
                    {
                        this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                    },
                    null);
                }).Start();
            }
        }

        /// <summary>
        /// Clicking a header cycles that column through ascending, descending and unsorted. Without
        /// Shift, all other sort descriptions are dropped first; with Shift, they are kept, giving
        /// a multi-column sort. For example, with [A] ASC active, a Shift-click on B gives "[A]
        /// ASC, [B] ASC", a second Shift-click gives "[A] ASC, [B] DESC", and a third removes B.
        /// </summary>
        void WfoGrid_ColumnHeaderMouseClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex >= 0 && this.DataContext as WFOReportVM != null)
            {
                var vm = this.DataContext as WFOReportVM;

                var dGV = sender as System.Windows.Forms.DataGridView;
                if (dGV != null)
                {
                    this.WfoGrid.SuspendLayout();

                    var sb = new StringBuilder();
                    var cv = System.Windows.Data.CollectionViewSource.GetDefaultView(vm.WFOView);
                    if (cv != null && cv.SortDescriptions.Any())
                    {
                        var b = true;
                        for (var i = 0; i < cv.SortDescriptions.Count; i++)
                        {
                            // Descriptions are matched to the clicked column when their
                            // PropertyName contains the header text.
                            if (!cv.SortDescriptions[i].PropertyName.Contains(dGV.Columns[e.ColumnIndex].HeaderText))
                            {
                                if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                                {
                                    cv.SortDescriptions.RemoveAt(i);
                                    // Steps the index back after a removal, so the description
                                    // that slid into slot i is not skipped.
                                    i--;
                                }

                                continue;
                            }

                            var sortDir = cv.SortDescriptions[i].Direction == System.ComponentModel.ListSortDirection.Ascending
                                ? System.ComponentModel.ListSortDirection.Descending
                                : System.ComponentModel.ListSortDirection.Ascending;

                            // The matched description is always removed. It is put back at the
                            // same position only when the toggle produced Descending, so a
                            // descending column becomes unsorted rather than ascending.
                            cv.SortDescriptions.RemoveAt(i);

                            if (sortDir == System.ComponentModel.ListSortDirection.Descending)
                                cv.SortDescriptions.Insert(i, new System.ComponentModel.SortDescription(dGV.Columns[e.ColumnIndex].HeaderText, sortDir));

                            b = false;
                        }

                        // b is still true when no existing description matched the clicked column,
                        // so that column is appended as ascending.
                        if (b)
                            cv.SortDescriptions.Add(new System.ComponentModel.SortDescription(dGV.Columns[e.ColumnIndex].HeaderText, System.ComponentModel.ListSortDirection.Ascending));
                    }
                    else
                    {
                        cv.SortDescriptions.Add(new System.ComponentModel.SortDescription(dGV.Columns[e.ColumnIndex].HeaderText, System.ComponentModel.ListSortDirection.Ascending));
                    }

                    // Builds the sort text in the form "[Name] ASC, [Other] DESC", in the order of
                    // the descriptions, and assigns it to WFOView.Sort.
                    foreach (var sd in cv.SortDescriptions)
                    {
                        if (sb.Length > 0)
                            sb.Append(", ");
                        sb.Append("[").Append(sd.PropertyName).Append("] ")
                          .Append(sd.Direction == System.ComponentModel.ListSortDirection.Ascending ? "ASC" : "DESC");
                    }

                    vm.WFOView.Sort = sb.ToString();

                    // Sets the sort glyph on each column that still has a matching sort
                    // description.
                    for (var i = 0; i < dGV.Columns.Count; i++)
                    {
                        if (cv.SortDescriptions.Any((sortCol) => sortCol.PropertyName.Contains(dGV.Columns[i].HeaderText)))
                        {
                            dGV.Columns[i].HeaderCell.SortGlyphDirection =
                                cv.SortDescriptions.Single(sc => sc.PropertyName.Contains(dGV.Columns[i].HeaderText)).Direction ==
                                System.ComponentModel.ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
                        }
                    }

                    this.WfoGrid.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Disposes the hosted grid control.
        /// </summary>
        public void Dispose()
        {
            this.WfoGrid.Dispose();
        }
    }
}
