using MessageCenterNet.Enum;
using System;
using System.ServiceModel;

namespace MessageCenterNet.Interface
{
    /// <summary>
    /// Интерфейс сообщений
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Дата создания сообщения
        /// </summary>
        DateTime CreateMessage { get; set; }

        /// <summary>
        /// Заголовок сообщения
        /// </summary>
        string Title { get; set; }
        
        /// <summary>
        /// Описание сообщения
        /// </summary>
        string Description { get; set; }
        
        /// <summary>
        /// Имя файла запускаемого процесса
        /// </summary>
        string ProcessPath { get; set; }
        
        /// <summary>
        /// Аргументы запускаемого процесса
        /// </summary>
        string ProcessArguments { get; set; }

        /// <summary>
        /// Возможность вызова "активации" родительского приложения
        /// </summary>
        IMessageCallBack Activated { get; set; }
        
        /// <summary>
        /// Тип сообщения
        /// </summary>
        MessageType Type { get; set; }
    }
}
