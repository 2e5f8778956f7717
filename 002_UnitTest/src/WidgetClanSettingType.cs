/*
 * Holds a clan type picked by index from the manager's ClanTypes array and shows its display name.
 * The next and previous clicks step the index and wrap around. The setter selects the first entry
 * equal to the given type; a type not in the array leaves the selection unchanged.
 */
using UnityEngine;

public class WidgetClanSettingType : MonoBehaviour
{
	public ClanType Value
	{
		get
		{
			return MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes[this.m_clan_type_index];
		}
		set
		{
			for (int i = 0; i < MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.Length; i++)
			{
				if (MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes[i] == value)
				{
					this.m_clan_type_index = i;
					this.refresh();
					return;
				}
			}
		}
	}
	
	[SerializeField]
	private UILabel m_label_clan_type = null;
	
	[SerializeField]
	private int m_default_index;
	
	private int m_clan_type_index;
	
	public void on_clan_type_next_click()
	{
		this.m_clan_type_index++;
		
		// With three types, next from index 2 wraps to 0 and previous from index 0 wraps to 2.
		if (!MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.is_index_valid(this.m_clan_type_index))
		{
			this.m_clan_type_index = 0;
		}
		
		refresh();
	}
	
	public void on_clan_type_previous_click()
	{
		this.m_clan_type_index--;
		
		if (!MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.is_index_valid(this.m_clan_type_index))
		{
			this.m_clan_type_index = MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.Length - 1;
		}
		
		refresh();
	}
	
	public void refresh()
	{
		this.m_label_clan_type.text = MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes[this.m_clan_type_index].DisplayName;
	}
	
	private void Awake()
	{
		// refresh indexes the array with this value at once, so the default index has to be in
		// range.
		this.m_clan_type_index = this.m_default_index;
		this.refresh();
	}
}
