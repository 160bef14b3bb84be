/*
 * Data contract that persists one operand: its ERobustnessOperand kind, an array of serialized
 * parameters, an integer indexParam and the IsAll flag. Only the members marked DataMember are
 * written.
 */
using System.Runtime.Serialization;
using ORWizard.Robustness.Enums;

namespace ORWizard.Robustness.Model.SerializeModel
{
    [DataContract]
    public class RobustnessOperandSerialize
    {
        [DataMember]
        public ERobustnessOperand Operand { get; set; }
        [DataMember]
        public RobustnessBaseParamInSerialize[] Params { get; set; }
        [DataMember]
        public int indexParam { get; set; }
        [DataMember]
        public bool IsAll { get; set; }
    }
}
