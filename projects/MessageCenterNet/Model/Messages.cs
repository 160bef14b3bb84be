using BrineLia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace MessageCenterNet.Model
{
    /// <summary>
    /// Список сообщений центра (один на процесс)
    /// </summary>
    public class Messages : Notify
    {
        #region Fields
        private static readonly Messages _Instance = new Messages();
        private readonly object synkMessages = new object();
        private List<Message> _AllMessages = new List<Message>();
        #endregion Fields

        #region Properties
        /// <summary>
        /// Экземпляр списка
        /// </summary>
        public static Messages Instance { get { return _Instance; } }

        /// <summary>
        /// Все сообщения (снимок: при каждом изменении заменяется новым списком)
        /// </summary>
        public IList<Message> AllMessages
        {
            get { lock (synkMessages) { return _AllMessages; } }
        }
        #endregion Properties

        #region Constructors
        private Messages()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Добавление сообщения
        /// </summary>
        public void Add(Message msg)
        {
            lock (synkMessages)
            {
                _AllMessages = new List<Message>(_AllMessages) { msg };
            }
            OnPropertyChanged(() => AllMessages);
        }

        /// <summary>
        /// Удаление сообщения
        /// </summary>
        public void Remove(Message msg)
        {
            lock (synkMessages)
            {
                if (!_AllMessages.Contains(msg))
                    return;
                _AllMessages = _AllMessages.Where(m => m != msg).ToList();
            }
            OnPropertyChanged(() => AllMessages);
        }

        /// <summary>
        /// Активация сообщения пользователем: запуск процесса сообщения, обратная связь отправителю, удаление
        /// </summary>
        public void Activate(Message msg)
        {
            if (!string.IsNullOrWhiteSpace(msg.ProcessPath))
            {
                try
                {
                    Process.Start(msg.ProcessPath, msg.ProcessArguments ?? string.Empty);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
                }
            }

            // отправитель без обратной связи закрыл свою сессию сразу после отправки
            var channel = msg.Activated as ICommunicationObject;
            if (msg.Activated != null && (channel == null || channel.State == CommunicationState.Opened))
            {
                try
                {
                    msg.Activated.Activate();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
                }
            }

            Remove(msg);
        }
        #endregion Methods
    }
}
