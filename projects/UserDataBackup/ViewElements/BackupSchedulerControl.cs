using System.Windows;
using System.Windows.Data;
using TaskSchedulerLib.ViewElements;

namespace UserDataBackup.ViewElements
{
    /// <summary>
    /// The schedule editor of a backup task: TaskSchedulerLib's ShedulerControl bound to the task being edited (the window's
    /// DataContext, a TaskNotify).
    /// </summary>
    public class BackupSchedulerControl : ShedulerControl
    {
        public BackupSchedulerControl()
        {
            Bind(TaskNameProperty, "Name");
            Bind(TaskNamesExistingProperty, "TaskNamesExisting", BindingMode.OneWay);
            Bind(PathBackupProperty, "PathBackup");
            Bind(TypeSchedulerProperty, "TypeScheduler");
            Bind(TypeMonthSchedulerProperty, "TypeMonthScheduler");
            Bind(StartTimeProperty, "StartTime");
            Bind(MaxDateProperty, "MaxDate", BindingMode.OneWay);
            Bind(CountRecurProperty, "CountRecur");
            Bind(CountCopiesProperty, "CountCopies");
            Bind(IsSynchronizeTimeZoneProperty, "IsSynchronizeTimeZone");
            Bind(DaysSelectProperty, "DaysSelect");
            Bind(MonthSelectProperty, "MonthSelect");
            Bind(DaysNumSelectProperty, "DaysNumSelect");
            Bind(DaysOnWeekSelectProperty, "DaysOnWeekSelect");
        }

        private void Bind(DependencyProperty property, string path, BindingMode mode = BindingMode.TwoWay)
        {
            SetBinding(property, new Binding(path) { Mode = mode });
        }
    }
}
