using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Sorts ISortable entries in place, keeping the order of equal entries.
/// </summary>
public static class SortingHelper
{
	/// <summary>
	/// SortType.Weight, the only order, sorts by SortWeight.
	/// </summary>
	public static void sort<T>(IList<T> data, SortType sort_type, bool ascending = true) where T : ISortable
	{
		if (data == null)
		{
			return;
		}

		List<T> sorted = (ascending ? data.OrderBy(x => x.SortWeight) : data.OrderByDescending(x => x.SortWeight)).ToList();
		for (int i = 0; i < sorted.Count; ++i)
		{
			data[i] = sorted[i];
		}
	}
}
