namespace ChartingPlugin
{
    /// <summary>
    /// Дополнительная информация об инструменте.
    /// </summary>
    public interface IPerSymbolPlugin
    {
        /// <summary>
        /// Окно свойств для индикатора.
        /// </summary>
        IPropertiesWnd Properties
        {
            get;
        }

        /// <summary>
        /// Видимы ли свойства на чарте.
        /// </summary>
        bool Visible
        {
            get;
            set;
        }
    }
}
