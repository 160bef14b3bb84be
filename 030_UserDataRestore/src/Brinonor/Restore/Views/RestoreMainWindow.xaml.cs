/*
 * Hosts the restore window, placing it from a position saved in the registry and keeping it inside
 * the screen's working area afterwards. The first legacy size-change event centres the window on
 * the primary screen. It then lets stored Restore_Top and Restore_Left values replace that
 * position, and falls back to the centre when the stored point lies on no screen. Window_Closed
 * writes those two values back. Later size changes pull the window up when its bottom runs past
 * its screen, except for the one change that follows a DPI switch.
 */
using BrineLia.SyraRia;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using UserDataRestore.ViewModels;
using BrineLia;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VisualLibrary.Controls;
using OBRITIA;

namespace UserDataRestore.Views
{
    public partial class RestoreMainWindow : PerMonitorDPIWindow
    {

        /// <summary>
        /// Set by the first size change so that the placement from the registry runs once only.
        /// </summary>
        bool IsSizeInit = false;
        /// <summary>
        /// Set by DPIChanged and cleared by the next size change, which then skips the bottom-edge
        /// clamp.
        /// </summary>
        bool IsDpiChanged = false;

        public RestoreMainWindow()
        {
            InitializeComponent();

            SizeChangedLegacy += RestoreMainWindow_SizeChangedLegacy;
            DPIChanged += (e, a) => { IsDpiChanged = true; };
        }

        void RestoreMainWindow_SizeChangedLegacy(object sender, EventArgs e)
        {
            if (!IsSizeInit)
            {
                IsSizeInit = true;
                IsDpiChanged = false;
                var wa = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

                // Centring example: a working area of 0,0 1920x1040 and a window of 800x600 give
                // top 0 + 520 - 300 = 220 and left 960 - 400 = 560. These are passed by ref, so
                // the registry read can replace them.
                double top = wa.Y + ((wa.Height / 2d) - (WindowPosLegacy.Height / 2d));
                RegHelpers.ReadRegistryDouble(SettingsManager.RegMain, "Restore_Top", ref top);
                double left = wa.X + ((wa.Width / 2d) - (WindowPosLegacy.Width / 2d));
                RegHelpers.ReadRegistryDouble(SettingsManager.RegMain, "Restore_Left", ref left);

                // Only the stored top-left corner is tested; if no screen's working area holds
                // that point, the window is recentred on the primary screen.
                var screen = System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains((int)left, (int)top));
                if (!screen)
                {
                    top = wa.Y + ((wa.Height / 2d) - (WindowPosLegacy.Height / 2d));
                    left = wa.X + ((wa.Width / 2d) - (WindowPosLegacy.Width / 2d));
                }

                var wnd = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(this);
                SetWindowPos(wnd.Handle, IntPtr.Zero, (int)left, (int)top, WindowPosLegacy.Width, WindowPosLegacy.Height, SetWindowPosFlags.ASYNCWINDOWPOS);
            }
            else
            {
                if (IsDpiChanged == false)
                {
                    var screen = System.Windows.Forms.Screen.AllScreens.SingleOrDefault(s => s.WorkingArea.Contains(WindowPosLegacy.Left, WindowPosLegacy.Top));
                    if (screen != null)
                    {
                        // Example: working area Y 0 with height 1040, and window top 600 with
                        // height 600. Since 1200 passes 1040, top becomes 440 and the bottom edge
                        // sits on the working-area edge, while left, width and height are kept.
                        if (WindowPosLegacy.Top + WindowPosLegacy.Height > screen.WorkingArea.Y + screen.WorkingArea.Height)
                        {
                            var top = screen.WorkingArea.Y + screen.WorkingArea.Height - WindowPosLegacy.Height;
                            var wnd = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(this);
                            SetWindowPos(wnd.Handle, IntPtr.Zero, WindowPosLegacy.Left, top, WindowPosLegacy.Width, WindowPosLegacy.Height, SetWindowPosFlags.ASYNCWINDOWPOS);
                        }
                    }
                }
                else
                    IsDpiChanged = false;
            }

        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var link = sender as Hyperlink;
            // Space runs the link's command with its parameter, but only when CanExecute allows
            // it.
            if (link != null && e.Key == Key.Space && link.Command.CanExecute(link.CommandParameter))
                link.Command.Execute(link.CommandParameter);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Saved as strings under the same names that the first size change reads back; the
            // view model is then disposed.
            RegHelpers.SaveRegistryString(SettingsManager.RegMain, "Restore_Top", WindowPosLegacy.Top.ToString());
            RegHelpers.SaveRegistryString(SettingsManager.RegMain, "Restore_Left", WindowPosLegacy.Left.ToString());
            (this.DataContext as IDisposable).Dispose();

        }
    }
}
