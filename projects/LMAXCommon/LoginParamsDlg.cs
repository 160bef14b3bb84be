using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.Lmax.Api;

namespace LMAX.Common
{
    /// <summary>
    /// The LMAX connection settings window of the data feed (049) and the trading plug-in (043): account type
    /// (demo/live, which sets the venue URL), URL, user name, password, heartbeats and, for the data feed, whether
    /// downloaded history files are cached and trades are built from ask/bid. OK stores the settings under the
    /// given context ("Feed" or "Trading") and leaves them in Params.
    /// </summary>
    public class LoginParamsDlg : Form
    {
        /// <summary>The venue URL of each product type.</summary>
        public sealed class DefaultConfigVSUrl
        {
            static readonly Dictionary<ProductType, string> s_urls = new Dictionary<ProductType, string>
            {
                { ProductType.CFD_DEMO, "https://web-order.london-demo.lmax.com" },
                { ProductType.CFD_LIVE, "https://web-order.london.lmax.com" },
            };

            public string this[ProductType _type]
            {
                get { return s_urls[_type]; }
            }
        }

        readonly string m_ctx;
        readonly ComboBox m_type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        readonly TextBox m_url = new TextBox();
        readonly TextBox m_user = new TextBox();
        readonly TextBox m_password = new TextBox { UseSystemPasswordChar = true };
        readonly CheckBox m_heartbeats = new CheckBox { Text = "Use heartbeats", AutoSize = true };
        readonly CheckBox m_cache = new CheckBox { Text = "Cache downloaded history files", AutoSize = true };
        readonly CheckBox m_trades = new CheckBox { Text = "Build trades from ask/bid", AutoSize = true };

        public LoginParamsDlg(LoginParams _params, string _ctx, string _title, bool _data_feed_options)
        {
            m_ctx = _ctx;
            Params = _params ?? LoginParams.Default;

            Text = _title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, _data_feed_options ? 250 : 200);

            m_type.Items.AddRange(new object[] { "Demo", "Live" });
            m_type.SelectedIndex = Params.PType == ProductType.CFD_LIVE ? 1 : 0;
            m_type.SelectedIndexChanged += (s, e) => m_url.Text = new DefaultConfigVSUrl()[SelectedType];
            m_url.Text = Params.Url;
            m_user.Text = Params.UserName;
            m_password.Text = Params.Password;
            m_heartbeats.Checked = Params.UseHeartbeats;
            m_cache.Checked = Params.CacheDownloadedFiles;
            m_trades.Checked = Params.BuildTradesFromAskBid;

            int y = 12;
            AddRow("Account type:", m_type, ref y);
            AddRow("Server URL:", m_url, ref y);
            AddRow("User name:", m_user, ref y);
            AddRow("Password:", m_password, ref y);
            AddCheck(m_heartbeats, ref y);
            if (_data_feed_options)
            {
                AddCheck(m_cache, ref y);
                AddCheck(m_trades, ref y);
            }

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, y + 8), Size = new Size(80, 26) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(288, y + 8), Size = new Size(80, 26) };
            ok.Click += (s, e) => Accept();
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The settings: those given, or after OK those entered.</summary>
        public LoginParams Params { get; private set; }

        ProductType SelectedType
        {
            get { return m_type.SelectedIndex == 1 ? ProductType.CFD_LIVE : ProductType.CFD_DEMO; }
        }

        void AddRow(string _label, Control _control, ref int _y)
        {
            Controls.Add(new Label { Text = _label, Location = new Point(12, _y + 3), AutoSize = true });
            _control.Location = new Point(110, _y);
            _control.Width = 258;
            Controls.Add(_control);
            _y += 30;
        }

        void AddCheck(CheckBox _check, ref int _y)
        {
            _check.Location = new Point(110, _y);
            Controls.Add(_check);
            _y += 24;
        }

        void Accept()
        {
            Params = new LoginParams(m_url.Text.Trim(), m_user.Text.Trim(), m_password.Text, SelectedType)
            {
                UseHeartbeats = m_heartbeats.Checked,
                CacheDownloadedFiles = m_cache.Checked,
                BuildTradesFromAskBid = m_trades.Checked,
            };
            ParamsStorage.Save(Params, m_ctx);
        }
    }
}
