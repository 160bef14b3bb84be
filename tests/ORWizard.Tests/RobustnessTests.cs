using System.IO;
using System.Linq;
using ORWizard.ViewModel;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Model;
using ORWizard.Robustness.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ORWizard.Tests
{
    /// <summary>
    /// These tests write real files under the product data paths, and the assembly-wide setting
    /// above keeps them from running at the same time.
    /// </summary>
    public class RobustnessTests
    {
        static readonly string Dir = ProductPathInfo.ProductPathInfo.RobustnessDataPath;
        static readonly string UserFile = Path.Combine(ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, "RobustnessUserCriterions.json");

        [Fact]
        public void CriteriaSetsAreSavedLoadedRenamedAndDeletedAsJson()
        {
            // Files left by an earlier run are removed so the listing and the rename start clean.
            // File.Delete does not throw when a file is missing.
            Directory.CreateDirectory(Dir);
            foreach (var f in new[] { "Set A", "Set B" })
                File.Delete(Path.Combine(Dir, f + ".json"));

            // the user's criteria are written as JSON when the manager closes and read back by the next one
            var first = new RobustnessManager(false, false, true);
            var criterion = first.AllUserCriterions.First();
            criterion.IsSelected = true;
            criterion.Operand.SelectedParam.Value = 1234;
            // and a criterion the user made, not among the defaults
            first.RobustnessNewCriterionCommand.Execute(null);
            var made = first.AllUserCriterions.Last();
            var profitFactor = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.ProfitFactor);
            made.Criterion = profitFactor.ECriterion;
            made.Operand = profitFactor.Operands.First();
            made.Operand.SelectedParam = made.Operand.Params.First();
            // Dispose writes the user file, so the second manager has to be created after it.
            first.Dispose();
            var second = new RobustnessManager(true, false, false);
            var loaded = second.AllUserCriterions.Single(c => c.Description == criterion.Description);
            Assert.True(loaded.IsSelected);
            Assert.Equal(1234, loaded.Operand.SelectedParam.Value);
            Assert.Contains(second.AllUserCriterions, c => c.Description == made.Description);

            // a named set in the robustness folder: listed, renamed (saved under the new name), deleted
            File.Copy(UserFile, Path.Combine(Dir, "Set A.json"));
            // A new manager is needed to list the set copied in above.
            var manager = new RobustnessManager(false, false, false);
            Assert.Contains("Set A", manager.LSettings);
            manager.RenameSettings("Set A", "Set B");
            // The saved file takes its name from the selected entry, so the index is looked up
            // after the rename.
            manager.SelectedLoadedSettings = manager.LSettings.ToList().IndexOf("Set B");
            manager.RobustnessSaveSettingsCommand.Execute(null);
            manager.RobustnessRemoveSettingsCommand.Execute("Set A");
            Assert.True(File.Exists(Path.Combine(Dir, "Set B.json")));
            Assert.DoesNotContain("Set A", manager.LSettings);
            manager.RobustnessRemoveSettingsCommand.Execute("Set B");
            Assert.False(File.Exists(Path.Combine(Dir, "Set B.json")));
        }

        [Fact]
        public void SelectedCriteriaTravelAsTheOptimizerString()
        {
            var manager = new RobustnessManager(false, false, false);
            foreach (var c in manager.AllUserCriterions.Take(2))
                c.IsSelected = true;
            string settings = manager.Save(manager.AllUserCriterionsIsSelected);

            var report = new RobustnessManager(settings, false, true, false, false);
            // The sequences are compared, so the round trip through the string must keep the order
            // as well as the members.
            Assert.Equal(manager.AllUserCriterionsIsSelected.Select(c => c.Description),
                         report.AllUserCriterionsIsSelected.Select(c => c.Description));
        }

        [Fact]
        public void PassedCriterionFollowsItsOperation()
        {
            var manager = new RobustnessManager(false, false, false);
            var netProfit = manager.AllUserCriterions.First(); // Strategy Net Profit >= 5000
            // This relies on the first default being "Net Profit >= 5000": 6000 passes, 4000
            // fails, and NaN fails because every comparison with NaN is false.
            Assert.True(netProfit.GetIsPassedRobustness(new[] { 6000d }));
            Assert.False(netProfit.GetIsPassedRobustness(new[] { 4000d }));
            Assert.False(netProfit.GetIsPassedRobustness(new[] { double.NaN }));
        }
    }

    public class WizardTests
    {
        [Fact]
        public void WizardWithoutHostCountsTheDemoCombinations()
        {
            var vm = new OptimizeStepVM();
            vm.Init();
            Assert.Equal(4, vm.Inputs.Count);
            Assert.Equal(121m, vm.OverallCombinations);
        }
    }
}
