/*
 * Battle emote picker: on show, slot i in each grid gets emote i from EmoteManager, or null when
 * the list is shorter. A click sends that emote through the battle passed to show and dismisses.
 * Dismiss clears the battle and empties every slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupBattleEmotes : PopupBase
{
    [SerializeField] private UIGrid m_grid_images;
    [SerializeField] private UIGrid m_grid_text;

    private Battle m_battle;
    private WidgetEmoteSlot[] m_slots_image;
    private WidgetEmoteSlot[] m_slots_text;

    public void show(Battle battle)
    {
        m_battle = battle;
        // m_battle is assigned even when null, but the popup opens only for a non-null battle.
        if (m_battle != null)
        {
            show(UIShowSource.Untracked);
        }
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        WidgetEmoteSlot.on_emote_click_event += on_emote_click_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        WidgetEmoteSlot.on_emote_click_event -= on_emote_click_listener;
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        m_battle = null;

        for (int i = 0; i < m_slots_image.Length; ++i)
        {
            m_slots_image[i].populate(null);
        }

        for (int i = 0; i < m_slots_text.Length; ++i)
        {
            m_slots_text[i].populate(null);
        }
    }
    
    protected override void on_show_start()
    {
        base.on_show_start();

        List<EmoteImage> emotes_image = MonoBehaviourSingleton<EmoteManager>.Instance.EmotesImage;
        for (int i = 0; i < m_slots_image.Length; ++i)
        {
            m_slots_image[i].populate(emotes_image.is_index_valid(i) ? emotes_image[i] : null);
        }

        List<EmoteText> emotes_text = MonoBehaviourSingleton<EmoteManager>.Instance.EmotesText;
        for (int i = 0; i < m_slots_text.Length; ++i)
        {
            m_slots_text[i].populate(emotes_text.is_index_valid(i) ? emotes_text[i] : null);
        }
    }

    private void on_emote_click_listener(EmoteBase emote)
    {
        m_battle.send_emote(emote);
        dismiss();
    }

    protected override void Awake()
    {
        base.Awake();
        // Slot order comes from the sorted direct children and decides which emote index lands in
        // which slot; emotes beyond the slot count are not shown.
        m_slots_image = m_grid_images.get_sorted_components_in_direct_children<WidgetEmoteSlot>();
        m_slots_text = m_grid_text.get_sorted_components_in_direct_children<WidgetEmoteSlot>();
    }
}
