/*
 * Selectable entry that wraps a TypeDaysNum value with a display name and a checked state.
 */
using TaskSchedulerLib.EnumTypes;

namespace TaskSchedulerLib.Interfaces
{
    public interface IDayNumSelect
    {
        TypeDaysNum TypeDaysNum { get; set; }
        string Name { get; }
        bool IsSelect { get; set; }

        bool Compare(IDayNumSelect dayNumSelect);
    }
}
