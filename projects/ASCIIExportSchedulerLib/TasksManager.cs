using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ASCIIExportScheduler;
using ASCIIExportSchedulerLib;
using TaskSchedulerLib;

namespace ASCIIExportSchedulerDialogs
{
    /// <summary>
    /// The ASCII export tasks of the product: tasks.bin (ProductPathInfo.ASCIIExportSсhedulerPath, a binary-serialized task list)
    /// and their registrations in the Task Scheduler folder \&lt;Product&gt;\ASCIIExportScheduler.
    /// </summary>
    public class TasksManager
    {
        public TasksManager()
            : this(ProductPathInfo.ProductPathInfo.ASCIIExportSсhedulerPath)
        {
        }

        public TasksManager(string tasksFile)
        {
            TasksFile = tasksFile;
            CurrentTasks = new Dictionary<string, ExportTask>();
        }

        /// <summary>The product's tasks file that EditTask/RemoveTask write.</summary>
        public string TasksFile { get; private set; }

        /// <summary>
        /// Keyed by TaskName, so a later task with the same name replaces an earlier one.
        /// </summary>
        public Dictionary<string, ExportTask> CurrentTasks { get; private set; }

        /// <summary>
        /// Reads a tasks file into CurrentTasks (merged into the loaded ones when isMerge). With isCheck each task must have a name
        /// and a schedule the Task Scheduler takes (a weekly task a day, a monthly one a month and a day).
        /// </summary>
        public bool LoadCheck(string fileName, ref string error, bool isMerge, bool isCheck)
        {
            List<ExportTask> tasks;
            try
            {
                tasks = Read(fileName);
            }
            catch (Exception ex)
            {
                error = string.Format("Can not read the tasks file '{0}': {1}", fileName, ex.Message);
                return false;
            }
            // Every task is checked before CurrentTasks is touched, so a bad file leaves the
            // loaded tasks unchanged.
            if (isCheck)
            {
                foreach (ExportTask task in tasks)
                {
                    string taskError = Check(task);
                    if (taskError != null)
                    {
                        error = taskError;
                        return false;
                    }
                }
            }
            // Without merge the loaded set is replaced; with merge, same-name tasks are
            // overwritten and the rest kept.
            if (!isMerge)
                CurrentTasks.Clear();
            foreach (ExportTask task in tasks)
                CurrentTasks[task.TaskName] = task;
            return true;
        }

        /// <summary>Loads the product's own tasks file (none yet: no task).</summary>
        public bool Load(ref string error)
        {
            // A missing file is not an error; it means no tasks yet.
            if (!File.Exists(TasksFile))
            {
                CurrentTasks.Clear();
                return true;
            }
            return LoadCheck(TasksFile, ref error, false, false);
        }

        /// <summary>Saves the task under the name it had (a rename drops the old one) into tasks.bin and the Task Scheduler.</summary>
        public void EditTask(string oldName, ExportTask task)
        {
            // Re-reads the file rather than using CurrentTasks. Removing both names keeps one
            // entry after a rename and also replaces an existing task that has the new name.
            List<ExportTask> tasks = File.Exists(TasksFile) ? Read(TasksFile) : new List<ExportTask>();
            tasks.RemoveAll(t => t.TaskName == oldName || t.TaskName == task.TaskName);
            tasks.Add(task);
            // The file is written before the Task Scheduler is updated, so a scheduler failure
            // leaves the file already changed.
            Write(tasks);

            var service = new TaskService(SchedulerFolder.ModuleName);
            if (service.IsJobScheduler)
            {
                // The old registration is dropped only on a rename; otherwise SaveTask overwrites
                // the entry under the same name.
                if (oldName != task.TaskName && service.GetTask(oldName) != null)
                    service.RemoveTask(oldName);
                service.SaveTask(task.ToTaskScheduler());
            }
            if (oldName != null)
                CurrentTasks.Remove(oldName);
            CurrentTasks[task.TaskName] = task;
        }

        public void RemoveTask(string name)
        {
            List<ExportTask> tasks = File.Exists(TasksFile) ? Read(TasksFile) : new List<ExportTask>();
            tasks.RemoveAll(t => t.TaskName == name);
            Write(tasks);

            var service = new TaskService(SchedulerFolder.ModuleName);
            if (service.IsJobScheduler && service.GetTask(name) != null)
                service.RemoveTask(name);
            CurrentTasks.Remove(name);
        }

        private static string Check(ExportTask task)
        {
            if (string.IsNullOrWhiteSpace(task.TaskName))
                return "A task has no name";
            if (task.CountRecur < 1)
                return string.Format("Task '{0}': the recurrence must be at least 1", task.TaskName);
            if (task.TypeScheduler == TaskSchedulerLib.EnumTypes.TypeScheduler.Weekly && task.DaysOfWeek == 0)
                return string.Format("Task '{0}': no day of the week is selected", task.TaskName);
            // A monthly task by days needs a day of the month. Otherwise it needs both a weekday
            // and a week of the month, and in every case a month.
            if (task.TypeScheduler == TaskSchedulerLib.EnumTypes.TypeScheduler.Monthly
                && (task.MonthsOfYear == 0 || (task.TypeMonthScheduler == TaskSchedulerLib.EnumTypes.TypeMonthScheduler.Days ? task.DaysOfMonth == 0 : task.DaysOfWeek == 0 || task.WeeksOfMonth == 0)))
                return string.Format("Task '{0}': no month or day is selected", task.TaskName);
            return null;
        }

        private static List<ExportTask> Read(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                // The binder limits which types the file may create; a payload of any other root
                // type is rejected below.
                var tasks = new BinaryFormatter { Binder = new TasksBinder() }.Deserialize(stream) as List<ExportTask>;
                if (tasks == null)
                    throw new SerializationException("not a list of ASCII export tasks");
                return tasks;
            }
        }

        private void Write(List<ExportTask> tasks)
        {
            // Creates the folder on the first save; File.Create then truncates any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(TasksFile));
            using (var stream = File.Create(TasksFile))
                new BinaryFormatter().Serialize(stream, tasks);
        }

        /// <summary>Resolves only the types a task list is made of: the tasks' own assemblies, simple values, arrays and lists of them.</summary>
        private sealed class TasksBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException(string.Format("The type '{0}' is not expected in a tasks file", typeName));
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays follow their element type. Generics must be List<>, Nullable<> or an own
                // definition with all arguments allowed, so List<ExportTask> passes and
                // Dictionary<string,string> fails.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    if (definition != typeof(List<>) && definition != typeof(Nullable<>) && !IsOwn(definition))
                        return false;
                    return type.GetGenericArguments().All(IsAllowed);
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(decimal) || type == typeof(Guid) || IsOwn(type);
            }

            private static bool IsOwn(Type type)
            {
                return type.Assembly == typeof(ExportTask).Assembly
                    || type.Assembly == typeof(TaskSchedulerLib.EnumTypes.TypeScheduler).Assembly;
            }
        }
    }
}
