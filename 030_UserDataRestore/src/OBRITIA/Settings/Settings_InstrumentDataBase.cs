/*
 * Gathers and restores the database part of a user's settings: the registry subtree under the
 * product's CurrencyConverter key and the portfolio database file. Collect passes that registry
 * root and file to SettingsManager.InfoCollect and keeps the result only when the file exists.
 * Restore first checks whether the archived database directory differs from the current one. If it
 * does, it either hands the whole job to an elevated run of the product application or rewrites
 * four database location values in the registry. It then replays the archived registry paths, keys
 * and portfolio file into the chosen directory and appends a success flag to userSettings.
 */
using BrineLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ProductPathInfo;
using System.Security.Principal;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Both constructors fix the settings type to TypeSettings.InstrumentList, so TypeSettings in
    /// every log line and in the result entry appended by Restore carries that value.
    /// </summary>
    public class Settings_InstrumentDataBase : SettingsBase
    {
        public Settings_InstrumentDataBase(string name, bool isCalcWeight = true)
            : base(TypeSettings.InstrumentList, name, isCalcWeight)
        {
        }

        public Settings_InstrumentDataBase(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.InstrumentList, name, arhiveSettings)
        {
        }

        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            // The subkey is probed before it is added as a root; when it is missing only a warning
            // is logged, and collection goes on with the file alone.
            string productRegPath = string.Format(@"{0}\CurrencyConverter", ProductPathInfo.ProductPathInfo.HKCUProductRegistry);

            List<HelperRegistry> regRoots = new List<HelperRegistry>();
            string errorMsg = string.Empty;
            var regKeyProd = HelperRegistry.GetKeyByPath(productRegPath, out errorMsg);
            if (regKeyProd == null)
            {
                Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, errorMsg), TypeLogMessage.Warning, TypeOrderLogMessage.Last);
            }
            else
            {
                regRoots.Add(new HelperRegistry(productRegPath));
            }

            List<HelperFiles> files = new List<HelperFiles>()
            {
                new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath),
            };

            SettingsInfoCollect settings = SettingsManager.InfoCollect(regRoots, files, TypeSettings, progressProcess: progressProcess);

            // Null is returned when the portfolio database file is absent, even if registry data
            // was found; the check runs after InfoCollect, so the collection work is still done.
            return HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath) ? settings : null;
        }

        public override bool GetIsFileCriticalError(string fileName)
        {
            // Only the portfolio database file is critical, and the comparison is exact and
            // case-sensitive, so the same path in different letter case is not treated as
            // critical.
            return fileName == ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath ? true : false;
        }

        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
        {
            string error;
            // CanBeRestored in this class always returns true, so the body always runs here; a
            // null result would also be taken as permission.
            bool? res = CanBeRestored(psiFrom, psiTo, out error);
            if (!res.HasValue || res.Value)
            {
                // The replay loop below reads ParentInfo to find each key's registry path and to
                // accept each file, so this must run before it.
                ArhiveSettings.SetChildsParent();
                // userSettings must hold at most one DatabasePath entry: SingleOrDefault throws on
                // two, and this line is outside the try below.
                var storedPath = userSettings.SingleOrDefault(us => us.TypeData == TypeData.DatabasePath);
                // Current database directory with a trailing backslash, e.g. C:\Data\PORTFOLIO.GDB
                // gives C:\Data\; the stored text must match this exactly, backslash and letter
                // case included, to count as unchanged.
                string newDBPath = string.Format(@"{0}\", Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath));
                bool canRestore = true;
                try
                {
                    // With no DatabasePath entry, or an unchanged one, the archive is restored
                    // into the current directory and no registry locations are rewritten.
                    if (storedPath != null && storedPath.Value.ToString() != newDBPath)
                    {
                        if (progressProcess != null)
                        {
                            using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
                            {
                                WindowsPrincipal pr = new WindowsPrincipal(wi);
                                // For a user in neither role, the restore of this settings type is
                                // handed to an elevated run of the product application, and this
                                // call does nothing further itself.
                                if (!pr.IsInRole(WindowsBuiltInRole.Administrator) && !pr.IsInRole(WindowsBuiltInRole.PowerUser))
                                {
                                    // The child writes its log to a random temp file, which is
                                    // merged into this process's log after the child exits and
                                    // then deleted.
                                    string tempOutput = Path.Combine(Path.GetTempPath(), string.Format(@"{0}", Path.GetRandomFileName()));

                                    string errorMsg = string.Empty;
                                    // The child receives the archive name, this settings type as a
                                    // number and the log path; quoting the paths keeps spaces in
                                    // them intact.
                                    string args = string.Format(@"/isadmin:1 /path:""{0}"" /restutil:{1} /logpath:""{2}""", arhiveName, (uint)TypeSettings, tempOutput);
                                    if (storedPath.Weight == 0)
                                    {
                                        args += string.Format(@" /typedata:""{0}""", (uint)TypeData.CheckUser);
                                    }
                                    var proc = HelperProcess.CreateElevatedProcessRunAs(ProductPathInfo.ProductPathInfo.ProductApplicationName, args, out errorMsg);

                                    if (proc != null)
                                    {
                                        try
                                        {
                                            // Waits without a timeout so the child's log file is
                                            // complete before it is read.
                                            proc.WaitForExit();
                                            if (File.Exists(tempOutput))
                                            {
                                                Log.Instance.LoadReadFormat(tempOutput);
                                                File.Delete(tempOutput);
                                            }
                                            else
                                            {
                                                Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, "Can not be found log file from elevated process."), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                            }
                                            // Returning here skips the registry and file steps and
                                            // the result entry at the end; the outcome reaches
                                            // this process only through the merged log.
                                            return;
                                        }
                                        catch (Exception exc)
                                        {
                                            Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, exc.Message), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                            return;
                                        }
                                    }
                                    else
                                        Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, errorMsg), TypeLogMessage.Error, TypeOrderLogMessage.Last);

                                    return;
                                }
                            }
                        }


                        // Each location value becomes the stored directory plus the current
                        // default file name, e.g. stored D:\Db\ and current C:\Data\PORTFOLIO.GDB
                        // give D:\Db\PORTFOLIO.GDB.
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "Path", RegistryValueKind.String, Path.Combine(storedPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath)));
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "DictionaryPath", RegistryValueKind.String, Path.Combine(storedPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath)));

                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "Path", RegistryValueKind.String, Path.Combine(storedPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)));
                        SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "CachePath", RegistryValueKind.String, Path.Combine(storedPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.CacheGDBFilePath)));

                        newDBPath = storedPath.Value.ToString();
                    }

                }
                catch(Exception exc)
                {
                    // Any exception from the relocation steps sets canRestore false, which skips
                    // the whole replay and is reported in the result entry.
                    Trace.TraceError("(InstrumentDataBase) {0}", exc.Message);
                    (canRestore) = false;
                }

                if(canRestore)
                {
                    List<SettingsInfoCollect> childs = ArhiveSettings.GetAllList();
                    foreach (var v in childs)
                    {
                        if(progressProcess!=null)
                        {
                            // Cancelling stops the replay part-way but leaves canRestore
                            // unchanged, so a cancelled run can still report true.
                            if(!(progressProcess.IsDoProgress()))
                                break;
                        }
                        if (v.TypeData == TypeData.RegistryPath)
                        {
                            // Archived registry paths are relative to the product's HKCU key and
                            // are re-rooted under it.
                            SettingsManager.RestoreRegistryPath(string.Format(@"{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry, v.Value.ToString()));
                        }
                        else if (v.TypeData == TypeData.RegistryKey)
                        {
                            // A key is written only under a RegistryPath parent; any other parent,
                            // or none, is logged and the key is skipped.
                            if (v.ParentInfo != null && v.ParentInfo.TypeData == TypeData.RegistryPath)
                            {
                                SettingsManager.RestoreRegistryKey(string.Format(@"{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry, v.ParentInfo.Value.ToString()), v.Name, v.RegistryKeySubType, v.Value);
                            }
                            else
                            {
                                Log.Instance.Write(string.Format("({0}) RegistryPath can not be found, RegistryKey ({1} - {2})", TypeSettings, v.Name, v.Value), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                            }
                        }
                        else if (v.TypeData == TypeData.File)
                        {
                            if (v.ParentInfo != null)
                            {
                                string copyTo = string.Empty;
                                // Only a file whose archived name contains the portfolio file name
                                // is restored, always under that name in newDBPath; other File
                                // entries with a parent are passed over without a log line.
                                if (v.Value.ToString().Contains(Path.GetFileName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath)))
                                {
                                    copyTo = Path.Combine(newDBPath, Path.GetFileName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath));
                                    if (SettingsManager.RestoreFile(v.Value.ToString(), arhiveName, copyTo, userSettings, TypeSettings))
                                    {
                                        // After the portfolio file is restored, fresh cache and
                                        // storage files are written from byte contents carried in
                                        // userSettings, when such entries exist.
                                        var emptyCache = userSettings.SingleOrDefault(s => s.TypeData == TypeData.EmptyCache);
                                        if (emptyCache != null)
                                        {
                                            copyTo = Path.Combine(newDBPath, "TSCACHE.GDB");
                                            try
                                            {
                                                // If Value is not a byte array the cast gives null
                                                // and WriteAllBytes throws into the catch below;
                                                // write failures are only logged and leave
                                                // canRestore unchanged.
                                                File.WriteAllBytes(copyTo, emptyCache.Value as byte[]);
                                                FileHelper.GrantAccess(copyTo);
                                            }
                                            catch (Exception exc)
                                            {
                                                Log.Instance.Write(string.Format("({0}) Error creating file '{1}'", TypeSettings, copyTo), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                                Trace.TraceError("({0}) {1}", TypeSettings, exc.Message);
                                            }
                                        }
                                        var emptyStorage = userSettings.SingleOrDefault(s => s.TypeData == TypeData.EmptyStorage);
                                        if (emptyStorage != null)
                                        {
                                            copyTo = Path.Combine(newDBPath, "TSSTORAGE.GDB");
                                            try
                                            {
                                                File.WriteAllBytes(copyTo, emptyStorage.Value as byte[]);
                                                FileHelper.GrantAccess(copyTo);
                                            }
                                            catch (Exception exc)
                                            {
                                                Log.Instance.Write(string.Format("({0}) Error creating file '{1}'", TypeSettings, copyTo), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                                Trace.TraceError("({0}) {1}", TypeSettings, exc.Message);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A failed portfolio copy marks the restore as failed, but
                                        // the loop carries on with the remaining entries.
                                        canRestore = false;
                                    }
                                }
                            }
                            else
                            {
                                Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings, v.Value.ToString()), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                            }
                        }
                    }
                }

                // The result entry pairs this settings type with canRestore; it is added only on
                // paths that reach here, never after an elevated hand-off.
                userSettings.Add(new SettingsInfoCollect() { TypeSettings = TypeSettings, Value = canRestore });
            }
        }

        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            error = string.Empty;
            return true;
        }
    }
}
