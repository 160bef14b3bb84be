/*
 * Lays out symbol attributes as a fixed-size, blittable struct whose text fields are inline sbyte
 * character buffers rather than managed strings, so it can be copied directly to or from unmanaged
 * memory.
 */
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    /// <summary>
    /// Pack = 1 removes all padding, so strike starts at byte 186 (32+80+10+32+32) and resizing any
    /// buffer shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SymbolInfo
    {
        public fixed sbyte root[32];
        public fixed sbyte description[80];
        public fixed sbyte secType[10];
        public fixed sbyte expiry[32];
        public fixed sbyte interval[32];
        public double strike;
        public fixed sbyte option_type[16];
        public fixed sbyte exchange[32];
        public fixed sbyte currency[10];
        public fixed sbyte symbol_name[32];
        public fixed sbyte market_name[32];
        public fixed byte __sessions[396];
        public int priceScale;
        public double pointValue;
        public double minMovement;
        public int dailyLimit;
        public fixed sbyte scusip[15];
        public fixed sbyte country[16];
    }
}
