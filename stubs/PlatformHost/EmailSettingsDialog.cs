// Stand-in for the platform core's e-mail notification dialog and sender (COM class CCustomLocalEmailSettingsDlg,
// CLSID a812e02b) that trading plug-ins create: prints what it is asked to show and to send.
using System;
using System.Runtime.InteropServices;

namespace PlatformHost
{
    [ComVisible(true)]
    [Guid("a812e02b-99da-4420-9c5c-af0bdb65b1bd")]
    public class EmailSettingsDialog : ATPluginInterfaceInterop.ILocalEmailSettingsDlgShow
    {
        public void Show(int ParentHWND, string Caption, object LocalSettings)
        {
            Console.WriteLine("E-mail settings: registered " + (LocalSettings == null ? "null" : LocalSettings.GetType().Name) + (string.IsNullOrEmpty(Caption) ? "" : " \"" + Caption + "\""));
        }

        public void SendMail(string Subject, string Text, object Attachments)
        {
            Console.WriteLine("E-mail \"" + Subject + "\": " + Text);
        }
    }
}
