/*
 * A borderless, top-most modal login dialog. The constructor creates the broker login object,
 * loads the connection parameters from the registry, and picks the server radio button from the
 * first entry, creating and saving a default entry when there is none. ShowLoginDialog fills the
 * username from the saved settings and blocks in ShowDialog. While it waits, Enter or the login
 * label runs CheckLogin, which fills Result, Username and Password through bl. Loading the form
 * logs component versions and zips the log folder; the setup and exit labels close the dialog with
 * Result false.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using FENBEREL.President.Properties;
using System.Diagnostics;
using Microsoft.Win32;
using Ionic.Zip;

namespace Fenvivia
{
    public class BrokerLoginDlg : Form
    {
        private Panel pnlTest;
        private TextBox txtUsername;
        private Panel pnlContainer;
        private Label label3;
        private MaskedTextBox txtPassword;
        private Label labelExit;
        private Label labelLogin;
        private Label labelSetup;
        private Label labelSetup2;
        private Label labelExit2;
        private Label labelForget2;
        private Label labelLogin2;
        private Label labelBackground2;
        private CheckBox chkSaveName;
        private Label labOrderVer;
        private Label labMainVer;
        private RadioButton rbtnSim;
        private RadioButton rbtnMain;
        private Label labDatafeedVer;
        /// <summary>
        /// Loaded in the constructor from CommonRegKey; only its first entry is read, to choose
        /// between the main and test server.
        /// </summary>
        private BrokerConnectionParams connParams;
        /// <summary>
        /// Does the credential check, logging and settings dialog; it must exist before
        /// RestoreServerSetting, whose default entry reads bl.BrokerName.
        /// </summary>
        private BrokerLogin bl;
        /// <summary>
        /// Written by CheckLogin and reset to false by ShowLoginDialog, the exit label and the
        /// setup label; ShowLoginDialog returns it after ShowDialog ends.
        /// </summary>
        private bool Result;
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrokerLoginDlg));
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.pnlTest = new System.Windows.Forms.Panel();
            this.labMainVer = new System.Windows.Forms.Label();
            this.labDatafeedVer = new System.Windows.Forms.Label();
            this.rbtnSim = new System.Windows.Forms.RadioButton();
            this.rbtnMain = new System.Windows.Forms.RadioButton();
            this.labOrderVer = new System.Windows.Forms.Label();
            this.chkSaveName = new System.Windows.Forms.CheckBox();
            this.labelBackground2 = new System.Windows.Forms.Label();
            this.labelSetup2 = new System.Windows.Forms.Label();
            this.labelExit2 = new System.Windows.Forms.Label();
            this.labelForget2 = new System.Windows.Forms.Label();
            this.labelLogin2 = new System.Windows.Forms.Label();
            this.labelSetup = new System.Windows.Forms.Label();
            this.labelExit = new System.Windows.Forms.Label();
            this.labelLogin = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.MaskedTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.pnlContainer.SuspendLayout();
            this.pnlTest.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContainer
            // 
            this.pnlContainer.Controls.Add(this.pnlTest);
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(452, 301);
            this.pnlContainer.TabIndex = 1;
            // 
            // pnlTest
            // 
            this.pnlTest.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlTest.BackgroundImage = FENBEREL.President.Properties.Resources.pnlTest_BackgroundImage;
            this.pnlTest.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlTest.Controls.Add(this.labMainVer);
            this.pnlTest.Controls.Add(this.labDatafeedVer);
            this.pnlTest.Controls.Add(this.rbtnSim);
            this.pnlTest.Controls.Add(this.rbtnMain);
            this.pnlTest.Controls.Add(this.labOrderVer);
            this.pnlTest.Controls.Add(this.chkSaveName);
            this.pnlTest.Controls.Add(this.labelBackground2);
            this.pnlTest.Controls.Add(this.labelSetup2);
            this.pnlTest.Controls.Add(this.labelExit2);
            this.pnlTest.Controls.Add(this.labelForget2);
            this.pnlTest.Controls.Add(this.labelLogin2);
            this.pnlTest.Controls.Add(this.labelSetup);
            this.pnlTest.Controls.Add(this.labelExit);
            this.pnlTest.Controls.Add(this.labelLogin);
            this.pnlTest.Controls.Add(this.txtPassword);
            this.pnlTest.Controls.Add(this.label3);
            this.pnlTest.Controls.Add(this.txtUsername);
            this.pnlTest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTest.Location = new System.Drawing.Point(0, 0);
            this.pnlTest.Name = "pnlTest";
            this.pnlTest.Size = new System.Drawing.Size(452, 301);
            this.pnlTest.TabIndex = 0;
            // 
            // labMainVer
            // 
            this.labMainVer.AutoSize = true;
            this.labMainVer.BackColor = System.Drawing.Color.Transparent;
            this.labMainVer.Font = new System.Drawing.Font("新細明體", 8F);
            this.labMainVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.labMainVer.Location = new System.Drawing.Point(157, 235);
            this.labMainVer.Name = "labMainVer";
            this.labMainVer.Size = new System.Drawing.Size(34, 11);
            this.labMainVer.TabIndex = 18;
            this.labMainVer.Text = "6.0.3.0";
            // 
            // labDatafeedVer
            // 
            this.labDatafeedVer.AutoSize = true;
            this.labDatafeedVer.BackColor = System.Drawing.Color.Transparent;
            this.labDatafeedVer.Font = new System.Drawing.Font("新細明體", 8F);
            this.labDatafeedVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.labDatafeedVer.Location = new System.Drawing.Point(412, 235);
            this.labDatafeedVer.Name = "labDatafeedVer";
            this.labDatafeedVer.Size = new System.Drawing.Size(39, 11);
            this.labDatafeedVer.TabIndex = 21;
            this.labDatafeedVer.Text = "1.0.9.11";
            // 
            // rbtnSim
            // 
            this.rbtnSim.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rbtnSim.AutoSize = true;
            this.rbtnSim.BackColor = System.Drawing.Color.Transparent;
            this.rbtnSim.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.rbtnSim.Location = new System.Drawing.Point(271, 150);
            this.rbtnSim.Name = "rbtnSim";
            this.rbtnSim.Size = new System.Drawing.Size(71, 16);
            this.rbtnSim.TabIndex = 20;
            this.rbtnSim.Text = "測試主機";
            this.rbtnSim.UseVisualStyleBackColor = false;
            // 
            // rbtnMain
            // 
            this.rbtnMain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rbtnMain.AutoSize = true;
            this.rbtnMain.BackColor = System.Drawing.Color.Transparent;
            this.rbtnMain.Checked = true;
            this.rbtnMain.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.rbtnMain.Location = new System.Drawing.Point(187, 150);
            this.rbtnMain.Name = "rbtnMain";
            this.rbtnMain.Size = new System.Drawing.Size(71, 16);
            this.rbtnMain.TabIndex = 19;
            this.rbtnMain.TabStop = true;
            this.rbtnMain.Text = "正式主機";
            this.rbtnMain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rbtnMain.UseVisualStyleBackColor = false;
            // 
            // labOrderVer
            // 
            this.labOrderVer.AutoSize = true;
            this.labOrderVer.BackColor = System.Drawing.Color.Transparent;
            this.labOrderVer.Font = new System.Drawing.Font("新細明體", 8F);
            this.labOrderVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.labOrderVer.Location = new System.Drawing.Point(270, 235);
            this.labOrderVer.Name = "labOrderVer";
            this.labOrderVer.Size = new System.Drawing.Size(69, 11);
            this.labOrderVer.TabIndex = 17;
            this.labOrderVer.Text = "1.0.4151.35000";
            // 
            // chkSaveName
            // 
            this.chkSaveName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkSaveName.AutoSize = true;
            this.chkSaveName.BackColor = System.Drawing.Color.Transparent;
            this.chkSaveName.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSaveName.ForeColor = System.Drawing.SystemColors.Desktop;
            this.chkSaveName.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.chkSaveName.Location = new System.Drawing.Point(369, 150);
            this.chkSaveName.Name = "chkSaveName";
            this.chkSaveName.Size = new System.Drawing.Size(15, 14);
            this.chkSaveName.TabIndex = 3;
            this.chkSaveName.UseVisualStyleBackColor = false;
            // 
            // labelBackground2
            // 
            this.labelBackground2.AutoSize = true;
            this.labelBackground2.Location = new System.Drawing.Point(562, 213);
            this.labelBackground2.Name = "labelBackground2";
            this.labelBackground2.Size = new System.Drawing.Size(33, 12);
            this.labelBackground2.TabIndex = 16;
            this.labelBackground2.Text = "label1";
            this.labelBackground2.Visible = false;
            // 
            // labelSetup2
            // 
            this.labelSetup2.BackColor = System.Drawing.Color.Transparent;
            this.labelSetup2.Image = ((System.Drawing.Image)(resources.GetObject("labelSetup2.Image")));
            this.labelSetup2.Location = new System.Drawing.Point(549, 156);
            this.labelSetup2.Name = "labelSetup2";
            this.labelSetup2.Size = new System.Drawing.Size(72, 23);
            this.labelSetup2.TabIndex = 14;
            this.labelSetup2.Visible = false;
            // 
            // labelExit2
            // 
            this.labelExit2.BackColor = System.Drawing.Color.Transparent;
            this.labelExit2.Image = ((System.Drawing.Image)(resources.GetObject("labelExit2.Image")));
            this.labelExit2.Location = new System.Drawing.Point(549, 119);
            this.labelExit2.Name = "labelExit2";
            this.labelExit2.Size = new System.Drawing.Size(72, 23);
            this.labelExit2.TabIndex = 13;
            this.labelExit2.Visible = false;
            // 
            // labelForget2
            // 
            this.labelForget2.BackColor = System.Drawing.Color.Transparent;
            this.labelForget2.Image = ((System.Drawing.Image)(resources.GetObject("labelForget2.Image")));
            this.labelForget2.Location = new System.Drawing.Point(549, 82);
            this.labelForget2.Name = "labelForget2";
            this.labelForget2.Size = new System.Drawing.Size(72, 23);
            this.labelForget2.TabIndex = 12;
            this.labelForget2.Visible = false;
            // 
            // labelLogin2
            // 
            this.labelLogin2.BackColor = System.Drawing.Color.Transparent;
            this.labelLogin2.Image = ((System.Drawing.Image)(resources.GetObject("labelLogin2.Image")));
            this.labelLogin2.Location = new System.Drawing.Point(549, 45);
            this.labelLogin2.Name = "labelLogin2";
            this.labelLogin2.Size = new System.Drawing.Size(72, 23);
            this.labelLogin2.TabIndex = 11;
            this.labelLogin2.Visible = false;
            // 
            // labelSetup
            // 
            this.labelSetup.BackColor = System.Drawing.Color.Transparent;
            this.labelSetup.Image = global::FENBEREL.President.Properties.Resources.labelSetup_Image;
            this.labelSetup.Location = new System.Drawing.Point(353, 184);
            this.labelSetup.Name = "labelSetup";
            this.labelSetup.Size = new System.Drawing.Size(72, 23);
            this.labelSetup.TabIndex = 7;
            this.labelSetup.Visible = false;
            this.labelSetup.MouseLeave += new System.EventHandler(this.labelSetup_MouseLeave);
            this.labelSetup.Click += new System.EventHandler(this.labelSetup_Click);
            this.labelSetup.MouseEnter += new System.EventHandler(this.labelSetup_MouseEnter);
            // 
            // labelExit
            // 
            this.labelExit.BackColor = System.Drawing.Color.Transparent;
            this.labelExit.Image = global::FENBEREL.President.Properties.Resources.labelExit_Image;
            this.labelExit.Location = new System.Drawing.Point(269, 184);
            this.labelExit.Name = "labelExit";
            this.labelExit.Size = new System.Drawing.Size(72, 23);
            this.labelExit.TabIndex = 6;
            this.labelExit.MouseLeave += new System.EventHandler(this.labelExit_MouseLeave);
            this.labelExit.MouseMove += new System.Windows.Forms.MouseEventHandler(this.labelExit_MouseMove);
            this.labelExit.Click += new System.EventHandler(this.labelExit_Click);
            // 
            // labelLogin
            // 
            this.labelLogin.BackColor = System.Drawing.Color.Transparent;
            this.labelLogin.Image = global::FENBEREL.President.Properties.Resources.labelLogin_Image;
            this.labelLogin.Location = new System.Drawing.Point(185, 184);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new System.Drawing.Size(72, 23);
            this.labelLogin.TabIndex = 4;
            this.labelLogin.MouseLeave += new System.EventHandler(this.labelLogin_MouseLeave);
            this.labelLogin.Click += new System.EventHandler(this.labelLogin_Click);
            this.labelLogin.MouseEnter += new System.EventHandler(this.labelLogin_MouseEnter);
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.Font = new System.Drawing.Font("Times New Roman", 7.5F);
            this.txtPassword.Location = new System.Drawing.Point(265, 121);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(160, 19);
            this.txtPassword.TabIndex = 2;
            this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPassword_KeyDown);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(166, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0, 12);
            this.label3.TabIndex = 6;
            // 
            // txtUsername
            // 
            this.txtUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtUsername.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.txtUsername.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.txtUsername.Font = new System.Drawing.Font("Times New Roman", 10F);
            this.txtUsername.Location = new System.Drawing.Point(265, 88);
            this.txtUsername.MaxLength = 20;
            this.txtUsername.Multiline = true;
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(160, 19);
            this.txtUsername.TabIndex = 1;
            this.txtUsername.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUsername_KeyDown);
            // 
            // BrokerLoginDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(452, 301);
            this.Controls.Add(this.pnlContainer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BrokerLoginDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Harborline BraraVex";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.BrokerLogin_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BrokerLogin_KeyPress);
            this.pnlContainer.ResumeLayout(false);
            this.pnlTest.ResumeLayout(false);
            this.pnlTest.PerformLayout();
            this.ResumeLayout(false);

        }
        private System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrokerLoginDlg));
        private string CommonRegKey = Resources.CommonRegKey;
        /// <summary>
        /// Username and Password are filled as out arguments by bl.CheckLogin and copied to the
        /// callers of ShowLoginDialog.
        /// </summary>
        private string Username = "";
        private string Password = "";
        /// <summary>
        /// Compared with the first saved entry's host to decide whether the main-server radio
        /// button is checked.
        /// </summary>
        private string MainServerAddress = Resources.MainServerAddress;
        private string caption = "Lakeside BraraVex";
        string progname = "President BraraVex64";


        /// <summary>
        /// InitializeComponent must run first because RestoreServerSetting sets the radio buttons
        /// it creates.
        /// </summary>
        public BrokerLoginDlg()
        {
            InitializeComponent();
            bl = new FENBEREL.President.PresidentBrokerLogin();
            connParams = BrokerConnectionParams.Load(CommonRegKey);
            RestoreServerSetting();
            this.BringToFront();
        }
        /// <summary>
        /// The radio buttons map to 0 for main and 1 for test, and 0 when neither is checked; the
        /// setter treats any value other than 1, such as 2, as main.
        /// </summary>
        int ServerSelect
        {
            get
            {
                int nRtn = 0;
                if (this.rbtnMain.Checked)
                {
                    nRtn = 0;
                }
                else if (this.rbtnSim.Checked)
                {
                    nRtn = 1;
                }
                else
                {
                    nRtn = 0;
                }
                return nRtn;
            }
            set
            {
                if (value == 1)//測試機
                {
                    rbtnSim.Checked = true; ;
                }
                else//主機
                {
                    rbtnMain.Checked = true;
                }
            }
        }
        /// <summary>
        /// Only when the checkbox is checked and result is true does this store the uppercased name
        /// ("abc" becomes "ABC"), the checkbox state and the server index; otherwise it resets them
        /// to "", false and 0. Both branches write the settings with Save.
        /// </summary>
        private void SaveUserName(bool result)
        {

            if (chkSaveName.Checked && result)
            {
                FENBEREL.President.Properties.Settings.Default.LoginUserName = txtUsername.Text.ToUpper();
                FENBEREL.President.Properties.Settings.Default.CheckSaveState = chkSaveName.Checked;


                FENBEREL.President.Properties.Settings.Default.SeverSelect = this.ServerSelect;
                FENBEREL.President.Properties.Settings.Default.Save();
            }
            else
            {
                FENBEREL.President.Properties.Settings.Default.LoginUserName = "";
                FENBEREL.President.Properties.Settings.Default.CheckSaveState = false;
                FENBEREL.President.Properties.Settings.Default.SeverSelect = 0;
                FENBEREL.President.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// A first entry whose HostParam compares equal to MainServerAddress selects main, and any
        /// other host selects test. An empty list selects main and adds and saves a default entry.
        /// Exceptions appear in a message box and are not rethrown.
        /// </summary>
        private void RestoreServerSetting()
        {
            try
            {
                if (connParams.Count > 0)
                {
                    BrokerConnectionParam bcp_ = connParams[0];

                    if (bcp_.HostParam.CompareTo(MainServerAddress) == 0)
                    {
                        this.ServerSelect = 0;
                    }
                    else
                    {
                        this.ServerSelect = 1;
                    }
                }
                else
                {
                    this.ServerSelect = 0;
                    BrokerConnectionParam bcp_ = new BrokerConnectionParam(Tools.Object2<bool>(true), Tools.Object2String(bl.BrokerName), Tools.Object2String("8787"), Tools.Object2String("5900801015"), Tools.Object2String(MainServerAddress), Tools.Object2String("CTP2FENVIVIA"), Tools.Object2String("81"), Tools.Object2String("012345"));
                    connParams.Add(bcp_);
                    connParams.Save(CommonRegKey);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message.ToString(), caption);
            }
        }

       
        /// <summary>
        /// On failure with bl.checkUpdata false, the dialog closes with Result false. Otherwise a
        /// failure clears both fields and refocuses the username box. Setting DialogResult to None
        /// keeps the modal dialog open for another try.
        /// </summary>
        private void CheckLogin()
        {

            Result = bl.CheckLogin(ServerSelect, txtUsername.Text, txtPassword.Text, out Username, out Password);

            if (Result == false)
            {
                if (bl.checkUpdata == false)
                { Close(); }
                else
                {
                    txtUsername.Text = string.Empty;
                    txtPassword.Text = string.Empty;
                    txtUsername.Focus();
                    txtUsername.BringToFront();
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                }
            }
            else
            {
                // Success closes the dialog with DialogResult OK, so ShowDialog returns and
                // ShowLoginDialog reports true.
                Close();
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        public bool ShowLoginDialog(out string rtnUsername, out string rtnPassword)
        {
            Result = false;
            Username = "";
            Password = "";

            txtUsername.Text = FENBEREL.President.Properties.Settings.Default.LoginUserName;
            txtUsername.Select(txtUsername.Text.Length, 0);
            txtPassword.Text = "";
            chkSaveName.Checked = FENBEREL.President.Properties.Settings.Default.CheckSaveState;
            // This changes only the in-memory setting; it is written to disk only if SaveUserName
            // later calls Save.
            if (FENBEREL.President.Properties.Settings.Default.SeverSelect != 0)
            {
                FENBEREL.President.Properties.Settings.Default.SeverSelect = 0;
            }

            // A remembered name (non-empty with the checkbox set) puts focus on the password box,
            // so only the password needs typing.
            if (txtUsername.Text.Length > 0 && chkSaveName.Checked == true)
            {
                ActiveControl = txtPassword;
            }
            else
            {
                ActiveControl = txtUsername;
            }

            // Blocks until a handler closes the form; the credentials read afterwards are whatever
            // CheckLogin captured.
            ShowDialog();

            rtnUsername = Username;
            rtnPassword = Password;

            return Result;
        }

        /// <summary>
        /// 是否可進行登入
        /// </summary>
        private void EnterCheckLogin(Keys keyCode)
        {
            // Keys other than Return are ignored.
            if (keyCode == System.Windows.Forms.Keys.Return)
            {
                CheckLogin();
            }
        }

        private void txtUsername_KeyDown(object sender, KeyEventArgs e)
        {
            EnterCheckLogin(e.KeyCode);
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            EnterCheckLogin(e.KeyCode);
        }

        /// <summary>
        /// Login is not tried if either box is empty. Unlike the Enter-key paths, this handler also
        /// saves settings afterward. When checkUpdata is false and the box is checked, SaveUserName
        /// gets true and stores the name whatever Result was; otherwise storing depends on Result.
        /// </summary>
        private void labelLogin_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtUsername.Text) || string.IsNullOrEmpty(txtPassword.Text))
            {
                MessageBox.Show("請輸入帳號密碼");
            }
            else
            {
                CheckLogin();
                if (bl.checkUpdata == false && chkSaveName.Checked == true)
                {
                    SaveUserName(chkSaveName.Checked);
                }
                else
                {
                    SaveUserName(Result);
                }
            }
        }

        /// <summary>
        /// Clearing the outputs makes ShowLoginDialog return false with empty credentials.
        /// </summary>
        private void labelExit_Click(object sender, EventArgs e)
        {
            Result = false;
            Username = "";
            Password = "";
            Close();
        }

        /// <summary>
        /// TopMost is dropped while bl.PropertySetting runs, so its windows can appear above this
        /// form. The dialog then closes with Result false, and the caller must open it again.
        /// </summary>
        private void labelSetup_Click(object sender, EventArgs e)
        {

            TopMost = false;
            bl.PropertySetting();
            MessageBox.Show(this, "設定已變更,請重新開啟" + caption);
            TopMost = true;
            Result = false;
            this.Close();
        }

        private void BrokerLogin_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A carriage return typed while the form itself has keyboard input also starts a login
            // attempt.
            if (e.KeyChar == '\r')
            {
                CheckLogin();
            }
        }

        /// <summary>
        /// Any failure clears all three version labels and logs the message instead of stopping the
        /// load. Causes include a missing registry subkey, which makes an OpenSubKey call return
        /// null, and a missing file. Logging, the background reset, zipping and activation still
        /// run.
        /// </summary>
        private void BrokerLogin_Load(object sender, EventArgs e)
        {
            try
            {
                labOrderVer.Text = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
                // GetValue falls back to a fixed install path when RootDirectory is absent.
                string FilePath = Registry.CurrentUser.OpenSubKey("SOFTWARE").OpenSubKey("IxteTo").OpenSubKey(progname).GetValue("RootDirectory", @"C:\President\President BraraVex64\" + progname).ToString();
                // The directory and file name are joined without a separator, so the stored
                // directory must end with a backslash.
                string mcFileName = FilePath + progname + ".exe";
                string offFileName = FilePath + @"Datafeeds\KWAYV2\Datafeed.President64V2.dll";
                FileVersionInfo FileVer_Mc = FileVersionInfo.GetVersionInfo(mcFileName);
                FileVersionInfo FileVer_off = FileVersionInfo.GetVersionInfo(offFileName);
                labMainVer.Text = FileVer_Mc.ProductVersion.ToString();
                labDatafeedVer.Text = FileVer_off.ProductVersion.ToString();
            }
            catch (Exception ex)
            {
                bl.WriteToLog("本機元件資訊取得失敗:" + ex.Message);
                labMainVer.Text = "";
                labOrderVer.Text = "";
                labDatafeedVer.Text = "";
            }
            bl.WriteToLog("主程式:" + labMainVer.Text + " 行情元件:" + labDatafeedVer.Text + " 下單元件:" + labOrderVer.Text);
            this.pnlTest.BackgroundImage = FENBEREL.President.Properties.Resources.pnlTest_BackgroundImage;

            ZipMClog();

            Activate();
        }

        /// <summary>
        /// Zips the whole Logs folder under LocalUserAppDataPath into MCLogZip, naming both the
        /// file and its inner folder after the current time to the minute. A second run in the same
        /// minute deletes and replaces the earlier archive. Missing folders are created first, so
        /// an empty log folder still gives a zip. Errors are logged and shown, not rethrown.
        /// </summary>
        private void ZipMClog()
        {
            DateTime ZipTime = System.DateTime.Now;
            string MClogPath = Path.Combine(Application.LocalUserAppDataPath.ToString(), "Logs");
            string NewZipFolderBase = Path.Combine(Application.LocalUserAppDataPath.ToString(), "MCLogZip");
            string NewZipFile = Path.Combine(NewZipFolderBase, String.Format("{0}.zip", ZipTime.ToString("yyyyMMddHHmm")));

            // 如果BraravexLog目錄不存在，則自動建立一個
            if (!Directory.Exists(MClogPath))
            {
                Directory.CreateDirectory(MClogPath);
            }
            // 如果MCLogZip目錄不存在，則自動建立一個
            if (!Directory.Exists(NewZipFolderBase))
            {
                Directory.CreateDirectory(NewZipFolderBase);
            }

            if (System.IO.File.Exists(NewZipFile))
            {
                System.IO.File.Delete(NewZipFile);
            }

            try
            {
                using (System.IO.FileStream fs = new FileStream(NewZipFile, FileMode.OpenOrCreate))      //可重複建立
                {
                    using (ZipFile zip = new ZipFile(Encoding.Default))
                    {
                        zip.AddDirectory(MClogPath, ZipTime.ToString("yyyyMMddHHmm"));
                        zip.Comment = "This zip was created at " + System.DateTime.Now.ToString("G");
                        zip.Save(fs);
                    }
                }
            }
            catch (Exception ex) { if (bl != null) bl.WriteToLog("MultichartLog檔壓縮Exception:" + ex.Message); MessageBox.Show("MultichartLog檔壓縮Exception:" + ex.Message, caption); }
        }
        /// <summary>
        /// Places the caret at the end of the prefilled username with nothing selected.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            txtUsername.SelectionLength = 0;
            txtUsername.SelectionStart = this.txtUsername.Text.Length;
            base.OnShown(e);
        }

        private void labelLogin_MouseLeave(object sender, EventArgs e)
        {
            labelLogin.Image = FENBEREL.President.Properties.Resources.labelLogin_Image;
        }

        private void labelLogin_MouseEnter(object sender, EventArgs e)
        {
            labelLogin.Image = FENBEREL.President.Properties.Resources.labelLogin2_Image;
        }

        /// <summary>
        /// This uses MouseMove rather than MouseEnter, so the hover image is assigned again on
        /// every movement over the label; MouseLeave restores the normal image.
        /// </summary>
        private void labelExit_MouseMove(object sender, MouseEventArgs e)
        {
            labelExit.Image = FENBEREL.President.Properties.Resources.labelExit2_Image;
        }

        private void labelExit_MouseLeave(object sender, EventArgs e)
        {
            labelExit.Image = FENBEREL.President.Properties.Resources.labelExit_Image;
        }

        private void labelSetup_MouseEnter(object sender, EventArgs e)
        {
            labelSetup.Image = FENBEREL.President.Properties.Resources.labelSetup2_Image;
        }

        private void labelSetup_MouseLeave(object sender, EventArgs e)
        {
            labelSetup.Image = FENBEREL.President.Properties.Resources.labelSetup_Image;
        }

        private void comboBoxServer_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
