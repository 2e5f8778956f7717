/*
 * Runs the mulligan screen of a battle. show() builds one card widget per slot from the local
 * player's hand, adds a mana coin widget when the player has one, resets tweens and labels, and
 * plays the intro tween. While the component is enabled, card taps arrive through static
 * WidgetCardBase events. After on_show_complete_receiver they toggle slot selection, capped by the
 * battle's NumMulliganCards and by any forced move. on_confirm_clicked sends the selection to
 * Battle.mulligan, and a real-time countdown drives the timer label. mulligan_to_hand runs once
 * per show: it swaps replaced cards, waits until IsWaitingForOpponent is cleared, tweens the cards
 * to hand targets and hands them off through on_mulligan_dismiss_event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WidgetMulligan : MonoBehaviour
{
	/// <summary>
	/// The countdown label appears only once remaining seconds fall below this, e.g. hidden at 20s
	/// left, shown at 14.9s.
	/// </summary>
	private const float SHOW_TIMER_AT = 15f;
	/// <summary>
	/// One cached yield instruction is reused on every frame of the hand transition, so no new one
	/// is allocated per frame.
	/// </summary>
	private static readonly WaitForEndOfFrame WAIT_FOR_END_OF_FRAME = new WaitForEndOfFrame();
	/// <summary>
	/// Passes true when a card becomes selected and false when it is deselected.
	/// </summary>
	public static event Action<WidgetCardExternalBase, bool> on_mulligan_card_select_event = null;
	/// <summary>
	/// Carries the card widgets in slot order and the mana coin widget, which is null when the
	/// player has no coin; the slots drop their references just before this fires.
	/// </summary>
	public static event Action<List<WidgetCardExternalBase>, WidgetCardBase> on_mulligan_dismiss_event = null;
	public static event Action on_mulligan_show_event = null;
	/// <summary>
	/// Fires at most once per countdown, when remaining time first reaches
	/// m_time_out_critical_threshold.
	/// </summary>
	public static event Action on_mulligan_timer_critical_event = null;

	[SerializeField]
	private Transform m_anchor_expanded_card;
	[SerializeField]
	private Vector3 m_card_size = new Vector3(0.55f, 0.55f, 0.55f);
	[SerializeField]
	private Vector3 m_card_size_expanded = new Vector3(1f, 1f, 1f);
	[SerializeField]
	private Color m_color_time_out_critical;
	[SerializeField]
	private Color m_color_time_out_default;
	[SerializeField]
	private GameObject m_button_confirm;
	[SerializeField]
	private MulliganCardSlot[] m_card_slots;
	[SerializeField]
	private float m_ellipse_interval = 0.3f;
	[SerializeField]
	private string[] m_ellipses;
	[SerializeField]
	private UILabel m_label_mulligan;
	[SerializeField]
	private UILabel m_label_time_out;
	[SerializeField]
	private UILabel m_label_waiting;
	[SerializeField]
	private GameObject m_mana_coin;
	[SerializeField]
	private Transform m_mana_coin_anchor;
	[SerializeField]
	private PlaySoundData[] m_play_sound_data;
	[SerializeField]
	private PlaySoundData m_play_sound_timer_heartbeat;
	/// <summary>
	/// At or below this many seconds, the label switches to the critical color and its tweens play.
	/// </summary>
	[SerializeField]
	private float m_time_out_critical_threshold = 10f;
	/// <summary>
	/// At or below this many seconds, a heartbeat sound plays each time the displayed timer text
	/// changes.
	/// </summary>
	[SerializeField]
	private float m_time_out_heartbeat_threshold = 6f;
	[SerializeField]
	private Transform m_transition_to_hand_mana_coin_targets;
	[SerializeField]
	private TweenController m_transition_to_hand_first_turn_tween_controller;
	[SerializeField]
	private TweenController m_transition_to_hand_second_turn_tween_controller;
	[SerializeField]
	private Vector3 m_transition_to_hand_card_size = new Vector3(0.37f, 0.37f, 0.37f);
	[SerializeField]
	private float m_transition_to_hand_delay = 1f;
	[SerializeField]
	private float m_transition_to_hand_duration = 1f;
	[SerializeField]
	private float m_transition_to_hand_replace_fx_delay = 1.5f;
	[SerializeField]
	private AnimationCurve m_transition_to_hand_tween_position_curve;
	[SerializeField]
	private AnimationCurve m_transition_to_hand_tween_scale_curve;
	[SerializeField]
	private Transform[] m_transition_to_hand_tween_targets;
	[SerializeField]
	private TweenController m_tween_controller_on_show;
	[SerializeField]
	private UITweener[] m_tweens_on_too_many_mulligans;
	/// <summary>
	/// Filled in Awake from the UITweener components on the time-out label.
	/// </summary>
	private UITweener[] m_time_out_tweens;
	
	[SerializeField]
	private GameObject m_background_time_out;	
	private UITweener[] m_background_time_out_tweens;
	
	private Battle m_battle;
	private WidgetCardBase m_card_mana_coin;
	private BattlePlayer m_local_player;
	/// <summary>
	/// Guards mulligan_to_hand so the transition runs only once per show; show resets it.
	/// </summary>
	private bool m_transition_to_hand_started;
	private Coroutine m_timer_coroutine;
	/// <summary>
	/// Card presses are ignored until on_show_complete_receiver sets this.
	/// </summary>
	private bool m_show_complete;

	/// <summary>
	/// These waits are built once in Awake from the serialized values, so later changes to those
	/// fields do not affect them.
	/// </summary>
	private WaitForSeconds m_wait_time_out;
	private WaitForSeconds m_wait_ellipse_interval;
	private WaitForSeconds m_wait_transition_to_hand;
	private WaitForSeconds m_wait_transition_to_hand_replace_fx;

	public int NumCardsSelected { get; private set; }
	/// <summary>
	/// Setting false hides the time-out and waiting labels and lets mulligan_to_hand_coroutine,
	/// which polls this every frame, move past its waiting step.
	/// </summary>
	public bool IsWaitingForOpponent
	{
		get
		{
			return m_is_waiting_for_opponent;
		}
		set
		{
			if (!value)
			{
				NGUITools.SetActive(m_label_time_out, false);
				NGUITools.SetActive(m_label_waiting, false);
			}
			m_is_waiting_for_opponent = value;
		}
	}
	private bool m_is_waiting_for_opponent = true;

	public Transform TransformButtonConfirm
	{
		get
		{
			return m_button_confirm.transform;
		}
	}

	/// <summary>
	/// A null battle is ignored. Otherwise the method resets all per-show state so the same widget
	/// can be shown again for a new battle.
	/// </summary>
	public void show(Battle battle)
	{
		if (battle == null)
		{
			return;
		}
		m_battle = battle;
		// This must be assigned before populate, which reads HasManaCoin from this field.
		m_local_player = battle.get_player(BattlePlayerType.Local);
		m_transition_to_hand_started = false;

		// populate the cards
		populate(m_local_player);

		// display the appropriate description
		bool has_mulligan_cards = m_battle.NumMulliganCards > 0;

		// reset tweens
		m_tween_controller_on_show.reset();
		// Rewinds the hand-transition controllers left in their end state by a previous show.
		m_transition_to_hand_first_turn_tween_controller.reset();
		m_transition_to_hand_second_turn_tween_controller.reset();

		// reset logic
		IsWaitingForOpponent = true;
		// Keeps taps inert until on_show_complete_receiver runs.
		m_show_complete = false;

		if (has_mulligan_cards)
		{
			// With 1 mulligan card the singular phrase is used; with 3, the plural phrase is
			// formatted with 3. With 0, the text is left as is and the label is hidden.
			if (m_battle.NumMulliganCards == 1)
			{
				m_label_mulligan.text = Localization.Get("PHRASE_MULLIGAN_DESCRIPTION_SINGULAR");
			}
			else
			{
				m_label_mulligan.text = Localization.Format("PHRASE_MULLIGAN_DESCRIPTION_PLURAL", m_battle.NumMulliganCards);
			}
		}

		// Primes the waiting label with no ellipsis and hides it; waiting_coroutine reveals it
		// later.
		m_label_waiting.text = Localization.Format("PHRASE_WAITING_FOR_OPPONENT", string.Empty);
		NGUITools.SetActive(m_label_waiting, false);
		NGUITools.SetActive(m_label_mulligan, has_mulligan_cards);
		
		NGUITools.SetActive(gameObject, true);
		// Only one hand-transition controller is active, chosen by whether the player has a mana
		// coin; mulligan_to_hand_coroutine plays the matching one.
		NGUITools.SetActive(m_transition_to_hand_first_turn_tween_controller, !m_local_player.HasManaCoin);
		NGUITools.SetActive(m_transition_to_hand_second_turn_tween_controller, m_local_player.HasManaCoin);
		NGUITools.SetActive(m_mana_coin, m_local_player.HasManaCoin);
		NGUITools.SetActive(m_background_time_out, false);
		UIHelper.reset_tweens(m_background_time_out_tweens);

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data);


		// confirm button
		show_confirm_button(!(m_battle is BattleTutorial));

		m_tween_controller_on_show.play();
	}

	/// <summary>
	/// Returns card and coin widgets to the pool and stops the countdown.
	/// </summary>
	public void dismiss()
	{
		// do not dismiss redundantly
		if (!gameObject.activeSelf)
		{
			return;
		}

		if (m_card_mana_coin != null)
		{
			m_card_mana_coin.return_to_pool();
		}

		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			m_card_slots[i].WidgetCard.return_to_pool();
			m_card_slots[i].WidgetCard = null;
		}

		if (m_timer_coroutine != null)
		{
			StopCoroutine(m_timer_coroutine);
		}
		NGUITools.SetActive(m_label_time_out, false);

		NGUITools.SetActive(gameObject, false);
	}

	public void show_confirm_button(bool show)
	{
		NGUITools.SetActive(m_button_confirm, show);
	}

	/// <summary>
	/// Linear search by CardReference; returns null when no slot holds that card, e.g. after the
	/// cards have been handed off.
	/// </summary>
	public Transform get_card_anchor(CardReferenceBase card)
	{
		MulliganCardSlot slot = Array.Find<MulliganCardSlot>(m_card_slots, x => x.WidgetCard != null && x.WidgetCard.CardReference == card);
		return slot != null ? slot.Anchor : null;
	}

	/// <summary>
	/// Restarts the countdown instead of running two at once; time_out is seconds of real time.
	/// </summary>
	public void set_timeout(double time_out)
	{
		if (m_timer_coroutine != null)
		{
			StopCoroutine(m_timer_coroutine);
		}
		m_timer_coroutine = StartCoroutine(time_out_coroutine(time_out));
	}

	/// <summary>
	/// StartCoroutine runs mulligan_to_hand_coroutine up to its first yield right away, so the
	/// started flag is already set when this returns and a second call exits at the guard.
	/// </summary>
	public void mulligan_to_hand(bool timed_out)
	{
		if (m_transition_to_hand_started)
		{
			return;
		}
		if (timed_out)
		{
			if (m_timer_coroutine != null)
			{
				StopCoroutine(m_timer_coroutine);
			}
			NGUITools.SetActive(m_label_time_out, false);
			NGUITools.SetActive(m_button_confirm, false);
		}
		StartCoroutine(mulligan_to_hand_coroutine());
	}

	#region events

	#region UI events

	/// <summary>
	/// Disables colliders so the selection is frozen, then sends the selected slots' card
	/// references in slot order; the list is empty if nothing is selected.
	/// </summary>
	public void on_confirm_clicked()
	{
		NGUITools.SetActive(m_button_confirm, false);
		NGUITools.SetActive(m_label_time_out, false);

		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			m_card_slots[i].WidgetCard.ColliderEnabled = false;
		}

		List<CardReferenceBase> selected_cards = m_card_slots.Where(x => x.IsSelected).Select(x => x.WidgetCard.CardReference).ToList();
		m_battle.mulligan(selected_cards);
	}

	#endregion
	#region Battle events

	/// <summary>
	/// Cards become pressable only from here, through both colliders and m_show_complete.
	/// </summary>
	public void on_show_complete_receiver()
	{
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			m_card_slots[i].WidgetCard.ColliderEnabled = true;
		}
		m_show_complete = true;

		if (on_mulligan_show_event != null)
		{
			on_mulligan_show_event();
		}
	}

	/// <summary>
	/// Tutorial battles skip this. Otherwise it shows the time-up flyoff and background and yields
	/// for the flyoff duration cached in Awake.
	/// </summary>
	public IEnumerator on_time_out_begin()
	{
		if (m_battle is BattleTutorial)
		{
			yield break;
		}
		Choreography.Options options = new Choreography.Options();
		options.Text = Localization.Get("PHRASE_MULLIGAN_TIME_UP");
		MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenTextMulliganTimer>(options);
		NGUITools.SetActive(m_background_time_out, true);
		UIHelper.play_tweens(m_background_time_out_tweens, true, false);
		yield return m_wait_time_out;
	}

	/// <summary>
	/// Clearing the waiting flag first lets a transition already parked in its waiting loop
	/// continue, and mulligan_to_hand(true) starts one if none has run yet.
	/// </summary>
	public void on_time_out_end()
	{
		IsWaitingForOpponent = false;
		if (!(m_battle is BattleTutorial))
		{
			UIHelper.play_tweens(m_background_time_out_tweens, false, false);
		}
		mulligan_to_hand(true);
	}

	#endregion
	#region Private events

	/// <summary>
	/// Remaining time is measured against realtimeSinceStartup, so the time scale does not affect
	/// it. With 30s the label stays hidden until under 15s (real mulligan only), turns critical
	/// once at 10s and beats from 6s, given the default thresholds. The loop ends when remaining
	/// time reaches 0 and does nothing further.
	/// </summary>
	private IEnumerator time_out_coroutine(double time_out)
	{
		bool is_real_mulligan = (m_battle.NumMulliganCards > 0) && !(m_battle is BattleTutorial);
		bool is_critical = false;
		UIHelper.reset_tweens(m_time_out_tweens, false);
		m_label_time_out.color = m_color_time_out_default;
		// The end time is fixed once, and each pass recomputes remaining time from it rather than
		// subtracting frame times.
		double mulligan_end_time = Time.realtimeSinceStartup + time_out;
		while (time_out > 0)
		{
			time_out = mulligan_end_time - Time.realtimeSinceStartup;
			NGUITools.SetActive(m_label_time_out, is_real_mulligan && (time_out < SHOW_TIMER_AT));

			if (is_real_mulligan)
			{
				string previous_time = m_label_time_out.text;
				m_label_time_out.text = StringDefinitions.build_timer(time_out, 2);
				// The heartbeat plays only on passes where the formatted text changed, not on
				// every pass of the loop.
				bool new_count = (previous_time != m_label_time_out.text);

				if (!is_critical && (time_out <= m_time_out_critical_threshold))
				{
					is_critical = true;
					m_label_time_out.color = m_color_time_out_critical;
					UIHelper.play_tweens(m_time_out_tweens, true, true);

					if (on_mulligan_timer_critical_event != null)
					{
						on_mulligan_timer_critical_event();
					}
				}

				if (new_count && (time_out <= m_time_out_heartbeat_threshold))
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timer_heartbeat);
				}
			}

			yield return UIManager.WAIT_FOR_TIMER;
		}
	}

	/// <summary>
	/// Exits at once if not waiting. Otherwise it loops without end, cycling the ellipsis until the
	/// GameObject is deactivated, which stops its coroutines.
	/// </summary>
	private IEnumerator waiting_coroutine()
	{
		if (!IsWaitingForOpponent)
		{
			yield break;
		}
		NGUITools.SetActive(m_label_waiting, true);
		int i = 0;
		while (true)
		{
			// With three entries, the index runs 0, 1, 2, 0, 1 and so on.
			m_label_waiting.text = Localization.Format("PHRASE_WAITING_FOR_OPPONENT", m_ellipses[i++ % m_ellipses.Length]);
			yield return m_wait_ellipse_interval;
		}
	}

	private IEnumerator mulligan_to_hand_coroutine()
	{
		m_transition_to_hand_started = true;

		/* 
		 * 1. Turn off all UI except for cards
		 */
		NGUITools.SetActive(m_button_confirm, false);
		NGUITools.SetActive(m_label_mulligan, false);

		/* 
		 * 2. Find new and old cards
		 */
		List<MulliganCardSlot> old_cards = new List<MulliganCardSlot>(m_card_slots);
		List<CardReferenceBase> new_cards = new List<CardReferenceBase>();
		for (int i = 0; i < m_local_player.Hand.Count; ++i)
		{
			MulliganCardSlot card = m_card_slots.FirstOrDefault(x => x.WidgetCard.CardReference == m_local_player.Hand[i]);
			if (card != null)
			{
				old_cards.Remove(card);
			}
			else
			{
				new_cards.Add(m_local_player.Hand[i]);
			}
		}

		/* 
		 * 3. Store positions and toggle off selection objects
		 */
		Vector3[] original_positions = new Vector3[m_card_slots.Length];
		Vector3[] original_scales = new Vector3[m_card_slots.Length];
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			original_positions[i] = m_card_slots[i].WidgetCard.Position;
			original_scales[i] = m_card_slots[i].WidgetCard.LocalScale;
			m_card_slots[i].set_selection(false);
			// set_selection(false) turns glow on, so it must come before this call, which switches
			// it off.
			m_card_slots[i].WidgetCard.set_glow(false);
		}

		/* 
		 * 4. Sort and set up the new cards
		 */
		NumCardsSelected = 0;

		for (int i = 0; i < old_cards.Count; ++i)
		{
			MulliganCardSlot slot = old_cards[i];
			slot.WidgetCard.return_to_pool();
			slot.FxReplace.SetActive(true);
		}

		// Each expanded card is shrunk in turn, and the coroutine waits for each shrink.
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			if (m_card_slots[i].WidgetCard.IsExpanded)
			{
				yield return m_card_slots[i].WidgetCard.shrink(m_card_size);
			}
		}

		/* 
		 * 5. Pullaway card
		 */
		if (old_cards.Count > 0)
		{
			// The replace effect delay is paid only when something was replaced; the same holds
			// for the pause in step 7.
			yield return m_wait_transition_to_hand_replace_fx;
		}

		/* 
		 * 6. Swap card
		 */
		for (int i = 0; i < old_cards.Count; ++i)
		{
			MulliganCardSlot slot = old_cards[i];
			slot.WidgetCard = WidgetCardExternalBase.create(new_cards[i], old_cards[i].Anchor);
			slot.WidgetCard.IsBattleCard = true;
			slot.WidgetCard.ColliderEnabled = false;
			slot.WidgetCard.LocalScale = m_card_size;
			slot.Anchor.localRotation = Quaternion.Euler(m_card_slots[i].Anchor.GetComponent<TweenRotation>().from);
			slot.TweenReplace.enabled = true;
		}

		/* 
		 * 7. Card sits there for a bit
		 */
		if (old_cards.Count > 0)
		{
			yield return m_wait_transition_to_hand;
		}

		/* 
		 * 8. Tween to the player and mana coin
		 */
		StartCoroutine(waiting_coroutine());
		while (IsWaitingForOpponent)
		{
			yield return null;
		}

		// Completion fires after the longer of the controller's duration and the card lerp, e.g.
		// 1.4s against 1s gives 1.4s.
		float player_turn_tween_duration = 0f;
		if (m_local_player.HasManaCoin)
		{
			player_turn_tween_duration = m_transition_to_hand_second_turn_tween_controller.play();
		}
		else
		{
			player_turn_tween_duration = m_transition_to_hand_first_turn_tween_controller.play();
		}
		float complete_duration = (player_turn_tween_duration > m_transition_to_hand_duration) ? player_turn_tween_duration : m_transition_to_hand_duration;
		GameHelper.wait_to_call(this, on_mulligan_to_hand_complete, complete_duration);

		// Driven by scaled deltaTime, unlike the real-time countdown. t is clamped to 1, so the
		// last frame lands exactly on the targets, and the curves shape the progress.
		float transition_time = 0f;
		while (transition_time < m_transition_to_hand_duration)
		{
			transition_time += Time.deltaTime;
			float t = Mathf.Min((transition_time / m_transition_to_hand_duration), 1f);
			for (int i = 0; i < m_card_slots.Length; ++i)
			{
				m_card_slots[i].WidgetCard.Position = Vector3.Lerp(original_positions[i], m_transition_to_hand_tween_targets[i].position, m_transition_to_hand_tween_position_curve.Evaluate(t));
				m_card_slots[i].WidgetCard.LocalScale = Vector3.Lerp(original_scales[i], m_transition_to_hand_card_size, m_transition_to_hand_tween_scale_curve.Evaluate(t));
			}

			yield return WAIT_FOR_END_OF_FRAME;
		} 
	}

	/// <summary>
	/// Reparents each widget to its hand target at hand size and clears the slot references,
	/// handing the widgets to event listeners. It then deactivates the object, which unsubscribes
	/// the listeners in OnDisable and stops waiting_coroutine.
	/// </summary>
	private void on_mulligan_to_hand_complete()
	{
		// the player manacoin
		if (m_card_mana_coin != null)
		{
			UIHelper.reparent(m_card_mana_coin, m_transition_to_hand_mana_coin_targets);
		}

		List<WidgetCardExternalBase> card_externals = new List<WidgetCardExternalBase>(m_card_slots.Length);
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			MulliganCardSlot slot = m_card_slots[i];
			card_externals.Add(slot.WidgetCard);

			UIHelper.reparent(slot.WidgetCard, m_transition_to_hand_tween_targets[i]);
			slot.WidgetCard.LocalScale = m_transition_to_hand_card_size;
			slot.WidgetCard.IsDetailed = false;
			slot.WidgetCard = null;
			slot.TweenReplace.enabled = false;
		}

		// invoke event
		if (on_mulligan_dismiss_event != null)
		{
			on_mulligan_dismiss_event(card_externals, m_card_mana_coin);
		}

		NGUITools.SetActive(gameObject, false);
	}

	#endregion

	/// <summary>
	/// The mana coin is created whatever the hand size, but slot cards only when the hand count
	/// equals the slot count. Each anchor must carry a TweenRotation, whose from angle sets the
	/// starting rotation.
	/// </summary>
	private void populate(BattlePlayer player)
	{
		if (player == null)
		{
			return;
		}

		// create a manacoin
		m_card_mana_coin = null;
		if (m_local_player.HasManaCoin)
		{
			m_card_mana_coin = WidgetCardManaCoin.create(Main.PlayerProfileManager.LocalProfile.CoinHP, m_mana_coin_anchor);
			m_card_mana_coin.IsBattleCard = true;
			m_card_mana_coin.ColliderEnabled = false;
		}

		if (player.Hand.Count != m_card_slots.Length)
		{
			return;
		}

		NumCardsSelected = 0;
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			MulliganCardSlot slot = m_card_slots[i];
			slot.WidgetCard = WidgetCardExternalBase.create(player.Hand[i], m_card_slots[i].Anchor);
			slot.WidgetCard.IsBattleCard = true;
			slot.WidgetCard.ColliderEnabled = false;
			slot.WidgetCard.LocalScale = m_card_size;
			slot.Anchor.localRotation = Quaternion.Euler(m_card_slots[i].Anchor.GetComponent<TweenRotation>().from);

			// Leaves the card glowing, because set_selection passes the inverse of its flag to
			// set_glow.
			slot.set_selection(false);
			slot.TweenReplace.enabled = false;
			slot.FxReplace.SetActive(false);
		}
	}

	/// <summary>
	/// Shrinks any expanded slot card. If the pressed card is not expanded, it hides that card's
	/// slot and expands the card at m_anchor_expanded_card.
	/// </summary>
	private void on_card_press_long_listener(WidgetCardBase card)
	{
		// shrink the other card
		MulliganCardSlot slot_target = null;
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			MulliganCardSlot slot = m_card_slots[i];
			if (slot.WidgetCard.IsExpanded)
			{
				slot.WidgetCard.shrink(m_card_size);	
			}
			if (slot.WidgetCard == card)
			{
				slot_target = slot;
			}
		}

		// expand the card
		if (!card.IsExpanded)
		{
			slot_target.hide();
			card.expand(m_card_size_expanded, m_anchor_expanded_card);
		}
	}

	/// <summary>
	/// Acts only on release, after the show completes and before the transition starts. Tapping an
	/// expanded card shrinks it and unhides its slot; tapping any other card goes through the
	/// selection rules below.
	/// </summary>
	private void on_card_press_listener(WidgetCardBase card, bool is_pressed)
	{
		if (!m_show_complete)
		{
			return;
		}

		if (is_pressed)
		{
			return;
		}

		if (m_transition_to_hand_started)
		{
			return;
		}

		MulliganCardSlot widget_slot = m_card_slots.FirstOrDefault(x => x.WidgetCard == card);
		if (card.IsExpanded)
		{
			widget_slot.unhide();
			card.shrink(m_card_size);
		}
		else
		{
			WidgetCardExternalBase card_external = card as WidgetCardExternalBase;
			if (card_external == null)
			{
				return;
			}

			// In a tutorial with no mulligan cards and no forced move, taps do nothing.
			bool mulligan = m_battle.NumMulliganCards > 0;
			if (!mulligan &&
				(m_battle.ForcedMove == null) &&
				(m_battle is BattleTutorial))
			{
				return;
			}
			// A forced move allows only its own card to be selected, only as the first selection,
			// and never deselected. For a forced card X with nothing selected, tapping X selects
			// it, and tapping again returns at the IsSelected check.
			if (m_battle.ForcedMove != null)
			{
				if (m_battle.ForcedMove.MoveType != ForcedMoveType.Mulligan)
				{
					return;
				}
				if (widget_slot.IsSelected)
				{
					return;
				}
				if (NumCardsSelected >= 1)
				{
					return;
				}
				if (m_battle.ForcedMove.Card != card_external.CardReference)
				{
					return;
				}
			}

			if (widget_slot.IsSelected)
			{
				widget_slot.set_selection(false);
				--NumCardsSelected;

				if (on_mulligan_card_select_event != null)
				{
					on_mulligan_card_select_event(card_external, false);
				}
			}
			else if (NumCardsSelected >= m_battle.NumMulliganCards)
			{
				UIHelper.play_tweens(m_tweens_on_too_many_mulligans, true, true);
			}
			else
			{
				widget_slot.set_selection(true);
				++NumCardsSelected;

				if (on_mulligan_card_select_event != null)
				{
					on_mulligan_card_select_event(card_external, true);
				}
			}
			
		}
	}

	private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		dismiss();
	}

	#endregion

	#region Unity

	/// <summary>
	/// The listeners stay attached only while the object is active, so dismiss and the hand
	/// hand-off both detach them by deactivating it.
	/// </summary>
	private void OnEnable()
	{
		Battle.on_battle_quit_event += on_battle_quit_listener;
		WidgetCardBase.on_card_press_event += on_card_press_listener;
		WidgetCardBase.on_card_press_long_event += on_card_press_long_listener;
	}

	private void OnDisable()
	{
		Battle.on_battle_quit_event -= on_battle_quit_listener;
		WidgetCardBase.on_card_press_event -= on_card_press_listener;
		WidgetCardBase.on_card_press_long_event -= on_card_press_long_listener;
	}

	/// <summary>
	/// Reads the flyoff duration once, so m_wait_time_out keeps that value for the component's
	/// lifetime.
	/// </summary>
	private void Awake()
	{
		m_time_out_tweens = m_label_time_out.GetComponents<UITweener>();

		m_background_time_out_tweens = m_background_time_out.GetComponents<UITweener>();
		
		m_wait_time_out = new WaitForSeconds(MonoBehaviourSingleton<FlyoffManager>.Instance.get_flyoff_duration<FlyoffScreenTextMulliganTimer>());
		m_wait_ellipse_interval = new WaitForSeconds(m_ellipse_interval);
		m_wait_transition_to_hand = new WaitForSeconds(m_transition_to_hand_delay);
		m_wait_transition_to_hand_replace_fx = new WaitForSeconds(m_transition_to_hand_replace_fx_delay);
	}

	#endregion

	#region Slot

	/// <summary>
	/// Holds one slot's scene references together with the card widget it currently shows and
	/// whether that card is selected.
	/// </summary>
	[Serializable]
	private class MulliganCardSlot
	{
		[SerializeField]
		private Transform m_anchor;
		[SerializeField]
		private TweenController m_tween_replace;
		[SerializeField]
		private UITweener m_tween_hide;
		[SerializeField]
		private GameObject m_fx_replace;
		[SerializeField]
		private GameObject[] m_game_objects_selected;

		public WidgetCardExternalBase WidgetCard { get; set; }
		public bool IsSelected { get; private set; }

		public Transform Anchor
		{
			get
			{
				return m_anchor;
			}
		}

		public TweenController TweenReplace 
		{ 
			get
			{
				return m_tween_replace;
			}
		}

		public GameObject FxReplace
		{
			get
			{
				return m_fx_replace;
			}
		}

		public void hide()
		{
			UIHelper.play_tween(m_tween_hide, true);
		}
		public void unhide()
		{
			UIHelper.play_tween(m_tween_hide, false);
		}

		/// <summary>
		/// Glow is inverted: selected cards lose their glow and unselected ones glow.
		/// </summary>
		public void set_selection(bool active)
		{
			IsSelected = active;
			WidgetCard.set_glow(!active);
			NGUITools.SetActive(m_game_objects_selected, active);
		}
	}

	#endregion
}
