using MessageCenterNet.Enum;
using System.ServiceModel;

namespace MessageCenterNet.Interface
{
    /// <summary>
    /// Интерфесц связи клиент/сервер служебного окна по обработке ошибок
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IMessageCallBack))]
    public interface IMessageService
    {
        /// <summary>
        /// Методы контракта "Ping-а" сервиса
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        bool Ping();

        /// <summary>
        /// Методы контракта отправки сообщения:
        /// .1 - Тип сообщения
        /// .2 - Заголовок
        /// .3 - Описание
        /// .4 - Имя файла запускаемого процесса
        /// .5 - Аргументы запускаемого процесса
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        void SendMessage(MessageType type, string title, string description, string processPath, string processArguments);
    }
}
