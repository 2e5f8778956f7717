/*
 * One clickable region entry in a scrollable list. populate takes a ClanRegion and shows its
 * display name, and OnClick passes that region to the static clicked event, which the region
 * setting widget listens to while enabled.
 */
using System;
using UnityEngine;

public class WidgetScrollableClanRegion : WidgetScrollable
{
	public static Action<ClanRegion> on_clan_region_clicked_event = null;
	
	[SerializeField]
	private UILabel m_label_region;
	private ClanRegion m_data;
	
	public override ISortable Data
	{
		get
		{
			return this.m_data;
		}
	}
	
	public override void populate(object data)
	{
		// Null data leaves the entry visible with whatever region it held before.
		if (data == null)
		{
			return;
		}
		
		this.m_data = data as ClanRegion;
		this.m_label_region.text = this.m_data.DisplayName;
	}
	
	public override void refresh()
	{
	}
	
	public void OnClick()
	{
		if (WidgetScrollableClanRegion.on_clan_region_clicked_event != null)
		{
			WidgetScrollableClanRegion.on_clan_region_clicked_event(this.m_data);
		}
	}
}
