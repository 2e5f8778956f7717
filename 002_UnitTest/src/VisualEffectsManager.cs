/*
 * Three inspector lists map shared effect types, tile flash types and status effect types to
 * pooled resources; setup copies them into dictionaries and preloads each resource under
 * m_container. It must run before any spawn by type, which otherwise finds no entry and returns
 * null. Every spawn overload resolves to a ResourceID and ends in create, which rejects a null or
 * invalid id, takes an instance from ResourceManager and activates it; the caller then places or
 * attaches it and calls play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns pooled visual effects: by resource, by shared effect type, as a tile flash, or as a
/// status effect's looping visual or its removal burst on a world object.
/// </summary>
public class VisualEffectsManager : MonoBehaviourSingleton<VisualEffectsManager>
{
    [Serializable]
    private class VisualEffectTypeData
    {
        public VisualEffectType m_type;
        public ResourceID m_resource_id;
    }

    [Serializable]
    private class TileFlashData
    {
        public VisualEffectTileFlashType m_type;
        public ResourceID m_resource_id;
    }

    [Serializable]
    private class StatusEffectData
    {
        public StatusEffectType m_type;
        public ResourceID m_resource_id_applied;
        public ResourceID m_resource_id_removed;
        /// <summary>
        /// UnitBase is used unless the entry names another attach point.
        /// </summary>
        public AttachPointType m_attach_point = AttachPointType.UnitBase;
    }

    [SerializeField] private Transform m_container;
    [SerializeField] private List<VisualEffectTypeData> m_visual_effects = new List<VisualEffectTypeData>();
    [SerializeField] private List<TileFlashData> m_tile_flashes = new List<TileFlashData>();
    [SerializeField] private List<StatusEffectData> m_status_effects = new List<StatusEffectData>();

    private Dictionary<VisualEffectType, ResourceID> m_visual_effect_ids = new Dictionary<VisualEffectType, ResourceID>();
    private Dictionary<VisualEffectTileFlashType, ResourceID> m_tile_flash_ids = new Dictionary<VisualEffectTileFlashType, ResourceID>();
    /// <summary>
    /// Holds the whole entry, since a status needs two resources and an attach point.
    /// </summary>
    private Dictionary<StatusEffectType, StatusEffectData> m_status_effect_data = new Dictionary<StatusEffectType, StatusEffectData>();

    /// <summary>
    /// Builds the lookups and preloads every listed effect.
    /// </summary>
    public void setup()
    {
        m_visual_effect_ids.Clear();
        m_tile_flash_ids.Clear();
        m_status_effect_data.Clear();

        foreach (var data in m_visual_effects)
        {
            // Indexer assignment lets a later entry with the same type replace an earlier one
            // instead of throwing as Add would.
            m_visual_effect_ids[data.m_type] = data.m_resource_id;
            ResourceManager.preload<VisualEffectBase>(data.m_resource_id, m_container);
        }
        foreach (var data in m_tile_flashes)
        {
            m_tile_flash_ids[data.m_type] = data.m_resource_id;
            ResourceManager.preload<VisualEffectBase>(data.m_resource_id, m_container);
        }
        foreach (var data in m_status_effects)
        {
            m_status_effect_data[data.m_type] = data;
            // Both resources are preloaded, although a single spawn uses only one of them, chosen
            // by is_removed.
            ResourceManager.preload<VisualEffectBase>(data.m_resource_id_applied, m_container);
            ResourceManager.preload<VisualEffectBase>(data.m_resource_id_removed, m_container);
        }
    }

    /// <summary>
    /// Returns null when the resource is missing. A delay holds the effect back before it plays.
    /// </summary>
    public VisualEffectBase spawn_visual_effect(ResourceID resource_id, Vector3 world_position, float delay = 0f)
    {
        var visual_effect = create(resource_id, m_container);
        if (visual_effect == null)
        {
            return null;
        }

        // Setting the world position works whatever the container's own transform is.
        visual_effect.transform.position = world_position;
        if (delay > 0f)
        {
            // Until the delay passes, the effect sits active at its place without playing; its
            // one-shot return to the pool is timed only from when play runs.
            GameHelper.wait_to_call(visual_effect, visual_effect.play, delay);
        }
        else
        {
            visual_effect.play();
        }
        return visual_effect;
    }

    /// <summary>
    /// The effect is parented to the attach point and follows it.
    /// </summary>
    public VisualEffectBase spawn_visual_effect(ResourceID resource_id, AttachPoint attach_point)
    {
        var visual_effect = create(resource_id, m_container);
        if (visual_effect == null)
        {
            return null;
        }

        attach_point.attach(visual_effect);
        visual_effect.play();
        return visual_effect;
    }

    public VisualEffectBase spawn_visual_effect(VisualEffectType visual_effect_type, Vector3 world_position)
    {
        ResourceID resource_id;
        // An unmapped type leaves resource_id null, which create turns into a null return rather
        // than an exception.
        m_visual_effect_ids.TryGetValue(visual_effect_type, out resource_id);
        return spawn_visual_effect(resource_id, world_position);
    }

    public VisualEffectBase spawn_visual_effect(VisualEffectTileFlashType flash_type, Vector3 world_position)
    {
        ResourceID resource_id;
        // Same fallback as for shared types: a flash type with no listed entry, Invalid included
        // unless listed, yields null.
        m_tile_flash_ids.TryGetValue(flash_type, out resource_id);
        return spawn_visual_effect(resource_id, world_position);
    }

    /// <summary>
    /// is_removed false gives the status' looping visual, true the burst played when it goes; both
    /// on the object's attach point for that status.
    /// </summary>
    public VisualEffectBase spawn_visual_effect(StatusEffectType status_effect_type, WorldObjectBase world_object, bool is_removed = true)
    {
        StatusEffectData data;
        // A null object or a status with no entry gives null; the default is_removed of true picks
        // the removal burst.
        if (world_object == null || !m_status_effect_data.TryGetValue(status_effect_type, out data))
        {
            return null;
        }

        var resource_id = is_removed ? data.m_resource_id_removed : data.m_resource_id_applied;
        return spawn_visual_effect(resource_id, world_object.get_attach_point(data.m_attach_point));
    }

    private VisualEffectBase create(ResourceID resource_id, Transform parent)
    {
        // Checking null first keeps IsValid from being read on the null ids that the type lookups
        // pass for unmapped keys.
        if (resource_id == null || !resource_id.IsValid)
        {
            return null;
        }

        var visual_effect = ResourceManager.create<VisualEffectBase>(resource_id, parent);
        if (visual_effect != null)
        {
            // Activated here because play starts coroutines, which Unity refuses to run on an
            // inactive object.
            visual_effect.gameObject.SetActive(true);
        }
        return visual_effect;
    }

    private void Awake()
    {
        // Instance is assigned only in Awake, so spawns through it work once this object has
        // awoken.
        Instance = this;
    }
}
