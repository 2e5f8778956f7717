/*
 * Holds a required-trophy threshold picked by index from the manager's ClanRequiredTrophies array
 * and shows it. The next and previous clicks step the index and wrap around at either end. The
 * Value setter selects the index of an entry equal to the given value.
 */
using UnityEngine;

public class WidgetClanSettingTrophy : MonoBehaviour
{
	public int Value
	{
		get
		{
			return MonoBehaviourSingleton<ClanManager>.Instance.ClanRequiredTrophies[this.m_clan_required_trophies_index];
		}
		// A value not in the array leaves the index and label unchanged; when several entries
		// match, the first one wins.
		set
		{
			for (int i = 0; i < MonoBehaviourSingleton<ClanManager>.Instance.ClanRequiredTrophies.Length; i++)
			{
				if (MonoBehaviourSingleton<ClanManager>.Instance.ClanRequiredTrophies[i] == value)
				{
					this.m_clan_required_trophies_index = i;
					this.refresh();
					return;
				}
			}
		}
	}
	
	[SerializeField]
	private UILabel m_label_required_trophies = null;
	
	[SerializeField]
	private int m_default_index;
	
	private int m_clan_required_trophies_index;
	
	public void on_required_trophies_next_click()
	{
		this.m_clan_required_trophies_index++;
		
		// Stepping past the end wraps; with four entries, next from index 3 goes to index 0.
		if (!MonoBehaviourSingleton<ClanManager>.Instance.ClanRequiredTrophies.is_index_valid(this.m_clan_required_trophies_index))
		{
			this.m_clan_required_trophies_index = 0;
		}
		
		refresh();
	}
	
	public void on_required_trophies_previous_click()
	{
		this.m_clan_required_trophies_index--;
		
		// Previous from index 0 wraps to the last entry.
		if (!MonoBehaviourSingleton<ClanManager>.Instance.ClanRequiredTrophies.is_index_valid(this.m_clan_required_trophies_index))
		{
			this.m_clan_required_trophies_index = MonoBehaviourSingleton<ClanManager>.Instance.ClanRequiredTrophies.Length - 1;
		}
		
		refresh();
	}
	
	public void refresh()
	{
		this.m_label_required_trophies.text = MonoBehaviourSingleton<ClanManager>.Instance.ClanRequiredTrophies[this.m_clan_required_trophies_index].ToString();
	}
	
	private void Awake()
	{
		// The default index goes straight into the array lookup in refresh, so it has to be a
		// valid index.
		this.m_clan_required_trophies_index = this.m_default_index;
		this.refresh();
	}
}
