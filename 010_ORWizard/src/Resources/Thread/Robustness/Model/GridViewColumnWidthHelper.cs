/*
 * Turns a GridLength attached to a grid view column into a pixel width on GridViewColumn.Width.
 * Setting the attached value finds the nearest FrameworkElement and GridView ancestors and passes
 * the owner's ActualWidth to CalcWidth. CalcWidth shares that width among star columns after
 * taking away the widths of Auto columns.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrineLia.SyraRia
{
	public static class GridViewColumnWidthHelper
	{
		public static readonly DependencyProperty WidthProperty =
			DependencyProperty.RegisterAttached("Width", typeof(GridLength), typeof(GridViewColumnWidthHelper),
				new PropertyMetadata(GridLength.Auto, new PropertyChangedCallback(OnWidthPropertyChanged)));
		public static GridLength GetWidth(DependencyObject depObj)
		{
			return (GridLength)depObj.GetValue(WidthProperty);
		}

		public static void SetWidth(DependencyObject depObj, GridLength value)
		{
			depObj.SetValue(WidthProperty, value);
		}

		private static void OnWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Auto leaves GridViewColumn.Width alone, so the column keeps sizing itself.
			if ((GridLength)e.NewValue == GridLength.Auto) return;

			FrameworkElement owner = d.Ancestors<FrameworkElement>().FirstOrDefault() as FrameworkElement;
			if (owner != null)
			{
				GridView gridView = d.Ancestors<GridView>().FirstOrDefault() as GridView;
				d.SetValue(GridViewColumn.WidthProperty,
					CalcWidth((GridLength)e.NewValue, d as GridViewColumn, gridView.Columns, owner.ActualWidth));
			}
		}

		private static double CalcWidth(GridLength widthGL, 
			GridViewColumn calcColumn,
			GridViewColumnCollection allColumns,
			double allWidth)
		{
			double result = 0;
			if (widthGL.IsAbsolute)
			{
				// An absolute length keeps the column's current ActualWidth rather than the given
				// value.
				result = calcColumn.ActualWidth;
			}
			else if (!widthGL.IsAuto)
			{
				double denom = widthGL.Value;
				foreach (GridViewColumn column in allColumns)
				{
					if (column != calcColumn)
					{
						// Columns that never set the attached property read the default, Auto, so
						// their actual width is taken out of the shared space.
						GridLength gl = (GridLength)column.GetValue(WidthProperty);
						if (gl.IsAuto)
							allWidth -= column.ActualWidth;
						else
							denom += gl.Value;
					}
				}
				// Example: an owner 400 wide with one Auto column of 100, this column at 2* and
				// another at 1*. That gives allWidth 300 and denom 3, so the result is 300 / 3 * 2
				// - 1.5 = 198.5.
				result = (allWidth / denom * widthGL.Value) - 1.5;
			}
			return result;
		}

	}
}
