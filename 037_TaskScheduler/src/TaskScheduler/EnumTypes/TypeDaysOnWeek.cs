/*
 * Week-of-month flags; Last is zero, so it adds no mask bits.
 */
namespace TaskSchedulerLib.EnumTypes
{
    public enum TypeDaysOnWeek: short
    {
        Last = 0x00,  
        First = 0x0001,
        Second = 0x0002,
        Third = 0x0004,
        Fourth = 0x0008,
    }  
}
