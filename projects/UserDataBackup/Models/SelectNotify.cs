using System;
using BrineLia;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;

namespace UserDataBackup.Models.Scheduler
{
    // Selection items of the backup schedule editor with change notification, wrapping TaskSchedulerLib's models.
    // DaySelectNotify repeats 031's (ASCIIExportSchedulerDialogs.Models, which UserDataBackup can not reference: that
    // assembly keeps its own copy of the WPFControls message-box enums).

    public class DaySelectNotify : Notify, IDaySelect
    {
        private readonly DaySelect _select = new DaySelect();

        public DaySelectNotify(TypeDays typeDays, bool isSelect)
        {
            TypeDays = typeDays;
            IsSelect = isSelect;
        }

        public static TypeDays GetTypeDaysByDayOfWeek(DayOfWeek dayOfWeek)
        {
            return DaySelect.GetTypeDaysByDayOfWeek(dayOfWeek);
        }

        public TypeDays TypeDays
        {
            get { return _select.TypeDays; }
            set { _select.TypeDays = value; OnPropertyChanged(() => TypeDays); OnPropertyChanged(() => Name); }
        }

        public string Name { get { return _select.Name; } }

        public bool IsSelect
        {
            get { return _select.IsSelect; }
            set { _select.IsSelect = value; OnPropertyChanged(() => IsSelect); }
        }

        public bool Compare(IDaySelect daySelect)
        {
            return _select.Compare(daySelect);
        }
    }

    public class DaysOnWeekSelectNotify : Notify, IDaysOnWeekSelect
    {
        private readonly DaysOnWeekSelect _select = new DaysOnWeekSelect();

        public DaysOnWeekSelectNotify(TypeDaysOnWeek typeDaysOnWeek, bool isSelect)
        {
            TypeDaysOnWeek = typeDaysOnWeek;
            IsSelect = isSelect;
        }

        /// <summary>Week of the month of the date: 1..4, 0 (Last) for the fifth.</summary>
        public static int GetDaysOnWeekIndexByDate(DateTime date)
        {
            int index = (date.Day - 1) / 7 + 1;
            return index > 4 ? 0 : index;
        }

        public static TypeDaysOnWeek GetTypeDaysOnWeekByIndex(int index)
        {
            return index >= 1 && index <= 4 ? (TypeDaysOnWeek)(1 << (index - 1)) : TypeDaysOnWeek.Last;
        }

        public TypeDaysOnWeek TypeDaysOnWeek
        {
            get { return _select.TypeDaysOnWeek; }
            set { _select.TypeDaysOnWeek = value; OnPropertyChanged(() => TypeDaysOnWeek); OnPropertyChanged(() => Name); }
        }

        public string Name { get { return _select.Name; } }

        public bool IsSelect
        {
            get { return _select.IsSelect; }
            set { _select.IsSelect = value; OnPropertyChanged(() => IsSelect); }
        }

        public bool Compare(IDaysOnWeekSelect daysOnWeekSelect)
        {
            return _select.Compare(daysOnWeekSelect);
        }
    }

    public class MonthSelectNotify : Notify, IMonthSelect
    {
        private readonly MonthSelect _select = new MonthSelect();

        public MonthSelectNotify(TypeMonth typeMonth, bool isSelect)
        {
            TypeMonth = typeMonth;
            IsSelect = isSelect;
        }

        public static TypeMonth GetTypeMonthByMonth(int month)
        {
            return MonthSelect.GetTypeMonthByMonth(month);
        }

        public TypeMonth TypeMonth
        {
            get { return _select.TypeMonth; }
            set { _select.TypeMonth = value; OnPropertyChanged(() => TypeMonth); OnPropertyChanged(() => Name); }
        }

        public string Name { get { return _select.Name; } }

        public bool IsSelect
        {
            get { return _select.IsSelect; }
            set { _select.IsSelect = value; OnPropertyChanged(() => IsSelect); }
        }

        public bool Compare(IMonthSelect monthSelect)
        {
            return _select.Compare(monthSelect);
        }
    }

    public class DayNumSelectNotify : Notify, IDayNumSelect
    {
        private readonly DayNumSelect _select = new DayNumSelect();

        public DayNumSelectNotify(TypeDaysNum typeDaysNum, bool isSelect)
        {
            TypeDaysNum = typeDaysNum;
            IsSelect = isSelect;
        }

        /// <summary>The day of the month 1..31.</summary>
        public static TypeDaysNum GetTypeDaysNumByDay(int day)
        {
            return day >= 1 && day <= 31 ? (TypeDaysNum)(1 << (day - 1)) : TypeDaysNum.Last;
        }

        public TypeDaysNum TypeDaysNum
        {
            get { return _select.TypeDaysNum; }
            set { _select.TypeDaysNum = value; OnPropertyChanged(() => TypeDaysNum); OnPropertyChanged(() => Name); }
        }

        public string Name { get { return _select.Name; } }

        public bool IsSelect
        {
            get { return _select.IsSelect; }
            set { _select.IsSelect = value; OnPropertyChanged(() => IsSelect); }
        }

        public bool Compare(IDayNumSelect dayNumSelect)
        {
            return _select.Compare(dayNumSelect);
        }
    }
}
