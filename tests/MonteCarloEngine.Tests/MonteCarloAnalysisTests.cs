using System;
using System.IO;
using System.Linq;
using System.Threading;
using MonteCarloEngine;
using OxyPlot.Series;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonteCarloEngine.Tests
{
    public class MonteCarloAnalysisTests
    {
        /// <summary>
        /// Net profit is 0 (100 - 50 + 200 - 300 + 50), and the losses total -350.
        /// </summary>
        static readonly double[] Trades = { 100, -50, 200, -300, 50 };

        // as MonteCarloActivator.StartWnd joins the view-model to the trade list
        static MonteCarloViewModel StartAnalysis(double[] trades)
        {
            var vm = new MonteCarloViewModel();
            vm.CurrencySign = "$";
            vm.BaseEquityCurve = new EquityCurve(trades, 10000);
            return vm;
        }

        /// <summary>
        /// Simulations run in the background; waits for up to 30 s (600 × 50 ms).
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done(), "the simulations did not complete");
        }

        [Fact]
        public void ShuffledAnalysisGivesDrawdownStatisticsOfReorderedTrades()
        {
            var vm = StartAnalysis(Trades);
            vm.SettingsS.NumberOfSimulations = 100;
            // as the window's RunAnalysisShuffled command does
            vm.ResetS();
            vm.GenerateShuffled();
            vm.CheckAnalysisGraphics();
            vm.RunSEnabled = false;
            // ShuffledRows is assigned only when the run has finished.
            WaitFor(() => vm.ShuffledRows != null);

            Assert.Equal(100, vm.ProgressS);
            // every order of these trades loses -300 at least once and at most all losses (-350) in a row
            foreach (var row in vm.ShuffledRows)
                Assert.InRange(row.Value, -350, -300);
            var curves = vm.ShuffledModel.Series.OfType<LineSeries>().ToList();
            Assert.Equal(101, curves.Count); // the simulations and the base curve
            Assert.All(curves, c => Assert.Equal(0, c.Points.Last().Y)); // reordering keeps the net profit

            vm.SelectedTab = (int)AnalysisType.eShuffled;
            Assert.True(vm.CopyEnabled);
            string csv = Path.Combine(Path.GetTempPath(), "mc_shuffled.csv");
            vm.SaveAs(csv, MonteCarloViewModel.SaveAsType.eSaveAsCSV);
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal("Statistic,Value ($)", lines[0]);
            // A header plus three statistic rows.
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("Max Drawdown,-3", lines[1]);
        }

        [Fact]
        public void DistributedAnalysisGivesPercentilesOfEachStatistic()
        {
            var vm = StartAnalysis(Trades);
            vm.SettingsD.NumberOfSimulations = 200;
            vm.ResetD();
            vm.GenerateDistributed();
            vm.CheckAnalysisGraphics();
            WaitFor(() => vm.DistributionRows != null);

            var rows = vm.DistributionRows;
            // With 200 simulations, every percent from 1 to 100 gets a row.
            Assert.Equal(Enumerable.Range(1, 100).Select(i => (uint)i), rows.Select(r => r.Percent));
            for (int s = 0; s < MonteCarloViewModel.StatisticsNames.Length; s++)
                for (int i = 1; i < rows.Count; i++)
                    Assert.True(rows[i].Values[s] >= rows[i - 1].Values[s]); // percentiles of sorted values
            Assert.InRange(rows[0].Values[0], -1500, 1000); // 5 draws of -300..200
            Assert.InRange(rows[99].Values[0], rows[0].Values[0], 1000);

            vm.SelectedTab = (int)AnalysisType.eDistributed;
            string csv = Path.Combine(Path.GetTempPath(), "mc_distributed.csv");
            vm.SaveAs(csv, MonteCarloViewModel.SaveAsType.eSaveAsCSV);
            string[] lines = File.ReadAllLines(csv);
            // A header plus 100 percentile rows.
            Assert.Equal(101, lines.Length);
            Assert.StartsWith("Percent,Net Profit,", lines[0]);
            Assert.StartsWith("100,", lines[100]);
        }

        [Fact]
        public void FewSimulationsGiveOnePercentilePerSimulation()
        {
            var vm = StartAnalysis(Trades);
            vm.SettingsD.NumberOfSimulations = 10;
            vm.SettingsD.NumberOfTrades = 0.4; // 2 of the 5 trades per simulation
            vm.GenerateDistributed();
            vm.CheckAnalysisGraphics();
            WaitFor(() => vm.DistributionRows != null);

            // With only 10 simulations, the percents step by 10.
            Assert.Equal(new uint[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 }, vm.DistributionRows.Select(r => r.Percent));
            // Two draws of -300..200 span -600..400.
            Assert.All(vm.DistributionRows, r => Assert.InRange(r.Values[0], -600, 400));
        }

        [Fact]
        public void EquityCurveStatistics()
        {
            // The running equity is 100, 150, 120, 100, 40, 40, 80. The winners are 100, 50, 40
            // (190), the losers -30, -20, -60 (-110), and one trade is 0. The win runs are 2 and 1
            // (average 1.5), and the loss run is 3.
            var c = new EquityCurve(new double[] { 100, 50, -30, -20, -60, 0, 40 }, 10000);
            Assert.Equal(80, c.TotalNetProfit);
            Assert.Equal(190, c.GrossProfit);
            Assert.Equal(-110, c.GrossLoss);
            Assert.Equal(190.0 / 110, c.ProfitFactor, 10);
            Assert.Equal(new[] { 3, 3, 1 }, new[] { c.TotalWinners, c.TotalLosers, c.EvenTrades });
            Assert.Equal(new double[] { 100, -60 }, new[] { c.LargestWin, c.LargestLoss });
            Assert.Equal(190.0 / 3, c.AverageWin, 10);
            Assert.Equal(-110.0 / 3, c.AverageLoss, 10);
            Assert.Equal(new[] { 2, 3 }, new[] { c.MaxSequentialWins, c.MaxSequentialLosses });
            Assert.Equal(1.5, c.AvgNoSequentialWins);
            Assert.Equal(3, c.AvgNoSequentialLoss);
            Assert.Equal(-110, c.MaxDrawdown); // from the 150 peak down to 40
            // With no losing trade, the profit factor is 1.0 rather than a division by zero.
            Assert.Equal(1.0, new EquityCurve(new double[] { 10, 20 }, 0).ProfitFactor); // no loss
        }

        [Fact]
        public void LongCurveIsDrawnGranulatedKeepingTheDrawdownTrough()
        {
            // 999 gains of 10 and a single -5000 at trade 500.
            var trades = Enumerable.Range(0, 1000).Select(i => i == 500 ? -5000.0 : 10.0).ToArray();
            var vm = StartAnalysis(trades);
            var points = vm.GraphModel.Series.OfType<LineSeries>().Single().Points;
            Assert.InRange(points.Count, 150, 210); // default granulation factor 200
            Assert.Contains(points, p => p.X > 400 && p.Y == vm.BaseEquityCurve.MinDrawdownPoint); // the trough after trade 500
            Assert.Equal(vm.BaseEquityCurve.TotalNetProfit, points.Last().Y);
        }
    }
}
