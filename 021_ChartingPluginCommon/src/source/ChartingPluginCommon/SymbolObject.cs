using PowerLanguage;

namespace ChartingPlugin
{
    /// <summary>
    /// Реализует обёртку над <see cref="Symbol"/>, предоставляет события, когда 
    /// состояние данных, предоставленных объекту Symbol, меняется.
    /// </summary>
    public sealed class SymbolObject
    {
        /// <summary>
        /// Делегат, вызываемый при изменении свойства Symbol.
        /// </summary>
        /// <param name="_new">Новый символ.</param>
        public delegate void TSymbolChanged(Symbol _new);

        /// <summary>
        /// События, возникающие при изменении свойства <see cref="Symbol"/>.
        /// </summary>
        public event TSymbolChanged SymbolChanged;

        /// <summary>
        /// События, возникающие при загрузке исторических данных с сервера.
		/// </summary>
		public event System.EventHandler HistoryLoaded;

        /// <summary>
        /// События, возникающие при начале обновления истории.
		/// </summary>
		public event System.EventHandler ReloadStart;

        /// <summary>
        /// События, возникающие при конце обновления истории.
		/// </summary>
		public event System.EventHandler ReloadEnd;

        /// <summary>
        /// Событие, возникающие при добавлении новой real-time свечи.
        /// </summary>
        public event System.EventHandler NewRTBar;

        /// <summary>
        /// Событие, возникающие при обновлении данных последней свечи.
        /// </summary>
        public event System.EventHandler UpdateRTBar;

        /// <summary>
        /// Событие, возникающие при готовности данных для воспроизведения.
        /// </summary>
        public event System.EventHandler PlayBackExist;

        /// <summary>
        /// Уведомляет об изменении символа.
        /// </summary>
        public void FireSymbolChanged()
        {
            if (SymbolChanged != null)
                SymbolChanged(Symbol);
        }

        /// <summary>
        /// Уведомляет о произошедшей загрузке истории.
        /// </summary>
		public void FireHistoryLoaded()
		{
			if (HistoryLoaded != null)
				HistoryLoaded(this, System.EventArgs.Empty);
		}

        /// <summary>
        /// Уведомляет о начале обновления истории.
        /// </summary>
		public void FireReloadStart()
		{
			if (ReloadStart != null)
				ReloadStart(this, System.EventArgs.Empty);
		}

        /// <summary>
        /// Уведомляет о конце обновления истории.
        /// </summary>
		public void FireReloadEnd()
		{
			if (ReloadEnd != null)
				ReloadEnd(this, System.EventArgs.Empty);
		}

        /// <summary>
        /// Уведомляет о создании новой real-time свечи.
        /// </summary>
        public void FireNewRTBar()
        {
            if (NewRTBar != null)
                NewRTBar(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Уведомляет об обновлении данных последней свечи.
        /// </summary>
        public void FireUpdateRTBar()
        {
            if (UpdateRTBar != null)
                UpdateRTBar(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Готовность данных для воспроизведения.
        /// </summary>
        public void FirePlayBackExist()
        {
            if (PlayBackExist != null)
                PlayBackExist(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Возвращает ссылку на символ (<see cref="Symbol"/>), который хранится в обёртке.
        /// </summary>
        public Symbol Symbol
        {
            get;
            set;
        }

        /// <summary>
        /// Возвращает уникальный ID символа.
        /// </summary>
        public System.IntPtr ID
        {
            get { return Symbol.ID; }
        }
    }
}
