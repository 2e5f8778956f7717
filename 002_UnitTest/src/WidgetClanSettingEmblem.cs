/*
 * Holds the emblem chosen in a clan's settings and shows it as a sprite. While enabled, it takes
 * the emblem clicked in a scrollable emblem entry. On an enable with no value yet, it picks the
 * manager's emblem whose ID matches m_default.
 */
using System.Linq;
using UnityEngine;

public class WidgetClanSettingEmblem : MonoBehaviour
{
	public ClanEmblem Value { get; private set; }
	
	[SerializeField]
	private UISprite m_sprite_emblem;
	[SerializeField]
	private string m_default = "IconClan00";
	
	public void set_value(ClanEmblem emblem)
	{
		this.Value = emblem;
		this.m_sprite_emblem.spriteName = emblem.ID;
	}
	
	public void on_clan_region_browse_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanRegion>().show(UIShowSource.Untracked);
	}
	
	private void OnEnable()
	{
		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event += on_clan_emblem_clicked_listener;
		
		// The default is applied only while Value is unset, so later enables keep the chosen
		// emblem.
		if (this.Value == null)
		{
			this.set_value(MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems.FirstOrDefault((ClanEmblem x) => x.ID == this.m_default));
		}
	}
	
	private void OnDisable()
	{
		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event -= on_clan_emblem_clicked_listener;
	}
	
	private void on_clan_emblem_clicked_listener(ClanEmblem emblem)
	{
		this.set_value(emblem);
	}
}
