/*
 * Shows a WinForms dialog for editing quote-host connection settings. It loads the stored
 * ConnectionParams for a brokerage into the controls and lets the user edit three host lists
 * (ArkIP, inter and after) along with a few flags. When OK is pressed it builds a new
 * ConnectionParams from the controls. Each list holds host names only: loading keeps the part
 * before ':' of each ';'-separated entry, and saving appends ':21490' to every entry. The Default
 * button and the brokerage combo change params_ in place, while OK replaces it, and callers read
 * the result through Params after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using SvcGuide;

namespace DataFeed
{
    /// <summary>
    /// Summary description for SettingMsgBox.
    /// </summary>
    public partial class Settings : System.Windows.Forms.Form
    {
        #region Form's fields
        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.TextBox Account;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Button btnDefault;      
        private System.Windows.Forms.RadioButton rbINTLM;
        private System.Windows.Forms.RadioButton rbTWM;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.CheckBox cbFindLimit;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TextBox ArkIP;
        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.ListBox lbAddress;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox Refresh_period;

        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.Button btnDeleteINTER;
        private System.Windows.Forms.Button btnDownINTER;
        private System.Windows.Forms.Button btnUpINTER;
        private System.Windows.Forms.Button btnAddINTER;
        private System.Windows.Forms.ListBox lbAddressINTER;
        private System.Windows.Forms.TextBox InterIP;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox ckINTERConnect;
        private System.Windows.Forms.CheckBox ckTWConnect;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox combBrok;

        /// <summary>
        /// Placeholder text shown in Account when no ID is stored. It is compared by value on
        /// Enter, on Leave and when saving, where it is turned back into "".
        /// </summary>
        private static string IDNULL = "【請輸入身分證字號/統編】";
        #endregion

        #region Form's interface 
        /// <summary>
        /// The settings object the dialog works on. It is filled from storage at load, changed in
        /// place by _preset and combBrok_SelectedIndexChanged, and replaced by
        /// _flush_control_values.
        /// </summary>
        protected ConnectionParams params_;

        /// <summary>
        /// Starts as BrokUTRUST. The constructor overwrites it only with a non-BrokNull argument,
        /// so calling with the default BrokNull keeps BrokUTRUST.
        /// </summary>
        protected EnBrokerage brok_ = EnBrokerage.BrokUTRUST;

        /// <summary>
        /// Builds the form, fills it from stored settings, hides the account fields for a fixed
        /// brokerage and sets a brokerage-specific title.
        /// </summary>
        public Settings(ConnectionParams _params,EnBrokerage brok = EnBrokerage.BrokNull)
        {
            if (brok != EnBrokerage.BrokNull)
                brok_ = brok;

            // Controls must exist before _init_control_values writes to them.
            InitializeComponent();
            // This value lasts only until _init_control_values, which replaces params_ with the
            // result of LoadFromStorage(brok_).
            params_ = _params;
            //param transfer to setting
            _init_control_values();
            // With a fixed brokerage, the account, password and inter-brokerage choice are not
            // shown. In that case _init_control_values also skips filling them.
            if (brok_ != EnBrokerage.BrokNull)
            {
                Account.Visible = false;
                label3.Visible = false;
                Password.Visible = false;
                label4.Visible = false;

                combBrok.Visible = false;
                label7.Visible = false;
            }

            // Picks the window title by brokerage. Any other value keeps the title set in
            // InitializeComponent.
            switch (brok_)
            {
                case EnBrokerage.BrokCathay:
                    this.Text = "康和BraraVex行情設定";
                    break;
                case EnBrokerage.BrokYuanta:
                    this.Text = "元大BraraVex行情設定";
                    break;
                case EnBrokerage.BrokWorld:
                    this.Text = "群益BraraVex行情設定";
                    break;
                case EnBrokerage.BrokTeletron:
                    this.Text = "華南BraraVex行情設定";
                    break;
                case EnBrokerage.BrokUTRUST:
                    this.Text = "統一BraraVex行情設定";
                    break;

            }
            
        }

        /// <summary> 
        /// 顯示參數到視窗上
        /// </summary>
        private void _init_control_values() 
        {
            // Any failure while loading or filling controls is rethrown below with the stored
            // ArkIP string attached.
            try
            {
                // Settings are reloaded here for brok_, so the controls reflect storage, not the
                // object given to the constructor.
                params_ = ConnectionParams.LoadFromStorage(brok_);
                if (brok_ == EnBrokerage.BrokNull)
                {
                    // An empty stored account shows the placeholder, so the box is never blank on
                    // open.
                    Account.Text = Params.Account == "" ? IDNULL : Params.Account;
                    Password.Text = Params.Pws;

                    #region combBrok
                    // Maps the inter service id to a combo position: Yuanta 1, World 2, UTRUST 3,
                    // and BrokNull or anything else 0. Text is synced to the chosen item.
                    switch (APILib.ToInterBrokerage(Params.SerID_Inter))
                    {
                        case EnBrokerage.BrokNull:
                            combBrok.SelectedIndex = 0;
                            combBrok.Text = (string)combBrok.SelectedItem;
                            break;
                        case EnBrokerage.BrokYuanta:
                            combBrok.SelectedIndex = 1;
                            combBrok.Text = (string)combBrok.SelectedItem;
                            break;
                        case EnBrokerage.BrokWorld:
                            combBrok.SelectedIndex = 2;
                            combBrok.Text = (string)combBrok.SelectedItem;
                            break;
                        case EnBrokerage.BrokUTRUST:
                            combBrok.SelectedIndex = 3;
                            combBrok.Text = (string)combBrok.SelectedItem;
                            break;
                        default:
                            combBrok.SelectedIndex = 0;
                            combBrok.Text = (string)combBrok.SelectedItem;
                            break;
                    }
                    #endregion
                }
                // The two radio buttons are set as opposites from the one IsTWMinute flag.
                rbTWM.Checked = Params.IsTWMinute;
                rbINTLM.Checked = !Params.IsTWMinute;
                cbFindLimit.Checked = Params.FindLimit;

                // Shows the stored refresh period. _flush_control_values parses it back and
                // enforces a minimum of 10.
                Refresh_period.Text = Params.Refresh.ToString();
                ckTWConnect.Checked = Params.TWConnect;
                ckINTERConnect.Checked = Params.INTERConnect;
                ckTWAfterConnect.Checked = Params.TWAfterConnect;

                // Each non-empty ';' entry contributes its host part. For example
                // "a:21490;b:21490;" lists "a" and "b", and the trailing empty entry is skipped.
                string[] c = Params.ArkIP.Split(';');
                foreach (string cc in c)
                {
                    if (cc.Length > 0)                        
                        lbAddress.Items.Add(cc.Split(':')[0]);
                }


                // The inter list is filled only when the inter service id maps to a real
                // brokerage. Otherwise it stays empty.
                if (APILib.ToInterBrokerage(Params.SerID_Inter) != EnBrokerage.BrokNull)
                {
                    string[] cc = Params.ArkAddress_Inter.Split(';');
                    foreach (string cr in cc)
                    {
                        if (cr.Length > 0)
                            lbAddressINTER.Items.Add(cr.Split(':')[0]);
                    }
                }

                // Restores the after-connect flag and fills the after list the same way as the
                // ArkIP list.
                ckTWAfterConnect.Checked = Params.TWAfterConnect;
                string[] ca = Params.AfterIP.Split(';');
                foreach (string ap in ca)
                {
                    if (ap.Length > 0)
                        lbAfteradr.Items.Add(ap.Split(':')[0]);
                }
            }
            catch (Exception e)
            {
                // The original exception is kept only as text inside a new plain Exception, with
                // the stored ArkIP added for context.
                throw new Exception(string.Format("SettingMsgBox Exception = {0}, Params.ArkIP = {1} ", e.ToString(), Params.ArkIP));
            }
        }
        /// <summary>
        /// 預設連線參數
        /// </summary>
        private void _preset()
        {
            // Preset changes params_ in place for brok_. The steps below then push the new values
            // into the controls. Account and password are not touched here.
            params_.Preset(brok_);

            // Matches the combo with the same index mapping used in _init_control_values.
            if (brok_ == EnBrokerage.BrokNull)
            {
                #region combBrok

                switch (APILib.ToInterBrokerage(params_.SerID_Inter))
                {
                    case EnBrokerage.BrokNull :
                        combBrok.SelectedIndex = 0;
                        combBrok.Text = (string)combBrok.SelectedItem;
                        break;
                    case EnBrokerage.BrokYuanta:
                        combBrok.SelectedIndex = 1;
                        combBrok.Text = (string)combBrok.SelectedItem;
                        break;
                    case EnBrokerage.BrokWorld:
                        combBrok.SelectedIndex = 2;
                        combBrok.Text = (string)combBrok.SelectedItem;
                        break;
                    case EnBrokerage.BrokUTRUST:
                        combBrok.SelectedIndex = 3;
                        combBrok.Text = (string)combBrok.SelectedItem;
                        break;
                    default:
                        combBrok.SelectedIndex = 0;
                        combBrok.Text = (string)combBrok.SelectedItem;
                        break;
                }
                #endregion
            }

            rbTWM.Checked = params_.IsTWMinute;
            rbINTLM.Checked = !params_.IsTWMinute;
            cbFindLimit.Checked = params_.FindLimit;

            Refresh_period.Text = params_.Refresh.ToString();
            ckTWConnect.Checked = params_.TWConnect;
            ckINTERConnect.Checked = params_.INTERConnect;
            ckTWAfterConnect.Checked = params_.TWAfterConnect;
            try
            {
                // Unlike at load time, the lists may already hold entries. They are cleared so the
                // preset values do not stack on top of them.
                if (lbAddress.Items.Count > 0)
                    lbAddress.Items.Clear();

                string[] c = params_.ArkIP.Split(';');
                foreach (string cc in c)
                {
                    if (cc.Length > 0)
                        lbAddress.Items.Add(cc.Split(':')[0]);
                }

                // The inter list is rebuilt only when brokerage choice is open and an inter
                // brokerage is set. Otherwise its current entries stay.
                if (brok_ == EnBrokerage.BrokNull && APILib.ToInterBrokerage(params_.SerID_Inter) != EnBrokerage.BrokNull)
                {
                    if (lbAddressINTER.Items.Count > 0)
                        lbAddressINTER.Items.Clear();

                    string[] cc = params_.ArkAddress_Inter.Split(';');
                    foreach (string cr in cc)
                    {
                        if (cr.Length > 0)
                            lbAddressINTER.Items.Add(cr.Split(':')[0]);
                    }
                }

                if (lbAfteradr.Items.Count > 0)
                    lbAfteradr.Items.Clear();

                string[] ca = params_.AfterIP.Split(';');
                foreach (string ap in ca)
                {
                    if (ap.Length > 0)
                        lbAfteradr.Items.Add(ap.Split(':')[0]);
                }
            }
            catch (Exception e)
            {
                // Wraps the failure the same way as _init_control_values does.
                throw new Exception(string.Format("SettingMsgBox Exception = {0}, Params.ArkIP = {1} ", e.ToString(), Params.ArkIP));
            }
        }
        /// <summary>
        /// 刷新視窗上參數到
        /// </summary>
        protected void _flush_control_values()
        {
            // TryParse writes 0 on failure, so the starting 10 does not survive bad input. The
            // clamp then restores it: "abc" gives 0 and then 10, "5" gives 10, "30" stays 30. Text
            // beyond the short range also fails and becomes 10.
            short ref_time = 10;
            short.TryParse(Refresh_period.Text, out ref_time);
            if (ref_time < 10)
                ref_time = 10;

            // Joins the list into "host:21490" entries separated by ';' with no trailing
            // separator. For example, items "a" and "b" give "a:21490;b:21490", and an empty list
            // gives "".
            StringBuilder sbIP = new StringBuilder();
            try
            {
                for (int i = 0; i < lbAddress.Items.Count; i++)
                {
                    sbIP.AppendFormat("{0}:21490", lbAddress.Items[i]);
                    if (i != lbAddress.Items.Count - 1)
                        sbIP.Append(";");
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("SettingMsgBox Exception = {0}, IbAddress.Items.Count = {1} ", e.ToString(), lbAddress.Items.Count));
            }

            // Same join for the inter list.
            StringBuilder sbIP_Inter = new StringBuilder();
            try
            {
                for (int i = 0; i < lbAddressINTER.Items.Count; i++)
                {
                    sbIP_Inter.AppendFormat("{0}:21490", lbAddressINTER.Items[i]);
                    if (i != lbAddressINTER.Items.Count - 1)
                        sbIP_Inter.Append(";");
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("SettingMsgBox Exception(INTER) = {0}, IbAddress.Items.Count = {1} ", e.ToString(), lbAddressINTER.Items.Count));
            }

            // Same join for the after list.
            StringBuilder sbIP_After = new StringBuilder();
            try
            {
                for (int i = 0; i < lbAfteradr.Items.Count; i++)
                {
                    sbIP_After.AppendFormat("{0}:21490", lbAfteradr.Items[i]);
                    if (i != lbAfteradr.Items.Count - 1)
                        sbIP_After.Append(";");
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("SettingMsgBox Exception(AFTER) = {0}, IbAddress.Items.Count = {1} ", e.ToString(), lbAfteradr.Items.Count));
            }

            // The two branches differ only in the inter service id. With open choice it comes from
            // the combo index; with a fixed brokerage it comes from brok_. The after service id is
            // always built from "".
            if (brok_ == EnBrokerage.BrokNull)
            {
                // The placeholder is saved as an empty account, matching how _init_control_values
                // shows an empty account.
                params_ = new ConnectionParams(
                    Account.Text == IDNULL ? "" : Account.Text,
                    Password.Text,
                    ref_time,
                    rbTWM.Checked,
                    cbFindLimit.Checked,
                    sbIP.ToString(),
                    sbIP_Inter.ToString(),
                    sbIP_After.ToString(),
                    ckTWConnect.Checked,
                    ckINTERConnect.Checked,
                    ckTWAfterConnect.Checked,
                    APILib.ToSerID(brok_),
                    APILib.ToInterSerID(combBrok.SelectedIndex),
                    APILib.ToAfterSerID(""));

            }
            else
            {
                params_ = new ConnectionParams(
                    Account.Text == IDNULL ? "" : Account.Text,
                    Password.Text,
                    ref_time,
                    rbTWM.Checked,
                    cbFindLimit.Checked,
                    sbIP.ToString(),
                    sbIP_Inter.ToString(),
                    sbIP_After.ToString(),
                    ckTWConnect.Checked,
                    ckINTERConnect.Checked,
                    ckTWAfterConnect.Checked,
                    APILib.ToSerID(brok_),
                    APILib.ToInterSerID(brok_),
                    APILib.ToAfterSerID(""));
            }
                
                
        }
        /// <summary>
        /// 設定
        /// </summary>
        public ConnectionParams Params
        {

            // Returns params_ as it is at that moment. After OK this is the object rebuilt from
            // the controls. After Cancel it is the loaded object plus any in-place changes from
            // Default or the brokerage combo.
            get
            {
                return params_;
            }
        }

        #endregion

        #region Form's events handling
        /// <summary>
        /// OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void button_ok_Click(object sender, System.EventArgs e)
        {
            // Controls are read into params_ before the form closes, so Params is up to date when
            // the caller checks it.
            _flush_control_values();
            Close();
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void button_cancel_Click(object sender, System.EventArgs e)
        {
            // Closes without reading the controls, so list and text edits are dropped.
            Close();
        }
        #endregion
        /// <summary>
        /// 回復預設值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDefault_Click(object sender, EventArgs e)
        {
            // Resets params_ and the controls to the preset values for brok_.
            _preset();
        }
        /// <summary>
        /// 新增一筆國內行情主機
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The box is cleared only when an entry was actually added, so rejected empty input
            // stays as it was.
            string adr = this.ArkIP.Text;
            bool add_success = AddAddress(this.lbAddress, adr);

            if (add_success)
                this.ArkIP.Text = "";

        }

        /// <summary>
        /// 新增一筆行情主機
        /// </summary>
        /// <param name="lb"></param>
        /// <param name="address"></param>
        private bool AddAddress(ListBox lb,string address)
        {
            // Returns true only when a non-empty string was added. Empty text or an exception from
            // Items.Add gives false. The text is stored as typed, without trimming or a duplicate
            // check.
            try
            {
                if (address.Length > 0)
                {
                    lb.Items.Add(address);
                    return true;
                }
            }
            catch(Exception e)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// 刪除一筆主機
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Removes from the last selected index to the first, so each removal leaves the lower
            // selected indices still to be removed at the same positions.
            for (int aa = lbAddress.SelectedIndices.Count - 1; aa > -1; aa--)
            {
                int index = lbAddress.SelectedIndices[aa];
                lbAddress.Items.RemoveAt(index);
            }
        }
        /// <summary>
        /// 行情主機上移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUp_Click(object sender, EventArgs e)
        {
            MoveSelectedListBoxItem(lbAddress, true);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            MoveSelectedListBoxItem(lbAddress, false);
        }

        /// <summary>
        /// Moves every selected item one step up or down. Selected items are recorded in ascending
        /// order, all removed, and then reinserted one at a time at a shifted index and reselected.
        /// Example moving up: [A,B,C,D] with B and C selected becomes [A,D] after removal, then B
        /// goes to 0 and C to 1, giving [B,C,A,D].
        /// </summary>
        private void MoveSelectedListBoxItem(ListBox lb, Boolean isUp)
        {
            // Pairs of original index and item, in the ascending order of SelectedIndices.
            List<KeyValuePair<int, object>> vals = new List<KeyValuePair<int, object>>();
            int index;
            for (int i = 0; i < lb.SelectedIndices.Count; i++)
            {
                index = lb.SelectedIndices[i];
                vals.Add(new KeyValuePair<int, object>(index, lb.Items[index]));
            }

            // Removes from highest to lowest so the recorded indices stay valid during removal.
            for (int i = lb.SelectedIndices.Count - 1; i > -1; i--)
            {
                index = lb.SelectedIndices[i];
                lb.Items.RemoveAt(index);
            }

            int newSelectedIndex = -1;
            KeyValuePair<int, object> kvPair;
            for (int i = 0; i < vals.Count; i++)
            {
                kvPair = vals[i];

                if (isUp)
                {
                    // An item already at 0 stays there. If the slot above it is held by an item
                    // reinserted earlier, it keeps its old index. For example [A,B,C] with A and B
                    // selected gives [A] at 0, then B at 1, so the block stays at the top.
                    if (kvPair.Key > 0)
                    {
                        index = kvPair.Key - 1;
                        if (lb.SelectedIndices.IndexOf(index) > -1)
                        {
                            index = kvPair.Key;
                        }
                    }
                    else
                    {
                        index = kvPair.Key;
                    }
                }
                else
                {
                    // Compares against the current count, which grows as items are reinserted. For
                    // example [A,B,C,D] with B selected becomes [A,C,D], and 1 < 3 puts B at 2.
                    // The last item D (key 3, count 3) goes back to 3.
                    if (kvPair.Key < lb.Items.Count)
                    {
                        index = kvPair.Key + 1;
                    }
                    else
                    {
                        index = kvPair.Key;
                    }
                }

                // Reinserting and selecting each item in turn lets later items in this loop see it
                // in SelectedIndices.
                lb.Items.Insert(index, kvPair.Value);
                lb.SetSelected(index, true);
                newSelectedIndex = kvPair.Key;
            }
        }

        private void Settings_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 13 is Enter.
            if (e.KeyChar == Convert.ToChar(13))
            {
                // Focus() moves input focus to the box and returns whether that worked. So when
                // ArkIP can take focus, Enter adds its text. InterIP is used only if ArkIP cannot
                // take focus, and OK only if neither can.
                if (ArkIP.Focus())
                    btnAdd_Click(sender, e);

                else if (InterIP.Focus())
                    btnAddINTER_Click(sender, e);

                else
                    button_ok_Click(sender, e);
            }
        }

        private void btnAddINTER_Click(object sender, EventArgs e)
        {
            // When the inter service id is this exact value, nothing is added to the inter list.
            if (params_.SerID_Inter == "QUOTE_FF_KW")
                return;

            string adr = this.InterIP.Text;
            bool add_success = AddAddress(this.lbAddressINTER, adr);

            if (add_success)
                this.InterIP.Text = "";
        }

        private void btnUpINTER_Click(object sender, EventArgs e)
        {
            MoveSelectedListBoxItem(lbAddressINTER, true);
        }

        private void btnDownINTER_Click(object sender, EventArgs e)
        {
            MoveSelectedListBoxItem(lbAddressINTER, false);
        }

        private void btnDeleteINTER_Click(object sender, EventArgs e)
        {
            for (int aa = lbAddressINTER.SelectedIndices.Count - 1; aa > -1; aa--)
            {
                int index = lbAddressINTER.SelectedIndices[aa];
                lbAddressINTER.Items.RemoveAt(index);
            }
        }
        /// <summary>
        /// Switching the inter brokerage swaps the inter service id and loads that brokerage's
        /// inter addresses into params_ in place.
        /// </summary>
        private void combBrok_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs only on a real change of service id, so reselecting the same brokerage keeps
            // the user's list.
            if (params_.SerID_Inter != APILib.ToInterSerID(combBrok.SelectedIndex))
            {
                params_.SerID_Inter = APILib.ToInterSerID(combBrok.SelectedIndex);
                EnBrokerage brok = APILib.ToInterBrokerage(params_.SerID_Inter);
                EnBrokerage brok_f = this.brok_;
                // The address string is taken from LoadInterAddress for the fixed brokerage and
                // the newly chosen one.
                params_.ArkAddress_Inter = ConnectionParams.LoadInterAddress(brok_f,brok, false);
                if (lbAddressINTER.Items.Count > 0)
                    lbAddressINTER.Items.Clear();

                // Choosing no inter brokerage leaves the inter list empty after the clear above.
                if (brok == EnBrokerage.BrokNull)
                    return;

                // Same host-part split as in _init_control_values.
                string[] cc = params_.ArkAddress_Inter.Split(';');
                foreach (string cr in cc)
                {
                    if (cr.Length > 0)
                        lbAddressINTER.Items.Add(cr.Split(':')[0]);
                }
            }
            
        }

        /// <summary>
        /// Adds typed text to the after list, clearing the box only on success.
        /// </summary>
        private void btnAfterAdd_Click(object sender, EventArgs e)
        {
            string adr = this.AfterIp.Text;
            bool add_success = AddAddress(this.lbAfteradr, adr);

            if (add_success)
                this.AfterIp.Text = "";
        }

        private void btnAfterUp_Click(object sender, EventArgs e)
        {
            MoveSelectedListBoxItem(lbAfteradr, true);
        }

        private void btnAfterDown_Click(object sender, EventArgs e)
        {
            MoveSelectedListBoxItem(lbAfteradr, false);
        }

        private void btnAfterDel_Click(object sender, EventArgs e)
        {
            // Reverse-order removal, for the same reason as in btnDelete_Click.
            for (int aa = lbAfteradr.SelectedIndices.Count - 1; aa > -1; aa--)
            {
                int index = lbAfteradr.SelectedIndices[aa];
                lbAfteradr.Items.RemoveAt(index);
            }
        }

        private void combFenviviaLV_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears the placeholder on entry so typing does not mix with it.
        /// </summary>
        private void Account_Enter(object sender, EventArgs e)
        {
            if (Account.Text == IDNULL)
                Account.Text = "";
        }

        private void Account_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Puts the placeholder back when the box is left empty. _flush_control_values turns it
        /// back into "".
        /// </summary>
        private void Account_Leave(object sender, EventArgs e)
        {
            if (Account.Text == "")
                Account.Text = Settings.IDNULL;
        }
    }
}
