/*
 * Collects and restores the files under the product's OPT data folder,
 * ProductPathInfo.OPTDataPath, as one settings type. Collect walks the folder through
 * SettingsManager.InfoCollect. Restore may first point the data location at a user-chosen folder.
 * When it does, it either writes the HKLM registry value itself or, for a user who is neither
 * administrator nor power user, starts an elevated instance of the product and ends there.
 * Otherwise it maps each archived file into the target folder. It skips any file that would land
 * outside that folder and restores the rest. Restoring needs matching BytePlatform values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OBRITIA.Settings
{
  public class Settings_OPTHistory : SettingsBase
  {
    public Settings_OPTHistory(string name, bool isCalcWeight = true)
      : base(TypeSettings.OPTHistory, name, isCalcWeight)
    {
    }

    public Settings_OPTHistory(string name, SettingsInfoCollect arhiveSettings)
      : base(TypeSettings.OPTHistory, name, arhiveSettings)
    {
    }

    public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
    {
      // Only a File entry makes the result count. A missing folder is logged as a warning and
      // gives null.
      if (Directory.Exists(ProductPathInfo.ProductPathInfo.OPTDataPath))
      {
        List<HelperFiles> paths = new List<HelperFiles>
        {
          new HelperFiles(TypeFiles.Path, ProductPathInfo.ProductPathInfo.OPTDataPath)
        };
        SettingsInfoCollect info = SettingsManager.InfoCollect(null, paths, TypeSettings, null, null, progressProcess);
        if (info.GetAllList().Any(s => s.TypeData == TypeData.File))
          return info;
      }
      else
      {
        string errMessage = string.Format("({0}) Path '{1}' not found", TypeSettings, ProductPathInfo.ProductPathInfo.OPTDataPath);
        Log.Instance.Write(errMessage, TypeLogMessage.Warning);
      }
      return null;
    }

    public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
    {
      string error = string.Empty;
      var canBeRestored = CanBeRestored(psiFrom, psiTo, out error);

      if (canBeRestored == null || canBeRestored.Value)
      {
        // Sets ParentInfo on the items, which the path mapping below needs.
        ArhiveSettings.SetChildsParent();

        IEnumerable<SettingsInfoCollect> items = ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File);
        // This is the folder chosen in the user settings. SingleOrDefault throws if more than one
        // OPTDataPath entry exists, and this line sits outside the try.
        SettingsInfoCollect infoUserPath = userSettings.SingleOrDefault(us => us.TypeData == TypeData.OPTDataPath);
        bool isTotalExit = true;
        #region Try to change path
        try
        {
          // The registry step runs only when the chosen folder differs from the current data path.
          if (infoUserPath != null && infoUserPath.Value.ToString() != ProductPathInfo.ProductPathInfo.OPTDataPath)
          {
            if (progressProcess != null)
            {
              #region Restore registry
              using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
              {
                System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
                var isRoleAdmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                var isRolePowerUser = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.PowerUser);
                // Without administrator or power-user rights, the HKLM write below would need
                // elevation.
                if (!isRoleAdmin && !isRolePowerUser)
                {
                  string pathTemp = Path.Combine(Path.GetTempPath(), string.Format("{0}", Path.GetRandomFileName()));
                  string elevatedError = string.Empty;
                  // The elevated instance gets the archive, the settings type number and a temp
                  // log path. The typedata switch is added only when the path entry's Weight is 0.
                  string args = string.Format("/isadmin:1 /path:\"{0}\" /restutil:{1} /logpath:\"{2}\"", arhiveName, (uint)TypeSettings, pathTemp);
                  if (infoUserPath.Weight == 0)
                    args += string.Format(" /typedata:\"{0}\"", (uint)TypeData.OPTDataPath);

                  var p = BrineLia.HelperProcess.CreateElevatedProcessRunAs(ProductPathInfo.ProductPathInfo.ProductApplicationName, args, out elevatedError);
                  if (p != null)
                  {
                    try
                    {
                      // Blocks until the elevated process exits, then merges its log into this log
                      // and deletes the temp file.
                      p.WaitForExit();
                      if (File.Exists(pathTemp))
                      {
                        Log.Instance.LoadReadFormat(pathTemp);
                        File.Delete(pathTemp);
                      }
                      else
                      {
                        Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, "Can not be found log file from elevated process."), TypeLogMessage.Error);
                      }
                    }
                    catch (Exception ex)
                    {
                      Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, ex.Message), TypeLogMessage.Error);
                    }
                  }
                  else
                  {
                    Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, elevatedError), TypeLogMessage.Error);
                  }
                  // The elevated branch returns here in every case, so this call restores no files
                  // itself.
                  return;
                }
              }
              #endregion
            }
            // Reached with administrator or power-user rights, or when progressProcess is null, in
            // which case the role check is skipped.
            SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.HKLMProductRegistry, "TradingCenterLogsPath", Microsoft.Win32.RegistryValueKind.String, infoUserPath.Value);
          }
        }
        catch (Exception ex)
        {
          Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, ex.Message), TypeLogMessage.Error);
          // If the path change fails, no files are restored, so data is not written to a folder
          // the product would not use.
          isTotalExit = false;
        }
        #endregion

        if (isTotalExit)
        {
          string folderPathUser;
          foreach (SettingsInfoCollect item in items)
          {
            if (progressProcess != null)
            {
              if (!progressProcess.IsDoProgress())
                break;
            }

            if (item.ParentInfo != null)
            {
              // Files go to the chosen folder when one is given, otherwise to the current data
              // path.
              string basePathUser = infoUserPath != null ? infoUserPath.Value.ToString() : ProductPathInfo.ProductPathInfo.OPTDataPath;
              // The parent's path is cut out of the item's path and the rest is joined to the
              // base. For "D:\Old\a\log.txt" with parent "D:\Old", the target becomes
              // "base\a\log.txt" once doubled backslashes are collapsed.
              folderPathUser = string.Format("{0}\\{1}", basePathUser, item.Value.ToString().Replace(item.ParentInfo.Value.ToString(), ""));
              while (folderPathUser.Contains(@"\\"))
                folderPathUser = folderPathUser.Replace(@"\\", @"\");

              // Skips any target that resolves outside the base folder, for example through ".."
              // segments.
              if (!IsInsideFolder(basePathUser, folderPathUser))
              {
                Log.Instance.Write(string.Format("({0}) Path is outside of the target folder '{1}'", TypeSettings, item.Value.ToString()), TypeLogMessage.Error);
                continue;
              }

              // Unlike the hot-keys restore, no .bak copy is made here, and the result is not
              // checked.
              SettingsManager.RestoreFile(item.Value.ToString(), arhiveName, folderPathUser, userSettings, TypeSettings, true, true);
            }
            else
            {
              Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings, item.Value.ToString()), TypeLogMessage.Error);
            }
          }
        }
      }
    }

    private static bool IsInsideFolder(string basePath, string path)
    {
      try
      {
        // The forced trailing separator stops a sibling folder with the same prefix from passing;
        // any path error gives false.
        string fullBase = Path.GetFullPath(string.Format("{0}\\", basePath));
        if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
          fullBase += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
      }
      catch (Exception)
      {
        return false;
      }
    }

    public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
    {
      error = string.Empty;

      if (psiFrom.BytePlatform != psiTo.BytePlatform)
      {
        if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.Platform))
          error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.Platform]);
      }
      // Only equal BytePlatform values allow a restore; a registered Platform message is copied
      // into error when they differ.
      return psiFrom.BytePlatform == psiTo.BytePlatform;
    }
  }
}
