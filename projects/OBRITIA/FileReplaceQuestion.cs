using WPFControls;

namespace OBRITIA
{
    /// <summary>
    /// The "replace the file being restored?" question of SettingsManager.CopyFileArhiveToPath. Kept apart from that method so it
    /// compiles where WPF is absent (Mono): the message box window is only loaded when the question is asked.
    /// </summary>
    internal static class FileReplaceQuestion
    {
        public static CustomMessageBoxResult Show(string text, string title, CustomMessageBoxButtons buttons, CustomMessageBoxImage image, CustomMessageBoxResult defaultResult)
        {
            return CustomMessageBox.Show(text, title, buttons, image, defaultResult);
        }
    }
}
