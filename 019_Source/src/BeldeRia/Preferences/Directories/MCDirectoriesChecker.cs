using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Windows;
using System.Security.Cryptography;
using WPFControls;
using ProductPathInfo;
using BeldeRia.Style;

namespace BeldeRia.Preferences_Directories
{
    /// <summary>
    /// Used to check user rights to manage directories required by application
    /// </summary>
    public class MCDirectoriesChecker
    {
        /// <summary>
        /// list of application folders that should be checked
        /// </summary>
        List<MCDirsBase> MCLocations = new List<MCDirsBase>();

        public void AddLocation(MCDirsBase location)
        {
            MCLocations.Add(location);
        }

        /// <summary>
        /// Iterates over all locations and checks user right in each of them
        /// </summary>
        /// <returns>false - problem occurs, true - everything is fine</returns>
        public bool CheckRights(ref int problemIdx, ref string problemPath)
        {
            for (int i = 0; i < MCLocations.Count; i++)
            {
                MCDirsBase location = MCLocations[i];
                // Short-circuit order: write access and validity are checked only once the
                // directory exists or was created.
                if (!location.CheckExistCreateDir(string.Empty) || !location.CheckWriteAccess() || !location.IsValid())
                {
                    problemPath = location.DirPath;
                    problemIdx = i;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// grants write access to folder with idx index
        /// </summary>
        /// <returns>true - succeed, false - failed</returns>
        public bool GrantAccess(int idx)
        {
            MCDirsBase location = MCLocations[idx];
            location.GrantWriteModifyAccess();
            // Reports the re-checked state, not the outcome of the grant call itself.
            return location.CheckWriteAccess();
        }

        /// <summary>
        /// C++ only function
        /// </summary>
        public static bool SimplePLCheck()
        {
            try
            {
                MCDirectoriesChecker checkerInstance = new MCDirectoriesChecker();
                checkerInstance.AddLocation(new StudiesLocation());
                checkerInstance.AddLocation(new TempFilesLocation());
                bool result = true;  // default 

                Thread t1 = new Thread(() => {
                    try
                    {
                        // With showDirsDlg false an unresolved problem throws instead of opening a
                        // window, which is how result becomes false.
                        check_dirs_impl(checkerInstance, false);
                    }
                    catch (Exception exp)
                    {
                        Trace.TraceError(exp.Message);
                        result = false;
                    }
                });
                // WPF windows need an STA thread, so the check runs on its own STA thread; Join
                // makes result final before it is read.
                t1.SetApartmentState(ApartmentState.STA);
                t1.Start();
                t1.Join();
                
                return result;
            }
            catch (Exception exp)
            {
                Trace.TraceError(exp.Message);
                return false;
            }
        }

        /// <summary>
        /// C++ only function
        /// </summary>
        public static bool CompleteDirecoriesCheck()
        {
            try
            {
                MCDirectoriesChecker checkerInstance = new MCDirectoriesChecker();
                checkerInstance.AddLocation(new DBLocation());
                checkerInstance.AddLocation(new TSCacheLocation());
                checkerInstance.AddLocation(new StudiesLocation());
                checkerInstance.AddLocation(new LogsLocation());
                checkerInstance.AddLocation(new OPTLocation());

                check_dirs_impl(checkerInstance, true);
            }
            catch (Exception exp)
            {
                Trace.TraceError(exp.Message);
            }

            // Returns true whether or not the check succeeded; failures reach only the trace
            // output.
            return true;
        }

        private static void check_dirs_impl(MCDirectoriesChecker checkerInstance, bool showDirsDlg)
        {
            string problemPath = string.Empty;
            int problemIdx = -1;
            int prevProblemidx = -1;

            // Each pass reports the first failing location in insertion order; after a successful
            // grant the whole list is checked again from the start.
            while (!checkerInstance.CheckRights(ref problemIdx, ref problemPath))
            {
                // if problem is still the same as last time during this iteration then it is not possible to grant required access to the folder -> exit while
                if (prevProblemidx >= 0 && prevProblemidx >= problemIdx)
                {
                    // Stops when the same or an earlier location fails again after a grant, e.g.
                    // index 1 granted and then index 1 or 0 failing, so the prompt cannot repeat
                    // forever.
                    break;
                }
                prevProblemidx = problemIdx;
                // Stays None if the dialog throws, which counts as No and ends the loop.
                CustomMessageBoxResult showPreferencesDlg = CustomMessageBoxResult.None;
                try
                {
                    showPreferencesDlg = CustomMessageBox.Show(string.Format("No write permissions to directory {0}. Set permissions automatically? \"No\" button will close the application.", problemPath), ProductPathInfo.ProductPathInfo.ProductName, CustomMessageBoxButtons.YesNo, CustomMessageBoxImage.Warning, CustomMessageBoxResult.Yes);
                }
                catch (Exception exp)
                {
                    System.Windows.Forms.MessageBox.Show(exp.Message, "Exception");
                }
                if (showPreferencesDlg != CustomMessageBoxResult.Yes) // if we can't get user rights to show dirs dlg
                {
                    break;
                }

                if (!checkerInstance.GrantAccess(problemIdx)) // if we can't do it automatically
                {
                    CustomMessageBox.Show(string.Format("Unable to set write permissions to directory {0}", problemPath), ProductPathInfo.ProductPathInfo.ProductName, CustomMessageBoxButtons.OK, CustomMessageBoxImage.Warning, CustomMessageBoxResult.Yes);
                    break;
                }
                // Reset so that leaving the loop because every check passed leaves problemIdx at
                // -1 and skips the fallback below; every break leaves it at the failing index.
                problemIdx = -1;
            }

            if (problemIdx >= 0) // corresponding warning message was shown in the while loop and user didn't renew the access rights -> show dhow dirs dlg
            {
                if (showDirsDlg)
                {
                    MCDirectoriesWnd dirsWindow = new MCDirectoriesWnd() { DataContext = new PreferencesDirectoriesVM() };
                    dirsWindow.Title = dirsWindow.Title + ProductPathInfo.ProductPathInfo.ProductName + " - Directories";
                    dirsWindow.ShowDialog();
                }
                else
                {
                    throw new Exception("Can't grant access");
                }
            }
        }
    }
}
