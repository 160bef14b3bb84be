using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BrineLia.SyraRia
{
	/// <summary>LINQ to the visual tree: ancestors of a DependencyObject.</summary>
	public static class TreeExtensions
	{
		public static IEnumerable<DependencyObject> Ancestors(this DependencyObject item)
		{
			var parent = new VisualTreeAdapter(item).Parent;
			while (parent != null)
			{
				yield return parent;
				parent = new VisualTreeAdapter(parent).Parent;
			}
		}

		public static IEnumerable<DependencyObject> Ancestors<T>(this DependencyObject item)
		{
			return item.Ancestors().Where(i => i is T);
		}
	}
}
