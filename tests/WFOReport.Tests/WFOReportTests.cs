using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using BrineLia.SimplesWinForms;
using System.Collections.Generic;
using ORWizard.Robustness.ViewModel;
using WFOReport.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WFOReport.Tests
{
    // The core's side: walk-forward results of 4 runs (the last one the forecast), 2 performance columns, 1 input.
    static class Results
    {
        public static object Make(string robustness = "", double oosFactor = 1, bool forecastHasOOS = true)
        {
            var d = new DateTime(2020, 1, 1);
            var runs = new[]
            {
                Run(d, 9000, 3000 * oosFactor, -500, -400, 10, false),
                Run(d.AddDays(20), 6000, -1000 * oosFactor, -700, -900, 12, false),
                Run(d.AddDays(40), 12000, 4000 * oosFactor, -300, -200, 14, false),
                Run(d.AddDays(60), 8000, double.NaN, 0, 0, 16, true, forecastHasOOS),
            };
            return CoreObject.Create("OptimizeManager.interop.IWFOResultsHelper", new Dictionary<string, Func<object[], object>>
            {
                { "get_SamplesCount", a => (uint)runs.Length },
                { "get_Sample", a => runs[(uint)a[0]] },
                { "get_DataColumnCount", a => 2u },
                { "get_DataColumnCaption", a => (uint)a[0] == 0 ? "Net Profit" : "Max Intraday Drawdown" },
                { "get_SignalsCount", a => 1u },
                { "get_SignalName", a => "MovAvg Cross LE" },
                { "get_SignalInputsCount", a => 1u },
                { "get_SignalInputName", a => "Length" },
                { "get_RobustnessParams", a => robustness },
            });
        }

        static object Run(DateTime start, double isProfit, double oosProfit, double isDD, double oosDD, int length, bool forecast, bool hasOOS = true)
        {
            return CoreObject.Create("ORVProxyInterface.Interop.IWFORunResult", new Dictionary<string, Func<object[], object>>
            {
                { "IS_DateInterval", a => { a[0] = start; a[1] = start.AddDays(60); return null; } },
                { "OOS_DateInterval", a => { a[0] = hasOOS ? (object)start.AddDays(60) : null; a[1] = hasOOS ? (object)start.AddDays(80) : null; return null; } },
                { "get_IS_StrategyPerf", a => (uint)a[0] == 0 ? isProfit : isDD },
                { "get_OOS_StrategyPerf", a => (uint)a[0] == 0 ? oosProfit : oosDD },
                { "get_Input", a => length },
                { "get_IsForecast", a => forecast },
            });
        }
    }

    public class WFOReportTests
    {
        // new WFOReportVM(IWFOResultsHelper helper, string filePath, bool isFileMode), the helper typed as the report's own interface
        static WFOReportVM Report(object helper, string file, bool isFileMode)
        {
            var ctor = typeof(WFOReportVM).GetConstructors().Single(c => c.GetParameters().Length == 3 && c.GetParameters()[1].ParameterType == typeof(string));
            return (WFOReportVM)ctor.Invoke(new[] { helper, file, (object)isFileMode });
        }

        [Fact]
        public void ReportBuildsColumnsRowsAndRobustnessFromTheCoreResults()
        {
            var criteria = new RobustnessManager(false, false, false);
            criteria.AllUserCriterions.First().IsSelected = true; // Strategy Net Profit >= 5000 (OOS average 2000)

            var vm = Report(Results.Make(criteria.Save(criteria.AllUserCriterionsIsSelected)), null, false);

            Assert.Contains(vm.WFOItems, c => c.Name == "Out-of-Sample Net Profit");
            var table = vm.GetTableByWFOItems();
            Assert.Equal(3, table.Rows.Count); // the forecast run stays out of the table
            var oos = vm.WFOItems.Single(c => c.Name == "Out-of-Sample Net Profit");
            Assert.Equal(2000, oos.Avg);
            Assert.Equal("Fail", vm.OverallRobustnessResult);
            // IS and OOS cells get their own colours in the grid
            ICustomDataGridView grid = vm;
            Assert.NotEqual(grid.GetBackColor("In-Sample Net Profit"), grid.GetBackColor("Out-of-Sample Net Profit"));

            // a forecast run with no out-of-sample interval keeps its values in their own columns
            var noOOS = Report(Results.Make(forecastHasOOS: false), null, false);
            Assert.Equal(8000d, noOOS.WFOItems.Single(c => c.Name == "In-Sample Net Profit").ValuesForecast.Single());
        }

        [Fact]
        public void StrategyInfoLeavesOutAnInputWhoseValuesDoNotParseInTheCurrentCulture()
        {
            // the core's inputs of a report made on a machine with '.' decimals: Length 10...20 step 2, Ratio 0.5...1.5 step 0.25
            var inputs = CoreObject.Create("OptimizeManager.interop.IOptimazableInputContainer", new Dictionary<string, Func<object[], object>>
            {
                { "get_InputCount", a => 2u },
                { "get_IsSupportOptimization", a => 1 },
                { "get_IsInputOptimizable", a => 1 },
                { "get_InputValueType", a => (uint)a[0] == 0 ? 1 : 2 },
                { "get_InputName", a => (uint)a[0] == 0 ? "Length" : "Ratio" },
                { "GetInputValues", a => { bool length = (uint)a[0] == 0; a[1] = length ? "10" : "0.5"; a[2] = length ? "20" : "1.5"; a[3] = length ? "2" : "0.25"; return null; } },
                { "get_LocalCurrentValue", a => (uint)a[0] == 0 ? "10" : "0.5" },
            });
            var signals = CoreObject.Create("OptimizeManager.interop.IOptimizableSignalContainer", new Dictionary<string, Func<object[], object>>
            {
                { "get_SignalCount", a => 1 },
                { "get_SignalName", a => "MovAvg Cross LE" },
                { "get_SignalInputs", a => inputs },
            });
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR"); // ',' decimals
            try
            {
                Assert.Equal("MovAvg Cross LE Length (10...20, 2)", typeof(WFOReportVM).GetMethod("GetStrategyInfo").Invoke(null, new[] { signals }));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SavedReportFileGivesTheChartContext()
        {
            string file = Path.Combine(Path.GetTempPath(), "wfo-test.MCReport");
            File.WriteAllText(file,
                "<Storage><Context Name='MCReport'><Context Name='WFOptimizationReport'><Context Name='ChartContext'>" +
                "<Context Name='Chart_0'><Context Name='Series_0'><Context Name='DataSeries'><Context Name='Request'>" +
                "<Property Name='Symbol'>ESZ9</Property><Property Name='DataFeed'>CQG</Property></Context></Context></Context></Context>" +
                "<Context Name='Strategy'><Context Name='StrategyHelper'><Context Name='StrategyProperties'><Property Name='Currency'>1</Property>" +
                "</Context></Context></Context></Context></Context></Context></Storage>");

            var vm = Report(Results.Make(), file, true);

            Assert.EndsWith("Walk forward Optimization - ESZ9 - CQG", vm.Title);
            Assert.Equal(1, ORWizard.Helper.GlobalSettings.Instance.CurrencyCode);
            File.Delete(file);
        }

        [Fact]
        public void MatrixReportTablesTheRunsAgainstTheOutOfSampleSizes()
        {
            var criteria = new RobustnessManager(false, false, false);
            criteria.AllUserCriterions.First().IsSelected = true; // Strategy Net Profit >= 5000
            string robustness = criteria.Save(criteria.AllUserCriterionsIsSelected);
            // the core's cluster results: 2 run counts (5, 10) x 2 OOS sizes (10%, 20%), each cell a walk-forward result
            var matrix = CoreObject.Create("OptimizeManager.interop.IMOResults", new Dictionary<string, Func<object[], object>>
            {
                { "get_NumOfRunCount", a => 2u },
                { "get_NumOOSStepsCount", a => 2u },
                { "get_RobustenssPaprams", a => robustness },
                { "GetFWOReport", a =>
                    {
                        uint run = (uint)a[0], oos = (uint)a[1];
                        a[2] = 5 * (run + 1);
                        a[3] = 10 * (oos + 1);
                        return Results.Make(robustness, 1 + 2 * run + oos);
                    }
                },
            });
            var ctor = typeof(MatrixWFOReportVM).GetConstructors().Single(c => c.GetParameters().Length == 3);
            var vm = (MatrixWFOReportVM)ctor.Invoke(new[] { matrix, null, (object)false });

            Assert.Equal(4, vm.Reports.Count);
            var table = vm.ViewTableReports;
            Assert.Equal(new[] { "5", "10" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            // cells: the average OOS net profit (2000 x 1..4); the best, the worst and the lowest that passes the criteria
            Assert.Equal(8000, vm.ReportsSelectedCriterionMax);
            Assert.Equal(2000, vm.ReportsSelectedCriterionMin);
            Assert.Equal(6000, vm.ReportsSelectedCriterionMinPass);
        }

        [Fact]
        public void VirtualGridPaintsInSampleAndOutOfSampleCellsInTheReportColours()
        {
            var vm = Report(Results.Make(), null, false);
            using (var form = new Form { Width = 2400, Height = 300 })
            {
                // as the report control hosts it: the report is the grid's data context, its table view the data source
                var grid = new CustomDataGridView { Dock = DockStyle.Fill, DataContext = vm, DataSource = vm.WFOView };
                form.Controls.Add(grid);
                form.Show();
                Application.DoEvents();
                Assert.Equal(3, grid.RowCount);
                using (var bmp = new Bitmap(grid.Width, grid.Height))
                {
                    grid.DrawToBitmap(bmp, new Rectangle(0, 0, grid.Width, grid.Height));
                    foreach (var name in new[] { "In-Sample Net Profit", "Out-of-Sample Net Profit" })
                    {
                        var cell = grid.GetCellDisplayRectangle(grid.Columns[name].Index, 1, false);
                        Assert.Equal(vm.GetBackColor(name).ToArgb(), bmp.GetPixel(cell.Left + 2, cell.Top + 2).ToArgb());
                    }
                }
            }
        }
    }
}
