using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace BrineLia.SyraRia
{
    /// <summary>
    /// Класс, позволяющий скрыть кнопки "Свернуть", "Развернуть" и иконку в заголовке окна
    /// </summary>
    internal class ButtonsHidder
    {
        #region Интерфейс к user32.dll

        #region Константы

        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MAXIMIZEBOX = 0x10000;// max button
        private const int WS_MINIMIZEBOX = 0x20000;// min button
        private const int WS_THICKFRAME = 0x00040000;// sizing border
        private const int WS_EX_DLGMODALFRAME = 0x00000001;
        private const int SWP_NOSIZE = 0x0001; // windows size saved
        private const int SWP_NOMOVE = 0x0002; // windows position saved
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
        private const int SC_RESTORE = 0xF120;
        private const int SC_SIZE = 0xF000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        #endregion

        // Работа с API - Библиотекой user32.dll
        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll")]
        static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        #endregion

        private Window owner;
        private bool HideDialogIcon;
        private bool HideButtons;

        #region Конструкторы/Обработчики событий
        /// <summary>
        /// Закрытый конструктор
        /// </summary>
        private ButtonsHidder() { }
        /// <summary>
        /// Закрытый конструктор, используется только в фабричном методе
        /// </summary>
        /// <param name="_owner">Окно, в котором будут скрываться элементы</param>
        private ButtonsHidder(Window _owner)
        {
            // The window handle exists only from SourceInitialized on, so every style change waits
            // for that event. The flags are set after this constructor runs, which is fine because
            // the handler reads them only when the event fires.
            owner = _owner;
            // Для того, чтобы корректно работало сворачивание иконки диалога, необходимо, чтобы свойство ShowIcon в форме было помечено, как false
            owner.SourceInitialized += new EventHandler(Owner_SourceInitialized);
        }
        /// <summary>
        /// Фабричный метод для создания объекта класса
        /// </summary>
        /// <param name="owner">Окно, в котором нужно скрыть кнопки и иконку</param>
        public static ButtonsHidder CreateHidder(Window owner)
        {
            // Both the icon and the buttons are hidden by default.
            return CreateHidder(owner,true,true);
        }
        /// <summary>
        /// Метод для звздания объекта, позволяющего скрыть кнопки сворачивания/иконку в диалоге
        /// </summary>
        /// <param name="owner">Окно, которое необходимо модифицировать</param>
        /// <param name="bHideDialogIcon">Необходимо ли скрывать иконку в диалоге</param>
        /// <param name="bHideButtons">Необходимо ли скрывать кнопки сворачивания и разворачивания окна</param>
        public static ButtonsHidder CreateHidder(Window owner,bool bHideDialogIcon,bool bHideButtons)
        {
            // Параметрический конструктор не используем, чтобы не реализовывать больше кода, который будет делать практически то же самое
            return new ButtonsHidder(owner)
            {
                HideDialogIcon = bHideDialogIcon,
                HideButtons = bHideButtons,
            };
        }
        /// <summary>
        /// Непосредственное выполнение манипуляций с окном
        /// </summary>
        void Owner_SourceInitialized(object sender, EventArgs e)
        {
            //Если ни один флаг не отмечен, то делать вообще ничего не нужно
            if (!HideButtons && !HideDialogIcon)
                return;

            // Работаем через дескриптор внутреннего окна
            IntPtr handle = new WindowInteropHelper(owner).Handle;
            // With no native window there is nothing to change, so the call does nothing.
            if (handle==IntPtr.Zero)
                return;

            //Требуется для запрета кнопок развернуть, минимизировать
            IntPtr m_pSysMenu = GetSystemMenu(handle, false);

            int SysMenStyle;
            if(HideButtons)
            {
                // This reads, changes and writes the style back. Only the maximize and minimize
                // bits are cleared, and every other style bit is kept.
                SysMenStyle = GetWindowLong(handle, GWL_STYLE);
                // Запрет кнопок сворачивания и разворачивания
                SetWindowLong(handle, GWL_STYLE, SysMenStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
                // Обновляем системное меню
                EnableMenuItem(m_pSysMenu, SC_MAXIMIZE, MF_GRAYED);
                // Greying the system-menu commands stops minimize, maximize and restore from being
                // reached through the window menu once the caption buttons are gone.
                EnableMenuItem(m_pSysMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(m_pSysMenu, SC_RESTORE, MF_GRAYED);
            }
            // Если запрещено изменять размер - дополнительно затеняем и эту позицию в системном меню
            if (owner.ResizeMode==ResizeMode.NoResize)
                EnableMenuItem(m_pSysMenu, SC_SIZE, MF_GRAYED);

            // er keeps -1 unless the icon branch runs. Its value is not used later.
            int er=-1;
            if(HideDialogIcon)
            {
                // другой способ запрета иконки для формы
                er = GetWindowLong(handle, GWL_EXSTYLE);
                // A dialog-modal frame has no caption icon. Clearing both the small and the big
                // icon with a zero handle keeps the system from drawing one anyway.
                SetWindowLong(handle, GWL_EXSTYLE, er | WS_EX_DLGMODALFRAME);
                SendMessage(handle, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
                SendMessage(handle, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
            }
            // SWP_FRAMECHANGED makes the system recalculate the non-client area, so the changed
            // styles and the removed icon show at once. NOSIZE, NOMOVE and NOZORDER keep the
            // geometry and z-order, so the zero coordinates are ignored.
            SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0,
               SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
        #endregion
    }
}
