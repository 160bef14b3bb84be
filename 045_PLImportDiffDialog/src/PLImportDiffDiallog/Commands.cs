/*
 * Defines four static routed UI commands for jumping to the first, next, previous and last change
 * position in the diff window. Each has a display text, a name and Commands as its owner type.
 */
using System.Windows.Input;

namespace PLImportDiffDialog
{
    internal class Commands
    {
        public Commands()
        {
        }

        public static readonly RoutedUICommand ScrollToFirst = new RoutedUICommand("Scroll to First", "ScrollToFirst", typeof(Commands));
        public static readonly RoutedUICommand ScrollToNext = new RoutedUICommand("Scroll to Next", "ScrollToNext", typeof(Commands));
        public static readonly RoutedUICommand ScrollToPrev = new RoutedUICommand("Scroll to Prev", "ScrollToPrev", typeof(Commands));
        public static readonly RoutedUICommand ScrollToLast = new RoutedUICommand("Scroll to Last", "ScrollToLast", typeof(Commands));
    }
}
