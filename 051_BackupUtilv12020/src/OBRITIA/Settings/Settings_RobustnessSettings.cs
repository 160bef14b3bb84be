/*
 * Saves and restores the JSON files in the product's robustness data directory. Collect scans that
 * directory through SettingsManager.InfoCollect and keeps the result only when it holds at least
 * one file entry. Restore walks the file entries of the inherited ArhiveSettings and writes each
 * one back into the same directory. Restore calls CanBeRestored first, and in this class that
 * check always passes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace OBRITIA.Settings
{
    public class Settings_RobustnessSettings : SettingsBase
   {
        #region Constructor
        public Settings_RobustnessSettings(String name, Boolean isCalcWeight = true)
            : base(TypeSettings.RobustnessSettings, name, isCalcWeight)
        {
        }

        public Settings_RobustnessSettings(String name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.RobustnessSettings, name, arhiveSettings)
        {
        }
        #endregion

        #region ISettings
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            if (Directory.Exists(ProductPathInfo.ProductPathInfo.RobustnessDataPath))
            {
                List<HelperFiles> helperFiles = new List<HelperFiles> 
                                               { 
                                                   new HelperFiles(TypeFiles.Path, 
                                                                   ProductPathInfo.ProductPathInfo.RobustnessDataPath, 
                                                                   new String[] {"json"})
                                               };
                SettingsInfoCollect arhiveSettings = SettingsManager.InfoCollect(null, helperFiles, TypeSettings, null, null, progressProcess);
                // A collection with no File entries, such as one from a directory with no json
                // files, counts as nothing to save, so the method falls through to return null.
                if (arhiveSettings.GetAllList().Any(s => s.TypeData == TypeData.File))
                    return arhiveSettings;
            }
            else
            {
                String err = String.Format("({0}) Path '{1}' not found", TypeSettings, ProductPathInfo.ProductPathInfo.RobustnessDataPath);
                Log.Instance.Write(err, TypeLogMessage.Warning);
            }
            // Reached when the directory is missing or no file was found; callers get null in both
            // cases.
            return null;
        }

        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, String arhiveName, IProgressProcess progressProcess)
        {
            String error = String.Empty;
            // Here the result is always true, so the branch below always runs.
            Boolean? can = CanBeRestored(psiFrom, psiTo, out error);

            // Если на основании проверок нельзя сказать, то это null

            if (!can.HasValue || can.Value)
            {
                var values = ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File);

                foreach (SettingsInfoCollect value in values)
                {
                    // Cancellation is checked before each file, so files restored before the break
                    // stay in place.
                    if (progressProcess != null)
                        if (!progressProcess.IsDoProgress())
                            break;
                    Boolean isMapNetPath = false;
                    // The target keeps only the file name from value.Name, so a stored name like
                    // sub\x.json is restored as RobustnessDataPath\x.json.
                    SettingsManager.RestoreFile(value.Value.ToString(), arhiveName,
                                                Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, Path.GetFileName(value.Name)),
                                                userSettings, TypeSettings, out isMapNetPath);
                }
            }
        }

        public override Boolean? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out String error)
        {
            error = String.Empty;
            return true;
        }
        #endregion
    }
}
