/*
 * An IUnknown repository with two push calls: Push returns nothing, while PushEx returns an int.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("DE76C419-BE66-4A13-A9F6-A75C2244B4F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISettingsRepository
    {
        void Push();
        int PushEx();
    }
}
