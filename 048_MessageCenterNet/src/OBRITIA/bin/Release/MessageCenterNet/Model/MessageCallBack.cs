using MessageCenterNet.Interface;
using System;

namespace MessageCenterNet.Model
{
    /// <summary>
    /// Класс обратной связи от службы к клиенту подключения
    /// </summary>
    public class MessageCallBack : IMessageCallBack
    {
        /// <summary>
        /// Событие вызова метода клиенту при переходе от сервиса
        /// </summary>
        public event EventHandler EventActivate;

        /// <summary>
        /// Метод вызова события активации
        /// </summary>
        public void Activate()
        {
            if (EventActivate != null)
                EventActivate(null, null);
        }
    }
}
