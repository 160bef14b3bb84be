using MessageCenterNet.Enum;
using MessageCenterNet.Interface;
using System;

namespace MessageCenterNet.Model
{
    /// <summary>
    /// Сообщение центра сообщений
    /// </summary>
    public class Message : IMessage
    {
        /// <summary>
        /// Дата создания сообщения
        /// </summary>
        public DateTime CreateMessage { get; set; }

        /// <summary>
        /// Заголовок сообщения
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Описание сообщения
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Имя файла запускаемого процесса
        /// </summary>
        public string ProcessPath { get; set; }

        /// <summary>
        /// Аргументы запускаемого процесса
        /// </summary>
        public string ProcessArguments { get; set; }

        /// <summary>
        /// Обратная связь с отправителем (канал сессии клиента)
        /// </summary>
        public IMessageCallBack Activated { get; set; }

        /// <summary>
        /// Тип сообщения
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public Message()
        {
            CreateMessage = DateTime.Now;
            Type = MessageType.Info;
        }
    }
}
