using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace IxteTo
{
    /// <summary>
    /// BridaRo helpers shared by the wrapper (028), the trading plug-in (012) and the data feed (042): the BridaRo
    /// settings (string values under HKEY_CURRENT_USER\Software\BridaRo, written by the BridaRoSettings dialog),
    /// COM releasing and the core's date/time format (OLE automation date + seconds of the day).
    /// </summary>
    internal static class Utils
    {
        public const string SettingsKey = @"Software\BridaRo";

        public const string PropName_TCPAddress = "TCPAddress";
        public const string PropName_TCPPort = "TCPPort";
        public const string PropName_HttpAddress = "HttpAddress";
        public const string PropName_HttpPort = "HttpPort";
        public const string PropName_Simulated = "Simulated";
        public const string PropName_LogBrokerPrices = "LogBrokerPrices";
        public const string PropName_LogAnswers = "LogAnswers";

        public enum FalseOrTrue
        {
            False = 0,
            True = 1,
        }

        /// <summary>Reads the named settings; values gets one entry per name ("" when missing). True when all exist.</summary>
        public static bool ReadSettings(string[] names, ref string[] values)
        {
            values = new string[names.Length];
            bool all = true;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                for (int i = 0; i < names.Length; i++)
                {
                    object value = key == null ? null : key.GetValue(names[i]);
                    values[i] = value == null ? "" : value.ToString();
                    all &= value != null;
                }
            }
            return all;
        }

        /// <summary>Stores the named settings.</summary>
        public static void WriteSettings(string[] names, string[] values)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                for (int i = 0; i < names.Length; i++)
                    key.SetValue(names[i], values[i] ?? "");
            }
        }

        public static void ReleaseComRef<T>(ref T obj) where T : class
        {
            if (obj != null && Marshal.IsComObject(obj))
                Marshal.ReleaseComObject(obj);
            obj = null;
        }

        /// <summary>The core's real-time mode flag of IsProvide/GetResolutions (mode 1; 0 is history).</summary>
        public static bool IsRTMode(int mode)
        {
            return mode == 1;
        }

        /// <summary>A transaction is a history request when it ends before now.</summary>
        public static bool IsHistoryRequest(DateTime from, DateTime to)
        {
            return to < DateTime.UtcNow;
        }

        public static DateTime JulianDate2DateTime(int date, int time)
        {
            return DateTime.FromOADate(date).AddSeconds(time);
        }

        public static void DateTime2JulianDate(DateTime value, out int date, out int time)
        {
            date = (int)value.Date.ToOADate();
            time = (int)value.TimeOfDay.TotalSeconds;
        }
    }
}
