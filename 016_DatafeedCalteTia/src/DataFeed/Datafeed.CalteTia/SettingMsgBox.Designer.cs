using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SvcGuide;


namespace DataFeed
{
    partial class Settings
    {
        CheckBox ckTWAfterConnect;
        TabPage tabPage5;
        Button btnAfterDel;
        Button btnAfterDown;
        Button btnAfterUp;
        Button btnAfterAdd;
        ListBox lbAfteradr;
        TextBox AfterIp;
        Label label8;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button_ok = new System.Windows.Forms.Button();
            this.Account = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.Password = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.ckTWAfterConnect = new System.Windows.Forms.CheckBox();
            this.ckINTERConnect = new System.Windows.Forms.CheckBox();
            this.ckTWConnect = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.Refresh_period = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.rbINTLM = new System.Windows.Forms.RadioButton();
            this.rbTWM = new System.Windows.Forms.RadioButton();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.cbFindLimit = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lbAddress = new System.Windows.Forms.ListBox();
            this.ArkIP = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.combBrok = new System.Windows.Forms.ComboBox();
            this.btnDeleteINTER = new System.Windows.Forms.Button();
            this.btnDownINTER = new System.Windows.Forms.Button();
            this.btnUpINTER = new System.Windows.Forms.Button();
            this.btnAddINTER = new System.Windows.Forms.Button();
            this.lbAddressINTER = new System.Windows.Forms.ListBox();
            this.InterIP = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPage5 = new System.Windows.Forms.TabPage();

            this.btnAfterDel = new System.Windows.Forms.Button();
            this.btnAfterDown = new System.Windows.Forms.Button();
            this.btnAfterUp = new System.Windows.Forms.Button();
            this.btnAfterAdd = new System.Windows.Forms.Button();
            this.lbAfteradr = new System.Windows.Forms.ListBox();
            this.AfterIp = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();

            this.button_cancel = new System.Windows.Forms.Button();
            this.btnDefault = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_ok
            // 
            this.button_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_ok.AutoSize = true;
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ok.Location = new System.Drawing.Point(247, 249);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 32);
            this.button_ok.TabIndex = 91;
            this.button_ok.Text = "儲存";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // Account
            // 
            this.Account.Location = new System.Drawing.Point(111, 17);
            this.Account.Name = "Account";
            this.Account.Size = new System.Drawing.Size(149, 22);
            this.Account.TabIndex = 11;
            this.Account.Click += new System.EventHandler(this.Account_Click);
            this.Account.Enter += new System.EventHandler(this.Account_Enter);
            this.Account.Leave += new System.EventHandler(this.Account_Leave);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "使用者帳號：";
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(111, 47);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(149, 22);
            this.Password.TabIndex = 12;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(16, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(77, 12);
            this.label4.TabIndex = 7;
            this.label4.Text = "使用者密碼：";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            
            this.tabControl1.Location = new System.Drawing.Point(13, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(411, 231);
            this.tabControl1.TabIndex = 16;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.ckTWAfterConnect);
            this.tabPage1.Controls.Add(this.ckINTERConnect);
            this.tabPage1.Controls.Add(this.ckTWConnect);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.Refresh_period);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.rbINTLM);
            this.tabPage1.Controls.Add(this.rbTWM);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.Account);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.Password);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(403, 205);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = " 一般設定 ";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // ckTWAfterConnect
            // 
            this.ckTWAfterConnect.AutoSize = true;
            this.ckTWAfterConnect.Location = new System.Drawing.Point(137, 155);
            this.ckTWAfterConnect.Name = "ckTWAfterConnect";
            this.ckTWAfterConnect.Size = new System.Drawing.Size(96, 16);
            this.ckTWAfterConnect.TabIndex = 23;
            this.ckTWAfterConnect.Text = "國內盤後連線";
            this.ckTWAfterConnect.UseVisualStyleBackColor = true;
            // 
            // ckINTERConnect
            // 
            this.ckINTERConnect.AutoSize = true;
            this.ckINTERConnect.Location = new System.Drawing.Point(18, 178);
            this.ckINTERConnect.Name = "ckINTERConnect";
            this.ckINTERConnect.Size = new System.Drawing.Size(96, 16);
            this.ckINTERConnect.TabIndex = 22;
            this.ckINTERConnect.Text = "國際行情連線";
            this.ckINTERConnect.UseVisualStyleBackColor = true;
            // 
            // ckTWConnect
            // 
            this.ckTWConnect.AutoSize = true;
            this.ckTWConnect.Checked = true;
            this.ckTWConnect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckTWConnect.Location = new System.Drawing.Point(18, 156);
            this.ckTWConnect.Name = "ckTWConnect";
            this.ckTWConnect.Size = new System.Drawing.Size(96, 16);
            this.ckTWConnect.TabIndex = 22;
            this.ckTWConnect.Text = "國內行情連線";
            this.ckTWConnect.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(189, 86);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(155, 12);
            this.label6.TabIndex = 21;
            this.label6.Text = "＊可設定10~1000，愈小愈快";
            // 
            // Refresh_period
            // 
            this.Refresh_period.Location = new System.Drawing.Point(111, 78);
            this.Refresh_period.Name = "Refresh_period";
            this.Refresh_period.Size = new System.Drawing.Size(72, 22);
            this.Refresh_period.TabIndex = 19;
            this.Refresh_period.Text = "10";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 81);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(98, 24);
            this.label5.TabIndex = 20;
            this.label5.Text = "畫面更新速度：";
            // 
            // rbINTLM
            // 
            this.rbINTLM.AutoSize = true;
            this.rbINTLM.Location = new System.Drawing.Point(18, 133);
            this.rbINTLM.Name = "rbINTLM";
            this.rbINTLM.Size = new System.Drawing.Size(242, 16);
            this.rbINTLM.TabIndex = 18;
            this.rbINTLM.Text = "國際分線歸法，10:45 = 10:44:00 ~ 10:44:59";
            this.rbINTLM.UseVisualStyleBackColor = true;
            // 
            // rbTWM
            // 
            this.rbTWM.AutoSize = true;
            this.rbTWM.Checked = true;
            this.rbTWM.Location = new System.Drawing.Point(18, 113);
            this.rbTWM.Name = "rbTWM";
            this.rbTWM.Size = new System.Drawing.Size(242, 16);
            this.rbTWM.TabIndex = 17;
            this.rbTWM.TabStop = true;
            this.rbTWM.Text = "台灣分線歸法，10:45 = 10:44:01 ~ 10:45:00";
            this.rbTWM.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.cbFindLimit);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(403, 205);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = " 商品檔 ";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // cbFindLimit
            // 
            this.cbFindLimit.AutoSize = true;
            this.cbFindLimit.Checked = true;
            this.cbFindLimit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbFindLimit.Location = new System.Drawing.Point(15, 22);
            this.cbFindLimit.Name = "cbFindLimit";
            this.cbFindLimit.Size = new System.Drawing.Size(156, 16);
            this.cbFindLimit.TabIndex = 0;
            this.cbFindLimit.Text = "商品查詢呈現上限 999 筆";
            this.cbFindLimit.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.btnDelete);
            this.tabPage3.Controls.Add(this.btnDown);
            this.tabPage3.Controls.Add(this.btnUp);
            this.tabPage3.Controls.Add(this.btnAdd);
            this.tabPage3.Controls.Add(this.lbAddress);
            this.tabPage3.Controls.Add(this.ArkIP);
            this.tabPage3.Controls.Add(this.label1);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(403, 205);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "國內行情伺服器";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(305, 145);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(72, 28);
            this.btnDelete.TabIndex = 4;
            this.btnDelete.Text = "刪除";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(305, 111);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(72, 28);
            this.btnDown.TabIndex = 4;
            this.btnDown.Text = "下移";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(305, 77);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(72, 28);
            this.btnUp.TabIndex = 4;
            this.btnUp.Text = "上移";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(305, 17);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(72, 26);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "新增";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 

            // lbAddress
            // 
            this.lbAddress.FormattingEnabled = true;
            this.lbAddress.ItemHeight = 12;
            this.lbAddress.Location = new System.Drawing.Point(18, 76);
            this.lbAddress.Name = "lbAddress";
            this.lbAddress.Size = new System.Drawing.Size(278, 112);
            this.lbAddress.TabIndex = 2;
            // 
            // ArkIP
            // 
            this.ArkIP.Location = new System.Drawing.Point(99, 22);
            this.ArkIP.Name = "ArkIP";
            this.ArkIP.Size = new System.Drawing.Size(197, 22);
            this.ArkIP.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "伺服器位址：";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.label7);
            this.tabPage4.Controls.Add(this.combBrok);
            this.tabPage4.Controls.Add(this.btnDeleteINTER);
            this.tabPage4.Controls.Add(this.btnDownINTER);
            this.tabPage4.Controls.Add(this.btnUpINTER);
            this.tabPage4.Controls.Add(this.btnAddINTER);
            this.tabPage4.Controls.Add(this.lbAddressINTER);
            this.tabPage4.Controls.Add(this.InterIP);
            this.tabPage4.Controls.Add(this.label2);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(403, 205);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "國際行情伺服器";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(13, 53);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 12);
            this.label7.TabIndex = 13;
            this.label7.Text = "服務商/券商：";
            // 
            // combBrok
            // 
            this.combBrok.FormattingEnabled = true;
            this.combBrok.Items.AddRange(new object[] {
            "",
            "YT：元大期貨",
            "CF：群益期貨",
            "PS：ixvalin"});
            this.combBrok.Location = new System.Drawing.Point(99, 50);
            this.combBrok.Name = "combBrok";
            this.combBrok.Size = new System.Drawing.Size(160, 20);
            this.combBrok.TabIndex = 12;
            this.combBrok.SelectedIndexChanged += new System.EventHandler(this.combBrok_SelectedIndexChanged);
            // 
            // btnDeleteINTER
            // 
            this.btnDeleteINTER.Location = new System.Drawing.Point(305, 145);
            this.btnDeleteINTER.Name = "btnDeleteINTER";
            this.btnDeleteINTER.Size = new System.Drawing.Size(72, 28);
            this.btnDeleteINTER.TabIndex = 9;
            this.btnDeleteINTER.Text = "刪除";
            this.btnDeleteINTER.UseVisualStyleBackColor = true;
            this.btnDeleteINTER.Click += new System.EventHandler(this.btnDeleteINTER_Click);
            // 
            // btnDownINTER
            // 
            this.btnDownINTER.Location = new System.Drawing.Point(305, 111);
            this.btnDownINTER.Name = "btnDownINTER";
            this.btnDownINTER.Size = new System.Drawing.Size(72, 28);
            this.btnDownINTER.TabIndex = 10;
            this.btnDownINTER.Text = "下移";
            this.btnDownINTER.UseVisualStyleBackColor = true;
            this.btnDownINTER.Click += new System.EventHandler(this.btnDownINTER_Click);
            // 
            // btnUpINTER
            // 
            this.btnUpINTER.Location = new System.Drawing.Point(305, 77);
            this.btnUpINTER.Name = "btnUpINTER";
            this.btnUpINTER.Size = new System.Drawing.Size(72, 28);
            this.btnUpINTER.TabIndex = 11;
            this.btnUpINTER.Text = "上移";
            this.btnUpINTER.UseVisualStyleBackColor = true;
            this.btnUpINTER.Click += new System.EventHandler(this.btnUpINTER_Click);
            // 
            // btnAddINTER
            // 
            this.btnAddINTER.Location = new System.Drawing.Point(305, 17);
            this.btnAddINTER.Name = "btnAddINTER";
            this.btnAddINTER.Size = new System.Drawing.Size(72, 26);
            this.btnAddINTER.TabIndex = 8;
            this.btnAddINTER.Text = "新增";
            this.btnAddINTER.UseVisualStyleBackColor = true;
            this.btnAddINTER.Click += new System.EventHandler(this.btnAddINTER_Click);
            // 
            // lbAddressINTER
            // 
            this.lbAddressINTER.FormattingEnabled = true;
            this.lbAddressINTER.ItemHeight = 12;
            this.lbAddressINTER.Location = new System.Drawing.Point(18, 76);
            this.lbAddressINTER.Name = "lbAddressINTER";
            this.lbAddressINTER.Size = new System.Drawing.Size(278, 112);
            this.lbAddressINTER.TabIndex = 7;
            // 
            // InterIP
            // 
            this.InterIP.Location = new System.Drawing.Point(99, 22);
            this.InterIP.Name = "InterIP";
            this.InterIP.Size = new System.Drawing.Size(197, 22);
            this.InterIP.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 12);
            this.label2.TabIndex = 5;
            this.label2.Text = "伺服器位址：";
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.btnAfterDel);
            this.tabPage5.Controls.Add(this.btnAfterDown);
            this.tabPage5.Controls.Add(this.btnAfterUp);
            this.tabPage5.Controls.Add(this.btnAfterAdd);
            this.tabPage5.Controls.Add(this.lbAfteradr);
            this.tabPage5.Controls.Add(this.AfterIp);
            this.tabPage5.Controls.Add(this.label8);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(403, 205);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "國內盤後伺服器";
            this.tabPage5.UseVisualStyleBackColor = true;

            // btnAfterDel
            // 
            this.btnAfterDel.Location = new System.Drawing.Point(306, 145);
            this.btnAfterDel.Name = "btnAfterDel";
            this.btnAfterDel.Size = new System.Drawing.Size(72, 28);
            this.btnAfterDel.TabIndex = 9;
            this.btnAfterDel.Text = "刪除";
            this.btnAfterDel.UseVisualStyleBackColor = true;
            this.btnAfterDel.Click += new System.EventHandler(this.btnAfterDel_Click);
            // 
            // btnAfterDown
            // 
            this.btnAfterDown.Location = new System.Drawing.Point(306, 111);
            this.btnAfterDown.Name = "btnAfterDown";
            this.btnAfterDown.Size = new System.Drawing.Size(72, 28);
            this.btnAfterDown.TabIndex = 10;
            this.btnAfterDown.Text = "下移";
            this.btnAfterDown.UseVisualStyleBackColor = true;
            this.btnAfterDown.Click += new System.EventHandler(this.btnAfterDown_Click);
            // 
            // btnAfterUp
            // 
            this.btnAfterUp.Location = new System.Drawing.Point(306, 77);
            this.btnAfterUp.Name = "btnAfterUp";
            this.btnAfterUp.Size = new System.Drawing.Size(72, 28);
            this.btnAfterUp.TabIndex = 11;
            this.btnAfterUp.Text = "上移";
            this.btnAfterUp.UseVisualStyleBackColor = true;
            this.btnAfterUp.Click += new System.EventHandler(this.btnAfterUp_Click);
            // 
            // btnAfterAdd
            // 
            this.btnAfterAdd.Location = new System.Drawing.Point(306, 17);
            this.btnAfterAdd.Name = "btnAfterAdd";
            this.btnAfterAdd.Size = new System.Drawing.Size(72, 26);
            this.btnAfterAdd.TabIndex = 8;
            this.btnAfterAdd.Text = "新增";
            this.btnAfterAdd.UseVisualStyleBackColor = true;
            this.btnAfterAdd.Click += new System.EventHandler(this.btnAfterAdd_Click);
            // 
            // lbAfteradr
            // 
            this.lbAfteradr.FormattingEnabled = true;
            this.lbAfteradr.ItemHeight = 12;
            this.lbAfteradr.Location = new System.Drawing.Point(19, 76);
            this.lbAfteradr.Name = "lbAfteradr";
            this.lbAfteradr.Size = new System.Drawing.Size(278, 112);
            this.lbAfteradr.TabIndex = 7;
            // 
            // AfterIp
            // 
            this.AfterIp.Location = new System.Drawing.Point(100, 22);
            this.AfterIp.Name = "AfterIp";
            this.AfterIp.Size = new System.Drawing.Size(197, 22);
            this.AfterIp.TabIndex = 6;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(17, 25);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(77, 12);
            this.label8.TabIndex = 5;
            this.label8.Text = "伺服器位址：";
            // 
            // button_cancel
            // 
            this.button_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(345, 249);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 32);
            this.button_cancel.TabIndex = 92;
            this.button_cancel.Text = "取消";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // btnDefault
            // 
            this.btnDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDefault.Location = new System.Drawing.Point(23, 249);
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Size = new System.Drawing.Size(75, 32);
            this.btnDefault.TabIndex = 93;
            this.btnDefault.Text = "回復預設值";
            this.btnDefault.UseVisualStyleBackColor = true;
            this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
            // 
            // Settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(435, 292);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnDefault);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "凱衛數據源登入設定";
            this.TopMost = true;
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Settings_KeyPress);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
