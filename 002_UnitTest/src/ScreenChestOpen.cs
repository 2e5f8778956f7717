/*
 * Runs the chest-opening screen: it turns a ChestRewardData into a sorted list of rewards, then
 * moves an Animator through closed, opened, last-card and empty idle states as the player taps,
 * spawning, flipping and moving a card widget for each reward and finally placing them all in a
 * recap grid. handle_input is the one entry point for taps, the back button and the auto-open
 * timer; it fires the next animator trigger, fast-forwards the playing clip, or skips the recap.
 * Animation clips call back through the *_receiver methods, which share m_current_reward_widget
 * and m_current_reward_index with set_next_card. The reward data sits in a static field, so
 * show(ChestRewardData) must run before on_show_start reads it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ScreenChestOpen : ScreenBase
{
	/// <summary>
	/// Normalized clip time (0.85 = 85% through). It is both the point a tap jumps to and the
	/// threshold below which the clip counts as still playing.
	/// </summary>
	[SerializeField]
	float m_animation_skip_time = 0.85f;
	/// <summary>
	/// Total seconds before the chest opens by itself. Awake subtracts m_tap_here_delay, so the
	/// hint appears partway through this time and does not add to it.
	/// </summary>
	[SerializeField]
	float m_auto_open_delay = 10f;
	[SerializeField]
	Transform m_anchor_card_intro;
	[SerializeField]
	Transform m_anchor_card_outro;
	[SerializeField]
	Transform m_anchor_chest;
	/// <summary>
	/// Applied to every card widget spawned, moved to the outro anchor or placed in the recap. Its
	/// zero default collapses the cards unless the inspector sets a value.
	/// </summary>
	[SerializeField]
	Vector3 m_card_scale = MathHelper.VECTOR3_ZERO;
	[SerializeField]
	WidgetProgressBar m_progress_bar_cards;
	[SerializeField]
	WidgetProgressBar m_progress_bar_currency;
	[SerializeField]
	CardEffect[] m_card_effects;
	[SerializeField]
	CardPlaySound[] m_card_play_sound;
	[SerializeField]
	ChestPlaySound[] m_chest_play_sound_open;
	[SerializeField]
	ChestPlaySound[] m_chest_play_sound_reveal;
	[SerializeField]
	ChestCameraShakeDefinition[] m_chest_camera_shake_reveal;
	[SerializeField]
	UILabel m_label_level;
	[SerializeField]
	UILabel m_label_unlocked;
	[SerializeField]
	UILabel m_label_upgrade_available;
	[SerializeField]
	UILabel m_label_name;
	[SerializeField]
	UILabel m_label_quantity;
	[SerializeField]
	UILabel m_label_type;
	[SerializeField]
	UILabel m_label_cards_rewards_remaining;
	[SerializeField]
	GameObject[] m_object_card_upgrade_available;
	[SerializeField]
	UITweener[] m_tweens_card_upgrade_available;
	[SerializeField]
	Transform m_recap_grid;
	[SerializeField]
	float m_recap_card_reveal_delay = 0.1f;
	[SerializeField]
	float m_recap_skip_input_block_duration = 0.2f;
	[SerializeField]
	Transform m_recap_label;
	[SerializeField]
	float m_recap_delay = 1f;
	[SerializeField]
	GameObject m_tap_here_parent;
	[SerializeField]
	float m_tap_here_delay = 5f;
	[SerializeField]
	UISprite m_sprite_card_icon;
	[SerializeField]
	string m_sprite_name_card_icon = "Arrow02";
	[SerializeField]
	string m_sprite_name_card_icon_upgrade_available = "Arrow03";
	[SerializeField]
	UISprite m_sprite_currency_premium;
	[SerializeField]
	UISprite m_sprite_currency_soft;
	[SerializeField]
	string m_sprite_name_progress_bar_fill = "Fill01";
	[SerializeField]
	string m_sprite_name_progress_bar_fill_upgrade_available = "Fill00";
	[SerializeField]
	UISprite m_sprite_unlocked;
	[SerializeField]
	UISprite m_sprite_upgrade_available;

	/// <summary>
	/// Negative currency weights make soft and then premium currency sort ahead of every card
	/// reward. Card weights are the quantity times the rarity multiplier.
	/// </summary>
	const int SORT_WEIGHT_CURRENCY_PREMIUM = -1;
	const int SORT_WEIGHT_CURRENCY_SOFT = -2;
	const int SORT_WEIGHT_MULTIPLIER_COMMON = 1;
	const int SORT_WEIGHT_MULTIPLIER_EPIC = 1000;
	const int SORT_WEIGHT_MULTIPLIER_RARE = 10;
	const int SORT_WEIGHT_MULTIPLIER_LEGENDARY = 1000000;
	/// <summary>
	/// Animator trigger parameter names. set_trigger also passes them to GetBool to check whether a
	/// trigger is already pending.
	/// </summary>
	const string TRIGGER_CHEST_OPEN = "chest_open";
	const string TRIGGER_SPAWN_LAST = "spawn_last";
	const string TRIGGER_SPAWN_NEXT = "spawn_next";
	const string TRIGGER_CHEST_EMPTY = "chest_empty";
	/// <summary>
	/// Short-name hashes of the four idle states that handle_input compares against layer 0's
	/// current state.
	/// </summary>
	static readonly int CHEST_HASH_CLOSED_IDLE = Animator.StringToHash("Closed Idle");
	static readonly int CHEST_HASH_OPENED_IDLE = Animator.StringToHash("Opened Idle");
	static readonly int CHEST_HASH_OPENED_IDLE_LAST = Animator.StringToHash("Opened Idle Last");
	static readonly int CHEST_HASH_EMPTY_IDLE = Animator.StringToHash("Empty Idle");

	Animator m_animator;
	Coroutine m_coroutine_tap_here;
	WidgetChestReward m_current_reward_widget = null;
	/// <summary>
	/// Once set_next_card has run, this points one past m_current_reward_widget, which is the
	/// reward that on_card_spawn_receiver uses for the chest glow.
	/// </summary>
	int m_current_reward_index = 0;
	/// <summary>
	/// Static, so the data outlives a single show and can be read by HasCachedData before any
	/// instance shows it.
	/// </summary>
	static ChestRewardData s_chest_reward_data = null;
	/// <summary>
	/// The last trigger that set_trigger fired. on_show_start resets it to null so that chest_open
	/// can fire again when the screen is reused.
	/// </summary>
	string m_last_trigger = null;
	List<WidgetChestReward> m_reward_widgets = new List<WidgetChestReward>();
	Coroutine m_recap_coroutine = null;
	bool m_is_animation_skip_enabled = true;
	WaitForSeconds m_wait_for_seconds_tap_here_delay;
	WaitForSeconds m_wait_for_seconds_auto_open_delay;
	WidgetCardBase m_widget_card_intro = null;
	WidgetCardBase m_widget_card_outro = null;
	WidgetChest m_widget_chest = null;

	public static bool HasCachedData { get { return (s_chest_reward_data != null); } }

	enum CardEffectType
	{
		Default,
		Common,
		Epic,
		Rare,
		Legendary
	}

	/// <summary>
	/// The back button is handled exactly like a tap, and the method always returns false.
	/// </summary>
	public override bool navigate_backwards()
	{
		handle_input();
		return false;
	}

	public void show(ChestRewardData data)
	{
		s_chest_reward_data = data;
		show(UIShowSource.Untracked);
	}

	public void on_background_click()
	{
		handle_input();
	}

	public void handle_input()
	{
		if (!m_is_animation_skip_enabled)
		{
			return;
		}

		AnimatorClipInfo[] clip_infos = m_animator.GetCurrentAnimatorClipInfo(0);
		AnimatorStateInfo state_info = m_animator.GetCurrentAnimatorStateInfo(0);

		// Acts only when exactly one clip is playing on layer 0. An empty or blended clip list
		// leaves the tap unhandled.
		if (clip_infos.Length > 1)
		{
			return;
		}

		if (clip_infos.Length == 0)
		{
			return;
		}

		// Unfinished progress-bar fills are completed before any state check, so every accepted
		// tap finishes them, whatever else it does.
		if (m_progress_bar_cards.IsBusy)
		{
			m_progress_bar_cards.skip_progress();
		}

		if (m_progress_bar_currency.IsBusy)
		{
			m_progress_bar_currency.skip_progress();
		}

		// Opening the chest: the trigger is accepted only once, so the tap-here hint and timer are
		// stopped and the first reward becomes current. The current state is then jumped to the
		// skip point.
		if (state_info.shortNameHash == CHEST_HASH_CLOSED_IDLE &&
		    set_trigger(TRIGGER_CHEST_OPEN, false))
		{
			m_tap_here_parent.SetActive(false);

			if (m_coroutine_tap_here != null)
			{
				StopCoroutine(m_coroutine_tap_here);
				m_coroutine_tap_here = null;
			}

			set_next_card();
			m_animator.Play(state_info.shortNameHash, 0, m_animation_skip_time);

			return;
		}

		// Example: with 3 rewards, index 2 equals Count - 1, so spawn_last is chosen and the
		// animator heads for Opened Idle Last.
		string spawn_trigger = m_current_reward_index == m_reward_widgets.Count - 1 ? TRIGGER_SPAWN_LAST : TRIGGER_SPAWN_NEXT;
		// Spawn triggers pass allow_duplicates so that spawn_next can fire once per card, even
		// though it repeats the previous trigger.
		if (state_info.shortNameHash == CHEST_HASH_OPENED_IDLE &&
		    set_trigger(spawn_trigger, true))
		{
			m_animator.Play(state_info.shortNameHash, 0, m_animation_skip_time);
			return;
		}

		// Leaving the last card starts the timed recap coroutine as well as firing chest_empty.
		if (state_info.shortNameHash == CHEST_HASH_OPENED_IDLE_LAST &&
		    set_trigger(TRIGGER_CHEST_EMPTY, false))
		{
			chest_recap_sequence();
			m_animator.Play(state_info.shortNameHash, 0, m_animation_skip_time);
			return;
		}

		// Only a tap in Empty Idle, after the recap, closes the screen.
		if (state_info.shortNameHash == CHEST_HASH_EMPTY_IDLE)
		{
			dismiss();
			return;
		}

		// Reward animations have multiple layers and each layer's
		// animation may have a different length.  We only skip ahead
		// on the top layer which visually tells the user that the
		// tap was acknowledged but anything that occurs in the animation
		// on the other layers will still occur.
		// To circumvent this problem we are detecting all of the 
		// animation events that are triggered from the point in time 
		// where we are skipping to until the end of the clip which we 
		// are skipping to and we are explicitly calling them in a message 
		// send fashion.
		bool is_playing = state_info.normalizedTime < m_animation_skip_time;
		// When the clip is still before the skip point, and/or the recap is running, this tap
		// fast-forwards rather than advancing state.
		if (m_recap_coroutine != null ||
		    is_playing)
		{
			if (is_playing)
			{
				AnimatorClipInfo top_clip_info = clip_infos[0];
				float from_seconds = top_clip_info.clip.length;
				// Example: a 2 s clip at normalizedTime 0.3 gives to_seconds 0.6. With skip time
				// 0.85, events from 0.6 s to 1.7 s inclusive are sent.
				float to_seconds = from_seconds * state_info.normalizedTime;

				foreach (AnimationEvent animation_event in top_clip_info.clip.events)
				{
					if (animation_event.time < to_seconds)
					{
						continue;
					}
					if (animation_event.time > (from_seconds * m_animation_skip_time))
					{
						continue;
					}

					// Each event's stringParameter, not its function name, is used as the message
					// name. The clips therefore store the receiver method name there.
					gameObject.SendMessage(animation_event.stringParameter);
				}

				// The jump comes after the events are sent, so their effects have already happened
				// when the clip resumes at the skip point.
				m_animator.Play(state_info.shortNameHash, 0, m_animation_skip_time);
			}

			if (m_recap_coroutine != null)
			{
				// Stopping the coroutine and placing every remaining recap card at once gives the
				// same end state as letting it finish.
				StopCoroutine(m_recap_coroutine);
				m_recap_coroutine = null;

				skip_chest_recap_sequence();

				// Taps are ignored for m_recap_skip_input_block_duration seconds (0.2 by default)
				// after the skip. After that, the delayed call re-enables them.
				m_is_animation_skip_enabled = false;
				GameHelper.wait_to_call(this, () => m_is_animation_skip_enabled = true, m_recap_skip_input_block_duration, false);

				return;
			}
		}
	}

	/// <summary>
	/// Returns true only when the trigger was actually set. Callers use that result to decide
	/// whether the step's side effects should run.
	/// </summary>
	bool set_trigger(string trigger, bool allow_duplicates = false)
	{
		// An immediate repeat of the last trigger is refused unless allow_duplicates is set.
		if (!allow_duplicates && trigger == m_last_trigger)
		{
			return false;
		}

		// A trigger that is still pending in the Animator is not set again, and m_last_trigger
		// stays unchanged.
		if (!m_animator.GetBool(trigger))
		{
			m_last_trigger = trigger;
			m_animator.SetTrigger(trigger);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Animation events call this and the blocking receiver to open and close the windows in which
	/// handle_input responds at all.
	/// </summary>
	public void on_allow_animation_skip_receiver()
	{
		m_is_animation_skip_enabled = true;
	}

	public void on_block_animation_skip_receiver()
	{
		m_is_animation_skip_enabled = false;
	}

	public void on_play_sound_chest_reveal_receiver()
	{
		// Takes the first entry configured for this chest type. With no match, no sound plays.
		var play_sound = m_chest_play_sound_reveal.FirstOrDefault(x => x.m_type == s_chest_reward_data.ChestType);
		if (play_sound != null)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(play_sound.m_play_sound_data);
		}
	}

	public void on_play_sound_chest_open_receiver()
	{
		var play_sound = m_chest_play_sound_open.FirstOrDefault(x => x.m_type == s_chest_reward_data.ChestType);
		if (play_sound != null)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(play_sound.m_play_sound_data);
		}
	}

	public void on_play_sound_card_reveal_receiver()
	{
		// Before the first set_next_card no reward is current, so the event does nothing.
		if (m_current_reward_widget == null)
		{
			return;
		}

		// Currency rewards map to Default, so they use the Default sound entry.
		CardEffectType effect_type = get_card_effect_type(m_current_reward_widget.Definition);
		var card_play_sound = m_card_play_sound.FirstOrDefault(x => x.m_type == effect_type);
		if (card_play_sound != null)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(card_play_sound.m_play_sound_data);
		}
	}

	public void on_shake_screen_chest_reveal_receiver()
	{
		var shake = m_chest_camera_shake_reveal.FirstOrDefault(x => x.m_type == s_chest_reward_data.ChestType);
		if (shake != null)
		{
			MonoBehaviourSingleton<CameraShaker>.Instance.shake(shake);
		}
	}

	public void on_card_swap_receiver()
	{
		set_next_card();
	}

	public void on_card_spawn_receiver()
	{
		// An intro card already exists, so a repeated spawn event does not create a second widget.
		if (m_widget_card_intro != null)
		{
			return;
		}

		// The glow and the remaining count describe the upcoming reward at m_current_reward_index,
		// while the card built below is the current one. Example: 4 rewards, index 1, label reads
		// 3.
		WidgetChestReward next_reward = get_next_reward();
		CardRarity card_rarity = next_reward != null && next_reward.CardInventory != null ? next_reward.CardInventory.Card.Rarity : CardRarity.Invalid;
		m_label_cards_rewards_remaining.text = (m_reward_widgets.Count - m_current_reward_index).ToString();

		if (next_reward != null)
		{
			m_widget_chest.set_glow(card_rarity);
		}

		// Rewards with a CardInventory get a card widget with its mana cost hidden until the flip.
		// Currency rewards are built from their definition alone.
		if (m_current_reward_widget != null)
		{
			if (m_current_reward_widget.CardInventory != null)
			{
				WidgetCardExternalBase widget_card = WidgetCardExternalBase.create(m_current_reward_widget.CardInventory.Card, m_anchor_card_intro, false, false);
				widget_card.set_mana_cost_display_active(false);
				m_widget_card_intro = widget_card;
			}
			else
			{
				m_widget_card_intro = WidgetCardBase.create(m_current_reward_widget.Definition, m_anchor_card_intro, false, false);
			}

			m_widget_card_intro.ColliderEnabled = false;
			m_widget_card_intro.LocalPosition = MathHelper.VECTOR3_ZERO;
			m_widget_card_intro.LocalScale = m_card_scale;
			// Storing the widget on the reward is what lets recap_card reuse it and
			// on_dismiss_start return it to the pool.
			m_current_reward_widget.WidgetCard = m_widget_card_intro;
		}
	}

	public void on_card_flip_receiver()
	{
		if (m_current_reward_widget == null)
		{
			return;
		}

		WidgetCardExternalBase card_external = m_current_reward_widget.WidgetCard as WidgetCardExternalBase;
		WidgetCardCurrency card_currency = m_current_reward_widget.WidgetCard as WidgetCardCurrency;

		// Only the progress bar that matches the revealed card's kind is shown; a widget of either
		// kind switches the other bar off.
		m_progress_bar_cards.gameObject.SetActive(card_external != null);
		m_progress_bar_currency.gameObject.SetActive(card_currency != null);

		if (card_external != null)
		{
			reveal_card(card_external);
		}

		if (card_currency != null)
		{
			reveal_card(card_currency);
		}

		if (m_current_reward_widget != null)
		{
			play_card_effect(m_current_reward_widget.Definition);
		}
	}

	/// <summary>
	/// Shows a card reward. The progress bar starts from the count before this reward, so
	/// on_card_count_progress_reveal can animate the gain.
	/// </summary>
	public void reveal_card(WidgetCardExternalBase card)
	{
		card.set_mana_cost_display_active(true);
		m_label_name.text = card.CardReference.DisplayName;
		m_label_level.text = StringDefinitions.build_card_level(card.CardReference);
		m_label_quantity.text = "x" + m_current_reward_widget.AmountGained;
		m_label_type.text = StringDefinitions.DISPLAY_NAMES_CARD_RARITY[card.CardReference.Rarity];
		MonoBehaviourSingleton<CardHelper>.Instance.set_color(card.CardReference.Rarity, m_label_type);

		CardInventory inventory = m_current_reward_widget.CardInventory;
		// Example: Count 12 after gaining 5 with UpgradeRequirement 10 gives a start of 7. 7 is
		// below 10, so the upgrade look stays off until the bar reaches 10.
		show_card_upgrade_available(inventory.Count - m_current_reward_widget.AmountGained >= inventory.UpgradeRequirement);
		m_progress_bar_cards.populate(inventory.Count - m_current_reward_widget.AmountGained, inventory.UpgradeRequirement, "{0} / " + inventory.UpgradeRequirement);

		// Newly unlocked cards show Unlocked in place of Upgrade available, even if they could
		// upgrade.
		bool can_upgrade = !inventory.IsNew && inventory.CanUpgrade;
		m_label_upgrade_available.text = can_upgrade ? Localization.Get("PHRASE_UPGRADE_AVAILABLE") : string.Empty;
		m_sprite_upgrade_available.gameObject.SetActive(can_upgrade);

		m_label_unlocked.text = inventory.IsNew ? Localization.Get("PHRASE_UNLOCKED") : string.Empty;
		m_sprite_unlocked.gameObject.SetActive(inventory.IsNew);

		// IsNew is cleared only after being read above, so the unlocked state appears once per
		// card.
		inventory.IsNew = false;
	}

	public void reveal_card(WidgetCardCurrency card)
	{
		// Shows a currency reward. The bar's maximum is int.MaxValue, so it only animates the
		// amount and never fills.
		m_label_name.text = StringDefinitions.build_plurality(card.PlayerResourceType, m_current_reward_widget.AmountGained);
		m_label_level.text = Localization.Format("PHRASE_YOUR", StringDefinitions.build_plurality(card.PlayerResourceType, 0));
		m_label_quantity.text = "+" + m_current_reward_widget.AmountGained;
		m_label_type.text = Localization.Get("LABEL_RESOURCE_CARD");
		MonoBehaviourSingleton<CardHelper>.Instance.set_color(CardRarity.Invalid, m_label_type);
		m_sprite_currency_premium.gameObject.SetActive(card.PlayerResourceType == PlayerResourceType.CurrencyPremium);
		m_sprite_currency_soft.gameObject.SetActive(card.PlayerResourceType == PlayerResourceType.CurrencySoft);

		// This is the quantity pre-rew ard
		m_progress_bar_currency.populate(MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(card.PlayerResourceType) - m_current_reward_widget.AmountGained, int.MaxValue);
	}

	public void on_card_shown_receiver()
	{
		// Hides the previous card after the new one has finished appearing.
		if (m_widget_card_outro != null)
		{
			NGUITools.SetActive(m_widget_card_outro, false);
		}
	}

	/// <summary>
	/// Animates the bars from their pre-reward values to the player's current totals.
	/// </summary>
	public void on_card_count_progress_reveal_receiver()
	{
		WidgetCardExternalBase card_external = m_current_reward_widget.WidgetCard as WidgetCardExternalBase;
		if (card_external != null)
		{
			CardInventory inventory = m_current_reward_widget.CardInventory;
			// The upgrade look is scheduled at the requirement only when the card was below it
			// before this reward. If it already qualified, reveal_card turned the look on.
			if (m_current_reward_widget.CardInventory.CanUpgrade)
			{
				if (inventory.Count - m_current_reward_widget.AmountGained < inventory.UpgradeRequirement)
				{
					m_progress_bar_cards.request_callback(inventory.UpgradeRequirement, () => show_card_upgrade_available(true));
				}
			}
			m_progress_bar_cards.set_value(inventory.Count);
		}

		WidgetCardCurrency currency_card = m_current_reward_widget.WidgetCard as WidgetCardCurrency;
		if (currency_card != null)
		{
			m_progress_bar_currency.set_value(MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(currency_card.PlayerResourceType));
		}
	}

	public void show_card_upgrade_available(bool available)
	{
		if (available)
		{
			// The available state plays the tweens and switches the icon and bar fill to their
			// upgrade sprites. The other state resets the tweens and restores the normal sprites.
			UIHelper.play_tweens(m_tweens_card_upgrade_available, true, true);
			m_sprite_card_icon.spriteName = m_sprite_name_card_icon_upgrade_available;
			m_progress_bar_cards.set_sprite_fill(m_sprite_name_progress_bar_fill_upgrade_available);
		}
		else
		{
			UIHelper.reset_tweens(m_tweens_card_upgrade_available);
			m_sprite_card_icon.spriteName = m_sprite_name_card_icon;
			m_progress_bar_cards.set_sprite_fill(m_sprite_name_progress_bar_fill);
		}
		NGUITools.SetActive(m_object_card_upgrade_available, available);
	}

	protected override void on_show_start()
	{
		// Rewards must be populated before the chest is created. Both read the static data stored
		// by show.
		NGUITools.SetActive(m_recap_label, false);

		populate_rewards(s_chest_reward_data);
		populate_chest(s_chest_reward_data);

		m_animator.gameObject.SetActive(true);
		m_label_upgrade_available.text = string.Empty;
		m_label_unlocked.text = string.Empty;
		m_sprite_unlocked.gameObject.SetActive(false);
		m_sprite_upgrade_available.gameObject.SetActive(false);
		m_tap_here_parent.SetActive(false);
		// Starts the timer that shows the hint and then opens the chest by itself if nobody taps.
		m_coroutine_tap_here = StartCoroutine(tap_here_coroutine());
		m_last_trigger = null;
		base.on_show_start();
	}

	protected override void on_dismiss_start()
	{
		// Every reward whose card was spawned hands its widget back to the pool, including those
		// parked in the recap grid.
		for (int i = 0; i < m_reward_widgets.Count; ++i)
		{
			if (m_reward_widgets[i].WidgetCard != null)
			{
				m_reward_widgets[i].WidgetCard.return_to_pool();
			}
		}

		// The chest widget is pooled and cleared, and populate_chest creates a new one on the next
		// show.
		m_widget_chest.return_to_pool();
		m_widget_chest = null;

		m_animator.gameObject.SetActive(false);

		if (m_recap_coroutine != null)
		{
			StopCoroutine(m_recap_coroutine);
			m_recap_coroutine = null;
		}

		base.on_dismiss_start();
	}

	protected override void Awake()
	{
		// The animator object stays inactive until on_show_start, so no clip runs before there is
		// data.
		m_animator = GetComponentInChildren<Animator>(true);
		m_animator.gameObject.SetActive(false);

		m_wait_for_seconds_tap_here_delay = new WaitForSeconds(m_tap_here_delay);
		// With the defaults, the hint appears at 5 s and the auto-open follows 5 s later, at the
		// 10 s total of m_auto_open_delay.
		m_wait_for_seconds_auto_open_delay = new WaitForSeconds(m_auto_open_delay - m_tap_here_delay);

		base.Awake();
	}

	WidgetChestReward get_next_reward()
	{
		// Returns null once the index passes the end of the list, which is how the last card ends
		// up with no next reward.
		return m_reward_widgets.is_index_valid(m_current_reward_index) ? m_reward_widgets[m_current_reward_index] : null;
	}

	void set_next_card()
	{
		m_current_reward_widget = get_next_reward();

		// The card that was on show moves to the outro anchor, so the intro anchor is free for the
		// next spawn.
		if (m_widget_card_intro != null)
		{
			UIHelper.reparent(m_widget_card_intro, m_anchor_card_outro, false);
			m_widget_card_intro.LocalPosition = MathHelper.VECTOR3_ZERO;
			m_widget_card_intro.LocalScale = m_card_scale;
			m_widget_card_outro = m_widget_card_intro;
			m_widget_card_intro = null;
		}

		// The index is advanced after the current reward is taken, so it always stays one ahead of
		// the current reward.
		++m_current_reward_index;

		// Effects from the previous card are cleared, and on_card_flip_receiver turns on the new
		// one.
		stop_card_effects();
	}

	void chest_recap_sequence()
	{
		m_recap_coroutine = StartCoroutine(chest_recap_sequence_coroutine());
	}

	IEnumerator chest_recap_sequence_coroutine()
	{
		yield return new WaitForSeconds(m_recap_delay);

		NGUITools.SetActive(m_recap_label, true);

		for (int i = 0; i < m_reward_widgets.Count; ++i)
		{
			recap_card(i, false);
			yield return new WaitForSeconds(m_recap_card_reveal_delay);
		}

		// Clearing the reference tells handle_input that the recap is done, so the next tap in
		// Empty Idle dismisses the screen.
		m_recap_coroutine = null;
	}

	void skip_chest_recap_sequence()
	{
		NGUITools.SetActive(m_recap_label, true);

		for (int i = 0; i < m_reward_widgets.Count; ++i)
		{
			recap_card(i, true);
		}
	}

	/// <summary>
	/// Moves reward index into its recap slot and plays that slot's animation. The grid needs at
	/// least as many children as rewards, each with an anchor at child 0 and a UILabel at child 1.
	/// </summary>
	void recap_card(int index, bool skip)
	{
		if (!m_reward_widgets.is_index_valid(index))
		{
			return;
		}

		Transform recap_transform = m_recap_grid.GetChild(index);
		Transform recap_anchor = recap_transform.GetChild(0);
		UILabel label = recap_transform.GetChild(1).GetComponent<UILabel>();

		WidgetCardBase widget_card = m_reward_widgets[index].WidgetCard;
		// Rotation, position and scale are reset because the widget arrives from the outro anchor
		// with whatever transform its animation left.
		UIHelper.reparent(widget_card, recap_anchor, false);
		widget_card.LocalRotation = MathHelper.QUATERNION_IDENTITY;
		widget_card.LocalPosition = MathHelper.VECTOR3_ZERO;
		widget_card.LocalScale = m_card_scale;
		NGUITools.SetActive(widget_card, true);

		Animation animation = recap_transform.GetComponent<Animation>();
		AnimationState animation_state = animation[animation.clip.name];
		animation.Play();

		// Card rewards (those with a CardInventory) show "x" and the amount; currency rewards show
		// "+".
		string label_text = (m_reward_widgets[index].CardInventory != null ? "x" : "+") + m_reward_widgets[index].AmountGained;
		// Skipping jumps the slot animation to its end and shows the label at once. Otherwise the
		// label stays empty until the animation's length has passed.
		if (skip)
		{
			animation_state.time = animation_state.length;
			label.text = label_text;
		}
		else
		{
			label.text = string.Empty;
			GameHelper.wait_to_call(this, () => label.text = label_text, animation_state.length);
		}
	}

	IEnumerator tap_here_coroutine()
	{
		yield return m_wait_for_seconds_tap_here_delay;

		m_tap_here_parent.SetActive(true);

		// This waits the remainder of the auto-open delay after the hint appears.
		yield return m_wait_for_seconds_auto_open_delay;

		// Acts as a tap. In Closed Idle this opens the chest, and handle_input stops this timer.
		handle_input();
		m_recap_coroutine = null;
	}

	CardEffectType get_card_effect_type(CardDefinitionBase definition)
	{
		CardEffectType effect_type = CardEffectType.Default;

		// Only external card definitions carry a rarity. Currency and other definitions fall back
		// to Default.
		CardDefinitionExteneralBase def_external = definition as CardDefinitionExteneralBase;
		if (def_external != null)
		{
			switch (def_external.Rarity)
			{
			case CardRarity.Common:
				effect_type = CardEffectType.Common;
				break;
			case CardRarity.Rare:
				effect_type = CardEffectType.Rare;
				break;
			case CardRarity.Epic:
				effect_type = CardEffectType.Epic;
				break;
			case CardRarity.Legendary:
				effect_type = CardEffectType.Legendary;
				break;
			default:
				effect_type = CardEffectType.Default;
				break;
			}
		}

		return effect_type;
	}

	/// <summary>
	/// Example: 3 Rare cards weigh 30 and 40 Common cards weigh 40, so the rares come first. A
	/// single Legendary weighs 1,000,000 and goes last. Unknown rarities weigh 0.
	/// </summary>
	int get_sort_weight(CardRarity rarity, int quantity)
	{
		switch (rarity)
		{
		case CardRarity.Common:
			return quantity * SORT_WEIGHT_MULTIPLIER_COMMON;
		case CardRarity.Rare:
			return quantity * SORT_WEIGHT_MULTIPLIER_RARE;
		case CardRarity.Epic:
			return quantity * SORT_WEIGHT_MULTIPLIER_EPIC;
		case CardRarity.Legendary:
			return quantity * SORT_WEIGHT_MULTIPLIER_LEGENDARY;
		default:
			return 0;
		}
	}

	void play_card_effect(CardDefinitionBase definition)
	{
		CardEffectType effect_type = get_card_effect_type(definition);

		for (int effect_index = 0; effect_index < m_card_effects.Length; ++effect_index)
		{
			CardEffect card_effect = m_card_effects[effect_index];
			// Only the first effect configured for the type is activated.
			if (card_effect.m_type == effect_type)
			{
				card_effect.m_effect.gameObject.SetActive(true);
				break;
			}
		}
	}

	void stop_card_effects()
	{
		for (int effect_index = 0; effect_index < m_card_effects.Length; ++effect_index)
		{
			// Every configured effect is stopped, children included, and deactivated, whatever its
			// type.
			m_card_effects[effect_index].m_effect.Stop(true);
			m_card_effects[effect_index].m_effect.gameObject.SetActive(false);
		}
	}

	void populate_chest(ChestRewardData data)
	{
		m_widget_chest = WidgetChest.create(data.ChestType, m_anchor_chest);
	}

	/// <summary>
	/// Rebuilds m_reward_widgets from scratch and resets the reveal position. Null data leaves the
	/// list empty, and the recap grid is then not prepared.
	/// </summary>
	void populate_rewards(ChestRewardData data)
	{
		m_current_reward_widget = null;
		m_current_reward_index = 0;
		m_reward_widgets.Clear();

		if (data == null) { return; }

		// Currency entries are added only for positive amounts, so a chest without currency shows
		// only cards.
		if (data.CurrencySoft > 0)
		{
			WidgetChestReward reward = new WidgetChestReward();
			reward.Definition = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.CurrencySoft;
			reward.AmountGained = data.CurrencySoft;
			reward.SortWeight = SORT_WEIGHT_CURRENCY_SOFT;

			m_reward_widgets.Add(reward);
		}

		if (data.CurrencyPremium > 0)
		{
			WidgetChestReward reward = new WidgetChestReward();
			reward.Definition = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.CurrencyPremium;
			reward.AmountGained = data.CurrencyPremium;
			reward.SortWeight = SORT_WEIGHT_CURRENCY_PREMIUM;

			m_reward_widgets.Add(reward);
		}

		// Sort by ascending importance. Details sorted manually in get_sort_weight
		for (int reward_index = 0; reward_index < data.CardRewards.Count; ++reward_index)
		{
			WidgetChestReward reward = new WidgetChestReward();
			// The definition and rarity come from the inventory's card, so every card reward needs
			// an Inventory with a Card.
			reward.CardInventory = data.CardRewards[reward_index].Inventory;
			reward.Definition = reward.CardInventory.Card.CardDefinition;
			reward.AmountGained = data.CardRewards[reward_index].Amount;
			reward.SortWeight = get_sort_weight(reward.CardInventory.Card.Rarity, reward.AmountGained);

			m_reward_widgets.Add(reward);
		}

		// Ascending order makes currency appear first and the heaviest card last, which is also
		// the order of the recap grid.
		m_reward_widgets.Sort((x, y) => x.SortWeight.CompareTo(y.SortWeight));

		// Handle label grid initialization
		for (int i = 0; i < m_recap_grid.childCount; ++i)
		{
			Transform t = m_recap_grid.GetChild(i);
			NGUITools.SetActive(t, i < m_reward_widgets.Count);
			UILabel ui_label = t.GetChild(1).GetComponent<UILabel>();
			if (ui_label != null)
			{
				ui_label.text = string.Empty;
			}
		}
		UIGrid recap_ui_grid = m_recap_grid.GetComponent<UIGrid>();
		if (recap_ui_grid != null)
		{
			// Asks the grid to lay out again, now that the set of active slots has changed.
			recap_ui_grid.repositionNow = true;
		}
	}

	/// <summary>
	/// Inspector entry pairing a card effect type with the particle system that play_card_effect
	/// enables.
	/// </summary>
	[Serializable]
	class CardEffect
	{
		public CardEffectType m_type;
		public ParticleSystem m_effect;
	}

	/// <summary>
	/// Sound entries per card effect type, looked up by on_play_sound_card_reveal_receiver with the
	/// first match winning.
	/// </summary>
	[Serializable]
	class CardPlaySound
	{
		public CardEffectType m_type;
		public PlaySoundData[] m_play_sound_data;
	}

	/// <summary>
	/// Sound entries per chest type. Separate arrays hold the open and reveal sounds.
	/// </summary>
	[Serializable]
	class ChestPlaySound
	{
		public ChestType m_type = ChestType.Invalid;
		public PlaySoundData[] m_play_sound_data;
	}

	/// <summary>
	/// A camera shake definition tagged with the chest type it applies to, passed as-is to the
	/// camera shaker.
	/// </summary>
	[Serializable]
	public class ChestCameraShakeDefinition : CameraShakeDefinition
	{
		public ChestType m_type = ChestType.Invalid;
	}

	/// <summary>
	/// One reward on the screen: what it is, how much was gained, its sort weight and the card
	/// widget spawned for it.
	/// </summary>
	class WidgetChestReward
	{
		public CardDefinitionBase Definition;
		/// <summary>
		/// Null for currency rewards. The code relies on this to tell card rewards from currency
		/// ones.
		/// </summary>
		public CardInventory CardInventory;
		public WidgetCardBase WidgetCard;
		public int AmountGained;
		public int SortWeight;
	}
}
