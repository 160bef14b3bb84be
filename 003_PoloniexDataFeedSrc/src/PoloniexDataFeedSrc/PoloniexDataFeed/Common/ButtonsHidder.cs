/*
 * Strips the minimize and maximize buttons and/or the title-bar icon from a WPF window through
 * Win32 calls. CreateHidder subscribes a private instance to the window's SourceInitialized event,
 * because the native handle only exists from that point. The handler then edits the window style
 * bits, grays the matching system-menu commands, and clears the icons. It ends with a SetWindowPos
 * call that uses SWP_FRAMECHANGED and keeps the window's size, position and Z-order, so the frame
 * is redrawn with the new styles.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace BrineLia.SyraRia
{
    class ButtonsHidder
    {
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MAXIMIZEBOX = 0x10000; // maximize button
        private const int WS_MINIMIZEBOX = 0x20000; // minimize button
        private const int WS_THICKFRAME = 0x00040000;// sizable border
        private const int WS_EX_DLGMODALFRAME = 1;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const int WS_CAPTION = 0x00C00000; // border with title
        private const int WS_VISIBLE = 0x10000000; // visible
        private const int WS_CLIPSIBLINGS = 0x04000000; // clipsiblings
        private const int WS_CLIPCHILDREN = 0x02000000; // clipchildren
        private const int WS_SYSMENU = 0x00080000; // closing form
        private const int WS_OVERLAPPED = 0x00000000; // tiled
        private const int WM_SETICON = 0x0080; // window icon
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_RESTORE = 0xF120;
        private const int SC_SIZE = 0xF000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, Boolean bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        
        /// <summary>
        /// The window is kept so the handler can read its HWND and its ResizeMode later.
        /// </summary>
        private Window owner;
        private bool HideDialogIcon, HideButtons;

        private ButtonsHidder()
        {

        }

        /// <summary>
        /// The window's event stores a delegate to this instance, so the instance lives as long as
        /// the window even when the caller discards the returned object.
        /// </summary>
        private ButtonsHidder(Window _owner)
        {
            owner = _owner;
            owner.SourceInitialized += new EventHandler(Owner_SourceInitialized);
        }

        #region Public Methods

        public static ButtonsHidder CreateHidder(Window owner)
        {
            return CreateHidder(owner, true, true);
        }

        /// <summary>
        /// The object initializer sets the flags after the subscription but before the event can
        /// fire. The window must not yet have raised SourceInitialized, because that event fires
        /// only once and a late subscription is never called.
        /// </summary>
        public static ButtonsHidder CreateHidder(Window owner, bool bHideDialogIcon, bool bHideButtons)
        {
            return new ButtonsHidder(owner) { HideDialogIcon = bHideDialogIcon, HideButtons = bHideButtons };
        }

        #endregion

        private void Owner_SourceInitialized(object sender, EventArgs e)
        {
            // With both flags false, the handler makes no change, not even the resize-menu graying
            // below.
            if (!HideButtons && !HideDialogIcon)
            {
                return;
            }

            IntPtr hwnd = new WindowInteropHelper(owner).Handle;

            // A zero handle means no native window exists, so there is nothing to change.
            if (hwnd == IntPtr.Zero)
            {
                return;
            }

            IntPtr hMenu = GetSystemMenu(hwnd, false);            

            //// Hide the minimize and maximize buttons, and gray out their system menu items
            if (HideButtons)
            {
                int iWindowLong = GetWindowLong(hwnd, GWL_STYLE);
                // Only the two button bits are cleared. For example, a style of 0x16CF0000 becomes
                // 0x16CC0000, and every other bit is kept.
                SetWindowLong(hwnd, GWL_STYLE, iWindowLong & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
                EnableMenuItem(hMenu, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(hMenu, SC_MINIMIZE, MF_GRAYED);
                // Restore is grayed as well, so the system menu cannot change the window state
                // when the buttons are gone.
                EnableMenuItem(hMenu, SC_RESTORE, MF_GRAYED);
            }            
            
            // This check runs whenever at least one flag is set, whatever HideButtons says, and it
            // grays the Size command of NoResize windows.
            if (ResizeMode.NoResize == owner.ResizeMode)
            {
                //// Disable the resizing
                EnableMenuItem(hMenu, SC_SIZE, MF_GRAYED);
            }

            int dwNewLong = -1;
            
            //// Hide the icon
            if (HideDialogIcon)
            {
                dwNewLong = GetWindowLong(hwnd, GWL_EXSTYLE);
                // The dialog-modal-frame extended bit is OR'ed in. Both WM_SETICON messages pass a
                // null icon, which clears the small and big icons.
                SetWindowLong(hwnd, GWL_EXSTYLE, dwNewLong | WS_EX_DLGMODALFRAME);
                SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
                SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
            }

            // Update the window properties to display the changes
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
