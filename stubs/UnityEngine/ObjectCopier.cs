// Stands in for the Unity engine: what Unity's serializer does for Instantiate (copying serialized fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class ObjectCopier
	{
		static readonly Dictionary<(Type, bool), FieldInfo[]> s_fields = new Dictionary<(Type, bool), FieldInfo[]>();

		/// <summary>True for the stand-in's own engine types, whose whole state is copied.</summary>
		static bool is_engine_type(Type t) { return t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly; }

		/// <summary>
		/// The fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized], of a
		/// serializable type; for the stand-in's own engine types every instance field (all = true).
		/// </summary>
		internal static FieldInfo[] fields_of(Type type, bool all)
		{
			lock (s_fields)
			{
				if (s_fields.TryGetValue((type, all), out FieldInfo[] found)) return found;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) continue;
					bool engine = all && is_engine_type(t);
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (engine) { if (!f.IsDefined(typeof(NonSerializedAttribute))) list.Add(f); continue; }
						// Compiler-generated backing fields are skipped even when marked [field:
						// SerializeField], which Unity does serialize.
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
						if (is_serializable(f.FieldType)) list.Add(f);
					}
				}
				found = list.ToArray();
				s_fields[(type, all)] = found;
				return found;
			}
		}

		internal static bool marked_serializable(Type t) { return t.IsDefined(typeof(SerializableAttribute), false); }

		internal static bool is_plain_class(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& t != typeof(string) && !t.IsArray && !(t.Namespace ?? "").StartsWith("System");
		}

		static bool is_serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && is_serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return is_serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType) return ObjectCopier.marked_serializable(t) && !t.IsGenericType;
			return is_plain_class(t) && ObjectCopier.marked_serializable(t) && !t.IsGenericType;
		}

		internal static object create(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static Object instantiate(Object original, Transform parent, bool world_position_stays)
		{
			if (ReferenceEquals(original, null) || original.m_engine_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (source == null)
			{
				Object copy = (Object)create(original.GetType());
				map[original] = copy;
				copy_fields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			EngineLoop.begin_batch();
			try
			{
				GameObject root = clone_tree(source, map);
				foreach (var pair in map.ToArray())
				{
					if (pair.Key is Component c && !(c is Transform)) copy_fields(c, pair.Value, map);
				}
				root.name = source.name + "(Clone)";
				if (!ReferenceEquals(parent, null)) root.transform.SetParent(parent, world_position_stays);
				return (Object)map[original];
			}
			finally
			{
				EngineLoop.end_batch();
			}
		}

		static GameObject clone_tree(GameObject source, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			copy.m_active_self = source.m_active_self;
			copy.m_placeholder = source.m_placeholder;
			copy.layer = source.layer;
			copy.tag = source.tag;
			Transform st = source.transform, ct = copy.transform;
			map[st] = ct;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_engine_destroyed) continue;
				Component cc = (Component)create(c.GetType());
				cc.m_engine_game_object = copy;
				if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
				copy.m_components.Add(cc);
				map[c] = cc;
				EngineLoop.on_component_added(cc);
			}
			foreach (Transform child in st.m_children)
			{
				GameObject child_copy = clone_tree(child.gameObject, map);
				child_copy.transform.SetParent(ct, false);
			}
			return copy;
		}

		static void copy_fields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in fields_of(from.GetType(), true))
			{
				f.SetValue(to, copy_value(f.GetValue(from), map));
			}
		}

		static object copy_value(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
			// The map holds one copy per source instance, so a [Serializable] class instance
			// referenced by two fields stays shared in the clone, whereas Unity's serializer
			// writes each such field as a separate copy.
			if (map.TryGetValue(v, out object done)) return done;
			if (v is Array array)
			{
				Array a = Array.CreateInstance(t.GetElementType(), array.Length);
				map[v] = a;
				for (int i = 0; i < array.Length; i++) a.SetValue(copy_value(array.GetValue(i), map), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				map[v] = l;
				foreach (object item in (IList)v) l.Add(copy_value(item, map));
				return l;
			}
			if (t.IsValueType)
			{
				if (is_engine_type(t) || t.IsPrimitive) return v;
				object boxed = RuntimeHelpers.GetObjectValue(v);
				foreach (FieldInfo f in fields_of(t, false)) f.SetValue(boxed, copy_value(f.GetValue(v), map));
				return boxed;
			}
			if (is_plain_class(t) && ObjectCopier.marked_serializable(t))
			{
				object copy = create(t);
				map[v] = copy;
				copy_fields(v, copy, map);
				return copy;
			}
			return v;
		}
	}
}
