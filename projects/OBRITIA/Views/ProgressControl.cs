using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace OBRITIA.Views
{
    /// <summary>
    /// The progress of a backup/restore run: step "n/m: category" and the file being handled, each with its bar. DataContext is
    /// the IProgressProcess whose SettingsManager runs.
    /// </summary>
    public class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(Text("SettingsManager.MainStepMessage"));
            panel.Children.Add(Bar("SettingsManager.SelectedBaseType", "SettingsManager.CountBaseType"));
            panel.Children.Add(Text("SettingsManager.SubStepMessage"));
            panel.Children.Add(Bar("SettingsManager.SelectedSubType", "SettingsManager.CountSubType"));
            Content = panel;
        }

        private static TextBlock Text(string path)
        {
            var text = new TextBlock { Margin = new Thickness(0, 4, 0, 2), TextTrimming = TextTrimming.CharacterEllipsis };
            text.SetBinding(TextBlock.TextProperty, new Binding(path));
            return text;
        }

        private static ProgressBar Bar(string value, string maximum)
        {
            var bar = new ProgressBar { Height = 16 };
            bar.SetBinding(RangeBase.ValueProperty, new Binding(value));
            bar.SetBinding(RangeBase.MaximumProperty, new Binding(maximum));
            return bar;
        }
    }
}
