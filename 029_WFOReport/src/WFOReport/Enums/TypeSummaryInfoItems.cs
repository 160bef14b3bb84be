/*
 * Names the kinds of summary information items, with None as the default value.
 */
namespace WFOReport.Enums
{
    public enum TypeSummaryInfoItems
    {
        None,

        BaseFunction,

        RobustnessCriterion,

        OverallRobustness
    }
}
