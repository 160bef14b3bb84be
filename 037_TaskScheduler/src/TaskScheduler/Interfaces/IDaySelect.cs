/*
 * Selectable weekday entry: a TypeDays flag, its display name and its checked state.
 */
using TaskSchedulerLib.EnumTypes;

namespace TaskSchedulerLib.Interfaces
{
    public interface IDaySelect
    {
        TypeDays TypeDays { get; set; }
        string Name { get; }
        bool IsSelect { get; set; }

        bool Compare(IDaySelect daySelect);
    }
}
