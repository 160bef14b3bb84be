/*
 * Backs up and restores the instrument database. Collect archives the storage database file, but
 * only when the instrument list is part of the selection and both database files exist. Restore
 * first checks whether the user chose a database folder other than the current one. If so, it
 * either hands the restore to an elevated copy of the product application or rewrites the
 * portfolio and storage registry paths to that folder. It then walks the archived entries, copies
 * the storage database into the target folder and can write an empty cache file beside it. Errors
 * met along the way are written to the shared log.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;
using BrineLia;
using ProductPathInfo;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Settings handler of kind TypeSettings.InstrumentData; both constructors pass that kind and
    /// the name to the base class, with either a weight flag or settings already read from an
    /// archive.
    /// </summary>
    public class Settings_InstrumentDataBaseData : SettingsBase
    {
        #region Constructor
        public Settings_InstrumentDataBaseData(String name, Boolean isCalcWeight = true)
            : base(TypeSettings.InstrumentData, name, isCalcWeight)
        {
        }

        public Settings_InstrumentDataBaseData(String name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.InstrumentData, name, arhiveSettings)
        {
        }
        #endregion

        #region ISettings
        /// <summary>
        /// Returns the collected archive info for the storage database, or null when nothing was
        /// collected. A null userSettings list passes the check below just like a selection that
        /// contains the instrument list.
        /// </summary>
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            // Collection goes ahead only if some entry is both in the InstrumentList category and
            // of the InstrumentList settings type; otherwise an error is logged and null is
            // returned.
            if (userSettings == null || userSettings.Any(uS => uS.TypeCategory == TypeCategory.InstrumentList && uS.TypeSettings == TypeSettings.InstrumentList))
            {
                // Both database files must exist, yet only the storage file is put into the
                // archive list below.
                if (HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath) &&
                    HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.StorageGDBFilePath))
                {
                    List<HelperFiles> helperFiles = new List<HelperFiles> 
                                                   { 
                                                       new HelperFiles(TypeFiles.File, 
                                                                       ProductPathInfo.ProductPathInfo.StorageGDBFilePath) 
                                                   };
                    SettingsInfoCollect arhiveSettings = SettingsManager.InfoCollect(null, helperFiles, TypeSettings, null, null, progressProcess);
                    // The existence check is repeated after collection; if the storage file is
                    // gone by then, the collected info is dropped and null is returned.
                    if (HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.StorageGDBFilePath))
                        return arhiveSettings;
                }
                else
                {
                    // Each missing file is logged on its own, so two errors are written when both
                    // are absent.
                    if (!HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath))
                    {
                        String err = String.Format("({0}) '{1}' can not be found", TypeSettings, ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath);
                        Log.Instance.Write(err, TypeLogMessage.Error);
                    }
                    if (!HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.StorageGDBFilePath))
                    {
                        String err = String.Format("({0}) '{1}' can not be found", TypeSettings, ProductPathInfo.ProductPathInfo.StorageGDBFilePath);
                        Log.Instance.Write(err, TypeLogMessage.Error);
                    }
                }
            }
            else
            {
                String err = String.Format("({0}) Settings InstrumentList can not be found", TypeSettings);
                Log.Instance.Write(err, TypeLogMessage.Error);
            }

            return null;
        }

        /// <summary>
        /// Restores the archived storage database, optionally into the folder the user chose.
        /// userSettings must not be null, and it may hold at most one DatabasePath and one
        /// EmptyCache entry, because SingleOrDefault throws on more than one.
        /// </summary>
        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, String arhiveName, IProgressProcess progressProcess)
        {
            String error = String.Empty;
            // This class's CanBeRestored always returns true, so here the restore branch below is
            // always taken.
            Boolean? can = CanBeRestored(psiFrom, psiTo, out error);

            // Если на основании проверок нельзя сказать, то это null

            if (!can.HasValue || can.Value)
            {
                // Called before GetAllList below, whose entries are then checked for a ParentInfo.
                ArhiveSettings.SetChildsParent();
                //! Спец обработка на путь
                SettingsInfoCollect sic = userSettings.SingleOrDefault(us => us.TypeData == TypeData.DatabasePath);
                // The default target is the current storage folder with a trailing backslash, and
                // the check below compares plain strings. For example, a storage path
                // C:\Db\Store.gdb gives C:\Db\, so a chosen DatabasePath of C:\Db still counts as
                // different and goes through the registry rewrite.
                String newDir = String.Format(@"{0}\", Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath));
                // Cleared when handling the path change throws, which skips the whole file
                // restore.
                Boolean allowContinue = true;

                try
                {
                    //! Проверка на отличие пути к текущему пути
                    if (sic != null && sic.Value.ToString() != newDir)
                    {
                        //запуск процесса с админ.правами в новом домене
                        if (progressProcess != null)
                        {
                            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                            {
                                WindowsPrincipal principal = new WindowsPrincipal(identity);

                                // When progressProcess is present and the user is neither an
                                // Administrator nor a Power User, no registry value is written
                                // here; a second, elevated process is started instead.
                                if (!principal.IsInRole(WindowsBuiltInRole.Administrator) &&
                                    !principal.IsInRole(WindowsBuiltInRole.PowerUser))
                                {
                                    String logTemp = Path.Combine(Path.GetTempPath(), String.Format("{0}", Path.GetRandomFileName()));
                                    String pars = String.Empty;
                                    // Tells the child process which archive to use, this handler's
                                    // TypeSettings as a number, and the temp file to write its log
                                    // to.
                                    String args = String.Format("/isadmin:1 /path:\"{0}\" /restutil:{1} /logpath:\"{2}\"",
                                                                arhiveName, (UInt32)TypeSettings, logTemp);

                                    if (sic.Weight == 0)
                                        args += String.Format(" /typedata:\"{0}\"", (UInt32)TypeData.Empty);
                                        
                                    // Returns null on failure, and pars then holds the message
                                    // that is logged in the else branch.
                                    Process process = HelperProcess.CreateElevatedProcessRunAs(ProductPathInfo.ProductPathInfo.ProductApplicationName, args, out pars);

                                    if (process != null)
                                    {
                                        try
                                        {
                                            // Waits for the child to finish, so its log file is
                                            // complete before it is loaded into the shared log and
                                            // deleted.
                                            process.WaitForExit();

                                            if (File.Exists(logTemp))
                                            {
                                                Log.Instance.LoadReadFormat(logTemp);
                                                File.Delete(logTemp);
                                            }
                                            else
                                            {
                                                String err = String.Format("({0}) '{1}'", TypeSettings, "Can not be found log file from elevated process.");
                                                Log.Instance.Write(err, TypeLogMessage.Error);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            String err = String.Format("({0}) '{1}'", TypeSettings, ex.Message);
                                            Log.Instance.Write(err, TypeLogMessage.Error);
                                        }
                                    }
                                    else
                                    {
                                        String err = String.Format("({0}) '{1}'", TypeSettings, pars);
                                        Log.Instance.Write(err, TypeLogMessage.Error);
                                    }
                                    // On this path the current process writes no registry value
                                    // and restores no file, whatever the child's outcome.
                                    return;
                                }
                            }
                        }

                        // Each of the four registry values keeps the current file name and only
                        // swaps its folder for the chosen one: portfolio Path and DictionaryPath,
                        // storage Path and CachePath.
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "Path", RegistryValueKind.String,
                                                       Path.Combine(sic.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath)));
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "DictionaryPath", RegistryValueKind.String,
                                                       Path.Combine(sic.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath)));

                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "Path", RegistryValueKind.String,
                                                       Path.Combine(sic.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)));
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "CachePath", RegistryValueKind.String,
                                                       Path.Combine(sic.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.CacheGDBFilePath)));
                        // From here on the file restore targets the chosen folder instead of the
                        // current storage folder.
                        newDir = sic.Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Write(String.Format("({0}) '{1}'", TypeSettings, ex.Message), TypeLogMessage.Error);
                    Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
                    allowContinue = false;
                }

                if (allowContinue)
                {
                    // Only File entries whose value contains the storage database file name are
                    // restored; every other entry is passed over.
                    List<SettingsInfoCollect> values = ArhiveSettings.GetAllList();

                    foreach (SettingsInfoCollect value in values)
                    {
                        // Stops as soon as IsDoProgress returns false; with no progressProcess the
                        // loop always runs to the end.
                        if (progressProcess != null)
                            if (!progressProcess.IsDoProgress())
                                break;

                        if (value.TypeData == TypeData.File)
                        {
                            if (value.ParentInfo != null)
                            {
                                String newFile = String.Empty;

                                if (value.Value.ToString().Contains(Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)))
                                {
                                    newFile = Path.Combine(newDir, Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath));
                                    if (SettingsManager.RestoreFile(value.Value.ToString(), arhiveName, newFile,
                                                                    userSettings, TypeSettings, true))
                                    {
                                        //cache
                                        SettingsInfoCollect sicCache = userSettings.SingleOrDefault(s => s.TypeData == TypeData.EmptyCache);
                                        // The EmptyCache entry's raw bytes become TSCACHE.GDB next
                                        // to the database, written only after the database restore
                                        // succeeded. A failure here is logged and does not stop
                                        // the loop.
                                        if (sicCache != null)
                                        {
                                            newFile = Path.Combine(newDir, "TSCACHE.GDB");
                                            try
                                            {
                                                File.WriteAllBytes(newFile, (Byte[])sicCache.Value);
                                                FileHelper.GrantAccess(newFile, true, false);
                                            }
                                            catch (Exception ex)
                                            {
                                                String err = String.Format("({0}) Error creating file '{1}'", TypeSettings, newFile);
                                                Log.Instance.Write(err, TypeLogMessage.Error);
                                                Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
                                            }

                                        }
                                    }
                                    else
                                        allowContinue = false;
                                }
                            }
                            else
                            {
                                // An entry without a ParentInfo is only logged, and the loop goes
                                // on.
                                String err = String.Format("({0}) Path info can not be found '{1}'", TypeSettings, value.Value.ToString());
                                Log.Instance.Write(err, TypeLogMessage.Error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always allows the restore and reports an empty error, whatever the source and target
        /// product info.
        /// </summary>
        public override Boolean? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out String error)
        {
            error = String.Empty;
            return true;
        }
        #endregion
    }
}
