/*
 * Keeps at most one tooltip per anchor. show_tooltip creates the prefab that matches the anchor's
 * TooltipType under a shared panel, and the tooltip dismiss listener drops it from the map again.
 * Calls that take a placement ask UIManager for the anchor and then forward to the anchor
 * overloads. setup must run before any events arrive. Battle tutorial events send placement
 * strings that PLACEMENTS translates, while popup, screen and tutorial dismissals clear every
 * tooltip.
 */
using System.Collections.Generic;
using UnityEngine;

public class TooltipManager : MonoBehaviourSingleton<TooltipManager>
{
	[SerializeField]
	private Transform m_panel_transform_tooltips;

	/// <summary>
	/// Holds at most one tooltip per anchor, because show_tooltip dismisses and removes any
	/// existing entry before storing the new one.
	/// </summary>
	private Dictionary<TooltipAnchor, TooltipBase> m_tooltips = new Dictionary<TooltipAnchor, TooltipBase>();

	/// <summary>
	/// Used only by the battle tutorial listeners; a string missing from this table makes them do
	/// nothing.
	/// </summary>
	private static readonly Dictionary<string, TooltipPlacement> PLACEMENTS = new Dictionary<string, TooltipPlacement>
	{
		{
			"MANA_COIN",
			TooltipPlacement.ManaCoin
		},
		{
			"WIDGET_HAND",
			TooltipPlacement.WidgetHand
		},
		{
			"WIDGET_MANA",
			TooltipPlacement.WidgetMana
		}
	};

	/// <summary>
	/// Subscribes with +=, so calling it twice would run every listener twice per event.
	/// </summary>
	public void setup()
	{
		add_listeners();
	}

	public bool is_active(TooltipPlacement placement)
	{
		TooltipAnchor anchor = MonoBehaviourSingleton<UIManager>.Instance.get_tooltip_anchor(placement);
		return is_active(anchor);
	}

	public bool is_active(TooltipAnchor anchor)
	{
		TooltipBase value = null;
		// An anchor with no entry gives false, and so does an entry whose tooltip is not showing.
		return m_tooltips.TryGetValue(anchor, out value) && value.IsShowing;
	}

	public void dismiss_all_tooltips()
	{
		foreach (KeyValuePair<TooltipAnchor, TooltipBase> tooltip in new List<KeyValuePair<TooltipAnchor, TooltipBase>>(m_tooltips))
		{
			tooltip.Value.dismiss();
		}
		// The loop walks a copy and the map is cleared after it, since the dismiss listener may
		// remove entries mid-iteration.
		m_tooltips.Clear();
	}

	public void dismiss_tooltip(TooltipPlacement placement)
	{
		TooltipAnchor anchor = MonoBehaviourSingleton<UIManager>.Instance.get_tooltip_anchor(placement);
		dismiss_tooltip(anchor);
	}

	public void dismiss_tooltip(TooltipAnchor anchor)
	{
		// The entry stays in the map here; on_tooltip_dismiss_listener is the code that removes
		// it.
		TooltipBase value = null;
		if (m_tooltips.TryGetValue(anchor, out value))
		{
			value.dismiss();
		}
	}

	public TooltipBase show_tooltip(TooltipPlacement placement, string text, float dismiss_delay = 6f)
	{
		// None has no anchor, so it returns null without asking UIManager.
		if (placement == TooltipPlacement.None)
		{
			return null;
		}
		TooltipAnchor anchor = MonoBehaviourSingleton<UIManager>.Instance.get_tooltip_anchor(placement);
		return show_tooltip(anchor, text, dismiss_delay);
	}

	public TooltipBase show_tooltip(TooltipAnchor anchor, string text, float dismiss_delay = 6f)
	{
		if (anchor == null)
		{
			return null;
		}
		TooltipBase value = null;
		// The old tooltip is removed here as well as dismissed. Its later dismiss notification
		// then finds the new tooltip, or no entry, and leaves the map alone.
		if (m_tooltips.TryGetValue(anchor, out value))
		{
			value.dismiss();
			m_tooltips.Remove(anchor);
		}
		TooltipBase tooltipBase = null;
		// A TooltipType not listed here leaves tooltipBase null, so nothing is shown or stored and
		// the method returns null.
		switch (anchor.TooltipType)
		{
		case TooltipType.DownLeft:
			tooltipBase = UIPrefabReferences.instantiate<TooltipDownLeft>(m_panel_transform_tooltips);
			break;
		case TooltipType.DownRight:
			tooltipBase = UIPrefabReferences.instantiate<TooltipDownRight>(m_panel_transform_tooltips);
			break;
		case TooltipType.LeftBottom:
			tooltipBase = UIPrefabReferences.instantiate<TooltipLeftBottom>(m_panel_transform_tooltips);
			break;
		case TooltipType.LeftTop:
			tooltipBase = UIPrefabReferences.instantiate<TooltipLeftTop>(m_panel_transform_tooltips);
			break;
		case TooltipType.RightBottom:
			tooltipBase = UIPrefabReferences.instantiate<TooltipRightBottom>(m_panel_transform_tooltips);
			break;
		case TooltipType.RightTop:
			tooltipBase = UIPrefabReferences.instantiate<TooltipRightTop>(m_panel_transform_tooltips);
			break;
		case TooltipType.UpLeft:
			tooltipBase = UIPrefabReferences.instantiate<TooltipUpLeft>(m_panel_transform_tooltips);
			break;
		case TooltipType.UpRight:
			tooltipBase = UIPrefabReferences.instantiate<TooltipUpRight>(m_panel_transform_tooltips);
			break;
		}
		if (tooltipBase != null)
		{
			tooltipBase.show(text, anchor, dismiss_delay);
			// Stored after show so that is_active and dismiss_tooltip can find it by the same
			// anchor.
			m_tooltips[anchor] = tooltipBase;
		}
		return tooltipBase;
	}

	private void add_listeners()
	{
		BattleTutorial.on_battle_tutorial_tooltip_dismiss_event += on_battle_tutorial_tooltip_dismiss_listener;
		BattleTutorial.on_battle_tutorial_tooltip_show_event += on_battle_tutorial_tooltip_show_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TooltipBase.on_tooltip_dismiss_event += on_tooltip_dismiss_listener;
	}

	private void on_battle_tutorial_tooltip_dismiss_listener(string placement_string)
	{
		// Custom is only an initial value; TryGetValue overwrites it, and on a miss the method
		// does nothing.
		TooltipPlacement placement = TooltipPlacement.Custom;
		if (PLACEMENTS.TryGetValue(placement_string, out placement))
		{
			dismiss_tooltip(placement);
		}
	}

	private void on_battle_tutorial_tooltip_show_listener(string placement_string, string text_key, float duration)
	{
		TooltipPlacement placement = TooltipPlacement.Custom;
		if (PLACEMENTS.TryGetValue(placement_string, out placement))
		{
			show_tooltip(placement, Localization.Get(text_key), duration);
		}
	}

	private void on_popup_dismiss_listener(PopupBase popup)
	{
		dismiss_all_tooltips();
	}

	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		dismiss_all_tooltips();
	}

	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		dismiss_all_tooltips();
	}

	private void on_tooltip_dismiss_listener(TooltipBase tooltip)
	{
		TooltipBase value = null;
		// The entry is removed only when the dismissed tooltip is the one mapped, so an old
		// tooltip replaced by show_tooltip cannot evict its successor. The tooltip returns to the
		// pool in both cases.
		if (m_tooltips.TryGetValue(tooltip.Anchor, out value) && tooltip == value)
		{
			m_tooltips.Remove(tooltip.Anchor);
		}
		tooltip.return_to_pool();
	}

	private void Awake()
	{
		// Registers this component as the shared instance that the other classes reach through
		// MonoBehaviourSingleton.
		MonoBehaviourSingleton<TooltipManager>.Instance = this;
	}
}
