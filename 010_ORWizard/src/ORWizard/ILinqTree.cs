/*
 * Tree node contract: a node yields its children and exposes its parent.
 */
using System.Collections.Generic;

namespace BrineLia.SyraRia
{
	public interface ILinqTree<T>
	{
		IEnumerable<T> Children();
		T Parent { get; }
	}
}
