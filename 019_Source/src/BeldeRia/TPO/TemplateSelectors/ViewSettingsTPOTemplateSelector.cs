/*
 * Maps each settings view model to its data template by resource key, looked up from the container
 * upward with FindResource. The type checks run from top to bottom and the first match returns, so
 * the order of the checks decides which template an item gets when it matches more than one type.
 */
namespace BeldeRia.TPO.TemplateSelectors
{
    using System.Windows;
    using System.Windows.Controls;

    using BeldeRia.TPO.TPOSettings.ViewModel;
    using BeldeRia.TPO.ViewModel.SettingsVM;

    /// <summary>
    /// Общая ViewSettingsTemplateSelector
    /// </summary>
    public class ViewSettingsTPOTemplateSelector : DataTemplateSelector
    {
      
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var fe = container as FrameworkElement;
            // A null item, or a container that is not a FrameworkElement, yields null without any
            // lookup.
            if (fe != null && item != null)
            {
                if (item is GeneralVM)
                {
                    // FindResource throws if the key is found nowhere up the tree; "as" yields
                    // null if the resource is not a DataTemplate.
                    return fe.FindResource("GeneralTemplate") as DataTemplate;
                }

                if (item is CASVMExt)
                {
                    return fe.FindResource("CASTemplate") as DataTemplate;
                }

                // IBRExtentionVM is tested before IBRVM, so an item matching both gets
                // IBRExtentionTemplate; swapping the two checks would change that.
                if (item is IBRExtentionVM)
                {
                    return fe.FindResource("IBRExtentionTemplate") as DataTemplate;
                }

                if (item is IBRVM)
                {
                    return fe.FindResource("IBRTemplate") as DataTemplate;
                }

                if (item is MarketProfileVM)
                {
                    return fe.FindResource("MarketProfileTemplate") as DataTemplate;
                }

                if (item is MidpointVM)
                {
                    return fe.FindResource("MidpointTemplate") as DataTemplate;
                }

                if (item is OpenCloseVM)
                {
                    return fe.FindResource("OpenCloseTemplate") as DataTemplate;
                }

                if (item is PointOfControlVM)
                {
                    return fe.FindResource("PointOfControlTemplate") as DataTemplate;
                }

                if (item is TPOCountsVM)
                {
                    return fe.FindResource("TPOCountsTemplate") as DataTemplate;
                }

                if (item is ValueAreaVM)
                {
                    return fe.FindResource("ValueAreaTemplate") as DataTemplate;
                }

                if (item is VolumeProfileVM)
                {
                    return fe.FindResource("VolumeProfileTemplate") as DataTemplate;
                }

                if (item is OpenRangeVM)
                {
                    return fe.FindResource("OpenRangeTemplate") as DataTemplate;
                }

                // This check comes last, so it only receives items that none of the more specific
                // checks matched.
                if (item is BaseStyleVM)
                {
                    return fe.FindResource("BaseStyleTemplate") as DataTemplate;
                }

                // Items of any other type get no template.
                return null;
            }

            return null;
        }
    }
}
