/*
 * View model for the preferences dialog's directory paths. It keeps five location objects in a
 * fixed-order list. Each path property reads and writes the DirPath of one list entry and raises a
 * change notification on set. ResetDefault restores every location's default and notifies all five
 * properties. OnCancel calls RestoreValue on each location.
 */
using System;
using System.Collections.Generic;

using BrineLia;

namespace BeldeRia.Preferences_Directories
{
    /// <summary>
    /// View Model For Preferences Directories
    /// </summary>
    public class PreferencesDirectoriesVM : BaseViewModel
    {
        /// <summary>
        /// Index order is fixed by the constructor: 0 database, 1 cache, 2 studies, 3 logs, 4 OPT.
        /// The properties read these hard-coded indexes, so reordering or inserting entries remaps
        /// them.
        /// </summary>
        private List<MCDirsBase> MCLocations = new List<MCDirsBase>();

        public PreferencesDirectoriesVM()
            : base(null)
        {
            // The Add order must match the indexes used by the Path properties.
            MCLocations.Add(new DBLocation());
            MCLocations.Add(new TSCacheLocation());
            MCLocations.Add(new StudiesLocation());
            MCLocations.Add(new LogsLocation());
            MCLocations.Add(new OPTLocation());
        }

        /// <summary>
        /// Gets the DataBase directory
        /// </summary>
        public string PathDB
        {
            get
            {
                return MCLocations[0].DirPath;
            }
            set
            {
                // Writes through to the location object before notifying, so a rebinding reads the
                // new value.
                MCLocations[0].DirPath = value;
                OnPropertyChanged(() => PathDB);
            }
        }

        /// <summary>
        /// Gets the Cache directory
        /// </summary>
        public string PathCache
        {
            get
            {
                return MCLocations[1].DirPath;
            }
            set
            {
                MCLocations[1].DirPath = value;
                OnPropertyChanged(() => PathCache);
            }
        }

        /// <summary>
        /// Gets the Studies directory
        /// </summary>
        public string PathStudies
        {
            get
            {
                return MCLocations[2].DirPath;
            }
            set
            {
                MCLocations[2].DirPath = value;
                OnPropertyChanged(() => PathStudies);
            }
        }

        /// <summary>
        /// Gets the Logs directory
        /// </summary>
        public string PathLogs
        {
            get
            {
                return MCLocations[3].DirPath;
            }
            set
            {
                MCLocations[3].DirPath = value;
                OnPropertyChanged(() => PathLogs);
            }
        }

        public string PathOPT
        {
            get
            {
                return MCLocations[4].DirPath;
            }
            set
            {
                MCLocations[4].DirPath = value;
                OnPropertyChanged(() => PathOPT);
            }
        }

        #region Functions

        /// <summary>
        /// Restore the default directories
        /// </summary>
        public void ResetDefault()
        {
            foreach (var item in MCLocations)
            {
                // The notifications sit inside the loop, so each of the five properties is
                // notified once per location, five times in all.
                item.RestoreDefault();
                OnPropertyChanged(() => PathDB);
                OnPropertyChanged(() => PathCache);
                OnPropertyChanged(() => PathStudies);
                OnPropertyChanged(() => PathLogs);
                OnPropertyChanged(() => PathOPT);
            }
        }

        /// <summary>
        /// Restore the previous directories, call with Dialog is cancelled.
        /// </summary>
        public void OnCancel()
        {
            foreach (var item in MCLocations)
            {
                // Unlike ResetDefault, this raises no property-change notifications.
                item.RestoreValue();
            }
        }
        #endregion Functions

        #region IDisposable Members

        /// <summary>
        /// Dispose for Garbage Collector not make high usage of memory
        /// </summary>
        public override void Dispose()
        {
        }

        #endregion IDisposable Members
    }
}
