using System;
using System.IO;
using System.Linq;
using TaskSchedulerLib;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskSchedulerLib.Tests
{
    public class TaskServiceTests : IDisposable
    {
        /// <summary>
        /// A unique file per instance keeps each test's tasks apart.
        /// </summary>
        private readonly string m_store = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N") + ".xml");

        public TaskServiceTests()
        {
            // The environment variable points the scheduler at this test's file.
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STANDIN_STORE", m_store);
        }

        public void Dispose()
        {
            File.Delete(m_store);
        }

        private static Task Weekly(string name)
        {
            // Mask 0x22 selects Monday and Friday, as the read-back in
            // SavedTaskReadsBackInTheModuleFolder confirms.
            return new Task
            {
                Name = name, TypeScheduler = TypeScheduler.Weekly, StartTime = new DateTime(2024, 3, 4, 18, 30, 0), CountRecur = 2,
                DaysSelect = DaySelect.GetDaysSelect(0x22), ExecutionPath = @"C:\Product\UserDataBackup.exe", ExecutionArguments = "/schd:\"x.schd\""
            };
        }

        [Fact]
        public void SavedTaskReadsBackInTheModuleFolder()
        {
            var service = new TaskService("Backup");
            Assert.True(service.IsJobScheduler);
            Task task = Weekly("Nightly");
            service.SaveTask(task);

            var read = new TaskService("Backup").GetTask("Nightly");
            Assert.True(task.Compare(read));
            Assert.Equal("Monday,Friday", string.Join(",", read.DaysSelect.Where(d => d.IsSelect).Select(d => d.TypeDays)));
            Assert.Equal(task.ExecutionArguments, read.ExecutionArguments);
            Assert.NotNull(service.GetFolderService(false));
            // A module with no saved tasks has no folder, so GetFolderService(false) returns null
            // for "Other".
            Assert.Null(new TaskService("Other").GetFolderService(false));
        }

        [Fact]
        public void SavingUnderTheSameNameReplacesAndRemovingTheLastDropsTheFolders()
        {
            var service = new TaskService("Backup");
            service.SaveTask(Weekly("T"));
            Task daily = Weekly("T");
            daily.TypeScheduler = TypeScheduler.Daily;
            daily.CountRecur = 3;
            // Saving under an existing name replaces the task instead of adding a second one.
            service.SaveTask(daily);

            Assert.Single(service.GetTasks());
            Assert.Equal(TypeScheduler.Daily, service.GetTask("T").TypeScheduler);
            Assert.Equal(3, service.GetTask("T").CountRecur);

            // Removing the module's last task also drops its folder.
            service.RemoveTask("T");
            Assert.Empty(service.GetTasks());
            Assert.Null(service.GetFolderService(false));

            // removing all of the module's tasks at once
            service.SaveTask(Weekly("T1"));
            service.SaveTask(Weekly("T2"));
            service.RemoveAll();
            Assert.Empty(service.GetTasks());
            Assert.Null(service.GetFolderService(false));
        }

        [Fact]
        public void MonthlyDaysReadBackWithoutLastDay()
        {
            var service = new TaskService("Backup");
            // Month mask 0x0801 selects January and December.
            var task = new Task
            {
                Name = "M", TypeScheduler = TypeScheduler.Monthly, TypeMonthScheduler = TypeMonthScheduler.Days, StartTime = new DateTime(2024, 1, 1, 2, 0, 0),
                MonthSelect = MonthSelect.GetMonthsSelect(0x0801), DaysNumSelect = DayNumSelect.GetDaysNumSelect((int)(TypeDaysNum.d1 | TypeDaysNum.d15))
            };
            service.SaveTask(task);

            var read = service.GetTask("M");
            // Only d1 and d15 come back, and Last stays unselected.
            Assert.Equal("d1,d15", string.Join(",", read.DaysNumSelect.Where(d => d.IsSelect).Select(d => d.TypeDaysNum)));
            Assert.Equal("January,December", string.Join(",", read.MonthSelect.Where(m => m.IsSelect).Select(m => m.TypeMonth)));
            Assert.True(task.Compare(read));
        }

        [Fact]
        public void MonthlyDayOfWeekReadsBackWithRecurrenceOne()
        {
            var service = new TaskService("Backup");
            var task = new Task
            {
                Name = "W", TypeScheduler = TypeScheduler.Monthly, TypeMonthScheduler = TypeMonthScheduler.On, StartTime = new DateTime(2024, 1, 1, 2, 0, 0), CountRecur = 5,
                MonthSelect = MonthSelect.GetMonthsSelect(0x0FFF), DaysSelect = DaySelect.GetDaysSelect(0x02),
                DaysOnWeekSelect = DaysOnWeekSelect.GetDaysOnWeekSelect((short)(TypeDaysOnWeek.First | TypeDaysOnWeek.Third))
            };
            service.SaveTask(task);

            var read = service.GetTask("W");
            Assert.Equal(TypeMonthScheduler.On, read.TypeMonthScheduler);
            // A day-of-week monthly task reads back with recurrence 1, whatever was saved (5
            // here).
            Assert.Equal(1, read.CountRecur);
            Assert.Equal("First,Third", string.Join(",", read.DaysOnWeekSelect.Where(d => d.IsSelect).Select(d => d.TypeDaysOnWeek)));
            // Month mask 0x0FFF selects all 12 months.
            Assert.Equal(12, read.MonthSelect.Count(m => m.IsSelect));
        }

        [Fact]
        public void LastDayAndLastWeekOfTheMonthReadBack()
        {
            var service = new TaskService("Backup");
            // Last is selected on the list directly rather than through a mask.
            var lastDay = DayNumSelect.GetDaysNumSelect(0);
            lastDay.First(d => d.TypeDaysNum == TypeDaysNum.Last).IsSelect = true;
            var lastWeek = DaysOnWeekSelect.GetDaysOnWeekSelect(0);
            lastWeek.First(d => d.TypeDaysOnWeek == TypeDaysOnWeek.Last).IsSelect = true;
            service.SaveTask(new Task { Name = "D", TypeScheduler = TypeScheduler.Monthly, TypeMonthScheduler = TypeMonthScheduler.Days, StartTime = new DateTime(2024, 1, 1, 2, 0, 0),
                MonthSelect = MonthSelect.GetMonthsSelect(0x0FFF), DaysNumSelect = lastDay });
            // Day mask 0x20 selects Friday, as the assertion below confirms.
            service.SaveTask(new Task { Name = "F", TypeScheduler = TypeScheduler.Monthly, TypeMonthScheduler = TypeMonthScheduler.On, StartTime = new DateTime(2024, 1, 1, 2, 0, 0),
                MonthSelect = MonthSelect.GetMonthsSelect(0x0FFF), DaysSelect = DaySelect.GetDaysSelect(0x20), DaysOnWeekSelect = lastWeek });

            Assert.Equal("Last", string.Join(",", service.GetTask("D").DaysNumSelect.Where(d => d.IsSelect).Select(d => d.TypeDaysNum)));
            ITaskScheduler friday = service.GetTask("F");
            Assert.Equal("Last", string.Join(",", friday.DaysOnWeekSelect.Where(d => d.IsSelect).Select(d => d.TypeDaysOnWeek)));
            Assert.Equal("Friday", string.Join(",", friday.DaysSelect.Where(d => d.IsSelect).Select(d => d.TypeDays)));
        }

        [Fact]
        public void BitmaskHelpers()
        {
            // Converting a mask to a list and back must give the same mask.
            Assert.Equal(0x22, DaySelect.GetDaysOfWeek(DaySelect.GetDaysSelect(0x22)));
            Assert.Equal(TypeDays.Friday, DaySelect.GetTypeDaysByDayOfWeek(DayOfWeek.Friday));
            // Sunday is checked on its own because DayOfWeek.Sunday is 0.
            Assert.Equal(TypeDays.Sunday, DaySelect.GetTypeDaysByDayOfWeek(DayOfWeek.Sunday));
            Assert.Equal((short)0x0801, MonthSelect.GetMonthsOfYear(MonthSelect.GetMonthsSelect(0x0801)));
            Assert.Equal("December", MonthSelect.GetMonthsSelect(0x0800).Single(m => m.IsSelect).Name);
            // Mask 0x5 does not select Last.
            Assert.DoesNotContain(DayNumSelect.GetDaysNumSelect(0x5), d => d.IsSelect && d.TypeDaysNum == TypeDaysNum.Last);
        }
    }
}
