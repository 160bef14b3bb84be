// IxteTo.Utils, TT flavour: the constants and helpers the TT assemblies share (TTAPIWrap, and through it TTServiceLib;
// TTDataFeedImpl and TTATPlugin compile this file too). Settings live in the registry under HKCU\Software\IxteTo\TT2020.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace IxteTo
{
    public static class Utils
    {
        /// <summary>Length of the public part of a TT app key "public:secret" (a GUID).</summary>
        public const int TTPublicKeyPartLength = 36;
        /// <summary>Separates the client kind from the session key in a client ID ("DataFeed&lt;ticks&gt;|&lt;key&gt;").</summary>
        public const string TTParamsDelimeterStr = "|";
        /// <summary>Pattern of the search answer that ends a symbol search.</summary>
        public const string TTSearchCompleteString = "<TT search complete>";
        public const uint TickResolutionSize = 1;

        public const string PropName_AppKey = "AppKey";
        public const string PropName_KeyType = "KeyType";
        public const string PropName_LogBrokerPrices = "LogBrokerPrices";

        public const string SettingsKey = @"Software\IxteTo\TT2020";

        /// <summary>Reads the named settings; false when one of them is not set.</summary>
        public static bool ReadSettings(string[] names, ref string[] values)
        {
            return ReadSettings(names, ref values, false);
        }

        /// <summary>Reads the named settings; create: make the (empty) settings key when it is missing.</summary>
        public static bool ReadSettings(string[] names, ref string[] values, bool create)
        {
            values = new string[names.Length];
            using (RegistryKey key = create ? Registry.CurrentUser.CreateSubKey(SettingsKey) : Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                if (key == null)
                    return false;
                for (int i = 0; i < names.Length; i++)
                {
                    object value = key.GetValue(names[i]);
                    if (value == null)
                        return false;
                    values[i] = value.ToString();
                }
            }
            return true;
        }

        public static void WriteSettings(string[] names, string[] values)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                for (int i = 0; i < names.Length; i++)
                    key.SetValue(names[i], values[i] ?? "");
        }

        /// <summary>Host date and time: OLE automation day number and milliseconds of the day.</summary>
        public static void DateTime2JulianDate(DateTime dt, out int date, out int time)
        {
            date = (int)dt.Date.ToOADate();
            time = (int)dt.TimeOfDay.TotalMilliseconds;
        }

        public static DateTime JulianDate2DateTime(int date, int time)
        {
            return DateTime.FromOADate(date).AddMilliseconds(time);
        }

        /// <summary>The host's run mode 1: real time only.</summary>
        public static bool IsRTMode(int mode)
        {
            return mode == 1;
        }

        /// <summary>A transaction that ends before now asks for history; one that runs on is real time.</summary>
        public static bool IsHistoryRequest(DateTime start, DateTime finish)
        {
            return finish < DateTime.UtcNow;
        }

        /// <summary>Releases a COM object the host gave and clears the reference.</summary>
        public static void ReleaseComRef<T>(ref T obj) where T : class
        {
            if (obj != null && Marshal.IsComObject(obj))
                Marshal.ReleaseComObject(obj);
            obj = null;
        }
    }
}
