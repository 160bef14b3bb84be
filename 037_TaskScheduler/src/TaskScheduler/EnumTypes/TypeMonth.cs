namespace TaskSchedulerLib.EnumTypes
{
    public enum TypeMonth: short
    {
        //! Январь.
        January = 0x0001,
        //! Февраль
        February = 0x0002,
        //! Март
        March = 0x0004,
        //! Апрель
        April = 0x0008,
        //! Май
        May = 0x0010,
        //! Июнь
        June = 0x0020,
        //! Июль
        July = 0x0040,
        //! Август
        August = 0x0080,
        //! Сентябрь
        September = 0x0100,
        //! Октябрь
        October = 0x0200,
        //! Ноябрь
        November = 0x0400,
        //! Декабрь
        December = 0x0800
    }  
}
