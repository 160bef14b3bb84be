using IxteTo.GuidsDefinitions;
using MessageCenterNet.Enum;
using MessageCenterNet.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Threading;

namespace MessageCenterNet.Model
{
    /// <summary>
    /// Клиент центра сообщений: отправка сообщения сервису MessageCenterNet.exe текущего пользователя
    /// </summary>
    public static class MessageCenterClient
    {
        #region Fields
        /// <summary>
        /// Переменная окружения с портом: если задана, сервис и клиенты работают по net.tcp://127.0.0.1:порт
        /// вместо net.pipe (Mono не передаёт дуплексный канал по net.pipe)
        /// </summary>
        public const string TcpPortVariable = "MESSAGECENTERNET_TCP_PORT";

        /// <summary>
        /// Ожидание запуска центра сообщений, сек
        /// </summary>
        private const int RunWaitSeconds = 10;

        /// <summary>
        /// Ожидание закрытия сессии (локально - миллисекунды; Mono не завершает закрытие net.tcp-сессии, тогда - обрыв)
        /// </summary>
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Открытые сессии, ожидающие обратной связи от центра
        /// </summary>
        private static readonly List<CallBackSession> callBackSessions = new List<CallBackSession>();
        #endregion Fields

        #region Methods
        /// <summary>
        /// Адрес сервиса центра сообщений текущего пользователя
        /// </summary>
        public static Uri GetServiceAddress()
        {
            var name = string.Format("{0}{1}", GUIDS.CLSID_MessageCenterNet, Regex.Replace(WindowsIdentity.GetCurrent().Name, @"[^\p{L}0-9]", ""));

            int port;
            if (int.TryParse(Environment.GetEnvironmentVariable(TcpPortVariable), out port) && port > 0)
                return new Uri(string.Format("net.tcp://127.0.0.1:{0}/{1}", port, name));

            return new Uri(string.Format("net.pipe://localhost/{0}", name));
        }

        /// <summary>
        /// Привязка для адреса сервиса (одна и та же у сервиса и клиентов): защита транспорта с учётной записью Windows,
        /// сервис принимает сообщения только своего пользователя (Mono защиту не передаёт)
        /// </summary>
        public static Binding GetServiceBinding(Uri address)
        {
            Binding binding;
            if (address.Scheme == Uri.UriSchemeNetTcp)
                binding = new NetTcpBinding(SecurityMode.Transport);
            else
                binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);

            // сессия с обратной связью живёт, пока пользователь не закроет сообщение
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            return binding;
        }

        /// <summary>
        /// Отправка сообщения без обратной связи
        /// </summary>
        /// <param name="isRunMessageCenter">запустить центр сообщений, если он не запущен</param>
        public static bool SendMessage(MessageType type, string title, string text, string processPath, string processArguments, bool isRunMessageCenter)
        {
            return SendMessageService(type, title, text, processPath, processArguments, null, isRunMessageCenter);
        }

        /// <summary>
        /// Отправка сообщения сервису центра сообщений
        /// </summary>
        /// <param name="callBack">обратная связь: вызывается, когда пользователь активирует сообщение</param>
        /// <param name="isRunMessageCenter">запустить центр сообщений, если он не запущен</param>
        /// <returns>сообщение передано</returns>
        public static bool SendMessageService(MessageType type, string title, string text, string processPath = null, string processArguments = null,
                                              IMessageCallBack callBack = null, bool isRunMessageCenter = true)
        {
            try
            {
                var address = GetServiceAddress();
                var session = CallBackSession.Connect(address, callBack);

                if (session == null && isRunMessageCenter && RunMessageCenter())
                {
                    DateTime timeWait = DateTime.Now.AddSeconds(RunWaitSeconds);
                    while (session == null && DateTime.Now < timeWait)
                    {
                        Thread.Sleep(500);
                        session = CallBackSession.Connect(address, callBack);
                    }
                }

                if (session == null)
                {
                    Trace.TraceWarning("MessageCenterNet: service {0} is not available, message '{1}' is not sent", address, title);
                    return false;
                }

                session.Service.SendMessage(type, title, text, processPath, processArguments);

                if (callBack != null)
                    session.Keep();
                else
                    session.Close();

                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Запуск центра сообщений (этой сборки)
        /// </summary>
        private static bool RunMessageCenter()
        {
            try
            {
                var path = typeof(MessageCenterClient).Assembly.Location;
                return Process.Start(new ProcessStartInfo(path) { UseShellExecute = false }) != null;
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
                return false;
            }
        }
        #endregion Methods

        #region CallBackSession
        /// <summary>
        /// Сессия с сервисом; передаёт обратную связь отправителю и закрывается после неё
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        private class CallBackSession : IMessageCallBack
        {
            private IMessageCallBack callBack;
            private DuplexChannelFactory<IMessageService> factory;

            public IMessageService Service { get; private set; }

            /// <summary>
            /// Подключение к сервису с проверкой (Ping); null - сервис не отвечает
            /// </summary>
            public static CallBackSession Connect(Uri address, IMessageCallBack callBack)
            {
                var session = new CallBackSession { callBack = callBack };
                try
                {
                    session.factory = new DuplexChannelFactory<IMessageService>(new InstanceContext(session), GetServiceBinding(address), new EndpointAddress(address));
                    session.Service = session.factory.CreateChannel();
                    ((IClientChannel)session.Service).Open();

                    if (session.Service.Ping())
                        return session;
                }
                catch (Exception)
                {
                }

                session.Close();
                return null;
            }

            /// <summary>
            /// Держать сессию открытой до обратной связи или разрыва
            /// </summary>
            public void Keep()
            {
                lock (callBackSessions)
                    callBackSessions.Add(this);

                var channel = (ICommunicationObject)Service;
                channel.Faulted += (s, e) => Close();
                channel.Closed += (s, e) => Close();
            }

            public void Activate()
            {
                if (callBack != null)
                    callBack.Activate();

                ThreadPool.QueueUserWorkItem(_ => Close());
            }

            public void Close()
            {
                lock (callBackSessions)
                    callBackSessions.Remove(this);

                foreach (var obj in new ICommunicationObject[] { Service as ICommunicationObject, factory })
                {
                    if (obj == null || obj.State == CommunicationState.Closed)
                        continue;
                    try
                    {
                        if (obj.State == CommunicationState.Faulted)
                            obj.Abort();
                        else
                            obj.Close(CloseTimeout);
                    }
                    catch (Exception)
                    {
                        obj.Abort();
                    }
                }
            }
        }
        #endregion CallBackSession
    }
}
