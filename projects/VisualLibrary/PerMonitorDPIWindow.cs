using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrineLia.SyraRia
{
	[Flags]
	public enum SetWindowPosFlags : uint
	{
		NOSIZE = 0x0001,
		NOMOVE = 0x0002,
		NOZORDER = 0x0004,
		NOACTIVATE = 0x0010,
		SHOWWINDOW = 0x0040,
		ASYNCWINDOWPOS = 0x4000
	}

	/// <summary>
	/// Window that follows the monitor's DPI: it reports its position and size in device pixels (WindowPosLegacy) after each
	/// move/resize (SizeChangedLegacy) and a change of the monitor DPI (DPIChanged).
	/// </summary>
	public class PerMonitorDPIWindow : Window
	{
		private const int WM_WINDOWPOSCHANGED = 0x0047;
		private const int WM_DPICHANGED = 0x02E0;

		[StructLayout(LayoutKind.Sequential)]
		private struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public uint flags;
		}

		[DllImport("user32.dll", SetLastError = true)]
		protected static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

		public event EventHandler SizeChangedLegacy;
		public event EventHandler DPIChanged;

		/// <summary>Position and size of the window in device pixels.</summary>
		public Rectangle WindowPosLegacy { get; private set; }

		/// <summary>Monitor DPI / 96.</summary>
		public double ScaleFactorBy96DPI { get; private set; }

		public PerMonitorDPIWindow()
		{
			ScaleFactorBy96DPI = 1d;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			var source = (HwndSource)PresentationSource.FromVisual(this);
			ScaleFactorBy96DPI = source.CompositionTarget.TransformToDevice.M11;
			source.AddHook(WndProc);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case WM_DPICHANGED:
					ScaleFactorBy96DPI = (wParam.ToInt64() & 0xFFFF) / 96d;
					if (DPIChanged != null)
						DPIChanged(this, EventArgs.Empty);
					break;
				case WM_WINDOWPOSCHANGED:
					var pos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
					WindowPosLegacy = new Rectangle(pos.x, pos.y, pos.cx, pos.cy);
					if (SizeChangedLegacy != null)
						SizeChangedLegacy(this, EventArgs.Empty);
					break;
			}
			return IntPtr.Zero;
		}
	}
}
