/*
 * Pools instances of prefabs by resource ID so they can be reused instead of instantiated again.
 * create and create<T> pop an idle instance from s_pool_objects, or load the prefab through
 * ResourceRecords and instantiate it. return_to_pool parks a component in s_pooling_objects, and a
 * coroutine on the singleton moves it into its list one frame later. preload tops a pool up
 * towards the resource's PreloadCount, and unload destroys idle instances again. Instance, set in
 * Awake, must exist for returns and deferred asset unloads, since both run as its coroutines.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;



public class ResourceManager : MonoBehaviourSingleton<ResourceManager> {
    /// <summary>
    /// Idle instances, keyed by ResourceID.ID, one list per resource.
    /// </summary>
    private static Dictionary<int, List<Component>> s_pool_objects = new Dictionary<int, List<Component>>();
    /// <summary>
    /// Components whose return is waiting for the next frame; it blocks a second return of the same
    /// component in the meantime.
    /// </summary>
    private static List<Component> s_pooling_objects = new List<Component>(20);
    private static Coroutine s_unload_unused_assets_coroutine = null;



    /// <summary>
    /// Destroys every idle instance and empties the lists but keeps the keys. Instances in use or
    /// still pending return are not touched.
    /// </summary>
    public static void flush() {
        foreach (var item_pair in s_pool_objects) {
            for (int i = 0; i < item_pair.Value.Count; ++i) {
                GameHelper.destroy_object(item_pair.Value[i]);
            }
            item_pair.Value.Clear();
        }
        Main.collect_garbage();
    }



    public static T create<T>(ResourceID resource_id, Transform parent, bool reset_transform = true) where T : Component, IPoolResource {
        if (resource_id == null) {
            return null;
        }
        // Takes an idle instance if there is one, otherwise instantiates a new one; an idle instance
        // is still inactive from return_to_pool, and callers switch the result on.
        T item = fetch_pool_resource<T>(resource_id);
        if (item == null) {
            return null;
        }

        // Unlike the GameObject overload, a null parent is assigned too, which moves the instance
        // to the scene root.
        item.transform.parent = parent;
        if (reset_transform) {
            GameHelper.reset_locals(item.transform);
        }

        return item;
    }


    /// <summary>
    /// A reused instance keeps its ResourceID. For a new one, the ResourceID is set on every
    /// IPoolResource component of the root, not just one.
    /// </summary>
    public static GameObject create(ResourceID resource_id, Transform parent = null, bool reset_transform = true) {
        if (resource_id == null) {
            return null;
        }
        GameObject ret = null;

        // 캐시된 오브젝트 검사.
        Component item = fetch_pool_resource(resource_id.ID);
        if (item == null) {
            // 캐시된 오브젝트가 없다면 생성.
            GameObject res = load_prefab(resource_id);
            if (res == null) {
                return null;
            }

            ret = Instantiate<GameObject>(res);
            // Instantiate appends "(Clone)" to the name, and replacing it with null removes it.
            ret.name = ret.name.Replace("(Clone)", null);

            var resources = ret.GetComponents<IPoolResource>();
            for (int i = 0; i < resources.Length; ++i) {
                resources[i].ResourceID = resource_id;
            }
        } else {
            // 캐시된 오브젝트가 있다면 재사용.
            ret = item.gameObject;
        }

        // With no parent given, a reused instance stays where it was parked, under UIManager.Pool.
        if (parent != null) {
            ret.transform.parent = parent;
        }
        if (reset_transform) {
            GameHelper.reset_locals(ret.transform);
        }

        return ret;
    }

    /// <summary>
    /// Only the difference between PreloadCount and the idle count is created. For example,
    /// PreloadCount 5 with 2 idle gives 3 create&lt;T&gt; calls, and none when 5 or more are idle.
    /// </summary>
    public static void preload<T>(ResourceID resource_id, Transform parent = null) where T : Component, IPoolResource {
        if (resource_id == null || resource_id.PreloadCount <= 0) {
            return;
        }

        // 이미 loading된 resource면 stop.
        int preload_count = resource_id.PreloadCount - fetch_pool_list(resource_id.ID).Count;
        if (preload_count <= 0) {
            return;
        }

        List<T> component_list = new List<T>(preload_count);
        while (preload_count-- > 0) {
            var component = create<T>(resource_id, parent, false);
            if (component != null) {
                component_list.Add(component);
            }
        }
        // Each instance is deactivated here because return_to_pool itself does not do it; each
        // then goes through the one-frame deferred return.
        while (component_list.Count > 0) {
            var component = component_list.pop();
            component.gameObject.SetActive(false);
            return_to_pool(component);
        }
    }

    /// <summary>
    /// Destroys at most PreloadCount idle instances, fewer if the pool holds fewer; instances in
    /// use or pending return stay.
    /// </summary>
    public static void unload(ResourceID resource_id) {
        if (resource_id == null || resource_id.PreloadCount <= 0) {
            return;
        }
        var pool_list = fetch_pool_list(resource_id.ID);
        if (pool_list == null) {
            return;
        }

        int count = resource_id.PreloadCount;
        for (int i = 0; i < count; ++i) {
            if (pool_list.Count == 0) {
                break;
            }

            var gameObj = pool_list.pop();
            GameHelper.destroy_object(gameObj);
        }
    }

    public static GameObject load_prefab(ResourceID resource_id) {
        return load<GameObject>(resource_id);
    }

    /// <summary>
    /// The path comes from ResourceRecords. The as cast returns null if the asset at that path is
    /// not a T.
    /// </summary>
    public static T load<T>(ResourceID resource_id) where T : class {
        if (resource_id == null) {
            return null;
        }
        string path = ResourceRecords.Instance.get_path(resource_id);
        if (string.IsNullOrEmpty(path)) {
            return null;
        }

        T ret = Resources.Load(path) as T;

        return ret;
    }

    /// <summary>
    /// Restarting the coroutine means several calls within one frame produce a single
    /// Resources.UnloadUnusedAssets at the end of that frame.
    /// </summary>
    public static void unload_unused_assets_next_frame() {
        if (s_unload_unused_assets_coroutine != null) {
            Instance.StopCoroutine(s_unload_unused_assets_coroutine);
        }

        s_unload_unused_assets_coroutine = Instance.StartCoroutine(unload_unused_assets_next_frame_coroutine());
    }

    /// <summary>
    /// Returning a component that is already pending does nothing; one already in the idle list is
    /// destroyed instead. Otherwise it is added next frame. If no Instance exists, the component is
    /// left unpooled.
    /// </summary>
    public static void return_to_pool(IPoolResource pool_resource) {
        var component = pool_resource as Component;
        if (pool_resource == null || component == null) {
            return;
        }
        if (s_pooling_objects.Contains(component)) {
            // 이미 pool로 돌아가는 중이면 stop.
            return;
        }

        var pool_list = fetch_pool_list(pool_resource.PoolResourceInt);
        if (pool_list.Contains(component)) {
            // 이미 pool에 속해있다면 destroy.
            GameHelper.destroy_object(component);
        } else {
            if (Instance == null) {
                return;
            }
            s_pooling_objects.Add(component);
            Instance.StartCoroutine(return_to_pool_coroutine(pool_list, component));
        }
    }
    
    /// <summary>
    /// Counts both pending and idle components as pooled.
    /// </summary>
    public static bool resource_exists_in_pool<T>(T pool_resource) where T : Component, IPoolResource {
        if (pool_resource == null) {
            return false;
        }

        if (s_pooling_objects.Contains(pool_resource)) {
            // 이미 pool로 돌아가는 중.
            return true;
        }
        List<Component> list = null;
        if (!s_pool_objects.TryGetValue(pool_resource.PoolResourceInt, out list)) {
            return false;
        }

        return list.Contains(pool_resource);
    }

    /// <summary>
    /// Waits one frame before the component becomes available for reuse; s_pooling_objects covers
    /// that frame.
    /// </summary>
    private static IEnumerator return_to_pool_coroutine(List<Component> list, Component component) {
        // pooling object 예외 방지.
        yield return null;

        list.Add(component);
        UIHelper.reparent(component, UIManager.Pool, false);
        s_pooling_objects.Remove(component);
    }

    private static IEnumerator unload_unused_assets_next_frame_coroutine() {
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        s_unload_unused_assets_coroutine = null;
    }

    /// <summary>
    /// Pops an idle instance; if there is none, it instantiates the prefab. The clone's root must
    /// carry T, or it is destroyed and null is returned. Only the T component gets the ResourceID.
    /// </summary>
    private static T fetch_pool_resource<T>(ResourceID resource_id) where T : Component, IPoolResource {
        T ret = fetch_pool_resource(resource_id.ID) as T;
        if (ret != null) {
            return ret;
        }

        // create prefab.
        GameObject prefab = load_prefab(resource_id);
        if (prefab == null) {
            return null;
        }
        GameObject source = Instantiate<GameObject>(prefab);
        source.name = source.name.Replace("(Clone)", null);

        ret = source.GetComponent<T>();
        if (ret == null) {
            GameHelper.destroy(source);
            return null;
        }
        else {
            ret.ResourceID = resource_id;
        }

        return ret;
    }

    // pool_key: ResourceRecords의 파일의 id.
    private static Component fetch_pool_resource(int pool_key) {
        List<Component> pool_list = fetch_pool_list(pool_key);
        if (pool_list.Count == 0) {
            return null;
        }

        return pool_list.pop();
    }

    /// <summary>
    /// Creates an empty list with room for 50 on first use of a key, so callers never receive null.
    /// </summary>
    private static List<Component> fetch_pool_list(int pool_key) {
        List<Component> pool_list = null;
        if (!s_pool_objects.TryGetValue(pool_key, out pool_list)) {
            pool_list = new List<Component>(50);
            s_pool_objects[pool_key] = pool_list;
        }
        return pool_list;
    }




    private void Awake() {
        Instance = this;
    }
}
