// Stand-in for OxyPlot.Wpf's render context (not served): draws OxyPlot's primitives with a WPF DrawingContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal class DrawingContextRenderContext : RenderContextBase
    {
        private readonly DrawingContext m_dc;
        private bool m_clipped;

        public DrawingContextRenderContext(DrawingContext dc)
        {
            m_dc = dc;
            RendersToScreen = true;
        }

        private static Brush ToBrush(OxyColor c)
        {
            return c.IsInvisible() ? null : new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
        }

        private static Pen ToPen(OxyColor c, double thickness, double[] dashArray)
        {
            if (c.IsInvisible() || thickness <= 0)
                return null;
            var pen = new Pen(ToBrush(c), thickness);
            if (dashArray != null && dashArray.Length > 0)
                pen.DashStyle = new DashStyle(dashArray.Select(d => d / thickness), 0);
            return pen;
        }

        private static Geometry Figure(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                ctx.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, false);
            }
            return geometry;
        }

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            Pen pen = ToPen(stroke, thickness, dashArray);
            if (pen != null && points.Count > 1)
                m_dc.DrawGeometry(null, pen, Figure(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (points.Count > 1)
                m_dc.DrawGeometry(ToBrush(fill), ToPen(stroke, thickness, dashArray), Figure(points, true));
        }

        public override void DrawRectangle(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            m_dc.DrawRectangle(ToBrush(fill), ToPen(stroke, thickness, null), new Rect(rect.Left, rect.Top, rect.Width, rect.Height));
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            m_dc.DrawEllipse(ToBrush(fill), ToPen(stroke, thickness, null), new Point(rect.Center.X, rect.Center.Y), rect.Width / 2, rect.Height / 2);
        }

        private static FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)Math.Max(1, Math.Min(999, fontWeight))), FontStretches.Normal);
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize > 0 ? fontSize : 12, brush ?? Brushes.Black);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate,
            HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            FormattedText ft = Format(text, fontFamily, fontSize, fontWeight, ToBrush(fill));
            double dx = halign == HorizontalAlignment.Center ? -ft.Width / 2 : halign == HorizontalAlignment.Right ? -ft.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -ft.Height / 2 : valign == VerticalAlignment.Bottom ? -ft.Height : 0;
            m_dc.PushTransform(new TranslateTransform(p.X, p.Y));
            m_dc.PushTransform(new RotateTransform(rotate));
            m_dc.DrawText(ft, new Point(dx, dy));
            m_dc.Pop();
            m_dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            FormattedText ft = Format(text, fontFamily, fontSize, fontWeight, null);
            return new OxySize(ft.Width, ft.Height);
        }

        public override bool SetClip(OxyRect rect)
        {
            ResetClip();
            m_dc.PushClip(new RectangleGeometry(new Rect(rect.Left, rect.Top, rect.Width, rect.Height)));
            m_clipped = true;
            return true;
        }

        public override void ResetClip()
        {
            if (m_clipped)
                m_dc.Pop();
            m_clipped = false;
        }
    }
}
