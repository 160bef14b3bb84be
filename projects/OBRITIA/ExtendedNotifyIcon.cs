using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace OBRITIA
{
    /// <summary>
    /// Значок в области уведомлений с всплывающим содержимым у значка
    /// (MouseMove - мышь над значком, MouseLeave - мышь ушла и не вернулась за задержку, MouseClick - щелчок)
    /// </summary>
    public class ExtendedNotifyIcon : IDisposable
    {
        public delegate void NotifyIconHandler();

        public event NotifyIconHandler MouseLeave;
        public event NotifyIconHandler MouseMove;
        public event NotifyIconHandler MouseClick;

        /// <summary>
        /// Значок в области уведомлений
        /// </summary>
        public NotifyIcon targetNotifyIcon;

        private readonly System.Timers.Timer delayMouseLeaveEventTimer;
        private readonly Popup popup;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mouseLeaveDelay">задержка события MouseLeave, мс</param>
        /// <param name="content">содержимое, всплывающее над значком</param>
        public ExtendedNotifyIcon(int mouseLeaveDelay, UIElement content)
        {
            popup = new Popup { Child = content, Placement = PlacementMode.AbsolutePoint, StaysOpen = true, AllowsTransparency = true };

            targetNotifyIcon = new NotifyIcon();
            targetNotifyIcon.MouseMove += (s, e) => OnMouseMove();
            targetNotifyIcon.MouseClick += (s, e) => { if (MouseClick != null) MouseClick(); };

            delayMouseLeaveEventTimer = new System.Timers.Timer(Math.Max(1, mouseLeaveDelay)) { AutoReset = false };
            delayMouseLeaveEventTimer.Elapsed += (s, e) => popup.Dispatcher.BeginInvoke(new Action(OnMouseLeave));
        }

        /// <summary>
        /// Положение окна размером width x height у значков области уведомлений (у курсора)
        /// или в правом нижнем углу рабочей области основного экрана
        /// </summary>
        public static Point GetWindowPosition(int width, int height, bool isNearCursor)
        {
            var area = isNearCursor ? Screen.FromPoint(Control.MousePosition).WorkingArea : Screen.PrimaryScreen.WorkingArea;

            double left = area.Right - width;
            double top = area.Bottom - height;
            if (isNearCursor)
            {
                left = Math.Max(area.Left, Math.Min(Control.MousePosition.X - width / 2, area.Right - width));
                top = Math.Max(area.Top, Math.Min(Control.MousePosition.Y - height, area.Bottom - height));
            }

            return new Point(left, top);
        }

        /// <summary>
        /// Мышь вернулась на всплывающее содержимое: не закрывать его
        /// </summary>
        public void StopMouseLeaveEventFromFiring()
        {
            delayMouseLeaveEventTimer.Stop();
        }

        private void OnMouseMove()
        {
            delayMouseLeaveEventTimer.Stop();
            delayMouseLeaveEventTimer.Start();

            if (!popup.IsOpen)
            {
                popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var position = GetWindowPosition((int)popup.Child.DesiredSize.Width, (int)popup.Child.DesiredSize.Height, true);
                popup.HorizontalOffset = position.X;
                popup.VerticalOffset = position.Y;
                popup.IsOpen = true;
            }

            if (MouseMove != null)
                MouseMove();
        }

        private void OnMouseLeave()
        {
            popup.IsOpen = false;
            if (MouseLeave != null)
                MouseLeave();
        }

        public void Dispose()
        {
            delayMouseLeaveEventTimer.Dispose();
            popup.IsOpen = false;
            targetNotifyIcon.Visible = false;
            targetNotifyIcon.Dispose();
        }
    }
}
