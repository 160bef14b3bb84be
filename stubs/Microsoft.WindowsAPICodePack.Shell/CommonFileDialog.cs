// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Shell, not served by the package mirror): the
// Vista-style common file dialog. It reports the platform as unsupported, so callers take their existing
// System.Windows.Forms.FolderBrowserDialog branch.
using System;
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>The Vista common item dialogs are not available here.</summary>
        public static bool IsPlatformSupported
        {
            get { return false; }
        }

        public string InitialDirectory { get; set; }

        public string DefaultDirectory { get; set; }

        public string FileName { get; protected set; }

        public CommonFileDialogResult ShowDialog()
        {
            return ShowDialog(IntPtr.Zero);
        }

        public CommonFileDialogResult ShowDialog(Window window)
        {
            return ShowDialog(IntPtr.Zero);
        }

        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            throw new PlatformNotSupportedException("Common file dialogs require Windows Vista or later.");
        }

        public void Dispose()
        {
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
    }
}
