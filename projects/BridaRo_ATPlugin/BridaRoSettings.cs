using System;
using System.Drawing;
using System.Windows.Forms;
using IxteTo;

#if BRIDARO_DATAFEED
namespace CynoDor
#else
namespace PrireVio
#endif
{
    /// <summary>
    /// The BridaRo settings dialog (trading plug-in's properties window and the data feed's settings): the T3 OPEN
    /// gateway's TCP and HTTP address and port, and "Simulated orders" when the SimulatedVisible setting is "true".
    /// Shows the stored settings (else localhost 5333 / localhost 8333); OK stores them.
    /// </summary>
    public class BridaRoSettings : Form
    {
        readonly TextBox m_tcp_address = new TextBox();
        readonly TextBox m_tcp_port = new TextBox();
        readonly TextBox m_http_address = new TextBox();
        readonly TextBox m_http_port = new TextBox();
        readonly CheckBox m_simulated = new CheckBox { Text = "Simulated orders", AutoSize = true };
        readonly Button m_ok = new Button { Text = "OK" };
        readonly Button m_cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public BridaRoSettings()
        {
            Text = "BridaRo settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 190);
            AddRow("TCP address:", m_tcp_address, 12);
            AddRow("TCP port:", m_tcp_port, 40);
            AddRow("HTTP address:", m_http_address, 68);
            AddRow("HTTP port:", m_http_port, 96);
            m_simulated.Location = new Point(110, 124);
            m_ok.Location = new Point(130, 155);
            m_cancel.Location = new Point(215, 155);
            Controls.AddRange(new Control[] { m_simulated, m_ok, m_cancel });
            AcceptButton = m_ok;
            CancelButton = m_cancel;
            m_ok.Click += OnOk;
            Load_settings();
        }

        void AddRow(string label, TextBox box, int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            box.Location = new Point(110, y);
            box.Width = 178;
            Controls.Add(box);
        }

        void Load_settings()
        {
            string[] values = null;
            bool stored = Utils.ReadSettings(new[] { Utils.PropName_TCPAddress, Utils.PropName_TCPPort, Utils.PropName_HttpAddress,
                                                     Utils.PropName_HttpPort, Utils.PropName_Simulated }, ref values);
            m_tcp_address.Text = stored ? values[0] : "localhost";
            m_tcp_port.Text = stored ? values[1] : "5333";
            m_http_address.Text = stored ? values[2] : "localhost";
            m_http_port.Text = stored ? values[3] : "8333";
            bool simulated;
            m_simulated.Checked = bool.TryParse(values[4], out simulated) && simulated;
            string[] visible = null;
            Utils.ReadSettings(new[] { "SimulatedVisible" }, ref visible);
            m_simulated.Visible = visible[0].ToLower() == "true";
            if (!m_simulated.Visible) m_simulated.Checked = false;
        }

        void OnOk(object sender, EventArgs e)
        {
            ushort port;
            if (!ushort.TryParse(m_tcp_port.Text, out port) || !ushort.TryParse(m_http_port.Text, out port) ||
                m_tcp_address.Text.Trim().Length == 0 || m_http_address.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Enter the addresses and ports (1-65535) of the T3 OPEN gateway.", Text);
                return;
            }
            Utils.WriteSettings(new[] { Utils.PropName_TCPAddress, Utils.PropName_TCPPort, Utils.PropName_HttpAddress,
                                        Utils.PropName_HttpPort, Utils.PropName_Simulated },
                                new[] { m_tcp_address.Text.Trim(), m_tcp_port.Text, m_http_address.Text.Trim(), m_http_port.Text,
                                        m_simulated.Checked.ToString() });
            DialogResult = DialogResult.OK;
        }

        /// <summary>The connection parameters shown.</summary>
        public SConnectionParams GetSettings()
        {
            SConnectionParams p = new SConnectionParams();
            p.m_IP = m_tcp_address.Text.Trim();
            ushort.TryParse(m_tcp_port.Text, out p.m_port);
            p.m_http_IP = m_http_address.Text.Trim();
            ushort.TryParse(m_http_port.Text, out p.m_http_port);
            return p;
        }

        public AdditionalParams GetSimulated()
        {
            AdditionalParams p = default(AdditionalParams);
            p.Simulated = m_simulated.Checked;
            return p;
        }
    }
}
