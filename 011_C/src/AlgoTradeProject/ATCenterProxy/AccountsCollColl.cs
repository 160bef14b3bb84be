/*
 * Wraps a COM account collection as an imported managed class, so calls and list-change events
 * reach the COM object whose CLSID is the Guid below.
 */
namespace ATCenterProxy.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("1839216B-9123-4B1A-9F22-5423C586841C"), ComSourceInterfaces("ATCenterProxy.interop.ITC_ListItemsChanged\0ATCenterProxy.interop.ITC_ItemsChanged\0\0")]
    public class CAccountsCollClass : ITC_AccountList, CAccountsColl, ITC_ListItemsChanged_Event, ITC_Clearable, ITC_ItemContent, ITC_ItemsChanged_Event
    {
        /// <summary>
        /// Clear has no managed body; the runtime sends the call straight to the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
    }
}
