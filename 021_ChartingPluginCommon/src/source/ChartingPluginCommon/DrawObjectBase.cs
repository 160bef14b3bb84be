using System.Windows.Forms;

namespace ChartingPlugin
{
    /// <summary>
    /// Реализация объектов рисования чарта (полоса цен, торговая метка и т.д.),
    /// выступающих в роли заголовков окон плагинов.
    /// </summary>
    public abstract class DrawObjectBase : IDrawObject
    {
        /// <summary>
        /// Событие, возникающие при щелчке окном.
        /// </summary>
        public event MouseEventHandler MouseClick;

        /// <summary>
        /// Событие, возникающие при двойном щелчке окном.
        /// </summary>
        public event MouseEventHandler MouseDoubleClick;

        /// <summary>
        /// Событие, возникающие при позиционировании над окном с нажатой кнопкой мыши.
        /// </summary>
        public event MouseEventHandler MouseDown;

        /// <summary>
        /// Событие, возникающие при перемещении мыши над окном.
        /// </summary>
        public event MouseEventHandler MouseMove;

        /// <summary>
        /// Событие, возникающие при уходе мыши с окна.
        /// </summary>
        public event MouseEventHandler MouseLeave;

        /// <summary>
        /// Событие, возникающие при позиционировании над окном с отжатой кнопкой мыши.
        /// </summary>
        public event MouseEventHandler MouseUp;

        /// <summary>
        /// Вызывает событие <see cref="MouseDown"/>.
        /// </summary>
        void IDrawObject.OnButtonDown(MouseButtons _btn, System.IntPtr hWnd, int x, int y)
        {
            if (MouseDown != null)
                MouseDown(this, new MouseEventArgs(_btn, 0, x, y, 0));
        }

        /// <summary>
        /// Вызывает событие <see cref="MouseUp"/>.
        /// </summary>
        void IDrawObject.OnButtonUp(MouseButtons _btn, System.IntPtr hWnd, int x, int y)
        {
            if (MouseUp != null)
                MouseUp(this, new MouseEventArgs(_btn, 0, x, y, 0));
        }

        /// <summary>
        /// Вызывает событие <see cref="MouseClick"/>.
        /// </summary>
        void IDrawObject.OnClick(MouseButtons _btn, System.IntPtr hWnd, int x, int y)
        {
            if (MouseClick != null)
                MouseClick(this, new MouseEventArgs(_btn, 0, x, y, 0));
        }

        /// <summary>
        /// Вызывает событие <see cref="MouseDoubleClick"/>.
        /// </summary>
        void IDrawObject.OnDblClick(MouseButtons _btn, System.IntPtr hWnd, int x, int y)
        {
            if (MouseDoubleClick != null)
                MouseDoubleClick(this, new MouseEventArgs(_btn, 0, x, y, 0));
        }

        /// <summary>
        /// Вызывает событие <see cref="MouseMove"/>.
        /// </summary>
        void IDrawObject.OnMove(System.IntPtr hWnd, int x, int y)
        {
            if (MouseMove != null)
                MouseMove(this, new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        /// <summary>
        /// Вызывает событие <see cref="MouseLeave"/>.
        /// </summary>
        /// <param name="hWnd">ID окна, в котором находилась мышь.</param>
        public void OnLeave(System.IntPtr hWnd)
        {
            if (MouseLeave != null)
                MouseLeave(this, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
        }

        /// <summary>
        /// Дополнительная информация, принадлежащие объекту. Может быть null.
        /// </summary>
        object IDrawObject.Tag
        {
            get;
            set;
        }

        /// <summary>
        /// Возвращает информацию для отображения в торговой метке.
        /// </summary>
        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Производит подсчет кратчайшей дистанции от переданных координат до текущей левой верхней точки торговой метки.
        /// </summary>
        /// <param name="x">Координата X.</param>
        /// <param name="y">Координата Y.</param>
        /// <returns>Расстояние от заданной точки до левой верхней точки торговой метки.</returns>
        public abstract double GetDistance(int x, int y);

        /// <summary>
        /// Возвращает команды, доступные торговой метке.
        /// </summary>
        public abstract IDrawObjectCommand[] Commands
        {
            get;
        }
    }
}
