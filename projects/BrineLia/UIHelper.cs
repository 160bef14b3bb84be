using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrineLia
{
    public enum PositionX
    {
        Left,
        CENTER,
        Right
    }

    public enum PositionY
    {
        Top,
        CENTER,
        Bottom,
        Middle = CENTER
    }

    /// <summary>Default window placement inside a screen's working area.</summary>
    public static class UIHelper
    {
        public static double GetDefaultLeftPosition(Screen screen, double width, PositionX position)
        {
            var area = screen.WorkingArea;
            switch (position)
            {
                case PositionX.Left:
                    return area.Left;
                case PositionX.Right:
                    return area.Right - width;
                default:
                    return area.Left + (area.Width - width) / 2;
            }
        }

        public static double GetDefaultTopPosition(Screen screen, double height, PositionY position)
        {
            var area = screen.WorkingArea;
            switch (position)
            {
                case PositionY.Top:
                    return area.Top;
                case PositionY.Bottom:
                    return area.Bottom - height;
                default:
                    return area.Top + (area.Height - height) / 2;
            }
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WindowPlacement lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        /// <summary>Show state and positions of a native window.</summary>
        public static WindowPlacement GetPlacement(IntPtr hwnd)
        {
            var placement = new WindowPlacement();
            placement.length = Marshal.SizeOf(placement);
            GetWindowPlacement(hwnd, ref placement);
            return placement;
        }

        /// <summary>Makes owner (a WPF window or element, or a native window handle) the owner of window.</summary>
        public static void SetWindowOwner(this System.Windows.Window window, object owner)
        {
            if (window == null || owner == null)
                return;
            var ownerWindow = owner as System.Windows.Window;
            if (ownerWindow == null && owner is System.Windows.DependencyObject)
                ownerWindow = System.Windows.Window.GetWindow((System.Windows.DependencyObject)owner);
            if (ownerWindow != null)
                window.Owner = ownerWindow;
            else if (owner is IntPtr)
                new System.Windows.Interop.WindowInteropHelper(window).Owner = (IntPtr)owner;
        }

        /// <summary>The native handle of the window that shows element (IntPtr.Zero when it is not shown).</summary>
        public static bool GetHwndFromUI(System.Windows.UIElement element, out IntPtr hwnd)
        {
            hwnd = IntPtr.Zero;
            var source = element == null ? null : System.Windows.PresentationSource.FromVisual(element) as System.Windows.Interop.HwndSource;
            if (source != null)
                hwnd = source.Handle;
            return hwnd != IntPtr.Zero;
        }
    }
}
