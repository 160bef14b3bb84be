/*
 * Five comparisons, 0 to 4, each paired by its trailing comment with a C# operator.
 */
namespace ORWizard.Robustness.Enums
{
    public enum ERobustnessOperation
    {
        More = 0, // >
        Less = 1, // <
        Equally = 2, // ==
        MoreEqually = 3, // >=
        LessEqually = 4 // <=
    };
}
