/*
 * Lists the player's battle history. m_scrollable_base, the list that fetch_data and
 * on_data_available work on, is pointed at the battle list either by show_battles or, when still
 * unset, by on_show_start. fetch_data requests the history, and on_get_battles toggles the empty
 * display and hands the battles on as an array. Clicking a card slot opens card info for the
 * slot's card.
 */
using UnityEngine;
using System.Collections.Generic;

/*=========================================================================================================================================*\
|* %SCREEN%: Battle log
\*=========================================================================================================================================*/

public class ScreenActivityLog : ScreenScrollable
{
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Inspector Vars                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	[SerializeField] private GameObject m_display_battles_empty;
	
	/// <summary>
	/// The only list this screen selects as m_scrollable_base. Awake binds it to the screen.
	/// </summary>
	[SerializeField] private UIScrollableBase m_scrollable_battle_list;

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Public Methods                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Shows with a flurry of battle history data
	public void show_battles()
	{
		// Selecting the list before show lets on_show_start and fetch_data see it as the active
		// list.
		m_scrollable_base = m_scrollable_battle_list;
		NGUITools.SetActive(m_scrollable_battle_list, true);		
		show(UIShowSource.Untracked);
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| BaseScreen Methods                                                                                                                |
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
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Virtual/Abstract Method Overrides                                                                                                 |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Fetches battles data
	protected override void fetch_data()
	{
		// The loading indicator is shown before the check, but the history is only requested when
		// the battle list is the active list.
		show_loading(true);
		
		// Get battles
		if(m_scrollable_base == m_scrollable_battle_list)
			Main.BattleManager.get_battle_history(on_get_battles);
	}

	// Screen is showing
	protected override void on_show_start()
	{
		base.on_show_start();
		
		// The default for a show that did not come through show_battles.
		if(m_scrollable_base == null)
			m_scrollable_base = m_scrollable_battle_list;
		
		// The battle list stays visible only while it is the active list. The empty display is
		// hidden until battles arrive.
		NGUITools.SetActive(m_scrollable_battle_list, m_scrollable_base == m_scrollable_battle_list);
		NGUITools.SetActive(m_display_battles_empty, false);
		
		m_scrollable_battle_list.rebuild();		
		fetch_data();
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private Methods                                                                                                                   |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	private void on_get_battles(List<BattleInfo> battles)
	{
		// Zero battles shows the empty display. An empty array is still passed on so the list
		// updates too.
		NGUITools.SetActive(m_display_battles_empty, battles.Count == 0);
		on_data_available(battles.ToArray());
	}

	private void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		// Slots without a card reference are ignored, and a null slot is treated the same way.
		if(slot != null && slot.CardReference != null)
		{
			PopupCardInfo card_info = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>();
			card_info.show(slot.CardReference);
		}
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Unity Methods                                                                                                                     |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	protected override void Awake()
	{
		base.Awake();
		
		// Binds the battle list to this screen once, when the screen object wakes.
		m_scrollable_battle_list.setup(this);
	}
}
