/*
 * Wraps one TypeDaysOnWeek value as a selectable entry and converts between such entries and a
 * short mask, using the same pack and unpack scheme as the weekday entries. Last is zero, so it
 * adds nothing to the mask, and GetDaysOnWeekSelect always rebuilds it unselected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class DaysOnWeekSelect: IDaysOnWeekSelect
    {
        public TypeDaysOnWeek TypeDaysOnWeek { get; set; }

        public string Name
        {
            get
            {
                string  res= TypeDaysOnWeek.ToString();
                return res; 
            }
        }

        public bool IsSelect { get; set; }

        public bool Compare(IDaysOnWeekSelect daysOnWeekSelect)
        {
            // Matches on the enum value alone; the selection state is not compared.
            return (TypeDaysOnWeek == daysOnWeekSelect.TypeDaysOnWeek);
        }


        #region static
        /// <summary>
        /// Байтовая маска
        /// </summary>
        /// <param name="daysOnWeekSelect"></param>
        /// <returns></returns>
        public static short GetDaysOfWeek(IEnumerable<IDaysOnWeekSelect> daysOnWeekSelect)
        {
            short daysOfWeek = 0;
            if (daysOnWeekSelect != null)
            {
                foreach (var day in daysOnWeekSelect)
                {
                    // Example: selecting First and Third gives 0x01 + 0x04 = 5. Selecting Last
                    // adds 0 and leaves the mask unchanged.
                    if (day.IsSelect)
                        daysOfWeek += (short)day.TypeDaysOnWeek;
                }
            }
            return daysOfWeek;
        }
 
        public static Collection<IDaysOnWeekSelect> GetDaysOnWeekSelect(int daysOfWeek)
        {
            Collection<IDaysOnWeekSelect> collectionDaysOnWeek = new Collection<IDaysOnWeekSelect>();
            foreach (var dayNum in Enum.GetValues(typeof(TypeDaysOnWeek)))
            {
                // The zero check stops Last from matching every mask. The result holds five
                // entries, with Last first because Enum.GetValues orders by value.
                if ((short)dayNum != 0 && (daysOfWeek & (short)dayNum) == (short)dayNum)
                {
                    collectionDaysOnWeek.Add(new DaysOnWeekSelect() { TypeDaysOnWeek = (TypeDaysOnWeek)dayNum, IsSelect = true });
                }
                else
                {
                    collectionDaysOnWeek.Add(new DaysOnWeekSelect() { TypeDaysOnWeek = (TypeDaysOnWeek)dayNum, IsSelect = false });
                }
            }
            return collectionDaysOnWeek;
        }
        #endregion

    }
}
