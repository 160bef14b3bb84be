/*
 * A serializable record for a single robustness parameter, written and read through the
 * data-contract serializer. It holds the parameter's current value, its name and min/max bounds,
 * the allowed operations with the index of the chosen one, and its input kind.
 */
using ORWizard.Robustness.Enums;
using System.Runtime.Serialization;

namespace ORWizard.Robustness.Model.SerializeModel
{
    [DataContract()]
    public class RobustnessBaseParamInSerialize
    {
        [DataMemberAttribute()]
        public double Value { get; set; }

        [DataMemberAttribute()]
        public string Name { get; set; }

        [DataMemberAttribute()]
        public double Min { get; set; }

        [DataMemberAttribute()]
        public double Max { get; set; }

        [DataMemberAttribute()]
        public ERobustnessOperation[] Operations { get; set; }

        [DataMemberAttribute()]
        public int OperationIndexSelected { get; set; }

        [DataMemberAttribute()]
        public ERobustnessInput Input { get; set; }
    }
}
