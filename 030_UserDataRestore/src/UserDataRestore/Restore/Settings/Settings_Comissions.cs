/*
 * Collects and restores the commissions file. Collect archives the single file at
 * CommissionsFilePath when it exists and logs a warning otherwise. Restore rebuilds each archived
 * file's path under that file's current folder, writes the file back through SettingsManager and
 * keeps a .bak copy of each file written. CanBeRestored allows this only when the source and
 * target platforms match, and it never returns null.
 */
using ProductPathInfo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using BrineLia;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Настройки Comissions
    /// </summary>
    public class Settings_Comissions : SettingsBase
    {
        public Settings_Comissions(string name, bool isCalcWeight = true)
            : base(TypeSettings.Comissions, name, isCalcWeight)
        { }

        public Settings_Comissions(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.Comissions, name, arhiveSettings)
        { }

        /// <summary>
        /// Сбор данных c пользовательского компьютера
        /// </summary>
        /// <param name="userSettings"></param>
        /// <param name="progressProcess"></param>
        /// <returns></returns>
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            if (File.Exists(ProductPathInfo.ProductPathInfo.CommissionsFilePath))
            {
                var listFiles = new List<HelperFiles>() { new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.CommissionsFilePath) };

                var res = SettingsManager.InfoCollect(lRegs: null, lFiles: listFiles, typeSettings: TypeSettings,
                    progressProcess: progressProcess);

                // The result is returned only if at least one File entry came out; otherwise null
                // is returned, the same as for a missing file.
                if (res.GetAllList().Any(l => l.TypeData == TypeData.File))
                    return res;
            }
            else
            {
                string errorMes = string.Format("({0}) File '{1}' not found", TypeSettings, ProductPathInfo.ProductPathInfo.CommissionsFilePath);
                Log.Instance.Write(errorMes, TypeLogMessage.Warning);
            }

            return null;
        }

        /// <summary>
        /// Востановление из архива
        /// </summary>
        /// <param name="psiFrom"></param>
        /// <param name="psiTo"></param>
        /// <param name="userSettings"></param>
        /// <param name="arhiveName"></param>
        /// <param name="progressProcess"></param>
        /// <returns></returns>
        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
        {
            string error = string.Empty;
            var res = CanBeRestored(psiFrom, psiTo, out error);
            // This class's CanBeRestored returns only true or false, so files are restored only
            // when the platforms match.
            if (res == null || res.Value)
            {
                ArhiveSettings.SetChildsParent();
                var lst = ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File);
                foreach (var l in lst)
                {
                    if (progressProcess != null && !progressProcess.IsDoProgress())
                        break;

                    // The parent entry supplies the archived folder prefix; without it the target
                    // path cannot be built, and the entry is logged as an error.
                    if (l.ParentInfo != null)
                    {
                        // Example: a parent value of C:\Old\Data and an entry value of
                        // C:\Old\Data\comm.xml leave \comm.xml. Joined to the folder D:\New, this
                        // gives D:\New\\comm.xml, which the loop below reduces to D:\New\comm.xml.
                        // Replace removes every occurrence of the parent text, not just a leading
                        // one.
                        string newFilePath = Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.CommissionsFilePath) + @"\" +
                            l.Value.ToString().Replace(l.ParentInfo.Value.ToString(), "");
                        while (newFilePath.Contains(@"\\"))
                            newFilePath = newFilePath.Replace(@"\\", @"\");
                        
                        // The .bak copy is made only when RestoreFile reports success.
                        if (SettingsManager.RestoreFile(l.Value.ToString(), arhiveName, newFilePath, 
                            userSettings, TypeSettings, true, true))
                        {
                            try
                            {
                                // Overwrites any older .bak file. A copy or access failure is
                                // logged and traced, and it does not stop the remaining files.
                                File.Copy(newFilePath, newFilePath + ".bak", true);
                                FileHelper.GrantAccess(newFilePath + ".bak", true);
                            }
                            catch (Exception ex)
                            {
                                Log.Instance.Write(string.Format("({0}) Error copying file '{1}'", TypeSettings, newFilePath), TypeLogMessage.Error);
                                System.Diagnostics.Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
                            }
                        }
                    }
                    else
                        Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings, l.Value.ToString()), 
                            TypeLogMessage.Error);
                }
            }
        }

        /// <summary>
        /// Нельзя восстановить если разные bit платформ
        /// </summary>
        /// <param name="psiFrom"></param>
        /// <param name="psiTo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            error = string.Empty;
            // The message is set only when the platforms differ and a Platform message is
            // registered; the result itself depends on the platforms alone.
            if (psiFrom.BytePlatform != psiTo.BytePlatform && RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.Platform))
                error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.Platform]);
            return psiFrom.BytePlatform == psiTo.BytePlatform;
        }
    }
}
