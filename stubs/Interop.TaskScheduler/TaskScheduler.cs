// Stand-in for the Windows "TaskScheduler 1.1 Type Library" (taskschd.dll, Task Scheduler 2.0 service) as tlbimp imports it
// (Interop.TaskScheduler, namespace TaskScheduler): the service, its folder tree, registered tasks, their definitions with
// triggers (time, daily, weekly, monthly, monthly day-of-week) and exec actions. The service's store is an XML file, so a
// task registered by one program reads back in another: %LOCALAPPDATA%\TaskSchedulerStandIn\tasks.xml, or the file named by
// the environment variable TASKSCHEDULER_STANDIN_STORE. Tasks are kept, not run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace TaskScheduler
{
    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0,
        TASK_ACTION_COM_HANDLER = 5,
        TASK_ACTION_SEND_EMAIL = 6,
        TASK_ACTION_SHOW_MESSAGE = 7
    }

    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_EVENT = 0,
        TASK_TRIGGER_TIME = 1,
        TASK_TRIGGER_DAILY = 2,
        TASK_TRIGGER_WEEKLY = 3,
        TASK_TRIGGER_MONTHLY = 4,
        TASK_TRIGGER_MONTHLYDOW = 5,
        TASK_TRIGGER_IDLE = 6,
        TASK_TRIGGER_REGISTRATION = 7,
        TASK_TRIGGER_BOOT = 8,
        TASK_TRIGGER_LOGON = 9,
        TASK_TRIGGER_SESSION_STATE_CHANGE = 11
    }

    public enum _TASK_CREATION
    {
        TASK_VALIDATE_ONLY = 1,
        TASK_CREATE = 2,
        TASK_UPDATE = 4,
        TASK_CREATE_OR_UPDATE = 6,
        TASK_DISABLE = 8,
        TASK_DONT_ADD_PRINCIPAL_ACE = 16,
        TASK_IGNORE_REGISTRATION_TRIGGERS = 32
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0,
        TASK_LOGON_PASSWORD = 1,
        TASK_LOGON_S4U = 2,
        TASK_LOGON_INTERACTIVE_TOKEN = 3,
        TASK_LOGON_GROUP = 4,
        TASK_LOGON_SERVICE_ACCOUNT = 5,
        TASK_LOGON_INTERACTIVE_TOKEN_OR_PASSWORD = 6
    }

    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);
        bool Connected { get; }
        ITaskFolder GetFolder(string path);
        ITaskDefinition NewTask(uint flags);
    }

    public interface ITaskFolder
    {
        string Name { get; }
        string Path { get; }
        ITaskFolder GetFolder(string path);
        ITaskFolderCollection GetFolders(int flags);
        ITaskFolder CreateFolder(string subFolderName, object sddl);
        void DeleteFolder(string subFolderName, int flags);
        IRegisteredTask GetTask(string path);
        IRegisteredTaskCollection GetTasks(int flags);
        void DeleteTask(string name, int flags);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition pDefinition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
    }

    public interface ITaskFolderCollection : IEnumerable
    {
        int Count { get; }
        ITaskFolder this[object index] { get; }
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        string Path { get; }
        bool Enabled { get; set; }
        ITaskDefinition Definition { get; }
    }

    public interface IRegisteredTaskCollection : IEnumerable
    {
        int Count { get; }
        IRegisteredTask this[object index] { get; }
    }

    public interface ITaskSettings
    {
        bool Enabled { get; set; }
    }

    public interface ITaskDefinition
    {
        ITaskSettings Settings { get; set; }
        ITriggerCollection Triggers { get; set; }
        IActionCollection Actions { get; set; }
    }

    public interface ITriggerCollection : IEnumerable
    {
        int Count { get; }
        ITrigger this[int index] { get; }
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
        void Remove(object index);
        void Clear();
    }

    public interface IActionCollection : IEnumerable
    {
        int Count { get; }
        IAction this[int index] { get; }
        IAction Create(_TASK_ACTION_TYPE type);
        void Remove(object index);
        void Clear();
    }

    public interface ITrigger
    {
        _TASK_TRIGGER_TYPE2 Type { get; }
        string Id { get; set; }
        string StartBoundary { get; set; }
        string EndBoundary { get; set; }
        bool Enabled { get; set; }
    }

    public interface ITimeTrigger : ITrigger
    {
        string RandomDelay { get; set; }
    }

    public interface IDailyTrigger : ITrigger
    {
        short DaysInterval { get; set; }
    }

    public interface IWeeklyTrigger : ITrigger
    {
        short DaysOfWeek { get; set; }
        short WeeksInterval { get; set; }
    }

    public interface IMonthlyTrigger : ITrigger
    {
        int DaysOfMonth { get; set; }
        short MonthsOfYear { get; set; }
        bool RunOnLastDayOfMonth { get; set; }
    }

    public interface IMonthlyDOWTrigger : ITrigger
    {
        short DaysOfWeek { get; set; }
        short WeeksOfMonth { get; set; }
        short MonthsOfYear { get; set; }
        bool RunOnLastWeekOfMonth { get; set; }
    }

    public interface IAction
    {
        string Id { get; set; }
        _TASK_ACTION_TYPE Type { get; }
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
    }

    public interface TaskScheduler : ITaskService
    {
    }

    /// <summary>The Task Scheduler service object (CLSID 0F87369F-A4E5-4CFC-BD3E-73E6154572DD).</summary>
    [Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD"), ClassInterface(ClassInterfaceType.None)]
    public class TaskSchedulerClass : TaskScheduler
    {
        public void Connect(object serverName, object user, object domain, object password)
        {
            string server = serverName as string;
            if (!string.IsNullOrEmpty(server) && !string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                && server != "localhost" && server != "127.0.0.1")
                throw new COMException("The network path was not found.", unchecked((int)0x80070035));
            Connected = true;
        }

        public bool Connected { get; private set; }

        public ITaskFolder GetFolder(string path)
        {
            CheckConnected();
            string full = Store.Normalize(path);
            Store.Read(root => Store.Find(root, full, true));
            return new TaskFolder(full);
        }

        public ITaskDefinition NewTask(uint flags)
        {
            CheckConnected();
            return new TaskDefinition(new TaskData { Enabled = true });
        }

        private void CheckConnected()
        {
            if (!Connected)
                throw new COMException("The Task Scheduler service is not connected.", unchecked((int)0x80070490));
        }
    }

    // ---- the service's state: folders holding registered tasks ----

    public class FolderData
    {
        [XmlAttribute] public string Name;
        public List<FolderData> Folders = new List<FolderData>();
        public List<TaskData> Tasks = new List<TaskData>();
    }

    public class TaskData
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public bool Enabled;
        public _TASK_LOGON_TYPE LogonType;
        public List<TriggerData> Triggers = new List<TriggerData>();
        public List<ActionData> Actions = new List<ActionData>();

        public TaskData Copy()
        {
            return new TaskData
            {
                Name = Name, Enabled = Enabled, LogonType = LogonType,
                Triggers = Triggers.Select(t => (TriggerData)t.MemberwiseCopy()).ToList(),
                Actions = Actions.Select(a => (ActionData)a.MemberwiseCopy()).ToList()
            };
        }
    }

    public class TriggerData
    {
        public _TASK_TRIGGER_TYPE2 Type;
        public string Id, StartBoundary, EndBoundary, RandomDelay;
        public bool Enabled = true;
        public short DaysInterval = 1, WeeksInterval = 1, DaysOfWeek, MonthsOfYear, WeeksOfMonth;
        public int DaysOfMonth;
        public bool RunOnLastDayOfMonth, RunOnLastWeekOfMonth;

        public object MemberwiseCopy() { return MemberwiseClone(); }
    }

    public class ActionData
    {
        public _TASK_ACTION_TYPE Type;
        public string Id, Path, Arguments, WorkingDirectory;

        public object MemberwiseCopy() { return MemberwiseClone(); }
    }

    internal static class Store
    {
        private static readonly object Sync = new object();
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(FolderData));

        private static string FileName
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("TASKSCHEDULER_STANDIN_STORE");
                if (string.IsNullOrEmpty(file))
                    file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskSchedulerStandIn", "tasks.xml");
                return file;
            }
        }

        public static string Normalize(string path)
        {
            string[] parts = (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return @"\" + string.Join(@"\", parts);
        }

        public static string Combine(string folder, string name)
        {
            return folder == @"\" ? @"\" + name : folder + @"\" + name;
        }

        public static FolderData Find(FolderData root, string path, bool mustExist)
        {
            FolderData current = root;
            foreach (string part in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.Folders.FirstOrDefault(f => string.Equals(f.Name, part, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                {
                    if (mustExist)
                        throw new FileNotFoundException("The system cannot find the file specified.", path);
                    return null;
                }
            }
            return current;
        }

        public static T Read<T>(Func<FolderData, T> read)
        {
            lock (Sync)
                return read(Load());
        }

        public static T Change<T>(Func<FolderData, T> change)
        {
            lock (Sync)
            {
                FolderData root = Load();
                T result = change(root);
                string file = FileName;
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                using (var stream = File.Create(file))
                    Serializer.Serialize(stream, root);
                return result;
            }
        }

        private static FolderData Load()
        {
            string file = FileName;
            if (!File.Exists(file))
                return new FolderData { Name = @"\" };
            using (var stream = File.OpenRead(file))
                return (FolderData)Serializer.Deserialize(stream);
        }
    }

    internal class TaskFolder : ITaskFolder
    {
        public TaskFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return Path == @"\" ? @"\" : Path.Substring(Path.LastIndexOf('\\') + 1); }
        }

        public ITaskFolder GetFolder(string path)
        {
            string full = Store.Normalize(Store.Combine(Path, path ?? ""));
            Store.Read(root => Store.Find(root, full, true));
            return new TaskFolder(full);
        }

        public ITaskFolderCollection GetFolders(int flags)
        {
            return new TaskFolderCollection(Store.Read(root => Store.Find(root, Path, true).Folders
                .Select(f => (ITaskFolder)new TaskFolder(Store.Combine(Path, f.Name))).ToList()));
        }

        public ITaskFolder CreateFolder(string subFolderName, object sddl)
        {
            string full = Store.Normalize(Store.Combine(Path, subFolderName));
            Store.Change(root =>
            {
                if (Store.Find(root, full, false) != null)
                    throw new COMException("Cannot create a file when that file already exists.", unchecked((int)0x800700B7));
                FolderData parent = Store.Find(root, Path, true);
                foreach (string part in full.Substring(Path.Length).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    FolderData next = parent.Folders.FirstOrDefault(f => string.Equals(f.Name, part, StringComparison.OrdinalIgnoreCase));
                    if (next == null)
                        parent.Folders.Add(next = new FolderData { Name = part });
                    parent = next;
                }
                return parent;
            });
            return new TaskFolder(full);
        }

        public void DeleteFolder(string subFolderName, int flags)
        {
            Store.Change(root =>
            {
                FolderData parent = Store.Find(root, Path, true);
                FolderData folder = Store.Find(parent, Store.Normalize(subFolderName), true);
                if (folder.Tasks.Count > 0 || folder.Folders.Count > 0)
                    throw new COMException("The directory is not empty.", unchecked((int)0x80070091));
                return parent.Folders.Remove(folder);
            });
        }

        public IRegisteredTask GetTask(string path)
        {
            TaskData task = Store.Read(root => Store.Find(root, Path, true).Tasks
                .FirstOrDefault(t => string.Equals(t.Name, path, StringComparison.OrdinalIgnoreCase)));
            if (task == null)
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            return new RegisteredTask(Path, task);
        }

        public IRegisteredTaskCollection GetTasks(int flags)
        {
            return new RegisteredTaskCollection(Store.Read(root => Store.Find(root, Path, true).Tasks
                .Select(t => (IRegisteredTask)new RegisteredTask(Path, t)).ToList()));
        }

        public void DeleteTask(string name, int flags)
        {
            Store.Change(root =>
            {
                FolderData folder = Store.Find(root, Path, true);
                if (folder.Tasks.RemoveAll(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) == 0)
                    throw new FileNotFoundException("The system cannot find the file specified.", name);
                return true;
            });
        }

        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition pDefinition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            TaskData data = ((TaskDefinition)pDefinition).Data.Copy();
            data.Name = path;
            data.LogonType = logonType;
            if ((flags & (int)_TASK_CREATION.TASK_DISABLE) != 0)
                data.Enabled = false;
            foreach (TriggerData trigger in data.Triggers)
                if (trigger.Type != _TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT && trigger.Type != _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON
                    && trigger.Type != _TASK_TRIGGER_TYPE2.TASK_TRIGGER_REGISTRATION && trigger.Type != _TASK_TRIGGER_TYPE2.TASK_TRIGGER_IDLE
                    && string.IsNullOrEmpty(trigger.StartBoundary))
                    throw new COMException("The task XML is missing a required element or attribute: StartBoundary", unchecked((int)0x80041319));
            if ((flags & (int)_TASK_CREATION.TASK_VALIDATE_ONLY) != 0)
                return null;
            Store.Change(root =>
            {
                FolderData folder = Store.Find(root, Path, true);
                int index = folder.Tasks.FindIndex(t => string.Equals(t.Name, path, StringComparison.OrdinalIgnoreCase));
                if (index >= 0 && (flags & (int)_TASK_CREATION.TASK_UPDATE) == 0)
                    throw new COMException("Cannot create a file when that file already exists.", unchecked((int)0x800700B7));
                if (index < 0 && (flags & (int)_TASK_CREATION.TASK_CREATE) == 0)
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                if (index >= 0)
                    folder.Tasks[index] = data;
                else
                    folder.Tasks.Add(data);
                return data;
            });
            return new RegisteredTask(Path, data);
        }
    }

    internal class TaskFolderCollection : List<ITaskFolder>, ITaskFolderCollection
    {
        public TaskFolderCollection(IEnumerable<ITaskFolder> folders) : base(folders) { }

        public ITaskFolder this[object index]
        {
            get { return index is string ? this.First(f => f.Name == (string)index) : base[Convert.ToInt32(index) - 1]; }
        }
    }

    internal class RegisteredTaskCollection : List<IRegisteredTask>, IRegisteredTaskCollection
    {
        public RegisteredTaskCollection(IEnumerable<IRegisteredTask> tasks) : base(tasks) { }

        public IRegisteredTask this[object index]
        {
            get { return index is string ? this.First(t => t.Name == (string)index) : base[Convert.ToInt32(index) - 1]; }
        }
    }

    internal class RegisteredTask : IRegisteredTask
    {
        private readonly string m_folder;
        private readonly TaskData m_data;

        public RegisteredTask(string folder, TaskData data)
        {
            m_folder = folder;
            m_data = data;
        }

        public string Name { get { return m_data.Name; } }

        public string Path { get { return Store.Combine(m_folder, m_data.Name); } }

        public bool Enabled
        {
            get { return m_data.Enabled; }
            set
            {
                m_data.Enabled = value;
                Store.Change(root => Store.Find(root, m_folder, true).Tasks.First(t => t.Name == m_data.Name).Enabled = value);
            }
        }

        public ITaskDefinition Definition { get { return new TaskDefinition(m_data.Copy()); } }
    }

    internal class TaskSettings : ITaskSettings
    {
        private readonly TaskData m_data;

        public TaskSettings(TaskData data) { m_data = data; }

        public bool Enabled { get { return m_data.Enabled; } set { m_data.Enabled = value; } }
    }

    internal class TaskDefinition : ITaskDefinition
    {
        public TaskDefinition(TaskData data)
        {
            Data = data;
            Settings = new TaskSettings(data);
            Triggers = new TriggerCollection(data.Triggers);
            Actions = new ActionCollection(data.Actions);
        }

        public TaskData Data { get; private set; }
        public ITaskSettings Settings { get; set; }
        public ITriggerCollection Triggers { get; set; }
        public IActionCollection Actions { get; set; }
    }

    internal class TriggerCollection : ITriggerCollection
    {
        private readonly List<TriggerData> m_triggers;

        public TriggerCollection(List<TriggerData> triggers) { m_triggers = triggers; }

        public int Count { get { return m_triggers.Count; } }

        public ITrigger this[int index] { get { return Trigger.Wrap(m_triggers[index - 1]); } }

        public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            var data = new TriggerData { Type = type };
            ITrigger trigger = Trigger.Wrap(data);
            if (trigger == null)
                throw new NotImplementedException("Trigger type " + type + " is not kept by this stand-in.");
            m_triggers.Add(data);
            return trigger;
        }

        public void Remove(object index) { m_triggers.RemoveAt(Convert.ToInt32(index) - 1); }

        public void Clear() { m_triggers.Clear(); }

        public IEnumerator GetEnumerator() { return m_triggers.Select(Trigger.Wrap).ToList().GetEnumerator(); }
    }

    internal class ActionCollection : IActionCollection
    {
        private readonly List<ActionData> m_actions;

        public ActionCollection(List<ActionData> actions) { m_actions = actions; }

        public int Count { get { return m_actions.Count; } }

        public IAction this[int index] { get { return new ExecAction(m_actions[index - 1]); } }

        public IAction Create(_TASK_ACTION_TYPE type)
        {
            if (type != _TASK_ACTION_TYPE.TASK_ACTION_EXEC)
                throw new NotImplementedException("Action type " + type + " is not kept by this stand-in.");
            var data = new ActionData { Type = type };
            m_actions.Add(data);
            return new ExecAction(data);
        }

        public void Remove(object index) { m_actions.RemoveAt(Convert.ToInt32(index) - 1); }

        public void Clear() { m_actions.Clear(); }

        public IEnumerator GetEnumerator() { return m_actions.Select(a => (IAction)new ExecAction(a)).ToList().GetEnumerator(); }
    }

    internal class ExecAction : IExecAction
    {
        private readonly ActionData m_data;

        public ExecAction(ActionData data) { m_data = data; }

        public string Id { get { return m_data.Id; } set { m_data.Id = value; } }
        public _TASK_ACTION_TYPE Type { get { return m_data.Type; } }
        public string Path { get { return m_data.Path; } set { m_data.Path = value; } }
        public string Arguments { get { return m_data.Arguments; } set { m_data.Arguments = value; } }
        public string WorkingDirectory { get { return m_data.WorkingDirectory; } set { m_data.WorkingDirectory = value; } }
    }

    internal class Trigger : ITrigger
    {
        protected readonly TriggerData Data;

        protected Trigger(TriggerData data) { Data = data; }

        public static ITrigger Wrap(TriggerData data)
        {
            switch (data.Type)
            {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME: return new TimeTrigger(data);
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY: return new DailyTrigger(data);
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY: return new WeeklyTrigger(data);
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY: return new MonthlyTrigger(data);
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW: return new MonthlyDOWTrigger(data);
            }
            return null;
        }

        public _TASK_TRIGGER_TYPE2 Type { get { return Data.Type; } }
        public string Id { get { return Data.Id; } set { Data.Id = value; } }
        public string StartBoundary { get { return Data.StartBoundary; } set { Data.StartBoundary = value; } }
        public string EndBoundary { get { return Data.EndBoundary; } set { Data.EndBoundary = value; } }
        public bool Enabled { get { return Data.Enabled; } set { Data.Enabled = value; } }
    }

    internal class TimeTrigger : Trigger, ITimeTrigger
    {
        public TimeTrigger(TriggerData data) : base(data) { }
        public string RandomDelay { get { return Data.RandomDelay; } set { Data.RandomDelay = value; } }
    }

    internal class DailyTrigger : Trigger, IDailyTrigger
    {
        public DailyTrigger(TriggerData data) : base(data) { }
        public short DaysInterval { get { return Data.DaysInterval; } set { Data.DaysInterval = CheckInterval(value); } }

        internal static short CheckInterval(short value)
        {
            if (value < 1)
                throw new ArgumentException("The value is out of range.", "value");
            return value;
        }
    }

    internal class WeeklyTrigger : Trigger, IWeeklyTrigger
    {
        public WeeklyTrigger(TriggerData data) : base(data) { }
        public short DaysOfWeek { get { return Data.DaysOfWeek; } set { Data.DaysOfWeek = value; } }
        public short WeeksInterval { get { return Data.WeeksInterval; } set { Data.WeeksInterval = DailyTrigger.CheckInterval(value); } }
    }

    internal class MonthlyTrigger : Trigger, IMonthlyTrigger
    {
        public MonthlyTrigger(TriggerData data) : base(data) { }
        public int DaysOfMonth { get { return Data.DaysOfMonth; } set { Data.DaysOfMonth = value; } }
        public short MonthsOfYear { get { return Data.MonthsOfYear; } set { Data.MonthsOfYear = value; } }
        public bool RunOnLastDayOfMonth { get { return Data.RunOnLastDayOfMonth; } set { Data.RunOnLastDayOfMonth = value; } }
    }

    internal class MonthlyDOWTrigger : Trigger, IMonthlyDOWTrigger
    {
        public MonthlyDOWTrigger(TriggerData data) : base(data) { }
        public short DaysOfWeek { get { return Data.DaysOfWeek; } set { Data.DaysOfWeek = value; } }
        public short WeeksOfMonth { get { return Data.WeeksOfMonth; } set { Data.WeeksOfMonth = value; } }
        public short MonthsOfYear { get { return Data.MonthsOfYear; } set { Data.MonthsOfYear = value; } }
        public bool RunOnLastWeekOfMonth { get { return Data.RunOnLastWeekOfMonth; } set { Data.RunOnLastWeekOfMonth = value; } }
    }
}
