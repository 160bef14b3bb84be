/*
 * Shows an old and a new text in two line-aligned list boxes, keeps their scroll offsets and
 * selected rows in step, and lets the user jump between the change positions held in the view
 * model's listAttentionPoints. A host drives it through IDiffWindow: Create stores the callback,
 * sets the native owner and shows the window modally, Compare replaces the displayed view model,
 * and Close shuts the window. CursorPos is set by either list's selection handler and is read by
 * the four navigation commands' Executed and CanExecute handlers. Two closing flags ensure that
 * each way of closing reports at most one action to the callback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PLImportDiffDialog
{
    /// <summary>
    /// Interaction logic for DiffWindow.xaml
    /// </summary>
    public partial class DiffWindow : Window, IDiffWindow
    {
        /// <summary>
        /// Host callback stored by Create; the button and closing handlers dereference it, so they
        /// rely on Create having run first.
        /// </summary>
        private IDiffWindowCallback m_pCallback;

        /// <summary>
        /// Set only by IDiffWindow.Close, so that Window_Closing skips the KEEP_ALL report when the
        /// host itself closes the window.
        /// </summary>
        private bool bClosingFromOwner;
        /// <summary>
        /// True once a dialog-ending action has been reported or closing has begun; Window_Closing
        /// then reports nothing more.
        /// </summary>
        private bool bClosing;

        public DiffWindow()
        {
            InitializeComponent();

            SetCursorPos(0);

            // Sample data so the window has something to bind to when it is built without a host;
            // Compare replaces it.
            DataContext = new DifferenceViewModel("Design-Time stub", "456\r\n123", "456\r\n456");
        }

        #region IDiffWindow Members

        /// <summary>
        /// Does nothing unless _hWnd holds an IntPtr; otherwise it makes that native window the
        /// owner, reports UPLOAD_1 and then shows the dialog modally.
        /// </summary>
        void IDiffWindow.Create(IDiffWindowCallback _refCallback, ValueType _hWnd)
        {
            m_pCallback = _refCallback;
            if (_hWnd is IntPtr)
            {
                IntPtr hWnd = ((IntPtr)_hWnd);

                var helper = new System.Windows.Interop.WindowInteropHelper(this);
                helper.Owner = hWnd;

                // The action is reported before ShowDialog because ShowDialog does not return
                // until the window closes.
                m_pCallback.UserAction(EAction.UPLOAD_1);

                ShowDialog();
            }
        }

        /// <summary>
        /// Builds a new view model from the two texts, which also replaces the listAttentionPoints
        /// read by the navigation commands.
        /// </summary>
        void IDiffWindow.Compare(string sName, string sOld, string sNew)
        {
            DataContext = new DifferenceViewModel(sName, sOld, sNew);

            // Clearing both selections lets the selection handlers set CursorPos to -1. At -1
            // every navigation CanExecute handler reports false until a row is selected again.
            newListBox.SelectedIndex = -1;
            oldListBox.SelectedIndex = -1;
        }

        void IDiffWindow.Close()
        {
            // The flag is set first because this.Close raises Window_Closing, which must see the
            // flag to skip the KEEP_ALL report.
            bClosingFromOwner = true;
            this.Close();
        }

        #endregion

        /// <summary>
        /// Row index of the current selection, shared by both lists; it is -1 when nothing is
        /// selected.
        /// </summary>
        private int CursorPos { get; set; }

        private void Bottom_Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
                return;
            // The button's Tag holds the EAction as a number, which Convert.ToInt32 turns into the
            // enum value.
            EAction action = (EAction)Convert.ToInt32(btn.Tag);

            // These three actions end the dialog, so the flag is set before the callback runs; a
            // later close then does not add a KEEP_ALL report on top of them.
            bClosing = action == EAction.KEEP_ALL || action == EAction.UPDATE_LIB_CONST || action == EAction.UPLOAD_2;

            m_pCallback.UserAction(action);
        }

        private void SetCursorPos(int nPos)
        {
            if (newListBox != null)
            {
                if (newListBox.Items.Count <= nPos)
                {
                    newListBox.SelectedIndex = nPos;
                }
                else
                {
                    newListBox.SelectedIndex = newListBox.Items.Count - 1;
                }
            }
            if (oldListBox != null)
            {
                if (oldListBox.Items.Count <= nPos)
                {
                    oldListBox.SelectedIndex = nPos;
                }
                else
                {
                    oldListBox.SelectedIndex = oldListBox.Items.Count - 1;
                }
            }
        }

        //Helpers ############################################################################################################################
        public Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }

            // Exact type comparison, so a subclass of the requested type does not match.
            if (element.GetType() == type)
            {
                return element;
            }

            Visual foundElement = null;
            // Applying the template first makes template parts, such as a ListBox's inner
            // ScrollViewer, present in the visual tree before its children are counted.
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }

            // Depth-first search that returns the first match under the earliest child, or null
            // when nothing in the subtree matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);

                if (foundElement != null)
                {
                    break;
                }
            }

            return foundElement;
        }

        /// <summary>
        /// Copies the old list's offsets to the new list. The new list's own ScrollChanged then
        /// copies them back, and the exchange ends because scrolling to an offset that is already
        /// held raises no further change.
        /// </summary>
        private void oldListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var oldScrollViewer = GetDescendantByType(oldListBox, typeof(ScrollViewer)) as ScrollViewer;
            var newScrollViewer = GetDescendantByType(newListBox, typeof(ScrollViewer)) as ScrollViewer;

            newScrollViewer.ScrollToVerticalOffset(oldScrollViewer.VerticalOffset);
            newScrollViewer.ScrollToHorizontalOffset(oldScrollViewer.HorizontalOffset);

            // Makes WPF re-run the CanExecute handlers so that the navigation buttons are updated.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Mirror of oldListBox_ScrollChanged with the two lists' roles swapped.
        /// </summary>
        private void newListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var newScrollViewer = GetDescendantByType(newListBox, typeof(ScrollViewer)) as ScrollViewer;
            var oldScrollViewer = GetDescendantByType(oldListBox, typeof(ScrollViewer)) as ScrollViewer;

            oldScrollViewer.ScrollToVerticalOffset(newScrollViewer.VerticalOffset);
            oldScrollViewer.ScrollToHorizontalOffset(newScrollViewer.HorizontalOffset);

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Selects row nIndexToGo in both lists and scrolls only when that row lies outside the new
        /// list's visible range; the comparisons treat VerticalOffset and ViewportHeight as row
        /// counts. Example: with offset 10 and viewport 20, target 35 lies past 30, so both lists
        /// scroll to offset 34 and row 35 is selected. Target 15 is already visible, so it is only
        /// selected.
        /// </summary>
        private void GoToIndex(int nIndexToGo)
        {
            var newScrollViewer = GetDescendantByType(newListBox, typeof(ScrollViewer)) as ScrollViewer;
            var oldScrollViewer = GetDescendantByType(oldListBox, typeof(ScrollViewer)) as ScrollViewer;

            if (newScrollViewer.VerticalOffset > nIndexToGo)
            {
                // Scrolls to one row above the target so the target is not the topmost row; a
                // target of 0 is clamped to offset 0.
                int nVerticalOffset = (nIndexToGo > 0 ? nIndexToGo - 1 : 0);
                newScrollViewer.ScrollToVerticalOffset(nVerticalOffset);
                oldScrollViewer.ScrollToVerticalOffset(nVerticalOffset);

                newListBox.SelectedIndex = nIndexToGo;
                oldListBox.SelectedIndex = nIndexToGo;
            }
            else if (newScrollViewer.VerticalOffset + newScrollViewer.ViewportHeight < nIndexToGo)
            {
                int nVerticalOffset = nIndexToGo > 0 ? nIndexToGo - 1 : 0;
                newScrollViewer.ScrollToVerticalOffset(nVerticalOffset);
                oldScrollViewer.ScrollToVerticalOffset(nVerticalOffset);

                newListBox.SelectedIndex = nIndexToGo;
                oldListBox.SelectedIndex = nIndexToGo;
            }
            else
            {
                newListBox.SelectedIndex = nIndexToGo;
                oldListBox.SelectedIndex = nIndexToGo;
            }
        }

        /// <summary>
        /// True only when the data context is a DifferenceViewModel with at least one attention
        /// point and both list boxes exist; otherwise every command handler returns early or
        /// disables its command.
        /// </summary>
        private bool CommandPreChecks()
        {
            if (!(this.DataContext is DifferenceViewModel))
            {
                return false;
            }
            if ((this.DataContext as DifferenceViewModel).listAttentionPoints == null)
            {
                return false;
            }
            if ((this.DataContext as DifferenceViewModel).listAttentionPoints.Count == 0)
            {
                return false;
            }
            if (newListBox == null)
            {
                return false;
            }
            if (oldListBox == null)
            {
                return false;
            }
            return true;
        }

        private void ScrollToFirst_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!CommandPreChecks())
            {
                return;
            }

            // The points are collected in increasing row order, so index 0 is the first change.
            var val = (this.DataContext as DifferenceViewModel).listAttentionPoints[0];
            GoToIndex(val);
        }

        private void ScrollToNext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!CommandPreChecks())
            {
                return;
            }

            // Finds the smallest point after the cursor. For example, points 2, 7 and 15 with
            // CursorPos 7 give 15; nothing happens when no point follows the cursor.
            var query = from val in (this.DataContext as DifferenceViewModel).listAttentionPoints
                        where val > CursorPos
                        orderby val
                        select val;
            if (query.Count() > 0)
            {
                var val = query.First();
                GoToIndex(val);
            }
        }

        private void ScrollToPrev_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!CommandPreChecks())
            {
                return;
            }

            // Try to find the next point which is less than the current position
            var query = from val in (this.DataContext as DifferenceViewModel).listAttentionPoints
                        where val < CursorPos
                        orderby val
                        select val;
            if (query.Count() > 0)
            {
                // The last of the ascending points below the cursor is the nearest one before it.
                // For example, CursorPos 7 with points 2, 7 and 15 gives 2.
                var val = query.Last();
                GoToIndex(val);
            }
        }

        private void ScrollToLast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!CommandPreChecks())
            {
                return;
            }

            // The last entry is the highest position.
            var val = (this.DataContext as DifferenceViewModel).listAttentionPoints[(this.DataContext as DifferenceViewModel).listAttentionPoints.Count - 1];
            GoToIndex(val);
        }

        /// <summary>
        /// Enabled only when a row is selected and it lies after the first point.
        /// </summary>
        private void ScrollToFirst_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!this.CommandPreChecks())
            {
                e.CanExecute = false;
                return;
            }

            var val = (this.DataContext as DifferenceViewModel).listAttentionPoints[0];
            if (this.CursorPos == -1)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = this.CursorPos > val;
        }

        /// <summary>
        /// Enabled only when a row is selected before the last point, which is exactly when
        /// ScrollToNext_Executed finds a target.
        /// </summary>
        private void ScrollToNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!this.CommandPreChecks())
            {
                e.CanExecute = false;
                return;
            }

            var val = (this.DataContext as DifferenceViewModel).listAttentionPoints[(this.DataContext as DifferenceViewModel).listAttentionPoints.Count - 1];
            if (this.CursorPos == -1)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = (this.CursorPos < val);
        }

        /// <summary>
        /// A point below the cursor exists exactly when the cursor is past the first point, so this
        /// uses the same test as ScrollToFirst_CanExecute.
        /// </summary>
        private void ScrollToPrev_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!this.CommandPreChecks())
            {
                e.CanExecute = false;
                return;
            }

            var val = (this.DataContext as DifferenceViewModel).listAttentionPoints[0];
            if (this.CursorPos == -1)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = this.CursorPos > val;
        }

        /// <summary>
        /// Enabled only when a row is selected before the last point.
        /// </summary>
        private void ScrollToLast_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!this.CommandPreChecks())
            {
                e.CanExecute = false;
                return;
            }

            var val = (this.DataContext as DifferenceViewModel).listAttentionPoints[(this.DataContext as DifferenceViewModel).listAttentionPoints.Count - 1];
            if (this.CursorPos == -1)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = this.CursorPos < val;
        }

        /// <summary>
        /// Copies the selected row to the other list. That list's handler then assigns the same
        /// index back; the index is unchanged, so no further SelectionChanged is raised and the
        /// exchange ends.
        /// </summary>
        private void newItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CursorPos = (e.Source as ListBox).SelectedIndex;
            this.oldListBox.SelectedIndex = this.CursorPos;
            CommandManager.InvalidateRequerySuggested();//um Executecommands zu aktuallisieren
        }

        /// <summary>
        /// Mirror of newItem_SelectionChanged.
        /// </summary>
        private void oldItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CursorPos = (e.Source as ListBox).SelectedIndex;
            this.newListBox.SelectedIndex = this.CursorPos;
            CommandManager.InvalidateRequerySuggested();//um Executecommands zu aktuallisieren
        }

        /// <summary>
        /// Reports KEEP_ALL once for a close that the user starts directly. A close that follows a
        /// dialog-ending button, or that comes from the host, reports nothing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bClosing)
                return;

            // Set before any report, so that a repeated Closing event does nothing.
            bClosing = true;

            if (bClosingFromOwner)
                return;

            m_pCallback.UserAction(EAction.KEEP_ALL);
        }
    }
}
