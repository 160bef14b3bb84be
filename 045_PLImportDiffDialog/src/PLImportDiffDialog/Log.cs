/*
 * Empty logging stubs whose calls the compiler removes unless the LOG symbol is defined.
 */
using System.Diagnostics;

namespace DiffPlex
{
    public static class Log
    {
        [Conditional("LOG")]
        public static void WriteLine(string format, params object[] args)
        {
        }

        [Conditional("LOG")]
        public static void Write(string format, params object[] args)
        {
        }
    }
}
