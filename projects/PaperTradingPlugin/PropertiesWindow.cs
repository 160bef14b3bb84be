using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ATPluginInterfaceInterop;

namespace PaperTrading.Plugin
{
    /// <summary>The plug-in's settings window, the COM class TradingPlugin.PropertyWindowCLSID names: the data source of the
    /// profile, the default account of a trader and the communication delay of the execution settings.</summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("80409103-d4df-4ea6-8c5b-cacb1c5e9d3d")]
    public class PropertiesWindow : MTPA_ITradingPluginPropertiesWindow, MTPA_ITradingPluginPropertiesWindow2
    {
        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return SetDefaults(Host);
        }

        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            return SetDefaults(Host);
        }

        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return Show(Host);
        }

        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            return Show(Host);
        }

        private static bool SetDefaults(MTPA_HOST_ITradingPlugin Host)
        {
            if (Host.ConnectionParams == null)
                Host.ConnectionParams = ConnectionParams.DEFAULT.AsString();
            if (Host.TraderAdditionalParams == null)
                Host.TraderAdditionalParams = new AdditionalParams().AsString();
            return true;
        }

        private static bool Show(MTPA_HOST_ITradingPlugin Host)
        {
            SetDefaults(Host);
            var plugin = new TradingPlugin();
            var conn = ConnectionParams.FromString(Host.ConnectionParams.ToString());
            plugin.PluginConnectionParams = conn.AsString();
            plugin.Initialize(null);
            IPersistentDataProxy data = plugin.getPersistentData(conn.DataID);
            using (var dlg = new PluginPropDlg(EngineWrapper.CreateDataSource().DataFeedsList, conn.DataSource, plugin.Accounts,
                AdditionalParams.FromString(Host.TraderAdditionalParams.ToString()).DefaultAccount, ExecutionSettingsSerializer.Deserialize(data.ExecutionSettings)))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return false;
                conn.DataSource = dlg.DataSource;
                Host.ConnectionParams = conn.AsString();
                Host.TraderAdditionalParams = new AdditionalParams { DefaultAccount = dlg.DefaultAccount }.AsString();
                data.ExecutionSettings = ExecutionSettingsSerializer.Serialize(dlg.Settings);
                data.Close();
                return true;
            }
        }
    }

    /// <summary>The settings dialog: data source, default account, communication delay (digits only).</summary>
    public class PluginPropDlg : Form
    {
        private readonly ComboBox m_dataSource = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox m_account = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly NumericTextBox m_min = new NumericTextBox { Width = 60 };
        private readonly NumericTextBox m_max = new NumericTextBox { Width = 60 };

        public PluginPropDlg(string[] dataSources, string dataSource, string[] accounts, string account, ExecutionSettings settings)
        {
            Text = PaperResources.PluginPropDlg_InitializeComponent_Properties;
            m_dataSource.Items.AddRange(dataSources.Cast<object>().ToArray());
            m_dataSource.SelectedItem = dataSource;
            m_account.Items.AddRange(accounts.Cast<object>().ToArray());
            m_account.SelectedItem = account;
            m_min.Text = settings.MinCommunicationDelay.ToString();
            m_max.Text = settings.MaxCommunicationDelay.ToString();
            var ok = new Button { Text = PaperResources.PluginPropDlg_InitializeComponent_OK, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = PaperResources.PluginPropDlg_InitializeComponent_Cancel, DialogResult = DialogResult.Cancel };
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            layout.Controls.Add(new Label { Text = PaperResources.PluginPropDlg_InitializeComponent_Data_Source_, AutoSize = true });
            layout.Controls.Add(m_dataSource);
            layout.Controls.Add(new Label { Text = PaperResources.PluginPropDlg_InitializeComponent_Account_, AutoSize = true });
            layout.Controls.Add(m_account);
            layout.Controls.Add(new Label { Text = PaperResources.PluginPropDlg_InitializeComponent_Communication_Delay + " " +
                PaperResources.PluginPropDlg_InitializeComponent_Minimum_ + " (" + PaperResources.PluginPropDlg_InitializeComponent_ms + ")", AutoSize = true });
            layout.Controls.Add(m_min);
            layout.Controls.Add(new Label { Text = PaperResources.PluginPropDlg_InitializeComponent_Maximum_ + " (" + PaperResources.PluginPropDlg_InitializeComponent_ms + ")", AutoSize = true });
            layout.Controls.Add(m_max);
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
            AutoSize = true;
        }

        public string DataSource { get { return (string)m_dataSource.SelectedItem; } }
        public string DefaultAccount { get { return (string)m_account.SelectedItem; } }

        public ExecutionSettings Settings
        {
            get { return new ExecutionSettings { MinCommunicationDelay = int.Parse("0" + m_min.Text), MaxCommunicationDelay = int.Parse("0" + m_max.Text) }; }
        }
    }
}
