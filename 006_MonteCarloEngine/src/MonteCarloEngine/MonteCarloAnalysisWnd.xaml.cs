/*
 * Code-behind for the Monte Carlo analysis window: the constructor adds key gestures to shared
 * routed commands, and each handler takes the MonteCarloViewModel from DataContext and drives it
 * to run shuffled or distributed analysis, toggle the summary, save or copy. Run buttons are
 * disabled after a run and re-enabled by the input controls' ValueChanged events. Saving and
 * copying produce an image when the first tab or graph mode is active, otherwise a table, written
 * as CSV or as an Excel workbook depending on whether Excel is registered. Closing detaches the
 * view model and forces a collection.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics; // Слушатель событий
using System.Reflection; // Загрузка во время выполнения
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SimplesNET.SimplesCommon;
using BrineLia.SyraRia;

using System.Windows.Input;
using System.Windows.Forms.Integration;
using System.Threading.Tasks;// Для Task.Factory.StartNew
using System.Threading;// Для Semaphore
using Xceed.Wpf.Toolkit; // Расширенные компоненты WPF
using Microsoft.Win32;

namespace MonteCarloEngine
{
    /// <summary>
    /// Логика взаимодействия для MonteCarloAnalysisWnd.xaml
    /// </summary>
    public partial class MonteCarloAnalysisWnd : Window
    {
#region *** Variables ***

#endregion
#region *** ctor ***
        ///<summary>
        /// Создать экземпляр MonteCarloAnalysisWnd
        ///</summary>
        public MonteCarloAnalysisWnd(bool isFake)
        {
            // With isFake set, the saved window position is not restored, so the hidden
            // initialization window keeps the placement set by the activator.
            InitializeComponent();

            // Кнопки минимизации и максимизации окна недоступны
            ButtonsHidder.CreateHidder(this,true,false);

            // Отобразить окно в прошлой позиции
            if (!isFake)
                WPFWindowState.AppendState(this, "MonteCarloEngine");

            // Удалить привязанные комбинации клавиш для контроллов PlotView
            plotView.CommandBindings.Clear();
            plotViewSA.CommandBindings.Clear();
            plotViewDA.CommandBindings.Clear();

            // Привязка горячих клавиш
            Commands.SaveContent.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            Commands.CopyContent.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            Commands.CopyContent.InputGestures.Add(new KeyGesture(Key.Insert, ModifierKeys.Control));

            // Escape is also handled in Window_KeyDown, which closes the window on that key.
            Commands.ShowSummary.InputGestures.Add(new KeyGesture(Key.Escape));
            Commands.ShowSummary.InputGestures.Add(new KeyGesture(Key.Back));
            Commands.CloseWindow.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.Control));
            Commands.CloseWindow.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
        }
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Order matters: old shuffled results are reset before generating, graphics are refreshed,
        /// then the run command is disabled until nShuffled_ValueChanged re-enables it.
        /// </summary>
        private void RunAnalysisShuffled_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MonteCarloViewModel mcvm = (this.DataContext as MonteCarloViewModel);
            mcvm.ResetS();

            mcvm.GenerateShuffled();

            mcvm.CheckAnalysisGraphics();
            mcvm.RunSEnabled = false;
        }
        /// <summary>
        /// Same sequence as the shuffled run, for the distributed analysis;
        /// nDistributed_ValueChanged re-enables the run.
        /// </summary>
        private void RunAnalysisDistributed_Ex(object sender, ExecutedRoutedEventArgs e)
        {
            MonteCarloViewModel mcvm = (this.DataContext as MonteCarloViewModel);
            mcvm.ResetD();
            mcvm.GenerateDistributed();
            
            mcvm.CheckAnalysisGraphics();
            mcvm.RunDEnabled = false;
        }
        private void ShowSummary_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MonteCarloViewModel mcvm = (this.DataContext as MonteCarloViewModel);
            mcvm.SummaryVisible = !mcvm.SummaryVisible;
        }
        private void SaveContent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MonteCarloViewModel mcvm = (this.DataContext as MonteCarloViewModel);
            // Nothing is offered for saving while CopyEnabled is false.
            if (!mcvm.CopyEnabled)
                return;
            // Tab 0 or GraphMode means the chart is saved, so only PNG is offered; otherwise the
            // table formats are.
            bool graphicMode = ((mcvm.SelectedTab == 0) || mcvm.GraphMode);
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = MakeDefaultFileName();
            // Starts true and is set to false by table_file_formats only when no Excel ProgID is
            // registered.
            bool bOfficePresent = true;
            // In table mode with Excel present the filter lists the Excel workbook first and CSV
            // second; without Excel it lists CSV alone.
            sfd.Filter += graphicMode ? "PNG File (*.png)|*.png" : table_file_formats(ref bOfficePresent);
            sfd.DefaultExt = ".png";
            sfd.AddExtension = true;
            bool? result = sfd.ShowDialog();
            // A cancelled or closed dialog gives null or false, and nothing is written.
            if (result == null || (bool)!result)
                return;
            if(graphicMode)
            {
                mcvm.SaveAs(sfd.FileName, MonteCarloViewModel.SaveAsType.eSaveAsPNG);
                return;
            }
            // FilterIndex is 1-based, so 2 is the CSV entry when Excel is listed; without Excel
            // CSV is the only entry, and the flag alone forces CSV.
            if(sfd.FilterIndex == 2 || !bOfficePresent)
            {
                mcvm.SaveAs(sfd.FileName, MonteCarloViewModel.SaveAsType.eSaveAsCSV);
                return;
            }
            mcvm.SaveAs(sfd.FileName, MonteCarloViewModel.SaveAsType.eSaveAsXLS);
        }
        /// <summary>
        /// Builds the name from local time with month, day, hour, minute and second padded to two
        /// digits; for example month 3 and hour 9 become "03" and "09", while the year is not
        /// padded.
        /// </summary>
        private static string MakeDefaultFileName()
        {
            string dfName = "MonteCarloAnalysis_";
            DateTime loc_dt = DateTime.Now;
                             
            dfName+=loc_dt.Year+"-";
            if(loc_dt.Month<10)
                dfName+="0";
            dfName+=loc_dt.Month+"-";
            
            if(loc_dt.Day <10)
                dfName+="0";
            dfName+=loc_dt.Day+"_";

            if(loc_dt.Hour<10)
                dfName+="0";
            dfName+=loc_dt.Hour+"-";

            if(loc_dt.Minute<10)
                dfName+="0";
            dfName+=loc_dt.Minute+"-";

            if(loc_dt.Second<10)
                dfName+="0";
            dfName+=loc_dt.Second;
            return dfName;
        }

        private string table_file_formats(ref bool excelInstalled)
        {
            // Type.GetTypeFromProgID returns null when the ProgID is not registered.
            Type officeType = Type.GetTypeFromProgID("Excel.Application");
            if(officeType == null)
                excelInstalled = false;
            string filter = "CSV (Comma delimited *.csv)|*.csv";
            if(excelInstalled)
            {
                string excel_use_filter = excel_file_format();
                // The Excel entry ends with "|", so prefixing it yields a two-entry filter.
                filter = excel_use_filter + filter;
            }
            return filter;
        }

        /// <summary>
        /// Reads the default value under Excel.Application\CurVer in HKEY_CLASSES_ROOT and keeps
        /// the text after the last dot; for example a value ending ".11" gives "11" and the .xls
        /// filter, while ".12" or a missing key gives .xlsx.
        /// </summary>
        private string excel_file_format()
        {
            bool present = false;
            string subkey = @"\Excel.Application\CurVer";
            RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(subkey, false);
            if (regkey != null)
            {
                string ver = (string)regkey.GetValue(string.Empty);
                ver = ver.Substring(ver.LastIndexOf(".") + 1);
                switch (ver)
                {
                    case "7":
                    case "8":
                    case "9":
                    case "10":
                    case "11":
                        present = true;
                        break;
                }
            }
            if (!present)
                return "Microsoft Excel Workbook (*.xlsx)|*.xlsx|";
            return "Microsoft Excel Workbook (*.xls)|*.xls|";
        }

        /// <summary>
        /// Applies the same graphic-mode rule as saving: a chart image for tab 0 or graph mode,
        /// otherwise the table.
        /// </summary>
        private void CopyContent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MonteCarloViewModel mcvm = (this.DataContext as MonteCarloViewModel);
            if (!mcvm.CopyEnabled)
                return;
            bool graphicMode = ((mcvm.SelectedTab == 0) || mcvm.GraphMode);
            if (graphicMode)
            {
                mcvm.CopyToClipboard();
                return;
            }
            mcvm.CopyToClipboardTable();
            
        }
        private void CloseWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
#endregion
#region *** Public interface ***

#endregion
#region *** Implementation ***
        #region Event Handlers

        // Евент реагирующий на изменения в контроллах ввода
        private void nShuffled_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Changes are ignored while no view model is attached.
            if (DataContext == null)
                return;
            var dataContext = DataContext as MonteCarloViewModel;
            // A changed count re-enables the shuffled run that RunAnalysisShuffled_Executed
            // disabled.
            dataContext.RunSEnabled = true;
        }

        private void nDistributed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext == null)
                return;
            var dataContext = DataContext as MonteCarloViewModel;
            // Re-enables the distributed run after its count changes.
            dataContext.RunDEnabled = true;
        }

        private void ResetScales_Click(object sender, RoutedEventArgs e)
        {
            MonteCarloViewModel mvm = (this.DataContext as MonteCarloViewModel);
            // The tab index is cast straight to AnalysisType, so the tab order must match the enum
            // values.
            mvm.ResetScales((AnalysisType)mvm.SelectedTab);
        }

        private void ResetScaleGrafModel_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MonteCarloViewModel).ResetScaleGrafModel();
        }

        // Overflow Grid on Toolbar

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            _overflow_check(sender);
        }

        private void ToolBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _overflow_check(sender);
        }

        /// <summary>
        /// Shows the template's overflow grid only when the toolbar really has overflow items;
        /// FindName returns null when the template has no part with that name, and then nothing
        /// changes.
        /// </summary>
        private void _overflow_check(object sender)
        {
            ToolBar toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = toolBar.HasOverflowItems ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clearing DataContext drops the window's bindings to the view model and its curves
            // before the forced collection.
            DataContext = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Moves keyboard focus to the tab for the selected analysis, comparing SelectedTab with
        /// the AnalysisType values.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext == null)
                return;
            var mvm = DataContext as MonteCarloViewModel;
            if (mvm.SelectedTab == (int)AnalysisType.eShuffled)
            {
                tabShuffled.Focus();
            }
            if (mvm.SelectedTab == (int)AnalysisType.eDistributed)
            {
                tabDistribution.Focus();
            }
        }
        #endregion

#endregion
    }
}
