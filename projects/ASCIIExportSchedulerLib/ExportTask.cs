using System;
using System.Collections.Generic;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;

namespace ASCIIExportSchedulerLib
{
    /// <summary>
    /// One ASCII export task of tasks.bin: what to export, where to, and the schedule it is registered with in the Task Scheduler
    /// (selections kept as the Task Scheduler bit masks).
    /// </summary>
    [Serializable]
    public class ExportTask
    {
        public ExportTask()
        {
            Symbols = new List<string>();
            TypeScheduler = TypeScheduler.Weekly;
            StartTime = DateTime.Today;
            CountRecur = 1;
            IsEnabled = true;
        }

        public string TaskName { get; set; }
        public List<string> Symbols { get; set; }
        public string ExportFolder { get; set; }

        public TypeScheduler TypeScheduler { get; set; }
        public TypeMonthScheduler TypeMonthScheduler { get; set; }
        public DateTime StartTime { get; set; }
        public short CountRecur { get; set; }
        public short DaysOfWeek { get; set; }
        public short MonthsOfYear { get; set; }
        public int DaysOfMonth { get; set; }
        public short WeeksOfMonth { get; set; }
        public bool IsEnabled { get; set; }
        public string ExecutionPath { get; set; }
        public string ExecutionArguments { get; set; }

        /// <summary>The schedule as TaskSchedulerLib registers it.</summary>
        public ITaskScheduler ToTaskScheduler()
        {
            return new Task
            {
                Name = TaskName,
                TypeScheduler = TypeScheduler,
                TypeMonthScheduler = TypeMonthScheduler,
                StartTime = StartTime,
                CountRecur = CountRecur,
                DaysSelect = DaySelect.GetDaysSelect(DaysOfWeek),
                MonthSelect = MonthSelect.GetMonthsSelect(MonthsOfYear),
                DaysNumSelect = DayNumSelect.GetDaysNumSelect(DaysOfMonth),
                DaysOnWeekSelect = DaysOnWeekSelect.GetDaysOnWeekSelect(WeeksOfMonth),
                IsEnabled = IsEnabled,
                ExecutionPath = ExecutionPath,
                ExecutionArguments = ExecutionArguments
            };
        }
    }
}
