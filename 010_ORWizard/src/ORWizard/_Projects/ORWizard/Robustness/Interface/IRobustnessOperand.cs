/*
 * Describes an operand of a robustness rule: its kind, the parameters it offers, the selected one,
 * an all-parameters flag, a display text and a way to copy it.
 */
using System.Collections.Generic;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Model;

namespace ORWizard.Robustness.Interface
{
    public interface IRobustnessOperand
    {
        ERobustnessOperand Operand { get; }
        IEnumerable<RobustnessBaseParamIn> Params { get; }

        RobustnessBaseParamIn SelectedParam { get; set; }

        bool IsAll { get; }
        
        string ViewDesc { get; }

        IRobustnessOperand Copy();
    }
}
