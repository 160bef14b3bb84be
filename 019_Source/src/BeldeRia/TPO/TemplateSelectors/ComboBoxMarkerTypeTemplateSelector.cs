/*
 * Chooses how a marker type entry is drawn, depending on where its ContentPresenter sits inside a
 * ComboBox.
 */
namespace BeldeRia.TPO.TemplateSelectors
{
    #region

    using System.Windows;
    using System.Windows.Controls;

    using BeldeRia.TPO.Enums;

    using torlelio.interop;

    #endregion

    /// <summary>
    /// Шаблон отображения выбора типа маркера
    /// </summary>
    public class ComboBoxMarkerTypeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// SelectTemplate
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Expects the container to be a ContentPresenter; the direct cast throws for anything
            // else.
            var cp = (ContentPresenter)container;

            // The presenter whose templated parent is the ComboBox itself shows the closed
            // selection box, so it gets the collapsed template. Presenters in the drop-down items
            // have a ComboBoxItem parent and get the expanded one.
            if (cp.TemplatedParent is ComboBox)
            {
              return
                  (DataTemplate)
                  cp.FindResource("ComboBoxMarkerTypeCollapsedTemplate");
            }

            return
                (DataTemplate)
                cp.FindResource("ComboBoxMarkerTypeExpandedTemplate");
        }
    }
}
