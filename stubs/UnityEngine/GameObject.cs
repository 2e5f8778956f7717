// Stands in for the Unity engine: UnityEngine.GameObject (components, activation, lookup).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_scene_objects = new List<GameObject>();
		internal static bool s_create_as_asset;

		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_active_self = true;
		internal bool m_is_asset;
		/// <summary>Part of a placeholder prefab (or a copy of one): stands for a prefab part whose art is missing.</summary>
		internal bool m_placeholder;
		internal bool m_dont_destroy_on_load;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_is_asset = s_create_as_asset;
			if (!m_is_asset) s_scene_objects.Add(this);
			m_transform = new Transform();
			m_transform.m_engine_game_object = this;
			m_components.Add(m_transform);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored here, while Unity only accepts layers 0 to 31 and reports an error for
		/// any other value.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_active_self; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_active_self) return false;
				Transform parent = m_transform.parent;
				return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_active_self == value) return;
			bool was_active = activeInHierarchy;
			m_active_self = value;
			if (was_active != activeInHierarchy) EngineLoop.on_active_changed(this, !was_active);
		}

		/// <summary>
		/// Only an exact name match is found here, while Unity also reads a name that contains '/'
		/// as a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			return s_scene_objects.FirstOrDefault(go => !go.m_engine_destroyed && go.name == name && go.activeInHierarchy);
		}

		// -- components --
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (required != null && !required.IsAbstract && !m_components.Any(x => !x.m_engine_destroyed && required.IsInstanceOfType(x))) AddComponent(required);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_engine_game_object = this;
			m_components.Add(c);
			EngineLoop.on_component_added(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_engine_destroyed && type.IsInstanceOfType(c)) return c;
			}
			return blank_art(type);
		}

		/// <summary>
		/// A placeholder part asked for the Animation or Animator its missing art would carry gets a blank one; the
		/// Animation holds the clips that the part's scripts name in their serialized fields, the Animator plays the
		/// controller named after the part's script where data for it exists (Animator.placeholder_controller).
		/// </summary>
		Component blank_art(Type type)
		{
			if (!m_placeholder || (type != typeof(Animation) && type != typeof(Animator))) return null;
			Component c = AddComponent(type);
			if (c is Animator animator) animator.controller = Animator.placeholder_controller(this);
			if (c is Animation animation)
			{
				animation.clip = new AnimationClip { name = name };
				foreach (MonoBehaviour mb in m_components.OfType<MonoBehaviour>().ToArray())
				{
					foreach (System.Reflection.FieldInfo f in ObjectCopier.fields_of(mb.GetType(), false).Where(x => x.FieldType == typeof(AnimationClip)))
					{
						AnimationClip clip = (AnimationClip)f.GetValue(mb);
						if (clip != null) animation.AddClip(clip, clip.name);
					}
				}
			}
			return c;
		}

		public T[] GetComponents<T>() { return m_components.Where(c => !c.m_engine_destroyed).OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
			if (found != null || !m_placeholder || (typeof(T) != typeof(Animation) && typeof(T) != typeof(Animator))) return found;
			// A part found among the children sits on a child of its own, so hiding it (as callers do) leaves this object shown.
			GameObject part = new GameObject(name) { m_placeholder = true };
			part.transform.SetParent(transform, false);
			return (T)(object)part.blank_art(typeof(T));
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			collect_in_children(this, includeInactive, found);
			return found.ToArray();
		}

		static void collect_in_children<T>(GameObject go, bool include_inactive, List<T> found)
		{
			if (!include_inactive && !go.activeInHierarchy) return;
			found.AddRange(go.m_components.Where(c => !c.m_engine_destroyed).OfType<T>());
			foreach (Transform child in go.m_transform.m_children.ToArray()) collect_in_children(child.gameObject, include_inactive, found);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; !ReferenceEquals(t, null); t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		// -- messages --
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_engine_destroyed) received |= EngineLoop.send(mb, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		/// <summary>
		/// The options are ignored, so nothing is logged when no script receives the message,
		/// unlike Unity, which logs an error under RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>()) EngineLoop.send(mb, methodName, parameter);
		}

		internal override void destroy_now()
		{
			if (m_engine_destroyed) return;
			if (activeInHierarchy && !m_is_asset) EngineLoop.on_active_changed(this, false);
			foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.destroy_now();
			foreach (Component c in m_components.ToArray()) c.destroy_component(false);
			m_transform.detach();
			s_scene_objects.Remove(this);
			m_engine_destroyed = true;
		}
	}
}
