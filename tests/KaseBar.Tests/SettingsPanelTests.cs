using System;
using System.Linq;
using System.Windows.Forms;
using KaseBar.Properties;
using Xunit;

namespace KaseBar.Tests
{
    public class SettingsPanelTests
    {
        readonly PriceScale m_scale = new PriceScale { MinMovement = 1, PointValue = 0.01 };
        readonly KaseBarPlugin m_plugin = new KaseBarPlugin();
        ComboBox m_type;
        TextBox m_size;

        void Create(Params parameters)
        {
            IntPtr handle;
            // There is no parent window; the panel is found again through its handle.
            m_plugin.CreatePanel(IntPtr.Zero, out handle, parameters, m_scale);
            Control panel = Control.FromHandle(handle);
            m_type = panel.Controls.OfType<ComboBox>().Single();
            m_size = panel.Controls.OfType<TextBox>().Single();
        }

        [Fact]
        public void ValidatedPanelStoresTypeAndSize()
        {
            var parameters = new Params();
            Create(parameters);
            Assert.Equal("10", m_size.Text);

            m_size.Text = "25";
            // Validation writes the size as a double and the type as an int into the params given
            // to CreatePanel.
            Assert.True(m_plugin.ValidatePanel());

            Assert.Equal(25.0, parameters.GetValue((int)EFields.BoxSizeField));
            Assert.Equal((int)EBoxSizeType.Points, parameters.GetValue((int)EFields.BoxSizeTypeField));
        }

        [Fact]
        public void PanelShowsTheStoredFixedPrice()
        {
            Create(new Params(0.25, (int)EBoxSizeType.FixedPrice));

            Assert.Equal(Resources.FixedPrice, m_type.SelectedItem);
            Assert.Equal("0.25", m_size.Text);
        }

        [Fact]
        public void SwitchingTypeKeepsWhatWasTypedForEach()
        {
            Create(new Params());
            m_size.Text = "40";

            m_type.SelectedItem = Resources.FixedPrice;
            // Switching shows that type's own size rather than a conversion: the default 0.10
            // here, and 40 again back on Points.
            Assert.Equal("0.10", m_size.Text);
            m_size.Text = "0.2";

            m_type.SelectedItem = Resources.Points;
            Assert.Equal("40", m_size.Text);
        }

        /// <summary>
        /// "0.5" is below 1 point and "1001" is above 1000. A refused value writes no field, so
        /// Count stays 0.
        /// </summary>
        [Theory]
        [InlineData("abc")]
        [InlineData("0.5")]
        [InlineData("1001")]
        public void InvalidOrOutOfRangeTextIsNotStored(string text)
        {
            var parameters = new Params();
            Create(parameters);

            m_size.Text = text;

            Assert.False(m_plugin.ValidatePanel());
            Assert.Equal(0, parameters.Count);
        }

        [Fact]
        public void ValidateWithoutPanelFails()
        {
            // With no panel created there is nothing to validate.
            Assert.False(m_plugin.ValidatePanel());
        }

        [Fact]
        public void InvalidStoredTypeIsRejected()
        {
            IntPtr handle;
            // The stored type 9 is not a box size type.
            var e = Assert.Throws<ArgumentException>(() => m_plugin.CreatePanel(IntPtr.Zero, out handle, new Params(10.0, 9), m_scale));
            Assert.StartsWith(Resources.ErrorInvalidateParam, e.Message);
        }
    }
}
