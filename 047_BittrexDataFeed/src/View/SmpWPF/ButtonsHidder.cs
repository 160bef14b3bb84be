using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace BrineLia.SyraRia
{
    class ButtonsHidder
    {
        #region Private
        private Window owner;

        private bool HideDialogIcon;
        private bool HideButtons;

        #region Fields

        protected const int GWL_STYLE = -16;
        protected const int GWL_EXSTYLE = -20;

        protected const int WS_MAXIMIZEBOX = 0x00010000;  // Maximize button
        protected const int WS_MINIMIZEBOX = 0x00020000;  // Minimize button
        protected const int WS_THICKFRAME = 0x00040000; // Thick frame that can be used to size the window

        // Extended Window Styles
        protected const int WS_EX_DLGMODALFRAME = 0x0001;

        // Window Messages
        protected const int SWP_NOSIZE = 0x0001;
        protected const int SWP_NOMOVE = 0x0002;
        protected const int SWP_NOZORDER = 0x0004;
        protected const int SWP_FRAMECHANGED = 0x0020;

        protected const int WS_CAPTION = 0x00C00000;     // WS_BORDER | WS_DLGFRAME  
        protected const int WS_VISIBLE = 0x10000000;
        protected const int WS_CLIPSIBLINGS = 0x04000000;
        protected const int WS_CLIPCHILDREN = 0x02000000;
        protected const int WS_SYSMENU = 0x00080000;     // WS_SYSMENU
        protected const int WS_OVERLAPPED = 0x00000000;

        protected const int WM_SETICON = 0x0080;

        protected const int ICON_SMALL = 0;

        protected const int ICON_BIG = 1;

        protected const int SC_MAXIMIZE = 0xF030;
        protected const int SC_MINIMIZE = 0xF020;
        protected const int SC_RESTORE = 0xF120;
        protected const int SC_SIZE = 0xF000;

        protected const uint MF_ENABLED = 0x00000000;
        protected const uint MF_GRAYED = 0x00000001;
        #endregion
        #region Imports

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        #endregion
        #endregion 

        private ButtonsHidder()
        {
        }

        private ButtonsHidder(Window _owner)
        {
            owner = _owner;
            owner.SourceInitialized += new EventHandler(Owner_SourceInitialized);

        }

        /// <summary>
        /// Creates a hidder for the passed window that hides the dialog icon and the buttons
        /// </summary>
        /// <param name="owner">The owner.</param>
        public static ButtonsHidder CreateHidder(Window owner)
        {
            return CreateHidder(owner, true, true);
        }

        /// <summary>
        /// Creates a hidder for the passed window
        /// </summary>
        /// <param name="owner">The owner.</param>
        public static ButtonsHidder CreateHidder(Window owner, bool bHideDialogIcon, bool bHideButtons)
        {
            ButtonsHidder wih = new ButtonsHidder(owner);
            wih.HideDialogIcon = bHideDialogIcon;
            wih.HideButtons = bHideButtons; 
            return wih;
        }

        /// <summary>
        /// Handles the SourceInitialized event of the Owner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Owner_SourceInitialized(object sender, EventArgs e)
        {
            if(!HideButtons && !HideDialogIcon)
                return;

            IntPtr wnd = new WindowInteropHelper(owner).Handle;
            if (wnd == IntPtr.Zero)
                return;

            IntPtr m_hSysMenu = GetSystemMenu(wnd, false);

            if (HideButtons)
            {
                // Remove the maximize and Minimize boxes
                int l = GetWindowLong(wnd, GWL_STYLE);
                SetWindowLong(wnd, GWL_STYLE, l & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX); 
            

            // Disable maximize, minimize and restore menu items
            EnableMenuItem(m_hSysMenu, SC_MAXIMIZE, MF_GRAYED);
            EnableMenuItem(m_hSysMenu, SC_MINIMIZE, MF_GRAYED);
            EnableMenuItem(m_hSysMenu, SC_RESTORE, MF_GRAYED); 
            }

            if (owner.ResizeMode == ResizeMode.NoResize)
                EnableMenuItem(m_hSysMenu, SC_SIZE, MF_GRAYED);

            // Set the WS_EX_DLGMODALFRAME extended style, in order to get rid of the icon on the top left corner
            int r = -1;
            if (HideDialogIcon)
            {
                r = GetWindowLong(wnd, GWL_EXSTYLE);
                SetWindowLong(wnd, GWL_EXSTYLE, r | WS_EX_DLGMODALFRAME);

                // Remove the window icon from the display
                SendMessage(wnd, WM_SETICON, new IntPtr(ICON_SMALL), IntPtr.Zero);
                SendMessage(wnd, WM_SETICON, new IntPtr(ICON_BIG), IntPtr.Zero);
            }
                                          
            // Update the window
            SetWindowPos(wnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
