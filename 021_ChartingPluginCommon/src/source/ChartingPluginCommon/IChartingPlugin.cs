using System;

namespace ChartingPlugin
{
    /// <summary>
    /// Основная реализация плагина.
    /// </summary>
    public interface IChartingPlugin : IDisposable
    {
        /// <summary>
        /// Вызывается при загрузке плагина.
        /// </summary>
        /// <param name="_host">Хост плагина.</param>
        void Initialize(IChartPluginHost _host);

        /// <summary>
        /// Вызывается при удалении плагина.
        /// </summary>
        void UnInitialize();

        /// <summary>
        /// Вызывается при добавлении нового инструмента.
        /// </summary>
        /// <param name="_val">Добавляемый инструмент.</param>
        void AddInstrument(SymbolObject _val);

        /// <summary>
        /// Вызывается при удалении инструмента.
        /// </summary>
        /// <param name="_id">ID инструмента.</param>
        void RemoveInstrument(IntPtr _id);

        /// <summary>
        /// Вызывается при формировании копии чарта.
        /// </summary>
        /// <param name="data_number">Номер потока данных.</param>
        /// <returns>Объект, сохраняющий информацию плагина для копии графика.</returns>
        object CreateSnapshot(int data_number);

        /// <summary>
        /// Возвращает доп. информацию об инструменте по его ID.
        /// </summary>
        /// <param name="_id">ID инструмента.</param>
        /// <returns>Дополнительная информация об инструменте.</returns>
        IPerSymbolPlugin this[IntPtr _id]
        {
            get;
        }

        /// <summary>
        /// Возвращает окно свойств плагина, привязанное к инструменту.
        /// </summary>
        /// <param name="_id">ID инструмента.</param>
        /// <returns>Окно свойств</returns>
        IPropertiesWnd InstrumentProperties(IntPtr _id);

        /// <summary>
        /// Сохраняет состояние плагина.
        /// </summary>
        string Save();

        /// <summary>
        /// Восстанавливает состояние плагина.
        /// </summary>
        void Load(string _from);
    }
}
