/*
 * Settings dialog window that takes a SettingsVM as its data context and closes with a true or
 * false dialog result from its OK and Cancel buttons.
 */
using System.Windows;
using System.Windows.Controls;
using WFOReport.ViewModel;
using BrineLia.SyraRia;

namespace WFOReport.View
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	public partial class SettingsView : Window
	{
		public static readonly DependencyProperty TabSelectedProperty = DependencyProperty.Register(
																					"TabSelected",
																					typeof(int),
																					typeof(SettingsView),
																					new UIPropertyMetadata(0));

		public int TabSelected
		{
			get { return (int)GetValue(TabSelectedProperty); }
			set { SetValue(TabSelectedProperty, value); }
		}

		public SettingsView()
		{
			this.Init();
		}

		public SettingsView(SettingsVM vm)
		{
			this.Init();
			// Set after Init, so the elements built by InitializeComponent inherit vm as their
			// data context.
			this.DataContext = vm;
		}

		private void Init()
		{
			this.InitializeComponent();
			ButtonsHidder.CreateHidder(this);
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog, which then returns this
			// value.
			this.DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
