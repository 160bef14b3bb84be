/*
 * Dialog window for the robustness settings held by the RobustnessManager set as DataContext.
 * IsSelectedLoadedSettings is recomputed from two sources: changes to SettingsSelectedIndex, and
 * the manager's IsLoadedSettingsAny notifications, subscribed whenever DataContext changes. The
 * rename command moves the setting's JSON file in RobustnessDataPath and then renames it in the
 * manager. The remove command asks for confirmation and hands off to the manager. Load,
 * double-click, Cancel and Escape close the dialog through DialogResult.
 */
using ORWizard.Robustness.ViewModel;
using ORWizard.Robustness.Model;
using BrineLia.SyraRia;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using VisualLibrary.Converters;
using BrineLia;
using System.IO;
using ProductPathInfo;

namespace ORWizard.Robustness.View
{
	public partial class RobustnessSettingsView : Window
	{
		public static readonly DependencyProperty SettingsSelectedIndexProperty = DependencyProperty.Register("SettingsSelectedIndex", typeof(int), typeof(RobustnessSettingsView), new UIPropertyMetadata(0, SettingsSelectedIndexPropertyChanged));
		public int SettingsSelectedIndex
		{
			get { return (int)GetValue(SettingsSelectedIndexProperty); }
			set { SetValue(SettingsSelectedIndexProperty, value); }
		}
		/// <summary>
		/// An index of -1 means nothing is selected. If DataContext is not a RobustnessManager, the
		/// flag is left as it was.
		/// </summary>
		static void SettingsSelectedIndexPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			RobustnessSettingsView window = obj as RobustnessSettingsView;
			if (window == null)
				return;
			RobustnessManager manager = window.DataContext as RobustnessManager;
			if (manager != null)
				window.IsSelectedLoadedSettings = window.SettingsSelectedIndex > -1 && manager.LSettings.Any();
		}

		public static readonly DependencyProperty IsSelectedLoadedSettingsProperty = DependencyProperty.Register("IsSelectedLoadedSettings", typeof(bool), typeof(RobustnessSettingsView), new UIPropertyMetadata(false));
		public bool IsSelectedLoadedSettings
		{
			get { return (bool)GetValue(IsSelectedLoadedSettingsProperty); }
			set { SetValue(IsSelectedLoadedSettingsProperty, value); }
		}

		public static readonly DependencyProperty RNameViewWidthProperty = DependencyProperty.Register("RNameViewWidth", typeof(double), typeof(RobustnessSettingsView), new UIPropertyMetadata(100.0));
		public double RNameViewWidth
		{
			get { return (double)GetValue(RNameViewWidthProperty); }
			set { SetValue(RNameViewWidthProperty, value); }
		}

		public RobustnessSettingsView()
			: base()
		{
			InitializeComponent();
			ButtonsHidder.CreateHidder(this);
			DataContextChanged += new DependencyPropertyChangedEventHandler(RobustnessSettingsView_DataContextChanged);
		}

		/// <summary>
		/// Moves the handler from the old manager to the new one, so a replaced manager no longer
		/// drives this view.
		/// </summary>
		private void RobustnessSettingsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is RobustnessManager)
				(e.OldValue as RobustnessManager).PropertyChanged -= new PropertyChangedEventHandler(RobustnessManager_PropertyChanged);
			if (e.NewValue is RobustnessManager)
				(e.NewValue as RobustnessManager).PropertyChanged += new PropertyChangedEventHandler(RobustnessManager_PropertyChanged);
		}
		void RobustnessManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RobustnessManager rbManager = sender as RobustnessManager;
			// The property name is resolved from an expression, so only IsLoadedSettingsAny
			// changes are acted on.
			if (rbManager != null && e.PropertyName == BrineLia.Notify.GetPropertyName<bool>(() => rbManager.IsLoadedSettingsAny))
				IsSelectedLoadedSettings = SettingsSelectedIndex > -1 && rbManager.IsLoadedSettingsAny;
		}

		/// <summary>
		/// Each read builds a new command. The parameter is the current name of the setting, and
		/// blank or null names do nothing.
		/// </summary>
		public ICommand RobustnessSaveSettingsAsCommand
		{
			get
			{
				return
					new BaseCommand(delegate(object obj)
					{
						RobustnessManager robustnessManager = DataContext as RobustnessManager;
						if (robustnessManager != null && obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
						{
							string nameSettings = obj.ToString();
							RobustnessSaveDialogView robustnessSaveView = new RobustnessSaveDialogView(
								obj.ToString(),
								robustnessManager.LSettings.Where(delegate(string s)
								{
									return s != nameSettings;
								}).ToList()
							)
							{
								Title = ORWizard.Properties.Resources.RobustnessSettings
							};
							robustnessSaveView.Owner = this;
							if (robustnessSaveView.ShowDialog() == true)
							{
								// Example: renaming "A" to "B" maps RobustnessDataPath/A.json to
								// RobustnessDataPath/B.json.
								string file = Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, string.Format("{0}.json", nameSettings));
								string newFile = Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, string.Format("{0}.json", robustnessSaveView.SettingsName));
								// Keeping the same name changes nothing. If the old file is
								// missing, the manager is still renamed.
								if (file != newFile)
								{
									if (File.Exists(file))
									{
										// File.Move fails when the destination already exists, so
										// any file with the new name is deleted first. Errors from
										// that delete are ignored.
										try { if (File.Exists(newFile)) File.Delete(newFile); }
										catch (Exception) {}
										File.Move(file, newFile);
									}
									robustnessManager.RenameSettings(nameSettings, robustnessSaveView.SettingsName);
									// Refreshes the list so it shows the renamed entry.
									ListSettings.Items.Refresh();
								}
							}
						}
					});
			}
		}

		public ICommand RobustnessRemoveCommand
		{
			get
			{
				return
					new BaseCommand(delegate(object obj)
					{
						RobustnessManager robustnessManager = DataContext as RobustnessManager;
						if (robustnessManager != null && obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
						{
							string nameSettings = obj.ToString();
							MessageBoxResult result =
								MessageBox.Show(this, string.Format(ORWizard.Properties.Resources.MsgQuestionDeleteRobustnessSettings, nameSettings), ORWizard.Properties.Resources.RobustnessSettings, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
							if (result == MessageBoxResult.Yes)
							{
								robustnessManager.RobustnessRemoveSettingsCommand.Execute(nameSettings);
								ListSettings.Items.Refresh();
								// Resetting to -1 fires SettingsSelectedIndexPropertyChanged,
								// which sets IsSelectedLoadedSettings to false now that the
								// removed item is gone.
								SettingsSelectedIndex = -1;
							}
						}
					});
			}
		}

		private void Load_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog and returns true to the
			// caller.
			this.DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void Hyperlink_KeyDown(object sender, KeyEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			// Space runs the hyperlink's command, but only when CanExecute allows it for the same
			// parameter.
			if (hyperlink != null && e.Key == Key.Space && hyperlink.Command.CanExecute(hyperlink.CommandParameter))
			{
				hyperlink.Command.Execute(hyperlink.CommandParameter);
			}
		}

		protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.DialogResult = true;
		}

		private void ListSettings_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The name column follows the list's width minus 75; for example, a list 300 wide
			// gives 225.
			RNameViewWidth = ListSettings.ActualWidth - 75;
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape has the same effect as Cancel.
			if (e.Key == Key.Escape)
				DialogResult = false;
		}
	}
}
