using System.Windows.Input;

namespace MonteCarloEngine
{
    /// <summary>The window's commands (gestures are added by MonteCarloAnalysisWnd).</summary>
    public static class Commands
    {
        public static readonly RoutedUICommand SaveContent = new RoutedUICommand("Save", "SaveContent", typeof(Commands));
        public static readonly RoutedUICommand CopyContent = new RoutedUICommand("Copy", "CopyContent", typeof(Commands));
        public static readonly RoutedUICommand ShowSummary = new RoutedUICommand("Summary", "ShowSummary", typeof(Commands));
        public static readonly RoutedUICommand CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(Commands));
        public static readonly RoutedUICommand RunAnalysisShuffled = new RoutedUICommand("Run", "RunAnalysisShuffled", typeof(Commands));
        public static readonly RoutedUICommand RunAnalysisDistributed = new RoutedUICommand("Run", "RunAnalysisDistributed", typeof(Commands));
    }
}
