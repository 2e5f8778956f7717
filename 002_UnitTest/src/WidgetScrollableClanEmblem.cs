/*
 * One clickable emblem entry in a scrollable list. populate takes a ClanEmblem and shows its
 * sprite, and OnClick passes that emblem to the static clicked event, which the emblem setting
 * widget listens to while enabled.
 */
using System;
using UnityEngine;

public class WidgetScrollableClanEmblem : WidgetScrollable
{
	public static Action<ClanEmblem> on_clan_emblem_clicked_event = null;
	
	[SerializeField]
	private UISprite m_sprite_emblem;
	private ClanEmblem m_data;
	
	public override ISortable Data
	{
		get
		{
			return this.m_data;
		}
	}
	
	public override void populate(object data)
	{
		// Null data hides the entry.
		if (data == null)
		{
			NGUITools.SetActive(base.gameObject, false);
			return;
		}
		
		this.m_data = data as ClanEmblem;
		this.m_sprite_emblem.spriteName = this.m_data.ID;
	}
	
	public override void refresh()
	{
	}
	
	public void OnClick()
	{
		if (WidgetScrollableClanEmblem.on_clan_emblem_clicked_event != null)
		{
			WidgetScrollableClanEmblem.on_clan_emblem_clicked_event(this.m_data);
		}
	}
}
