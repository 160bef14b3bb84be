using MessageCenterNet.Enum;
using MessageCenterNet.Interface;
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Security;

namespace MessageCenterNet.Model
{
    /// <summary>
    /// Сервис центра сообщений: принимает сообщения клиентов в общий список
    /// (вызовы идут не в потоке окна, окно само переносит изменения в свой поток)
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, UseSynchronizationContext = false)]
    public class MessageCenterService : IMessageService
    {
        /// <summary>
        /// Проверка доступности сервиса
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        /// <summary>
        /// Приём сообщения; обратная связь - канал сессии клиента
        /// </summary>
        public void SendMessage(MessageType type, string title, string description, string processPath, string processArguments)
        {
            // сообщение (и процесс для запуска) - только от пользователя центра
            var caller = ServiceSecurityContext.Current;
            if (caller != null && caller.WindowsIdentity.User != WindowsIdentity.GetCurrent().User)
                throw new SecurityAccessDeniedException();

            Messages.Instance.Add(new Message
            {
                CreateMessage = DateTime.Now,
                Type = type,
                Title = title,
                Description = description,
                ProcessPath = processPath,
                ProcessArguments = processArguments,
                Activated = OperationContext.Current != null ? OperationContext.Current.GetCallbackChannel<IMessageCallBack>() : null
            });
        }
    }
}
