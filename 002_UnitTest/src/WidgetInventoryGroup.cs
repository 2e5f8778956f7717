using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One group of card slots in the card collection, all of slot type T under one grid. Slots are
/// created from T's prefab as cards need them and hidden when there are fewer cards.
/// </summary>
[Serializable]
public class WidgetInventoryGroup<T> where T : WidgetCardSlot
{
	[SerializeField] private UIGrid m_grid = null;

	[NonSerialized] public List<T> m_widget_card_slots = new List<T>();

	private List<CardReferenceBase> m_cards = new List<CardReferenceBase>();
	private bool m_is_card_shake_enabled = false;
	private bool m_is_controllers_enabled = false;
	private bool m_sort_by_rarity = false;

	/// <summary>
	/// Shake and controllers only exist on inventory slots; other slot types ignore them.
	/// </summary>
	public bool IsCardShakeEnabled
	{
		set
		{
			m_is_card_shake_enabled = value;
			apply_slot_states();
		}
	}

	public bool IsControllersEnabled
	{
		set
		{
			m_is_controllers_enabled = value;
			apply_slot_states();
		}
	}

	/// <summary>
	/// The last slot that shows a card, null when the group is empty.
	/// </summary>
	public Transform LastChild
	{
		get
		{
			int count = Math.Min(m_cards.Count, m_widget_card_slots.Count);
			return count > 0 ? m_widget_card_slots[count - 1].transform : null;
		}
	}

	/// <summary>
	/// Takes over the slots already placed under the grid.
	/// </summary>
	public void init()
	{
		m_widget_card_slots = new List<T>(m_grid.GetComponentsInChildren<T>(true));
	}

	public void populate(List<CardReferenceBase> cards)
	{
		m_cards = new List<CardReferenceBase>(cards);
		refresh();
	}

	/// <summary>
	/// Switches between ordering by mana cost and by rarity.
	/// </summary>
	public void toggle_sort_method()
	{
		m_sort_by_rarity = !m_sort_by_rarity;
		refresh();
	}

	private void refresh()
	{
		m_cards.Sort((a, b) => m_sort_by_rarity ? a.Rarity.CompareTo(b.Rarity) : a.ManaCost.CompareTo(b.ManaCost));

		while (m_widget_card_slots.Count < m_cards.Count)
		{
			T slot = UIPrefabReferences.instantiate<T>(false, m_grid.transform, true);
			if (slot == null)
			{
				break;
			}
			m_widget_card_slots.Add(slot);
		}

		for (int i = 0; i < m_widget_card_slots.Count; ++i)
		{
			bool has_card = i < m_cards.Count;
			NGUITools.SetActive(m_widget_card_slots[i], has_card);
			m_widget_card_slots[i].set_card(has_card ? m_cards[i] : null);
		}
		apply_slot_states();
		m_grid.Reposition();
	}

	private void apply_slot_states()
	{
		for (int i = 0; i < m_widget_card_slots.Count; ++i)
		{
			WidgetCardSlotInventory slot = m_widget_card_slots[i] as WidgetCardSlotInventory;
			if (slot != null)
			{
				slot.IsCardShakeEnabled = m_is_card_shake_enabled;
				slot.IsControllerEnabled = m_is_controllers_enabled;
			}
		}
	}
}
