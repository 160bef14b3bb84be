using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ASCIIExportSchedulerDialogs;
using ASCIIExportSchedulerDialogs.Models;
using ASCIIExportSchedulerLib;
using TaskSchedulerLib;
using TaskSchedulerLib.EnumTypes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASCIIExportSchedulerDialogs.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh directory, and Dispose
    /// deletes it with everything in it.
    /// </summary>
    public class SchedulerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "ascii-sched-" + Guid.NewGuid().ToString("N"));

        public SchedulerTests()
        {
            Directory.CreateDirectory(m_dir);
            // The variable is process-wide, which is why parallel tests are disabled. It sends
            // scheduler registrations into this test's directory, so tests cannot see each other's
            // tasks.
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STANDIN_STORE", Path.Combine(m_dir, "scheduler.xml"));
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private string TasksFile { get { return Path.Combine(m_dir, "tasks.bin"); } }

        [Fact]
        public void DialogSavesTaskIntoTasksFileAndTaskScheduler()
        {
            var view = new SchedulerModelView(new TasksManager(TasksFile)) { TaskName = "Daily EOD", Symbols = "MSFT; AAPL", StartTime = new DateTime(2024, 5, 6, 18, 0, 0) };
            // Only Monday and Thursday are selected, and the registered task is expected to be
            // weekly with exactly those days.
            foreach (DaySelectNotify day in view.Days)
                day.IsSelect = day.TypeDays == TypeDays.Monday || day.TypeDays == TypeDays.Thursday;
            view.Save();

            Assert.Null(view.Error);
            var manager = new TasksManager(TasksFile);
            string error = null;
            // With the last argument true, LoadCheck refuses tasks that have no day of the week.
            Assert.True(manager.LoadCheck(TasksFile, ref error, false, true));
            ExportTask saved = manager.CurrentTasks["Daily EOD"];
            Assert.Equal(new[] { "MSFT", "AAPL" }, saved.Symbols);
            var registered = new TaskService("ASCIIExportScheduler").GetTask("Daily EOD");
            Assert.Equal(TypeScheduler.Weekly, registered.TypeScheduler);
            Assert.Equal("Monday,Thursday", string.Join(",", registered.DaysSelect.Where(d => d.IsSelect).Select(d => d.TypeDays)));

            // The saved task is selected before renaming, so Save edits it. Afterwards only "EOD"
            // is registered and the old name is gone.
            view.SelectedTask = view.Tasks.Single();
            view.TaskName = "EOD";
            view.Save();
            Assert.Equal(new[] { "EOD" }, new TaskService("ASCIIExportScheduler").GetTasks().Select(t => t.Name));

            view.Remove();
            // Removing the last task also removes the scheduler folder, so GetFolderService(false)
            // returns null.
            Assert.Null(new TaskService("ASCIIExportScheduler").GetFolderService(false));
            Assert.True(manager.LoadCheck(TasksFile, ref error, false, true));
            Assert.Empty(manager.CurrentTasks);
        }

        [Fact]
        public void RestoredTasksFileIsReRegistered()
        {
            // a tasks.bin as a backup holds it, restored to a temporary file (Settings_ASCIIExpScheduler.Restore)
            string restored = Path.Combine(m_dir, "restored.bin");
            using (var stream = File.Create(restored))
                new BinaryFormatter().Serialize(stream, new System.Collections.Generic.List<ExportTask>
                {
                    new ExportTask { TaskName = "A", DaysOfWeek = (short)TypeDays.Friday, ExecutionPath = "platform.exe" },
                    new ExportTask { TaskName = "B", TypeScheduler = TypeScheduler.Daily, CountRecur = 2 }
                });

            var t = new TasksManager(TasksFile);
            string e = null;
            Assert.True(t.LoadCheck(restored, ref e, false, true));
            // The keys are copied first so that EditTask can change CurrentTasks while the loop
            // runs.
            foreach (string name in t.CurrentTasks.Keys.ToArray())
                t.EditTask(name, t.CurrentTasks[name]);

            Assert.Equal(new[] { "A", "B" }, new TaskService("ASCIIExportScheduler").GetTasks().Select(x => x.Name).OrderBy(n => n));
            // Re-registering also writes tasks.bin. Task B has no days, so it is read back with
            // the day check off.
            Assert.True(new TasksManager(TasksFile).LoadCheck(TasksFile, ref e, false, false));
        }

        [Fact]
        public void LoadCheckRefusesBadFilesAndTasks()
        {
            string e = null;
            File.WriteAllText(TasksFile, "not a tasks file");
            Assert.False(new TasksManager(TasksFile).LoadCheck(TasksFile, ref e, false, true));
            Assert.Contains("Can not read", e);

            using (var stream = File.Create(TasksFile))
                new BinaryFormatter().Serialize(stream, new System.Collections.Generic.List<ExportTask> { new ExportTask { TaskName = "NoDays" } });
            var manager = new TasksManager(TasksFile);
            // A task with no days fails only while the day check is on. Loading the same file with
            // the check off succeeds.
            Assert.False(manager.LoadCheck(TasksFile, ref e, false, true));
            Assert.Contains("no day of the week", e);
            Assert.True(manager.LoadCheck(TasksFile, ref e, false, false));
        }

        [Fact]
        public void DaySelectNotifyRaisesChanges()
        {
            var day = new DaySelectNotify(TypeDays.Monday, false);
            string changed = null;
            day.PropertyChanged += (s, a) => changed = a.PropertyName;
            day.IsSelect = true;
            Assert.Equal("IsSelect", changed);
            Assert.Equal(TypeDays.Saturday, DaySelectNotify.GetTypeDaysByDayOfWeek(DayOfWeek.Saturday));
        }
    }
}
