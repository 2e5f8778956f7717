using UnityEngine;

/// <summary>
/// One arena in the arena list: its name, trophy range, preview and cards, highlighted when it is
/// the player's arena.
/// </summary>
public class WidgetArena : ResourceBase
{
	[SerializeField] private UILabel m_label_name = null;
	[SerializeField] private UILabel m_label_trophies = null;
	[SerializeField] private Transform m_preview_anchor = null;
	[SerializeField] private WidgetCardSlotArena[] m_card_slots = null;
	[SerializeField] private GameObject m_display_active = null;
	[SerializeField] private ParticleSystem m_ftue_effect = null;

	private WidgetArenaPreview m_widget_arena_preview = null;

	public int ArenaID { get; private set; }

	/// <summary>
	/// Played once to point out the player's new arena.
	/// </summary>
	public ParticleSystem FTUEEffect { get { return m_ftue_effect; } }

	/// <summary>
	/// Cards go to the slots in the arena's card order; slots beyond its cards are emptied.
	/// </summary>
	public void populate(Arena arena)
	{
		ArenaID = arena.ID;
		m_label_name.text = arena.DisplayArenaLevel;
		m_label_trophies.text = arena.TrophyRangeStart.ToString();

		pool_preview();
		ResourceID preview_id = ResourceRecords.Instance.get_resource_id(arena.ArenaPreviewResourcePath);
		if (preview_id != null)
		{
			m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>(preview_id, m_preview_anchor, true);
			m_widget_arena_preview.gameObject.SetActive(true);
		}

		int index = 0;
		foreach (string base_id in arena.ArenaCards.Keys)
		{
			if (index >= m_card_slots.Length)
			{
				break;
			}
			m_card_slots[index].gameObject.SetActive(true);
			m_card_slots[index++].set_card(Main.CardManager.get_card_reference(base_id, 1));
		}
		for (; index < m_card_slots.Length; ++index)
		{
			m_card_slots[index].set_card(null);
			m_card_slots[index].gameObject.SetActive(false);
		}

		set_active(false);
		m_ftue_effect.gameObject.SetActive(false);
		gameObject.SetActive(true);
	}

	public void set_active(bool active)
	{
		NGUITools.SetActive(m_display_active, active);
	}

	public override void return_to_pool()
	{
		pool_preview();
		base.return_to_pool();
	}

	private void pool_preview()
	{
		if (m_widget_arena_preview != null)
		{
			m_widget_arena_preview.return_to_pool();
			m_widget_arena_preview = null;
		}
	}
}
