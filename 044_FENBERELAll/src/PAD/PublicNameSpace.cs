/*
 * Turns a connection guide's logon, pipe, connection and quotation callbacks into two events for
 * the UI layer. Each callback either records a GuideState and raises evGuideMessage with the state
 * and a message, or raises evOnChange with the quotation. Both go through BeginInvoke on a private
 * control created in the constructor. Handlers therefore run later on the thread that created this
 * object, and the callback does not wait for them. GuideState holds the last state set, which may
 * already be newer than the one a queued handler receives.
 */
using System.Data;
using System.Windows.Forms;

namespace FENBEREL
{
    public class MCDfGuide : SvcGuide.ConnectGuide
    {
        /// <summary>
        /// Used only as the target that BeginInvoke posts handler calls through.
        /// </summary>
        private System.Windows.Forms.Control mInvoker_ = new Control();
        private GuideState GuideState_ = GuideState.None;
        private ConnectionGuideMessage guideMessage_;
        private ArkOnChange onChange_;
        public GuideState GuideState { get { return GuideState_; } }
        public event ConnectionGuideMessage evGuideMessage
        {
            // The custom accessors add to and remove from the private delegate fields, which the
            // raising methods copy before use.
            add { this.guideMessage_ += value; }
            remove { this.guideMessage_ -= value; }
        }
        public event ArkOnChange evOnChange
        {
            add { this.onChange_ += value; }
            remove { this.onChange_ -= value; }
        }
        public MCDfGuide(SvcGuide.EnBrokerage brok)
          : base(brok, "TradingServer", "")
        {
            // Creating the control here gives it a handle on the constructing thread, which
            // BeginInvoke needs.
            mInvoker_.CreateControl();
        }
        protected override void onBeginLogon(SvcGuide.ConnectSession session)
        {
            stateMessage(GuideState.Logoning, string.Format("onBeginLogon ID:{0} 開始登入", this.Params.Account));
        }

        protected override void onLogonOK(SvcGuide.ConnectSession session)
        {
            stateMessage(GuideState.LogonSuccess, "onLogonOK 登入成功");
        }

        protected override void onLogonFail(string message, SvcGuide.ConnectSession session)
        {
            stateMessage(GuideState.LogonFail, message);
        }

        private void stateMessage(GuideState state, string msg)
        {
            this.GuideState_ = state;
            // Copying the delegate first means a handler removed between the null check and the
            // post cannot lead to a call on null.
            ConnectionGuideMessage handler = guideMessage_;
            if (handler != null)
                mInvoker_.BeginInvoke(handler, new object[] { state, msg });
        }

        protected override void onConnectionState(SvcGuide.ConnectSession session, MdcCSApi.ConnectionState state, string description)
        {
            // Only notifications without a session are mapped; calls for a specific session, and
            // any state not listed below, change nothing.
            if (session == null)
            {
                switch (state)
                {
                    // RecoverComplete maps to Connected, DataReadyRecover to ConnectComplete, and
                    // Kickout to KickOut.
                    case MdcCSApi.ConnectionState.RecoverComplete:  //連線成功，通知成登入畫面讀到的商品 
                        stateMessage(GuideState.Connected, description);
                        break;
                    case MdcCSApi.ConnectionState.DataReadyRecover:
                        stateMessage(GuideState.ConnectComplete, description);
                        break;
                    case MdcCSApi.ConnectionState.Kickout:
                        stateMessage(GuideState.KickOut, description);
                        break;
                }
            }
        }

        protected override void onHistoryResponse(MdcCSApi.RequestArgument Argument, MdcCSApi.HistoryResponse Response)
        {
        }

        protected override void onQuotationChange(MdcCSApi.Mdcs_Quotation Quotation, MdcCSApi.QuotationState State)
        {
            // Only the quotation is forwarded; the QuotationState argument is not passed on.
            ArkOnChange handler = onChange_;
            if (handler != null)
                mInvoker_.BeginInvoke(handler, new object[] { Quotation });

        }
       
        /// <summary>
        /// Does the same forwarding as onQuotationChange, but is public and takes a sender as its
        /// first parameter.
        /// </summary>
        public void ChangeEvent(object sender, MdcCSApi.Mdcs_Quotation Quotation, MdcCSApi.QuotationState State)
        {
            ArkOnChange handler = onChange_;
            if (handler != null)
                mInvoker_.BeginInvoke(handler, new object[] { Quotation });
        }

        
        protected override void onBeginPipeConnect(string PipeName)
        {
            stateMessage(GuideState.BeginPipeConnect, string.Format("onBeginConnecting " + PipeName));
           
        }

        protected override void onPipeConnectFail(string message)
        {
            stateMessage(GuideState.PipeConnectFail, string.Format("onBeginPipConnectFaill " + message));
        }

        protected override void onPipeConnectOK()
        {
            stateMessage(GuideState.PipeConnectOK, string.Format("onBeginPipeConnecOK"));
        }

        protected override void onConnectionFail(MdcCSApi.ConnectionState state, string description, SvcGuide.ConnectSession session)
        {
            stateMessage(GuideState.ConnectFail, description);
        }

        /// <summary>
        /// Both disconnect overloads report PipeDisconnect; the second one appends its message
        /// text.
        /// </summary>
        protected override void onPipeDisconnect()
        {
            stateMessage(GuideState.PipeDisconnect, "onPipeDisconnect ");
        }
        protected override void onPipeDisconnect(string msg)
        {
            stateMessage(GuideState.PipeDisconnect, "onPipeDisconnect:" + msg);
        }

    }
}
