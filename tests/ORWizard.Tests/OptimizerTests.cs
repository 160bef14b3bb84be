using System;
using System.Collections.Generic;
using System.Linq;
using ORWizard.Model;
using Xunit;

namespace ORWizard.Tests
{
    public class OptimizerTests
    {
        // Init(ref IOptimizeManager) of a wizard part, the manager typed as the wizard's own interface
        static void Init(object part, object manager)
        {
            // The method is found by name and parameter count because its parameter is the
            // wizard's own interface type, which cannot be named here. The one-element array
            // carries the ref argument.
            part.GetType().GetMethods().Single(m => m.Name == "Init" && m.GetParameters().Length == 1).Invoke(part, new[] { manager });
        }

        // GA settings object of the core: its state is the settings
        static object GAProperties(string kind, Dictionary<string, object> state)
        {
            // SetPopulationSize is answered explicitly because it takes two arguments, so it can
            // record CountModel next to the size. Everything else reads and writes the state by
            // the get/set convention.
            return CoreObject.Create(state, new Dictionary<string, Func<object[], object>>
            {   // the second argument says how the core uses the size (EParamOptimizationCountModel)
                { "SetPopulationSize", a => { state["PopulationSize"] = a[0]; state["CountModel"] = a[1]; return null; } },
            }, "OptimizationAlgoritms.interop." + kind);
        }

        static Dictionary<string, object> GAState(uint population)
        {
            // Enum-typed values such as ConvergenceType are stored as numbers, and the proxy
            // converts them on the way out.
            return new Dictionary<string, object>
            {
                { "PopulationSize", population }, { "CrossOverProbability", 0.9 }, { "MutationProbability", 0.1 },
                { "ConvergenceType", 0 }, { "GenerationCount", 50u }, { "MinGenerationCount", 10u }, { "ConvergenceRate", 0.01 },
                { "EnableElitism", true }, { "ReplacementScheme", 0 }, { "OffspringNumber", 4u },
            };
        }

        [Fact]
        public void GeneticOptimalParametersAreCalculatedByTheCoreAndWrittenBack()
        {
            // The two settings objects keep separate states, which lets the test show that saving
            // touches only the simple GA one, while the incremental size stays at 80.
            Dictionary<string, object> basicState = GAState(100), incrementalState = GAState(80);
            var basic = GAProperties("ISimpleGAProperties", basicState);
            var incremental = GAProperties("IIncrementaGAProperties", incrementalState);
            var core = new Dictionary<string, object>
            {
                { "MaxOffspringNumber", 8u }, { "OptAlgorithmGroup", 0 }, { "CurrentAlgorithm", 0 }, { "IsCustomParams", true },
            };
            var manager = CoreObject.Create(core, new Dictionary<string, Func<object[], object>>
            {
                { "GetAlgorithmProperties", a => Convert.ToInt32(a[0]) == 0 ? basic : incremental },
                {   // the core works out the optimal GA settings
                    "CalculateOptimalParams", a =>
                    {
                        // These are the values the wizard has to read back after asking for
                        // optimal parameters: 100 becomes 40 and 50 becomes 25.
                        basicState["PopulationSize"] = 40u;
                        basicState["GenerationCount"] = 25u;
                        return true;
                    }
                },
            }, "OptimizeManager.interop.IOptimizeManager", "OptimizeManager.interop.IOptAlgorithmProps",
               "OptimizeManager.interop.IGAOptAlgorithmPropertiesSelector");

            var method = new OptimizeMethod();
            Init(method, manager);
            // With OptAlgorithmGroup 0 the method starts as exhaustive. PopulationSize comes from
            // the simple GA state and MaxOffSpringConst from the manager's state.
            Assert.True(method.IsExhaustive);
            Assert.Equal(100u, method.PopulationSize);
            Assert.Equal(8u, method.MaxOffSpringConst);

            // Switching to optimal has to clear IsCustomParams and pull in the sizes the core
            // recalculated.
            method.IsGenetic_Optimal = true;
            Assert.Equal(false, core["IsCustomParams"]);
            Assert.Equal(40u, method.PopulationSize);
            Assert.Equal(25u, method.GenerationCount);

            // Saving has to write the genetic group, keep the optimal 40, and pass CountModel 0
            // while leaving the incremental settings alone.
            method.SaveToContainer(true);
            Assert.Equal(1, Convert.ToInt32(core["OptAlgorithmGroup"])); // AG_Genetic
            Assert.Equal(40u, basicState["PopulationSize"]);
            Assert.Equal(0u, basicState["CountModel"]); // POCM_NotUsed: the core keeps its optimal sizes
            Assert.Equal(80u, incrementalState["PopulationSize"]);
        }

        [Fact]
        public void CustomFitnessFunctionIsReadCheckedByTheCoreAndSelected()
        {
            // CriteriaCategory 1 makes the custom script visible from the start, and CriteriaCount
            // 2 yields the two names below.
            var core = new Dictionary<string, object>
            {
                { "CriteriaCount", 2u }, { "CriteriaCategory", 1 }, { "CFF", "return NetProfit / MaxDrawdown;" },
                { "IsUseLimits", false }, { "Limits", 10000 },
            };
            var manager = CoreObject.Create(core, new Dictionary<string, Func<object[], object>>
            {
                { "GetCriterionName", a => (uint)a[0] == 0 ? "Net Profit" : "Max Drawdown" },
                { "GetCurrentOptCriterion", a => { a[0] = 1; return 0u; } },
                { "SetCurrentOptCriterion", a => { core["Criterion"] = a[0]; core["Functor"] = a[1]; return null; } },
                {   // the core compiles the script: names it does not know are errors
                    "VerifyCFF", a =>
                    {
                        // Words are split on space, ';' and '/', and the first word that is not
                        // return or one of the two known names is unknown. For "return NetProfit /
                        // Drawdown;" that word is "Drawdown".
                        var unknown = ((string)a[0]).Split(' ', ';', '/').FirstOrDefault(w => w != "" && w != "return" && w != "NetProfit" && w != "MaxDrawdown");
                        // a[1] is the out error text, and it is empty when the script passes.
                        a[1] = unknown == null ? "" : "Unknown identifier: " + unknown;
                        return unknown == null;
                    }
                },
            }, "OptimizeManager.interop.IOptimizeManager", "OptimizeManager.interop.IOptCriteries");

            var criterions = new Criterions();
            Init(criterions, manager);
            // Only the first two entries are compared, so the list may hold more than the core's
            // names.
            Assert.Equal(new[] { "Net Profit", "Max Drawdown" }, criterions.LCriterions.Take(2));
            Assert.True(criterions.IsViewCustomCriteria);
            Assert.Equal("return NetProfit / MaxDrawdown;", criterions.CriteriaScript);

            string error;
            Assert.True(criterions.IsVerifyCFF(out error));
            criterions.CriteriaScript = "return NetProfit / Drawdown;";
            Assert.False(criterions.IsVerifyCFF(out error));
            Assert.Equal("Unknown identifier: Drawdown", error);

            criterions.SaveToContainer(true);
            Assert.Equal(1, Convert.ToInt32(core["CriteriaCategory"])); // eCC_Custom
            // The functor 1 read from GetCurrentOptCriterion comes back unchanged.
            Assert.Equal(1, Convert.ToInt32(core["Functor"]));          // eCFT_Greater: maximal
        }
    }
}
