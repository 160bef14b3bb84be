using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace VisualLibrary
{
	public static class BitmapExtensions
	{
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>A WPF image of a GDI+ bitmap.</summary>
		public static BitmapSource ToWpfBitmap(this System.Drawing.Bitmap bitmap)
		{
			IntPtr hBitmap = bitmap.GetHbitmap();
			try
			{
				return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				DeleteObject(hBitmap);
			}
		}
	}
}
