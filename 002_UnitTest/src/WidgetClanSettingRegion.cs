/*
 * Holds the region chosen in a clan's settings and shows its display name. While enabled, it takes
 * the region clicked in a scrollable region entry. On an enable with no value yet, it selects the
 * region whose ID equals m_default_index. If the manager's locations are not loaded yet, it waits
 * for the regions-loaded event and selects the region then.
 */
using System.Linq;
using UnityEngine;

public class WidgetClanSettingRegion : MonoBehaviour
{
	public ClanRegion Value { get; private set; }
	
	[SerializeField]
	private UILabel m_label_region;
	[SerializeField]
	private string m_default_index = "INT";
	
	public void set_value(ClanRegion region)
	{
		this.Value = region;
		this.m_label_region.text = this.Value.DisplayName;
	}

	public void on_clan_region_browse_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanRegion>().show(UIShowSource.Untracked);
	}
	
	private void OnEnable()
	{
		WidgetScrollableClanRegion.on_clan_region_clicked_event += on_clan_region_clicked_listener;
		
		if (this.Value == null)
		{
			if (MonoBehaviourSingleton<ClanManager>.Instance.load_clan_locations())
			{
				this.set_value(MonoBehaviourSingleton<ClanManager>.Instance.ClanRegions.FirstOrDefault((ClanRegion x) => x.ID == this.m_default_index));
			}
			else
			{
				// Removing the handler before adding it keeps a single subscription if OnEnable
				// runs again before the regions load.
				ClanManager.on_clan_regions_loaded_event -= on_clan_regions_loaded_listener;
				ClanManager.on_clan_regions_loaded_event += on_clan_regions_loaded_listener;
			}
		}
	}
	
	private void OnDisable()
	{
		WidgetScrollableClanRegion.on_clan_region_clicked_event -= on_clan_region_clicked_listener;
	}
	
	private void on_clan_region_clicked_listener(ClanRegion region)
	{
		this.set_value(region);
	}
	
	private void on_clan_regions_loaded_listener()
	{
		// The handler removes itself, so the default region is applied only once.
		ClanManager.on_clan_regions_loaded_event -= on_clan_regions_loaded_listener;
		this.set_value(MonoBehaviourSingleton<ClanManager>.Instance.ClanRegions.FirstOrDefault((ClanRegion x) => x.ID == this.m_default_index));
	}
}
