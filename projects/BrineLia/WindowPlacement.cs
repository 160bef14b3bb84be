using System.Drawing;
using System.Runtime.InteropServices;

namespace BrineLia
{
    /// <summary>Win32 WINDOWPLACEMENT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowPlacement
    {
        public int length;
        public int flags;
        public ShowWindowState showWindowState;
        public Point minPosition;
        public Point maxPosition;
        public Rectangle normalPosition;
    }
}
