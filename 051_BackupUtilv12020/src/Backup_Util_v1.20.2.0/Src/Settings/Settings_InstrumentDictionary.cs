/*
 * Backs up and restores two dictionary files for one settings category. Collect gathers both file
 * paths through SettingsManager.InfoCollect and keeps the result only when at least one of the
 * files exists. Restore first checks CanBeRestored. If the user's chosen database folder differs
 * from the current dictionary folder, it either relaunches the product elevated and merges that
 * process's log, or rewrites four registry paths to the new folder. It then walks the archived
 * entries and copies each dictionary file into the chosen folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using BrineLia;
using Microsoft.Win32;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Both constructors pass TypeSettings.InstrumentDictionary to the base, so every instance
    /// reports that type in its log messages and elevated-process arguments.
    /// </summary>
    public class Settings_InstrumentDictionary : SettingsBase
    {
        public Settings_InstrumentDictionary(string name, bool isCalcWeight = true)
            : base(TypeSettings.InstrumentDictionary, name, isCalcWeight)
        {
        }

        public Settings_InstrumentDictionary(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.InstrumentDictionary, name, arhiveSettings)
        {
        }

        #region StaticOverriders
        
        /// <summary>
        /// Returns null when neither dictionary file exists, even though a collection was already
        /// built, so callers must treat null as nothing to back up.
        /// </summary>
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            // Both paths are collected as plain files, so the list has the same two entries
            // whether or not the files are present on disk.
            List<HelperFiles> fileInfoCollectRule = new List<HelperFiles>() 
            {
                new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.DictionaryFilePath), 
                new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath), 
            };
            var list = SettingsManager.InfoCollect(null, fileInfoCollectRule,
                                            TypeSettings, null, null, progressProcess);
            if (HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.DictionaryFilePath) || HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath))
                return list;
            return null;
        }

        /// <summary>
        /// Uses exact string equality, so only these two exact paths are critical; a path differing
        /// only in case or separators returns false.
        /// </summary>
        public override bool GetIsFileCriticalError(string fileName)
        {
            if (fileName == ProductPathInfo.ProductPathInfo.DictionaryFilePath || fileName == ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath)
                return true;
            return false;
        }

        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
        {
            string error = string.Empty;
            bool? isCanBeRestored = CanBeRestored(psiFrom, psiTo, out error);
            // A null result counts as restorable, so only an explicit false skips the whole
            // restore.
            if (!isCanBeRestored.HasValue || isCanBeRestored.Value)
            {
                // Parent links must be set before the loop below, because entries whose ParentInfo
                // is null are logged and skipped there.
                ArhiveSettings.SetChildsParent();
                // SingleOrDefault throws if more than one DatabasePath entry exists; this call is
                // outside the try, so that exception reaches the caller.
                var schk =  userSettings.SingleOrDefault(us => us.TypeData == TypeData.DatabasePath);
                // Builds the current dictionary folder with a trailing backslash, e.g.
                // C:\Data\dict.dat gives "C:\Data\", so a chosen value of "C:\Data" without the
                // backslash still counts as a different folder.
                string oldPath = string.Format("{0}\\", Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.DictionaryFilePath));
                bool isProcess = true;
                try
                {
                    if (schk != null && schk.Value.ToString() != oldPath)
                    {
                        // The elevation check runs only when a progress object is supplied;
                        // without one, the registry writes below run directly in this process.
                        if (progressProcess != null)
                        {
                            using (var ident = WindowsIdentity.GetCurrent())
                            {
                                var prinic = new WindowsPrincipal(ident);
                                // Only users who are neither Administrators nor Power Users are
                                // handed off to the elevated process.
                                if (!prinic.IsInRole(WindowsBuiltInRole.Administrator) && !prinic.IsInRole(WindowsBuiltInRole.PowerUser))
                                {
                                    // A random file name in the temp folder receives the elevated
                                    // process's log so it can be merged back here.
                                    string Log_Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("{0}", System.IO.Path.GetRandomFileName()));
                                    string error2 = string.Empty;
                                    // Passes the archive path, the numeric settings type and the
                                    // log path, e.g. /isadmin:1 /path:"a.zip" /restutil:N
                                    // /logpath:"...".
                                    string arg = string.Format("/isadmin:1 /path:\"{0}\" /restutil:{1} /logpath:\"{2}\"", arhiveName, (uint)TypeSettings, Log_Path);
                                    // A zero weight on the database-path entry adds the numeric
                                    // TypeData.Database value as an extra argument.
                                    if (schk.Weight == 0)
                                        arg += string.Format(" /typedata:\"{0}\"", (uint)TypeData.Database);
                                    var process = HelperProcess.CreateElevatedProcessRunAs(ProductPathInfo.ProductPathInfo.ProductApplicationName, arg, out error2);
                                    if (process != null)
                                    {
                                        try
                                        {
                                            // Blocks until the elevated process ends, so its log
                                            // file is complete before it is read.
                                            process.WaitForExit();

                                            if (File.Exists(Log_Path))
                                            {
                                                // Merges the child's log entries into this log, then
                                                // deletes the temp file so it does not pile up.
                                                Log.Instance.LoadReadFormat(Log_Path);
                                                File.Delete(Log_Path);
                                            }
                                            else
                                                Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, "Can not be found log file from elevated process."),
                                                                            TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                        }
                                        catch (Exception exE)
                                        {
                                            Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, exE.Message),
                                                                            TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                        }
                                    }
                                    else
                                        Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, error2), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                    // Returns whether the launch succeeded or failed, so this
                                    // process skips both the registry writes and the file restore
                                    // on this path.
                                    return;
                                }
                            }
                        }

                        #region изменяем путь к словарю и бд

                        //меняем путь к бд
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry,
                                                            "Path", RegistryValueKind.String,
                                                            System.IO.Path.Combine(schk.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath)));
                        //меняем путь к словарю
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry,
                                                           "DictionaryPath", RegistryValueKind.String,
                                                           System.IO.Path.Combine(schk.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath)));


                        //меняем путь к бд
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry,
                                                            "Path", RegistryValueKind.String,
                                                            System.IO.Path.Combine(schk.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)));
                        //меняем путь к кэшу                                                
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry,
                                                           "CachePath", RegistryValueKind.String,
                                                           System.IO.Path.Combine(schk.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.CacheGDBFilePath)));

                        #endregion изменяем путь к словарю и бд

                            // From here on, oldPath holds the new folder, so the dictionary files
                            // below are restored there instead of the old folder.
                            oldPath = schk.Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while writing the registry is logged and clears isProcess, which
                    // skips the file restore entirely.
                    Log.Instance.Write(string.Format("({0}) {1}",
                                                TypeSettings,
                                                ex.Message),
                                                TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    isProcess = false;
                }
                if (isProcess)
                {
                    // Uses the whole archived tree, including child entries whose parents were
                    // linked above.
                    var list = ArhiveSettings.GetAllList();
                    foreach (SettingsInfoCollect sic in list)
                    {
                        // Stops as soon as the progress object reports that work should no longer
                        // continue, leaving any remaining files unrestored.
                        if (progressProcess != null && !progressProcess.IsDoProgress())
                            break;

                        if (sic.TypeData == TypeData.File)
                        {
                            if (sic.ParentInfo != null)
                            {
                                string file = string.Empty;
                                // Matching is a substring test on the archived value; if a value
                                // contains both file names, the Unicode check below runs second
                                // and its target wins.
                                if (sic.Value.ToString().Contains(Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath))) //восстанавливаем словарь
                                {
                                    file = System.IO.Path.Combine(oldPath, Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath));
                                }
                                if (sic.Value.ToString().Contains(Path.GetFileName(ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath))) //восстанавливаем словарь юникод
                                {
                                    file = System.IO.Path.Combine(oldPath, Path.GetFileName(ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath));
                                }
                                // Entries that match neither dictionary name leave file empty and
                                // are skipped without a log message.
                                if (!string.IsNullOrEmpty(file))
                                    SettingsManager.RestoreFile(sic.Value.ToString(), arhiveName,
                                                            file, userSettings, TypeSettings, true, true);
                            }
                            else
                                Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings,
                                                                                        sic.Value.ToString()),
                                                                                        TypeLogMessage.Error, TypeOrderLogMessage.Last);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Always reports restorable with an empty error, so Restore never skips on this check.
        /// </summary>
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            error = string.Empty;
            return true;
        }

        #endregion StaticOverriders
    }
}
