/*
 * Draws a line series plus guide lines for each entry in PointsSubTotal: one vertical line from
 * the point to the X axis edge and one horizontal line to the Y axis edge, each drawn with that
 * entry's own pen.
 */
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace OxyPlotExtensions.Series
{
    public class ExtLineSeries : OxyPlot.Series.LineSeries
    {

        /// <summary>
        /// Callers fill this through PointsSubTotal; the list instance never changes, only its
        /// contents do.
        /// </summary>
        private readonly List<SubTotalExtLineSeries> pointsSubTotal = new List<SubTotalExtLineSeries>();

        public List<SubTotalExtLineSeries> PointsSubTotal
        {
            get { return pointsSubTotal; }
        }

        protected override void RenderLine(OxyPlot.IRenderContext rc, OxyPlot.OxyRect clippingRect, System.Collections.Generic.IList<OxyPlot.ScreenPoint> points)
        {
          
            foreach (var dataPoint in PointsSubTotal)
            {
                var p = this.Transform(dataPoint.Point);

                double dLeft = 0.0;
                double dBottom = 0.0;

                // The horizontal guide ends at the side where the Y axis sits: the right clip edge
                // for a right-hand axis, and the left edge otherwise.
                switch (YAxis.Position)
                {
                    case AxisPosition.Right:
                        dLeft = clippingRect.Right;
                        break;
                    default:
                        dLeft = clippingRect.Left;
                        break;
                }

                switch (XAxis.Position)
                {
                    case AxisPosition.Top:
                        dBottom = clippingRect.Top;
                        break;
                    default:
                        dBottom = clippingRect.Bottom;
                        break;
                }

                RenderingExtensions.DrawLine(rc, p.X, p.Y, p.X, dBottom, dataPoint.Pen, true);
                RenderingExtensions.DrawLine(rc, p.X, p.Y, dLeft, p.Y, dataPoint.Pen, true);
            }

            // Called after the guides so that the series line is drawn over them.
            base.RenderLine(rc, clippingRect, points);
        }
     }
}
