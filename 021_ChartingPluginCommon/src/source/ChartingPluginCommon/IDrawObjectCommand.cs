namespace ChartingPlugin
{

    /// <summary>
    /// Элемент контекстного меню заголовков окон плагинов в чарте.
    /// </summary>
    public interface IDrawObjectCommand
    {
        /// <summary>
        /// Заголовок пункта.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Подсказка для пункта.
        /// </summary>
        string Description
        {
            get;
        }

        /// <summary>
        /// Является ли пункт выбранным по умолчанию.
        /// </summary>
        bool IsDefault
        {
            get;
        }

        /// <summary>
        /// Вызывает ссылку на функцию, выбранную при создании объекта.
        /// </summary>
        void Execute();
    }
}
