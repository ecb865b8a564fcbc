// Replacement of the UniLinq library's Enumerable: the members the code calls, on System.Linq's terms.
using System;
using System.Collections.Generic;

namespace UniLinq
{
	/// <summary>
	/// The query methods the app uses, handed on to System.Linq.
	/// </summary>
	public static class Enumerable
	{
		public static long Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, long> selector)
		{
			return System.Linq.Enumerable.Sum(source, selector);
		}

		public static System.Linq.IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			return System.Linq.Enumerable.OrderBy(source, keySelector);
		}
	}
}
