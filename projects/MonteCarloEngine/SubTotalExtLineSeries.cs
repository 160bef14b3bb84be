using OxyPlot;

namespace OxyPlotExtensions.Series
{
    /// <summary>A point of an ExtLineSeries drawn with lines to both axes.</summary>
    public class SubTotalExtLineSeries
    {
        public DataPoint Point { get; set; }
        public OxyPen Pen { get; set; }
    }
}
