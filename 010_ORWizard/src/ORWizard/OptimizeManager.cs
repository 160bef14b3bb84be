/*
 * Exposes WPF dialogs to a native host through COM: one wizard class behind IOptimizationWizard
 * and three progress windows behind IProgressDlg. Each class takes a parent window handle and an
 * untyped manager object and casts the object to IOptimizeManager. It builds its view around that
 * manager, makes the host window its owner and places it according to the host's show state. It
 * then runs the view modally, releases the COM reference and forces a garbage collection. The int
 * overloads widen the handle and forward to the long ones, and the result is the dialog's result,
 * or false when nothing was shown.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

using OptimizeManager.interop;
using BrineLia;
using BrineLia;
using ORWizard.Views;

namespace ORWizard
{
    #region COMWizard

    /// <summary>
    /// Optimize Task Flow implementation
    /// </summary>
    [Guid("58e25eae-1dff-4e54-af52-f7c47e2db90f")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("ORWizard.COMWizard")]
    [ComVisible(true)]
    public class COMWizard : IOptimizationWizard
    {
        /// <summary>
        /// Wizard intializer for IOptimizationWizard
        /// </summary>
        /// <param name="_hwnd"></param>
        /// <param name="pOptimizationManager"></param>
        public bool ShowOptimizationWizard(int _hwnd, object pOptimizationManager)
        {
            // Widening int to long keeps the sign, so a negative handle stays negative and later
            // fails the > 0 test; all real work happens in the long overload.
            return ShowOptimizationWizard((long)_hwnd, pOptimizationManager);
        }

        /// <summary>
        /// Returns true only when an IOptimizeManager was supplied and the wizard closed with a
        /// true result; every other path returns false.
        /// </summary>
        public bool ShowOptimizationWizard(long _hwnd, object pOptimizationManager)
        {
            bool? retValue = null;

            // The "as" cast gives null for a null argument or any object not implementing
            // IOptimizeManager, and then no window is created at all.
            IOptimizeManager optMng = pOptimizationManager as IOptimizeManager;
            if (optMng != null)
            {
                // optMng is passed by ref, so the view may replace it; the release after the
                // dialog acts on whatever reference the variable holds at that point.
                OptimizeStepView window = new OptimizeStepView(ref optMng) {ShowInTaskbar = false};

                // set the parent window of the wizard.
                WindowInteropHelper helper = new WindowInteropHelper(window);
                // Owning the dialog by the host's native window keeps the modal wizard above that
                // window; a zero handle leaves it without an owner.
                helper.Owner = new IntPtr(_hwnd);
                window.ShowActivated = true;

                // Default for an unusable handle: with _hwnd of 0 the placement query is skipped,
                // the state stays SW_MAXIMIZE and the wizard opens centred on the screen.
                ShowWindowState showWindowState = ShowWindowState.SW_MAXIMIZE;
                if (_hwnd > 0)
                {
                    // Only the show state is read from the host window's placement; it decides
                    // between centring the dialog and restoring the host first.
                    showWindowState = UIHelper.GetPlacement(new IntPtr(_hwnd)).showWindowState;
                }
                if (showWindowState == ShowWindowState.SW_MAXIMIZE)
                {
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                else if (showWindowState == ShowWindowState.SW_HIDE || showWindowState == ShowWindowState.SW_SHOWMINIMIZED)
                {
                    // if already minimize or hidden, restore the window.
                    UIHelper.ShowWindowAsync(new IntPtr(_hwnd), 1);
                }

                // ShowDialog blocks until the window closes, so the view uses the manager for the
                // whole call and it is released only after this returns.
                retValue = window.ShowDialog();

                COMUtils.ReleaseComRef(optMng);

                // Forces a full collection once the window is closed and the manager released,
                // instead of leaving it to the runtime's own schedule.
                GC.Collect();
            }

            // A null result, reached when no IOptimizeManager was given, is turned into false for
            // the COM caller.
            if (retValue == null)
            {
                return false;
            }

            return (bool)retValue;
        }
    }

    #endregion

    #region COMOptProgress

    /// <summary>
    /// Optimize Task Progress implementation in separate window
    /// </summary>
    [Guid("15061bc9-6d36-4109-9cd1-785b28d1ca96")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("ORWizard.COMOptProgress")]
    [ComVisible(true)]
    public class COMOptProgress : IProgressDlg
    {
        /// <summary>
        /// Progess initialization for IProgressDlg
        /// </summary>
        /// <param name="hWndParent">Handle to parent window</param>
        /// <param name="pOptimizationManager">Reference to IOptimizeManager</param>
        /// <returns></returns>
        public bool Show(int hWndParent, object pOptimizationManager)
        {
            return Show((long)hWndParent, pOptimizationManager);
        }

        /// <summary>
        /// Same sequence as the wizard, but shows ProgressOptimizeView and passes its dialog result
        /// back through IProgressDlg.
        /// </summary>
        public bool Show(long hWndParent, object pOptimizationManager)
        {
            bool? retValue = null;
            IOptimizeManager optMng = pOptimizationManager as IOptimizeManager;

            if (optMng != null)
            {
                // The view receives the manager by ref and may change what optMng refers to before
                // it is released below.
                ProgressOptimizeView window = new ProgressOptimizeView(ref optMng);

                // set the parent window of the wizard.
                WindowInteropHelper helper = new WindowInteropHelper(window);
                helper.Owner = new IntPtr(hWndParent);
                window.ShowActivated = true;

                ShowWindowState showWindowState = ShowWindowState.SW_MAXIMIZE;
                // Handles of zero or below skip GetPlacement, so the progress window is centred on
                // the screen as for a maximized host.
                if (hWndParent > 0)
                {
                    showWindowState = UIHelper.GetPlacement(new IntPtr(hWndParent)).showWindowState;
                }
                if (showWindowState == ShowWindowState.SW_MAXIMIZE)
                {
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                else if (showWindowState == ShowWindowState.SW_HIDE || showWindowState == ShowWindowState.SW_SHOWMINIMIZED)
                {
                    // if already minimize or hidden, restore the window.
                    UIHelper.ShowWindowAsync(new IntPtr(hWndParent), 1);
                }

                // Blocks the COM call until the progress window closes; its DialogResult becomes
                // the return value.
                retValue = window.ShowDialog();

                COMUtils.ReleaseComRef(optMng);

                GC.Collect();

            }

            // No manager means no window and a false result.
            if (retValue == null)
            {
                return false;
            }

            return (bool)retValue;
        }
    }

    #endregion

    #region COMWFOOptProgress

    /// <summary>
    /// WFO Optimize Task Progress implementation in separate window
    /// </summary>
    [Guid("d84f158b-c184-4a8f-bf15-050b01418233")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("ORWizard.COMWFOptProgress")]
    [ComVisible(true)]
    public class COMWFOptProgress : IProgressDlg
    {
        /// <summary>
        /// Progess initialization for IProgressDlg
        /// </summary>
        /// <param name="hWndParent">Handle to parent window</param>
        /// <param name="pOptimizationManager">Reference to IOptimizeManager</param>
        /// <returns></returns>
        public bool Show(int hWndParent, object pOptimizationManager)
        {
            return Show((long)hWndParent, pOptimizationManager);
        }

        /// <summary>
        /// Same flow as the other progress dialogs, using ProgressWFOView; COM clients create this
        /// class through its ProgId.
        /// </summary>
        public bool Show(long hWndParent, object pOptimizationManager)
        {
            bool? retValue = null;
            IOptimizeManager optMng = pOptimizationManager as IOptimizeManager;

            if (optMng != null)
            {
                ProgressWFOView window = new ProgressWFOView(ref optMng);

                // set the parent window of the wizard.
                WindowInteropHelper helper = new WindowInteropHelper(window);
                // Ownership by the host handle keeps the progress window above the host while it
                // runs modally.
                helper.Owner = new IntPtr(hWndParent);
                window.ShowActivated = true;

                ShowWindowState showWindowState = ShowWindowState.SW_MAXIMIZE;
                if (hWndParent > 0)
                {
                    showWindowState = UIHelper.GetPlacement(new IntPtr(hWndParent)).showWindowState;
                }
                if (showWindowState == ShowWindowState.SW_MAXIMIZE)
                {
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                else if (showWindowState == ShowWindowState.SW_HIDE || showWindowState == ShowWindowState.SW_SHOWMINIMIZED)
                {
                    // if already minimize or hidden, restore the window.
                    UIHelper.ShowWindowAsync(new IntPtr(hWndParent), 1);
                }

                retValue = window.ShowDialog();

                // The manager reference is released only after ShowDialog returns, since the view
                // uses it while it is open.
                COMUtils.ReleaseComRef(optMng);

                GC.Collect();
            }

            if (retValue == null)
            {
                return false;
            }

            return (bool)retValue;
        }
    }

    #endregion

    #region COMMatrixOptProgress

    /// <summary>
    /// Matrix Optimize Task Progress implementation in separate window
    /// </summary>
    [Guid("296bc354-65a9-4bab-b8a9-79fd653cf199")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("ORWizard.COMMatrixOptProgress")]
    [ComVisible(true)]
    public class COMMatrixOptProgress : IProgressDlg
    {
        /// <summary>
        /// Progess initialization for IProgressDlg
        /// </summary>
        /// <param name="hWndParent">Handle to parent window</param>
        /// <param name="pOptimizationManager">Reference to IOptimizeManager</param>
        /// <returns></returns>
        public bool Show(int hWndParent, object pOptimizationManager)
        {
            return Show((long)hWndParent, pOptimizationManager);
        }

        /// <summary>
        /// Same flow again, using ProgressMatrixView; returns false unless a manager was given and
        /// the window closed with true.
        /// </summary>
        public bool Show(long hWndParent, object pOptimizationManager)
        {
            bool? retValue = null;
            IOptimizeManager optMng = pOptimizationManager as IOptimizeManager;

            if (optMng != null)
            {
                ProgressMatrixView window = new ProgressMatrixView(ref optMng);

                // set the parent window of the wizard.
                WindowInteropHelper helper = new WindowInteropHelper(window);
                helper.Owner = new IntPtr(hWndParent);
                window.ShowActivated = true;

                ShowWindowState showWindowState = ShowWindowState.SW_MAXIMIZE;
                if (hWndParent > 0)
                {
                    // The host's show state decides placement: maximized centres the window,
                    // hidden or minimized restores the host first.
                    showWindowState = UIHelper.GetPlacement(new IntPtr(hWndParent)).showWindowState;
                }
                if (showWindowState == ShowWindowState.SW_MAXIMIZE)
                {
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                else if (showWindowState == ShowWindowState.SW_HIDE || showWindowState == ShowWindowState.SW_SHOWMINIMIZED)
                {
                    // if already minimize or hidden, restore the window.
                    UIHelper.ShowWindowAsync(new IntPtr(hWndParent), 1);
                }

                retValue = window.ShowDialog();

                COMUtils.ReleaseComRef(optMng);

                // Collection is forced after every shown dialog, right after the manager is
                // released.
                GC.Collect();
            }

            if (retValue == null)
            {
                return false;
            }

            return (bool)retValue;
        }
    }

    #endregion
}
