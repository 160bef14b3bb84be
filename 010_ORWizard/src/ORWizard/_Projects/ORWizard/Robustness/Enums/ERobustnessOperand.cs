/*
 * Five operand kinds, 0 to 4, which IRobustnessOperand reports through its Operand property.
 */
namespace ORWizard.Robustness.Enums
{
    public enum ERobustnessOperand
    {
        Number = 0,
        Diapasone = 1,
        Percent = 2,
        PercentInput = 3,
        Money = 4
    };
}
