/*
 * Code-behind for a multi-objective options control whose hyperlink click handler opens the MOUri
 * resource through the shell, doing nothing when that resource is blank.
 */
using ORWizard.Settings;

using System.Windows;

namespace ORWizard.ViewElements.MO
{
	/// <summary>
	/// Interaction logic for OptimizeMOOOSControl.xaml
	/// </summary>
	public partial class OptimizeMOOOSControl
	{
		// MOOOS
		public OptimizeMOOOSControl()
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
