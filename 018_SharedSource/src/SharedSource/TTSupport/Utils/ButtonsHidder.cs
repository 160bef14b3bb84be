/*
 * Changes a WPF window's Win32 styles and system menu to remove the minimize and maximize buttons
 * and the window icon. A factory creates the helper, which hooks the window's SourceInitialized
 * event. When that event fires the native handle exists, and the handler edits the styles and
 * menu, then tells Windows to redraw the frame. The helper must be created before the window's
 * source is initialized, or the handler never runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrineLia.SyraRia
{
    internal class ButtonsHidder
    {
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_THICKFRAME = 0x40000;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const int WS_CAPTION = 0x00C00000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int WS_SYSMENU = 0x00080000;
        private const int WS_OVERLAPPED = 0x00000000;
        private const int WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_RESTORE  = 0xF120;
        private const int SC_SIZE = 0xF000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        /// <summary>
        /// The window being changed. Its SourceInitialized event holds a delegate to this helper,
        /// so the helper stays alive as long as the window does.
        /// </summary>
        private Window owner;

        private bool HideDialogIcon;
        private bool HideButtons;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(
            IntPtr hwnd, 
            IntPtr hwndInsertAfter, 
            int x, int y, int width, int height, 
            uint flags);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Private, so callers outside the class can only get an instance through CreateHidder.
        /// </summary>
        private ButtonsHidder()
        {
        }

        /// <summary>
        /// The handler is attached here, but the flags are set afterwards by the factory's object
        /// initializer. They are still in place before the event fires, because the handler only
        /// reads them at that time.
        /// </summary>
        private ButtonsHidder(Window _owner)
        {
            owner = _owner;
            owner.SourceInitialized += Owner_SourceInitialized;
        }

        /// <summary>
        /// Hides both the buttons and the icon.
        /// </summary>
        public static ButtonsHidder CreateHidder(Window owner)
        {
            return CreateHidder(owner, true, true);
        }

        public static ButtonsHidder CreateHidder(Window owner, bool bHideDialogIcon, bool bHideButtons)
        {
            return new ButtonsHidder(owner)
            {
                HideDialogIcon = bHideDialogIcon,
                HideButtons = bHideButtons
            }; 
        }

        private void Owner_SourceInitialized(object sender, EventArgs e)
        {
            // With both flags off the window is left as it is, including the SC_SIZE step below
            // and the frame refresh.
            if (!HideButtons && !HideDialogIcon)
                return;

            var handle = new WindowInteropHelper(owner).Handle;
            // A zero handle means no native window exists yet, so nothing can be changed.
            if (handle == IntPtr.Zero)
                return;

            // Passing false returns the window's own copy of the system menu, so disabling items
            // below affects only this window.
            IntPtr systemMenu = GetSystemMenu(handle, false);

            if(HideButtons)
            {
                int nValues = GetWindowLong(handle, GWL_STYLE);
                // Reads the current style and clears only the two box bits, keeping every other
                // bit. For example, 0x16CF0000 becomes 0x16CC0000.
                SetWindowLong(handle, GWL_STYLE, (nValues & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
                // The buttons are already gone, so graying these items also blocks the same
                // commands from the system menu.
                EnableMenuItem(systemMenu, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(systemMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(systemMenu, SC_RESTORE, MF_GRAYED);
            }

            // Checked whenever either flag is set. A window that cannot be resized also gets its
            // Size menu item grayed.
            if (owner.ResizeMode == ResizeMode.NoResize)
            {
                EnableMenuItem(systemMenu, SC_SIZE, MF_GRAYED);
            }

            if(HideDialogIcon)
            {
                int extendedStyle = GetWindowLong(handle, GWL_EXSTYLE);
                // Adds the dialog-frame extended style while keeping the existing bits. The two
                // WM_SETICON messages with a zero icon then clear the small and big icons.
                SetWindowLong(handle, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);
                SendMessage(handle, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
                SendMessage(handle, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
            }
            
            // Style changes show only after the frame is recalculated. SWP_FRAMECHANGED forces
            // that, and NOMOVE, NOSIZE and NOZORDER make Windows ignore the zero position, size
            // and insert-after arguments.
            SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
