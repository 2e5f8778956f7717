using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Widget board unit info.
/// </summary>
public class WidgetBoardUnitInfo : WidgetBoardBase
{
	[SerializeField]
	private ParticleSystem m_effect_availability_removed_attack;
	[SerializeField]
	private ParticleSystem m_effect_availability_removed_move;
	[SerializeField]
	private Transform m_flyoff_text_origin;
	[SerializeField]
	private WidgetIcon2D m_icon_status_effect;
	[SerializeField]
	private UILabel m_label_attack_damage;
	[SerializeField]
	private UILabel m_label_hp;
	[SerializeField]
	private UILabel m_label_name;
	[SerializeField]
	private GameObject m_object_actions_available;
	[SerializeField]
	private GameObject m_object_can_attack;
	[SerializeField]
	private GameObject m_object_can_move;
	[SerializeField]
	private UITweener m_tween_ftue_attack;
	[SerializeField]
	private UITweener m_tween_ftue_move;
	[SerializeField]
	private UITweener m_tween_status_effect;
	[SerializeField]
	private Color m_color_buff = Color.white;
	[SerializeField]
	private Color m_color_debuff = Color.white;
	[SerializeField]
	private float m_status_effect_delay = 1.0f;

	private Choreography.Options m_flyoff_options = new Choreography.Options();

	/// <summary>
	/// Unit that owns this widget.
	/// </summary>
	protected UnitBase m_unit;

	private Coroutine m_coroutine_status_effect;
	private int m_status_effect_index;
	private StatusEffectType m_status_effect_current;
	private UITweener m_tween_name;

	/// <summary>
	/// Return to pool.
	/// </summary>
	public override void return_to_pool()
	{
		base.return_to_pool();
		m_unit = null;
	}

	/// <summary>
	/// Populate the specified unit.
	/// </summary>
	/// <param name="unit">Unit.</param>
	public virtual void populate(UnitBase unit)
	{
		// Pooled widgets may carry tutorial tweens from an earlier unit, so they are reset before
		// reuse.
		UIHelper.stop_tween_and_reset_to_zero(m_tween_ftue_attack);
		UIHelper.stop_tween_and_reset_to_zero(m_tween_ftue_move);
		m_unit = unit;
		if (m_unit == null)
		{
			// We do not want to show an info widget if there is no unit.
			NGUITools.SetActive(this, false);
			return;
		}

		// A unit off the board, such as one not yet placed, has no tile to follow, so the widget
		// is hidden.
		if (!snap_to_tile(m_unit.BoardPosition))
		{
			// We do not want to show an info widget if there is no unit.
			NGUITools.SetActive(this, false);
			return;
		}

		NGUITools.SetActive(this, true);
		if (m_label_name != null)
		{
			m_label_name.text = Localization.Format("LABEL_CARD_LVL_NAME", unit.Level, unit.Name);
		}
		// The name starts hidden; it is shown only when an enemy unit is selected.
		UIHelper.reset_tween(m_tween_name, false);

		refresh();
		refresh_hp();

		NGUITools.SetActive(m_icon_status_effect, m_unit.StatusEffects.Count > 0);

		if (m_unit.StatusEffects.Count > 0)
		{
			// The rotation coroutine is only started when there are effects; the
			// status-effect-added listener starts it later otherwise.
			m_coroutine_status_effect = StartCoroutine(status_effect_coroutine());
		}

		// The flyoff options are reused across pooled uses, so they are reset and pointed at this
		// widget's origin.
		m_flyoff_options.reset();
		m_flyoff_options.ChoreographyOrigin = m_flyoff_text_origin;
	}

	/// <summary>
	/// Refresh the visual representation of this widget.
	/// </summary>
	/// <param name="force_deactivate_action_objects">If set to <c>true</c> force deactivate action objects.</param>
	public virtual void refresh(bool force_deactivate_action_objects)
	{
		if (m_unit == null || !Main.BattleManager.IsInBattle)
		{
			return;
		}

		var forced_move = Main.BattleManager.Battle.ForcedMove;

		// Handle FTUE cues if the Improvement ABTest is enabled
		if (ABVariables.TUTORIAL_IMPROVEMENTS.Value && forced_move != null && forced_move.Unit == m_unit)
		{
			switch (forced_move.MoveType)
			{
				case ForcedMoveType.UnitAttack:
					UIHelper.play_tween(m_tween_ftue_attack, true, false);
					break;
				case ForcedMoveType.UnitMove:
					UIHelper.play_tween(m_tween_ftue_move, true, false);
					break;
			}
		}

		if (m_label_attack_damage != null)
		{
			if (m_unit.AttackDamageBonus != 0)
			{
				m_label_attack_damage.color = m_unit.AttackDamageBonus > 0 ? m_color_buff : m_color_debuff;
			}
			else
			{
				m_label_attack_damage.color = Color.white;
			}
			m_label_attack_damage.text = m_unit.AttackDamageTotal.ToString();
		}

		// Action markers are shown only for the active player's non-tower units, and never at turn
		// end.
		bool is_local_unit =
			!force_deactivate_action_objects &&
			m_unit.UnitType != UnitType.Tower &&
			m_unit.Owner == Main.BattleManager.Battle.PlayerActive;

		NGUITools.SetActive(m_object_actions_available, is_local_unit && m_unit.has_remaining_actions());

		// The previous visibility is read before it is updated so a marker that is being removed
		// can play its effect.
		var active_attacker = NGUITools.GetActive(m_object_can_attack);
		var active_move = NGUITools.GetActive(m_object_can_move);

		// Attack counts as available if the unit can attack from where it stands or after moving.
		bool can_attack = is_local_unit && (m_unit.can_attack() || m_unit.can_move_attack());
		bool can_move = is_local_unit && m_unit.can_move();

		// Manually trigger FTUE cues if the Improvement ABTest is enabled (helper widget that doesn't register as unit actionable object)
		var owner = m_unit.Owner;
		if (ABVariables.TUTORIAL_IMPROVEMENTS.Value && owner != null && owner.BattlePlayerType == BattlePlayerType.Local)
		{
			// The effect plays only when a marker goes from shown to hidden, not each time it is
			// already off.
			if (active_attacker && !can_attack)
			{
				m_effect_availability_removed_attack.Play();
				UIHelper.stop_tween_and_reset_to_zero(m_tween_ftue_attack);
			}
			if (active_move && !can_move)
			{
				m_effect_availability_removed_move.Play();
				UIHelper.stop_tween_and_reset_to_zero(m_tween_ftue_move);
			}
		}

		NGUITools.SetActive(m_object_can_attack, can_attack);
		NGUITools.SetActive(m_object_can_move, can_move);
	}

	/// <summary>
	/// Refresh the visual representation of this widget.
	/// </summary>
	public void refresh()
	{
		refresh(false);
	}

	/// <summary>
	/// Refresh the widget with our current HP.
	/// </summary>
	protected virtual void refresh_hp()
	{
		if (m_unit == null)
		{
			return;
		}

		if (m_label_hp != null)
		{
			if (m_unit.CurrentHP != m_unit.MaxHP)
			{
				// HP above max is shown as a buff and HP below max as a debuff; full HP is white.
				m_label_hp.color = m_unit.CurrentHP > m_unit.MaxHP ? m_color_buff : m_color_debuff;
			}
			else
			{
				m_label_hp.color = Color.white;
			}
			m_label_hp.text = m_unit.CurrentHP.ToString();
		}
	}

	private void show_flyoff<T>(int delta) where T : FlyoffTextUp
	{
		// Negative deltas already carry their sign; positives get "+", so 3 shows "+3" and -3
		// shows "-3".
		m_flyoff_options.Text = string.Format(delta < 0 ? "{0}" : "+{0}", delta);
		MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<T>(m_flyoff_options);
		// The label update is deferred to a later call through wait_to_call instead of running at
		// once.
		GameHelper.wait_to_call(this, refresh_hp);
	}

	private IEnumerator move_coroutine(UnitActionMove action)
	{
		// A path with fewer than two points has nothing to move along; the widget is snapped when
		// the move completes.
		if (action.Path == null || action.Path.Count < 2)
		{
			yield break;
		}

		Vector3[] path = new Vector3[action.Path.Count];
		path = action.Path.Select(x => get_screen_position(x)).ToArray();

		// The widget follows the action's progress from 0 to 1 along a curve through the screen
		// positions of each tile.
		while (action.Progress < 1.0f)
		{
			yield return null;
			Vector3 position;
			Vector3 direction;
			MathHelperVelrerio.bezier_evaluate(path, action.Progress, out position, out direction);
			m_transform.position = position;
		}
	}

	private IEnumerator status_effect_coroutine()
	{
		while (m_unit != null && m_unit.StatusEffects.Count > 0)
		{
			// Effects may be removed while waiting, so the index is wrapped back to the start.
			if (m_status_effect_index >= m_unit.StatusEffects.Count)
			{
				m_status_effect_index = 0;
			}

			float delay = 0.0f;
			// The icon and its tween change only when the shown effect changes, so a single effect
			// does not flash.
			if (m_status_effect_current != m_unit.StatusEffects[m_status_effect_index])
			{
				m_status_effect_current = m_unit.StatusEffects[m_status_effect_index];
				m_icon_status_effect.change_sprite(StatusEffectHelper.SPRITE_NAMES[m_status_effect_current]);

				delay = UIHelper.play_tween(m_tween_status_effect, false);
			}

			yield return new WaitForSeconds(m_status_effect_delay + delay);

			// With one effect, the icon stays on screen instead of fading between cycles.
			if (m_unit.StatusEffects.Count > 1)
			{
				delay = UIHelper.play_tween(m_tween_status_effect, true);
				yield return new WaitForSeconds(delay);
			}

			// The index only moves on if the list did not shift during the wait, so no effect is
			// skipped after a removal.
			if (m_unit != null && m_unit.StatusEffects.is_index_valid(m_status_effect_index) && m_unit.StatusEffects[m_status_effect_index] == m_status_effect_current)
			{
				m_status_effect_index++;
			}
		}

		// Clearing these lets the next added effect start a fresh coroutine and update the icon.
		m_status_effect_current = StatusEffectType.Invalid;
		m_coroutine_status_effect = null;
	}

	/// <summary>
	/// Event listener for turn begin.
	/// </summary>
	/// <param name="battle">Battle.</param>
	private void on_battle_turn_begin_listener(Battle battle)
	{
		refresh();
		refresh_hp();
	}

	/// <summary>
	/// Event listener for turn end.
	/// </summary>
	/// <param name="battle">Battle.</param>
	private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
	{
		// At turn end the action markers are forced off, even for units that still have actions.
		refresh(true);
	}

	private void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
	{
		refresh();
	}

	private void on_battle_tutorial_force_move_complete_listener(ForcedMove forced_move)
	{
		refresh();
	}

	/// <summary>
	/// Event listener if a battle event gets cancelled.
	/// </summary>
	/// <param name="battle_event">Battle event.</param>
	private void on_battle_event_cancel_listener(BattleEventBase battle_event)
	{
		if (battle_event is UnitActionMove)
		{
			// A cancelled move leaves the widget partway along the path, so it is snapped back to
			// the unit's tile.
			snap_to_tile(m_unit.BoardPosition);
		}

		refresh();
		refresh_hp();
	}

	/// <summary>
	/// Event listener for flyoff event.
	/// </summary>
	/// <param name="battle_event">Battle event.</param>
	private void on_battle_event_flyoff_trigger_listener(BattleEventBase battle_event)
	{
		// Ignore events that are not targetted.
		var targeted_event = battle_event as BattleEventTargeted;
		if (targeted_event == null)
		{
			return;
		}

		// Ignore events not meant for us.
		if (m_unit == null || m_unit != targeted_event.Unit)
		{
			return;
		}

		if (targeted_event is BattleEventDamage)
		{
			// Show flyoff damage event.
			var damage_event = targeted_event as BattleEventDamage;
			// A zero amount shows no flyoff text.
			if (damage_event.DamageAmount == 0)
			{
				return;
			}

			if (damage_event.IsCritical)
			{
				// The amount is negated so the flyoff shows damage with a minus sign.
				show_flyoff<FlyoffScreenTextCritical>(-damage_event.DamageAmount);
			}
			else
			{
				show_flyoff<FlyoffScreenTextDamage>(-damage_event.DamageAmount);
			}
		}
		else if (targeted_event is BattleEventHeal)
		{
			// Show flyoff heal event.
			var heal_event = targeted_event as BattleEventHeal;
			if (heal_event.HealAmount == 0)
			{
				return;
			}

			show_flyoff<FlyoffScreenTextHeal>(heal_event.HealAmount);
		}
	}

	/// <summary>
	/// Event listener for when an action begins.
	/// </summary>
	/// <param name="action">Action that began.</param>
	private void on_unit_action_begin_listener(UnitActionBase action)
	{
		if (m_unit == null || m_unit != action.Unit)
		{
			// Return if this event is not for us.
			return;
		}

		hide_unit_name();

		if (action is UnitActionMove)
		{
			// The widget follows the move on screen; on_unit_action_complete_listener snaps it to
			// the final tile.
			StartCoroutine(move_coroutine(action as UnitActionMove));
		}
		else if (action is UnitActionSpawn)
		{
			// A spawning unit's widget is placed at the spawn tile before the unit's own position
			// is set.
			snap_to_tile(action.Position);
		}
	}

	/// <summary>
	/// Event listener for when an action completes.
	/// </summary>
	/// <param name="action">Action that completed.</param>
	private void on_unit_action_complete_listener(UnitActionBase action)
	{
		if (m_unit == null)
		{
			return;
		}

		// Do not refresh ourselves on death.
		if (m_unit == action.Unit && action is UnitActionDie)
		{
			return;
		}

		if (action is UnitActionMove)
		{
			snap_to_tile(m_unit.BoardPosition);
		}

		refresh();
	}

	/// <summary>
	/// Event listener for when a unit is forced to synchronize with the server.
	/// </summary>
	/// <param name="unit">Unit.</param>
	private void on_unit_force_sychronize_listener(UnitBase unit)
	{
		if (m_unit != unit)
		{
			return;
		}

		snap_to_tile(m_unit.BoardPosition);
		refresh();
		refresh_hp();
	}

	/// <summary>
	/// Event listener for when a unit is selected.
	/// </summary>
	/// <param name="world_object_unit">World object unit.</param>
	private void on_unit_select_listener(WorldObjectUnit world_object_unit)
	{
		if (m_unit == null || m_unit != world_object_unit.Unit)
		{
			// This is dependent on the conditional below it, but better to be safe.
			hide_unit_name();
			return;
		}

		if (m_unit.Owner == null || m_unit.Owner.BattlePlayerType != BattlePlayerType.Enemy)
		{
			hide_unit_name();
			return;
		}

		if (m_label_name == null || m_label_name.alpha > 0.0f)
		{
			return;
		}

		UIHelper.play_tween(m_tween_name);
	}

	private void hide_unit_name()
	{
		if (m_label_name == null || m_label_name.alpha == 0.0f)
		{
			return;
		}

		UIHelper.play_tween(m_tween_name, false, false);
	}

	/// <summary>
	/// Event listener for when a unit is deselected.
	/// </summary>
	private void on_unit_deselect_listener()
	{
		hide_unit_name();
	}

	/// <summary>
	/// Event listener for when a unit has a status effect added to it.
	/// </summary>
	/// <param name="unit">Unit.</param>
	/// <param name="status_effect_type">Status effect type.</param>
	private void on_unit_status_effect_added_listener(UnitBase unit, StatusEffectType status_effect_type)
	{
		if (m_unit == null || m_unit != unit)
		{
			return;
		}

		NGUITools.SetActive(m_icon_status_effect, true);

		if (m_coroutine_status_effect == null)
		{
			m_coroutine_status_effect = StartCoroutine(status_effect_coroutine());
		}
		refresh();
	}

	/// <summary>
	/// Event listener for when a status effect is removed from a unit.
	/// </summary>
	/// <param name="unit">Unit.</param>
	/// <param name="status_effect_type">Status effect type.</param>
	private void on_unit_status_effect_removed_listener(UnitBase unit, StatusEffectType status_effect_type)
	{
		if (m_unit == null || m_unit != unit)
		{
			return;
		}

		// The coroutine is restarted only when the icon shows the removed effect; otherwise the
		// rotation goes on.
		if (m_coroutine_status_effect != null && m_status_effect_current == status_effect_type)
		{
			StopCoroutine(m_coroutine_status_effect);
			m_status_effect_current = StatusEffectType.Invalid;
			m_coroutine_status_effect = m_unit.StatusEffects.Count > 0 ? StartCoroutine(status_effect_coroutine()) : null;
		}

		if (m_unit.StatusEffects.Count == 0)
		{
			// The icon is hidden only after the fade-out tween finishes.
			float delay = UIHelper.play_tween(m_tween_status_effect, true);
			GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_icon_status_effect, false), delay);
		}

		refresh();
	}

	private void OnEnable()
	{
		Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
		BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
		BattleTutorial.on_battle_tutorial_force_move_complete_event += on_battle_tutorial_force_move_complete_listener;
		BattleEventBase.on_battle_event_cancel_event += on_battle_event_cancel_listener;
		BattleEventBase.on_battle_event_flyoff_trigger_event += on_battle_event_flyoff_trigger_listener;
		ScreenBattle.on_unit_deselect_event += on_unit_deselect_listener;
		ScreenBattle.on_unit_select_event += on_unit_select_listener;
		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_complete_event += on_unit_action_complete_listener;
		UnitBase.on_unit_force_sychronize_event += on_unit_force_sychronize_listener;
		UnitBase.on_unit_status_effect_added_event += on_unit_status_effect_added_listener;
		UnitBase.on_unit_status_effect_removed_event += on_unit_status_effect_removed_listener;
	}

	private void OnDisable()
	{
		// Unity stops coroutines when a behaviour is disabled, so the handle is cleared so that
		// the next populate can start one.
		m_coroutine_status_effect = null;

		Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
		BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;
		BattleTutorial.on_battle_tutorial_force_move_complete_event -= on_battle_tutorial_force_move_complete_listener;
		BattleEventBase.on_battle_event_cancel_event -= on_battle_event_cancel_listener;
		BattleEventBase.on_battle_event_flyoff_trigger_event -= on_battle_event_flyoff_trigger_listener;
		ScreenBattle.on_unit_deselect_event -= on_unit_deselect_listener;
		ScreenBattle.on_unit_select_event -= on_unit_select_listener;
		UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_complete_event -= on_unit_action_complete_listener;
		UnitBase.on_unit_force_sychronize_event -= on_unit_force_sychronize_listener;
		UnitBase.on_unit_status_effect_added_event -= on_unit_status_effect_added_listener;
		UnitBase.on_unit_status_effect_removed_event -= on_unit_status_effect_removed_listener;
	}

	protected override void Awake()
	{
		base.Awake();
		if (m_label_name != null)
		{
			m_tween_name = m_label_name.GetComponent<UITweener>();
		}
		// The particle objects are kept active so Play can run without first enabling them.
		NGUITools.SetActive(m_effect_availability_removed_attack, true);
		NGUITools.SetActive(m_effect_availability_removed_move, true);
	}
}
