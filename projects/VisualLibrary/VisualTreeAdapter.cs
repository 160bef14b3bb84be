using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BrineLia.SyraRia
{
	/// <summary>ILinqTree over the WPF visual tree (logical tree for elements that are not visuals).</summary>
	public class VisualTreeAdapter : ILinqTree<DependencyObject>
	{
		private readonly DependencyObject _item;

		public VisualTreeAdapter(DependencyObject item)
		{
			_item = item;
		}

		public IEnumerable<DependencyObject> Children()
		{
			if (_item is Visual || _item is Visual3D)
			{
				int count = VisualTreeHelper.GetChildrenCount(_item);
				for (int i = 0; i < count; i++)
					yield return VisualTreeHelper.GetChild(_item, i);
			}
			else
			{
				foreach (object child in LogicalTreeHelper.GetChildren(_item))
				{
					var d = child as DependencyObject;
					if (d != null)
						yield return d;
				}
			}
		}

		public DependencyObject Parent
		{
			get
			{
				return _item is Visual || _item is Visual3D ? VisualTreeHelper.GetParent(_item) : LogicalTreeHelper.GetParent(_item);
			}
		}
	}
}
