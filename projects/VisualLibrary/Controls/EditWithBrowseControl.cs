using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VisualLibrary.Controls
{
	/// <summary>A folder path: a text box and a browse button that opens the folder dialog.</summary>
	public class EditWithBrowseControl : ContentControl
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditWithBrowseControl),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public EditWithBrowseControl()
		{
			var text = new TextBox();
			text.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			var browse = new Button { Content = "...", MinWidth = 24, Margin = new Thickness(2, 0, 0, 0) };
			browse.Click += (s, e) =>
			{
				using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = Text })
				{
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						Text = dialog.SelectedPath;
				}
			};
			var panel = new DockPanel();
			DockPanel.SetDock(browse, Dock.Right);
			panel.Children.Add(browse);
			panel.Children.Add(text);
			Content = panel;
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
	}
}
