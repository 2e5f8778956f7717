// Stands in for the Unity engine: UnityEngine.Object (names, destroy, instantiate, find, Unity's null).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_next_id = 1;
		readonly int m_instance_id = s_next_id++;
		string m_name;
		internal bool m_engine_destroyed;
		internal bool m_engine_destroy_pending;

		/// <summary>
		/// The name stays readable after the object is destroyed, while Unity throws when a
		/// destroyed object is used this way.
		/// </summary>
		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}


		public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_engine_destroyed); }

		public override int GetHashCode() { return m_instance_id; }

		static bool is_null(Object o) { return ReferenceEquals(o, null) || o.m_engine_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool a_null = is_null(a), b_null = is_null(b);
			if (a_null || b_null) return a_null && b_null;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !is_null(o); }

		// -- destroy --
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (is_null(obj) || obj.m_engine_destroy_pending) return;
			obj.m_engine_destroy_pending = true;
			EngineLoop.queue_destroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (is_null(obj)) return;
			obj.destroy_now();
		}

		internal virtual void destroy_now() { m_engine_destroyed = true; }

		/// <summary>
		/// Marks the root of the target's hierarchy, where Unity applies this only to root objects
		/// and logs a warning for any other.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_dont_destroy_on_load = true;
		}

		// -- find --
		public static Object FindObjectOfType(Type type) { return find_all(type).FirstOrDefault(); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = find_all(type).ToList();
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

		static IEnumerable<Object> find_all(Type type)
		{
			foreach (GameObject go in GameObject.s_scene_objects.ToArray())
			{
				if (go.m_engine_destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.m_components.ToArray())
				{
					if (type.IsInstanceOfType(c) && !c.m_engine_destroyed) yield return c;
				}
			}
		}

		// -- instantiate --
		public static Object Instantiate(Object original) { return ObjectCopier.instantiate(original, null, false); }

		public static Object Instantiate(Object original, Transform parent) { return ObjectCopier.instantiate(original, parent, false); }

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return ObjectCopier.instantiate(original, parent, instantiateInWorldSpace); }

		public static T Instantiate<T>(T original) where T : Object { return (T)ObjectCopier.instantiate(original, null, false); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)ObjectCopier.instantiate(original, parent, false); }

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)ObjectCopier.instantiate(original, parent, worldPositionStays); }

	}
}
