/*
 * Selectable month entry that pairs a TypeMonth flag with a name and a checked state.
 */
using TaskSchedulerLib.EnumTypes;

namespace TaskSchedulerLib.Interfaces
{
    public interface IMonthSelect
    {
        TypeMonth TypeMonth { get; set; }
        string Name { get; }
        bool IsSelect { get; set; }
        bool Compare(IMonthSelect daySelect);
    }
}
