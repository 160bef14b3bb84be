using PowerLanguage;

namespace ChartingPlugin
{
    /// <summary>
    /// Обёртка для работы с элементами чарта.
    /// </summary>
    public interface IChartPluginHost
    {
        /// <summary>
        /// Получает ссылку на объект, используемый для рисования элементов в чарте указанного символа.
        /// </summary>
        /// <param name="instr">Ссылка на символ, для которого следует получить <see cref="IChartCustomDrawRegistrator"/>.</param>
        /// <returns>Ссылка на объект, реализующий <see cref="IChartCustomDrawRegistrator"/>.</returns>
        IChartCustomDrawRegistrator GetRegistrator(Symbol instr);

        /// <summary>
        /// Добавяет заголовок окна в чарте на указанный инструмент.
        /// </summary>
        /// <param name="instr">Инструмент.</param>
        /// <param name="_obj">Окно.</param>
        void AddDrawObject(Symbol instr, IDrawObject _obj);

        /// <summary>
        /// Удаляет заголовок окна с чарта.
        /// </summary>
        /// <param name="instr">Инструмент.</param>
        /// <param name="_obj">Заголовок окна.</param>
        void RemoveDrawObject(Symbol instr, IDrawObject _obj);

        /// <summary>
        /// Отображает окно свойств плагина, связанного с указанным инструментом.
        /// </summary>
        /// <param name="instr">Инструмент.</param>
        void ShowPropertiesFor(Symbol instr);

        /// <summary>
        /// Выбранный в данный момент в окне чарта заголовок окна плагина.
        /// </summary>
        IDrawObject Selected
        {
            get;
        }
    }
}
