using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrineLia;

namespace OBRITIA
{
    /// <summary>One line of the backup/restore log.</summary>
    public class LogInfo
    {
        public DateTime Time { get; set; }
        public TypeLogMessage TypeLogMessage { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return string.Format("{0:G} [{1}] {2}", Time, TypeLogMessage, Message);
        }
    }

    /// <summary>
    /// The log of a backup or restore run (one per process). Lines are kept while IsWrite is set; Save writes the readable
    /// MCBackup.log / MCRestore log, SaveReadFormat/LoadReadFormat carry the lines of a helper child process to its parent.
    /// </summary>
    public class Log : Notify
    {
        private static readonly Log s_instance = new Log();
        private readonly object m_sync = new object();
        private LogInfo m_lastInfo;

        private Log()
        {
            Logs = new List<LogInfo>();
        }

        public static Log Instance
        {
            get { return s_instance; }
        }

        public bool IsWrite { get; set; }

        public List<LogInfo> Logs { get; private set; }

        public LogInfo LastInfo
        {
            get { return m_lastInfo; }
            private set
            {
                m_lastInfo = value;
                OnPropertyChanged(() => LastInfo);
            }
        }

        public void Write(string message, TypeLogMessage type = TypeLogMessage.Info, TypeOrderLogMessage order = TypeOrderLogMessage.Last)
        {
            var info = new LogInfo { Time = DateTime.Now, TypeLogMessage = type, Message = message };
            if (IsWrite)
            {
                lock (m_sync)
                {
                    if (order == TypeOrderLogMessage.First)
                        Logs.Insert(0, info);
                    else
                        Logs.Add(info);
                }
            }
            LastInfo = info;
        }

        /// <summary>The readable log.</summary>
        public void Save(string fileName)
        {
            lock (m_sync)
                File.WriteAllLines(fileName, Logs.Select(l => l.ToString()).ToArray(), Encoding.UTF8);
        }

        /// <summary>The log as a helper process hands it back: type, ticks and message, tab-separated, one line each.</summary>
        public void SaveReadFormat(string fileName)
        {
            lock (m_sync)
                File.WriteAllLines(fileName, Logs.Select(l => string.Format("{0}\t{1}\t{2}", l.TypeLogMessage, l.Time.Ticks,
                    (l.Message ?? "").Replace("\r", " ").Replace("\n", " "))).ToArray(), Encoding.UTF8);
        }

        /// <summary>Appends the lines a helper process saved with SaveReadFormat.</summary>
        public void LoadReadFormat(string fileName)
        {
            foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                string[] parts = line.Split(new[] { '\t' }, 3);
                TypeLogMessage type;
                long ticks;
                if (parts.Length == 3 && Enum.TryParse(parts[0], out type) && long.TryParse(parts[1], out ticks))
                {
                    var info = new LogInfo { Time = new DateTime(ticks), TypeLogMessage = type, Message = parts[2] };
                    lock (m_sync)
                        Logs.Add(info);
                    LastInfo = info;
                }
            }
        }
    }
}
