/*
 * Reads the UTC or local clock from Kernel32 by filling a caller-supplied SYSTEMTIME passed by
 * reference.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Fenvivia
{
    class CSysTime
    {
        [DllImport("Kernel32.dll")]
        public static extern bool GetSystemTime(ref SYSTEMTIME time);//獲取系統時間

        [DllImport("Kernel32.dll")]
        public static extern bool GetLocalTime(ref SYSTEMTIME time);//獲取本地時間
    }

    /// <summary>
    /// Field order and ushort width must match the Win32 SYSTEMTIME layout, since fields are filled
    /// by position.
    /// </summary>
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wWeek;  //星期
        public ushort wDay;
        public ushort wHour;
        public ushort wMin;
        public ushort wSec;
        public ushort wMiSec;
    }
}
