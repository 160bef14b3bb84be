using System;
using System.Drawing;

namespace BrineLia.DPIAware
{
    /// <summary>The screen's DPI scale in percent (96 DPI = 100), read once.</summary>
    public class DpiHelper
    {
        private int? m_scaleX;

        public int ScaleX
        {
            get
            {
                if (m_scaleX == null)
                {
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                        m_scaleX = (int)Math.Round(graphics.DpiX * 100 / 96);
                }
                return m_scaleX.Value;
            }
        }
    }
}
