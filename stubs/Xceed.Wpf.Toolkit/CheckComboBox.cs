// Stand-in for the Extended WPF Toolkit's CheckComboBox: a drop-down of check boxes, each bound to the item's SelectedMemberPath.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    public class CheckComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedMemberPathProperty = DependencyProperty.Register("SelectedMemberPath", typeof(string), typeof(CheckComboBox),
            new PropertyMetadata(null, (d, e) => ((CheckComboBox)d).BuildItemTemplate()));

        public string SelectedMemberPath
        {
            get { return (string)GetValue(SelectedMemberPathProperty); }
            set { SetValue(SelectedMemberPathProperty, value); }
        }

        private void BuildItemTemplate()
        {
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding());
            if (!string.IsNullOrEmpty(SelectedMemberPath))
                check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(SelectedMemberPath) { Mode = BindingMode.TwoWay });
            ItemTemplate = new DataTemplate { VisualTree = check };
        }
    }
}
