using System.Windows.Forms;

namespace ChartingPlugin
{
    /// <summary>
    /// Заголовок окна, плагинов отображаемый в чарте (полоса цен, торговая метка и т.д.).
    /// </summary>
    public interface IDrawObject
    {
        /// <summary>
        /// Вызывается когда мышь зажата над торговой меткой.
        /// </summary>
        /// <param name="_btn">Кнопка мыши.</param>
        /// <param name="hWnd">Чарт.</param>
        /// <param name="x">Координата X.</param>
        /// <param name="y">Координата Y.</param>
        void OnButtonDown(MouseButtons _btn, System.IntPtr hWnd, int x, int y);

        /// <summary>
        /// Вызывается когда кнопка мыши, зажатая над торговой меткой, отпущена.
        /// </summary>
        /// <param name="_btn">Кнопка мыши.</param>
        /// <param name="hWnd">Чарт.</param>
        /// <param name="x">Координата X.</param>
        /// <param name="y">Координата Y.</param>
        void OnButtonUp(MouseButtons _btn, System.IntPtr hWnd, int x, int y);

        /// <summary>
        /// Вызывается при щелчке над торговой меткой.
        /// </summary>
        /// <param name="_btn">Кнопка мыши.</param>
        /// <param name="hWnd">Чарт.</param>
        /// <param name="x">Координата X.</param>
        /// <param name="y">Координата Y.</param>
        void OnClick(MouseButtons _btn, System.IntPtr hWnd, int x, int y);

        /// <summary>
        /// вызывается при двойном щелчке над торговой меткой.
        /// </summary>
        /// <param name="_btn">Кнопка мыши.</param>
        /// <param name="hWnd">Чарт.</param>
        /// <param name="x">Координата X.</param>
        /// <param name="y">Координата Y.</param>
        void OnDblClick(MouseButtons _btn, System.IntPtr hWnd, int x, int y);

        /// <summary>
        /// Вызывается когда мышь перемещается над торговой меткой.
        /// </summary>
        /// <param name="hWnd">Чарт.</param>
        /// <param name="x">Координата X.</param>
        /// <param name="y">Координата Y.</param>
        void OnMove(System.IntPtr hWnd, int x, int y);

        /// <summary>
        /// Вызывается когда мышь покинула торговую метку.
        /// </summary>
        /// <param name="hWnd">Чарт.</param>
        void OnLeave(System.IntPtr hWnd);

        /// <summary>
        /// Отображаемая информация торговой метки.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Производит подсчет кратчайшей дистанции от переданных координат до текущей левой верхней точки торговой метки.
        /// </summary>
        /// <param name="x">Координата X.</param>
        /// <param name="y">Координата Y.</param>
        /// <returns>Расстояние от заданной точки до левой верхней точки торговой метки.</returns>
        double GetDistance(int x, int y);

        /// <summary>
        /// Дополнительная информация, принадлежащие объекту. Может быть null.
        /// </summary>
        object Tag
        {
            get;
            set;
        }

        /// <summary>
        /// Возвращает команды, доступные торговой метке.
        /// </summary>
        IDrawObjectCommand[] Commands
        {
            get;
        }
    }
}
