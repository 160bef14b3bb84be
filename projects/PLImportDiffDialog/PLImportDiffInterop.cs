// The PowerLanguage editor's import-difference contract (the host's interop "PLImportDiffInterop", not in this
// repository): the editor creates the diff window, hands it its callback and owner window, and feeds it one
// study at a time; each user choice goes back through IDiffWindowCallback.UserAction. The action values are the
// Tag values of the window's bottom buttons (1..5).
using System;
using System.Runtime.InteropServices;

namespace PLImportDiffDialog
{
    [ComVisible(true)]
    public enum EAction
    {
        KEEP_CURRENT = 1,
        UPLOAD_1 = 2,
        UPLOAD_2 = 3,
        UPDATE_LIB_CONST = 4,
        KEEP_ALL = 5
    }

    [ComVisible(true)]
    public interface IDiffWindowCallback
    {
        void UserAction(EAction action);
    }

    [ComVisible(true)]
    public interface IDiffWindow
    {
        void Create(IDiffWindowCallback _refCallback, ValueType _hWnd);

        void Compare(string sName, string sOld, string sNew);

        void Close();
    }
}
