using UnityEngine;

/// <summary>
/// One mana orb: inactive, active (normal or bonus mana) or marked for use by the selected card.
/// </summary>
public class WidgetManaStatus : MonoBehaviour
{
	[SerializeField] private GameObject m_display_inactive = null;
	[SerializeField] private GameObject m_display_active = null;
	[SerializeField] private GameObject m_display_bonus = null;
	[SerializeField] private GameObject m_display_using = null;

	private bool m_is_bonus = false;

	public ManaStatus Status { get; private set; }

	/// <summary>
	/// is_bonus is kept until the orb goes inactive, so an orb that was in use returns as bonus.
	/// </summary>
	public void set_status(ManaStatus status, bool is_bonus = false)
	{
		Status = status;
		if (status == ManaStatus.Inactive)
		{
			m_is_bonus = false;
		}
		else if (is_bonus)
		{
			m_is_bonus = true;
		}

		NGUITools.SetActive(m_display_inactive, status == ManaStatus.Inactive);
		NGUITools.SetActive(m_display_active, status == ManaStatus.Active && !m_is_bonus);
		NGUITools.SetActive(m_display_bonus, status == ManaStatus.Active && m_is_bonus);
		NGUITools.SetActive(m_display_using, status == ManaStatus.Using);
	}

	public void reset()
	{
		set_status(ManaStatus.Inactive);
	}
}
