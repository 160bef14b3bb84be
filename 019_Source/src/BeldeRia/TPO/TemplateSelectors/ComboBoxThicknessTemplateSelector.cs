/*
 * Uses the same scheme for line thickness entries. The ComboBox's own selection box presenter gets
 * the collapsed template, and presenters inside the drop-down list get the expanded one.
 */
namespace BeldeRia.TPO.TemplateSelectors
{
    using System.Windows.Controls;

    using torlelio.interop;

    /// <summary>
    /// ComboBoxThicknessTemplateSelector
    /// </summary>
    public class ComboBoxThicknessTemplateSelector : DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // The container must be a ContentPresenter, otherwise this cast throws.
            var cp = (ContentPresenter)container;

            if (cp.TemplatedParent is ComboBox)
            {
                return
                    (System.Windows.DataTemplate)cp.FindResource("ComboBoxThicknessCollapsedTemplate");
            }

            return
                (System.Windows.DataTemplate)cp.FindResource("ComboBoxThicknessExpandedTemplate");
        }
    }
}
