/*
 * Holds a member count between 1 and the manager's maximum, changed by the next and previous
 * clicks. Other widgets can be linked as lower and upper bounds; refresh pushes their values so
 * the lower bound is never above this count and the upper bound is never below it.
 */
using UnityEngine;

public class WidgetClanSettingMemberCount : MonoBehaviour
{
	public int Value { get; private set; }
	
	[SerializeField]
	private UILabel m_label_required_trophies = null;
	
	[SerializeField]
	private WidgetClanSettingMemberCount m_widget_member_count_lower_bounds;
	
	[SerializeField]
	private WidgetClanSettingMemberCount m_widget_member_count_upper_bounds;
	
	[SerializeField]
	private int m_default = 1;
	
	public void on_member_count_next_click()
	{
		// Clamp stops at the ends instead of wrapping, so next at the maximum leaves the value
		// unchanged.
		Value = Mathf.Clamp(Value + 1, 1, MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax);
		refresh();
	}
	
	public void on_member_count_previous_click()
	{
		Value = Mathf.Clamp(Value - 1, 1, MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax);
		refresh();
	}
	
	public void refresh()
	{
		// For example, setting this count to 5 while the lower bound holds 7 lowers the bound to
		// 5. Only the linked Value is changed; its label is not refreshed here.
		if (m_widget_member_count_lower_bounds != null && m_widget_member_count_lower_bounds.Value > Value)
		{
			m_widget_member_count_lower_bounds.Value = Value;
		}
		
		if (m_widget_member_count_upper_bounds != null && m_widget_member_count_upper_bounds.Value < Value)
		{
			m_widget_member_count_upper_bounds.Value = Value;
		}
		
		m_label_required_trophies.text = Value.ToString();
	}
	
	private void Awake()
	{
		// The default is assigned directly, without the clamp that the clicks apply.
		Value = m_default;
		refresh();
	}
}
