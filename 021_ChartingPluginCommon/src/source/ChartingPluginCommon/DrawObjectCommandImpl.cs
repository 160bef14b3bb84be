namespace ChartingPlugin
{
    /// <summary>
    /// Элемент контекстного меню заголовков окон плагинов в чарте.
    /// </summary>
    public class DrawObjectCommandImpl : IDrawObjectCommand
    {
        private readonly System.Action m_func;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="mFunc">Функция, вызываемая при выборе пункта контекстного меню.</param>
        /// <param name="name">Заголовок.</param>
        /// <param name="description">Подсказка.</param>
        /// <param name="isDefault">Является ли пункт жирным, отображаяющий команду по умолчанию.</param>
        public DrawObjectCommandImpl(System.Action mFunc,
                                     string name,
                                     string description,
                                     bool isDefault)
        {
            m_func = mFunc;
            Name = name;
            Description = description;
            IsDefault = isDefault;
        }

        /// <summary>
        /// Заголовок пункта.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Подсказка для пункта.
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Является ли пункт выбранным по умолчанию.
        /// </summary>
        public bool IsDefault
        {
            get;
            private set;
        }

        /// <summary>
        /// Вызывает ссылку на функцию, выбранную при создании объекта.
        /// </summary>
        public void Execute()
        {
            m_func();
        }
    }
}
