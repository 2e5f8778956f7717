/*
 * Clan creation form. On show it refreshes the type and trophy widgets and asks ClanManager for
 * clan locations. The create button sends the name, the description and the widgets' values to
 * ClanManager.create_clan.
 */
using UnityEngine;

public class ScreenClansCreate : ScreenBase {
	//====================================
	// Variables
	//====================================
	[SerializeField] private UIInput					m_input_clan_name;
	[SerializeField] private UIInput					m_input_description;

	[SerializeField] private WidgetClanSettingEmblem	m_widget_setting_emblem;
	[SerializeField] private WidgetClanSettingRegion	m_widget_setting_region;
	[SerializeField] private WidgetClanSettingTrophy	m_widget_setting_trophy;
	[SerializeField] private WidgetClanSettingType		m_widget_setting_type;

	//====================================
	// ScreenClansCreate
	//====================================
	public void on_clans_click() {
		dismiss();

		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenClans>().show();
	}

	public void on_clan_emblem_browse_click() {
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanEmblems>().show();
	}

	public void on_create_click() {
		// Creation is skipped without feedback until region data has loaded, since the region
		// widget's value is part of the request.
		if(!MonoBehaviourSingleton<ClanManager>.Instance.IsClanRegionDataLoaded) {
			return;
		}

		MonoBehaviourSingleton<ClanManager>.Instance.create_clan(m_input_clan_name.value, m_input_description.value, m_widget_setting_emblem.Value, m_widget_setting_type.Value, m_widget_setting_trophy.Value, m_widget_setting_region.Value);
	}

	/*==================================
	/* Screen
	/*==================================*/
	protected override void on_show_start() {
		// These refreshes and the locations request run before base.on_show_start rather than
		// after it.
		m_widget_setting_type.refresh();
		m_widget_setting_trophy.refresh();

		MonoBehaviourSingleton<ClanManager>.Instance.load_clan_locations();

		base.on_show_start();
	}
}
