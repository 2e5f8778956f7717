/*
 * Extension helpers for lists. They cover clamped indexing, picking the element with the largest
 * or smallest selected key with an optional filter, and converting loosely typed lists to int
 * arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Policy;

public static class ListHelper
{
    public static T get_clamped_entry<T>(this IList<T> source, int index)
    {
        if (null == source)
        {
            return default(T);
        }

        // A null or empty list gives default(T). Otherwise the index is clamped: for example,
        // index 7 on three items returns the last item and -2 returns the first.
        if (0 >= source.Count)
        {
            return default(T);
        }

        return source[UnityEngine.Mathf.Clamp(index, 0, source.Count - 1)];
    }

    public static T     max_element<T, U>(this IList<T> source, Func<T, U> selector, Func<T, bool> filter = null) where U : struct, IComparable
    {
	    T result = default(T);
	    U? max = null;

	    for(int i = 0; i < source.Count; ++i)
	    {
            if (null != filter && false == filter(source[i]))
            {
                continue;
            }

		    U value = selector(source[i]);

		    // The strict comparison keeps the first element among equal keys. Elements the filter
		    // rejects are skipped, and default(T) is returned if none remain.
		    if (false == max.HasValue || value.CompareTo(max.Value) > 0)
            {
			    max = value;
			    result = source[i];
		    }
	    }

	    return result;
    }

    public static T     min_element<T, U>(this IList<T> source, Func<T, U> selector, Func<T, bool> filter = null) where U : struct, IComparable
    {
	    T result = default(T);
	    U? min = null;

	    for(int i = 0; i < source.Count; ++i)
	    {
            if (null != filter && false == filter(source[i]))
            {
                continue;
            }

		    U value = selector(source[i]);

		    if (false == min.HasValue || value.CompareTo(min) < 0)
            {
                min = value;
			    result = source[i];
		    }
	    }

	    return result;
    }

    public static int[]  to_array_int(this IList source)
    {
        if (null == source)
        {
            return null;
        }

        var result = new int[source.Count];

        for (int i = 0; i < source.Count; ++i)
        {
            // Each entry goes through Convert.ToInt32, so numeric strings are accepted and
            // floating values are rounded rather than truncated.
            result[i] = Convert.ToInt32(source[i]);
        }

        return result;
    }

    public static int[]  to_serial_damage_array(this IList source)
    {
        // Unlike to_array_int, an empty list also gives null here.
        if (null == source || 0 == source.Count)
        {
            return null;
        }

        var result = new int[source.Count];

        for (int i = 0; i < source.Count; ++i)
        {
            var damage = 0;
            var entry = source[i];

            // A number becomes its own entry and a nested list becomes the sum of its items, so
            // [5, [2, 3]] gives {5, 5}; any other entry gives 0.
            if (entry is IConvertible)
            {
                damage = Convert.ToInt32(entry);
            }
            else if (entry is IList)
            {
                var entry_as_list = entry as IList;

                for (int j = 0; j < entry_as_list.Count; ++j)
                {
                    damage += Convert.ToInt32(entry_as_list[j]);
                }
            }

            result[i] = damage;
        }

        return result;
    }
}
