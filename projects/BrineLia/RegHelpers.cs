using System;
using System.Globalization;
using Microsoft.Win32;

namespace BrineLia
{
    /// <summary>Values under HKCU\&lt;product key&gt;\&lt;subKey&gt;.</summary>
    public static class RegHelpers
    {
        private static string KeyPath(string subKey)
        {
            return string.Format(@"{0}\{1}", ProductPathInfo.ProductPathInfo.ProductRegistry, subKey);
        }

        public static bool ReadRegistryString(string subKey, string name, ref string value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath(subKey)))
            {
                object read = key == null ? null : key.GetValue(name);
                if (read == null)
                    return false;
                value = read.ToString();
                return true;
            }
        }

        public static bool ReadRegistryDouble(string subKey, string name, ref double value)
        {
            string text = null;
            double read;
            if (!ReadRegistryString(subKey, name, ref text) || !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out read))
                return false;
            value = read;
            return true;
        }

        public static void SaveRegistryString(string subKey, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath(subKey)))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>Reads HKCU (HKLM when isMachine) \&lt;rootPath or product key&gt;\&lt;subKey&gt;; a value not found gives defaultValue (when not null) and false.</summary>
        public static bool ReadRegistryString(string subKey, string name, ref string value, string defaultValue, bool isMachine = false, string rootPath = null)
        {
            RegistryKey hive = isMachine ? Registry.LocalMachine : Registry.CurrentUser;
            using (RegistryKey key = hive.OpenSubKey(rootPath == null ? KeyPath(subKey) : string.Format(@"{0}\{1}", rootPath, subKey)))
            {
                object read = key == null ? null : key.GetValue(name);
                if (read == null)
                {
                    if (defaultValue != null)
                        value = defaultValue;
                    return false;
                }
                value = read.ToString();
                return true;
            }
        }

        public static void SaveRegistryString(string subKey, string name, string value, bool isMachine, string rootPath = null)
        {
            RegistryKey hive = isMachine ? Registry.LocalMachine : Registry.CurrentUser;
            using (RegistryKey key = hive.CreateSubKey(rootPath == null ? KeyPath(subKey) : string.Format(@"{0}\{1}", rootPath, subKey)))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>Reads a DWORD like ReadRegistryString: a value not found gives defaultValue and false.</summary>
        public static bool ReadRegistryDWORD(string subKey, string name, ref int value, int defaultValue, bool isMachine = false, string rootPath = null)
        {
            RegistryKey hive = isMachine ? Registry.LocalMachine : Registry.CurrentUser;
            using (RegistryKey key = hive.OpenSubKey(rootPath == null ? KeyPath(subKey) : string.Format(@"{0}\{1}", rootPath, subKey)))
            {
                object read = key == null ? null : key.GetValue(name);
                if (!(read is int))
                {
                    value = defaultValue;
                    return false;
                }
                value = (int)read;
                return true;
            }
        }

        public static void SaveRegistryDWORD(string subKey, string name, int value, bool isMachine, string rootPath = null)
        {
            RegistryKey hive = isMachine ? Registry.LocalMachine : Registry.CurrentUser;
            using (RegistryKey key = hive.CreateSubKey(rootPath == null ? KeyPath(subKey) : string.Format(@"{0}\{1}", rootPath, subKey)))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
    }
}
