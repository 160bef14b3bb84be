/*
 * View model for the backup task scheduler. It loads the backup tasks from a TaskService, wraps
 * each in a TaskNotify and exposes them as an observable list with a current selection. Commands
 * add, remove, select, save and cancel tasks. The collection handler attaches each added task's
 * PropertyChanged, so a task's IsSavePossibly change is raised again as the view model's own.
 * Saving deletes scheduler tasks missing from the list, saves the rest and reloads everything,
 * which resets the selection to the first task. Without a job scheduler, TaskService is set to
 * null and the list is never created.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using BrineLia;
using UserDataBackup.Models;
using UserDataBackup.Properties;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using TaskSchedulerLib;
using TaskSchedulerLib.Model;
using TaskSchedulerLib.Interfaces;
using ProductPathInfo;

namespace UserDataBackup.ViewModels
{
    public class BackupSchedulerVM : BaseViewModel
    {
        private TaskNotify _selectedTaskScheduler;
        private Boolean _isJobScheduler;

        public TaskService TaskService { get; set; }
        public ObservableCollection<TaskNotify> TasksScheduler { get; set; }

        /// <summary>
        /// Also raises IsViewSettingsTaskScheduler, which is true whenever a task is selected.
        /// </summary>
        public TaskNotify SelectedTaskSceduler
        {
            get { return _selectedTaskScheduler; }

            set
            {
                _selectedTaskScheduler = value;

                OnPropertyChanged(() => SelectedTaskSceduler);
                OnPropertyChanged(() => IsViewSettingsTaskScheduler);
            }
        }

        public Boolean IsViewSettingsTaskScheduler
        {
            get
            {
                return !(SelectedTaskSceduler == null);
            }
        }

        /// <summary>
        /// False when the service holds a different number of tasks than the list, e.g. after a
        /// task is added or removed here, or when any listed task reports unsaved changes.
        /// </summary>
        public Boolean IsSaved
        {
            get
            {
                if (TaskService.GetTasks().Count() != TasksScheduler.Count)
                    return false;
                return TasksScheduler.All(ts => ts.IsSaved);
            }
        }

        /// <summary>
        /// True for an empty list, since All over no items returns true, so a first task can always
        /// be created.
        /// </summary>
        public Boolean IsSavePossibly
        {
            get
            {
                return TasksScheduler.All(ts => ts.IsSavePossibly);
            }
        }

        public Boolean IsJobScheduler
        {
            get
            {
                return _isJobScheduler;
            }
            set
            {
                _isJobScheduler = value;
                OnPropertyChanged(() => IsJobScheduler);
            }
        }

        public String TitleBackupScheduler
        {
            get
            {
                return String.Format("{0} {1} {2}",
                                     ProductPathInfo.ProductPathInfo.ProductName, Resources.TitleBackup, Resources.Scheduler);
            }
        }

        public String TitleTaskScheduler
        {
            get
            {
                return String.Format("{0} {1} {2}",
                                     ProductPathInfo.ProductPathInfo.ProductName, Resources.TitleBackup, Resources.Schedule);
            }
        }

        public BackupSchedulerVM()
            : base(null)
        {
            Init();
        }

        void Init()
        {
            TaskService = new TaskService("Backup");
            // The list and its handlers exist only when the service reports a job scheduler;
            // otherwise TasksScheduler stays null and Dispose returns at once.
            IsJobScheduler = TaskService.IsJobScheduler;

            if (IsJobScheduler)
            {
                TasksScheduler = new ObservableCollection<TaskNotify>();
                App.TraceJobDebug("Init Backup Scheduler");
                // Must be hooked before ReinitTasks, because the Add events raised while it fills
                // the list are where each task's PropertyChanged handler gets attached.
                TasksScheduler.CollectionChanged += new NotifyCollectionChangedEventHandler(TasksScheduler_CollectionChanged);

                ReinitTasks();
                App.TraceJobDebug("Backup Scheduler model initialized");
                IsJobScheduler = true;
            }
            else
            {
                TaskService = null;
            }
        }

        void ReinitTasks()
        {
            // Handlers are detached and tasks disposed by hand because Clear raises a Reset event,
            // which the collection handler ignores. Only tasks flagged isPropertyChanged are
            // touched.
            foreach (var t in TasksScheduler)
                if (t.isPropertyChanged)
                {
                    t.PropertyChanged -= Task_PropertyChanged;
                    t.Dispose();
                }

            TasksScheduler.Clear();
            var tasks = TaskService.GetTasks();
            foreach (var t in tasks)
            {
                // Wraps each scheduler task together with this view model; the as cast yields null
                // for a task of any other type.
                TasksScheduler.Add(new TaskNotify(t as TaskSchedulerLib.Model.Task, this));
            }
            SelectedTaskSceduler = TasksScheduler.FirstOrDefault();
        }

        public override void Dispose()
        {
            if (TasksScheduler == null)
                return;

            foreach (var t in TasksScheduler)
                if (t.isPropertyChanged)
                {
                    t.PropertyChanged -= Task_PropertyChanged;
                    t.Dispose();
                }

            TasksScheduler.Clear();
        }

        void TasksScheduler_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled, but every change, Reset included, still raises
            // IsSaved.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        var change = item as TaskNotify;
                        if (change != null)
                            change.PropertyChanged += Task_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        var change = item as TaskNotify;
                        if (change != null)
                            if (change.isPropertyChanged)
                                change.PropertyChanged -= Task_PropertyChanged;
                    }
                    break;
            }
            OnPropertyChanged(() => IsSaved);
        }

        private void Task_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var task = sender as TaskNotify;
            if (!(task == null))
                if (e.PropertyName == Notify.GetPropertyName(() => task.IsSavePossibly))
                    OnPropertyChanged(() => IsSavePossibly);
        }

        #region ICommand
        /// <summary>
        /// Each get builds a new command. Tasks are matched by name alone: every service task with
        /// no same-named list entry is removed, then each listed task is saved and the list is
        /// reloaded.
        /// </summary>
        public ICommand SaveSchedulerCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    var t = TaskService.GetTasks();

                    foreach (var item in t)
                    {
                        Boolean find = false;
                        foreach (var task in TasksScheduler)
                            if (item.Name == task.Name)
                            {
                                find = true;
                                break;
                            }
                        if (!find)
                        {
                            TaskService.RemoveTask(item.Name);
                        }
                    }

                    foreach (var t1 in TasksScheduler)
                        t1.SaveTask();

                    CancelTaskCommand.Execute(null);
                });
            }
        }

        public ICommand CancelTaskCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    // Discards unsaved edits by rebuilding the list from the service.
                    ReinitTasks();
                    OnPropertyChanged(() => IsSaved);
                });
            }
        }

        public ICommand NewTaskCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    // Picks the first free number starting at count plus one: with tasks numbered
                    // 1 and 3, the count is 2, number 3 is taken, so the new task gets 4. Enabled
                    // only while IsSavePossibly holds.
                    Int32 num = TasksScheduler.Count + 1;
                    while (TasksScheduler.Select(t => t.Name).Contains(String.Format("{0} {1}",
                                     TitleTaskScheduler, num)))
                    {
                        num++;
                    }
                    TaskNotify task = new TaskNotify(String.Format("{0} {1}",
                                     TitleTaskScheduler, num), this);

                    TasksScheduler.Add(task);
                    SelectedTaskSceduler = task;
                    OnPropertyChanged(() => IsSaved);
                }, () => IsSavePossibly);
            }
        }

        public ICommand RemoveTaskCommand
        {
            get
            {
                return new BaseCommand(task =>
                {
                    TaskNotify tTask = task as TaskNotify;
                    if (tTask == null)
                        tTask = SelectedTaskSceduler;
                    if (tTask != null)
                    {
                        Int32 num = TasksScheduler.IndexOf(tTask);

                        // Clears the settings file named after the task before the task is
                        // disposed and removed.
                        tTask.ClearFileSettings(tTask.GetFileNameSettings(tTask.Name));

                        if (tTask.isPropertyChanged)
                            tTask.PropertyChanged -= Task_PropertyChanged;
                        tTask.Dispose();
                        TasksScheduler.Remove(tTask);
                        // Selects the task before the removed one: removing index 2 selects index
                        // 1, and removing index 0 clamps to the new first task.
                        num--;
                        if (num < 0)
                            num = 0;

                        if (TasksScheduler.Any())
                            SelectedTaskSceduler = TasksScheduler.ElementAt(num);

                        // The removal is saved at once when the save command allows it, and that
                        // save's reload then selects the first task again.
                        if (SaveSchedulerCommand.CanExecute(null))
                            SaveSchedulerCommand.Execute(null);
                    }
                }, () => TasksScheduler.Any());
            }
        }

        public ICommand SelectTaskCommand
        {
            get
            {
                // Any parameter that is not a TaskNotify leaves the selection unchanged.
                return new BaseCommand(task =>
                {
                    TaskNotify tTask = task as TaskNotify;
                    if (tTask != null)
                        SelectedTaskSceduler = tTask;
                }, () => TasksScheduler.Any());
            }
        }
        #endregion
    }
}
