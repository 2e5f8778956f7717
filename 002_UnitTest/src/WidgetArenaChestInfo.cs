using System;
using UnityEngine;

/// <summary>
/// A chest that an arena awards, shown in the arena info; clicking it opens its details.
/// </summary>
public class WidgetArenaChestInfo : MonoBehaviour
{
	public static event Action<WidgetArenaChestInfo> on_widget_arena_chest_info_clicked_event;

	[SerializeField] private Transform m_chest_anchor = null;
	[SerializeField] private Transform m_chest_info_anchor = null;
	[SerializeField] private UILabel m_label_name = null;

	private WidgetChest m_widget_chest = null;

	public ChestDefinition ChestDefinition { get; private set; }

	/// <summary>
	/// Where the detail widget is placed.
	/// </summary>
	public Transform ChestInfoAnchor { get { return m_chest_info_anchor; } }

	public void populate(ChestDefinition chest_definition)
	{
		return_to_pool();
		ChestDefinition = chest_definition;
		if (chest_definition == null)
		{
			return;
		}

		m_label_name.text = chest_definition.DisplayName;
		m_widget_chest = WidgetChest.create(chest_definition.ChestType, m_chest_anchor);
	}

	/// <summary>
	/// Returns the chest model to the pool; the widget itself stays in its grid.
	/// </summary>
	public void return_to_pool()
	{
		if (m_widget_chest != null)
		{
			m_widget_chest.return_to_pool();
			m_widget_chest = null;
		}
	}

	public void OnClick()
	{
		if (on_widget_arena_chest_info_clicked_event != null)
		{
			on_widget_arena_chest_info_clicked_event(this);
		}
	}
}
