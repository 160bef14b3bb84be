// Stand-in for OxyPlot.Wpf's PngExporter (not served): renders a plot model into a bitmap and saves it as PNG.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public static class PngExporter
    {
        public static BitmapSource ExportToBitmap(IPlotModel model, int width, int height, OxyColor background)
        {
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(background.A, background.R, background.G, background.B)), null, new Rect(0, 0, width, height));
                var plotModel = model as PlotModel;
                lock (plotModel != null ? plotModel.SyncRoot : model)
                {
                    model.Update(true);
                    model.Render(new DrawingContextRenderContext(dc), width, height);
                }
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        public static void Export(IPlotModel model, string fileName, int width, int height, OxyColor background)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(ExportToBitmap(model, width, height, background)));
            using (FileStream stream = File.Create(fileName))
                encoder.Save(stream);
        }
    }
}
