/*
 * Four robustness inputs; None is 0, the value a default-initialized field takes.
 */
namespace ORWizard.Robustness.Enums
{
    public enum ERobustnessInput
    {
        None = 0,
        TotalProfit = 1,
        ProfitableRunTotal = 2,
        NetProfit = 3
    };
};
