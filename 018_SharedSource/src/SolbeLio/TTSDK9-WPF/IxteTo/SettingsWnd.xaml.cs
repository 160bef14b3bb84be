/*
 * Code-behind for a settings dialog. OK commits through the SettingsVM held in DataContext, and an
 * attached ShowIcon property removes the title-bar icon through Win32 calls once the native window
 * exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace IxteTo
{
    /// <summary>
    /// SettingsWnd.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsWnd : Window
    {
       /// <summary>
       /// These match the Win32 values GWL_EXSTYLE, SWP_NOSIZE, SWP_NOMOVE, SWP_NOZORDER,
       /// SWP_FRAMECHANGED and WS_EX_DLGMODALFRAME.
       /// </summary>
       private const Int32 GwlExstyle = -20;
       private const Int32 SwpNosize = 1;
       private const Int32 SwpNomove = 2;
       private const Int32 SwpNozorder = 4;
       private const Int32 SwpFramechanged = 32;
       private const Int32 WsExDlgmodalframe = 1;
       
        private static UInt32 WM_SETICON = 128;
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hwnd, Int32 index);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwnd, Int32 index, Int32 newStyle);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, Int32 x, Int32 y, Int32 width, Int32 height, UInt32 flags);
        /// <summary>
        /// The change callback ignores the new value, so any change calls RemoveIcon; with a
        /// default of true, setting false is the usual trigger.
        /// </summary>
        public static readonly DependencyProperty ShowIconProperty = DependencyProperty.RegisterAttached("ShowIcon",
             typeof(Boolean),
             typeof(SettingsWnd),
             new FrameworkPropertyMetadata(true, (d, e) => RemoveIcon((Window)d)));
       
        public SettingsWnd()
        {
            InitializeComponent();
        }

        public void SetHwnd(IntPtr _hWnd)
        {
          
            
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var vm = (SettingsVM)DataContext;
            // When CanSave is false nothing happens and the dialog stays open; setting
            // DialogResult closes a window shown through ShowDialog.
            if (vm.CanSave) { vm.Save(); DialogResult = true; }
        }

        public static Boolean GetShowIcon(UIElement element)
        {
           return (Boolean)element.GetValue(ShowIconProperty);
        }
        public static void RemoveIcon(Window window)
        {
            // The handle exists only after SourceInitialized, so the work is deferred; each call
            // adds another handler.
            window.SourceInitialized += (d, e) =>
                                        {
                                            var hWnd = new WindowInteropHelper(window).Handle;
                                            var ex = GetWindowLong(hWnd, GwlExstyle);
                                            // The modal-frame style draws a frame without the
                                            // system icon; SetWindowPos with FRAMECHANGED applies
                                            // it without moving, sizing or reordering.
                                            SetWindowLong(hWnd, GwlExstyle, ex | WsExDlgmodalframe);
                                            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SwpNomove | SwpNosize | SwpNozorder | SwpFramechanged);
                                            // wParam 1 (ICON_BIG) and then 0 (ICON_SMALL) with a
                                            // null icon clear both icons.
                                            SendMessage(hWnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
                                            SendMessage(hWnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
                                        };
        }
        public static void SetShowIcon(UIElement element, Boolean value)
        {
            element.SetValue(ShowIconProperty, value);
        }
    }
}
