using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension methods for lists and arrays. Missing entries read as default(T) instead of throwing.
/// </summary>
public static class ListExtensions
{
	public static bool is_index_valid<T>(this IList<T> list, int index)
	{
		return list != null && index >= 0 && index < list.Count;
	}

	/// <summary>
	/// One index per dimension, e.g. board.is_index_valid_multi_dimensional(col, row).
	/// </summary>
	public static bool is_index_valid_multi_dimensional(this Array array, params int[] indices)
	{
		if (array == null || indices == null || indices.Length != array.Rank)
		{
			return false;
		}

		for (int i = 0; i < indices.Length; ++i)
		{
			if (indices[i] < 0 || indices[i] >= array.GetLength(i))
			{
				return false;
			}
		}
		return true;
	}

	public static T first<T>(this IList<T> list)
	{
		return list.is_index_valid(0) ? list[0] : default(T);
	}

	public static T last<T>(this IList<T> list)
	{
		return list.is_index_valid(0) ? list[list.Count - 1] : default(T);
	}

	/// <summary>
	/// Removes and returns the first entry, so a list filled with Add works as a queue.
	/// </summary>
	public static T pop<T>(this List<T> list)
	{
		if (!list.is_index_valid(0))
		{
			return default(T);
		}

		T item = list[0];
		list.RemoveAt(0);
		return item;
	}

	/// <summary>
	/// Adds the item unless the list holds it already (or it is null and ignore_null is set);
	/// returns whether it was added.
	/// </summary>
	public static bool add_unique<T>(this List<T> list, T item, bool ignore_null = true)
	{
		if ((ignore_null && item == null) || list.Contains(item))
		{
			return false;
		}

		list.Add(item);
		return true;
	}

	public static T get_random_entry<T>(this IList<T> list)
	{
		return list.is_index_valid(0) ? list[UnityEngine.Random.Range(0, list.Count)] : default(T);
	}

	/// <summary>
	/// Picks an entry with a chance proportional to its weight; entries of weight 0 or less are
	/// never picked, and a list without positive weight gives default(T).
	/// </summary>
	public static T get_random_weighted_entry<T>(this IList<T> list) where T : IWeightedObject
	{
		if (list == null)
		{
			return default(T);
		}

		int total_weight = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			total_weight += Mathf.Max(0, list[i].Weight);
		}

		if (total_weight <= 0)
		{
			return default(T);
		}

		int roll = UnityEngine.Random.Range(0, total_weight);
		for (int i = 0; i < list.Count; ++i)
		{
			roll -= Mathf.Max(0, list[i].Weight);
			if (roll < 0)
			{
				return list[i];
			}
		}
		return default(T);
	}

	public static void set_all_active<T>(this IList<T> components, bool active) where T : Component
	{
		for (int i = 0; i < components.Count; ++i)
		{
			if (components[i] != null)
			{
				components[i].gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// See MathHelperVelrerio.bezier_evaluate.
	/// </summary>
	public static int bezier_evaluate(this Vector3[] points, float t, out Vector3 position, out Vector3 direction)
	{
		return MathHelperVelrerio.bezier_evaluate(points, t, out position, out direction);
	}
}
