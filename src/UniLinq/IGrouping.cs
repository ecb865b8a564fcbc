/*
 * A Key plus the enumerable sequence of elements that share it.
 */
using System.Collections;
using System.Collections.Generic;

namespace UniLinq
{
	public interface IGrouping<TKey, TElement> : IEnumerable, IEnumerable<TElement>
	{
		TKey Key { get; }
	}
}
