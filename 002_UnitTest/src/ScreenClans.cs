/*
 * Clan hub screen that, once ClanManager reports it is set up, shows one of three panels: locked,
 * in a clan, or without a clan. For an unlocked player without a clan, it also fills a
 * recommended-clans list. Showing the screen starts a coroutine that waits for setup before
 * reading clan state. Recommended and search results both reach the same listener, which rebuilds
 * that list. Search sends the typed phrase and the advanced widgets' values to ClanManager, and
 * create swaps this screen for ScreenClansCreate.
 */
using UnityEngine;
using System.Collections;

public class ScreenClans : ScreenBase {
	//====================================
	// Variables
	//====================================
	[SerializeField] private UIInput						m_input_clan_search_phrase;

	[SerializeField] private GameObject						m_parent_advanced_search;
	[SerializeField] private GameObject						m_parent_clans_locked;
	[SerializeField] private GameObject						m_parent_clans_unlocked;
	[SerializeField] private GameObject						m_parent_clans_unlocked_no_clan;

	[SerializeField] private UIScrollableBase				m_scrollable_base_recommended_clans;

	[SerializeField] private WidgetClanSettingRegion		m_widget_setting_region;
	[SerializeField] private WidgetClanSettingTrophy		m_widget_setting_trophy;
	[SerializeField] private WidgetClanSettingMemberCount	m_widget_setting_member_count_max;
	[SerializeField] private WidgetClanSettingMemberCount	m_widget_setting_member_count_min;
	[SerializeField] private WidgetClanSettingJoinableClans	m_widget_setting_joinable_clans;

	//====================================
	// Unity
	//====================================
	protected override void Awake() {
		base.Awake();

		// The recommended list is bound to this screen once here, and every later rebuild on show
		// or on results depends on that setup.
		m_scrollable_base_recommended_clans.setup(this);
	}

	//====================================
	// ScreenClans
	//====================================
	public void on_create_click() {
		dismiss();

		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenClansCreate>().show();
	}

	public void on_search_click() {
		// The region filter is sent only once region data has loaded. Until then null goes in its
		// place, so a search can run before the locations arrive.
		MonoBehaviourSingleton<ClanManager>.Instance.search_clan(m_input_clan_search_phrase.value,
																 m_widget_setting_trophy.Value,
																 MonoBehaviourSingleton<ClanManager>.Instance.IsClanRegionDataLoaded ? m_widget_setting_region.Value : null,
																 m_widget_setting_member_count_min.Value,
																 m_widget_setting_member_count_max.Value,
																 m_widget_setting_joinable_clans.Value);
	}

	public void on_hide_advanced_search_click() {
		NGUITools.SetActive(m_parent_advanced_search, false);
	}

	public void on_show_advanced_search_click() {
		NGUITools.SetActive(m_parent_advanced_search, true);
	}

	/*==================================
	/* Screen
	/*==================================*/
	protected override void on_show_start() {
		base.on_show_start();

		// Locations are requested only for an unlocked player with no clan, the state in which the
		// search panel is shown.
		if(!MonoBehaviourSingleton<ClanManager>.Instance.IsLocked && !MonoBehaviourSingleton<ClanManager>.Instance.HasClan) {
			MonoBehaviourSingleton<ClanManager>.Instance.load_clan_locations();
		}

		// Rebuilt with no data, so the list starts empty until results arrive. The advanced search
		// panel is also hidden again on each show.
		m_scrollable_base_recommended_clans.rebuild();
		NGUITools.SetActive(m_parent_advanced_search, false);

		StartCoroutine(on_show_start_coroutine());
	}

	private IEnumerator on_show_start_coroutine() {
		// Waits frame by frame until ClanManager is set up, because the panel choice and the
		// recommendation request below read its state.
		yield return new WaitUntil(() => {
			return MonoBehaviourSingleton<ClanManager>.Instance.IsSetup;
		});

		refresh_state();

		if(!MonoBehaviourSingleton<ClanManager>.Instance.IsLocked && MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan == null) {
			// The listener is taken off before it is added on every qualifying show, so repeated
			// shows keep a single subscription to each event.
			ClanManager.on_clans_recommended_finished_event -= on_clans_recommended_finished_listener;
			ClanManager.on_clans_recommended_finished_event += on_clans_recommended_finished_listener;
			// Search results go to the same listener as recommendations, so a finished search
			// replaces the recommended list in place.
			ClanManager.on_clans_search_finished_event -= on_clans_recommended_finished_listener;
			ClanManager.on_clans_search_finished_event += on_clans_recommended_finished_listener;
			MonoBehaviourSingleton<ClanManager>.Instance.get_recommended_clans();
		}
	}

	private void refresh_state() {
		// Exactly one panel ends up active: the locked panel when IsLocked, otherwise the clan
		// panel when HasClan, otherwise the no-clan panel.
		NGUITools.SetActive(m_parent_clans_locked, MonoBehaviourSingleton<ClanManager>.Instance.IsLocked);
		NGUITools.SetActive(m_parent_clans_unlocked, !MonoBehaviourSingleton<ClanManager>.Instance.IsLocked && MonoBehaviourSingleton<ClanManager>.Instance.HasClan);
		NGUITools.SetActive(m_parent_clans_unlocked_no_clan, !MonoBehaviourSingleton<ClanManager>.Instance.IsLocked && !MonoBehaviourSingleton<ClanManager>.Instance.HasClan);
	}

	private void on_clans_recommended_finished_listener(Clan[] clans) {
		m_scrollable_base_recommended_clans.rebuild(clans);
	}
}
