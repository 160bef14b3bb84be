/*
 * Declares a COM-visible interface with Connect and Disconnect, each returning an int, plus a
 * separate callback interface carrying a closed notification.
 */
using System;
using System.Runtime.InteropServices;

namespace BRILEREX
{
    [Guid("75f486a4-a7e4-4c2b-a2d4-daf0345a4ec6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ITS_APIInterface
    {
        [DispId(1)]
        int Connect();
        [DispId(2)]
        int Disconnect();
    }

    /// <summary>
    /// ComVisible(false) hides this event interface from COM, unlike the interface above.
    /// </summary>
    [Guid("7f2ead4a-cd7b-4ac7-8e02-59c3ec3c5241")]
    [ComVisible(false)]
    public interface ITS_APIEvents
    {
        [DispId(1)]
        void IsClosed();
    }
}
