/*
 * Maps each month enum value to a selectable item with a localized display name, and converts
 * between a list of such items and a short bit mask of selected months. GetMonthsSelect expands a
 * mask into one item per TypeMonth value and marks an item selected when its value shares a bit
 * with the mask. GetMonthsOfYear folds the selected items back into a mask with bitwise OR, so the
 * two methods form a round trip. GetTypeMonthByMonth turns a calendar month number into the enum
 * value, and Compare checks two items for the same month and selection state.
 */
using System;
using System.Collections.Generic;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Properties;

namespace TaskSchedulerLib.Model
{
    /// <summary>
    ///  月选择 第一月 第二月 第三月 
    /// </summary>
    public class MonthSelect : IMonthSelect
    {
        #region 属性

        /// <summary>
        ///  月类型
        /// </summary>
        public TypeMonth TypeMonth { get; set; }

        /// <summary>
        /// 是否选择
        /// </summary>
        public bool IsSelect { get; set; }


        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                // The name is not stored; it is read from the resources by TypeMonth each time, so
                // changing TypeMonth changes it. A value outside the twelve cases falls through to
                // the January string below.
                switch (TypeMonth)
                {
                    case TypeMonth.January:
                        return Resources.January;
                    case TypeMonth.February:
                        return Resources.February;
                    case TypeMonth.March:
                        return Resources.March;
                    case TypeMonth.April:
                        return Resources.April;
                    case TypeMonth.May:
                        return Resources.May;
                    case TypeMonth.June:
                        return Resources.June;
                    case TypeMonth.July:
                        return Resources.July;
                    case TypeMonth.August:
                        return Resources.August;
                    case TypeMonth.September:
                        return Resources.September;
                    case TypeMonth.October:
                        return Resources.October;
                    case TypeMonth.November:
                        return Resources.November;
                    case TypeMonth.December:
                        return Resources.December;

                }

                return Resources.January;
            }
        }

        #endregion

        #region 静态方法

        /// <summary>
        /// 获取月选择的模型集合
        /// </summary>
        /// <param name="MonthsOfYear">年月位</param>
        /// <returns></returns>
        public static List<IMonthSelect> GetMonthsSelect(short MonthsOfYear = 0)
        {
            // With the default mask of 0 every item comes back unselected. One item is produced
            // for each value that Enum.GetValues returns for TypeMonth.
            var monthsSelect = new List<IMonthSelect>();
            foreach (TypeMonth t in Enum.GetValues(typeof(TypeMonth)))
            {
                // A month counts as selected when its value and the mask have any bit in common.
                // For example, a mask equal to one month's value selects just that month.
                monthsSelect.Add(new MonthSelect()
                                     { TypeMonth = t, IsSelect = (MonthsOfYear & (short)t) > 0 });
            }
            return monthsSelect;
        }
        /// <summary>
        /// 获取年月位
        /// </summary>
        /// <param name="monthsSelect"></param>
        /// <returns></returns>
        public static short GetMonthsOfYear(IEnumerable<IMonthSelect> monthsSelect)
        {
            // Starting at 0 means an empty sequence, or one with nothing selected, yields 0.
            // Unselected items add nothing, and a month listed twice sets the same bit again,
            // which leaves the mask unchanged.
            short MonthsOfYear = 0;
            foreach (var t in monthsSelect)
            {
                if (t.IsSelect)
                {
                    MonthsOfYear |= (short)t.TypeMonth;
                }
            }
            return MonthsOfYear;
        }


        /// <summary>
        ///  获取月类型
        /// </summary>
        /// <param name="month"> 第几月 1--12 </param>
        /// <returns></returns>
        public static TypeMonth GetTypeMonthByMonth(int month)
        {
            // Expects 1 for January through 12 for December, the same numbering as DateTime.Month.
            // Any other number, such as 0 or 13, gets January from the fallback below.
            switch (month)
            {
                case 1: return TypeMonth.January;
                case 2: return TypeMonth.February;
                case 3: return TypeMonth.March;
                case 4: return TypeMonth.April;
                case 5: return TypeMonth.May;
                case 6: return TypeMonth.June;
                case 7: return TypeMonth.July;
                case 8: return TypeMonth.August;
                case 9: return TypeMonth.September;
                case 10: return TypeMonth.October;
                case 11: return TypeMonth.November;
                case 12: return TypeMonth.December;

            }
            return TypeMonth.January;
        }
        #endregion

        #region 比较

        public bool Compare(IMonthSelect monthSelect)
        {
            // Two items match only when the other item is not null and both the month and the
            // selection flag agree. Name is not compared.
            var flag = true;
            if (monthSelect == null)
            {
                flag = false;
            }
            else if (TypeMonth != monthSelect.TypeMonth)
            {
                flag = false;
            }
            else if (IsSelect != monthSelect.IsSelect)
            {
                flag = false;
            }
            return flag;
        }

        #endregion
    }
}
