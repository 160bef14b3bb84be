using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using ASCIIExportSchedulerDialogs.Models;
using ASCIIExportSchedulerLib;
using BrineLia;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Model;

namespace ASCIIExportSchedulerDialogs
{
    /// <summary>
    /// The ASCII export scheduler dialog: the tasks of tasks.bin, and the one being edited (name, symbols, export folder, start
    /// time, week days). Save writes it to tasks.bin and registers it in the Task Scheduler (TasksManager.EditTask).
    /// </summary>
    public class SchedulerModelView : Notify
    {
        private readonly TasksManager m_manager;
        private ExportTask m_selected;
        private string m_taskName, m_symbols, m_exportFolder, m_error;
        private DateTime m_startTime;

        public SchedulerModelView()
            : this(new TasksManager())
        {
        }

        public SchedulerModelView(TasksManager manager)
        {
            m_manager = manager;
            string error = null;
            if (!m_manager.Load(ref error))
                Error = error;
            Tasks = new ObservableCollection<ExportTask>(m_manager.CurrentTasks.Values.OrderBy(t => t.TaskName));
            Days = new ObservableCollection<DaySelectNotify>(Enum.GetValues(typeof(TypeDays)).Cast<TypeDays>().Select(d => new DaySelectNotify(d, false)));
            NewTask();
        }

        public ObservableCollection<ExportTask> Tasks { get; private set; }
        public ObservableCollection<DaySelectNotify> Days { get; private set; }

        public ExportTask SelectedTask
        {
            get { return m_selected; }
            set
            {
                m_selected = value;
                OnPropertyChanged(() => SelectedTask);
                if (value != null)
                    Show(value);
            }
        }

        public string TaskName { get { return m_taskName; } set { m_taskName = value; OnPropertyChanged(() => TaskName); } }
        /// <summary>Symbols to export, separated by ';' or ','.</summary>
        public string Symbols { get { return m_symbols; } set { m_symbols = value; OnPropertyChanged(() => Symbols); } }
        public string ExportFolder { get { return m_exportFolder; } set { m_exportFolder = value; OnPropertyChanged(() => ExportFolder); } }
        public DateTime StartTime { get { return m_startTime; } set { m_startTime = value; OnPropertyChanged(() => StartTime); } }
        public string Error { get { return m_error; } set { m_error = value; OnPropertyChanged(() => Error); } }

        public ICommand NewCommand { get { return new BaseCommand(NewTask); } }
        public ICommand SaveCommand { get { return new BaseCommand(Save, () => !string.IsNullOrWhiteSpace(TaskName) && TaskName.Trim().Length >= 3); } }
        public ICommand RemoveCommand { get { return new BaseCommand(Remove, () => SelectedTask != null); } }

        public void NewTask()
        {
            m_selected = null;
            OnPropertyChanged(() => SelectedTask);
            TaskName = string.Empty;
            Symbols = string.Empty;
            ExportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            StartTime = DateTime.Today.AddHours(18);
            TypeDays today = DaySelectNotify.GetTypeDaysByDayOfWeek(DateTime.Today.DayOfWeek);
            foreach (DaySelectNotify day in Days)
                day.IsSelect = day.TypeDays == today;
        }

        private void Show(ExportTask task)
        {
            TaskName = task.TaskName;
            Symbols = string.Join(";", task.Symbols);
            ExportFolder = task.ExportFolder;
            StartTime = task.StartTime;
            foreach (DaySelectNotify day in Days)
                day.IsSelect = ((TypeDays)task.DaysOfWeek & day.TypeDays) != 0;
        }

        public void Save()
        {
            var task = new ExportTask
            {
                TaskName = TaskName.Trim(),
                Symbols = (Symbols ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList(),
                ExportFolder = ExportFolder,
                TypeScheduler = TypeScheduler.Weekly,
                StartTime = StartTime,
                CountRecur = 1,
                DaysOfWeek = DaySelect.GetDaysOfWeek(Days),
                ExecutionPath = m_selected != null ? m_selected.ExecutionPath : ProductPathInfo.ProductPathInfo.ProductApplicationName,
                ExecutionArguments = string.Format("/asciiexport:\"{0}\"", TaskName.Trim())
            };
            if (task.DaysOfWeek == 0)
            {
                Error = "Select at least one day of the week.";
                return;
            }
            try
            {
                m_manager.EditTask(m_selected != null ? m_selected.TaskName : task.TaskName, task);
                Error = null;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return;
            }
            if (m_selected != null)
                Tasks.Remove(m_selected);
            Tasks.Remove(Tasks.FirstOrDefault(t => t.TaskName == task.TaskName));
            Tasks.Add(task);
            SelectedTask = task;
        }

        public void Remove()
        {
            if (m_selected == null)
                return;
            m_manager.RemoveTask(m_selected.TaskName);
            Tasks.Remove(m_selected);
            NewTask();
        }
    }
}
