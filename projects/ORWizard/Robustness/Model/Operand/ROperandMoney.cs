using System.Collections.Generic;
using System.Linq;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Interface;

namespace ORWizard.Robustness.Model.Operand
{
	/// <summary>
	/// Apply to an amount of money
	/// </summary>
	public class ROperandMoney : ROperandBase
	{
		public override ERobustnessOperand Operand
		{
			get { return ERobustnessOperand.Money; }
		}

		public override bool IsAll
		{
			get { return false; }
		}

		public ROperandMoney(double value, double min, double max, IEnumerable<ERobustnessOperation> operations)
		{
			Params = new List<RobustnessBaseParamIn> { new RobustnessBaseParamIn(value, string.Empty, min, max, operations, ERobustnessInput.None) };
		}

		public override IRobustnessOperand Copy()
		{
			var p = Params.ElementAt(0);
			return new ROperandMoney(p.Value, p.Min, p.Max, p.Operations.Select(o => o.Operation).ToArray());
		}
	}
}
