/*
 * Writes timestamped lines to a log file under the Local\Temp folder next to the user's roaming
 * application-data folder. One of the Initialize overloads must run first, because it sets the
 * path that LogText appends to.
 */
using System;
using System.Diagnostics;
using System.IO;
using kwFendetroProxyInterop;

namespace DataFeed {
    public class LogWriter : ILogWriter {
        /// <summary>
        /// Static, so it is shared by every LogWriter in the process; only the first call to the
        /// two-argument Initialize sets it.
        /// </summary>
        static private
            bool initialized = false;
        private string strPath;
        public void Initialize(string Category, string Id) {
            strPath = Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)).FullName;
            Process thisProcess = Process.GetCurrentProcess();
            string strProcessName = Process.GetCurrentProcess().ProcessName + "(k)";
            strPath += string.Format(@"\Local\Temp\IxteTo\Logs\TSSupplier\{0}", Category);
            // After the first call the existing file is kept, so writers with the same Category
            // and Id append to one log.
            if (initialized) {
                Directory.CreateDirectory(strPath);
                strPath += string.Format(@"\{0}[{1}].log", Id, strProcessName);
                return;
            }
            if (!Directory.Exists(strPath)) {
                Directory.CreateDirectory(strPath);
            }

            strPath += string.Format(@"\{0}[{1}].log", Id, strProcessName);
            if (File.Exists(strPath)) {
                File.Delete(strPath);
            }
            initialized = true;
        }
        public void Initialize(string Category, string Id, string fileName) {
            strPath = Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)).FullName;
            // The file name is Id followed by fileName in brackets. Unlike the other overload,
            // this one deletes any existing file on every call.
            strPath += string.Format(@"\Local\Temp\IxteTo\Logs\{0}\{1}[{2}].log", Category, Id, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            if (File.Exists(strPath)) {
                File.Delete(strPath);
            }
        }
        public void LogText(string s) {
            try {
                string str1 = System.DateTime.Now.ToString("[yyyy/MM/dd HH:mm:ss] ");
                // Each line is opened, appended and closed. Any exception is swallowed, so a
                // logging failure never reaches the caller.
                File.AppendAllText(strPath, str1 + s + "\r\n");
            }
            catch (Exception) {
            }
        }
    }
}
