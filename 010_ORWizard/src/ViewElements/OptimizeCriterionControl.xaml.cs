using System.Windows;

namespace ORWizard.ViewElements
{
	/// <summary>
	/// Interaction logic for OptimizeCriterionControl.xaml
	/// </summary>
	public partial class OptimizeCriterionControl
	{
		public OptimizeCriterionControl()
		{
			InitializeComponent();
		}
	}
}
