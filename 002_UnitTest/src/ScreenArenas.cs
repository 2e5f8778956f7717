/*
 * Shows every arena as a widget in a vertical scroll view and moves the view to the relevant
 * arena. on_show_start grows or shrinks the widget list to match the arena count and fills the
 * widgets in reverse arena order. After an arena change passed through show(old, new), it snaps to
 * the old arena and springs to the new one after a one-second wait. Otherwise it loads the profile
 * and snaps to the player's current arena. Card slot clicks open card info, or a locked flyoff
 * when the card's arena is above the player's highest arena.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/*=========================================================================================================================================*\
|* Screen: Arenas
\*=========================================================================================================================================*/

public class ScreenArenas : ScreenBase
{
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Inspector Vars                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	[SerializeField] private UIGrid m_grid = null;
	[SerializeField] private UIScrollView m_scroll_view = null;
	/// <summary>
	/// Strength handed to SpringPanel for the animated scroll to the destination arena.
	/// </summary>
	[SerializeField] private float m_scroll_strength = 6.0f;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private Vars                                                                                                                      |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	private UIPanel m_scroll_panel = null;
	/// <summary>
	/// The widget being scrolled to. on_scroll_finished plays its first-time effect, and each show
	/// clears it.
	/// </summary>
	private WidgetArena m_scroll_target = null;
	private List<WidgetArena> m_widget_arenas = new List<WidgetArena>();
	/// <summary>
	/// One wait instance is shared by every scroll coroutine, giving the one-second delay before
	/// scrolling.
	/// </summary>
	private static readonly WaitForSeconds WAIT_SCROLL_TO_CURRENT_ARENA = new WaitForSeconds(1.0f);
	/// <summary>
	/// A value of -1 in either field means no arena transition. Both must be set for the transition
	/// path in on_show_start.
	/// </summary>
	private int m_transition_arena_level_before = -1;
	private int m_transition_arena_level_after = -1;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Public Methods                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Show with upgrade variables
	public void show(int old_arena, int new_arena)
	{
		// Both values must be set before show, since on_show_start reads them and then resets
		// them.
		m_transition_arena_level_before = old_arena;
		m_transition_arena_level_after = new_arena;
		
		show(UIShowSource.Untracked);
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| UIBase Methods                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	protected override void on_show_start()
	{
		base.on_show_start();
		
		// Clear scroll target
		m_scroll_target = null;
		
		// Get panel
		m_scroll_panel = m_scroll_view.GetComponent<UIPanel>();
		
		// Add prefabs for each arena (and do not create if you have enough already)
		while(m_widget_arenas.Count < MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.Count)
			m_widget_arenas.Add(UIPrefabReferences.instantiate<WidgetArena>(false, m_grid.transform));
		
		// Remove prefabs for each arena that is no longer present
		while(m_widget_arenas.Count > MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.Count)
		{
			// Surplus widgets are removed from the end of the list and returned to the pool.
			WidgetArena widget_arena = m_widget_arenas[m_widget_arenas.Count - 1];
			widget_arena.return_to_pool();
			m_widget_arenas.Remove(widget_arena);
		}
		
		// Populate data for each arena
		for(int i = 0; i < MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.Count; i++)
		{
			Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas[i];
			// Widgets are filled in reverse. With 3 arenas, arena 0 goes to widget 2 and arena 2
			// to widget 0, so the last arena sits first in the grid.
			WidgetArena widget_arena = m_widget_arenas[m_widget_arenas.Count - 1 - i];
			widget_arena.populate(arena);
		}
		
		// Scroll positions based on arena level after fight
		if(m_transition_arena_level_before != -1 && m_transition_arena_level_after != -1)
		{
			for(int i = 0; i < m_widget_arenas.Count; i++)
			{
				WidgetArena widget_arena = m_widget_arenas[i];
				bool source = widget_arena.ArenaID == m_transition_arena_level_before;
				bool destination = widget_arena.ArenaID == m_transition_arena_level_after;
				
				// Only the destination arena is marked active. The source widget is only used for
				// the initial snap.
				widget_arena.set_active(destination);
				
				// Snap to source
				if(source)
					StartCoroutine(snap_to_arena_coroutine(widget_arena));
				// Scroll to destination
				else if(destination)
					StartCoroutine(scroll_to_arena_coroutine(widget_arena));
			}
			
			// Unset arena levels that way we won't break on subsequent shows
			m_transition_arena_level_before = m_transition_arena_level_after = -1;
		}
		// Snap to active arena
		else
			Main.PlayerProfileManager.get_profile(on_profile_loaded);
		
		// The coroutines started above pause before reading positions, so they see the grid as
		// repositioned here.
		m_grid.Reposition();
		m_scroll_view.UpdatePosition();
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Event Handlers                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
		
	protected override void add_listeners()
	{
		base.add_listeners();
		
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
	}
	
	private void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		// The card's arena is the first one whose card table contains the card's base ID. A card
		// in no arena gets no response.
		Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ArenaCards.ContainsKey(slot.CardReference.BaseID));
		
		if(arena == null)
			return;
		
		PlayerProfile local_profile = Main.PlayerProfileManager.LocalProfile;
		
		// Example: with MaxArenaLevel 2 and a card from arena ID 3, a locked flyoff shows that
		// arena's locked description instead of card info.
		if(local_profile.MaxArenaLevel < arena.ID)
		{
			Choreography.Options options = new Choreography.Options();
			options.Text = arena.DescriptionCardLocked;
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffTextUpCardLocked>(options);
		}
		else
		{
			PopupCardInfo card_info = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>();
			card_info.show(slot.CardReference);
		}
	}
	
	// On profile loaded
	private void on_profile_loaded(PlayerProfile profile)
	{
		// Enable active arena
		for(int i = 0; i < m_widget_arenas.Count; i++)
		{
			WidgetArena widget_arena = m_widget_arenas[i];
			// Exactly the widget whose arena matches the profile's arena is activated, and the
			// view snaps to it.
			bool active = widget_arena.ArenaID == profile.ArenaID;
			
			widget_arena.set_active(active);
			
			if(active)
				StartCoroutine(snap_to_arena_coroutine(widget_arena));
		}
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Coroutines                                                                                                                        |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	private IEnumerator snap_to_arena_coroutine(WidgetArena widget_arena)
	{
		// Waiting one frame lets on_show_start finish Reposition and UpdatePosition before the
		// widget's position is read.
		yield return null;
		
		Vector3 new_offset = new Vector3(0, m_scroll_panel.transform.InverseTransformPoint(widget_arena.transform.position).y, 0);
		// The panel moves opposite to the widget's panel-local offset while the clip offset
		// follows it. For example, a widget at local y -300 gives position y 300 and clip offset y
		// -300, keeping that widget in view.
		Vector3 new_position = new Vector3(0, -new_offset.y, 0);
		
		m_scroll_panel.transform.localPosition = new_position;
		m_scroll_panel.clipOffset = new_offset;
	}

	private IEnumerator scroll_to_arena_coroutine(WidgetArena widget_arena)
	{
		// Set before the wait so that on_scroll_finished knows which widget was targeted.
		m_scroll_target = widget_arena;
		
		yield return WAIT_SCROLL_TO_CURRENT_ARENA;
		
		Vector3 new_position = m_scroll_panel.transform.InverseTransformPoint(widget_arena.transform.position);
		new_position.Set(0, -new_position.y, 0);
		// SpringPanel animates the panel to the widget's inverted panel-local height and calls
		// on_scroll_finished when it arrives.
		SpringPanel.Begin(m_scroll_panel.cachedGameObject, new_position, m_scroll_strength).onFinished = on_scroll_finished;
	}
	
	private void on_scroll_finished()
	{
		// The first-time effect plays only until the arenas tutorial is completed, and only when a
		// scroll target is still set.
		if(MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialArenas>() || m_scroll_target == null)
			return;

		m_scroll_target.FTUEEffect.gameObject.SetActive(true);
		m_scroll_target.FTUEEffect.Play();
	}
}
