/*
 * Backs up and restores the whole custom resolutions folder. Collect passes the folder and a list
 * of four extensions to SettingsManager.InfoCollect, and returns the tree only if it holds a file
 * entry. Restore asks CanBeRestored first, then deletes the existing folder recursively. Only if
 * that delete succeeds does it write each archived file back under the same folder. Each target
 * path is rebuilt from the entry and its parent, and any path that resolves outside the folder is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OBRITIA;

namespace OBRITIA.Settings
{
    public class Settings_CustomResolutions : SettingsBase
    {
        public Settings_CustomResolutions(string name, bool isCalcWeight = true)
            : base(TypeSettings.CustomResolutions, name, isCalcWeight)
        {
        }

        public Settings_CustomResolutions(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.CustomResolutions, name, arhiveSettings)
        {
        }

        #region StaticOverriders

        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            string path = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath;
            // A missing folder is logged as a warning and yields null. A folder with no file
            // entries also yields null.
            if (Directory.Exists(path))
            {
                List<HelperFiles> fileInfoCollectRule = new List<HelperFiles>()
                {
                    new HelperFiles(TypeFiles.Path, path, new string[] { "xml", "tmp", "cs", "dll" })
                };
                var list = SettingsManager.InfoCollect(null, fileInfoCollectRule,
                                            TypeSettings, null, null, progressProcess);
                if (list.GetAllList().Any(s => s.TypeData == TypeData.File))
                {
                    return list;
                }
            }
            else
                Log.Instance.Write(string.Format("({0}) Path '{1}' not found", TypeSettings, path), TypeLogMessage.Warning, TypeOrderLogMessage.Last);
            return null;
        }
              
        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
        {
            string error = string.Empty;
            bool? isCanBeRestored = CanBeRestored(psiFrom, psiTo, out error);
            // A null result would count as allowed, but this class's CanBeRestored always returns
            // a value.
            if (!isCanBeRestored.HasValue || isCanBeRestored.Value)
            {
                string pathDelete = ProductPathInfo.ProductPathInfo.DefaultCustomResolutionsPath;
                
                //удаляем одной командой, иначе получим постоянные предупреждения о невозможности удалить файлы
                bool isErrorDelete = false;
                // The delete is recursive, so files that are not in the archive are gone after a
                // restore. If the folder is already absent, there is nothing to delete and the
                // restore goes ahead.
                if (Directory.Exists(pathDelete))
                {
                    try
                    {
                        Directory.Delete(pathDelete, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Write(string.Format("({0}) Error removing directory '{1}'",
                            TypeSettings, pathDelete), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                        Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
                        // After a failed delete no file is written at all.
                        isErrorDelete = true;
                    }
                }
                if (!isErrorDelete)
                {
                    ArhiveSettings.SetChildsParent();
                    var list = ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File);

                    foreach (SettingsInfoCollect sic in list)
                    {
                        // A cancelled progress ends the loop, and the remaining archived files are
                        // not written.
                        if (progressProcess != null && !progressProcess.IsDoProgress())
                            break;
                        if (sic.ParentInfo != null)
                        {
                            // The parent entry's value is removed from the archived path, and the
                            // remainder is appended to the folder. For example, a Value of
                            // D:\R\a.xml with a parent value of D:\R leaves \a.xml, which gives
                            // Folder\\a.xml; the loop collapses that to Folder\a.xml.
                            string file = string.Format("{0}\\{1}",
                                            pathDelete, sic.Value.ToString().Replace(sic.ParentInfo.Value.ToString(), ""));
                            while (file.Contains("\\\\"))
                                file = file.Replace("\\\\", "\\");

                            // A rebuilt path that resolves outside the folder is logged and
                            // skipped.
                            if (!IsInsideFolder(pathDelete, file))
                            {
                                Log.Instance.Write(string.Format("({0}) Path not found: '{1}'",
                                                                TypeSettings, sic.Value.ToString()), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                continue;
                            }

                            // The result of RestoreFile is not checked here, and no .bak copy is
                            // made.
                            SettingsManager.RestoreFile(sic.Value.ToString(), arhiveName,
                                                    file, userSettings, TypeSettings, true, true);
                        }
                        else
                            Log.Instance.Write(string.Format("({0}) Path not found: '{1}'",
                                                            TypeSettings, sic.Value.ToString()), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    }
                }
            }
        }

        /// <summary>
        /// The platforms must match. When the versions differ, only the first dotted part of the
        /// source version is checked. A source of "12.3" gives 12, which is at least 10, and
        /// passes. A source of "9.1" gives 9 and fails with the minimum-version message formatted
        /// with 10. A non-numeric first part also fails. Equal versions pass without any parsing.
        /// </summary>
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            int minMCVersion = 10;

            error = string.Empty;
            bool res = (psiFrom.BytePlatform == psiTo.BytePlatform);

            if (res)
            {
                if (psiFrom.Version != psiTo.Version)
                {
                    res = false;
                    string[] split = psiFrom.Version.Split('.');

                    int version = 1;
                    if (int.TryParse(split[0], out version) && version >= minMCVersion)
                        res = true;

                    if (!res)                    
                        if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.MCVersionMinimal))
                            error = string.Format("{0}: {1}", Name, string.Format(RestoredErrorsHelper.Errors[TypeRestoredError.MCVersionMinimal], minMCVersion));                
                }
            }
            else
            {
                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.Platform))
                    error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.Platform]);
            }
            return res;
        }
        #endregion StaticOverriders

        /// <summary>
        /// Resolves both paths with Path.GetFullPath and compares them as a case-insensitive
        /// prefix. The trailing separator on the root stops a sibling folder with a longer name
        /// from matching. An empty base stands for the current directory, and any exception counts
        /// as outside.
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
