/*
 * Embeds a WPF control in a native parent window as a child HwndSource and carries keyboard focus
 * between the two. A subclass supplies the control through GetView and receives COM objects
 * through SetObjects. The host calls GetWPFControlHwnd to create or resize the child and get its
 * handle, then calls Close to dispose the context, the view and the source. A message hook claims
 * all keys and hands Tab off to the parent at the first or last element. It also places focus on
 * entry and raises a one-time first-paint callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using torlelio.interop;
using BeldeRia;

namespace WPFHosting
{
    public class CWPFHostControl : IWPFControlHostDlg
    {
        protected const int WS_CHILD = 0x40000000;
        protected const int WS_VISIBLE = 0x10000000;
        protected const int WS_TABSTOP = 0x00010000;
        private const int WM_GETDLGCODE = 0x0087;
        private const int WM_CHAR = 0x0102;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_PAINT = 0x000F;
        private const int WM_SHOWWINDOW = 0x0018;
        private const int WM_SIZE = 0x0005;
        private const int WM_ERASEBKGND = 0x0014;
        private const int DLGC_WANTARROWS = 0x0001;
        private const int DLGC_WANTTAB = 0x0002;
        private const int DLGC_WANTALLKEYS = 0x0004;
        private const int DLGC_WANTCHARS = 0x0080;
        private const int VK_TAB = 0x09;
        private const int VK_SHIFT = 0x10;
        private const int VK_ENTER = 0x0D;
        private const int VK_ESCAPE = 0x1B;
        private const int WM_NEXTDLGCTL = 0x0028;
        private const int WM_SETFOCUS = 0x0007;
        private const int WM_KILLFOCUS = 0x0008;

        protected Control customView;
        public HwndSource customSource;
        public IDisposable context;
        public IntPtr m_parent = IntPtr.Zero;

        /// <summary>
        /// Set on the first WM_PAINT so OnHwndSourceFirstPaint fires once per instance.
        /// </summary>
        private bool isCreatedSend;
        /// <summary>
        /// True once focus has been placed on entry; cleared when focus leaves within the same
        /// foreground window or Tab leaves the view, so the next WM_SETFOCUS places it again.
        /// </summary>
        private bool _isSaveFocus;
        private IntPtr _hwndOwner = IntPtr.Zero;
        /// <summary>
        /// Starts a minute in the past so the first WM_SETFOCUS passes the 0.1 second check.
        /// </summary>
        private DateTime _lostFocusTime = DateTime.Now.AddMinutes(-1);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern short GetKeyState(int keyCode);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, RedrawWindowFlags flags);

        public HwndSourceFirstPaint OnHwndSourceFirstPaint { get; set; }

        public CWPFHostControl()
        {
        }

        /// <summary>
        /// Escape and Enter are reposted to the parent as key down and up so the native dialog
        /// handles them; the hook is removed first, so it stops filtering this source's messages
        /// afterwards.
        /// </summary>
        protected void customView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                customSource.RemoveHook(ChildHwndSourceHook);
                PostMessage(m_parent, WM_KEYDOWN, e.Key == Key.Escape ? VK_ESCAPE : VK_ENTER, 0);
                PostMessage(m_parent, WM_KEYUP, e.Key == Key.Escape ? VK_ESCAPE : VK_ENTER, 0);
            }
        }

        protected virtual Control GetView()
        {
            return null;
        }

        /// <summary>
        /// neighbour is the element one step against the tab direction, and focus is moved to the
        /// view's first and last elements to compare with it. For a forward tab where the element
        /// before the focused one is the last, isFocusLast is true and focus returns to neighbour;
        /// otherwise it returns to the element focused at entry.
        /// </summary>
        protected void IsFocusFirstOrLast(bool tabForward, out bool isFocusFirst, out bool isFocusLast)
        {
            UIElement focused = Keyboard.FocusedElement as UIElement;
            isFocusFirst = isFocusLast = false;
            if (focused == null)
                return;

            focused.MoveFocus(new TraversalRequest(tabForward ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));
            UIElement neighbour = Keyboard.FocusedElement as UIElement;

            if (customView.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)))
            {
                isFocusFirst = neighbour == Keyboard.FocusedElement as UIElement;
            }
            if (customView.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last)))
            {
                isFocusLast = neighbour == Keyboard.FocusedElement as UIElement;
            }

            if (isFocusFirst && !tabForward || isFocusLast && tabForward)
                neighbour.Focus();
            else
                focused.Focus();
        }

        protected IntPtr ChildHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Reporting all these DLGC flags makes the dialog manager pass arrows, Tab and
            // characters to the child instead of using them itself.
            if (msg == WM_GETDLGCODE)
            {
                handled = true;
                return new IntPtr(DLGC_WANTARROWS | DLGC_WANTTAB | DLGC_WANTALLKEYS | DLGC_WANTCHARS);
            }

            if (msg == WM_CHAR)
            {
                if (wParam.ToInt32() == VK_TAB)
                {
                    handled = true;
                    // GetKeyState sets the high bit while Shift is down, so tabForward is false
                    // for Shift+Tab.
                    bool tabForward = (GetKeyState(VK_SHIFT) & 0x8000) != 0x8000;
                    bool isFocusFirst;
                    bool isFocusLast;
                    IsFocusFirstOrLast(tabForward, out isFocusFirst, out isFocusLast);
                    // At the edge, a Tab press is posted to the window GetWindow returns for
                    // GW_HWNDFIRST relative to the parent, so the native side moves focus on.
                    if (isFocusLast && tabForward || isFocusFirst && !tabForward)
                    {
                        IntPtr firstWindow = GetWindow(m_parent, (uint)GetWindow_Cmd.GW_HWNDFIRST);
                        PostMessage(firstWindow, WM_KEYDOWN, VK_TAB, 0);
                        PostMessage(firstWindow, WM_KEYUP, VK_TAB, 0);
                        _isSaveFocus = false;
                    }
                }
            }
            else if (msg == WM_SETFOCUS)
            {
                // The foreground window at the first focus gain becomes the owner used by the
                // WM_KILLFOCUS test.
                if (_hwndOwner == IntPtr.Zero)
                    _hwndOwner = GetForegroundWindow();

                if (!_isSaveFocus)
                {
                    _isSaveFocus = true;
                    // If focus comes back within 0.1 seconds of a loss it stays where WPF put it;
                    // otherwise it goes to the first element for Tab or the last for Shift+Tab.
                    if ((DateTime.Now - _lostFocusTime).TotalSeconds > 0.1)
                    {
                        handled = true;
                        bool tabForward = (GetKeyState(VK_SHIFT) & 0x8000) != 0x8000;
                        customView.MoveFocus(new TraversalRequest(tabForward ? FocusNavigationDirection.First : FocusNavigationDirection.Last));
                    }
                }
            }
            else if (msg == WM_KILLFOCUS)
            {
                // A loss while another foreground window is active leaves _isSaveFocus set, so
                // coming back does not move focus.
                if (_hwndOwner == GetForegroundWindow())
                {
                    _isSaveFocus = false;
                    _lostFocusTime = DateTime.Now;
                }
            }
            else if (msg == WM_PAINT)
            {
                if (!isCreatedSend)
                {
                    isCreatedSend = true;
                    // handled stays false, so WPF still paints this message.
                    if (OnHwndSourceFirstPaint != null && hwnd != IntPtr.Zero)
                        OnHwndSourceFirstPaint(hwnd);
                }
            }
            else if (msg == WM_ERASEBKGND && customView != null)
            {
                customView.Refresh();
            }

            return IntPtr.Zero;
        }

        public virtual void SetObjects(uint index, object ppUnk)
        {
        }

        public int GetWPFControlHwnd(int parent, int x, int y, int width, int height)
        {
            return (int)GetWPFControlHwnd((long)parent, x, y, width, height);
        }

        /// <summary>
        /// A later call only resizes the existing view and returns the same handle; the first call
        /// creates the source as a visible tab-stop child of parent and keeps parent in m_parent
        /// for the key hand-offs.
        /// </summary>
        public long GetWPFControlHwnd(long parent, int x, int y, int width, int height)
        {
            if (customView != null)
            {
                customView.Width = width;
                customView.Height = height;
                customView.Refresh();
                return customSource.Handle.ToInt32();
            }

            HwndSourceParameters parameters = new HwndSourceParameters("SourceParamsView");
            parameters.PositionX = x;
            parameters.PositionY = y;
            parameters.Height = height;
            parameters.Width = width;
            parameters.ParentWindow = m_parent = new IntPtr(parent);
            parameters.WindowStyle = WS_VISIBLE | WS_CHILD | WS_TABSTOP;

            customSource = new HwndSource(parameters);
            customView = GetView();
            customView.SetResourceReference(FrameworkElement.StyleProperty, "UserControlStyle");
            customView.InvalidateMeasure();
            customSource.SizeToContent = SizeToContent.WidthAndHeight;
            customSource.AddHook(ChildHwndSourceHook);
            customSource.RootVisual = customView;
            customView.KeyDown += customView_KeyDown;
            customView.Width = width;
            customView.Height = height;
            customView.BorderThickness = new Thickness(0);
            customView.Refresh();

            return customSource.Handle.ToInt32();
        }

        public virtual void KillFocus()
        {
        }

        public virtual void SetActive()
        {
        }

        /// <summary>
        /// Expects GetWPFControlHwnd to have run, since customView and customSource are used
        /// without a null check; the context is disposed before the view is hidden, and 0 is
        /// returned.
        /// </summary>
        public virtual int Close(int apply)
        {
            if (context != null)
                context.Dispose();

            customView.Visibility = Visibility.Hidden;
            customSource.Dispose();
            context = null;
            customView = null;
            customSource = null;
            return 0;
        }

        private enum GetWindow_Cmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        [Flags]
        public enum RedrawWindowFlags : uint
        {
            Invalidate = 0x1,
            InternalPaint = 0x2,
            Erase = 0x4,
            Validate = 0x8,
            NoInternalPaint = 0x10,
            NoErase = 0x20,
            NoChildren = 0x40,
            AllChildren = 0x80,
            UpdateNow = 0x100,
            EraseNow = 0x200,
            Frame = 0x400,
            NoFrame = 0x800
        }
    }
}
