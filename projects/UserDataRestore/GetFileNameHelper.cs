using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace UserDataRestore
{
    /// <summary>Picks the backup archive (.mcsettings) to restore.</summary>
    internal static class GetFileNameHelper
    {
        public static bool GetFileName(ref string path, Window owner)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Backup archives (*.mcsettings)|*.mcsettings|All files (*.*)|*.*",
                CheckFileExists = true
            };
            if (!string.IsNullOrWhiteSpace(path))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(path);
                dialog.FileName = Path.GetFileName(path);
            }
            if (dialog.ShowDialog(owner) != true)
                return false;
            path = dialog.FileName;
            return true;
        }
    }
}
