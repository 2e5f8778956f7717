// Stands in for the Unity engine: ScriptableObject and Resources (data assets from JSON files, blank placeholder prefabs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			return so;
		}
	}

	/// <summary>
	/// Resources.Load(path): when DataRoot holds "path.json", a JSON object whose properties are the asset's
	/// serialized field names ("$type" may name the asset's class); the class is the requested type, else
	/// "$type", else the class named by the path's last segment. A ScriptableObject gets the fields; a
	/// MonoBehaviour gives a placeholder prefab (a GameObject carrying it) whose other serialized
	/// Component/GameObject fields hold blank child objects (an Animation with one blank clip) and
	/// asset fields (clips, textures, ...) blank assets; its parts asked for an Animation or Animator get a blank one. A JSON object
	/// for such a field gives the blank child's values, a JSON array of objects an array's elements, "$components" an object's
	/// other components (class name: values), "$children" its children (name: data), {"$ref": "path"} an object of the same prefab, and a folder named after the asset its children, one data asset each, in name
	/// order (e.g. UI/HUD/HUDBottom/Navigation0.json). Other types give a blank object, null when nothing fits. Loaded assets
	/// are cached by path, as Unity does.
	/// </summary>
	public static class Resources
	{
		const int PLACEHOLDER_DEPTH = 3;
		const int PLACEHOLDER_MAX_OBJECTS = 1000;
		static int s_placeholder_objects;

		/// <summary>Stand-in API: the folder holding the data assets.</summary>
		public static string DataRoot { get; set; }

		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (!s_cache.TryGetValue(path, out Object asset) || asset == null || !fits(asset, systemTypeInstance))
			{
				asset = create(path, systemTypeInstance);
				if (asset == null) return null;
				s_cache[path] = asset is Component c ? c.gameObject : asset;
			}
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
			return asset;
		}

		public static void UnloadUnusedAssets() { }

		static bool fits(Object asset, Type requested)
		{
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(requested)) return go.GetComponent(requested) != null;
			return requested.IsInstanceOfType(asset);
		}

		static Object create(string path, Type requested)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			JsonElement? data = null;
			string file = DataRoot == null ? null : Path.Combine(DataRoot, path + ".json");
			if (file != null && File.Exists(file))
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file))) data = doc.RootElement.Clone();
			}
			Type type = null;
			if (!requested.IsAbstract && requested != typeof(Object) && requested != typeof(GameObject)) type = requested;
			if (type == null && data.HasValue && data.Value.TryGetProperty("$type", out JsonElement t)) type = find_type(t.GetString());
			if (type == null) type = find_type(name);
			if (type == null || !typeof(Object).IsAssignableFrom(type))
			{
				return requested == typeof(Object) || requested == typeof(GameObject) ? new_prefab(path, null, data) : null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				if (data.HasValue) fill(so, data.Value);
				EngineLoop.send_to_asset(so, "Awake");
				EngineLoop.send_to_asset(so, "OnEnable");
				return so;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = new_prefab(path, type, data);
				return typeof(Component).IsAssignableFrom(requested) ? prefab.GetComponent(type) : prefab;
			}
			if (type.GetConstructor(Type.EmptyTypes) == null || type == typeof(GameObject)) return null;
			Object blank = (Object)Activator.CreateInstance(type);
			blank.name = name;
			return blank;
		}

		static List<Action<GameObject>> s_references = new List<Action<GameObject>>();

		static GameObject new_prefab(string path, Type component, JsonElement? data)
		{
			List<Action<GameObject>> outer_references = s_references;
			s_references = new List<Action<GameObject>>();
			bool was_asset = GameObject.s_create_as_asset;
			GameObject.s_create_as_asset = true;
			try
			{
				GameObject prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				s_placeholder_objects = 0;
				if (component != null)
				{
					prefab.m_placeholder = true;
					Component c = prefab.AddComponent(component);
					if (data.HasValue) fill(c, data.Value);
					fill_blanks(c, PLACEHOLDER_DEPTH, new HashSet<Type>(), data);
				}
				add_components(prefab, data);
				add_children(prefab.transform, path);
				foreach (Action<GameObject> reference in s_references) reference(prefab);
				return prefab;
			}
			finally
			{
				s_references = outer_references;
				GameObject.s_create_as_asset = was_asset;
			}
		}

		/// <summary>"$components" in an object's data: the other components on it, by class name, with their serialized values;
		/// "$children": its children by name; "$active": false, an object saved inactive.</summary>
		static void add_components(GameObject go, JsonElement? data)
		{
			if (data.HasValue && data.Value.TryGetProperty("$active", out JsonElement active) && !active.GetBoolean()) go.SetActive(false);
			if (!data.HasValue) return;
			if (data.Value.TryGetProperty("$components", out JsonElement components))
			{
				foreach (JsonProperty p in components.EnumerateObject())
				{
					Type type = find_type(p.Name);
					Component c = go.GetComponent(type) ?? go.AddComponent(type);
					fill(c, p.Value);
					fill_blanks(c, PLACEHOLDER_DEPTH, new HashSet<Type>(), p.Value);
				}
			}
			if (data.Value.TryGetProperty("$children", out JsonElement children))
			{
				// "$children": child name: its data ("$type" names its class), for objects below a field's blank child.
				foreach (JsonProperty p in children.EnumerateObject())
				{
					GameObject child = new GameObject(p.Name) { m_placeholder = true };
					child.transform.SetParent(go.transform, false);
					if (p.Value.TryGetProperty("$type", out JsonElement t))
					{
						Component c = child.AddComponent(find_type(t.GetString()));
						fill(c, p.Value);
						fill_blanks(c, PLACEHOLDER_DEPTH, new HashSet<Type>(), p.Value);
					}
					add_components(child, p.Value);
				}
			}
		}

		/// <summary>A prefab's children: one data asset each in the folder named after it (e.g. UI/HUD/HUDBottom/Navigation0.json), in name order.</summary>
		static void add_children(Transform parent, string folder)
		{
			string dir = DataRoot == null ? null : Path.Combine(DataRoot, folder);
			if (dir == null || !Directory.Exists(dir)) return;
			foreach (string file in Directory.GetFiles(dir, "*.json").OrderBy(x => x, StringComparer.Ordinal))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				Object.Instantiate(Load<GameObject>(folder + "/" + name), parent, false).name = name;
			}
		}

		internal static Type find_type(string name)
		{
			lock (s_types)
			{
				if (s_types.TryGetValue(name, out Type found)) return found;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
					found = types.FirstOrDefault(x => x.Name == name && !x.IsGenericTypeDefinition && !x.IsAbstract && typeof(Object).IsAssignableFrom(x));
					if (found != null) break;
				}
				if (found != null) s_types[name] = found;
				return found;
			}
		}

		// -- blank placeholders --
		/// <summary>Gives a placeholder's empty serialized fields what Unity's deserializer would: blank child objects for
		/// Component/GameObject fields, empty arrays and lists, "" for strings, new instances of serializable classes.
		/// A JSON object in the data for a Component field gives that blank child's serialized values; null keeps the field empty.</summary>
		static void fill_blanks(object target, int depth, HashSet<Type> path, JsonElement? data = null)
		{
			Component owner = target as Component;
			path.Add(target.GetType());
			foreach (FieldInfo f in ObjectCopier.fields_of(target.GetType(), false))
			{
				if (f.GetValue(target) != null) continue;
				JsonElement child_data = default;
				bool has_data = data.HasValue && data.Value.TryGetProperty(f.Name, out child_data);
				// null keeps the field empty; {"$ref": ...} is set once the prefab is built (no blank child of its own).
				if (has_data && (child_data.ValueKind == JsonValueKind.Null || child_data.ValueKind == JsonValueKind.Object && child_data.TryGetProperty("$ref", out _))) continue;
				has_data = has_data && (child_data.ValueKind == JsonValueKind.Object || child_data.ValueKind == JsonValueKind.Array);
				object v = blank_value(f.FieldType, f.Name, owner, depth, path, has_data ? child_data : (JsonElement?)null);
				if (v != null) f.SetValue(target, v);
			}
			path.Remove(target.GetType());
		}

		static object blank_value(Type t, string name, Component owner, int depth, HashSet<Type> path, JsonElement? data = null)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray && data.HasValue && data.Value.ValueKind == JsonValueKind.Array)
			{
				// Data for an array of objects: one blank child each, with the element's values.
				JsonElement[] items = data.Value.EnumerateArray().ToArray();
				Array a = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++)
				{
					int index = i;
					// An element given as {"$ref": ...} is an object of the same prefab (e.g. a toast's own tween).
					if (!deferred(t.GetElementType(), items[i], x => a.SetValue(x, index))) a.SetValue(blank_value(t.GetElementType(), name + i, owner, depth, path, items[i]), i);
				}
				return a;
			}
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (data.HasValue && data.Value.ValueKind != JsonValueKind.Object) data = null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				if (owner == null || depth <= 0 || path.Contains(t) || t.IsAbstract || ++s_placeholder_objects > PLACEHOLDER_MAX_OBJECTS) return null;
				GameObject child = new GameObject(name);
				child.m_placeholder = true;
				child.transform.SetParent(owner.transform, false);
				if (t == typeof(GameObject))
				{
					// Data for a GameObject field: its components' serialized values by class name.
					if (data.HasValue)
					{
						foreach (JsonProperty p in data.Value.EnumerateObject())
						{
							Type ct = find_type(p.Name);
							if (ct != null && typeof(Component).IsAssignableFrom(ct)) fill(child.AddComponent(ct), p.Value);
						}
					}
					return child;
				}
				if (t == typeof(Transform)) return child.transform;
				Component c = child.AddComponent(t);
				if (c is Animation animation) animation.clip = new AnimationClip { name = name };
				if (data.HasValue) fill(c, data.Value);
				fill_blanks(c, depth - 1, path, data);
				add_components(child, data);
				return c;
			}
			if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
			{
				Object blank = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : (Object)Activator.CreateInstance(t);
				blank.name = name;
				return blank;
			}
			if (ObjectCopier.is_plain_class(t) && ObjectCopier.marked_serializable(t) && !t.IsGenericType)
			{
				if (path.Contains(t) || depth <= 0) return null;
				object o = ObjectCopier.create(t);
				path.Add(t);
				foreach (FieldInfo f in ObjectCopier.fields_of(t, false))
				{
					if (f.GetValue(o) != null) continue;
					object v = blank_value(f.FieldType, f.Name, owner, depth - 1, path);
					if (v != null) f.SetValue(o, v);
				}
				path.Remove(t);
				return o;
			}
			return null;
		}

		// -- data files --
		static void fill(object target, JsonElement data)
		{
			foreach (FieldInfo f in ObjectCopier.fields_of(target.GetType(), false))
			{
				if (!data.TryGetProperty(f.Name, out JsonElement v)) continue;
				// An array of objects given as objects is made of blank children (fill_blanks).
				if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) && v.ValueKind == JsonValueKind.Array && v.EnumerateArray().Any(x => x.ValueKind == JsonValueKind.Object)) continue;
				if (!deferred(target, f, v)) f.SetValue(target, read(v, f.FieldType));
			}
		}

		/// <summary>{"$ref": "path", "$type": "Class"}: an object of the same prefab (path from its root, "" for the root;
		/// the component of the class, else of the field's type), set once the prefab is built (e.g. an EventDelegate's target).</summary>
		static bool deferred(object target, FieldInfo f, JsonElement v)
		{
			return deferred(f.FieldType, v, x => f.SetValue(target, x));
		}

		static bool deferred(Type field_type, JsonElement v, Action<object> set)
		{
			if (v.ValueKind != JsonValueKind.Object || !v.TryGetProperty("$ref", out JsonElement path) || !typeof(Object).IsAssignableFrom(field_type)) return false;
			Type type = v.TryGetProperty("$type", out JsonElement t) ? find_type(t.GetString()) : field_type;
			s_references.Add(root =>
			{
				Transform node = path.GetString() == "" ? root.transform : root.transform.Find(path.GetString());
				set(type == typeof(GameObject) ? (object)node?.gameObject : node?.GetComponent(type));
			});
			return true;
		}

		static object read(JsonElement v, Type t)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t);
			if (typeof(Object).IsAssignableFrom(t)) return v.ValueKind == JsonValueKind.String ? Load(v.GetString(), t) : null; // an object: a blank child's values (fill_blanks)
			if (t.IsArray)
			{
				Type e = t.GetElementType();
				JsonElement[] items = v.EnumerateArray().ToArray();
				Array a = Array.CreateInstance(e, items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(read(items[i], e), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (JsonElement item in v.EnumerateArray()) l.Add(read(item, t.GetGenericArguments()[0]));
				return l;
			}
			object o = ObjectCopier.create(t);
			foreach (FieldInfo f in t.IsValueType ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : ObjectCopier.fields_of(t, false))
			{
				if (v.TryGetProperty(f.Name, out JsonElement fv) && !deferred(o, f, fv)) f.SetValue(o, read(fv, f.FieldType));
			}
			return o;
		}
	}
}
