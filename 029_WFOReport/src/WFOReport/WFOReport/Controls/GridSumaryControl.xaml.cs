/*
 * Builds a four-row WPF summary (Max, Min, Avg, then IS/OOS correlation) with one column per
 * WFOColumn in DataSource. It keeps the column widths, row header width and horizontal offset in
 * step with the CustomGridView set as DependentCustomGrid. The DataSource callback rebuilds every
 * cell and takes correlations from a WFOReportVM DataContext, which must already be set. The
 * DependentCustomGrid callback subscribes to the grid's column, row header and scroll events.
 * Those handlers copy each grid column width, scaled by dh.PixelSize, into the matching
 * ColumnDefinition.
 */
using Optimization;
using ORVProxyInterface.Interop;
using OptimizeManager.interop;
using BrineLia.SimplesWinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using VisualLibrary;
using BrineLia.SyraRia;
using WFOReport.Model;
using WFOReport.Enums;
using System.Collections.ObjectModel;
using WFOReport.ViewModel;
using System.Windows.Media;
using Application = System.Windows.Application;
using VisualLibrary.Converters;

namespace WFOReport.Controls
{
    /// <summary>
    /// Логика взаимодействия для GridSumaryControl.xaml
    /// </summary>
    [ComVisible(false)]
    public partial class GridSumaryControl : UserControl
    {
        #region Fields

        VisualLibrary.DawHelper dh = new VisualLibrary.DawHelper();
        /// <summary>
        /// One-shot switch for CustomHorizontalScroll_ValueChanged: it stays true until a scroll
        /// value beyond ScrollableWidth widens the columns once. No shown code sets it back, so
        /// after that every scroll event copies the widths again from the data grid.
        /// </summary>
        private bool isScrollable = true;

        #endregion

        #region Dependency Properties

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource",
                                                                                                   typeof(object), typeof(GridSumaryControl), new UIPropertyMetadata(null, ChangingDataSource));
        /// <summary>
        /// Rebuilds the whole grid on every change. If the new value is not an
        /// ObservableCollection&lt;WFOColumn&gt;, the grid is left empty. Adding or replacing items
        /// inside the same collection does not trigger this callback.
        /// </summary>
        private static void ChangingDataSource(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            GridSumaryControl gs = obj as GridSumaryControl;
            WFOReportVM wfoVM = gs.DataContext as WFOReportVM;
            ObservableCollection<WFOColumn> wfoItems = gs.DataSource as ObservableCollection<WFOColumn>;
            Grid grid = gs.GridSumary;
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            if (wfoItems!=null)
            {

                // Rows 0 to 3 are Max, Min, Avg and correlation, one for each switch case below.
                // Adding a row needs both a larger rowCount and a new case.
                int rowCount = 4;
                Dictionary<Optimization.TypeBaseFunctions, double> correlationList = new Dictionary<TypeBaseFunctions, double>();
                for (int i = 0; i < rowCount; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                for (int j = 0; j < wfoItems.Count; j++)
                {

                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    // Each non-None OOS column adds its measure's IS/OOS correlation rounded to 3
                    // places, so 0.87654 becomes 0.877. A measure may appear in at most one OOS
                    // column, or Add throws, and in at most one IS column, or SingleOrDefault
                    // throws. If there is no IS column, null is passed as the IS argument.
                    if (wfoItems[j].TypeBaseFunction != TypeBaseFunctions.None && wfoItems[j].TypeWFOData == TypeWFOData.OOS)
                    {
                        correlationList.Add(wfoItems[j].TypeBaseFunction,
                            Math.Round(wfoVM.GetCorrelationISOOS(wfoItems.SingleOrDefault(c => c.TypeWFOData == TypeWFOData.IS && c.TypeBaseFunction == wfoItems[j].TypeBaseFunction),
                                                                wfoItems.SingleOrDefault(c => c.TypeWFOData == TypeWFOData.OOS && c.TypeBaseFunction == wfoItems[j].TypeBaseFunction)), 3));

                    }

                }


                for (int k = 0; k < rowCount; k++)
                {
                    for (int i = 0; i < wfoItems.Count; i++)
                    {
                        Label lbl = null;
                        // Columns whose isSumary is false get no label in any row, only an empty
                        // Border.
                        if (wfoItems[i].isSumary)
                        {
                            switch (k)
                            {
                                case 0:
                                    {
                                        lbl = new Label() { Content = wfoItems[i].GetValueToStringFormat(wfoItems[i].Max), HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(0) };

                                    }
                                    break;
                                case 1:
                                    {
                                        lbl = new Label() { Content = wfoItems[i].GetValueToStringFormat(wfoItems[i].Min), HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(0) };

                                    }
                                    break;
                                case 2:
                                    {
                                        lbl = new Label() { Content = wfoItems[i].GetValueToStringFormat(wfoItems[i].Avg), HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(0) };

                                    }
                                    break;
                                case 3:
                                    {
                                        // The IS and OOS columns of a measure both show the same
                                        // correlation, as a raw double rather than through
                                        // GetValueToStringFormat. An IS column whose measure has
                                        // no OOS column throws KeyNotFoundException in this
                                        // lookup.
                                        if (wfoItems[i].TypeBaseFunction != TypeBaseFunctions.None)
                                        {
                                            lbl = new Label() { Content = correlationList[wfoItems[i].TypeBaseFunction], HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(0) };
                                            if (wfoItems[i].TypeWFOData == TypeWFOData.IS)
                                            {
                                                // Only the IS copy of the correlation has its
                                                // Visibility bound to wfoVM.IsShowOOS through
                                                // BoolToCollapsedConverter; the OOS copy has no such
                                                // binding.
                                                Binding myBinding = new Binding("IsShowOOS") { Source = wfoVM, Converter = new BoolToCollapsedConverter(), ConverterParameter = false };
                                                lbl.SetBinding(Label.VisibilityProperty, myBinding);
                                            }
                                        }
                                    }
                                    break;


                            }
                        }
                        // A Border is added for every row and column, with a null Child where no
                        // label was made. This keeps each cell in its Grid position with a right
                        // padding of 4.
                        Border bd = new Border() { Child=lbl,BorderBrush = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(0, 0, 4, 0) };
                        Grid.SetRow(bd, k);
                        Grid.SetColumn(bd, i);
                        grid.Children.Add(bd);
                    }
                }
            }

            // New columns start as Auto, and this call replaces them with the data grid's widths.
            // Without a dependent grid they stay Auto.
            if (gs.DependentCustomGrid != null)
            {
                gs.CustomDgv_ColumnWidthChanged(gs.DependentCustomGrid.CustomDgv, null);
            }
        }

        public CustomGridView DependentCustomGrid
        {
            get { return (CustomGridView)GetValue(DependentCustomGridProperty); }
            set { SetValue(DependentCustomGridProperty, value); }
        }
        public static readonly DependencyProperty DependentCustomGridProperty = DependencyProperty.Register("DependentCustomGrid",
                                                                                                   typeof(object), typeof(GridSumaryControl), new UIPropertyMetadata(null, ChangingDependentCustomGrid));
        /// <summary>
        /// Expects a non-null CustomGridView, because it dereferences it directly. It copies the
        /// grid's font, subscribes this control to column state, column width, row header width and
        /// horizontal scroll changes, and seeds RowHeaderWidth. Handlers are added on every change
        /// and none are removed here.
        /// </summary>
        private static void ChangingDependentCustomGrid(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            GridSumaryControl gs = obj as GridSumaryControl;
            CustomGridView tmpdependGrid = gs.DependentCustomGrid;
            gs.FontFamily = tmpdependGrid.FontFamily;
            gs.FontSize = tmpdependGrid.FontSize;
            gs.FontStyle = tmpdependGrid.FontStyle;
            gs.FontWeight = tmpdependGrid.FontWeight;
            tmpdependGrid.CustomDgv.ColumnStateChanged += new System.Windows.Forms.DataGridViewColumnStateChangedEventHandler(gs.CustomDgv_ColumnStateChanged);
            tmpdependGrid.CustomDgv.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(gs.CustomDgv_ColumnWidthChanged);
            tmpdependGrid.CustomDgv.RowHeadersWidthChanged +=new EventHandler(gs.CustomDgv_RowHeadersWidthChanged);
            tmpdependGrid.CustomHorizontalScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(gs.CustomHorizontalScroll_ValueChanged);
            gs.RowHeaderWidth = tmpdependGrid.CustomDgv.RowHeadersWidth * gs.dh.PixelSize;
        }

        public double RowHeaderWidth
        {
            get { return (double)GetValue(RowHeaderWidthProperty); }
            set { SetValue(RowHeaderWidthProperty, value);}
        }
        /// <summary>
        /// Holds the data grid's RowHeadersWidth times dh.PixelSize and is set by the
        /// DependentCustomGrid callback and by CustomDgv_RowHeadersWidthChanged.
        /// </summary>
        public static readonly DependencyProperty RowHeaderWidthProperty = DependencyProperty.Register("RowHeaderWidth",
                                                                                                            typeof(object), typeof(GridSumaryControl), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Senders that are not a CustomDataGridView are ignored.
        /// </summary>
        private void CustomDgv_RowHeadersWidthChanged(object sender, EventArgs e)
        {
            BrineLia.SimplesWinForms.CustomDataGridView dgv = sender as BrineLia.SimplesWinForms.CustomDataGridView;
            if (dgv != null)
            {
                this.RowHeaderWidth = dgv.RowHeadersWidth * this.dh.PixelSize;
            }
        }
        #endregion

        #region Constructors

        public GridSumaryControl()
        {
            InitializeComponent();

        }

        #endregion

        #region Event Handlers

        private void CustomHorizontalScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The first time the requested value exceeds ScrollSumary.ScrollableWidth, every
            // column width grows by 0.1 and isScrollable turns false; later events restore the
            // widths from the data grid instead. The comparison uses the unscaled value, while the
            // offset below is scaled.
            if (ScrollSumary.ScrollableWidth < e.NewValue && isScrollable)
            {
                for (int i = 0; i < GridSumary.ColumnDefinitions.Count; i++)
                {
                    GridSumary.ColumnDefinitions[i].Width = new GridLength(GridSumary.ColumnDefinitions[i].Width.Value + 0.1);
                }
                isScrollable = false;
            }
            else if (!isScrollable)
            {

                CustomDgv_ColumnWidthChanged(this.DependentCustomGrid.CustomDgv, null);

            }
            // The offset is NewValue times dh.PixelSize times 100, so NewValue 3 with a PixelSize
            // of 0.5 scrolls to 150.
            ScrollSumary.ScrollToHorizontalOffset(e.NewValue * dh.PixelSize * 100);
        }

        private void CustomDgv_ColumnWidthChanged(object sender, System.Windows.Forms.DataGridViewColumnEventArgs e)
        {
            BrineLia.SimplesWinForms.CustomDataGridView dgv = sender as BrineLia.SimplesWinForms.CustomDataGridView;

            // Widths are copied only when both grids have the same column count, so column i here
            // matches column i of the data grid; otherwise nothing changes. The sender must be a
            // CustomDataGridView, and e is unused, so internal callers pass null.
            if (GridSumary.ColumnDefinitions.Count == dgv.Columns.Count)
            {
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    // Hidden columns get width 0, and a visible 120-pixel column with a PixelSize
                    // of 0.75 gets 90.
                    GridSumary.ColumnDefinitions[i].Width = new GridLength(dgv.Columns[i].Visible ? dgv.Columns[i].Width * dh.PixelSize : 0);
                }
            }

        }

        private void CustomDgv_ColumnStateChanged(object sender, System.Windows.Forms.DataGridViewColumnStateChangedEventArgs e)
        {
            // Only Resizable or Visible state changes trigger a width resync; other state changes,
            // such as selection, are ignored.
            if ((e.StateChanged == System.Windows.Forms.DataGridViewElementStates.Resizable)
               || (e.StateChanged == System.Windows.Forms.DataGridViewElementStates.Visible))
            {
                CustomDgv_ColumnWidthChanged(sender, null);
            }
        }
        #endregion

    }
}
