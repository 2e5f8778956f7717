using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static helpers for delayed calls, object lifetime and the transform hierarchy.
/// </summary>
public static class GameHelper
{
	#region Coroutines

	/// <summary>
	/// Calls the action on the script's coroutine after the delay; a delay of 0 waits one frame.
	/// With use_scaled_time false the delay runs on real time, unaffected by Time.timeScale.
	/// </summary>
	public static void wait_to_call(this MonoBehaviour script, Action action, float delay = 0f, bool use_scaled_time = true)
	{
		if (script == null)
		{
			return;
		}
		script.StartCoroutine(wait_to_call_coroutine(action, delay, use_scaled_time));
	}

	/// <summary>
	/// Calls the action once the condition is true.
	/// </summary>
	public static void wait_to_call_until(MonoBehaviour script, Action action, Func<bool> condition)
	{
		if (script == null)
		{
			return;
		}
		script.StartCoroutine(wait_to_call_coroutine(action, new WaitUntil(condition)));
	}

	/// <summary>
	/// Calls the action once the condition is false.
	/// </summary>
	public static void wait_to_call_while(MonoBehaviour script, Action action, Func<bool> condition)
	{
		if (script == null)
		{
			return;
		}
		script.StartCoroutine(wait_to_call_coroutine(action, new WaitWhile(condition)));
	}

	private static IEnumerator wait_to_call_coroutine(Action action, float delay, bool use_scaled_time)
	{
		if (delay <= 0f)
		{
			yield return null;
		}
		else if (use_scaled_time)
		{
			yield return new WaitForSeconds(delay);
		}
		else
		{
			yield return new WaitForSecondsRealtime(delay);
		}

		action();
	}

	private static IEnumerator wait_to_call_coroutine(Action action, object wait)
	{
		yield return wait;

		action();
	}

	#endregion

	#region Destroy

	public static void destroy(UnityEngine.Object obj)
	{
		if (obj != null)
		{
			UnityEngine.Object.Destroy(obj);
		}
	}

	/// <summary>
	/// Destroys the whole GameObject that carries the component.
	/// </summary>
	public static void destroy_object(Component component)
	{
		if (component != null)
		{
			destroy(component.gameObject);
		}
	}

	/// <summary>
	/// Destroys only the component, leaving its GameObject.
	/// </summary>
	public static void destroy_component(Component component)
	{
		destroy(component);
	}

	#endregion

	#region Hierarchy

	/// <summary>
	/// Parents the child keeping its local position, rotation and scale, or resetting them.
	/// </summary>
	public static void add_child_to_parent(this Transform child, Transform parent, bool reset_transform = false)
	{
		child.SetParent(parent, false);
		if (reset_transform)
		{
			reset_locals(child);
		}
	}

	public static void add_child(this Transform parent, Transform child)
	{
		add_child_to_parent(child, parent);
	}

	public static void reset_locals(Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Components of type T on the parent's immediate children only, in sibling order.
	/// </summary>
	public static T[] get_components_in_direct_children<T>(this Transform parent, bool include_inactive = false) where T : Component
	{
		List<T> components = new List<T>(parent.childCount);
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform child = parent.GetChild(i);
			if (!include_inactive && !child.gameObject.activeSelf)
			{
				continue;
			}

			T component = child.GetComponent<T>();
			if (component != null)
			{
				components.Add(component);
			}
		}
		return components.ToArray();
	}

	/// <summary>
	/// Components of type T anywhere below the root, active or not, ordered by their objects' names.
	/// </summary>
	public static T[] get_sorted_component_list<T>(Component root) where T : Component
	{
		return root.GetComponentsInChildren<T>(true).OrderBy(x => x.name, StringComparer.Ordinal).ToArray();
	}

	#endregion
}
