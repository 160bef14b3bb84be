using System;
using System.Globalization;
using System.Runtime.InteropServices;
using CustomResolutionsTypes;
using KaseBar.Properties;

namespace KaseBar
{
    /// <summary>
    /// Kase bar resolution: every bar covers the same price range, it closes as soon as its high - low reaches the box size.
    /// The box size is set in points (BoxSize * MinMovement * PointValue) or as a fixed price.
    /// </summary>
    [ComVisible(true)]
    [Guid(ClassGuid)]
    [ClassInterface(ClassInterfaceType.None)]
    [CustomResolutionPlugin(RuleOHLC = true)]
    public class KaseBarPlugin : ICustomResolutionPlugin, ICustomResolutionPluginSettings
    {
        public const string ClassGuid = "6A0E3C7B-52D4-4F1E-9B8A-3C5D2E71F4A9";
        public const string PluginName = "Kase Bar";

        // relative tolerance of the range check: prices are sums of doubles
        private const double Epsilon = 1e-9;

        #region ICustomResolutionPlugin

        public string Guid { get { return ClassGuid; } }

        public string Name { get { return PluginName; } }

        public string Vendor { get { return Resources.Vendor; } }

        public string Description { get { return Resources.Description; } }

        public void Reset()
        {
            m_isOpen = false;
            m_open = m_high = m_low = m_close = 0;
            m_volume = m_upVolume = m_downVolume = 0;
        }

        public void Init(IBaseOptions baseOptions, IParams parameters)
        {
            if (baseOptions == null)
                throw new ArgumentNullException("baseOptions");

            EBoxSizeType type = ReadBoxSizeType(parameters);
            double pointPrice = baseOptions.MinMovement * baseOptions.PointValue;
            double size = ReadBoxSize(parameters) ?? (type == EBoxSizeType.Points ? DefaultSettings.BoxSize : DefaultSettings.BoxSize * pointPrice);
            double boxPrice = type == EBoxSizeType.Points ? size * pointPrice : size;
            if (!(boxPrice > 0) || double.IsInfinity(boxPrice))
                throw new ArgumentException(Resources.ErrorInvalidateParam, "parameters");

            m_boxPrice = boxPrice;
            Reset();
        }

        public void OnData(ICustomBar bar, long timeTicks, int tickId, double open, double high, double low, double close,
            long volumeAdded, long upVolumeAdded, long downVolumeAdded, ECustomBarTrendType trend, bool isBarClose)
        {
            if (m_boxPrice <= 0)
                throw new InvalidOperationException("Init must be called before OnData.");

            if (!m_isOpen)
            {
                m_open = open;
                m_high = high;
                m_low = low;
                m_isOpen = true;
            }
            else
            {
                m_high = Math.Max(m_high, high);
                m_low = Math.Min(m_low, low);
            }
            m_close = close;
            m_volume += volumeAdded;
            m_upVolume += upVolumeAdded;
            m_downVolume += downVolumeAdded;

            ECustomBarTrendType barTrend = m_close > m_open ? ECustomBarTrendType.UpBar : m_close < m_open ? ECustomBarTrendType.DownBar : trend;
            bar.UpdateBar(timeTicks, tickId, m_open, m_high, m_low, m_close, m_volume, m_upVolume, m_downVolume, barTrend);

            if (m_high - m_low >= m_boxPrice * (1 - Epsilon))
            {
                bar.CloseBar();
                Reset();
            }
        }

        #endregion

        #region ICustomResolutionPluginSettings

        public void CreatePanel(IntPtr parent, out IntPtr panel, IParams parameters, IPriceScale priceScale)
        {
            m_panel = new SettingsPanel(parameters, priceScale);
            if (parent != IntPtr.Zero)
                SetParent(m_panel.Handle, parent);
            panel = m_panel.Handle;
        }

        public bool ValidatePanel()
        {
            return m_panel != null && m_panel.ValidateSettings();
        }

        #endregion

        #region Params

        /// <summary>Stored box size type, the default one if not stored yet.</summary>
        internal static EBoxSizeType ReadBoxSizeType(IParams parameters)
        {
            object value = ReadParam(parameters, EFields.BoxSizeTypeField);
            if (value == null)
                return DefaultSettings.BoxSizeType;
            try
            {
                var type = (EBoxSizeType)Convert.ToInt32(value, CultureInfo.InvariantCulture);
                if (Enum.IsDefined(typeof(EBoxSizeType), type))
                    return type;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
            }
            throw new ArgumentException(Resources.ErrorInvalidateParam, "parameters");
        }

        /// <summary>Stored box size (points or price by the type), null if not stored yet.</summary>
        internal static double? ReadBoxSize(IParams parameters)
        {
            object value = ReadParam(parameters, EFields.BoxSizeField);
            if (value == null)
                return null;
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new ArgumentException(Resources.ErrorInvalidateParam, "parameters", e);
            }
        }

        private static object ReadParam(IParams parameters, EFields field)
        {
            if (parameters == null || (int)field >= parameters.Count)
                return null;
            return parameters.GetValue((int)field);
        }

        #endregion

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr child, IntPtr parent);

        private SettingsPanel m_panel;
        private double m_boxPrice;
        private bool m_isOpen;
        private double m_open;
        private double m_high;
        private double m_low;
        private double m_close;
        private long m_volume;
        private long m_upVolume;
        private long m_downVolume;
    }
}
