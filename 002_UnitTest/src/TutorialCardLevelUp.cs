/*
 * Guides the player through upgrading one card. Four static subscriptions made in register all
 * funnel into unsubscribe_and_show. Once no battle, busy UI or unfinished chest tutorial blocks
 * it, that method picks a target card: U1010 if it can be upgraded, otherwise the first upgradable
 * card in the inventory. It then removes the subscriptions and shows the tutorial. From there
 * m_current_state advances on UI events: the card collection screen showing leads to TapCard,
 * tapping the target slot to TapCardUpgrade, opening its info to TapPopupUpgrade, and clicking
 * upgrade on the target card completes the tutorial. refresh shows the pointer for the current
 * state, fetch_widget_transform picks the highlighted widget, and Update keeps the pointers on
 * scrolling slots.
 */
using System.Linq;
using UnityEngine;

public class TutorialCardLevelUp : TutorialInteractionHighlight
{
	/// <summary>
	/// Preferred target; unsubscribe_and_show falls back to the first upgradable inventory card
	/// when this one is missing or cannot be upgraded.
	/// </summary>
	const string TARGET_CARD_BASE_ID = "U1010";
	
	enum State 
	{ 
		TapCard,
		TapCardUpgrade,
		TapPopupUpgrade,
		WaitingForPopup,
		WaitingForScreen,
		WaitingForTapCard,
	}
	
	[SerializeField] Transform m_parent_tap_deck_card;
	[SerializeField] Transform m_parent_tap_deck_card_upgrade;
	[SerializeField] Transform m_parent_tap_card_info_upgrade;

	WidgetCardSlotInventory m_deck_card_slot;
	int m_deck_card_slot_depth;
	/// <summary>
	/// Starts at WaitingForScreen, so fetch_widget_transform highlights the bottom HUD anchor until
	/// the card collection screen shows.
	/// </summary>
	State m_current_state = State.WaitingForScreen;
	
	/// <summary>
	/// Static, so the card chosen before the instance exists is visible to its listeners; the click
	/// handlers compare against it by reference.
	/// </summary>
	static CardReferenceBase s_target_card = null;

	WidgetCardSlotInventory DeckCardSlot
	{
		get
		{
			// Looked up from the card collection screen on first use and cached; the lookup relies
			// on s_target_card already being set.
			if(m_deck_card_slot == null)
			{
				ScreenCardCollection screen_card_collection = 
					MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenCardCollection>();
				
				m_deck_card_slot = screen_card_collection.get_current_deck_slot(s_target_card);
			}
			
			return m_deck_card_slot;
		}
	}
	
	public static void register()
	{
		if(MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialCardLevelUp>())
		{
			return;
		}
		
		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
		PopupBase.on_popup_dismiss_event += static_on_popup_dismiss_listener;	
		ScreenBase.on_screen_show_event += static_on_screen_show_listener;	
	}
	
	protected override Transform fetch_widget_transform()
	{
		// States without a case return null, and pull_interaction_widget dismisses the tutorial
		// when it gets null.
		switch(m_current_state)
		{
		case State.WaitingForScreen:
			return UIManager.HUDBottom.Anchor;
		case State.TapCard:
			return DeckCardSlot.transform;
		case State.TapPopupUpgrade:
			return MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().Anchor;
		default:
			return null;
		}
	}
	
	protected override void on_show_start()
	{
		base.on_show_start();

		// Locks the bottom HUD to the card collection button and points the navigation at Cards;
		// on_dismiss_start unlocks both.
		UIManager.HUDBottom.tutorial_lock<ScreenCardCollection>();
		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Cards);
		
		NGUITools.SetActive(m_parent_tap_deck_card, false);
		NGUITools.SetActive(m_parent_tap_deck_card_upgrade, false);
		NGUITools.SetActive(m_parent_tap_card_info_upgrade, false);		
	}
	
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		
		UIPanel selected_panel = DeckCardSlot.Controller.PanelSelected;
		
		if(selected_panel != null)
		{
			// Restores the depth saved in on_screen_show_listener.
			selected_panel.depth = m_deck_card_slot_depth;
		}
		
		DeckCardSlot.TutorialLocked = false;
		
		UIManager.HUDBottom.unlock_all_buttons();	
		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
	}
	
	protected override void add_listeners()
	{
		base.add_listeners();

		PopupBase.on_popup_show_event += on_popup_show_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupCardInfo.on_upgrade_clicked_event += on_upgrade_clicked_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
		ScreenCardCollection.on_ftue_scroll_finished_event += on_ftue_scroll_finished_listener;
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
		WidgetCardSlotInventory.on_card_info_clicked_event += on_card_info_clicked_listener;
	}
	
	protected override void remove_listeners()
	{
		base.remove_listeners();

		PopupBase.on_popup_show_event -= on_popup_show_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		PopupCardInfo.on_upgrade_clicked_event -= on_upgrade_clicked_listener;
		ScreenBase.on_screen_show_event -= on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
		ScreenCardCollection.on_ftue_scroll_finished_event -= on_ftue_scroll_finished_listener;
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
		WidgetCardSlotInventory.on_card_info_clicked_event -= on_card_info_clicked_listener;
	}
	
	static void static_on_popup_dismiss_listener(PopupBase popup)
	{
		unsubscribe_and_show();
	}
	
	static void static_on_screen_show_listener(ScreenBase screen)
	{
		unsubscribe_and_show();
	}
	
	static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		unsubscribe_and_show();
	}
	
	static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}
	
	static void unsubscribe_and_show() 
	{
		// Each guard returns while leaving the four static subscriptions in place, so the check
		// runs again on the next dismiss, heartbeat, popup dismiss or screen show.
		if(Main.BattleManager.IsInBattle)
		{
			return;
		}
		
		if(!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return;
		}
		
		if(MonoBehaviourSingleton<TutorialManager>.Instance.is_ui_busy())
		{
			return;
		}
		
		if(!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockChest>())
		{
			return;
		}

		CardInventory card_inventory;
		
		if(Main.CardManager.Inventory.TryGetValue(TARGET_CARD_BASE_ID, out card_inventory) && 
		   card_inventory.CanUpgrade)
		{
			s_target_card = card_inventory.Card;
		}
		else
		{
			// The fallback takes the first upgradable card in the inventory's enumeration order.
			var upgradables = 
				from x in Main.CardManager.Inventory
				where x.Value.CanUpgrade
				select x;

			// With no upgradable card the tutorial stays pending and keeps its subscriptions.
			if(!upgradables.Any())
			{
				return;
			}
			
			s_target_card = upgradables.First().Value.Card;
		}

		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
		PopupBase.on_popup_dismiss_event -= static_on_popup_dismiss_listener;		
		ScreenBase.on_screen_show_event -= static_on_screen_show_listener;
		
		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialCardLevelUp>();
	}
	
	void refresh()
	{
		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Cards);
		
		NGUITools.SetActive(m_parent_tap_deck_card, m_current_state == State.TapCard);
		NGUITools.SetActive(m_parent_tap_deck_card_upgrade, m_current_state == State.TapCardUpgrade);		
		NGUITools.SetActive(m_parent_tap_card_info_upgrade, m_current_state == State.TapPopupUpgrade);		
	}
	
	void on_popup_show_listener(PopupBase popup)
	{
		PopupCardInfo popup_card_info = popup as PopupCardInfo;

		if(popup_card_info != null)
		{
			// The widget is put back and fetched again for the current state, so the highlight
			// moves onto the popup anchor when the state is TapPopupUpgrade.
			restore_widget_parent();
			pull_interaction_widget();
			
			popup_card_info.TutorialLocked = true;
		}
	}
	
	void on_popup_dismiss_listener(PopupBase popup)
	{
		PopupCardInfo popup_card_info = popup as PopupCardInfo;
		
		if(popup_card_info != null)
		{
			// Closing the card info popup sends the flow back to tapping the card.
			m_current_state = State.TapCard;
			refresh();
		}
	}

	void on_upgrade_clicked_listener(CardReferenceBase card)
	{
		// Only an upgrade of the chosen card completes the tutorial; upgrades of other cards are
		// ignored.
		if(card == s_target_card)
		{
			complete();
		}
	}

	void on_screen_show_listener(ScreenBase screen)
	{
		ScreenCardCollection screen_card_collection = screen as ScreenCardCollection;
		
		if(screen_card_collection != null)
		{
			m_current_state = State.TapCard;
			DeckCardSlot.TutorialLocked = true;
			
			UIPanel selected_panel = DeckCardSlot.Controller.PanelSelected;
			
			if(selected_panel != null)
			{
				m_deck_card_slot_depth = selected_panel.depth;
				// Lifts the selected panel above the tutorial panel and saves its old depth. For
				// example, depth 5 under a tutorial panel at 20 becomes 21 here and is later reset
				// to 5.
				selected_panel.depth = m_panel.depth + 1;
			}
			
			// If the scroll intro already ran, input is disabled and the highlight is pulled after
			// 0.25 s. Otherwise the faded background is turned off until
			// on_ftue_scroll_finished_listener turns it back on and pulls the highlight.
			if(screen_card_collection.DidShowFTUEScroll)
			{
				screen_card_collection.disable_input(this);

				GameHelper.wait_to_call(
					this,
					() =>
				{
					restore_widget_parent();
					pull_interaction_widget();
				},
					0.25f);
			}
			else
			{
				MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType);
			}
			
			refresh();
		}
	}
	
	void on_screen_dismiss_listener(ScreenBase screen)
	{
		if(screen is ScreenCardCollection)
		{
			m_current_state = State.WaitingForScreen;
			refresh();
		}
	}
	
	void on_card_info_clicked_listener(WidgetCardSlotInventory slot)
	{
		if(slot != null && slot.CardReference != null && slot.CardReference == s_target_card)
		{
			// Hides the continue button on the upgrading screen and returns the slot panel to its
			// saved depth before the info popup takes over.
			ScreenCardUpgrading.HideContinueButton = true;
			m_current_state = State.TapPopupUpgrade;
			refresh();
			
			UIPanel selected_panel = DeckCardSlot.Controller.PanelSelected;
			
			if(selected_panel != null)
			{
				selected_panel.depth = m_deck_card_slot_depth;
			}
		}
	}

	void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		if(slot != null && slot.CardReference != null && slot.CardReference == s_target_card)
		{
			m_current_state = State.TapCardUpgrade;
			refresh();
		}
		else if(m_current_state == State.TapCardUpgrade)
		{
			m_current_state = State.TapCard;
			refresh();
		}
	}
	
	void on_ftue_scroll_finished_listener(ScreenCardCollection screen)
	{
		MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType);
		
		restore_widget_parent();
		pull_interaction_widget();
	
		screen.disable_input(this);
	}
	
	void Update()
	{
		// Snap these widgets to their control counterparts every frame in case they are scrollable.
		
		if(m_current_state == State.TapCard)
		{
			m_parent_tap_deck_card.position = DeckCardSlot.CardAnchorPosition;
		}
		else if(m_current_state == State.TapCardUpgrade)
		{
			m_parent_tap_deck_card_upgrade.position = DeckCardSlot.ButtonUpgradePosition;
		}
	}
}
