namespace BittrexDataFeedProxy.interop
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("0782038F-24DA-43DB-AA64-EAA02DBCFFC1")]
    public interface ILogWriter
    {
        /// <summary>
        /// Подготовка LogWriter-а к работе  
        /// </summary>
        /// <param name="Category">Категория сообщения [class_name]</param>
        /// <param name="Id">Ид. сообщения [func_name] </param>
        [DispId(1)]
        void Initialize([In][MarshalAs(UnmanagedType.BStr)] string Category, [In][MarshalAs(UnmanagedType.BStr)] string Id);

        /// <summary>
        /// Запись в лог
        /// </summary>
        /// <param name="s">Текст сообщения</param>
        [DispId(2)]
        void LogText([In][MarshalAs(UnmanagedType.BStr)] string s);
    }
}
