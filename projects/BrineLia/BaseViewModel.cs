using System;
using System.Threading;
using System.Windows;

namespace BrineLia
{
    /// <summary>View-model base: keeps its window and the synchronization context it was created on.</summary>
    public class BaseViewModel : Notify, IDisposable
    {
        protected SynchronizationContext syncContext;

        // the window is kept (and taken) as object: a view-model then loads and runs where WPF is absent (tests under Mono)
        private object m_window;

        public BaseViewModel()
        {
            syncContext = SynchronizationContext.Current;
        }

        /// <param name="window">the view-model's window (a System.Windows.Window) or null</param>
        public BaseViewModel(object window)
        {
            m_window = window;
            syncContext = SynchronizationContext.Current;
        }

        public Window Window
        {
            get { return (Window)m_window; }
            set { m_window = value; }
        }

        public virtual void Dispose()
        {
        }
    }
}
