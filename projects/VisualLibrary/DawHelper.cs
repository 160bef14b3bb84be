using System;
using System.Drawing;

namespace VisualLibrary
{
	/// <summary>System DPI: the size of one device pixel in WPF units (1/96 inch).</summary>
	public class DawHelper
	{
		public DawHelper()
		{
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
			{
				DpiX = g.DpiX;
				DpiY = g.DpiY;
			}
		}

		public double DpiX { get; private set; }
		public double DpiY { get; private set; }

		public double PixelSize
		{
			get { return 96d / DpiX; }
		}
	}
}
