/*
 * Routes log text by flag masks to two sinks: Windows debug output prefixed with Title, and an
 * ILogWriter. When LogQueue is set, writer text is queued and drained by a background thread that
 * starts on demand and exits after 30 idle seconds. Otherwise the text goes straight to the writer
 * under a lock on it. The Write overloads build text from the calling method's name, a function
 * name or an exception flattened to one line. Helpers format enums and endpoints for messages.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using SvcGuide;
using kwFendetroProxyInterop;

namespace DataFeed {
    public static class Log {
        // windbg debug
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern void OutputDebugString(string lpOutputString);
        // member var
        public static string Title = string.Empty;
        public static LogFlag ODSFlag = LogFlag.ALL;
        public static LogFlag MCFlag = LogFlag.ALL;
        public static ILogWriter MC_writer = null;
        public static CycleQueue LogQueue = null;
        private static System.Threading.Thread LogThread = null;

        //convert int can log flag
        public static LogFlag Int2Flag(int val) {
            LogFlag flag = LogFlag.NOTHING;
            LogFlag[] flags = (LogFlag[])Enum.GetValues(typeof(LogFlag));
            foreach (LogFlag f in flags) {
                int f_int = (int)f;
                if ((f_int & val) == f_int) {
                    flag |= f;
                }
            }
            return flag;
        }
        /// <summary>
        /// Returns true when flag shares at least one bit with either sink's mask.
        /// </summary>
        public static bool IsLog(LogFlag flag) {
            bool is_odb = (flag & ODSFlag) != 0;
            bool is_mc = (flag & MCFlag) != 0;

            return (is_odb || is_mc);
        }
        // public function
        private static void Write_(LogFlag flag, string s) {
            //send log
            if ((flag & ODSFlag) != 0) {
                OutputDebugString(string.Format("[{0}] {1}", Title, s));
            }

            if ((flag & MCFlag) != 0) {
                if (LogQueue != null) {
                    LogQueue.Enqueue(s);

                    // A new thread starts whenever none exists or the previous one has exited
                    // after its idle timeout.
                    if (LogThread == null || (LogThread.IsAlive == false)) {
                        LogThread = new System.Threading.Thread(OnLogThread);
                        LogThread.Start();
                    }
                }
                else {
                    if (MC_writer != null) {
                        lock (MC_writer) {
                            MC_writer.LogText(s);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each dequeue resets the idle timer. While the queue is empty the thread polls every
        /// millisecond and returns once 30 seconds pass without an entry. After that, the next
        /// queued write starts a new thread.
        /// </summary>
        private static void OnLogThread() {
            DateTime last_paste = DateTime.Now;

            while (true) {
                if (LogQueue.Count > 0) {
                    string str = (string)LogQueue.Dequeue();
                    if (MC_writer != null) {
                        MC_writer.LogText(str);
                    }
                    last_paste = DateTime.Now;
                }
                else {
                    if (last_paste.AddSeconds(30) <= DateTime.Now) {
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }
        }
        public static void Write(LogFlag flag) {
            // Skipping one frame makes frame 0 the method that called Write, so that method's name
            // becomes the message.
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, false);
            Write_(flag, stackTrace.GetFrame(0).GetMethod().Name);
        }
        public static void Write(LogFlag flag, string log) {
            Write_(flag, log);
        }
        public static void Write(string log) {
            Write_(LogFlag.PublicWork, log);
        }
        public static void Write(LogFlag flag, string func, string log) {
            Write_(flag, string.Format("{0} => {1}", func, log));
        }
        private static string sreplace(string s) {
            // Keeps exception text on one line; a "\r\n" pair becomes "=>".
            return s.Replace('\r', '=').Replace('\n', '>');
        }
        public static void Write(Exception ex) {
            Write_(LogFlag.PublicWork, string.Format("EXCEPTION!!!!  {0}", sreplace(ex.ToString())));
        }
        public static void Write(Exception ex, string msg) {
            Write_(LogFlag.PublicWork, string.Format("EXCEPTION!!!!  {0}  =>  {1}", msg, sreplace(ex.ToString())));
        }


        public static string str_enum<T>(T value) {
            // "D" prints an enum's underlying number, so a member named Ready with value 3 gives
            // "3(Ready)".
            return string.Format("{0:D}({1})", value, value.ToString());
        }
        /// <summary>
        /// Returns the text after the last underscore, so "ELS_BEG" becomes "BEG". A name without
        /// an underscore comes back whole.
        /// </summary>
        public static string str_short_enum<T>(T value) {
            string str = value.ToString();
            int pos = str.LastIndexOf('_');
            if (pos == -1) {
                return str;
            }
            return str.Substring(pos + 1);
        }
        public static string str_enum_array<T>(T[] arr) {
            StringBuilder sb = new StringBuilder();
            // Items are joined with " ; ", with no separator after the last item.
            for (int i = 0; i < arr.Length; ++i) {
                sb.Append(str_enum<T>(arr[i]));
                if (i < arr.Length - 1) {
                    sb.Append(" ; ");
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Formats each endpoint as address:port, joined by commas with no comma after the last.
        /// </summary>
        public static string str_ip(IPEndPoint[] ips) {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ips.Length; ++i) {
                sb.AppendFormat("{0}:{1}", ips[i].Address, ips[i].Port);
                if (i < ips.Length - 1) {
                    sb.AppendFormat(",");
                }
            }
            return sb.ToString();
        }

    }

}
