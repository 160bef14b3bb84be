/*
 * Removes a WPF window's minimize and maximize buttons and its caption icon by editing its Win32
 * styles once a native handle exists. CreateHidder sets the two flags, and the constructor hooks
 * SourceInitialized, so it has to run before the window is first shown; the window's event then
 * holds the only reference the object needs. When the event fires, the handler rewrites style
 * bits, grays matching system menu commands and asks Windows to redraw the frame.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace BrineLia.SyraRia
{
    /*
     * Hide minimize+maximize buttons and/or hide dialog icon
     *      (displayed in upper-left corner windows)  
     */

    class ButtonsHidder
    {
        #region Constants

        /// <summary>
        /// Win32 constants for the user32 calls below: style indexes and bits, SetWindowPos flags,
        /// the set-icon message, and system menu command and enable values.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_THICKFRAME = 0x00040000;
        private const int WS_EX_DLGMODALFRAME = 0x00000001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const int WS_CAPTION = 0x00C00000; /* WS_BORDER | WS_DLGFRAME  */
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int WS_SYSMENU = 0x00080000; /* WS_SYSMENU = close button */
        private const int WS_OVERLAPPED = 0x00000000;

        private const int WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_RESTORE = 0xF120;
        private const int SC_SIZE = 0xF000;

        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        #endregion

        #region Variables

        Window owner;
        bool HideDialogIcon;
        bool HideButtons;

        #endregion

        #region DLL

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        #endregion

        private ButtonsHidder() { }
        private ButtonsHidder(Window _owner)
        {
            this.owner = _owner;
            // Hooking SourceInitialized rather than Loaded means the handle exists but the window
            // is not yet shown, so the changed frame appears from the first paint.
            this.owner.SourceInitialized += new EventHandler(Owner_SourceInitialized);
        }

        /*
         * Creates buttons hidder. Make minimize+maximize buttons hidden and dialog icon hidden
         */
        public static ButtonsHidder CreateHidder(Window owner) { return CreateHidder(owner, true, true); }
        public static ButtonsHidder CreateHidder(Window owner, bool bHideDialogIcon, bool bHideButtons)
        {
            return new ButtonsHidder(owner) { HideDialogIcon = bHideDialogIcon, HideButtons = bHideButtons };
        }

        void Owner_SourceInitialized(object sender, EventArgs e)
        {
            // With both flags false nothing is changed, not even the size command graying further
            // down.
            if (!HideButtons && !HideDialogIcon) return;
            
            IntPtr hwnd = new WindowInteropHelper(this.owner).Handle;
            if (hwnd == IntPtr.Zero) return;


            #region Hiding Maximize+Minimize buttons
            
            // Passing false returns the window's own system menu for editing rather than resetting
            // it to the default.
            IntPtr sysMenu = GetSystemMenu(hwnd, false);

            if (HideButtons)
            {
                int currentStyle = GetWindowLong(hwnd, GWL_STYLE);
                // Clears both button bits; for example, a style of 0x00CF0000 becomes 0x00CC0000.
                SetWindowLong(hwnd, GWL_STYLE, currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);

                // Graying the commands keeps them out of reach from the system menu now that the
                // buttons are gone.
                EnableMenuItem(sysMenu, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(sysMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(sysMenu, SC_RESTORE, MF_GRAYED);
            }

            // Runs for either flag, and only when the window itself forbids resizing.
            if (this.owner.ResizeMode == ResizeMode.NoResize)
                EnableMenuItem(sysMenu, SC_SIZE, MF_GRAYED);

            #endregion

            #region Hiding dialog icon (displayed in upper-left corner windows)

            int exStyle = -1;
            if (HideDialogIcon)
            {
                exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                // The dialog-modal frame style, together with both icons cleared by WM_SETICON
                // with a zero handle, leaves the caption without an icon.
                SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_DLGMODALFRAME);

                SendMessage(hwnd, WM_SETICON, new IntPtr(ICON_SMALL), IntPtr.Zero);
                SendMessage(hwnd, WM_SETICON, new IntPtr(ICON_BIG), IntPtr.Zero);
            }

            #endregion

            // Style changes made through SetWindowLong show only after SWP_FRAMECHANGED makes
            // Windows recompute the frame; the other flags make it ignore the zero position, size
            // and z-order arguments.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);

        }

    }
}
