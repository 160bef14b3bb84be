// The host's bar record SBar2 (IxteTo.DataFeeds family A, Pack 1), read by HBar.AsSBar2.
using System;
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SBar2
    {
        public Int64 Ticks;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public UInt32 UpVolume;
        public UInt32 DownVolume;
        public UInt32 UnchangedVolume;
        public UInt32 TotalVolume;
        public UInt32 UpTicks;
        public UInt32 DownTicks;
        public UInt32 UnchangedTicks;
        public UInt32 TotalTicks;
        public Int32 Status;
        public DateTime AsDateTime { get { return new DateTime(Ticks); } }
        public void CalcTotalTicks() { TotalTicks = UpTicks + DownTicks + UnchangedTicks; }
        public void CalcTotalVolume() { TotalVolume = UpVolume + DownVolume + UnchangedVolume; }
    }
}
