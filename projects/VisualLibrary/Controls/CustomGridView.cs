using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using BrineLia.SimplesWinForms;

namespace BrineLia.SyraRia
{
	/// <summary>
	/// WPF host of the WinForms virtual grid (CustomDataGridView) with WPF scroll bars: the horizontal bar counts
	/// 100 pixels a step, the vertical one a row a step. The grid's data context is this control's data context.
	/// </summary>
	public class CustomGridView : UserControl, IDisposable
	{
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(CustomGridView),
			new PropertyMetadata(null, (d, e) => ((CustomGridView)d).CustomDgv.DataSource = e.NewValue));

		private int _suspendCount;

		public CustomGridView()
		{
			CustomDgv = new CustomDataGridView();
			WinFormHost = new WindowsFormsHost { Child = CustomDgv };
			CustomHorizontalScroll = new ScrollBar { Orientation = Orientation.Horizontal, SmallChange = 1, LargeChange = 5 };
			CustomVerticalScroll = new ScrollBar { Orientation = Orientation.Vertical, SmallChange = 1, LargeChange = 10 };

			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition());
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Grid.SetColumn(CustomVerticalScroll, 1);
			Grid.SetRow(CustomHorizontalScroll, 1);
			grid.Children.Add(WinFormHost);
			grid.Children.Add(CustomVerticalScroll);
			grid.Children.Add(CustomHorizontalScroll);
			Content = grid;

			CustomHorizontalScroll.ValueChanged += (s, e) => CustomDgv.HorizontalScrollingOffset = (int)(e.NewValue * 100);
			CustomVerticalScroll.ValueChanged += (s, e) =>
			{
				int row = (int)e.NewValue;
				if (row >= 0 && row < CustomDgv.RowCount)
					CustomDgv.FirstDisplayedScrollingRowIndex = row;
			};
			CustomDgv.KeyDown += (s, e) => { if (GridKeyDown != null) GridKeyDown(s, e); };
			CustomDgv.Resize += (s, e) => UpdateScrollRanges();
			CustomDgv.ColumnWidthChanged += (s, e) => UpdateScrollRanges();
			CustomDgv.ColumnStateChanged += (s, e) => UpdateScrollRanges();
			CustomDgv.DataBindingComplete += (s, e) => UpdateScrollRanges();
			DataContextChanged += (s, e) => CustomDgv.DataContext = e.NewValue;
		}

		public WindowsFormsHost WinFormHost { get; private set; }
		public CustomDataGridView CustomDgv { get; private set; }
		public ScrollBar CustomHorizontalScroll { get; private set; }
		public ScrollBar CustomVerticalScroll { get; private set; }

		public event System.Windows.Forms.KeyEventHandler GridKeyDown;

		public object ItemsSource
		{
			get { return GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public bool IsLayoutSuspended
		{
			get { return _suspendCount > 0; }
		}

		public void SuspendLayout()
		{
			_suspendCount++;
			CustomDgv.SuspendLayout();
		}

		public void ResumeLayout()
		{
			if (_suspendCount > 0)
				_suspendCount--;
			CustomDgv.ResumeLayout();
			UpdateScrollRanges();
		}

		private void UpdateScrollRanges()
		{
			int width = CustomDgv.Columns.GetColumnsWidth(System.Windows.Forms.DataGridViewElementStates.Visible) + CustomDgv.RowHeadersWidth;
			CustomHorizontalScroll.Maximum = Math.Max(0, Math.Ceiling((width - CustomDgv.ClientSize.Width) / 100d));
			int shown = CustomDgv.DisplayedRowCount(false);
			CustomVerticalScroll.Maximum = Math.Max(0, CustomDgv.RowCount - shown);
			CustomVerticalScroll.ViewportSize = shown;
		}

		public void Dispose()
		{
			WinFormHost.Dispose();
			CustomDgv.Dispose();
		}
	}
}
