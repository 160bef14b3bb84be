/*
 * Removes the minimize and maximize buttons and the title-bar icon from a WPF window by editing
 * its native window styles. CreateHidder subscribes the new instance to the window's
 * SourceInitialized event, so it must be called before the window is shown; the handler runs once
 * the native handle exists. The event delegate references the instance, so the caller does not
 * need to keep the returned object.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace BrineLia.SyraRia
{
        internal class ButtonsHidder
        {
            private Window owner;
            private const int GWL_STYLE = -16,
                              GWL_EXSTYLE = -20,
                              WS_MAXIMIZEBOX = 0x10000,
                              WS_MINIMIZEBOX = 0x20000,
                              WS_THICKFRAME = 0x40000,
                              WS_EX_DLGMODALFRAME = 0x0001,
                              SWP_NOSIZE = 0x0001,
                              SWP_NOMOVE = 0x0002,
                              SWP_NOZORDER = 0x0004,
                              SWP_FRAMECHANGED = 0x0020,
                              WS_CAPTION = 0x00C00000,
                              WS_VISIBLE = 0x10000000,
                              WS_CLIPSIBLINGS = 0x04000000,
                              WS_CLIPCHILDREN = 0x02000000,
                              WS_SYSMENU = 0X80000,
                              WS_OVERLAPPED = 0x00000000,
                              WM_SETICON = 0x0080,
                              ICON_SMALL = 0,
                              ICON_BIG = 1,
                              SC_MAXIMIZE = 0xF030,
                              SC_MINIMIZE = 0xF020,
                              SC_RESTORE = 0xF120,
                              SC_SIZE = 0xF000;
            private const uint MF_ENABLED = 0x0000,
                               MF_GRAYED = 0x0001;
            /// <summary>
            /// These flags are set by the object initializer in CreateHidder after the constructor
            /// has subscribed, which still works because SourceInitialized fires later, when the
            /// window is shown.
            /// </summary>
            bool HideDialogIcon,
                 HideButtons;

            #region P/invoke
            [DllImport("user32.dll")]
            private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
            [DllImport("user32.dll")]
            private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
            [DllImport("user32.dll")]
            private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
            [DllImport("user32.dll")]
            private static extern  bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);
            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
            [DllImport("user32.dll")]
            private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
            #endregion

            #region Constructors
            private ButtonsHidder() { }
            private ButtonsHidder(Window _owner)
            {
                owner = _owner;
                owner.SourceInitialized += new EventHandler(Owner_SourceInitialized);
            }
            #endregion

            #region Public static members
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
            #endregion

            #region Event Handlers
            void Owner_SourceInitialized(object sender, EventArgs e)
            {
                //check if we are required to hide anything
                if (!HideButtons && !HideDialogIcon)
                    return;

                // The handle is zero if the window has no native source yet; in that case nothing
                // is changed.
                IntPtr hwnd = new WindowInteropHelper(owner).Handle;
                if (hwnd == IntPtr.Zero)
                    return;

                // Passing false returns the window's own modifiable copy of the system menu, so
                // graying items here affects only this window.
                IntPtr systemMenu = GetSystemMenu(hwnd, false);

                if (HideButtons)
                {
                    // get the current window style and remove the buttons 
                    int currentStyle = GetWindowLong(hwnd, GWL_STYLE);
                    // Clearing bits 0x10000 and 0x20000 removes both buttons; graying the matching
                    // system-menu commands also blocks maximize, minimize and restore from the
                    // Alt+Space menu.
                    SetWindowLong(hwnd, GWL_STYLE, currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
                    EnableMenuItem(systemMenu, SC_MAXIMIZE, MF_GRAYED);
                    EnableMenuItem(systemMenu, SC_MINIMIZE, MF_GRAYED);
                    EnableMenuItem(systemMenu, SC_RESTORE, MF_GRAYED);
                }

                // Size is grayed only for non-resizable windows, regardless of the HideButtons
                // flag.
                if (owner.ResizeMode == ResizeMode.NoResize)
                    EnableMenuItem(systemMenu, SC_SIZE, MF_GRAYED);

                int currentExtStyle2 = -1;
                if (HideDialogIcon)
                {
                    currentExtStyle2 = GetWindowLong(hwnd, GWL_EXSTYLE);
                    // Adding WS_EX_DLGMODALFRAME gives the window a dialog frame. Sending
                    // WM_SETICON with a zero handle for both ICON_SMALL and ICON_BIG clears any
                    // icon already set, so no icon shows in the caption.
                    SetWindowLong(hwnd, GWL_EXSTYLE, currentExtStyle2 | WS_EX_DLGMODALFRAME);
                    SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
                    SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
                }

                // update the window position with the new styles( using a no-op ) 
                SetWindowPos(hwnd, (IntPtr)0, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
            }
            #endregion
        }
}
