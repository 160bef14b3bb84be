/*
 * Ten robustness criteria numbered 0 to 9; the values are explicit, so reordering the lines
 * changes no member's value.
 */
namespace ORWizard.Robustness.Enums
{
    public enum ERobustnessCriterion
    {
        StrategyNetProfit = 0,
        Efficiency = 1,
        NumOfProfitableRuns = 2,
        SingleRunContribution = 3,
        MaxDDAnySingleRun = 4,
        CustomFitnessFunction = 5,
        ProfitFactor = 6,
        NetProfit = 7,
        MaxDrawDown = 8,
        NumberOfTrades = 9
    };
}
