/*
 * Code-behind for a multi-objective runs control whose hyperlink click handler opens the MOUri
 * resource through the shell, doing nothing when that resource is blank.
 */
using System.Windows;

namespace ORWizard.ViewElements.MO
{
	using ORWizard.Settings;

	/// <summary>
	/// Interaction logic for OptimizeMORunsControl.xaml
	/// </summary>
	public partial class OptimizeMORunsControl
	{
		public OptimizeMORunsControl()
		{
			this.InitializeComponent();
		}

		private void hyperMatrix_Click(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(Properties.Resources.MOUri))
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Properties.Resources.MOUri));
			}
		}
	}
}
