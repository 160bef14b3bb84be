using System.Collections.Generic;
using BrineLia;
using ORWizard.Properties;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Interface;

namespace ORWizard.Robustness.Model.Operand
{
	/// <summary>
	/// Base of the operands: the parameters a criterion is compared with and the one selected
	/// </summary>
	public abstract class ROperandBase : Notify, IRobustnessOperand
	{
		public abstract ERobustnessOperand Operand { get; }

		public abstract bool IsAll { get; }

		public IEnumerable<RobustnessBaseParamIn> Params { get; protected set; }

		private RobustnessBaseParamIn _selectedParam;
		public RobustnessBaseParamIn SelectedParam
		{
			get { return _selectedParam; }
			set
			{
				_selectedParam = value;
				OnPropertyChanged(() => SelectedParam);
			}
		}

		public string ViewDesc
		{
			get { return Resources.ResourceManager.GetString(Operand.ToString()); }
		}

		public abstract IRobustnessOperand Copy();
	}
}
