using UnityEngine;

/// <summary>
/// Widget board tower info.
/// </summary>
public abstract class WidgetBoardTowerInfo : WidgetBoardUnitInfo
{
	[SerializeField]
	private WidgetProgressBar m_hp_bar;

	/// <summary>
	/// Populate the specified tower.
	/// </summary>
	/// <param name="unit">Tower.</param>
	public override void populate(UnitBase unit)
	{
		// The bar range is set before base.populate, which calls the overridden refresh_hp to set
		// its value.
		m_hp_bar.populate(unit.CurrentHP, unit.MaxHP);

		base.populate(unit);
	}

	/// <summary>
	/// Refresh the widget with our current HP.
	/// </summary>
	protected override void refresh_hp()
	{
		// Replaces the label update in the base class; the bar's range comes from populate.
		m_hp_bar.set_value(m_unit.CurrentHP);
	}
}
