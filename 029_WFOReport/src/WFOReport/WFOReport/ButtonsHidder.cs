using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace BrineLia.SyraRia
{
    /// <summary>
    /// Class for hiding Window's icon and buttons System.Windows.Window.Close and 
    /// System.Windows.Window.Maximize, System.Windows.Window.Minimize, represented in Win32
    /// </summary>
    class ButtonsHidder
    {
        #region Win32

        /// <summary>
        /// See <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633591(v=vs.85).aspx"/>
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        /// <summary>
        /// See <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633591(v=vs.85).aspx"/>
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// See <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms632572(v=vs.85).aspx"/>
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// See <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633545(v=vs.85).aspx"/>
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        /// <summary>
        /// See <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms647978(v=vs.85).aspx"/>
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_THICKFRAME = 0x40000;
        private const int WS_EX_DLGMODALFRAME = 1;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;

        private const int WS_CAPTION = 0xC00000;                     /* WS_BORDER | WS_DLGFRAME  */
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
        private const int SC_RESTORE = 0xF120;
        private const int SC_SIZE = 0xF000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        #endregion

        private Window owner;
        private bool HideDialogIcon;
        private bool HideButtons;

        private ButtonsHidder() { }
        
        /// <summary>
        /// creates and initializes hidder of icon and buttons
        /// </summary>
        /// <param name="owner">window to hide buttons in</param>
        private ButtonsHidder(Window _owner)
        {
            owner = _owner;
            owner.SourceInitialized += new EventHandler(Owner_SourceInitialized);
        }

        /// <summary>
        /// Creates standart Hidder(hides iocn and buttons)
        /// </summary>
        /// <param name="owner">Window to work in</param>
        /// <returns><see cref="ButtonsHider"/></returns>
        public static ButtonsHidder CreateHidder(Window owner)
        {
            return CreateHidder(owner, true, true);
        }

        /// <summary>
        ///  Hidder instance that hides icon and/or buttons.
        ///  this <see cref="ButtonsHider"/> provides abilities to hide icon and buttons
        /// </summary>
        /// <param name="owner">window to work in</param>
        /// <param name="bHideDialogIcon">whether to hide icon or not </param>
        /// <param name="bHideButtons">whether to hide buttons or not </param>
        /// <returns><see cref="ButtonsHidder"/></returns>
        public static ButtonsHidder CreateHidder(Window owner, bool bHideDialogIcon, bool bHideButtons)
        {

            return new ButtonsHidder(owner) { HideDialogIcon = bHideDialogIcon, HideButtons = bHideButtons };
        }

        /// <summary>
        /// Инициализирует необходимые кнопки окна и иконку
        /// </summary>
        private void Owner_SourceInitialized(object sender, EventArgs e)
        {
            if (!HideButtons && !HideDialogIcon)//if neither one specified - nothing to do
                return;
            
            IntPtr  hWnd = new WindowInteropHelper(owner).Handle;
            if (hWnd == IntPtr.Zero)//not initialized yet
                return;

            IntPtr hMenu = GetSystemMenu(hWnd, false);

            int wl = -1;
            if (HideButtons)
            {
                wl = GetWindowLong(hWnd, GWL_STYLE);
                SetWindowLong(hWnd, GWL_STYLE, wl & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
                EnableMenuItem(hMenu,SC_MAXIMIZE,MF_GRAYED);
                EnableMenuItem(hMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(hMenu, SC_RESTORE, MF_GRAYED);
            }
            if (owner.ResizeMode == ResizeMode.NoResize)
            {
                EnableMenuItem(hMenu, SC_SIZE, MF_GRAYED);
            }

            if (HideDialogIcon)
            {
                wl = GetWindowLong(hWnd, GWL_EXSTYLE);
                SetWindowLong(hWnd, GWL_EXSTYLE, wl | WS_EX_DLGMODALFRAME);
                SendMessage(hWnd, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
                SendMessage(hWnd, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
            }
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
