using System;
using System.Drawing;
using System.Windows.Forms;
using CustomResolutionsTypes;
using KaseBar.Properties;

namespace KaseBar
{
    /// <summary>
    /// Settings panel of the Kase bar: box size type and box size; ValidateSettings writes them to the params.
    /// </summary>
    internal class SettingsPanel : UserControl
    {
        public SettingsPanel(IParams parameters, IPriceScale priceScale)
        {
            m_params = parameters;
            m_priceScale = priceScale;
            m_boxSize = new BoxSize(priceScale);

            EBoxSizeType type = KaseBarPlugin.ReadBoxSizeType(parameters);
            m_boxSize.ChangeType(DefaultSettings.GetBoxSizeTypesName(type));
            double? size = KaseBarPlugin.ReadBoxSize(parameters);
            if (size.HasValue)
                m_boxSize.ChangeBoxSize(size.Value);

            InitializeComponent();
            foreach (EBoxSizeType item in DefaultSettings.GetEnumsList<EBoxSizeType>())
                m_cbType.Items.Add(DefaultSettings.GetBoxSizeTypesName(item));
            m_cbType.SelectedItem = DefaultSettings.GetBoxSizeTypesName(type);
            ShowBoxSize();
            m_cbType.SelectedIndexChanged += OnTypeChanged;
        }

        public bool ValidateSettings()
        {
            double value;
            try
            {
                value = m_priceScale.PriceFromString(m_tbSize.Text);
            }
            catch (FormatException)
            {
                value = double.NaN;
            }

            if (double.IsNaN(value) || value < m_boxSize.Min() || value > m_boxSize.Max())
            {
                m_errorProvider.SetError(m_tbSize, RangeText());
                return false;
            }

            m_errorProvider.SetError(m_tbSize, string.Empty);
            m_boxSize.ChangeBoxSize(value);
            m_params.SetValue((int)EFields.BoxSizeField, value);
            m_params.SetValue((int)EFields.BoxSizeTypeField, (int)m_boxSize.GetBoxSizeType());
            return true;
        }

        private void OnTypeChanged(object sender, EventArgs e)
        {
            // keep what was typed for the type being left
            try
            {
                m_boxSize.ChangeText(m_tbSize.Text);
            }
            catch (FormatException)
            {
            }
            m_boxSize.ChangeType((string)m_cbType.SelectedItem);
            ShowBoxSize();
        }

        private void ShowBoxSize()
        {
            m_tbSize.Text = m_boxSize.GetBoxSize();
            m_lblUnit.Text = m_boxSize.GetBoxSizeType() == EBoxSizeType.Points ? Resources._pt : string.Empty;
            m_lblRange.Text = RangeText();
            m_errorProvider.SetError(m_tbSize, string.Empty);
        }

        private string RangeText()
        {
            return string.Format("{0} - {1}", m_boxSize.MinToString(), m_boxSize.MaxToString());
        }

        private void InitializeComponent()
        {
            m_cbType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(8, 8), Width = 120 };
            m_tbSize = new TextBox { Location = new Point(136, 8), Width = 90 };
            m_lblUnit = new Label { Location = new Point(230, 11), AutoSize = true };
            m_lblRange = new Label { Location = new Point(136, 34), AutoSize = true };
            m_errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };

            Controls.Add(m_cbType);
            Controls.Add(m_tbSize);
            Controls.Add(m_lblUnit);
            Controls.Add(m_lblRange);
            Size = new Size(280, 60);
        }

        private readonly IParams m_params;
        private readonly IPriceScale m_priceScale;
        private readonly BoxSize m_boxSize;
        private ComboBox m_cbType;
        private TextBox m_tbSize;
        private Label m_lblUnit;
        private Label m_lblRange;
        private ErrorProvider m_errorProvider;
    }
}
