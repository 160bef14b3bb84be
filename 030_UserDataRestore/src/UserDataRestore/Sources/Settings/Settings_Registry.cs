/*
 * Backs up and restores the product's per-user registry settings. Collect walks the product's HKCU
 * root through SettingsManager.InfoCollect, leaving out the fixed rules in StopCollect joined with
 * those from HelperRegistry.LoadConfig, and yields null when nothing was gathered. Restore replays
 * the archived tree held in ArhiveSettings in list order: each path entry is recreated, and each
 * key is written under its parent path. CanBeRestored and Restore both link children to parents
 * before flattening the tree, and Restore's parent check depends on that link.
 */
using Microsoft.Win32;
using ProductPathInfo;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace OBRITIA.Settings
{
    public class Settings_Registry:SettingsBase
    {
        /// <summary>
        /// Creates a registry settings entry that gathers fresh data; isCalcWeight is passed
        /// unchanged to the base class.
        /// </summary>
        public Settings_Registry(string name, bool isCalcWeight = true)
            :base(TypeSettings.Registry,name, isCalcWeight)
        {

        }

        /// <summary>
        /// Creates a registry settings entry from an archived tree, which Restore and CanBeRestored
        /// later read through ArhiveSettings.
        /// </summary>
        public Settings_Registry(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.Registry,name, arhiveSettings)
        {

        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Stop keys in registry
        /// </summary>
        static List<HelperRegistry> StopCollect
        {
            // A new list is built on every read, so callers can change the result without touching
            // later reads.
            get
            {
                return new List<HelperRegistry>()
                       {
                           //stop all keys in this path.
                           new HelperRegistry(ProductPathInfo.ProductPathInfo.HKCUProductRegistry, null)
                           {
                                // The StopKeys and StopNames below are matched against the product
                                // root only; the two entries that follow carry their own keys for
                                // their own subpaths.
                                IsStopThisOnly = true,
                                StopKeys = new [] 
                                {
                                    "Datafeeds==", //stop key "Datafeeds" and subchilds 
                                    "LMAX==", 
                                    "Installer==",
                                    "rums==",
                                    "CurrencyConverter==",
                                    "MemoryMonitor==",
                                    "Shaper==",
                                    "Storage==",
                                    "Trade Bar==",
                                    "BugSlayer==",
                                    "AlertFactory==",
                                    "{",
                                },
                                StopNames = new [] 
                                {
                                    "CurrentStudiesLocation",
                                    "RootDirectory",
                                },
                           },
                           
                           new HelperRegistry(String.Format("{0}\\TraderServer", ProductPathInfo.ProductPathInfo.HKCUProductRegistry), null)
                           {
                                IsStopThisOnly = true,
                                StopKeys = new [] 
                                {"Systems"}, //stop key "Systems" and subchilds 
                           },
                           
                           new HelperRegistry(String.Format("{0}\\Power Language", ProductPathInfo.ProductPathInfo.HKCUProductRegistry), null)
                           {
                                IsStopThisOnly = true,
                                StopKeys = new [] 
                                {"Key Store"}, //stop key "Key Store" and subchilds 
                           },
                       }; 
            }
        }
        //------------------------------------------------------------------------------
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            // Extra exclusion rules come from configuration and are combined with the fixed ones
            // when collecting.
            List<HelperRegistry> helperRegistry = HelperRegistry.LoadConfig();

            List<HelperRegistry> pathCollect = new List<HelperRegistry>
                                               {
                                                   //Collect data
                                                   new HelperRegistry(ProductPathInfo.ProductPathInfo.HKCUProductRegistry, null)
                                               };
    
            // Union merges the fixed stop list with the configured rules before one recursive pass
            // over the product root.
            var rSettings = SettingsManager.InfoCollect(pathCollect, null, TypeSettings.Registry, StopCollect.Union(helperRegistry), null, progressProcess);
            // An empty or missing child list means nothing was worth saving, so the caller gets
            // null instead of an empty tree.
            if (rSettings.ChildrenInfo != null && rSettings.ChildrenInfo.Any())
            {
                return rSettings;
            }

            return null;
        }
        //------------------------------------------------------------------------------
        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, String arhiveName, IProgressProcess progressProcess)
        {
            string errorMessage = String.Empty;
            var canBeRestored = CanBeRestored(psiFrom, psiTo, out errorMessage);
            // Restoring goes ahead when the check returns true or null, and is skipped only when
            // it returns false.
            if (!canBeRestored.HasValue || canBeRestored.Value)
            {
                //Set parent in all childs
                ArhiveSettings.SetChildsParent();
                // Children get their parent links before the tree is flattened, because the key
                // branch below reads ParentInfo.
                var restoreSettings = ArhiveSettings.GetAllList();
                foreach (SettingsInfoCollect rs in restoreSettings)
                {
                    // When the progress object reports that work should stop, the loop ends and
                    // entries already written stay in place.
                    if (progressProcess != null && !progressProcess.IsDoProgress())
                        break;

                    if (rs.TypeData == TypeData.RegistryPath)
                    {
                        // The stored path is appended straight after the product root with no
                        // separator added, so it must carry its own leading separator.
                        SettingsManager.RestoreRegistryPath(String.Format("{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry, rs.Value.ToString()));
                    }
                    else if (rs.TypeData == TypeData.RegistryKey)
                    {
                        // A key is written only under a path entry; a key whose parent is missing
                        // or is another kind of entry cannot be placed.
                        if ((rs.ParentInfo != null && rs.ParentInfo.TypeData == TypeData.RegistryPath))
                        {
                            SettingsManager.RestoreRegistryKey(String.Format("{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry, rs.ParentInfo.Value.ToString()), rs.Name, rs.RegistryKeySubType, rs.Value);
                        }
                        else
                        {
                            // Keys that can't be placed are logged as errors and skipped, and the
                            // loop moves on to the next entry.
                            Log.Instance.Write(String.Format("({0}) RegistryPath can not be found, RegistryKey ({1} - {2})", TypeSettings, rs.Name, rs.Value), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                        }
                    }
                }
            }
        }
        //------------------------------------------------------------------------------
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            error = String.Empty;
            // This method never returns false; it returns either true or null.
            bool? canBeRestored = true;

            //Set parent in all childs
            ArhiveSettings.SetChildsParent();
            var restoreRegistry = ArhiveSettings.GetAllList();

            // An archive with no path entries holds nothing that Restore could write a key under.
            if (!restoreRegistry.Any(s => s.TypeData == TypeData.RegistryPath))
            {
                // The message is filled in only when the shared error map has text for this case;
                // otherwise error stays empty.
                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsRegistry))
                {
                    error = String.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsRegistry]);
                }
                // Null marks an archive with no registry paths, rather than a hard refusal;
                // Restore still proceeds on null.
                canBeRestored = null;
            }

            return canBeRestored;
        }
        //------------------------------------------------------------------------------
    }
}
