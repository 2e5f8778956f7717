/*
 * Spawns a chest widget under a given anchor and tints its glow particles by card rarity. `create`
 * asks `ChestManager` for the chest type's resource and returns null when none is valid. Otherwise
 * it instantiates the widget under the anchor, names it, copies the anchor's layer and activates
 * it. `set_glow` copies the colours of the first matching `GlowData` entry into every glow
 * particle material, and `OnEnable` resets them to the `Invalid` rarity entry.
 */
using UnityEngine;
using System.Linq;

public class WidgetChest : ResourceBase {
    [SerializeField] ParticleSystem[] m_particle_system_glow = null;

    const string BASE_COLOR = "_BaseColor";
    const string TINT_COLOR = "_TintColor";

    /// <summary>
    /// Inspector-edited colour pair for one rarity; `set_glow` picks the first entry whose rarity
    /// matches.
    /// </summary>
    [System.Serializable]
    class GlowData {
        public CardRarity m_card_rarity = CardRarity.Invalid;
        public Color m_base_color = new Color();
        public Color m_tint_color = new Color();
    }
    [SerializeField] GlowData[] m_glow_data = null;

    public static WidgetChest create(ChestType chest_type, Transform anchor) {
        ResourceID res_id = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_resource_id(chest_type);
        if (res_id == null || !res_id.IsValid) {
            return null;
        }

        // The new widget takes the anchor's layer so it renders with the camera that draws the
        // anchor's hierarchy.
        WidgetChest widget_chest = ResourceManager.create<WidgetChest>(res_id, anchor, true);
        widget_chest.gameObject.name = "Chest";
        NGUITools.SetLayer(widget_chest.gameObject, anchor.gameObject.layer);
        NGUITools.SetActive(widget_chest, true);
        return widget_chest;
    }

    public void set_glow(CardRarity card_rarity) {
        GlowData glow_data = m_glow_data.FirstOrDefault(x => x.m_card_rarity == card_rarity);
        for (int i = 0; i < m_particle_system_glow.Length; ++i) {
            // Unity's `material` accessor gives each renderer its own material instance, so these
            // colours are not written to the shared material asset.
            ParticleSystemRenderer particle_renderer = m_particle_system_glow[i].GetComponent<ParticleSystemRenderer>();
            particle_renderer.material.SetColor(BASE_COLOR, glow_data.m_base_color);
            particle_renderer.material.SetColor(TINT_COLOR, glow_data.m_tint_color);
        }
    }

    #region MonoBehaviour Methods

    void OnEnable() {
        this.set_glow(CardRarity.Invalid);
    }

    #endregion  // MonoBehaviour Methods
}
