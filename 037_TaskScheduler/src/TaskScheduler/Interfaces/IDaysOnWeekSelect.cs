/*
 * Selectable week-of-month entry: a TypeDaysOnWeek flag, its display name and whether it is
 * checked.
 */
using TaskSchedulerLib.EnumTypes;

namespace TaskSchedulerLib.Interfaces
{
    public interface IDaysOnWeekSelect
    {
        TypeDaysOnWeek TypeDaysOnWeek { get; set; }
        string Name { get; }
        bool IsSelect { get; set; }

        bool Compare(IDaysOnWeekSelect daysOnWeekSelect);
    }
}
