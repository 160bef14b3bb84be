using System.Runtime.InteropServices;
using System;

namespace BittrexServerProxy
{
    /// <summary>
    /// Connection state enum
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnected = 1,

        /// <summary>
        /// Connecting
        /// </summary>
        Connecting = 1 << 1,

        /// <summary>
        /// Reconnecting
        /// </summary>
        ReConnecting = 1 << 2,

        /// <summary>
        /// Connected
        /// </summary>
        Connected = 1 << 3,
        Reconnecting = ReConnecting
    }

    /// <summary>
    /// Интерфейс подключения
    /// </summary>
    public interface IConnector
    {
        /// <summary>
        /// Подключиться
        /// </summary>
        /// <param name="loginParam">Параметры авторизации</param>
        /// <remarks>CONNECT</remarks>
        void Connect(LoginParams loginParam);

        /// <summary>
        /// Отключиться
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Состояние соединения
        /// </summary>
        ConnectionState State { get; }

        /// <summary>
        /// Событие переключения состояния
        /// </summary>
        /// <remarks>EVENT OF TOGGLE OVER</remarks>
        event TConnectionStateChanged ConnectionStateChanged;
    }

    /// <summary>
    /// Запрос инфо
    /// </summary>
    /// <remarks>REQUEST ABOUT INFORMATION</remarks>
    [Serializable]
    public class SymbolRequest : IEquatable<SymbolRequest>, ICloneable<SymbolRequest>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <remarks>CONSTRUCTOR</remarks>
        public SymbolRequest(string symbol)
        {
            Symbol = symbol.ToUpper();
        }

        /// <summary>
        /// Инструмент
        /// </summary>
        /// <remarks>INSTRUMENT</remarks>
        public string Symbol { get; private set; }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SymbolRequest other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(other.Symbol, Symbol);
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is SymbolRequest && Equals((SymbolRequest) obj);
        }

        /// <summary>
        /// Хэш-код
        /// </summary>
        /// <returns>Хэш-код</returns>
        public override int GetHashCode()
        {
            return Symbol.GetHashCode();
        }

        /// <summary>
        /// ==
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(SymbolRequest left, SymbolRequest right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// !=
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(SymbolRequest left, SymbolRequest right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Copy
        /// </summary>
        /// <returns>Copy</returns>
        public virtual SymbolRequest Clone()
        {
            return new SymbolRequest(Symbol);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// To String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}", Symbol);
        }
    }

    /// <summary>
    /// Поле 
    /// </summary>
    /// <remarks>FIELD</remarks>
    public enum FieldType
    {
        /// <summary>
        /// Bid
        /// </summary>
        Bid = 1,
        /// <summary>
        /// Trade
        /// </summary>
        Trade = 1 << 1,
        /// <summary>
        /// Ask
        /// </summary>
        Ask = 1 << 2,
        Last = Trade, RT_LAST = Trade, RT_ASK = Ask, RT_BID = Bid
    }

    /// <summary>
    /// Запрос инфо по названию инструмента
    /// </summary>
    /// <remarks>REQUEST ABOUT INSTRUMENT BY NAME</remarks>
    [Serializable]
    public class RTSymbolRequest : SymbolRequest, ICloneable<RTSymbolRequest>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="feed">Лента</param>
        /// <remarks>CONSTRUCTOR</remarks>
        public RTSymbolRequest(string symbol, FieldType feed)
            : base(symbol)
        {
            Field = feed;
        }

        /// <summary>
        /// Event WAYS
        /// </summary>
        /// <remarks>EVENT SIDE</remarks>
        public FieldType Field { get; set; }

        /// <summary>
        /// Копия
        /// </summary>
        /// <returns>Копия</returns>
        /// <remarks>COPY</remarks>
        public new RTSymbolRequest Clone()
        {
            return new RTSymbolRequest(Symbol, Field);
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", base.ToString(), Field);
        }
    }

    /// <summary>
    /// Предоставляет доступ к настройкам БЕЗ авторизации
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Показать
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        bool ShowProperties(out SettingsDataFeed settings, out string error);

        /// <summary>
        /// Установить параметры
        /// </summary>
        /// <param name="settings"></param>
        void SetProperties(SettingsDataFeed settings);
    }
    
    /// <summary>
    /// Интерфейс MarketData
    /// </summary>
    public interface IMarketData
    {
        /// <summary>
        /// Быстрый список инструментов
        /// </summary> 
        string[] InstrumentsList(out bool hazError, out string error);

        /// <summary>
        /// Подписаться на RT
        /// </summary> 
        void SubscribeToRT(RTSymbolRequest _request, TOnRealTime _sink);

        /// <summary>
        /// Отписаться от RT
        /// </summary>
        void UnSubscribeFromRT(RTSymbolRequest _request, TOnRealTime _sink);

        /// <summary>
        /// Подписаться на DOM
        /// </summary>
        void SubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink);

        /// <summary>
        /// Отписаться от DOM
        /// </summary>
        void UnSubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink);

        /// <summary>
        /// Подписаться на INFO
        /// </summary>
        void SubscribeSL(SymbolRequest _request, TOnStatusLine _sink);

        /// <summary>
        /// Отписаться от INFO
        /// </summary>
        void UnSubscribeSL(SymbolRequest _request, TOnStatusLine _sink);

        /// <summary>
        /// Индикатор истории
        /// </summary>
        void LoadData(HDataRequest _params, TOnHistory _sink);

        /// <summary>
        /// Остановить индикатор истории
        /// </summary>
        void StopLoadData(HDataRequest _params, TOnHistory _sink);
    }

    /// <summary>
    /// Коннектор
    /// </summary>
    public delegate void TConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state, string message);

    /// <summary>
    /// COMMON SINK BINARY
    /// </summary>
    /// <param name="data"></param>
    public delegate void TOnHistory(byte[] data, int Id);

    /// <summary>
    /// COMMON SINK BINARY
    /// </summary>
    /// <param name="data"></param>
    public delegate void TOnDOM(byte[] data);

    /// <summary>
    /// COMMON SINK BINARY 
    /// </summary>
    /// <param name="data"></param>
    public delegate void TOnRealTime(byte[] data);

    /// <summary>
    /// COMMON SINK BINARY
    /// </summary>
    /// <param name="data"></param>
    public delegate void TOnStatusLine(byte[] data);

    public interface ICloneable<T> : ICloneable
    {
        new T Clone();
    }

    
    /// <summary>
    /// Класс доступа к серверу
    /// </summary>
    public interface IServerAccessor : IDisposable
    {
        /// <summary>
        /// По умолчанию для локального
        /// </summary>
        IBittrexServer DefaultServer { get; }

        /// <summary>
        /// Сервер
        /// </summary>
        IBittrexServer Server(LoginParams pluginParams);
    }


    /// <summary>
    /// Контейнер для активации доступа к серверу
    /// </summary>
    interface IActivator : IDisposable
    {
        IBittrexServer Server { get;  }
    }

    /// <summary>
    /// IKernel
    /// </summary>
    public interface IBittrexServer: IDisposable
    {
        /// <summary>
        /// Настройки без авторизации
        /// </summary>
        ISettings Settings { get; }

        /// <summary>
        /// Интерфейс соединения
        /// </summary>
        /// <remarks>INTERFEJS CONNECTA</remarks>
        IConnector Connection { get;}

        /// <summary>
        /// Рыночные данные
        /// </summary>
        IMarketData MarketData { get;}
    }
}

[ComImport]
[Guid("779bda5e-cc72-4da3-8311-8a804ac5132b")]
interface IBittrexServerHost
{
    /// <summary>
    /// Имя порта
    /// </summary>
    [DispId(1)]
    string PortName { [return: MarshalAs(UnmanagedType.BStr)] get; }
}
