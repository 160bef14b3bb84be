using ORWizard.Robustness.Enums;

namespace WFOReport.Helper
{
    /// <summary>Key of the values a robustness criterion is checked on: criterion, operand and input.</summary>
    public class RBTypesHelper
    {
        public ERobustnessCriterion Criterion { get; set; }
        public ERobustnessOperand Operand { get; set; }
        public ERobustnessInput Input { get; set; }

        public bool Compare(RBTypesHelper other)
        {
            return other != null && Criterion == other.Criterion && Operand == other.Operand && Input == other.Input;
        }
    }
}
