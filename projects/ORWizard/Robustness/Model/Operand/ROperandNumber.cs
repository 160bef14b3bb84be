using System.Collections.Generic;
using System.Linq;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Interface;

namespace ORWizard.Robustness.Model.Operand
{
	/// <summary>
	/// Apply to a plain number
	/// </summary>
	public class ROperandNumber : ROperandBase
	{
		public override ERobustnessOperand Operand
		{
			get { return ERobustnessOperand.Number; }
		}

		public override bool IsAll
		{
			get { return false; }
		}

		public ROperandNumber(string name, double value, double min, double max, IEnumerable<ERobustnessOperation> operations)
		{
			Params = new List<RobustnessBaseParamIn> { new RobustnessBaseParamIn(value, name, min, max, operations, ERobustnessInput.None) };
		}

		public override IRobustnessOperand Copy()
		{
			var p = Params.ElementAt(0);
			return new ROperandNumber(p.Name, p.Value, p.Min, p.Max, p.Operations.Select(o => o.Operation).ToArray());
		}
	}
}
