/*
 * Implements IAddonAuthWindow by showing AuthDialog modally over a native owner window and storing
 * the credentials for later reads through sName and sPass. DoModal first seeds the dialog and the
 * stored values with the given name and password. It replaces them with the edited text only when
 * the user confirms.
 */
using System;
using System.Windows.Interop;

namespace AddonAuthDialog
{
    public class AuthDlgWrapper : IAddonAuthWindow
    {
        String _sName = "";
        String _sPass = "";

        public AuthDlgWrapper()
        {
        }

        #region IAddonAuthWindow Members

        Int32 IAddonAuthWindow.DoModal(System.ValueType _hWnd, String _sUrl, String _sUserName, String _sPassword)
        {
            AuthDialog dlg = new AuthDialog();

            if( _sUrl.Length > 0 )
            {
                dlg.sUrl = _sUrl;
            }
            dlg.txtName.Text = _sUserName;
            dlg.txtPass.Text = _sPassword;
            _sName = _sUserName;
            _sPass = _sPassword;

            Int32 iRes = 0;

            // If the handle is not boxed as an IntPtr, the dialog is never shown and 0 is
            // returned. The seeded credentials stay stored.
            if (_hWnd is IntPtr)
            {
                IntPtr hWnd = (IntPtr)_hWnd;

                WindowInteropHelper wih = new WindowInteropHelper(dlg);
                // Setting Owner before ShowDialog parents the WPF window to the native window.
                wih.Owner = hWnd;
                
                dlg.ShowDialog();
                if (dlg.DialogResult == true)
                {
                    _sName = dlg.txtName.Text;
                    _sPass = dlg.txtPass.Text;
                    iRes = 1;
                }
            }
        
            return iRes;
        }

        String IAddonAuthWindow.sName
        {
            get { return _sName; }
        }

        String IAddonAuthWindow.sPass
        {
            get { return _sPass; }
        }

        #endregion
    }
}
