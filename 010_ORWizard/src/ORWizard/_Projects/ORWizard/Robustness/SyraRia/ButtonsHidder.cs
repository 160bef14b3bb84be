/*
 * Removes the minimize and maximize boxes and the title-bar icon from a WPF window by editing its
 * Win32 styles once the window has a handle. CreateHidder builds the instance, and the constructor
 * subscribes the handler to the window's SourceInitialized event, so nothing changes until that
 * event fires. The two flags given at creation decide which steps the handler runs. Every step
 * that runs finishes with a single frame refresh, which makes the style edits visible.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrineLia.SyraRia
{
    // This attached-style class implements behavior to support WPF window with no Maxmize or Minimize buttons
    // and no dialog icon either.
    //
    // The work happens in the Owner_SourceInitialized() event handler, where we busy ourselves with
    // some Win32 stuff.

    internal class ButtonsHidder
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        #region    Win32 DLL imports and constants

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y,
                                        int width, int height, uint flags);

        private const int WS_SYSMENU = 0x80000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_CAPTION = 0xc00000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;

        private const int WS_OVERLAPPED = 0x00000000;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_THICKFRAME = 0x40000;

        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        private const int WM_SETICON = 0x0080;

        private const int GWL_STYLE = -16;     // 'window style'
        private const int GWL_EXSTYLE = -20;   // 'window ext. style'

        private const int WS_EX_DLGMODALFRAME = 0x00000001;

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020; // 'The frame changed: send WM_NCCALCSIZE'

        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_RESTORE = 0xF120;
        private const int SC_SIZE = 0xF000;

        private const UInt32 MF_ENABLED = 0x00000000;
        private const UInt32 MF_GRAYED = 0x00000001;

        #endregion //Win32 DLL imports and constants

        private ButtonsHidder() { }

        private Window owner;
        private bool HideDialogIcon;
        private bool HideButtons;

        /// <summary>
        /// The window's event now holds a reference to this instance, so it lives as long as the
        /// window and callers need not keep the returned object.
        /// </summary>
        private ButtonsHidder(Window _owner)
        {
            owner = _owner;
            owner.SourceInitialized += Owner_SourceInitialized;
        }

        /// <summary>
        /// Hides both the icon and the buttons.
        /// </summary>
        public static ButtonsHidder CreateHidder(Window owner)
        {
            return CreateHidder(owner, true, true);
        }

        /// <summary>
        /// The object initializer sets the flags after the constructor has already subscribed the
        /// handler. SourceInitialized fires only once, when the handle is created, so this has to
        /// be called before the window is shown or the handler never runs.
        /// </summary>
        public static ButtonsHidder CreateHidder(Window owner, bool bHideDialogIcon, bool bHideButtons)
        {
            return new ButtonsHidder(owner) { HideDialogIcon = bHideDialogIcon, HideButtons = bHideButtons };
        }

        private void Owner_SourceInitialized(object sender, EventArgs e)
        {
            // With both flags off, the handler also skips the size menu item and the frame refresh
            // below.
            if (!HideButtons && !HideDialogIcon) return;

            // The handle is read here rather than in the constructor because it exists only once
            // SourceInitialized has fired; a zero handle ends the work.
            IntPtr windowHandle = new WindowInteropHelper(owner).Handle;
            if (windowHandle == IntPtr.Zero)
                return;

            // Passing false returns this window's own copy of the system menu, so the greying
            // below affects only this window.
            IntPtr SysMenuHandle = GetSystemMenu(windowHandle, false);

            int windowStyle;


            // For a style of 0x16CF0000, masking out WS_MAXIMIZEBOX 0x10000 and WS_MINIMIZEBOX
            // 0x20000 leaves 0x16CC0000; all other bits stay as they were.
            if (HideButtons)
            {
                // get window style
                windowStyle = GetWindowLong(windowHandle, GWL_STYLE);

                // set the window style without the min/max box flags.
                SetWindowLong(windowHandle, GWL_STYLE, windowStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);

                // Greying maximize, minimize and restore keeps the system menu from offering what
                // the removed boxes did.
                EnableMenuItem(SysMenuHandle, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(SysMenuHandle, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(SysMenuHandle, SC_RESTORE, MF_GRAYED);
            }

            // This runs whatever HideButtons is, as long as at least one flag passed the early
            // return: a NoResize window also gets its Size command greyed.
            if (owner.ResizeMode == ResizeMode.NoResize)
            {
                EnableMenuItem(SysMenuHandle, SC_SIZE, MF_GRAYED);
            }

            int extendedStyle = -1;

            // OR-ing in WS_EX_DLGMODALFRAME keeps the existing extended bits and gives the window
            // a dialog frame, which is drawn without an icon.
            if (HideDialogIcon)
            {
                //get extended window style
                extendedStyle = GetWindowLong(windowHandle, GWL_EXSTYLE);

                //set the extended window style to include the dialog modal flag. 
                SetWindowLong(windowHandle, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);

                // remove the window icons.
                SendMessage(windowHandle, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
                // A zero icon handle clears the icon for each size, small and big, so neither is
                // drawn in the title bar.
                SendMessage(windowHandle, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);

            }

            // Frame style changes made with SetWindowLong show only after a SWP_FRAMECHANGED call;
            // NOMOVE, NOSIZE and NOZORDER make the zero position, size and insert-after arguments
            // ignored.
            SetWindowPos(windowHandle, IntPtr.Zero, 0, 0, 0, 0,
                    SWP_NOZORDER | SWP_NOMOVE | SWP_NOSIZE | SWP_FRAMECHANGED);
        }
    }
}
