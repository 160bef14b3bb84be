/*
 * Exposes broker order-handling settings over a pure IUnknown COM interface, so each setting
 * appears as a separate get_ and put_ method instead of a C# property. Most flags travel as int
 * rather than bool, strings travel as BSTR, and getters hand values back through out or ref
 * parameters. PreserveSig is not set, so a failing HRESULT from any method surfaces as a
 * COMException. The native object matches these methods by position, so their order must not
 * change.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("9F4D08A5-AFF2-410C-829E-8D1CEA92083E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBrokerSettings
    {
        void get_ConfirmWndShow(out int ISShow);
        void put_ConfirmWndShow([In] int ISShow);
        void get_StatusWndShow(out int ISShow);
        void put_StatusWndShow([In] int ISShow);
        void get_PlaySound(out int ISPlay);
        void put_PlaySound([In] int ISPlay);
        void get_SoundFilePath([MarshalAs(UnmanagedType.BStr), Out] out string Path);
        void put_SoundFilePath([In, MarshalAs(UnmanagedType.BStr)] string Path);
        void get_RepeatSound(out int ISRepeate);
        void put_RepeatSound([In] int ISRepeate);
        void get_SystemName([MarshalAs(UnmanagedType.BStr), Out] out string Name);
        void put_SystemName([In, MarshalAs(UnmanagedType.BStr)] string Name);
        /// <summary>
        /// The systems list comes back as a VARIANT unpacked into an object, and its concrete type
        /// depends on what the native side stores.
        /// </summary>
        void GetSystemsList([MarshalAs(UnmanagedType.Struct), Out] out object SystemsList);
        void get_ConvertLimitEntryToMarket(out int pConvert);
        void put_ConvertLimitEntryToMarket([In] int convert);
        /// <summary>
        /// This getter and several below take ref rather than out, so the caller must assign the
        /// variable before the call.
        /// </summary>
        void get_ConvertLimitExitToMarket([In] ref int pConvert);
        void put_ConvertLimitExitToMarket([In] int convert);
        void get_ConvertEntryInterval(out int pInterval);
        void put_ConvertEntryInterval([In] int interval);
        void get_ConvertExitInterval(out int pInterval);
        void put_ConvertExitInterval([In] int interval);
        void get_RecalcOnMPChangeEvent(out int __MIDL__IBrokerSettings0000);
        void put_RecalcOnMPChangeEvent([In] int __MIDL__IBrokerSettings0001);
        void get_RecalcOnOrderFillEvent(out int __MIDL__IBrokerSettings0002);
        void put_RecalcOnOrderFillEvent([In] int __MIDL__IBrokerSettings0003);
        void get_SyncMode(out int IsSincMode);
        void put_SyncMode([In] int IsSincMode);
        void get_IsRealTimeFromBroker(out int __MIDL__IBrokerSettings0004);
        void put_IsRealTimeFromBroker([In] int __MIDL__IBrokerSettings0005);
        /// <summary>
        /// Unlike its neighbours, this getter returns the value instead of writing an out
        /// parameter; a failure still throws.
        /// </summary>
        EMarketPosSyncDlgShowMode get_MarketPosSyncDlgMode();
        void put_MarketPosSyncDlgMode([In] EMarketPosSyncDlgShowMode Val);
        void get_CancelMarketOrders([In] ref int pCancel);
        void put_CancelMarketOrders([In] int Cancel);
        void get_CancelMarketTimeOut([In] ref uint pTimeOut);
        void put_CancelMarketTimeOut([In] uint TimeOut);
        void get_OptimizeSendOrdersMode([In] ref int pOptMode);
        void put_OptimizeSendOrdersMode([In] int OptMode);
        void get_ATRejectLimit([In] ref uint pLimit_cnt);
        void put_ATRejectLimit([In] uint limit_cnt);
        void get_StopAT_If_not_Wait([In] ref int pbStop);
        void put_StopAT_If_not_Wait([In] int bStop);
        /// <summary>
        /// The emulation flags use uint rather than the int used by the other on/off settings here.
        /// </summary>
        void get_Emulate_Stop([In] ref uint pbVal);
        void put_Emulate_Stop([In] uint bVal);
        void get_Emulate_Stop_Limit([In] ref uint pbVal);
        void put_Emulate_Stop_Limit([In] uint bVal);
        void get_Emulate_Limit([In] ref uint pbVal);
        void put_Emulate_Limit([In] uint bVal);
        void get_RecalcOnOrderRejectEvent(out int __MIDL__IBrokerSettings0006);
        void put_RecalcOnOrderRejectEvent([In] int __MIDL__IBrokerSettings0007);
        void get_ConvertPartFillEntryToMarket(out int pConvert);
        void put_ConvertPartFillEntryToMarket([In] int convert);
        void get_ConvertPartFillExitToMarket([In] ref int pConvert);
        void put_ConvertPartFillExitToMarket([In] int convert);
        void get_ConvertPartFillEntryInterval(out int pInterval);
        void put_ConvertPartFillEntryInterval([In] int interval);
        void get_ConvertPartFillExitInterval(out int pInterval);
        void put_ConvertPartFillExitInterval([In] int interval);
    }
}
