using UnityEngine;

/// <summary>
/// Widget board preview.
/// </summary>
public class WidgetBoardPreview : WidgetBoardBase
{
	[SerializeField]
	private GameObject m_display_attack;
	[SerializeField]
	private GameObject m_display_death;
	[SerializeField]
	private GameObject m_display_deathrattle;
	[SerializeField]
	private GameObject m_display_hp;
	[SerializeField]
	private UIGrid m_grid;
	[SerializeField]
	private WidgetProgressBarPreview m_hp_bar_enemy;
	[SerializeField]
	private WidgetProgressBarPreview m_hp_bar_local;
	[SerializeField]
	private UILabel m_label_attack_current;
	[SerializeField]
	private UILabel m_label_attack_preview;
	[SerializeField]
	private UILabel m_label_hp_current;
	[SerializeField]
	private UILabel m_label_hp_preview;
	[SerializeField]
	private Color m_color_decrease = Color.white;
	[SerializeField]
	private Color m_color_increase = Color.white;

	private WidgetProgressBarPreview m_hp_bar;
	private bool m_is_attack_probabalistic;
	private bool m_is_hp_probabalistic;
	private UnitBase m_unit_current;
	private UnitBase m_unit_preview;

	/// <summary>
	/// Determines whether this instance is previewable.
	/// </summary>
	/// <returns><c>true</c> if this instance is previewable; otherwise, <c>false</c>.</returns>
	/// <param name="unit_action">Unit action.</param>
	public static bool is_previewable(UnitActionBase unit_action)
	{
		// Only targeted events, deaths and deathrattles change what the preview shows.
		if (unit_action is BattleEventTargeted)
		{
			return true;
		}

		if (unit_action is UnitActionDie)
		{
			return true;
		}

		if (unit_action is UnitActionDeathrattle)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Return to pool.
	/// </summary>
	public override void return_to_pool()
	{
		base.return_to_pool();
		// The probabilistic flags make later refreshes skip their work, so they must be cleared
		// before a pooled widget is reused.
		m_is_attack_probabalistic = false;
		m_is_hp_probabalistic = false;
		m_unit_current = null;
		m_unit_preview = null;
	}

	/// <summary>
	/// Populate the specified unit_preview and unit_current.
	/// </summary>
	/// <param name="unit_preview">Unit preview.</param>
	/// <param name="unit_current">Unit current.</param>
	public void populate(UnitBase unit_preview, UnitBase unit_current)
	{
		m_unit_current = unit_current;
		m_unit_preview = unit_preview;

		// A null preview means we do not want to show any preview widget.
		if (m_unit_preview == null)
		{
			NGUITools.SetActive(this, false);
			return;
		}

		NGUITools.SetActive(this, true);
		// Death markers are cleared on each populate; only refresh(action) turns them back on.
		NGUITools.SetActive(m_display_death, false);
		NGUITools.SetActive(m_display_deathrattle, false);

		// The current unit's tile is preferred; a unit that does not exist yet is placed at the
		// preview's tile.
		var position = unit_current != null ? unit_current.BoardPosition : unit_preview.BoardPosition;
		snap_to_tile(position);

		refresh_hp();
		refresh_attack_damage();

		// Runs after the displays are toggled, so the grid lays out only the children that stay
		// active.
		m_grid.Reposition();
	}

	/// <summary>
	/// Refresh the specified action. To be used by board preview system to show action preview.
	/// </summary>
	/// <param name="action">Action.</param>
	public void refresh(UnitActionBase action)
	{
		if (action == null)
		{
			return;
		}

		if (action is BattleEventTargeted)
		{
			refresh_targeted(action as BattleEventTargeted);
			return;
		}

		// All remaining attack actions don't make sense if our HP / DP is probablistic.
		if (m_is_hp_probabalistic)
		{
			return;
		}

		// A deathrattle marker takes precedence; a later die action does not replace it.
		if (action is UnitActionDie && !m_display_deathrattle.activeSelf)
		{
			NGUITools.SetActive(m_display_death, true);
		}
		else if (action is UnitActionDeathrattle)
		{
			NGUITools.SetActive(m_display_death, false);
			NGUITools.SetActive(m_display_deathrattle, true);
		}
	}

	/// <summary>
	/// Gets the widget anchor.
	/// </summary>
	/// <returns>The widget anchor.</returns>
	/// <param name="position">Position.</param>
	protected override Transform get_widget_anchor(IntVector2 position)
	{
		return MonoBehaviourSingleton<BoardManager>.Instance.get_widget_preview_anchor_from_index(position);
	}

	private void refresh_attack_damage()
	{
		// If our data is probabalistic we do not want to set it to any default values.
		if (m_is_attack_probabalistic)
		{
			return;
		}

		// With no current unit, the base attack is the baseline, so a unit that is only previewed
		// shows any bonus as a change.
		int base_damage = m_unit_current != null ? m_unit_current.AttackDamageTotal : m_unit_preview.AttackDamageBase;
		int total_damage = m_unit_preview.AttackDamageTotal;

		NGUITools.SetActive(m_display_attack, base_damage != total_damage);

		if (base_damage == total_damage)
		{
			// No need to show an attack preview if damage is not going to change.
			return;
		}

		m_label_attack_current.text = base_damage.ToString();
		// Attack going from 3 to 5 uses the increase colour, 5 to 3 the decrease colour.
		m_label_attack_preview.color = total_damage > base_damage ? m_color_increase : m_color_decrease;
		m_label_attack_preview.text = total_damage.ToString();
	}

	private void refresh_attack_damage(BattleEventTargeted targeted_event)
	{
		// If our attack damage is already probabalistic we do not need to populate it again.
		if (m_is_attack_probabalistic)
		{
			return;
		}

		// If there is no targetting on the effect we must check if we are pointing to a unit with our preview.
		if (!targeted_event.IsTargetProbabalistic && targeted_event.Unit != m_unit_preview)
		{
			return;
		}

		var is_probabalistic = targeted_event.IsEffectProbabalistic || targeted_event.IsTargetProbabalistic;
		var attack = targeted_event as BattleEventModifyProperty;

		// Only a random attack change shows "?"; fixed changes are already reflected in the
		// preview unit's totals.
		if (!is_probabalistic || attack == null || !attack.ModifiesAttackDamage)
		{
			return;
		}

		// Set before drawing so later non-targeted refreshes keep the "?" in place.
		m_is_attack_probabalistic = true;

		int base_damage = m_unit_current != null ? m_unit_current.AttackDamageTotal : m_unit_preview.AttackDamageBase;

		NGUITools.SetActive(m_display_attack, true);
		m_label_attack_current.text = base_damage.ToString();
		// The sign of an unknown change is taken from the status effect type; anything but
		// AttackBuff counts as a decrease.
		m_label_attack_preview.color = attack.StatusEffectType == StatusEffectType.AttackBuff ? m_color_increase : m_color_decrease;
		m_label_attack_preview.text = "?";
	}

	private void refresh_hp()
	{
		// If our data is probabalistic we do not want to set it to any default values.
		if (m_is_hp_probabalistic)
		{
			return;
		}

		// With no current unit, max HP is the baseline; for example, a preview spawning at 4 of 6
		// HP shows 6 to 4.
		int base_hp = m_unit_current != null ? m_unit_current.CurrentHP : m_unit_preview.MaxHP;

		int total_hp = m_unit_preview.CurrentHP;

		NGUITools.SetActive(m_display_hp, base_hp != total_hp);

		if (base_hp == total_hp)
		{
			NGUITools.SetActive(m_hp_bar_enemy, false);
			NGUITools.SetActive(m_hp_bar_local, false);
			return;
		}

		m_label_hp_current.text = base_hp.ToString();
		m_label_hp_preview.color = total_hp > base_hp ? m_color_increase : m_color_decrease;
		m_label_hp_preview.text = total_hp.ToString();

		// The bar style follows the preview unit's owner, and only that bar is kept active.
		m_hp_bar = m_unit_preview.Owner.BattlePlayerType == BattlePlayerType.Enemy ? m_hp_bar_enemy : m_hp_bar_local;
		NGUITools.SetActive(m_hp_bar_enemy, m_hp_bar_enemy == m_hp_bar);
		NGUITools.SetActive(m_hp_bar_local, m_hp_bar_local == m_hp_bar);
		// The bar scale is the largest of the three, so an overheal above max still fits; 5 healed
		// to 9 with max 8 uses 9.
		m_hp_bar.populate(base_hp, total_hp, Mathf.Max(base_hp, total_hp, m_unit_preview.MaxHP));
		m_hp_bar.play();
	}

	private void refresh_hp(BattleEventTargeted targeted_event)
	{
		// If our HP is already probabalistic we do not need to populate it again.
		if (m_is_hp_probabalistic)
		{
			return;
		}

		// If there is no targetting on the effect we must check if we are pointing to a unit with our preview.
		if (!targeted_event.IsTargetProbabalistic && targeted_event.Unit != m_unit_preview)
		{
			return;
		}

		var is_probabalistic = targeted_event.IsEffectProbabalistic || targeted_event.IsTargetProbabalistic;
		var damage = targeted_event as BattleEventDamage;
		var heal = targeted_event as BattleEventHeal;

		if (damage == null && heal == null)
		{
			return;
		}

		// All we need to worry about here is if our damage / healing is probabalistic.
		if (!is_probabalistic)
		{
			return;
		}

		// Once set, both HP refreshes return early until return_to_pool, so the "?" stays for the
		// rest of this preview.
		m_is_hp_probabalistic = true;

		int base_hp = m_unit_current != null ? m_unit_current.CurrentHP : m_unit_preview.MaxHP;

		NGUITools.SetActive(m_display_hp, true);
		NGUITools.SetActive(m_label_hp_preview, true);
		// A death cannot be known when the HP change is random.
		NGUITools.SetActive(m_display_death, false);
		m_label_hp_current.text = base_hp.ToString();
		m_label_hp_preview.color = targeted_event is BattleEventDamage ? m_color_decrease : m_color_increase;
		m_label_hp_preview.text = "?";

		m_hp_bar = m_unit_preview.Owner.BattlePlayerType == BattlePlayerType.Enemy ? m_hp_bar_enemy : m_hp_bar_local;
		NGUITools.SetActive(m_hp_bar_enemy, m_hp_bar_enemy == m_hp_bar);
		NGUITools.SetActive(m_hp_bar_local, m_hp_bar_local == m_hp_bar);
		// Start and end are both the base HP because the outcome is unknown, so the bar shows no
		// change.
		m_hp_bar.populate(base_hp, base_hp, Mathf.Max(base_hp, m_unit_preview.MaxHP));
		m_hp_bar.play();
	}

	private void refresh_targeted(BattleEventTargeted targeted_event)
	{
		if (targeted_event == null)
		{
			return;
		}

		// Effects that are not probabalistic need to be checked for the targetted unit.
		if (!targeted_event.IsTargetProbabalistic && targeted_event.Unit != m_unit_preview)
		{
			return;
		}

		refresh_hp(targeted_event);
		refresh_attack_damage(targeted_event);
		// HP and attack displays may have been toggled on, so the grid is laid out again.
		m_grid.Reposition();
	}
}
