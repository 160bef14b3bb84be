/*
 * Runs once at startup as a per-user single-instance guard and command-line message sender. It
 * opens or creates a named global wait event; only the process that creates it activates
 * BSClientNET, hosts the WCF message service and shows the main window. Any instance given
 * arguments builds one message from them, either from the switches or from a settings file, and
 * sends it through MessageCenterClient. A process that did not create the event exits after
 * sending, and the creating process sets and disposes the event on exit.
 */
using MessageCenterNet.Enum;
using MessageCenterNet.Model;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using MessageCenterNet.Interface;
using System.ServiceModel;
using BugSlayerClientNET;
using System.Windows.Interop;
using IxteTo.GuidsDefinitions;

namespace MessageCenterNet
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Fields
        /// <summary>
        /// Used as the fixed prefix of the wait event's name; the current user's name is appended
        /// so each user gets a separate event.
        /// </summary>
        private const string GUID_MessageCenter = GUIDS.CLSID_MessageCenterNet;
        /// <summary>
        /// Backing field for EwhSecurity; it stays null until the property is first read.
        /// </summary>
        private EventWaitHandleSecurity _EwhSecurity;
        /// <summary>
        /// Opened in Application_Startup and kept open for the process lifetime; App_Exit sets it
        /// and releases it.
        /// </summary>
        private EventWaitHandle waitMessageCenter;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Права доступа к событию ожидания (полный доступ для всех)
        /// </summary>
        private EventWaitHandleSecurity EwhSecurity
        {
            // Builds the rule set once and caches it. Any exception is swallowed, so the caller
            // may receive null.
            get
            {
                try
                {
                    if (_EwhSecurity == null)
                    {
                        _EwhSecurity = new EventWaitHandleSecurity();
                        _EwhSecurity.AddAccessRule(new EventWaitHandleAccessRule("Everyone", EventWaitHandleRights.FullControl, AccessControlType.Allow));
                    }
                }
                catch (Exception)
                {
                }

                return _EwhSecurity;
            }
        }
        #endregion Properties

        #region Events
        /// <summary>
        /// Событие, что приложение запустилось
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The out parameter below or the catch block always overwrites this value.
            bool createdNew = true;

            try
            {
                // Example: user "DOMAIN\Ivan.Petrov" loses every character that is not a letter or
                // digit and becomes "DOMAINIvanPetrov", giving "Global\<guid>DOMAINIvanPetrov".
                // The Global\ prefix makes the name visible across sessions. The event is
                // manual-reset and created unsignaled.
                waitMessageCenter = new EventWaitHandle(false, EventResetMode.ManualReset, string.Format(@"Global\{0}{1}", GUID_MessageCenter, 
                                                            Regex.Replace(WindowsIdentity.GetCurrent().Name, @"[^\p{L}0-9]", "")), out createdNew, EwhSecurity);
            }
            catch (Exception)
            {
                // If the event cannot be created or opened, this process is treated as a second
                // instance, so it shuts down after handling any arguments.
                waitMessageCenter = null;
                createdNew = false;
            }

            // Only the process that created the event hosts the service and the window.
            if (createdNew)
            {
                BSClientNET.Activate();
                // Subscribed only in the creating process, so only that process signals and
                // releases the event.
                Exit += App_Exit;
                
                // The service is started before the window. Its failures are only traced, so the
                // window still appears without a service.
                InitService();
                
                // стартуем форму
                try
                {
                    var mcv = new View.MessageCenterView();
                    mcv.Show();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("{0}\r{1}", ex.Message , ex.StackTrace);
                }
            }

            // если есть параметры, то в первую очередь обрабатываем их, т.е. не зависимо, непосредственный запуск приложения или нет
            if (e.Args.Any())
            {
                // Type defaults to Info when no /type: argument is given.
                Message msg = null;
                MessageType msgtype = MessageType.Info;
                string msgTitle = null;
                string msgDesc = null;
                string msgProc = null;
                string msgArgs = null;

                // Every argument is tested against every key. For title, msg, proc and args, the
                // first non-blank value wins. For type, every /type: argument is applied, so the
                // last one wins.
                foreach (var s in e.Args)
                {
                    if (string.IsNullOrWhiteSpace(msgTitle))
                        Parse_For_Key(s, "title", ref msgTitle);

                    if (string.IsNullOrWhiteSpace(msgDesc))
                        Parse_For_Key(s, "msg", ref msgDesc);

                    if (string.IsNullOrWhiteSpace(msgProc))
                        Parse_For_Key(s, "proc", ref msgProc);

                    if (string.IsNullOrWhiteSpace(msgArgs))
                        Parse_For_Key(s, "args", ref msgArgs);

                    Parse_For_Type(s, ref msgtype);

                    // Only the first argument that yields a valid settings file is used.
                    if (msg == null)
                        msg = Parse_For_SettingsFile(s);
                }

                // Priority order: settings file, then a title-and-msg pair, otherwise a fixed
                // error message. Example: "/title:Build" "/msg:Done" skips the file branch and
                // sends Info "Build"/"Done".
                if (msg != null)
                    MessageCenterClient.SendMessage(msg.Type, msg.Title, msg.Description, msg.ProcessPath, msg.ProcessArguments, true);
                else if (!string.IsNullOrWhiteSpace(msgTitle) && !string.IsNullOrWhiteSpace(msgDesc))
                    MessageCenterClient.SendMessage(msgtype, msgTitle, msgDesc, msgProc, msgArgs, true);
                else
                    MessageCenterClient.SendMessage(msgtype, "MessageCenterNet", "Ошибка передачи параметров.", null, null, true);
            }

            // A second instance exits here whether or not it had arguments to forward.
            if (!createdNew)
            {
                Shutdown();
            }
        }

        void mcb_EventActivate(object sender, EventArgs e)
        {
            MessageBox.Show("CallBack отработал");
        }

        /// <summary>
        /// Запуск сервиса клиент/сервер для работы с сообщениями
        /// </summary>
        public void InitService()
        {
            // Errors from address or binding lookup, host creation or Open are all traced and
            // swallowed.
            try
            {
                // net.pipe://localhost/<GUID><user> (или net.tcp://127.0.0.1:<порт>/..., см. MessageCenterClient.TcpPortVariable)
                Uri baseAddress = MessageCenterClient.GetServiceAddress();

                ServiceHost host = new ServiceHost(typeof(Model.MessageCenterService), baseAddress);
                host.AddServiceEndpoint(typeof(IMessageService), MessageCenterClient.GetServiceBinding(baseAddress), baseAddress);

                host.Open();
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Завершение работы приложения
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            // The IsClosed check prevents setting or disposing a handle that is already released.
            if (waitMessageCenter != null && !waitMessageCenter.SafeWaitHandle.IsClosed)
            {
                waitMessageCenter.Set();
                waitMessageCenter.Dispose();
            }
        }
        #endregion Events

        #region Methods
        /// <summary>
        /// Matches "/key:" case-insensitively and stores the rest of the argument with surrounding
        /// double quotes trimmed. Example: "/Title:\"Hi\"" gives "Hi". An argument that does not
        /// match leaves value unchanged. An empty value stores "", which still counts as blank, so
        /// a later argument can fill it.
        /// </summary>
        private static void Parse_For_Key(string _arg, string key, ref string value)
        {
            var b = (string.Format("/{0}:", key)).ToLowerInvariant();
            if (_arg.ToLowerInvariant().StartsWith(b))
            {
                var c = _arg.Substring(b.Length);
                value = c.Trim(new char[] { '\"' });
            }
        }
        /// <summary>
        /// A numeric value is cast directly, so "/type:3" gives Error and an undefined byte such as
        /// 9 is still accepted. Unrecognised text leaves type unchanged.
        /// </summary>
        private static void Parse_For_Type(string _arg, ref MessageType type)
        {
            var c_a = "/type:";
            if (_arg.ToLowerInvariant().StartsWith(c_a))
            {
                var c_a_t = _arg.Substring(c_a.Length);
                c_a_t = c_a_t.Trim(new char[] { '\"' });

                byte t;
                if (byte.TryParse(c_a_t, out t))
                    type = (MessageType)t;
                else
                {
                    switch (c_a_t.ToLowerInvariant())
                    {
                        case "i":
                        case "info":
                            type = MessageType.Info;
                            break;
                        case "e":
                        case "error":
                            type = MessageType.Error;
                            break;
                        case "w":
                        case "warning":
                            type = MessageType.Warning;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the other switches, the "/path:" prefix is matched case-sensitively. A missing
        /// file, an all-blank file or any malformed line yields null.
        /// </summary>
        private static Message Parse_For_SettingsFile(string _arg)
        {
            var c_p = "/path:";
            if (_arg.StartsWith(c_p))
            {
                var c_pv = _arg.Substring(c_p.Length);
                c_pv = c_pv.Trim(new char[] { '\"' });
                if (!string.IsNullOrWhiteSpace(c_pv) && File.Exists(c_pv))
                {
                    var d_ps = File.ReadAllLines(c_pv);
                    if (d_ps.Where(v => !string.IsNullOrWhiteSpace(v)).Any())
                    {
                        bool b_pr = false;
                        Message msg = new Message();

                        foreach (var l in d_ps)
                        {
                            // The split happens at the first pipe only, so values may contain
                            // pipes. Example: "msg|a|b" gives key "msg" and value "a|b". Unknown
                            // keys are ignored.
                            var d_a = l.Split(new char[] { '|' }, 2);
                            if (d_a.Length == 2)
                            {
                                switch (d_a[0].ToLowerInvariant())
                                {
                                    case "title":
                                        msg.Title = d_a[1];
                                        break;
                                    case "msg":
                                        msg.Description = d_a[1];
                                        break;
                                    case "proc":
                                        msg.ProcessPath = d_a[1];
                                        break;
                                    case "args":
                                        msg.ProcessArguments = d_a[1];
                                        break;
                                    case "type":
                                        var type = d_a[1];
                                        // The initial 1 is overwritten by TryParse, and
                                        // unrecognised text keeps the Type already set on msg.
                                        byte t = 1;
                                        if (byte.TryParse(type, out t))
                                            msg.Type = (MessageType)t;
                                        else
                                        {
                                            switch (type.ToLowerInvariant())
                                            {
                                                case "i":
                                                case "info":
                                                    msg.Type = MessageType.Info;
                                                    break;
                                                case "e":
                                                case "error":
                                                    msg.Type = MessageType.Error;
                                                    break;
                                                case "w":
                                                case "warning":
                                                    msg.Type = MessageType.Warning;
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }                            
                            else if (!string.IsNullOrWhiteSpace(l))
                            {
                                // A non-blank line without a pipe marks the whole file as invalid
                                // and stops reading.
                                b_pr = true;
                                break;
                            }
                        }

                        // The message is returned even if it has no title or description.
                        if (!b_pr)
                            return msg;
                    }
                }
            }

            return null;
        }
        #endregion Methods
    }
}
