/*
 * Maps scheduled jobs between the Windows Task Scheduler COM API and the program's own task model,
 * and keeps them in a folder tree of the form \product or \product\module. The constructor
 * connects once and records the outcome in IsJobScheduler, and later calls use that shared
 * scheduler connection. Folder lookups walk down from the root folder through GetFolderService,
 * which can create missing levels on request. Reading turns a registered task's first trigger and
 * first action into a Model.Task. SaveTask does the reverse: it deletes any task with the same
 * name and registers a fresh definition. The remove methods delete tasks and then prune folders
 * that have become empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using TaskScheduler;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;
using System.Reflection;
using ProductPathInfo;

namespace TaskSchedulerLib
{
    public class TaskService
    {
        #region Private
        /// <summary>
        /// Root folder path shared by all instances, built once as a backslash followed by the
        /// product name, so a product named P gives \P.
        /// </summary>
        private static String _FolderServiceRoot = String.Format(@"\{0}", ProductPathInfo.ProductPathInfo.ProductName);
        /// <summary>
        /// Module name given to the constructor; it picks the subfolder under the root and may be
        /// null or blank.
        /// </summary>
        private String ModuleName { get; set; }
        /// <summary>
        /// Путь к модулю в планировщике заданий
        /// </summary>
        private String FolderService
        {
            // Returns the root alone when no module name is set, otherwise the root joined with
            // the module; with root \P and module M this yields \P\M.
            get
            {
                if (!isFolderService)
                    return String.Format(@"{0}", _FolderServiceRoot);
                return String.Format(@"{0}\{1}", _FolderServiceRoot, ModuleName);
            }
        }
        /// <summary>
        /// True when ModuleName has visible characters; null, empty and whitespace-only names all
        /// count as no module, so such instances work directly in the product root folder.
        /// </summary>
        private bool isFolderService
        {
            get { return !String.IsNullOrWhiteSpace(this.ModuleName); }
        }
        #endregion
        /// <summary>
        /// Получить папку задач, основанный на ModuleName
        /// </summary>
        /// <param name="isAutoCreate">Автоматическое создание</param>
        /// <returns></returns>
        public ITaskFolder GetFolderService(bool isAutoCreate)
        {
            // Resolves the module folder, or the root when there is no module; with isAutoCreate
            // false a missing folder yields null rather than an exception.
            return GetFolderService(this.FolderService, isAutoCreate);
        }

        /// <summary>
        /// Планировщик 
        /// </summary>
        private ITaskService scheduler { get; set; }

        /// <summary>
        /// Удалось ли подключиться к планировщику
        /// </summary>
        public Boolean IsJobScheduler { get; set; }

        /// <summary>
        /// Connection happens at construction time, and callers read IsJobScheduler to learn
        /// whether it succeeded.
        /// </summary>
        public TaskService(String moduleName)
        {
            this.ModuleName = moduleName;
            this.Init();
        }

        private void Init()
        {
            try
            {
                // The flag is set to true before Connect is tried and either catch resets it, so
                // it stays true only if both creating the COM object and connecting succeed.
                scheduler = new TaskSchedulerClass();
                IsJobScheduler = true;
                Trace.TraceInformation("Connect to Scheduler");
                try
                {
                    // Passing four nulls connects to the local computer as the current user.
                    scheduler.Connect(null, null, null, null);
                }
                catch (Exception e)
                {
                    Trace.TraceError(String.Format("{0}\r{1}", e.Message, e.StackTrace));
                    IsJobScheduler = false;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(String.Format("{0}\r{1}", e.Message, e.StackTrace));
                IsJobScheduler = false;
            }
        }

        /// <summary>
        /// Найти или попытаться создать папку по пути sPath. исли используется isAutoCreate - создание ветки папок
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="isAutoCreate"></param>
        /// <returns></returns>
        private ITaskFolder GetFolderService(String sPath, bool isAutoCreate)
        {
            // Starts at the root folder; an empty or whitespace path returns this root unchanged.
            ITaskFolder curFolder = scheduler.GetFolder("");
            if (!String.IsNullOrWhiteSpace(sPath))
            {
                // A path like \P\M splits into "", "P" and "M"; the blank leading piece is skipped
                // by the check below, so leading, trailing or doubled backslashes do not add
                // levels.
                String[] path = sPath.Split('\\');
                foreach (String name in path)
                {
                    if (!String.IsNullOrWhiteSpace(name))
                    {
                        ITaskFolderCollection foldesrs = curFolder.GetFolders(0);
                        Boolean isExistFolder = false;

                        foreach (ITaskFolder f in foldesrs)
                        {
                            // Names are compared with ordinary string equality, so the match is
                            // case-sensitive.
                            if (f.Name == name)
                            {
                                curFolder = f;
                                isExistFolder = true;
                                break;
                            }
                        }
                        // Если папки нет и необходимо автосоздание
                        if (!isExistFolder && isAutoCreate)
                        {
                            // Creation replaces curFolder with the new child so the next segment
                            // is searched inside it; a failure is traced and the whole lookup
                            // returns null instead of a partial path.
                            try
                            {
                                curFolder = curFolder.CreateFolder(name, System.Reflection.Missing.Value);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError(String.Format("{0}\r{1}", ex.Message, ex.StackTrace));
                                curFolder = null;
                                break;
                            }
                        }
                        // Если папки нет и автосоздание отключено
                        else if (!isExistFolder && !isAutoCreate)
                        {
                            // Without auto-create, the first missing level ends the walk and the
                            // method returns null.
                            curFolder = null;
                            break;
                        }
                    }
                }
            }
            return curFolder;
        }
        /// <summary>
        /// Загрузить список задач из планировщика
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ITaskScheduler> GetTasks()
        {
            // Reads from the module folder without creating it, so an absent folder gives an empty
            // list.
            return GetTasks(GetFolderService(false));
        }

        /// <summary>
        /// Получить задачи из указанной папки
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public IEnumerable<ITaskScheduler> GetTasks(ITaskFolder folder)
        {
            // A null folder yields an empty list, never null.
            List<ITaskScheduler> tasks = new List<ITaskScheduler>();
            if (folder != null)
            {
                IRegisteredTaskCollection regtasks = folder.GetTasks(0);
                foreach (IRegisteredTask rTask in regtasks)
                {

                    // Each entry is converted by the private GetTask overload, which maps only its
                    // first trigger and first action.
                    tasks.Add(GetTask(rTask));
                }
            }
            return tasks;
        }

        /// <summary>
        /// Получить задачу по имени
        /// </summary>
        /// <param name="Name">Имя задачи</param>
        /// <returns></returns>
        public ITaskScheduler GetTask(string Name)
        {
            // Scans every task in the module folder without stopping at the first hit, so the last
            // task whose name matches exactly is returned; null means the folder or the task is
            // missing.
            ITaskScheduler task = null;
            ITaskFolder folder = GetFolderService(false);
            if (folder != null)
            {
                IRegisteredTaskCollection regtasks = folder.GetTasks(0);
                foreach (IRegisteredTask rTask in regtasks)
                {
                    if (rTask.Name == Name)
                    {
                        task = GetTask(rTask);
                    }
                }
            }
            return task;
        }

        /// <summary>
        /// Получить класс задачи
        /// </summary>
        /// <param name="rTask"></param>
        /// <returns></returns>
        private ITaskScheduler GetTask(IRegisteredTask rTask)
        {
            ITaskScheduler task = null;
            if (rTask != null)
            {
                // Name and enabled state are copied straight across; schedule and command come
                // from the helpers below.
                task = new Model.Task();
                task.Name = rTask.Name;
                task.IsEnabled = rTask.Enabled;

                List<ITrigger> triggers = new List<ITrigger>();
                // Triggers are copied to a list only so FirstOrDefault can pick the first one;
                // further triggers are not mapped, and a task with none gets no schedule fields
                // set here.
                foreach (ITrigger tri in rTask.Definition.Triggers)
                {
                    triggers.Add(tri);
                }
                this.AppendTriggerToTask(task as Model.Task, triggers.FirstOrDefault());

                List<IAction> actions = new List<IAction>();
                foreach (IAction act in rTask.Definition.Actions)
                {
                    actions.Add(act);
                }
                // Likewise only the first action is mapped, and null is passed when there are
                // none.
                this.AppendActionToTask(task as Model.Task, actions.FirstOrDefault());
            }
            return task;
        }

        /// <summary>
        /// Установить параметры действия
        /// </summary>
        /// <param name="task"></param>
        /// <param name="action"></param>
        private void AppendActionToTask(Model.Task task, IAction action)
        {
            if (action != null)
            {
                // Only executable actions are read; other action types leave ExecutionPath and
                // ExecutionArguments as they were.
                switch (action.Type)
                {
                    case _TASK_ACTION_TYPE.TASK_ACTION_EXEC:

                        // The TASK_ACTION_EXEC type check ensures this cast yields an IExecAction.
                        IExecAction exAct = action as IExecAction;
                        task.ExecutionPath = exAct.Path;
                        task.ExecutionArguments = exAct.Arguments;
                        break;
                }
            }
        }

        /// <summary>
        /// Установить параметры задачи
        /// </summary>
        /// <param name="task"></param>
        /// <param name="trigger"></param>
        private void AppendTriggerToTask(Model.Task task, ITrigger trigger)
        {
            if (trigger != null)
            {
                // Each supported trigger kind sets TypeScheduler plus its own interval and
                // selection fields; trigger types not listed here leave the task's schedule
                // untouched.
                switch (trigger.Type)
                {
                    case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME:
                        ITimeTrigger timeTrigger = trigger as ITimeTrigger;
                        task.TypeScheduler = EnumTypes.TypeScheduler.OneTime;
                        DateTime dtTri = DateTime.MinValue;
                        // StartBoundary is text; if it does not parse, TryParse leaves the value
                        // at DateTime.MinValue, so StartTime becomes the earliest possible date at
                        // midnight.
                        DateTime.TryParse(timeTrigger.StartBoundary, out dtTri);
                        // Rebuilding the DateTime drops the milliseconds, so 10:30:15.250 becomes
                        // 10:30:15.000, matching the second-precision string SaveTask writes.
                        task.StartTime = new DateTime(dtTri.Year, dtTri.Month, dtTri.Day, dtTri.Hour, dtTri.Minute, dtTri.Second, 0);
                        // A one-time trigger has no repeat interval, so the count is fixed at 1.
                        task.CountRecur = 1;
                        break;
                    case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY:
                        IDailyTrigger dailyTrigger = trigger as IDailyTrigger;
                        task.TypeScheduler = EnumTypes.TypeScheduler.Daily;
                        DateTime dt = DateTime.MinValue;
                        DateTime.TryParse(dailyTrigger.StartBoundary, out dt);
                        task.StartTime = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0);
                        // A DaysInterval of 2 means every second day; SaveTask writes CountRecur
                        // back to the same property.
                        task.CountRecur = dailyTrigger.DaysInterval;
                        break;
                    case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                        IWeeklyTrigger weeklyTrigger = trigger as IWeeklyTrigger;
                        task.TypeScheduler = EnumTypes.TypeScheduler.Weekly;
                        DateTime dtWeek = DateTime.MinValue;
                        DateTime.TryParse(weeklyTrigger.StartBoundary, out dtWeek);
                        task.StartTime = new DateTime(dtWeek.Year, dtWeek.Month, dtWeek.Day, dtWeek.Hour, dtWeek.Minute, dtWeek.Second, 0);
                        task.CountRecur = weeklyTrigger.WeeksInterval;
                        // The weekly day bitmask becomes the model's day selection; SaveTask
                        // reverses this with DaySelect.GetDaysOfWeek.
                        task.DaysSelect = DaySelect.GetDaysSelect(weeklyTrigger.DaysOfWeek);
                        break;
                    case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                        IMonthlyTrigger monthlyTrigger = trigger as IMonthlyTrigger;
                        task.TypeScheduler = EnumTypes.TypeScheduler.Monthly;
                        // A monthly-by-date trigger maps to the Days mode, while the day-of-week
                        // variant below maps to On.
                        task.TypeMonthScheduler = EnumTypes.TypeMonthScheduler.Days;

                        DateTime dtMonth = DateTime.MinValue;
                        DateTime.TryParse(monthlyTrigger.StartBoundary, out dtMonth);
                        task.StartTime = new DateTime(dtMonth.Year, dtMonth.Month, dtMonth.Day, dtMonth.Hour, dtMonth.Minute, dtMonth.Second, 0);
                        task.MonthSelect = MonthSelect.GetMonthsSelect(monthlyTrigger.MonthsOfYear);
                        task.DaysNumSelect = DayNumSelect.GetDaysNumSelect(monthlyTrigger.DaysOfMonth);
                        // Last-day-of-month is a separate trigger flag rather than a bit in
                        // DaysOfMonth, so it is stored on the Last entry of the day list; this
                        // needs GetDaysNumSelect to return such an entry, because First throws
                        // when none matches.
                        task.DaysNumSelect.First(d => d.TypeDaysNum == EnumTypes.TypeDaysNum.Last).IsSelect = monthlyTrigger.RunOnLastDayOfMonth;
                        break;
                    case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW:

                        IMonthlyDOWTrigger monthlyDOTrigger = trigger as IMonthlyDOWTrigger;
                        task.TypeScheduler = EnumTypes.TypeScheduler.Monthly;
                        task.TypeMonthScheduler = EnumTypes.TypeMonthScheduler.On;

                        DateTime dtMDW = DateTime.MinValue;
                        DateTime.TryParse(monthlyDOTrigger.StartBoundary, out dtMDW);
                        task.StartTime = new DateTime(dtMDW.Year, dtMDW.Month, dtMDW.Day, dtMDW.Hour, dtMDW.Minute, dtMDW.Second, 0);

                        // Такой планировщик не поддреживает, так что значем 1 и не регулируемо
                        task.CountRecur = 1;

                        task.MonthSelect = MonthSelect.GetMonthsSelect(monthlyDOTrigger.MonthsOfYear);
                        task.DaysOnWeekSelect = DaysOnWeekSelect.GetDaysOnWeekSelect(monthlyDOTrigger.WeeksOfMonth);
                        // Last-week-of-month is stored the same way on the Last entry of the week
                        // list, which First likewise requires to exist.
                        task.DaysOnWeekSelect.First(d => d.TypeDaysOnWeek == EnumTypes.TypeDaysOnWeek.Last).IsSelect = monthlyDOTrigger.RunOnLastWeekOfMonth;
                        task.DaysSelect = DaySelect.GetDaysSelect(monthlyDOTrigger.DaysOfWeek);

                        break;
                }
            }
        }
        /// <summary>
        /// Returns the text before the last backslash: \P\M gives \P, while \P gives an empty
        /// string because its only backslash is at index 0, and an empty result makes
        /// GetFolderService return the root.
        /// </summary>
        private string GetParentPath(String path)
        {
            if (String.IsNullOrWhiteSpace(path)) return path;
            String parentPath = path.LastIndexOf(@"\") > 0 ? path.Substring(0, path.LastIndexOf(@"\")) : "";
            return parentPath;
        }


        /// <summary>
        /// Удалить все задачи заданий модуля
        /// </summary>
        public void RemoveAll(Boolean isAllTasksProduct = false)
        {
            // With isAllTasksProduct true the whole product folder is cleared, otherwise only the
            // module folder; a missing folder means nothing is done.
            ITaskFolder rootFolder = GetFolderService(isAllTasksProduct? _FolderServiceRoot: FolderService, false);
            if (rootFolder != null)
            {
                // Subfolders and tasks are removed first so the folder is empty before it is
                // deleted from its parent.
                RemoveAllInFolder(rootFolder);
                RemoveTasksInFolder(rootFolder);
                // For \P\M the parent is \P; for the product folder \P it is the root.
                ITaskFolder parentFolder = GetFolderService(this.GetParentPath(rootFolder.Path), false);
                if (parentFolder != null)
                    parentFolder.DeleteFolder(rootFolder.Name, 0);
            }

        }
        /// <summary>
        /// Deletes the named task from the module folder, then prunes that folder and any ancestors
        /// left empty; a missing folder or task causes no error.
        /// </summary>
        public void RemoveTask(String name)
        {
            ITaskFolder rootFolder = GetFolderService(false);
            RemoveTasksInFolder(rootFolder, new List<String>(){name});
            ClearIsMissing(rootFolder);   
        }
        /// <summary>
        /// Удалить папку, если в ней ничего нету
        /// </summary>
        /// <param name="folder"></param>
        public void ClearIsMissing(ITaskFolder folder)
        {
            // Recursion stops at the root (path \), at a folder still holding tasks or subfolders,
            // or when the parent cannot be found.
            if ((folder != null) && (folder.Path != @"\")
                && (folder.GetTasks(0).Count == 0) && (folder.GetFolders(0).Count == 0))
            {

                ITaskFolder parentFolder = GetFolderService(this.GetParentPath(folder.Path), false);
                if (parentFolder != null)
                {
                    parentFolder.DeleteFolder(folder.Name, 0);
                    // After a deletion the parent is tested the same way, so with \P\M empty and
                    // \P holding nothing else, both are removed and the walk ends at the root.
                    ClearIsMissing(parentFolder);
                }
            }

        }
        /// <summary>
        /// Depth-first: each child is emptied of its own subfolders and tasks before DeleteFolder
        /// removes it from this folder, while the folder passed in is kept.
        /// </summary>
        private void RemoveAllInFolder(ITaskFolder folder)
        {
            if (folder != null)
            {
                ITaskFolderCollection foldes = folder.GetFolders(0);
                foreach (ITaskFolder f in foldes)
                {
                    RemoveAllInFolder(f);
                    RemoveTasksInFolder(f);
                    folder.DeleteFolder(f.Name, 0);
                }

            }
        }
        /// <summary>
        /// A null names list deletes every task in the folder; otherwise only tasks whose names
        /// appear in the list are removed.
        /// </summary>
        private void RemoveTasksInFolder(ITaskFolder folder, IEnumerable<String> names = null)
        {
            if (folder != null)
            {
                IRegisteredTaskCollection regtasks = folder.GetTasks(0);
                foreach (IRegisteredTask rtask in regtasks)
                {
                    if ((names == null) || ((names != null) && names.Contains(rtask.Name)))
                    {
                        folder.DeleteTask(rtask.Name, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Сохранить задачу в планировщике
        /// </summary>
        /// <param name="task"></param>
        public void SaveTask(ITaskScheduler task)
        {
            // Unlike the readers, saving creates missing folders, so a null result means lookup or
            // creation failed.
            ITaskFolder rootFolder = GetFolderService(true);
            if (rootFolder == null) throw new InvalidOperationException(String.Format("Task folder {0} is not available", FolderService));
            // Найти и удалить такую же задачу
            RemoveTasksInFolder(rootFolder, new List<String>() { task.Name });
            // Builds a fresh definition with at most one trigger, chosen by TypeScheduler, and one
            // executable action; a TypeScheduler or TypeMonthScheduler value not handled below
            // produces no trigger.
            ITaskDefinition rTask = scheduler.NewTask(0);
            rTask.Settings.Enabled = task.IsEnabled;


            switch (task.TypeScheduler)
            {
                case EnumTypes.TypeScheduler.OneTime:
                    ITimeTrigger water = (ITimeTrigger)rTask.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME);
                    // Milliseconds are zeroed and the "s" format writes a sortable timestamp
                    // ending like T10:30:15, the form AppendTriggerToTask parses back when
                    // reading.
                    water.StartBoundary = new DateTime(task.StartTime.Year, task.StartTime.Month, task.StartTime.Day, task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second, 0).ToString("s");
                    break;
                case EnumTypes.TypeScheduler.Daily:
                    IDailyTrigger daily = (IDailyTrigger)rTask.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY);
                    daily.StartBoundary = new DateTime(task.StartTime.Year, task.StartTime.Month, task.StartTime.Day, task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second, 0).ToString("s");
                    daily.DaysInterval = task.CountRecur;
                    break;
                case EnumTypes.TypeScheduler.Weekly:
                    IWeeklyTrigger weekly = (IWeeklyTrigger)rTask.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY);
                    weekly.StartBoundary = new DateTime(task.StartTime.Year, task.StartTime.Month, task.StartTime.Day, task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second, 0).ToString("s");
                    weekly.WeeksInterval = task.CountRecur;
                    weekly.DaysOfWeek = DaySelect.GetDaysOfWeek(task.DaysSelect);

                    break;
                case EnumTypes.TypeScheduler.Monthly:
                    switch (task.TypeMonthScheduler)
                    {
                        case EnumTypes.TypeMonthScheduler.Days:
                            IMonthlyTrigger monthly = (IMonthlyTrigger)rTask.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY);
                            monthly.StartBoundary = new DateTime(task.StartTime.Year, task.StartTime.Month, task.StartTime.Day, task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second, 0).ToString("s");
                            monthly.MonthsOfYear = MonthSelect.GetMonthsOfYear(task.MonthSelect);
                            monthly.DaysOfMonth = DayNumSelect.GetDaysOfMonth(task.DaysNumSelect);
                            // Mirrors the reading side: the selection of the Last entry becomes
                            // RunOnLastDayOfMonth, and a null list gives false.
                            monthly.RunOnLastDayOfMonth = task.DaysNumSelect != null && task.DaysNumSelect.Any(d => d.IsSelect && d.TypeDaysNum == EnumTypes.TypeDaysNum.Last);
                            break;
                        case EnumTypes.TypeMonthScheduler.On:
                            IMonthlyDOWTrigger monthlyDW = (IMonthlyDOWTrigger)rTask.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW);
                            monthlyDW.StartBoundary = new DateTime(task.StartTime.Year, task.StartTime.Month, task.StartTime.Day, task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second, 0).ToString("s");
                            monthlyDW.MonthsOfYear = MonthSelect.GetMonthsOfYear(task.MonthSelect);
                            monthlyDW.WeeksOfMonth = DaysOnWeekSelect.GetDaysOfWeek(task.DaysOnWeekSelect);
                            // The Last entry of the week list sets RunOnLastWeekOfMonth the same
                            // way, again false for a null list.
                            monthlyDW.RunOnLastWeekOfMonth = task.DaysOnWeekSelect != null && task.DaysOnWeekSelect.Any(d => d.IsSelect && d.TypeDaysOnWeek == EnumTypes.TypeDaysOnWeek.Last);
                            monthlyDW.DaysOfWeek = DaySelect.GetDaysOfWeek(task.DaysSelect);
                            break;
                    }
                    break;
            }

            IExecAction action = (IExecAction)rTask.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
            action.Path = task.ExecutionPath;
            action.Arguments = task.ExecutionArguments;

            // TASK_CREATE_OR_UPDATE registers the definition under task.Name in the module folder,
            // using the interactive-token logon type with no user name or password passed.
            rootFolder.RegisterTaskDefinition(task.Name, rTask, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, "");
        }
    }
}
