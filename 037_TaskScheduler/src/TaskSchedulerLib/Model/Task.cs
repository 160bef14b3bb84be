/*
 * Holds one scheduled job: when it starts, how it recurs, and which program to run with which
 * arguments. It can also decide whether two jobs describe the same schedule. Which recurrence
 * settings matter depends on TypeScheduler and, for monthly jobs, on TypeMonthScheduler;
 * collections that belong to other kinds may be set, but they are not compared. Compare checks the
 * shared fields first and then only the collections for the chosen kind, keeping a single flag
 * that turns false at the first difference. Collections are treated as unordered, and their
 * elements are matched through each element's own Compare method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;

namespace TaskSchedulerLib.Model
{
    /// <summary>
    /// 任务
    /// </summary>
    public class Task : ITaskScheduler
    {

        #region 属性

        /// <summary>
        /// 任务计划类型 ，比如：每天、每周、每月
        /// </summary>
        public TypeScheduler TypeScheduler { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 任务开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 顺延同步
        /// </summary>
        public bool IsSynchronizeTimeZone { get; set; }

        /// <summary>
        /// 天数间隔
        /// </summary>
        public short CountRecur { get; set; }

        /// <summary>
        /// 周选择 比如：周一 周二
        /// </summary>
        public IEnumerable<IDaySelect> DaysSelect { get; set; }

        /// <summary>
        /// 月选择  比如：1月 2月 10月
        /// </summary>
        public IEnumerable<IMonthSelect> MonthSelect { get; set; }

        /// <summary>
        /// 月天选择 比如：10号 15号 30号
        /// </summary>
        public IEnumerable<IDayNumSelect> DaysNumSelect { get; set; }
        /// <summary>
        /// 月天数以天选择  比如： 第一周的星期一 第三周的星期二
        /// </summary>
        public IEnumerable<IDaysOnWeekSelect> DaysOnWeekSelect { get; set; }
        /// <summary>
        /// 每月 选择计划方式
        /// </summary>
        public TypeMonthScheduler TypeMonthScheduler { get; set; }


        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 启动程序路径
        /// </summary>
        public string ExecutionPath { get; set; }

        /// <summary>
        /// 启动程序参数
        /// </summary>
        public string ExecutionArguments { get; set; }

        #endregion

        /// <summary>
        /// A new job starts enabled. Its selection collections stay null until set, and Compare
        /// treats a null collection as different from an empty one.
        /// </summary>
        public Task()
        {
            IsEnabled = true;
        }

        #region 比较

        /// <summary>
        ///  相等比较
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool Compare(ITaskScheduler task)
        {
            // The checks run as an else-if chain, so once a field differs no later field is
            // examined. Name is never compared, so two jobs that differ only in name compare
            // equal.
            var flag = true;
            if (task.IsEnabled != IsEnabled)
            {
                flag = false;
            }
            else if (task.StartTime != StartTime)
            {
                flag = false;
            }
            else if (task.IsSynchronizeTimeZone != IsSynchronizeTimeZone)
            {
                flag = false;
            }

            else if (task.ExecutionPath != ExecutionPath)
            {
                flag = false;
            }
            else if (task.ExecutionArguments != ExecutionArguments)
            {
                flag = false;
            }


           
            else if (task.TypeScheduler != TypeScheduler)
            {
                flag = false;
            }



            else
            {
                // This point is reached only when every shared field matches. What else is
                // compared depends on the kind of schedule. Kinds other than the three cases below
                // count as equal once the shared fields match.
                switch (TypeScheduler)
                {
                    // A daily job is compared by its interval alone. Any day or month selections
                    // it carries are ignored.
                    case TypeScheduler.Daily:
                        if (task.CountRecur != CountRecur)
                        {
                            flag = false;
                        }
                        break;
                    // A weekly job must share both the interval and the set of weekday selections.
                    case TypeScheduler.Weekly:
                        if (task.CountRecur != CountRecur)
                        {
                            flag = false;
                        }
                        else if (!(DaysSelect == null && task.DaysSelect == null))
                        {
                            // When both lists are null this block is skipped and the lists count
                            // as equal. Otherwise a null on one side, or lists of different
                            // length, is a difference; an empty list therefore does not equal
                            // null.
                            if (DaysSelect == null | task.DaysSelect == null ||
                                task.DaysSelect.Count() != DaysSelect.Count())
                            {
                                flag = false;
                            }
                            else
                            {
                                // Order does not matter here. Each element of this job's list must
                                // have some element in the other list whose Compare accepts it, so
                                // lists [A, B] and [B, A] match.
                                for (var i = 0; i < DaysSelect.Count(); i++)
                                {
                                    if (!task.DaysSelect.Any(d => d.Compare(DaysSelect.ElementAt(i))))
                                    {
                                        flag = false;
                                        // The loop stops at the first element with no match,
                                        // because one miss already decides the result.
                                        break;
                                    }
                                }
                            }

                        }
                        break;
                    // A monthly job must first agree on how days within the month are chosen.
                    // CountRecur is not compared for monthly jobs.
                    case TypeScheduler.Monthly:
                        if (task.TypeMonthScheduler != TypeMonthScheduler)
                        {
                            flag = false;
                        }
                        else
                        {
                            // For any mode other than Days and On, no selection collection is
                            // compared, and flag stays true once the mode itself matches.
                            switch (TypeMonthScheduler)
                            {
                                // Days mode compares the selected months first and then the
                                // numbered days of the month.
                                case TypeMonthScheduler.Days:

                                    // Same null rule as for weekly days: both null is equal, and
                                    // one null or a different count is a difference.
                                    if (MonthSelect != null || task.MonthSelect != null)
                                    {
                                        if (MonthSelect == null || task.MonthSelect == null || task.MonthSelect.Count() != MonthSelect.Count())
                                        {
                                            flag = false;
                                        }
                                        else
                                        {

                                            // Months are matched without regard to order, each
                                            // through MonthSelect.Compare, which needs both the
                                            // month and its selected state to agree.
                                            for (var i = 0; i < MonthSelect.Count(); i++)
                                            {
                                                if (!task.MonthSelect.Any(d => d.Compare(MonthSelect.ElementAt(i))))
                                                {
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Day numbers are checked only while the months still match,
                                    // so the first difference stays final.
                                    if (flag)
                                    {
                                        if (DaysNumSelect != null || task.DaysNumSelect != null)
                                        {
                                            if (DaysNumSelect == null || task.DaysNumSelect == null || task.DaysNumSelect.Count() != DaysNumSelect.Count())
                                            {
                                                flag = false;
                                            }
                                            else
                                            {

                                                for (var i = 0; i < DaysNumSelect.Count(); i++)
                                                {
                                                    if (!task.DaysNumSelect.Any(d => d.Compare(DaysNumSelect.ElementAt(i))))
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                            }

                                        }
                                    }

                                    break;
                                // On mode compares months, then week-of-month entries, then
                                // weekday selections, and each step runs only if the earlier ones
                                // matched.
                                case TypeMonthScheduler.On:
                                    if (MonthSelect != null || task.MonthSelect != null)
                                    {
                                        if (MonthSelect == null || task.MonthSelect == null || task.MonthSelect.Count() != MonthSelect.Count())
                                        {
                                            flag = false;
                                        }
                                        else
                                        {

                                            for (var i = 0; i < MonthSelect.Count(); i++)
                                            {
                                                if (!task.MonthSelect.Any(d => d.Compare(MonthSelect.ElementAt(i))))
                                                {
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (flag)
                                    {
                                        // Week-of-month entries follow the same rules: both null
                                        // is equal, a null on one side or a different count is a
                                        // difference, and matching ignores order.
                                        if (DaysOnWeekSelect != null || task.DaysOnWeekSelect != null)
                                        {
                                            if (DaysOnWeekSelect == null || task.DaysOnWeekSelect == null || task.DaysOnWeekSelect.Count() != DaysOnWeekSelect.Count())
                                            {
                                                flag = false;
                                            }
                                            else
                                            {

                                                for (var i = 0; i < DaysOnWeekSelect.Count(); i++)
                                                {
                                                    if (!task.DaysOnWeekSelect.Any(d => d.Compare(DaysOnWeekSelect.ElementAt(i))))
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                            }

                                        }
                                    }

                                    if (flag)
                                    {
                                        // Weekday selections also take part in On mode, checked
                                        // with the same null, count and any-order rules used for
                                        // weekly jobs.
                                        if (DaysSelect != null || task.DaysSelect != null)
                                        {
                                            if (DaysSelect == null || task.DaysSelect == null || task.DaysSelect.Count() != DaysSelect.Count())
                                            {
                                                flag = false;
                                            }
                                            else
                                            {

                                                for (var i = 0; i < DaysSelect.Count(); i++)
                                                {
                                                    if (!task.DaysSelect.Any(d => d.Compare(DaysSelect.ElementAt(i))))
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                            }

                                        }
                                    }

                                    break;

                            }
                        }
                        break;

                }
            }

            // True only when nothing compared along the chosen path differed.
            return flag;
        }

        #endregion
    }
}
