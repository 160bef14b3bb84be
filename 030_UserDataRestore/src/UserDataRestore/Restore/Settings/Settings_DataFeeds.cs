/*
 * Collects and restores datafeed settings kept in the registry. Collect takes whichever of the two
 * datafeed keys exist, logging a warning for each missing one, and hands them to SettingsManager
 * with a stop rule for the tsRTDataFeed subkey. Restore walks the archived entries, recreating
 * each RegistryPath under HKCUProductRegistry and writing each RegistryKey value under its parent
 * path. CanBeRestored returns null rather than false when the archive has no RegistryPath entry,
 * so Restore still runs in that case.
 */
using ProductPathInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BrineLia;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Настройки DataFeed 
    /// </summary>
    public class Settings_DataFeeds : SettingsBase
    {
        public Settings_DataFeeds(string name, bool isCalcWeight = true)
            : base(TypeSettings.DataFeeds, name, isCalcWeight)
        { }

        public Settings_DataFeeds(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.DataFeeds, name, arhiveSettings)
        { }

        //1)	ключи (DatafeedsRegistry). sub дерево tsRTDataFeed являтеся подключом DatafeedsRegistry. 
        //Значения подключа, который содержьит только подключи удалить отсюда. 
        //Остальные копировать из него только значения sub дерева tsRTDataFeed ("SSLCertPath"), остальное удалять. 
        //2)	полностью копировать ключ LMAXDatafeedRegistry. 

        /// <summary>
        /// Сбор данных c пользовательского компьютера
        /// </summary>
        /// <param name="userSettings"></param>
        /// <param name="progressProcess"></param>
        /// <returns></returns>
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            List<HelperRegistry> list = new List<HelperRegistry>();

            // One error variable serves both checks; each GetKeyByPath call overwrites it, so each
            // warning carries the message from its own call.
            string error = string.Empty;
            if (HelperRegistry.GetKeyByPath(ProductPathInfo.ProductPathInfo.DatafeedsRegistry, out error, false) != null)
                list.Add(new HelperRegistry(ProductPathInfo.ProductPathInfo.DatafeedsRegistry));
            else
                Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, error), TypeLogMessage.Warning);

            if (HelperRegistry.GetKeyByPath(ProductPathInfo.ProductPathInfo.LMAXDatafeedRegistry, out error, false) != null)
                list.Add(new HelperRegistry(ProductPathInfo.ProductPathInfo.LMAXDatafeedRegistry));
            else
                Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, error), TypeLogMessage.Warning);
            
            // With neither key present, nothing is collected and null is returned.
            if (list.Any())
            {
                // Only the tsRTDataFeed subkey under the first key gets a stop rule; the second
                // key is collected whole.
                var removeHKCURegistrys = new List<HelperRegistry>()
                {
                    new HelperRegistry(ProductPathInfo.ProductPathInfo.DatafeedsRegistry + @"\tsRTDataFeed") 
                        { 
                            IsStopThisOnly = true, 
                            StopNames = new string[] { "SSLCertPath"} 
                        },
                };

                var res = SettingsManager.InfoCollect(lRegs: list, lFiles: null, lRegStop: removeHKCURegistrys, typeSettings: TypeSettings,
                    progressProcess: progressProcess);

                // Null is returned unless the collected tree has at least one child entry.
                if (res.ChildrenInfo != null && res.ChildrenInfo.Any())
                    return res;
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
            if (res == null || res.Value)
            {
                // Called before the list is taken, since ParentInfo is read below.
                ArhiveSettings.SetChildsParent();
                List<SettingsInfoCollect> lst = ArhiveSettings.GetAllList();
                foreach (var l in lst)
                {
                    if (progressProcess != null && !progressProcess.IsDoProgress())
                        break;

                    // Stored paths are joined to HKCUProductRegistry by plain string
                    // concatenation, with no separator added. Entries of any other type than the
                    // two handled here are skipped.
                    if (l.TypeData == TypeData.RegistryPath)
                    {
                        SettingsManager.RestoreRegistryPath(ProductPathInfo.ProductPathInfo.HKCUProductRegistry + l.Value.ToString());
                    }
                    else if (l.TypeData == TypeData.RegistryKey)
                    {
                        // A value is written only when its parent is a RegistryPath, using the
                        // parent's path, the value name, its subtype and the raw value. Any other
                        // parent is logged as an error and the entry is skipped.
                        if (l.ParentInfo != null && l.ParentInfo.TypeData == TypeData.RegistryPath)
                        {
                            SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.HKCUProductRegistry + l.ParentInfo.Value.ToString(),
                                l.Name, l.RegistryKeySubType, l.Value);
                        }
                        else
                            Log.Instance.Write(string.Format("({0}) RegistryPath can not be found, RegistryKey ({1} - {2})", TypeSettings, l.Name, l.Value),
                                TypeLogMessage.Error);
                    }

                }
            }
        }

        /// <summary>
        /// Нельзя восстановить если в архиве нет ключей
        /// </summary>
        /// <param name="psiFrom"></param>
        /// <param name="psiTo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            error = string.Empty;
            bool? res = true;

            ArhiveSettings.SetChildsParent();
            var list = ArhiveSettings.GetAllList();
            // Only the presence of a RegistryPath entry is checked; the platforms passed in are
            // not compared.
            if (!list.Any(s => s.TypeData == TypeData.RegistryPath))
            {
                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsRegistry))
                    error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsRegistry]);
                res = null;
            }
            return res;
        }
    }  
}
