/*
 * Wraps one TypeMonth flag as a selectable entry and converts between such entries and a yearly
 * mask. GetMonthsOfYear sums the selected flags into an int. GetMonthsSelect expands a mask into
 * twelve entries, January through December, and marks each one by whether its bit is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class MonthSelect : IMonthSelect
    {
        public TypeMonth TypeMonth { get; set; }

        public string Name
        {
            get
            {
                return TypeMonth.ToString();
            }
        }

        public bool IsSelect { get; set; }

        public bool Compare(IMonthSelect daySelect)
        {
            // Compares the month values only; IsSelect plays no part.
            return (this.TypeMonth == daySelect.TypeMonth);
        }


        #region static
        /// <summary>
        /// Байтовая маска
        /// </summary>
        /// <param name="monthsSelect"></param>
        /// <returns></returns>
        public static int GetMonthsOfYear(IEnumerable<IMonthSelect> monthsSelect)
        {
            int monthOfYear = 0;
            if (monthsSelect != null)
            {
                foreach (var month in monthsSelect)
                {
                    // Selecting all twelve months gives 0x0FFF = 4095; null input gives 0.
                    if (month.IsSelect)
                        monthOfYear += (int)month.TypeMonth;
                }
            }
            return monthOfYear;
        }
 
        public static Collection<IMonthSelect> GetMonthsSelect(int monthOfyear)
        {
            Collection<IMonthSelect> collectionMonth = new Collection<IMonthSelect>();
            foreach (var month in Enum.GetValues(typeof(TypeMonth)))
            {
                // Each boxed month unboxes to short, its underlying type. A mask of 0x0005 checks
                // January and March.
                if ((monthOfyear & (short)month) == (short)month)
                {
                    collectionMonth.Add(new MonthSelect() {TypeMonth=(TypeMonth)month, IsSelect = true });
                }
                else
                {
                    collectionMonth.Add(new MonthSelect() {TypeMonth=(TypeMonth)month, IsSelect = false });
                }
            }
            return collectionMonth;
        }
        #endregion
    }
}
