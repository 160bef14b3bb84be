/*
 * Backs up and restores the ASCII export scheduler task file as one settings kind. Collect wraps
 * that single file into a SettingsInfoCollect through SettingsManager.InfoCollect. Restore has two
 * paths. When a progress reporter is given and the user is an administrator or power user, it
 * relaunches the product unelevated to restore only this kind and merges the child's log.
 * Otherwise it extracts each archived file to a temp file, loads its tasks with TasksManager and
 * saves each one back. CanBeRestored always allows the restore, so the file path runs whenever the
 * relaunch branch is not taken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using ASCIIExportSchedulerDialogs;
using ProductPathInfo;
using BrineLia;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Saved ASCIIExportScheduler tasks
    /// </summary>
    public class Settings_ASCIIExpScheduler : SettingsBase
    {

        #region [Ctor]

        /// <summary>
        /// .Ctor
        /// </summary>
        public Settings_ASCIIExpScheduler(string name, bool isCalcWeight = true)
            : base(OBRITIA.TypeSettings.ASCIIExpScheduler, name, isCalcWeight)
        {
        }

        /// <summary>
        /// .Ctor
        /// </summary>
        public Settings_ASCIIExpScheduler(string name, SettingsInfoCollect arhiveSettings)
            : base(OBRITIA.TypeSettings.ASCIIExpScheduler, name, arhiveSettings)
        {
        }

        #endregion [Ctor]

        #region [Public] Methods

        /// <summary>
        /// Collect information of ASCIIExportScheduler
        /// </summary>
        /// <param name="userSettings"></param>
        /// <param name="progressProcess"></param>
        /// <returns></returns>
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            // Only this one file is gathered. A missing file yields a warning and a null result
            // rather than an empty collection.
            string xmlFile = ProductPathInfo.ProductPathInfo.ASCIIExportSсhedulerPath;
            if (File.Exists(xmlFile))
            {
                // file
                var hs = new List<HelperFiles>
		         {
		         	new HelperFiles(TypeFiles.File, xmlFile),
		         };
                SettingsInfoCollect sinfo = SettingsManager.InfoCollect(null, hs, TypeSettings, null, null, progressProcess);

                // A collection with no File entry counts as nothing to back up, so null is
                // returned instead.
                if (sinfo.GetAllList().Any(s => s.TypeData == TypeData.File))
                    return sinfo;
            }
            else
            {
                Log.Instance.Write(string.Format("({0}) File '{1}' not found", TypeSettings, xmlFile),
                                   TypeLogMessage.Warning,
                                   TypeOrderLogMessage.Last);
            }
            return null;
        }

        /// <summary>
        /// Restore
        /// </summary>
        /// <param name="psiFrom"></param>
        /// <param name="psiTo"></param>
        /// <param name="userSettings"></param>
        /// <param name="arhiveName"></param>
        /// <param name="progressProcess"></param>
        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName,
            IProgressProcess progressProcess)
        {
            #region If the Restore process is running under admin privileges...
            // RestoreAll passes null here, so a restore started through it never takes the
            // relaunch branch and goes straight to the direct file restore below.
            if (progressProcess != null)
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principle = new WindowsPrincipal(identity); //Get the user identity

                    #region If administrator rights are running (re)launch the Restore unelevated and get the ASCIIExportScheduler only
                    // Power users are treated the same as administrators: both get the unelevated
                    // relaunch, and this method then returns without restoring anything itself.
                    if (principle.IsInRole(WindowsBuiltInRole.Administrator) || principle.IsInRole(WindowsBuiltInRole.PowerUser))
                    {
                        #region (Re)launch the Restore and ge the ASCIIExportScheduler

                        //Get a random file name to create (in the temp location) and pass as the log path to the Restore
                        var logPath = Path.Combine(Path.GetTempPath(), string.Format("{0}", Path.GetRandomFileName()));

                        // logPath is only a random name in the temp folder; nothing is created
                        // here. The child gets it through /logpath, runs non-admin (/isadmin:0) on
                        // the same archive, and /restutil carries the numeric value of this one
                        // TypeSettings, so only this kind is restored there.
                        string error;
                        //(Re)launch the Restore and ge the ASCIIExportScheduler only
                        var p = HelperProcess.CreateUnElevatedProcess(ProductPathInfo.ProductPathInfo.ProductApplicationName,
                            string.Format("/isadmin:0 /path:\"{0}\" /restutil:{1} /logpath:\"{2}\"",
                            arhiveName, (uint)TypeSettings.ASCIIExpScheduler, logPath), out error);

                        // A null process means the launch failed; error then holds the reason,
                        // which is logged instead.
                        if (p != null)
                        {
                            // WaitForExit blocks until the child ends. If the child left a log at
                            // logPath, its entries are loaded into this process's log and the file
                            // is deleted; otherwise an error entry records the missing log.
                            try
                            {
                                // *** Wait for the ASCIIExportScheduler part of the process to finish ***
                                p.WaitForExit();

                                //COnsume the contents of the log if it was written...
                                if (File.Exists(logPath))
                                {
                                    Log.Instance.LoadReadFormat(logPath);
                                    File.Delete(logPath);
                                }
                                else
                                {
                                    Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, "Can not be found log file from unelevated process."),
                                        TypeLogMessage.Error,
                                        TypeOrderLogMessage.Last);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, ex.Message),
                                    TypeLogMessage.Error,
                                    TypeOrderLogMessage.Last);
                            }
                        }
                        else
                        {
                            Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, error),
                                TypeLogMessage.Error,
                                TypeOrderLogMessage.Last);
                        }
                        #endregion
                        // Returning here skips the direct restore completely, so in this branch
                        // the files are restored only by the child process.
                        return;
                    }
                    #endregion
                }
            }
            #endregion
            string e;
            // A null answer is treated like true. Here CanBeRestored always returns true, so the
            // file loop always runs.
            bool? can = CanBeRestored(psiFrom, psiTo, out e);
            if (!can.HasValue || can.Value)
            {
                // SetChildsParent must run before the loop because each entry needs ParentInfo
                // set. Entries without it are logged and skipped.
                ArhiveSettings.SetChildsParent();
                var files = from l in ArhiveSettings.GetAllList()
                            where l.TypeData == TypeData.File
                            select l;
                // restore file by file
                foreach (SettingsInfoCollect sic in files)
                {
                    // The progress reporter can cancel between files; with no reporter the loop
                    // never stops early.
                    if (progressProcess != null && !progressProcess.IsDoProgress()) break;

                    // root path info
                    if (sic.ParentInfo != null)
                    {
                        //Restore the file to a temporary location...
                        string temp = Path.Combine(Path.GetTempPath(), string.Format("{0}.bin", Path.GetRandomFileName()));

                        // Log writing is switched off while RestoreFile runs and switched back on
                        // in both outcomes, before this method writes its own entry for the file.
                        Log.Instance.IsWrite = false;
                        // The file is extracted to a random .bin name in the temp folder, not to
                        // its original place; the tasks reach the scheduler only through
                        // TasksManager below.
                        if (SettingsManager.RestoreFile(sic.Value.ToString(), arhiveName, temp, null, TypeSettings, true, true))
                        {
                            Log.Instance.IsWrite = true;

                            try
                            {
                                //Open the file and import the task
                                TasksManager t = new TasksManager();
                                // e still holds the empty text from CanBeRestored and receives
                                // LoadCheck's error text, which is logged if loading fails.
                                if (t.LoadCheck(temp, ref e, false, true))
                                {
                                    if (t.CurrentTasks != null)
                                    {
                                        // The task names are copied into an array first, so
                                        // CurrentTasks is not being enumerated while EditTask
                                        // saves each task by its name.
                                        string[] taskNames = t.CurrentTasks.Select(ct => ct.Key).ToArray();
                                        foreach (string taskName in taskNames)
                                        {
                                            var task = t.CurrentTasks[taskName];
                                            t.EditTask(task.TaskName,task); //Save
                                        }
                                    }

                                    // The success message names this machine's scheduler path, not
                                    // the temp file that was loaded.
                                    Log.Instance.Write(string.Format("({0}) File '{1}' restored successfully",
                                        TypeSettings, Path.Combine(ProductPathInfo.ProductPathInfo.ASCIIExportSсhedulerPath)),
                                        TypeLogMessage.Info,
                                        TypeOrderLogMessage.Last);
                                }
                                else
                                {
                                    Log.Instance.Write(string.Format("({0}) {2} '{1}'",
                                        TypeSettings.ASCIIExpScheduler, sic.Value, e),
                                        TypeLogMessage.Error,
                                        TypeOrderLogMessage.Last);
                                }
                            }
                            catch (Exception rex)
                            {
                                Log.Instance.Write(string.Format("({0}) '{1}'",
                                    TypeSettings.ASCIIExpScheduler, rex.Message),
                                    TypeLogMessage.Error,
                                    TypeOrderLogMessage.Last);
                            }
                            finally
                            {
                                // The temp copy is deleted whatever the import outcome. It exists
                                // only when RestoreFile succeeded, so the failure branch below has
                                // nothing to delete.
                                File.Delete(temp);
                            }
                        }
                        else
                        {
                            Log.Instance.IsWrite = true;
                            Log.Instance.Write(string.Format("({0}) File can not be found '{1}'",
                                                   TypeSettings.ASCIIExpScheduler, sic.Value.ToString()),
                                               TypeLogMessage.Error,
                                               TypeOrderLogMessage.Last);
                        }
                    }
                    else
                    {
                        Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings,
                                                         sic.Value.ToString()),
                                           TypeLogMessage.Error,
                                           TypeOrderLogMessage.Last);
                    }
                }
            }
        }

        /// <summary>
        /// Can be restored to other hardware
        /// </summary>
        /// <param name="psiFrom"></param>
        /// <param name="psiTo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            // Always true, so an archive from any platform or product is accepted for this kind.
            error = string.Empty;
            return true;
        }

        #endregion [Public] Methods
    }
}
