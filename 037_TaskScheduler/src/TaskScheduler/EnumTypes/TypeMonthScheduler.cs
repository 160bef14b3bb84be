namespace TaskSchedulerLib.EnumTypes
{
    public enum TypeMonthScheduler
    {
        Days= 0x00, // Определенные дни месяца
        On= 0x01, // Дни пример 2 вторника
    }
}
