/*
 * Exposes a COM-creatable class that opens the WPF scheduler window as a modal dialog over a
 * native caller's window. Show builds the window, adds the title-bar adjustments, binds a new
 * SchedulerModelView and blocks in ShowDialog until the window closes. Any exception is caught and
 * dropped, so the caller gets no error.
 */
using ASCIIExportSchedulerDialogs.Windows;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms.Integration;
using System.Windows.Interop;

namespace ASCIIExportSchedulerDialogs
{
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid(IxteTo.GuidsDefinitions.GUIDS.CLSID_DEFINE_CASCIIExportSchedulerDlg)]
    [System.Runtime.InteropServices.ProgId("ASCIIExportScheduler.Activator.1")]
    public sealed class DialogActivator : IASCIIExportSchedulerDlg
    {
        public void Show(int parent)
        {
            try
            {
                MainWindow wnd = new MainWindow();
                WindowInteropHelper helper = new WindowInteropHelper(wnd);

                // A parent of 0 leaves the dialog unowned; any other value is used as a native
                // window handle, so the dialog stays above that window.
                if (parent != 0)
                    helper.Owner = new IntPtr(parent);

                BrineLia.SyraRia.ButtonsHidder.CreateHidder(wnd);

                wnd.DataContext = new SchedulerModelView();
                wnd.ShowActivated = true;
                wnd.ShowInTaskbar = false;
                ElementHost.EnableModelessKeyboardInterop(wnd);
                wnd.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
    }
}
