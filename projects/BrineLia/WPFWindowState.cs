using System;
using System.Globalization;
using System.Windows;

namespace BrineLia.SyraRia
{
    /// <summary>Keeps a window's position and size under HKCU\&lt;product key&gt;\&lt;name&gt;: restores them now and saves them when it closes.</summary>
    public static class WPFWindowState
    {
        private const string ValueName = "WindowState";

        public static void AppendState(Window window, string name)
        {
            string text = null;
            if (RegHelpers.ReadRegistryString(name, ValueName, ref text))
            {
                string[] parts = text.Split(';');
                double left, top, width, height;
                if (parts.Length >= 4 &&
                    double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left) &&
                    double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out top) &&
                    double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out width) &&
                    double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out height) &&
                    width > 0 && height > 0)
                {
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = left;
                    window.Top = top;
                    window.Width = width;
                    window.Height = height;
                    if (parts.Length > 4 && parts[4] == WindowState.Maximized.ToString())
                        window.WindowState = WindowState.Maximized;
                }
            }
            window.Closing += (s, e) =>
            {
                Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
                RegHelpers.SaveRegistryString(name, ValueName, string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4}",
                    bounds.Left, bounds.Top, bounds.Width, bounds.Height, window.WindowState));
            };
        }
    }
}
