// Packing of the host's records (IxteTo.DataFeeds family A: STick2, SBar2, SBarEx2, SBarEx4, SymbolInfo) into the
// byte arrays the core reads (records laid end to end, Pack 1).
using System;
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    public static class BarsPack
    {
        public static byte[] Bars2Bytes<T>(T[] bars) where T : struct
        {
            return Bars2Bytes(bars, 0, -1);
        }

        /// <summary>count -1: all records from start.</summary>
        public static byte[] Bars2Bytes<T>(T[] bars, int start, int count) where T : struct
        {
            if (count < 0) count = bars.Length - start;
            int size = Marshal.SizeOf(typeof(T));
            var result = new byte[size * count];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                for (int i = 0; i < count; i++)
                {
                    Marshal.StructureToPtr(bars[start + i], buffer, false);
                    Marshal.Copy(buffer, result, i * size, size);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return result;
        }
    }
}
