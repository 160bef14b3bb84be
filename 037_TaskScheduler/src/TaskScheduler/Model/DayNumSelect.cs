/*
 * Wraps one TypeDaysNum value as a selectable entry and converts between a set of such entries and
 * an integer mask. GetDaysOfMonth folds the selected entries into the mask. GetDaysNumSelect
 * expands a mask back into one entry per enum value and marks each entry by whether its bits are
 * present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    public class DayNumSelect: IDayNumSelect
    {
        public TypeDaysNum TypeDaysNum { get; set; }

        public string Name
        {
            get
            {
                string res = TypeDaysNum.ToString();
                // The Last value gets a fixed label instead of its enum name.
                if (TypeDaysNum == TypeDaysNum.Last)
                {
                    res = "Последний день";
                }
                else
                {
                    // Every other value shows its enum name without the first character.
                    res = res.Substring(1);
                }
                return res; 
            }
        }

        public bool IsSelect { get; set; }

        public bool Compare(IDayNumSelect dayNumSelect)
        {
            // Equality depends on the value alone; IsSelect is ignored.
            return (TypeDaysNum == dayNumSelect.TypeDaysNum);
        }


        #region static
        /// <summary>
        /// Байтовая маска
        /// </summary>
        /// <param name="daysNumSelect"></param>
        /// <returns></returns>
        public static int GetDaysOfMonth(IEnumerable<IDayNumSelect> daysNumSelect)
        {
            int daysOfMonth = 0;
            if (daysNumSelect != null)
            {
                foreach (var day in daysNumSelect)
                {
                    // Addition gives the same result as bitwise OR only while each selected value
                    // is a distinct single bit listed once; null or empty input yields 0.
                    if (day.IsSelect)
                        daysOfMonth += (int)day.TypeDaysNum;
                }
            }
            return daysOfMonth;
        }
 
        public static Collection<IDayNumSelect> GetDaysNumSelect(int daysOfMonth)
        {
            Collection<IDayNumSelect> collectionDaysNum = new Collection<IDayNumSelect>();
            foreach (var dayNum in Enum.GetValues(typeof(TypeDaysNum)))
            {
                // A zero-valued member would match every mask, so it always comes out unselected.
                // Every enum value yields exactly one entry, selected or not.
                if ((int)dayNum != 0 && (daysOfMonth & (int)dayNum) == (int)dayNum)
                {
                    collectionDaysNum.Add(new DayNumSelect() { TypeDaysNum = (TypeDaysNum)dayNum, IsSelect = true });
                }
                else
                {
                    collectionDaysNum.Add(new DayNumSelect() { TypeDaysNum = (TypeDaysNum)dayNum, IsSelect = false });
                }
            }
            return collectionDaysNum;
        }
        #endregion

    }
}
