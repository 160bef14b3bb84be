using System.Drawing;
using System;

namespace ChartingPlugin
{
    /// <summary>
    /// Представляет окно, которое дает возможность взаимодействовать с плагином.
    /// </summary>
    public interface IPropertiesWnd : IDisposable
    {
        /// <summary>
        /// Разместить окно свойств с заданной шириной и высотой.
        /// </summary>
        /// <param name="parent">родительское окно</param>
        /// <param name="x">начальное смещение по горизонтали</param>
        /// <param name="y">начальное смещение по вертикали</param>
        /// <param name="width">ширина</param>
        /// <param name="height">высота</param>
        /// <returns>ID созданного окна.</returns>
        IntPtr Hwnd(IntPtr parent, int x, int y, int width, int height);

        /// <summary>
        /// Размер окна.
        /// </summary>
        Size Size
        {
            get;
        }

        /// <summary>
        /// Название окна.
        /// </summary>
        string Title
        {
            get;
        }

        /// <summary>
        /// Сделать окно свойств активным.
        /// </summary>
        void Activate();

        /// <summary>
        /// Сделать окно свойств неактивным.
        /// </summary>
        /// <returns>true, если применение настроек выполнено, нет - иначе.</returns>
        bool Deactivate();

        /// <summary>
        /// Применить настройки.
        /// </summary>
        void Apply();

        /// <summary>
        /// Отменить все несохранённые настройки и вернуться в прежнее состояние.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Разрушить окно свойств.
        /// </summary>
        void DisposeEx();
    }
}
