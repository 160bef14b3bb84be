/*
 * Reads, writes and deletes Windows registry keys and values addressed by text paths such as
 * "HKEY_CURRENT_USER\Software\App", or by short roots like "HCU". GetKeyByPath is the hub: it
 * resolves the root with GetRootKeyByPath, then walks each segment ignoring case, and can create
 * missing subkeys or stop at the parent. The value, check, set and remove methods all open their
 * key through it. Failures come back through an out error string together with a null, false or
 * Unknown result, not as exceptions. Instances hold a key name, value name and value, and
 * GetAllValuesByPath builds one per value of a key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace OBRITIA
{
  public class HelperRegistry
  {
    #region Public members
    public string RegKey { get; set; }


    public string RegName { get; set; }


    public object RegValue { get; set; }
    
    #region Stops
    public string[] StopKeys { get; set; }
    public string[] StopKeyNames { get; set; }
    public string[] StopNames { get; set; }
    public RegistryValueKind[] StopKinds { get; set; }
    #endregion

    public bool IsStopThisOnly { get; set; }
    #endregion

    public HelperRegistry(string regKey, string regName = null, object regValue = null)
    {
      this.RegKey = regKey;
      this.RegName = regName;
      this.RegValue = regValue;
    }

    /// <summary>
    /// Get all value from key by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    public static List<HelperRegistry> GetAllValuesByPath(string path, out string error)
    {
      // An empty or whitespace path gives an empty list with an empty error. A path that cannot be
      // opened gives null with the error left by GetKeyByPath.
      List<HelperRegistry> hrs = new List<HelperRegistry>();
      if (!string.IsNullOrWhiteSpace(path))
      {
        var key = GetKeyByPath(path, out error);
        if (key != null)
        {
          string[] names = key.GetValueNames();
          if (names != null)
          {
            foreach (var item in names)
            {
              // RegKey gets key.Name, the full name as the registry reports it, not the path that
              // was passed in.
              hrs.Add(new HelperRegistry(key.Name, item, key.GetValue(item)));
            }
          }
        }
        else return null;
      }
      error = string.Empty;
      return hrs;
    }

    public static string[] GetAllSubPathsByPath(string path, out string error)
    {
      if (!string.IsNullOrWhiteSpace(path))
      {
        var key = GetKeyByPath(path, out error);
        if (key != null)
        {
          // Only direct child names are returned; a key that cannot be opened gives null with the
          // lookup error.
          return key.GetSubKeyNames();
        }
        return null;
      }
      error = "Path can not be Null or White Space";
      return null;
    }

    /// <summary>
    /// Get root key from path
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static RegistryKey GetRootKeyByPath(string path)
    {
      // Only the first backslash-separated segment is matched, ignoring case, so "hcu\Software"
      // gives CurrentUser. A path that starts with a backslash has an empty first segment and
      // gives null.
      string[] roots = path.Split(new char[] { '\\' });
      path = roots[0];
      
      switch (path.ToUpperInvariant())
      {
        case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
        case "HCR": return Registry.ClassesRoot;
        case "HKEY_CURRENT_USER": return Registry.CurrentUser;
        case "HCU": return Registry.CurrentUser;
        case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
        case "HLM": return Registry.LocalMachine;
        case "HKEY_USERS": return Registry.Users;
        case "HU": return Registry.Users;
        case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
        case "HCC": return Registry.CurrentConfig;
        default: return null;
      }
    }

    /// <summary>
    /// Remove registry key name by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    public static bool RemoveRegistryKey(string path, string name, out string error)
    {
      // A value that is already absent counts as removed, returning true with an empty error. The
      // name check is ordinal and case-sensitive.
      bool isContains = GetContainsNameValueByPuth(path, name);
      if (isContains)
      {
        // A null isWrite makes GetKeyByPath open with full control. DeleteValue is told to throw
        // if the value is missing, so a value gone in the meantime ends in the catch and returns
        // false.
        var writeKey = GetKeyByPath(path, out error, null);
        if (writeKey != null)
        {
          try
          {
            writeKey.DeleteValue(name, true);

            return true;
          }
          catch (Exception ex)
          {
            error = string.Format("'{0}' - {1}", path, ex.Message);
          }
        }
        return false;
      }
      else
      {
        error = string.Empty;
        return true;
      }
    }

    public static bool RemoveRegistryPath(string path, out string error)
    {
      // This read-only lookup only tests existence. A key that cannot be opened is treated as
      // already removed and returns true.
      var writeKey = GetKeyByPath(path, out error);
      if (writeKey != null)
      {
        // Stops one segment short with full control, because DeleteSubKeyTree runs on the parent.
        // For "HKEY_CURRENT_USER\Software\App\", Software is opened and App is deleted with its
        // whole subtree.
        writeKey = GetKeyByPath(path, out error, null, false, true);
        if (writeKey != null)
        {
          try
          {
            string[] steps = path.Split(new char[] { '\\' });
            string[] stepsSubKey = steps.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
            writeKey.DeleteSubKeyTree(stepsSubKey.Last(), true);

            return true;
          }
          catch (Exception ex)
          {
            error = string.Format("'{0}' - {1}", path, ex.Message);
          }
        }
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Get key writable or not by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="error"></param>
    /// <param name="isWrite"></param>
    /// <returns></returns>
    public static RegistryKey GetKeyByPath(string path, out string error, bool? isWrite = false, bool isCreate = false, bool isParent = false)
    {
      RegistryKey key;
      // isWrite false opens read-only, true opens writable, and null opens with full control and
      // ReadWriteSubTree checking.
      string[] steps = path.Split(new char[] { '\\' });
      // Empty segments are dropped, so doubled or trailing backslashes do no harm. The root still
      // comes from the raw path's first segment.
      steps = steps.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
      error = string.Empty;
      key = GetRootKeyByPath(path);
      try
       {
         if (key != null)
         {
           int count = steps.Length;


           // With isParent the last segment is not opened, so its parent is returned. A path
           // holding only the root returns the root key itself.
           if (isParent)
             --count;

           // Segment 0 is the root, so the walk starts at 1. For "HKEY_LOCAL_MACHINE\Software\App"
           // it opens Software and then App, or only Software with isParent.
           for (int i = 1; i < count; i++)
           {
             string[] subKeys = key.GetSubKeyNames();
             // The segment is compared with the existing subkey names ignoring case, and the
             // stored spelling is used to open it.
             if (subKeys.Select(sk => sk.ToUpperInvariant()).Contains(steps[i].ToUpperInvariant()))
             {
               if (isWrite != null)
                 key = key.OpenSubKey(subKeys.First(sk => sk.ToUpperInvariant() == steps[i].ToUpperInvariant()), (bool)isWrite);
               else
                 key = key.OpenSubKey(subKeys.First(sk => sk.ToUpperInvariant() == steps[i].ToUpperInvariant()), RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl);
             }
             else
             {
               // A missing subkey is created only when isCreate is set and access is writable
               // (true or null). Otherwise the walk stops with a not-found error and null.
               if (isCreate && (isWrite == null || (bool)isWrite))
                 key = key.CreateSubKey(steps[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
               else
               {
                 error = string.Format("'{0}' - Key '{1}' Can not be found.", path, steps[i]);
                 key = null;
                 break;
               }
             }
           }
         }
         else
           error = string.Format("'{0}' - RootPath Can not be found.", path);
       }
       catch(Exception ex)
       {
         // Exceptions while opening or creating, such as denied access, become an error message
         // and a null key.
         error = string.Format("'{0}' - {1}", path, ex.Message);
         key = null;
       }

      return key;
    }

    /// <summary>
    /// Check name contains in key by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static bool GetContainsNameValueByPuth(string path, string name)
    {
      string error = string.Empty;
      return GetContainsNameValueByPuth(GetKeyByPath(path, out error), name);
    }

    /// <summary>
    /// Check name contains value in key path
    /// </summary>
    /// <param name="key"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static bool GetContainsNameValueByPuth(RegistryKey key, string name)
    {
      if (key != null)
      {
        string[] values = key.GetValueNames();
        // LINQ Contains compares names ordinally and with case.
        if (values.Contains(name))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Get value by name and path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static object GetNameValueByPath(string path, string name)
    {
      string error = string.Empty;
      return GetNameValueByPath(path, name, out error);
    }

    /// <summary>
    /// Get value by name and regsitry key
    /// </summary>
    /// <param name="key"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static object GetNameValueByKey(RegistryKey key, string name)
    {
      string error = string.Empty;
      return GetNameValueByKey(key, name, out error);
    }

    /// <summary>
    /// Get value by name and path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    public static object GetNameValueByPath(string path, string name, out string error)
    {
      var key = GetKeyByPath(path, out error);

      // Both a null key and a non-empty lookup error end in null.
      if (key != null && string.IsNullOrWhiteSpace(error))
      {
        return GetNameValueByKey(key, name, out error);
      }
      return null;
    }

    /// <summary>
    /// Get value by name and regsitry key
    /// </summary>
    /// <param name="key"></param>
    /// <param name="name"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    public static object GetNameValueByKey(RegistryKey key, string name, out string error)
    {
      error = string.Empty;
      try
      {
        if (key != null)
        {
          string[] values = key.GetValueNames();
          byte[] bytes = null;
          object dataValue = null;
          
          if (values.Contains(name))
          {
            switch (key.GetValueKind(name))
            {
              // GetValue returns DWORD data as int, so the bits are reread as uint: a stored
              // 0xFFFFFFFF comes back as -1 and is returned as 4294967295. QWORD gets the same
              // treatment as ulong.
              case RegistryValueKind.DWord:
                dataValue = key.GetValue(name);
                bytes = BitConverter.GetBytes((int)dataValue);
                return BitConverter.ToUInt32(bytes, 0);

              case RegistryValueKind.QWord:
                dataValue = key.GetValue(name);
                bytes = BitConverter.GetBytes((long)dataValue);
                return BitConverter.ToUInt64(bytes, 0);

              default:
                return key.GetValue(name);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Trace.TraceError(ex.Message);
        error = ex.Message;
      }
      // A null key or a missing name returns null with an empty error; only exceptions set the
      // error.
      return null;
    }
   
    /// <summary>
    /// Get kind of name in key by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static RegistryValueKind GetNameValueKindByPath(string path, string name)
    {
      string error = string.Empty;
      return GetNameValueKindByKey(GetKeyByPath(path, out error), name);
    }
    
    /// <summary>
    /// Get kind of name in key
    /// </summary>
    /// <param name="key"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static RegistryValueKind GetNameValueKindByKey(RegistryKey key, string name)
    {
      try
      {
        if (key != null)
        {
          string[] values = key.GetValueNames();
          if (values.Contains(name))
          {
            return key.GetValueKind(name);
          }
        }
      }
      catch (Exception ex)
      {
        Trace.TraceError(ex.Message);
      }
      // Unknown covers a null key, a missing name and any exception.
      return RegistryValueKind.Unknown;
    }

    /// <summary>
    /// Set new value in key path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool SetNameValueByPath(string path, string name, object value, out string error)
    {
      // Unknown kind sends the value to the branch that infers the kind.
      return SetNameValueByPath(path, name, RegistryValueKind.Unknown, value, out error);
    }

    /// <summary>
    /// Set new value and kind in key path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="kind"></param>
    /// <param name="value"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    public static bool SetNameValueByPath(string path, string name, RegistryValueKind kind, object value, out string error)
    {
      // Opens the key writable and creates any missing subkeys along the path.
      var key = GetKeyByPath(path, out error, true, true);
      if (key != null)
      {
        try
        {
          byte[] bytes = null;
          uint ui;
          ulong ulo;
          switch (kind)
          {
            case RegistryValueKind.Binary:
              // Binary expects an object[]; each element goes through Convert.ToByte.
              key.SetValue(name, (value as object[]).Select(x => Convert.ToByte(x)).ToArray(), RegistryValueKind.Binary);
              break;
            case RegistryValueKind.MultiString:
              // For MultiString each element of an object[] is cast with as, so non-string
              // elements become null entries.
              key.SetValue(name, value == null ? null : (value as object[]).Select(o => o as string).ToArray(), kind);
              break;
            case RegistryValueKind.DWord:
              ui = 0;
              // TryParse leaves 0 when parsing fails, so unparsable text writes 0. The uint bits
              // are stored as int, so "4294967295" becomes -1, which the registry holds as
              // 0xFFFFFFFF; QWORD works the same way below.
              uint.TryParse(value.ToString(), out ui);
              bytes = BitConverter.GetBytes(ui);
              key.SetValue(name, BitConverter.ToInt32(bytes, 0), kind);
              break;
            case RegistryValueKind.QWord:
              ulo = 0;
              ulong.TryParse(value.ToString(), out ulo);
              bytes = BitConverter.GetBytes(ulo);
              key.SetValue(name, BitConverter.ToInt64(bytes, 0), kind);
              break;
            case RegistryValueKind.None:
            case RegistryValueKind.Unknown:
              // An object[] is written as Binary; any other value lets SetValue choose the kind
              // from its runtime type.
              if (value is object[])
              {
                key.SetValue(name, (value as object[]).Select(x => Convert.ToByte(x)).ToArray(), RegistryValueKind.Binary);
              }
              else
              {
                key.SetValue(name, value);
              }
              break;
            default:
              key.SetValue(name, value, kind);
              break;
          }

          return true;
        }
        catch (Exception ex)
        {
          // The message carries path, name and value, so one log line identifies the failed write.
          error = string.Format("'{0}' - ('{1}', '{2}') - '{3}'", path, name, value, ex.Message);
        }
      }
      return false;
    }

    /// <summary>
    /// Загрузка конфига
    /// </summary>
    /// <returns></returns>
    public static List<HelperRegistry> LoadConfig()
    {
      List<HelperRegistry> hrs = new List<HelperRegistry>();
      return hrs;
    }
  }
}
