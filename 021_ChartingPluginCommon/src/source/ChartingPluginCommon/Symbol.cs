using PowerLanguage;

namespace ChartingPlugin
{
    /// <summary>
    /// Информация о инструменте.
    /// </summary>
    public sealed class Symbol
    {
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="id"><see cref="ID"/></param>
        /// <param name="settings"><see cref="Settings"/></param>
        /// <param name="sessions"><see cref="Sessions"/></param>
        /// <param name="_data_stream"><see cref="DataStream"/></param>
        public Symbol(System.IntPtr id, IInstrumentSettings settings, IROList<SessionObject> sessions, int _data_stream)
        {
            ID = id;
            DataStream = _data_stream;
            Settings = settings;
            Sessions = sessions;
        }

        /// <summary>
        /// Объект, описывающий поток данных по инструменту, выбранными настройками.
        /// </summary>
        public int DataStream
        {
            get;
            private set;
        }

        /// <summary>
        /// Возвращает уникальный идентификатор инструмента.
        /// </summary>
        public System.IntPtr ID
        {
            get;
            private set;
        }

        /// <summary>
        /// Настройки инструмента.
        /// </summary>
        public IInstrumentSettings Settings
        {
            get;
            private set;
        }

        /// <summary>
        /// Возвращает перечень сессий (дата открытия и дата закрытия).
        /// </summary>
        public IROList<SessionObject> Sessions
        {
            get;
            private set;
        }

        /// <summary>
        /// Параметры для запроса данных о рынке, построенные по текущим настройкам инструмента.
        /// </summary>
        public InstrumentDataRequest Request
        {
            get { return new InstrumentDataRequest(Settings, Settings.Resolution, Settings.Request); }
        }

        private PriceCtx m_ctx;
        public PriceCtx Ctx
        {
            get { return m_ctx ?? (m_ctx = new PriceCtx(Settings)); }
        }

        /// <summary>
        /// Обновить настройки. ПРИМЕЧАНИЕ: настройки <paramref name="settings"/> должны представлять ту же ценную бумагу, что и <see cref="Settings"/>.
        /// </summary>
        public void UpdateSettings(IInstrumentSettings settings)
        {
            Settings = settings;
        }
    }
}
