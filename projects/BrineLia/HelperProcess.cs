using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace BrineLia
{
    /// <summary>Starting helper processes (elevated, un-elevated) and looking at the running ones.</summary>
    public static class HelperProcess
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessWithTokenW(IntPtr token, int logonFlags, string applicationName, string commandLine, int creationFlags,
                                                           IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern int ResumeThread(IntPtr thread);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        private const int SW_RESTORE = 9;
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_PRIMARY = 0x018B; // query, assign primary, duplicate, adjust default and session id
        private const int SecurityImpersonation = 2, TokenPrimary = 1, CREATE_SUSPENDED = 0x4;

        /// <summary>Starts the program with the "runas" verb (UAC asks for administrator rights); null and the reason if it did not start.</summary>
        public static Process CreateElevatedProcessRunAs(string fileName, string arguments, out string error)
        {
            return Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true, Verb = "runas" }, out error);
        }

        /// <summary>Starts the program with the rights of the user (no elevation): from an administrator (elevated) process with the token of the user's shell; null and the reason if it did not start.</summary>
        public static Process CreateUnElevatedProcess(string fileName, string arguments, out string error)
        {
            if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                return Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }, out error);

            error = string.Empty;
            IntPtr shellToken = IntPtr.Zero, token = IntPtr.Zero;
            try
            {
                int shellId;
                if (GetWindowThreadProcessId(GetShellWindow(), out shellId) == 0)
                    throw new Win32Exception();
                using (Process shell = Process.GetProcessById(shellId))
                    if (!OpenProcessToken(shell.Handle, TOKEN_DUPLICATE, out shellToken) || !DuplicateTokenEx(shellToken, TOKEN_PRIMARY, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out token))
                        throw new Win32Exception();

                var startup = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)) };
                PROCESS_INFORMATION info;
                if (!CreateProcessWithTokenW(token, 0, null, string.Format("\"{0}\" {1}", fileName, arguments), CREATE_SUSPENDED, IntPtr.Zero, null, ref startup, out info))
                    throw new Win32Exception();
                Process process = Process.GetProcessById(info.dwProcessId);
                ResumeThread(info.hThread);
                CloseHandle(info.hThread);
                CloseHandle(info.hProcess);
                return process;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
            finally
            {
                if (shellToken != IntPtr.Zero)
                    CloseHandle(shellToken);
                if (token != IntPtr.Zero)
                    CloseHandle(token);
            }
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
