using System;
using System.Runtime.Serialization;
using ORWizard.Robustness.Enums;

namespace ORWizard.Robustness.Model.SerializeModel
{
    [DataContract]
    public class RobustnessUserCriterionSerialize
    {
        [DataMember]
        public ERobustnessCriterion Criterion { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IsSelected { get; set; }
        [DataMember]
        public bool IsView { get; set; }
        [DataMember]
        public RobustnessOperandSerialize Operand { get; set; }
    }
}
