/*
 * Defines a one-byte-packed, sequential struct of fixed-size character buffers and numeric fields
 * describing a symbol, plus a static class of GUID string constants; the struct needs an unsafe
 * context because it uses fixed buffers.
 */
namespace IxteTo.DataFeeds
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pack=1 removes padding, so each field follows the previous one directly; strike starts at
    /// byte 186 (32+80+10+32+32).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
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

namespace IxteTo.GuidsDefinitions
{
    /// <summary>
    /// The constants differ in format: some GUIDs are wrapped in braces and others are bare, and
    /// each is returned exactly as written.
    /// </summary>
    public static class GUIDS
    {
        public const string CBitfinexDFProxyModule = "{142b6ae3-0711-4acb-a348-3a0238a05a5f}";
        public const string CBitfinexDFProxyClass = "1407bc50-0a8d-4cd9-8224-0e33f33d9794";
        public const string CBitfinexDFImpl = "3d8f5fbb-0769-44de-bdbf-3f9ba170ccca";
        public const string CLSID_BitfinexServerHost_MODULE = "{dfe8388d-83c7-4ed5-9ef1-c25086047fbc}";
        public const string UUID_IBitfinexServerHost = "ccd81d9e-2d67-48fb-ab2b-f216e3e5d53f";
        public const string CLSID_CBitfinexServerHost = "a5d25421-fff7-4b35-9585-ebdd0316014a";
    }
}
