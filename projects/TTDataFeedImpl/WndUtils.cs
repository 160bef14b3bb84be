using System;
using System.Runtime.InteropServices;

namespace TTDataFeedImpl
{
    internal static class WndUtils
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        /// <summary>The active window of the platform's thread, owner of the feed's dialogs.</summary>
        public static IntPtr GetActiveWnd()
        {
            return GetActiveWindow();
        }
    }
}
