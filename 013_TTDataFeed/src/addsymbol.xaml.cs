/*
 * Code-behind for a window used to pick symbols. It pushes the list's selection into the
 * view-model. Its ShowIcon attached property, when changed on a window, defers Win32 calls until
 * that window's native handle exists. Those calls strip the minimize and maximize buttons, give
 * the window a dialog frame and clear its icons.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls;

namespace TTDataFeedImpl
{
    /// <summary>
    /// Interaction logic for AddSymbol.xaml
    /// </summary>
    public partial class AddSymbol : Window
    {
        private const int GwlExstyle = -20;
        private const int SwpFramechanged = 0x20;

        private const int SwpNomove = 0x2;
        private const int SwpNosize = 0x1;
        private const int SwpNozorder = 0x4;
        private const int WsExDlgmodalframe = 0x1;
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private static UInt32 WM_SETICON = 0x0080;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);


        public AddSymbol()
        {
            InitializeComponent();
        }

        private void symbolListControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the DataContext is not an AddSymbolVM, the selection change is ignored.
            AddSymbolVM svm = DataContext as AddSymbolVM;
            if (svm != null)
            {
                svm.TableSymbolsSelected = symbolListControl.SelectedItems;
            }
        }

        /// <summary>
        /// The default value is true, and WPF runs the change callback only when the value actually
        /// changes, so in practice setting false triggers it. The callback ignores the new value
        /// and casts the target to Window, so the property can only be set on windows.
        /// </summary>
        public static readonly DependencyProperty ShowIconProperty =
        DependencyProperty.RegisterAttached("ShowIcon",
            typeof(bool),
            typeof(AddSymbol),
            new FrameworkPropertyMetadata(true,
                (d, e) =>
                {
                    RemoveIcon((Window)d);
                }));

        public static bool GetShowIcon(UIElement element)
        {
            return (bool)element.GetValue(ShowIconProperty);
        }

        public static void RemoveIcon(Window window)
        {
            // The native handle exists only once SourceInitialized fires, so the work is deferred
            // to that event. If the window is already initialized, this handler never runs.
            window.SourceInitialized += (d, e) =>
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                int currentStyle = GetWindowLong(hwnd, GWL_STYLE);

                SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));

                int extendedStyle = GetWindowLong(hwnd, GwlExstyle);

                SetWindowLong(hwnd, GwlExstyle, (extendedStyle | WsExDlgmodalframe));

                // SWP_FRAMECHANGED makes Windows apply the new styles, and the other flags keep
                // the window's size, position and z-order unchanged.
                SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SwpNosize | SwpNomove | SwpNozorder | SwpFramechanged);

                // WM_SETICON with a zero icon handle clears the icon: wParam 1 targets the big
                // icon and wParam 0 the small one.
                SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
                SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            };
        }

        public static void SetShowIcon(UIElement element, bool value)
        {
            element.SetValue(ShowIconProperty, value);
        }
    }
} 
