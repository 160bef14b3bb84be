/*
 * Describes one scheduled task: its recurrence kind, start time, repeat count, the program path
 * and arguments to run, and an enabled flag. Weekday, month, day-number and week-of-month choices
 * are get-only sequences of selectable entries. TypeMonthScheduler picks which monthly style
 * applies.
 */
using System;
using System.Collections.Generic;
using TaskSchedulerLib.EnumTypes;

namespace TaskSchedulerLib.Interfaces
{
    public interface ITaskScheduler
    {
        TypeScheduler TypeScheduler { get; set; }
        string Name { get; set; }
        bool IsSynchronizeTimeZone { get; set; }

        DateTime StartTime { get; set; }
        short CountRecur { get; set; }
        IEnumerable<IDaySelect> DaysSelect { get; }
        IEnumerable<IMonthSelect> MonthSelect { get; }
        IEnumerable<IDayNumSelect> DaysNumSelect { get; }
        
        IEnumerable<IDaysOnWeekSelect> DaysOnWeekSelect { get; }
        TypeMonthScheduler TypeMonthScheduler { get; set; }

        string ExecutionPath { get; set; }
        string ExecutionArguments { get; set; }
        bool IsEnabled { get; set; }

        bool Compare(ITaskScheduler task);
    }
}
