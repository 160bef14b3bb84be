/*
 * Wraps one TypeDays weekday flag as a selectable entry and converts between such entries and a
 * weekly mask. GetDaysOfWeek packs the selected entries into a short. GetDaysSelect unpacks a mask
 * into seven entries in Sunday-to-Saturday order, because Enum.GetValues sorts by value.
 * GetTypeDaysByDayOfWeek maps a DayOfWeek to its flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class DaySelect: IDaySelect
    {
        public TypeDays TypeDays { get; set; }

        public string Name
        {
            get
            {
                return TypeDays.ToString();
            }
        }

        public bool IsSelect { get; set; }

        public bool Compare(IDaySelect daySelect)
        {
            return (this.TypeDays == daySelect.TypeDays);
        }


        #region static
        /// <summary>
        /// Байтовая маска
        /// </summary>
        /// <param name="daysSelect"></param>
        /// <returns></returns>
        public static short GetDaysOfWeek(IEnumerable<IDaySelect> daysSelect)
        {
            short daysOfWeek = 0;
            if (daysSelect != null)
            {
                foreach (var day in daysSelect)
                {
                    // Example: selecting Monday and Friday gives 0x02 + 0x20 = 0x22. A day that is
                    // listed twice is added twice.
                    if (day.IsSelect)
                        daysOfWeek += (short)day.TypeDays;
                }
            }
            return daysOfWeek;
        }
 
        public static Collection<IDaySelect> GetDaysSelect(int daysOfWeek)
        {
            Collection<IDaySelect> collectionDays = new Collection<IDaySelect>();
            foreach (var day in Enum.GetValues(typeof(TypeDays)))
            {
                // A day is checked when its bit is in the mask, so 0x22 checks Monday and Friday
                // and leaves the other five unchecked.
                if ((daysOfWeek & (short)day) == (short)day)
                {
                    collectionDays.Add(new DaySelect() { TypeDays = (TypeDays)day, IsSelect = true });
                }
                else
                {
                    collectionDays.Add(new DaySelect() { TypeDays = (TypeDays)day, IsSelect = false });
                }
            }
            return collectionDays;
        }

        public static TypeDays GetTypeDaysByDayOfWeek(DayOfWeek dayOfWeek)
        {
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, which matches the bit order.
            // Wednesday (3) becomes 1 << 3 = 0x08.
            return (TypeDays)(1 << (int)dayOfWeek);
        }
        #endregion


    }
}
