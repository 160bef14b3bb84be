// The platform core's add-on authorization window contract (from the core's type library, not in this repository):
// the core creates AuthDlgWrapper, calls DoModal with its main window handle, then reads back the user name and password.
using System;
using System.Runtime.InteropServices;

namespace AddonAuthDialog
{
    [ComVisible(true)]
    public interface IAddonAuthWindow
    {
        Int32 DoModal(System.ValueType _hWnd, String _sUrl, String _sUserName, String _sPassword);

        String sName { get; }

        String sPass { get; }
    }
}
