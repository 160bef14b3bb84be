using System;
using System.Windows.Input;
using BeldeRia.Properties;
using BrineLia;
using torlelio.interop;

namespace BeldeRia.AutoTrading.ViewModel
{
    /// <summary>
    /// The warning shown before auto trading is switched on: names the broker, warns about the session end when
    /// the strategy stops there, and opens the broker plug-in's settings through the core's broker handler.
    /// </summary>
    public class AutoTradingActivateMessageVM : BaseViewModel
    {
        private IMCBrokerHandler _brokerHandler;

        public string BrokerName { get; private set; }

        public bool IsBreakOnSessionOff { get; private set; }

        public string Message
        {
            get { return string.Format(TradingResource.AutoTradingActivateMessage, BrokerName); }
        }

        public AutoTradingActivateMessageVM()
            : base(null)
        {
        }

        public void Init(ref IMCBrokerHandler brokerHandler, string brokerName, bool isBreakOnSessionOff)
        {
            _brokerHandler = brokerHandler;
            BrokerName = brokerName ?? string.Empty;
            IsBreakOnSessionOff = isBreakOnSessionOff;
            OnPropertyChanged(() => BrokerName);
            OnPropertyChanged(() => IsBreakOnSessionOff);
            OnPropertyChanged(() => Message);
        }

        /// <summary>Parameter: the window (or element) whose handle owns the broker settings dialog.</summary>
        public ICommand BrokerSettingsCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    if (_brokerHandler == null)
                        return;
                    IntPtr hwnd = IntPtr.Zero;
                    UIHelper.GetHwndFromUI(x as System.Windows.UIElement, out hwnd);
                    _brokerHandler.ShowTraderProperty((ulong)hwnd.ToInt64());
                });
            }
        }

        public override void Dispose()
        {
            _brokerHandler = null;
        }
    }
}
