// Stand-in for OxyPlot.Wpf's PlotView (not served): a control that draws its PlotModel through a WPF DrawingContext
// and hands mouse input to its plot controller (pan, track, zoom of OxyPlot.Core).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView),
            new FrameworkPropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged()));
        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register("Controller", typeof(IPlotController), typeof(PlotView));

        private readonly PlotController m_defaultController = new PlotController();
        private PlotModel m_attached;

        public PlotView()
        {
            Focusable = true;
            Background = Brushes.Transparent;
        }

        public PlotModel Model { get { return (PlotModel)GetValue(ModelProperty); } set { SetValue(ModelProperty, value); } }
        public IPlotController Controller { get { return (IPlotController)GetValue(ControllerProperty); } set { SetValue(ControllerProperty, value); } }

        public PlotModel ActualModel { get { return Model; } }
        Model IView.ActualModel { get { return Model; } }
        public IController ActualController { get { return Controller ?? m_defaultController; } }
        public OxyRect ClientArea { get { return new OxyRect(0, 0, ActualWidth, ActualHeight); } }

        private void OnModelChanged()
        {
            if (m_attached != null)
                ((IPlotModel)m_attached).AttachPlotView(null);
            m_attached = Model;
            if (m_attached != null)
                ((IPlotModel)m_attached).AttachPlotView(this);
            InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            PlotModel model = Model;
            if (model != null)
                lock (model.SyncRoot)
                    ((IPlotModel)model).Update(updateData);
            if (Dispatcher.CheckAccess())
                InvalidateVisual();
            else
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
            PlotModel model = Model;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            lock (model.SyncRoot)
                ((IPlotModel)model).Render(new DrawingContextRenderContext(dc), ActualWidth, ActualHeight);
        }

        public void HideTracker() { ToolTip = null; }
        public void ShowTracker(TrackerHitResult trackerHitResult) { ToolTip = trackerHitResult == null ? null : trackerHitResult.ToString(); }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetClipboardText(string text) { Clipboard.SetText(text); }

        public void SetCursorType(CursorType cursorType)
        {
            switch (cursorType)
            {
                case CursorType.Pan: Cursor = Cursors.Hand; break;
                case CursorType.ZoomRectangle: Cursor = Cursors.SizeNWSE; break;
                default: Cursor = Cursors.Arrow; break;
            }
        }

        private static OxyModifierKeys Modifiers()
        {
            OxyModifierKeys keys = OxyModifierKeys.None;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) keys |= OxyModifierKeys.Shift;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) keys |= OxyModifierKeys.Control;
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) keys |= OxyModifierKeys.Alt;
            return keys;
        }

        private ScreenPoint Position(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            return new ScreenPoint(p.X, p.Y);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            CaptureMouse();
            OxyMouseButton button = e.ChangedButton == MouseButton.Left ? OxyMouseButton.Left :
                e.ChangedButton == MouseButton.Right ? OxyMouseButton.Right : OxyMouseButton.Middle;
            e.Handled = ActualController.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                ChangedButton = button, ClickCount = e.ClickCount, Position = Position(e), ModifierKeys = Modifiers()
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            e.Handled = ActualController.HandleMouseMove(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ReleaseMouseCapture();
            e.Handled = ActualController.HandleMouseUp(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            e.Handled = ActualController.HandleMouseWheel(this, new OxyMouseWheelEventArgs { Delta = e.Delta, Position = Position(e), ModifierKeys = Modifiers() });
        }
    }
}
