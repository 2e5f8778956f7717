/*
 * Profile popup for any player. show(profile) stores the profile and opens the popup, and
 * on_show_start fills stats, clan, deck and the arena preview from it. For another player's
 * profile it counts deck cards missing from the local inventory; only with none missing does the
 * copy button become available. That button toggles a panel of target buttons, one per own deck,
 * and picking one copies the shown deck into it. While the popup is shown, clicking a card slot
 * opens card info.
 */
using System.Linq;
using UnityEngine;

public class PopupPlayerProfile : PopupBase
{
	[SerializeField] Transform m_anchor_clan_icon;
	[SerializeField] Transform m_arena_anchor;
	[SerializeField] UIButton m_button_copy_deck;
	[SerializeField] UIButton[] m_buttons_copy_deck_target;
	[SerializeField] GameObject m_display_copy_deck_targets;
	[SerializeField] UILabel m_label_cards_found;
	[SerializeField] UILabel m_label_clan_name;
	[SerializeField] UILabel m_label_clan_role;
	[SerializeField] UILabel m_label_highest_trophies;
	[SerializeField] UILabel m_label_player_level;
	[SerializeField] UILabel m_label_player_name;
	[SerializeField] UILabel m_label_player_tag;
	[SerializeField] UILabel m_label_total_donations;
	[SerializeField] UILabel m_label_tower_hp;
	[SerializeField] UILabel m_label_tower_wins;
	[SerializeField] UILabel m_label_trophy_count;
	[SerializeField] UILabel m_label_wins;
	[SerializeField] UILabel m_label_arena;
	[SerializeField] WidgetDeck m_widget_deck;
	/// <summary>
	/// Minimum seconds between two "cannot copy" text flyoffs.
	/// </summary>
	[SerializeField] float m_flyoff_cooldown = 1.5f;

	PlayerProfile m_profile;
	UITweener m_tween_copy_deck_targets;
	float m_last_flyoff_time = -1.0f;
	/// <summary>
	/// Count of shown deck cards the local player does not own; -1 until first counted, and only
	/// recounted for other players' profiles.
	/// </summary>
	int m_num_missing_cards = -1;
	WidgetArenaPreview m_widget_arena_preview;

	/** Method Name: on_copy_deck_click
	 *  Description: Method triggered when the user clicks on the copy deck widget
	 *  Inputs: N/A
	 *  Outputs: N/A
	 *  Returns: N/A
	 */
	public void on_copy_deck_click()
	{
		show_copy_deck_targets(!m_display_copy_deck_targets.activeSelf);
	}

	/** Method Name: on_copy_deck_unavailable_click
	 *  Description: Method triggered when the user clicks on the unavailable copy deck widget
	 *  Inputs: N/A
	 *  Outputs: N/A
	 *  Returns: N/A
	 */
	public void on_copy_deck_unavailable_click()
	{
		// Rate limit on unscaled time, so it still works when the time scale is paused. Example:
		// cooldown 1.5, last flyoff at 10.0, so a click at 11.0 is ignored and a click at 11.5
		// shows.
		if (Time.unscaledTime - m_last_flyoff_time < m_flyoff_cooldown)
		{
			return;
		}
		m_last_flyoff_time = Time.unscaledTime;

		string copy_deck_not_available_msg = null;
		// Counts of one or less use the singular message.
		if (m_num_missing_cards > 1)
		{
			copy_deck_not_available_msg = Localization.Format("DESCRIPTION_CANNOT_COPY_DECK_PLURAL", m_num_missing_cards);
		}
		else
		{
			copy_deck_not_available_msg = Localization.Get("DESCRIPTION_CANNOT_COPY_DECK_SINGULAR");
		}

		MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(copy_deck_not_available_msg);
	}

	/** Method Name: on_copy_deck_target_click
	 *  Description: Method triggered when the user clicks on the target widget of one of their own decks
	 *  Inputs: N/A
	 *  Outputs: N/A
	 *  Returns: N/A
	 */
	public void on_copy_deck_target_click()
	{
		// A button's position in the target array is used directly as the deck index; a click from
		// a button outside the array gives -1 and is rejected.
		int index = System.Array.IndexOf(m_buttons_copy_deck_target, UIButton.current);
		if (!Main.DeckManager.Decks.is_index_valid(index))
		{
			return;
		}
		Deck deck = Main.DeckManager.Decks[index];
		if (deck == null)
		{
			return;
		}
		show_copy_deck_targets(false);
		// The panel is hidden first, then the shown profile's deck is copied into the chosen own
		// deck.
		deck.copy(m_profile.Deck);
		MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_DECK_COPIED"));
	}

	/** Method Name: show
	 *  Description: Display the UI to the user for on the PlayerProfile specified
	 *  Inputs: PlayerProfile profile - The player profile for which to display information about
	 *  Outputs: N/A
	 *  Returns: N/A
	 */
	public void show(PlayerProfile profile)
	{
		// The field is overwritten even for null, but a null profile leaves the popup unshown,
		// because on_show_start dereferences it.
		m_profile = profile;

		if (m_profile == null)
		{
			return;
		}
		show();
	}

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

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_player_level.text                           = m_profile.Level.ToString();
		m_label_player_name.text                            = m_profile.PlayerName;
		m_label_player_tag.text                             = string.Format("#{0}", m_profile.Tag);
		m_label_tower_hp.text                               = m_profile.BaseTowerHP.ToString();
		m_label_trophy_count.text                           = m_profile.Trophies.ToString();

		if (m_profile.ClanInfo == null)
		{
			m_label_clan_name.text                      = Localization.Get("PHRASE_NO_CLAN");
			m_label_clan_role.text                      = Localization.Get("PHRASE_FREE_AGENT");
		}
		else
		{
			m_label_clan_name.text                      = m_profile.ClanInfo.Name;
			m_label_clan_role.text                      = m_profile.ClanInfo.Role;
		}

		m_label_total_donations.text                        = m_profile.StatsClan.CardsGiftedAllTime.ToString();
		m_label_cards_found.text                            = m_profile.StatsStandard.CardsFound.ToString();
		m_label_highest_trophies.text                       = m_profile.StatsStandard.HighestTrophyCount.ToString();
		m_label_tower_wins.text                             = m_profile.StatsStandard.TowersDestoyed.ToString();
		m_label_wins.text                                   = m_profile.StatsStandard.BattlesWon.ToString();
		m_widget_deck.populate(m_profile.Deck);

		// The target panel starts hidden on every show, whatever state it was left in.
		NGUITools.SetActive(m_display_copy_deck_targets, false);

		// hide the copy deck unless you are looking at someone else's profile
		NGUITools.SetActive(m_button_copy_deck, m_profile.Tag != Main.PlayerProfileManager.LocalProfile.Tag);

		// Missing cards are matched by BaseID against the local inventory. Example: 8 deck cards
		// with 2 not owned gives 2 and an unavailable button.
		if (m_button_copy_deck.gameObject.activeSelf)
		{
			m_num_missing_cards = 0;
			for (int i = 0; i < m_profile.Deck.Cards.Count; ++i)
			{
				var card = m_profile.Deck.Cards[i];
				if (!Main.CardManager.Inventory.ContainsKey(card.BaseID))
				{
					m_num_missing_cards++;
				}
			}

			m_button_copy_deck.IsAvailable = m_num_missing_cards == 0;
		}

		// The previous preview goes back to its pool before a new one may be created, so repeated
		// shows do not stack previews.
		pool_arena_preview();

		m_label_arena.text = string.Empty;

		// When no arena matches the profile's ID, the label stays empty and no preview is created.
		Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == m_profile.ArenaID);
		if (arena != null)
		{
			m_label_arena.text = arena.DisplayArenaLevel;

			var res_id = ResourceRecords.Instance.get_resource_id(arena.ArenaPreviewResourcePath);
			m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>(res_id, m_arena_anchor);
			m_widget_arena_preview.gameObject.SetActive(true);
		}
	}

	void pool_arena_preview()
	{
		if (m_widget_arena_preview != null)
		{
			m_widget_arena_preview.return_to_pool();
			m_widget_arena_preview = null;
		}
	}


	//show/hide "Target" labels over existing decks
	void show_copy_deck_targets(bool show)
	{
		// Coroutines on this component are stopped before either branch runs, so work started by
		// an earlier toggle is cancelled first.
		StopAllCoroutines();

		if (show)
		{
			NGUITools.SetActive(m_display_copy_deck_targets, true);
			UIHelper.play_tween(m_tween_copy_deck_targets, true);
		}
		else
		{
			// Hiding plays the tween backwards and deactivates the panel only after the tween's
			// duration, so the exit animation can finish.
			float duration = UIHelper.play_tween(m_tween_copy_deck_targets, false);
			GameHelper.wait_to_call(this, () =>
 			{
				NGUITools.SetActive(m_display_copy_deck_targets, false);
			}, duration);
		}
	}

	void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		// Empty slots and slots without a card reference are ignored.
		if (slot != null && slot.CardReference != null)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().show(slot.CardReference);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_tween_copy_deck_targets = m_display_copy_deck_targets.GetComponent<UITweener>();
		// Starting at minus the cooldown lets the first unavailable click show a message even at
		// unscaled time 0: 0 - (-1.5) = 1.5, which is not below 1.5.
		m_last_flyoff_time = -m_flyoff_cooldown;
	}
}
