/*
 * Collects and restores one hot-keys file, found at ProductPathInfo.HotKeysFilePath, as a single
 * settings type. Collect gathers the file through SettingsManager.InfoCollect. If CanBeRestored
 * allows it, Restore maps each archived file entry into the folder of that file and skips targets
 * that resolve outside it. It then restores each file and keeps a .bak copy. Restoring is allowed
 * only when both sides have the same BytePlatform.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace OBRITIA.Settings
{
  public class Settings_HotKeys : SettingsBase
  {
    public Settings_HotKeys(string name, bool isCalcWeight = true)
      : base(TypeSettings.HotKeys, name, isCalcWeight)
    {
    }

    public Settings_HotKeys(string name, SettingsInfoCollect arhiveSettings)
      : base(TypeSettings.HotKeys, name, arhiveSettings)
    {
    }

    public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
    {
      // The info is returned only when it holds at least one File entry; otherwise the result is
      // null. A missing file is only logged as a warning.
      if (File.Exists(ProductPathInfo.ProductPathInfo.HotKeysFilePath))
      {
        List<HelperFiles> paths = new List<HelperFiles>
        {
          new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.HotKeysFilePath)
        };
        SettingsInfoCollect info = SettingsManager.InfoCollect(null, paths, TypeSettings, null, null, progressProcess);
        if (info.GetAllList().Any(s => s.TypeData == TypeData.File))
          return info;
      }
      else
      {
        string errMessage = string.Format("({0}) File '{1}' not found", TypeSettings, ProductPathInfo.ProductPathInfo.HotKeysFilePath);
        Log.Instance.Write(errMessage, TypeLogMessage.Warning);
      }
      return null;
    }

    public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
    {
      string error = string.Empty;
      var canBeRestored = CanBeRestored(psiFrom, psiTo, out error);

      // A null answer also counts as allowed, though this class's CanBeRestored returns only true
      // or false.
      if (canBeRestored == null || canBeRestored.Value)
      {
        // Must run before the loop, which reads ParentInfo on each item.
        ArhiveSettings.SetChildsParent();

        IEnumerable<SettingsInfoCollect> items = ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File);
        string folderPathUser;
        foreach (SettingsInfoCollect item in items)
        {
          if (progressProcess != null)
          {
            // When IsDoProgress returns false, the remaining items are skipped.
            if (!progressProcess.IsDoProgress())
              break;
          }
          
          if (item.ParentInfo != null)
          {
            string basePathUser = Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.HotKeysFilePath);
            // The parent's path is cut out of the item's path and the rest is joined to the target
            // folder. For example "C:\A\keys.xml" with parent "C:\A" becomes "base\\keys.xml", and
            // the loop below collapses it to "base\keys.xml".
            folderPathUser = string.Format("{0}\\{1}", basePathUser, item.Value.ToString().Replace(item.ParentInfo.Value.ToString(), ""));
            while (folderPathUser.Contains(@"\\"))
              folderPathUser = folderPathUser.Replace(@"\\", @"\");

            if (!IsInsideFolder(basePathUser, folderPathUser))
            {
              Log.Instance.Write(string.Format("({0}) Path is outside of the target folder '{1}'", TypeSettings, item.Value.ToString()), TypeLogMessage.Error);
              continue;
            }

            if (SettingsManager.RestoreFile(item.Value.ToString(), arhiveName, folderPathUser, userSettings, TypeSettings, true, true))
            {
              try
              {
                // The .bak copy is made only after a successful restore. A failed copy is logged
                // and the loop goes on.
                File.Copy(folderPathUser, string.Format("{0}.bak", folderPathUser), true);
                BrineLia.FileHelper.GrantAccess(string.Format("{0}.bak", folderPathUser), true, false, false);
              }
              catch (Exception ex)
              {
                Log.Instance.Write(string.Format("({0}) Error copying file '{1}'", TypeSettings, folderPathUser), TypeLogMessage.Error);
                Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
              }
            }
          }
          else
          {
            Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings, item.Value.ToString()), TypeLogMessage.Error);
          }
        }
      }
    }

    private static bool IsInsideFolder(string basePath, string path)
    {
      try
      {
        // A trailing separator is forced so that "C:\Data" does not accept "C:\Data2\x".
        // GetFullPath resolves ".." segments before the prefix test, and any path error gives
        // false.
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

      // The error text is filled only when a Platform message is registered; the result depends on
      // BytePlatform alone.
      if (psiFrom.BytePlatform != psiTo.BytePlatform)
      {
        if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.Platform))
          error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.Platform]);
      }
      return psiFrom.BytePlatform == psiTo.BytePlatform;
    }
  }
}
