// Stands in for NGUI (the interface kit): NGUITools, helpers acting on the object tree. Written from the callers.
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	public static void SetActive(Component component, bool state)
	{
		if (component != null)
		{
			component.gameObject.SetActive(state);
		}
	}

	public static void SetActive(GameObject[] objects, bool state)
	{
		for (int i = 0; i < objects.Length; i++)
		{
			SetActive(objects[i], state);
		}
	}

	public static void SetActive(Component[] components, bool state)
	{
		for (int i = 0; i < components.Length; i++)
		{
			SetActive(components[i], state);
		}
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour behaviour)
	{
		return behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
	}

	/// <summary>Sets the layer of the object and of everything below it.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			SetLayer(t.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>Tells every widget below the object that its parent has changed.</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; i++)
		{
			widgets[i].ParentHasChanged();
		}
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : FindInParents<T>(go.transform);
	}

	/// <summary>The first T on the transform or on one of its parents, or null.</summary>
	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}
}
