/*
 * Two sort orders, with Ascending 0 and Descending 1 by declaration order.
 */
namespace UniLinq
{
	internal enum SortDirection
	{
		Ascending,     
		Descending
	};
}
