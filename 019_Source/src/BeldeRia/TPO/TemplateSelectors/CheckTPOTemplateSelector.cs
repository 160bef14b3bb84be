/*
 * Picks the Check settings template for any item implementing ITPOBaseItem, finding it by resource
 * key from the container upward. It returns null when the container is not a FrameworkElement,
 * when the item is null, or when the item is of any other type.
 */
namespace BeldeRia.TPO.TemplateSelectors
{
    using System.Windows;
    using System.Windows.Controls;

    using BeldeRia.TPO.ViewModel.SettingsVM;
    using BeldeRia.TPO.Interfaces;

    /// <summary>
    /// Настройка TPO на отображение Check
    /// </summary>
    public class CheckTPOTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var fe = container as FrameworkElement;

            if (fe != null && item != null)
            {
                if (item is ITPOBaseItem)
                {
                    return fe.FindResource("CheckSettingsTemplate") as DataTemplate;
                }
            }

            return null;
        }
    }
}
