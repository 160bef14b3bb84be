/*
 * Recurrence kinds for a task: once, daily, weekly or monthly.
 */
namespace TaskSchedulerLib.EnumTypes
{
    public enum TypeScheduler
    {
        OneTime = 0x00,
        Daily = 0x01,
        Weekly = 0x02,
        Monthly = 0x03,
    }
}
