/*
 * Backs up and restores one file named atm_strategies in the trading center ATM folder. Collect
 * passes that file to SettingsManager.InfoCollect and returns the resulting tree only if it holds
 * at least one file entry; otherwise it returns null. Restore asks CanBeRestored first. It then
 * walks the file entries of ArhiveSettings, rebuilds each target path under the ATM folder, skips
 * any path that resolves outside that folder, and writes each file back through
 * SettingsManager.RestoreFile. After each successful write it keeps a .bak copy of the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace OBRITIA.Settings
{
    public class Settings_ATM : SettingsBase
    {
        public Settings_ATM(string name, bool isCalcWeight = true)
            : base(TypeSettings.ATM, name, isCalcWeight)
        {
        }

        public Settings_ATM(string name, SettingsInfoCollect arhiveSettings)
            :base(TypeSettings.ATM, name, arhiveSettings)
        {
        }

        #region StaticOverriders

        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            string path = Path.Combine(ProductPathInfo.ProductPathInfo.TradingCenterATMPath, "atm_strategies");
            // A missing file is only logged as a warning. The method then falls through to return
            // null, as it also does when collection finds no file entries.
            if (File.Exists(path))
            {
                List<HelperFiles> fileInfoCollectRule = new List<HelperFiles>()
                {
                    new HelperFiles(TypeFiles.File, path) // "atm_strategies"
                };
                var list = SettingsManager.InfoCollect(null, fileInfoCollectRule,
                                            TypeSettings, null, null, progressProcess);
                // A tree that holds no entry of TypeData.File counts as nothing to back up.
                if (list.GetAllList().Any(s => s.TypeData == TypeData.File))
                {
                    return list;
                }
            }
            else
                Log.Instance.Write(string.Format("({0}) File '{1}' not found", TypeSettings, path), TypeLogMessage.Warning, TypeOrderLogMessage.Last);

            return null;
        }

        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
        {
            string error = string.Empty;
            // This class's CanBeRestored never returns null, but a null result would count as
            // allowed. The error text is not used here.
            bool? isCanBeRestored = CanBeRestored(psiFrom, psiTo, out error);
            if (!isCanBeRestored.HasValue || isCanBeRestored.Value)
            {
                // ParentInfo is read inside the loop, so SetChildsParent runs before the walk.
                ArhiveSettings.SetChildsParent();
                var list = ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File);
                foreach (SettingsInfoCollect sic in list)
                {
                    // A cancelled progress ends the loop. Files already restored stay in place,
                    // and the rest are not written.
                    if (progressProcess != null && !progressProcess.IsDoProgress())
                        break;

                    if (sic.ParentInfo != null)
                    {
                        // The parent entry's value is removed from the archived path, and the
                        // remainder is appended to the ATM folder. For example, a Value of
                        // D:\A\atm_strategies with a parent value of D:\A leaves \atm_strategies,
                        // which gives ATMPath\\atm_strategies; the loop below collapses the
                        // doubled separator.
                        string file = string.Format("{0}\\{1}",
                                        ProductPathInfo.ProductPathInfo.TradingCenterATMPath, sic.Value.ToString().Replace(sic.ParentInfo.Value.ToString(), ""));

                        while (file.Contains("\\\\"))
                            file = file.Replace("\\\\", "\\");

                        // An entry whose rebuilt path resolves outside the ATM folder, for
                        // instance through .. segments, is logged and skipped.
                        if (!IsInsideFolder(ProductPathInfo.ProductPathInfo.TradingCenterATMPath, file))
                        {
                            Log.Instance.Write(string.Format("({0}) Path not found: '{1}'",
                                                            TypeSettings, sic.Value.ToString()),
                                                            TypeLogMessage.Error, TypeOrderLogMessage.Last);
                            continue;
                        }

                        // The .bak copy is made only when RestoreFile reports success.
                        if (SettingsManager.RestoreFile(sic.Value.ToString(), arhiveName,
                                                file, userSettings, TypeSettings, true, true))
                        {
                            try
                            {
                                // An existing .bak is overwritten. A failure to copy or to grant
                                // access is logged and traced, and the loop continues.
                                System.IO.File.Copy(file, String.Format("{0}.bak", file), true);
                                BrineLia.FileHelper.GrantAccess(String.Format("{0}.bak", file), true, false, false);
                            }
                            catch (Exception ex)
                            {
                                Log.Instance.Write(string.Format("({0}) Error copying file '{1}'",
                                    TypeSettings, file), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
                            }
                        }

                    }
                    else
                        Log.Instance.Write(string.Format("({0}) Path not found: '{1}'",
                                                        TypeSettings, sic.Value.ToString()), 
                                                        TypeLogMessage.Error, TypeOrderLogMessage.Last);
                }
            }
        }

        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            error = string.Empty;
            // Only the platforms are compared. The error text is filled only when the shared error
            // table holds a Platform message.
            if (psiFrom.BytePlatform != psiTo.BytePlatform)
            { 
                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.Platform))
                    error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.Platform]);
            }
            return psiFrom.BytePlatform == psiTo.BytePlatform;
        }
        #endregion StaticOverriders

        /// <summary>
        /// Resolves both paths with Path.GetFullPath and compares them as a case-insensitive
        /// prefix. The separator appended to the root keeps C:\ATM2\x from matching a base of
        /// C:\ATM. An empty base stands for the current directory, and any exception counts as
        /// outside.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string file)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd('\\', '/') + "\\";
                return Path.GetFullPath(file).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
