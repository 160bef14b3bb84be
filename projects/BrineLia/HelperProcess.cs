using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BrineLia
{
    /// <summary>Starting helper processes (elevated, un-elevated) and looking at the running ones.</summary>
    public static class HelperProcess
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_RESTORE = 9;

        /// <summary>Starts the program with the "runas" verb (UAC asks for administrator rights); null and the reason if it did not start.</summary>
        public static Process CreateElevatedProcessRunAs(string fileName, string arguments, out string error)
        {
            return Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true, Verb = "runas" }, out error);
        }

        /// <summary>Starts the program with the rights of the user (no elevation); null and the reason if it did not start.</summary>
        public static Process CreateUnElevatedProcess(string fileName, string arguments, out string error)
        {
            return Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }, out error);
        }

        private static Process Start(ProcessStartInfo info, out string error)
        {
            error = string.Empty;
            try
            {
                return Process.Start(info);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>Whether a process started from the folder runs, other than this one and the named exceptions.</summary>
        public static bool IsRunedAnyProcess(string folder, List<string> exceptNames)
        {
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/');
            int mine = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (process.Id == mine || (exceptNames != null && exceptNames.Any(n => string.Equals(n, process.ProcessName, StringComparison.OrdinalIgnoreCase))))
                        continue;
                    string file = process.MainModule.FileName;
                    if (string.Equals(Path.GetDirectoryName(file).TrimEnd('\\', '/'), root, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                catch (Exception)
                {
                    // a process of another user or one that ended
                }
            }
            return false;
        }

        /// <summary>Another running instance of this program, if any.</summary>
        public static Process GetMineProcess()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
        }

        public static void ActivateProcess(Process process)
        {
            if (process == null || process.MainWindowHandle == IntPtr.Zero)
                return;
            ShowWindow(process.MainWindowHandle, SW_RESTORE);
            SetForegroundWindow(process.MainWindowHandle);
        }

        /// <summary>The user of the console (interactive) session.</summary>
        public static bool GetUserCurrentTerminal(out string userName)
        {
            userName = Environment.UserName;
            return !string.IsNullOrEmpty(userName);
        }
    }
}
