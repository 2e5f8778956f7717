using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Front for the UI prefabs: UIPrefabReferencesAsset names the ResourceID of each UI class, and
/// ResourceManager loads and pools the prefab that ResourceRecords lists under that id.
/// </summary>
public class UIPrefabReferences : MonoBehaviourSingleton<UIPrefabReferences>
{
	/// <summary>
	/// Builds the asset's lookups; nothing can be created before this has run.
	/// </summary>
	public void setup()
	{
		UIPrefabReferencesAsset.Instance.setup();
		UIPrefabReferencesAsset.Instance.validate();
	}

	/// <summary>
	/// Calls the static register method of every tutorial class that has a prefab, so each one
	/// can subscribe to the events that start it.
	/// </summary>
	public void register_tutorials()
	{
		foreach (Type type in UIPrefabReferencesAsset.Instance.PrefabMappings.Keys)
		{
			if (!type.IsSubclassOf(typeof(TutorialBase)))
			{
				continue;
			}
			MethodInfo register_method = type.GetMethod("register");
			if (register_method != null)
			{
				register_method.Invoke(null, null);
			}
		}
	}

	public static T instantiate<T>(Transform parent) where T : Component
	{
		return instantiate<T>(true, parent);
	}

	/// <summary>
	/// Creates (or takes from the pool) the prefab of T and returns its T component, or null when
	/// T has no prefab. The object is left active or inactive as asked.
	/// </summary>
	public static T instantiate<T>(bool active = true, Transform parent = null, bool reset_transform = false) where T : Component
	{
		GameObject game_object = ResourceManager.create(fetch_pool_resrouce_id<T>(), parent, reset_transform);
		if (game_object == null)
		{
			return null;
		}
		game_object.SetActive(active);
		return game_object.GetComponent<T>();
	}

	public static string get_name<T>() where T : Component
	{
		string name = null;
		UIPrefabReferencesAsset.Instance.PrefabNames.TryGetValue(typeof(T), out name);
		return name;
	}

	/// <summary>
	/// Returns null for a class the asset does not map.
	/// </summary>
	public static ResourceID fetch_pool_resrouce_id<T>() where T : Component
	{
		ResourceID resource_id = null;
		UIPrefabReferencesAsset.Instance.PrefabMappings.TryGetValue(typeof(T), out resource_id);
		return resource_id;
	}

	private void Awake()
	{
		Instance = this;
	}
}
