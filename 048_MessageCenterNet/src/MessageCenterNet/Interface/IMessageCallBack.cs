using System.ServiceModel;

namespace MessageCenterNet.Interface
{
    /// <summary>
    /// Обратная связь от сервиса к клиенту
    /// </summary>
    public interface IMessageCallBack
    {
        /// <summary>
        /// Методы контракта вызова клиенту, т.к. однонаправленный обмен - IsOneWay = true (обязательный, т.к. иначе ошибка)
        /// Вызов метода клиентом при переходе на окно
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Activate();
    }
}
