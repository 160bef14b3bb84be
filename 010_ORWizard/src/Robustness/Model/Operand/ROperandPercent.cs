/*
 * Builds a percent-unit robustness operand whose parameters all share one value, range and
 * operation set, with one parameter per given input, or a single input-less parameter when no
 * inputs are given.
 */
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Interface;

using System.Collections.Generic;
using System.Linq;

namespace ORWizard.Robustness.Model.Operand
{
	public class ROperandPercent : ROperandBase
	{
		public override ERobustnessOperand Operand
		{
			// Reports PercentInput as soon as any parameter is bound to an input.
			get { return (Params.Any(p => p.Input != ERobustnessInput.None)) ? ERobustnessOperand.PercentInput : ERobustnessOperand.Percent; }
		}

		public override bool IsAll
		{
			get { return false; }
		}

		public ROperandPercent(double value, double min, double max, IEnumerable<ERobustnessOperation> operations, IEnumerable<ERobustnessInput> inputs = null)
		{
			var p = new List<RobustnessBaseParamIn>();

			if (inputs == null || !inputs.Any())
				p.Add(new RobustnessBaseParamIn(value, "%", min, max, operations));
			else
			{
				foreach (var input in inputs)
				{
					p.Add(new RobustnessBaseParamIn(value, "%", min, max, operations, input));
				}
			}

			Params = p;

		}

		public override IRobustnessOperand Copy()
		{
			// Rebuilds from the first parameter's settings; input-less parameters are left out of
			// the input list, so a copy of an operand without inputs again gets a single
			// parameter.
			return new ROperandPercent(
				(double)Params.ElementAt(0).Value,
				Params.ElementAt(0).Min,
				Params.ElementAt(0).Max,
				Params.ElementAt(0).Operations.Select(o => o.Operation).ToArray(),
				Params.Where(pI => pI.Input != ERobustnessInput.None).Select(pI => pI.Input).ToList());
		}
	}
}
