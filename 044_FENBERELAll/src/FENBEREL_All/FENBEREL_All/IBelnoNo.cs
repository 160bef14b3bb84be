/*
 * Declares a late-bound COM interface for showing a login dialog and reading a month value, with
 * fixed dispatch ids.
 */
using System;
using System.Runtime.InteropServices;

namespace BelnoNo.PreSident
{
    [Guid("AA9929CF-F7DE-4126-839D-1FE4CE21549A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IBelnoNo
    {
        
        [DispId(1)]
        bool ShowLoginDialog(out string MCusername, out string MCpassword);

        [DispId(2)]
        int getmonth();
    }
}
