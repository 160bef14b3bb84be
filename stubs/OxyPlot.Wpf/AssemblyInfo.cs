// Stand-in for OxyPlot.Wpf (OxyPlot's WPF view, not served by the package registry): the XAML namespace it maps.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
