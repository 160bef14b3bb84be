/*
 * Handles the instrument database category for backup and restore. `Collect` checks that the
 * instrument list setting and both database files exist, then gathers the storage database file.
 * `Restore` can first move the database location in the registry, handing that step to an elevated
 * copy of the product application when the user is neither an administrator nor a power user. It
 * then copies the storage database out of the archive and writes an empty cache file next to it.
 * `CanBeRestored` always allows the restore, and the copy loop stops early once the progress
 * object reports that the restore was cancelled.
 */
using ProductPathInfo;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using OBRITIA.Restore;
using Microsoft.Win32;

namespace OBRITIA.Settings
{
    public class Settings_InstrumentDataBaseData : SettingsBase
    {
        public Settings_InstrumentDataBaseData(string name, bool isCalcWeight = true)
            :base(TypeSettings.InstrumentData,name, isCalcWeight)
        {
            
        }

        public Settings_InstrumentDataBaseData(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.InstrumentData,name, arhiveSettings)
        {

        }

        //------------------------------------------------------------------------------
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            // Collection is refused when `userSettings` is given but has no InstrumentList entry,
            // or when either the portfolio or the storage database file is missing. With
            // `userSettings` null, only the two files are checked.
            if ((userSettings != null && !userSettings.Any(uS => uS.TypeCategory == TypeCategory.InstrumentList && uS.TypeSettings == TypeSettings.InstrumentList)) || 
                (!HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath) || !HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)))
            {
                if (userSettings != null)
                {
                    // A missing instrument list is reported by itself and returns at once, so the
                    // file checks below run only for a missing database file.
                    if (!userSettings.Any(uS => uS.TypeCategory == TypeCategory.InstrumentList && uS.TypeSettings == TypeSettings.InstrumentList))
                    {
                        Log.Instance.Write(String.Format("({0}) Settings InstrumentList can not be found", TypeSettings), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                        return null;
                    }
                }

                if (!HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath))
                {
                    Log.Instance.Write(String.Format("({0}) '{1}' can not be found", TypeSettings, ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                }
                if (!HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.StorageGDBFilePath))
                {
                    Log.Instance.Write(String.Format("({0}) '{1}' can not be found", TypeSettings, ProductPathInfo.ProductPathInfo.StorageGDBFilePath), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                }
                
                return null;
            }

            // Only the storage database is collected, even though the portfolio file must also
            // exist to get this far.
            List<HelperFiles> pathCollect = new List<HelperFiles>
                                            {
                                                new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.StorageGDBFilePath )
                                            }; 

            var iSettings = SettingsManager.InfoCollect(null, pathCollect, TypeSettings, null, null, progressProcess);
            // Existence is checked again after collecting, and null is returned if the storage
            // file is no longer there.
            if (HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.StorageGDBFilePath))
            {
                return iSettings;
            }

            return null;
        }
        //------------------------------------------------------------------------------
        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, String arhiveName, IProgressProcess progressProcess)
        {
            string errorMessage = String.Empty;
            var canBeRestored = CanBeRestored(psiFrom, psiTo, out errorMessage);
            // A null answer from `CanBeRestored` is treated the same as true.
            if (!canBeRestored.HasValue || canBeRestored.Value)
            {
                //Set parent in all childs
                ArhiveSettings.SetChildsParent();

                //Set database path
                var dbUserSettingsInfo = userSettings.SingleOrDefault(us => us.TypeData == TypeData.DatabasePath);
                
                // The default target folder ends with a backslash. For a storage path
                // `D:\Db\S.GDB` this gives `D:\Db\`, and the line below compares that string
                // directly with the saved database path.
                string destDirGDB = String.Format(@"{0}\", Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath));
                bool currentIsSucess = true;
                try
                {
                    // Because the comparison is plain text, a saved path of `D:\Db` differs from
                    // `D:\Db\` and still triggers the registry rewrite. `SingleOrDefault` above
                    // throws if `userSettings` holds more than one DatabasePath entry.
                    if (dbUserSettingsInfo != null && dbUserSettingsInfo.Value.ToString() != destDirGDB)
                    {
                        // Without a progress object the role check is skipped and the registry is
                        // written directly by this process.
                        if (progressProcess != null)
                        {
                            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                            {
                                WindowsPrincipal currentUser = new WindowsPrincipal(id);

                                if (!currentUser.IsInRole(WindowsBuiltInRole.Administrator) &&
                                    !currentUser.IsInRole(WindowsBuiltInRole.PowerUser))
                                {
                                    // The elevated process writes its log to a random file in the
                                    // temp folder, and that log is merged into this process's log
                                    // after it exits.
                                    var outputLog = Path.Combine(Path.GetTempPath(), String.Format("{0}", Path.GetRandomFileName()));
                                    var asscOut = String.Empty;

                                    // The arguments are built in a fixed order: `/isadmin:1`, the
                                    // archive path, the numeric settings type and the log path.
                                    var arg = String.Format("{0}{1}{2}{3}", "/isadmin:1", 
                                                                      String.Format(" /path:\"{0}\"", arhiveName),
                                                                      String.Format(" /restutil:{0}", (UInt32)TypeSettings),
                                                                      String.Format(" /logpath:\"{0}\"", outputLog));

                                    // `/typedata` is added only when the database path entry has
                                    // weight 0.
                                    if (dbUserSettingsInfo.Weight == 0)
                                    {
                                        arg += String.Format(" /typedata:\"{0}\"", (UInt32)TypeData.DatabasePath);
                                    }
                                    
                                    // A null process means the elevated start failed, and
                                    // `asscOut` then carries the text that gets logged.
                                    var process = BrineLia.HelperProcess.CreateElevatedProcessRunAs(ProductPathInfo.ProductPathInfo.ProductApplicationName, arg, out asscOut);
                                    if (process != null)
                                    {
                                        try
                                        {
                                            // Blocks this thread until the elevated process ends,
                                            // so its log file is complete before it is read.
                                            process.WaitForExit();

                                            if (File.Exists(outputLog))
                                            {
                                                Log.Instance.LoadReadFormat(outputLog);
                                                File.Delete(outputLog);
                                            }
                                            else
                                            {
                                                Log.Instance.Write(String.Format("({0}) '{1}'", TypeSettings, "Can not be found log file from elevated process."), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Instance.Write(String.Format("({0}) '{1}'", TypeSettings, ex.Message), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                        }
                                    }
                                    else
                                    {
                                        Log.Instance.Write(String.Format("({0}) '{1}'", TypeSettings, asscOut), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                    }
                                    // After the elevated run this method returns without writing
                                    // the registry or copying any files itself, whether or not
                                    // that run succeeded.
                                    return;
                                }
                            }
                        }
                        //Set new paths
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "Path", RegistryValueKind.String, Path.Combine(dbUserSettingsInfo.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath)));
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "DictionaryPath", RegistryValueKind.String, Path.Combine(dbUserSettingsInfo.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath)));
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "Path", RegistryValueKind.String, Path.Combine(dbUserSettingsInfo.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)));
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "CachePath", RegistryValueKind.String, Path.Combine(dbUserSettingsInfo.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.CacheGDBFilePath)));
                        // From here on the copy uses the new folder; `Path.Combine` works whether
                        // or not it ends with a backslash.
                        destDirGDB = dbUserSettingsInfo.Value.ToString();
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while moving the location is logged and skips the copy step, so
                    // no database is copied to a folder the registry does not point to.
                    Log.Instance.Write(String.Format("({0}) '{1}'", TypeSettings, ex.Message), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
                    currentIsSucess = false;
                }

                if (currentIsSucess)
                {
                    //Copy Storage database
                    var restoreSettings = ArhiveSettings.GetAllList();
                    // `IsDoProgress` turns false after a confirmed cancel, and the loop then stops
                    // before the next item.
                    foreach (SettingsInfoCollect rs in restoreSettings)
                    {
                        if (progressProcess != null && !progressProcess.IsDoProgress())
                            break;

                        if (rs.TypeData == TypeData.File)
                        {
                            // Only file entries that have a parent are restored; the others are
                            // only logged.
                            if (rs.ParentInfo != null)
                            {
                                var destFile = string.Empty;
                                // Only the archive entry whose name contains the storage database
                                // file name is copied; other file entries are ignored here.
                                if (rs.Value.ToString().Contains(Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)))
                                {
                                    destFile = Path.Combine(destDirGDB, Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath));
                                    if (SettingsManager.RestoreFile(rs.Value.ToString(), arhiveName, destFile, userSettings, TypeSettings))
                                    {
                                        //Replace CacheGDBFile
                                        var emptyCacheFile = userSettings.SingleOrDefault(s => s.TypeData == TypeData.EmptyCache);
                                        // After a successful copy, the cache file is replaced with
                                        // the bytes supplied in the EmptyCache entry, if there is
                                        // one.
                                        if (emptyCacheFile != null)
                                        {
                                            destFile = Path.Combine(destDirGDB, "TSCACHE.GDB");
                                            try
                                            {
                                                // The cache is written under the fixed name
                                                // `TSCACHE.GDB` in the target folder and access to
                                                // it is granted. A failure is logged but does not
                                                // stop the loop.
                                                File.WriteAllBytes(destFile, (byte[])emptyCacheFile.Value);
                                                FileHelper.GrantAccess(destFile,true);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Instance.Write(String.Format("({0}) Error creating file '{1}'", TypeSettings, destFile), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                                Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        currentIsSucess = false;
                                    }

                                }
                            }
                            else
                            {
                                Log.Instance.Write(String.Format("({0}) Path info can not be found '{1}'", TypeSettings, rs.Value.ToString()), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                            }
                        }
                    }
                }
            }
        }
        //------------------------------------------------------------------------------
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            // The error text is always empty and the answer always true, so `Restore` never
            // refuses a restore on this check.
            error = String.Empty;
            return true;
        }
        //------------------------------------------------------------------------------
    }
}
