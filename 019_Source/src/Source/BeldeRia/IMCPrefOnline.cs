/*
 * Online preference values held as ints: Mode and ShowDialog can be read and written, while
 * HideShowOnStartupCheck can only be read.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("8C6F9703-58AE-43F3-935F-3CD21929AD92")]
    public interface IMCPrefOnline
    {
        int Mode { get; [param: In] set; }
        int ShowDialog { get; [param: In] set; }
        int HideShowOnStartupCheck { get; }
    }
}
