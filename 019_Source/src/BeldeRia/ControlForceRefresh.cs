/*
 * Refresh blocks until dispatcher work queued at Render priority or above has run.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace BeldeRia
{
    public static class ControlForceRefresh
    {
        private static Action EmptyDelegate = delegate() { };


        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
