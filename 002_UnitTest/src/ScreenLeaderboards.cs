/*
 * Leaderboard screen with four views, held in m_state and formed by two choices: clans or players,
 * and global or local. Each tab click moves to the matching state. refresh then shows the matching
 * display, sets button availability and rebuilds the matching list from LeaderboardManager's
 * current data. On show, unless locked, both lists are emptied and fresh data is requested. The
 * data-set event then calls refresh to fill the list for the current state.
 */
using UnityEngine;

public class ScreenLeaderboards : ScreenBase {
	//====================================
	// Private
	//====================================
	private enum State {
		GlobalClan,
		GlobalPlayer,
		LocalClan,
		LocalPlayer,
	}
	//====================================
	// Variables
	//====================================
	public static bool IsLocked		{ get; set; }
	
	[SerializeField] private UIButton						m_button_clans;
	[SerializeField] private UIButton						m_button_global;
	[SerializeField] private UIButton						m_button_local;
	[SerializeField] private UIButton						m_button_players;

	[SerializeField] private GameObject[] 					m_display_global;
	[SerializeField] private GameObject[] 					m_display_local;

	[SerializeField] private GameObject						m_parent_locked;
	[SerializeField] private GameObject						m_parent_unlocked;

	[SerializeField] private UIScrollableBase				m_scrollable_base_clans;
	[SerializeField] private UIScrollableBase				m_scrollable_base_players;

	/// <summary>
	/// Serialized, so the starting view comes from the inspector. It is not reset on show, so the
	/// last view chosen remains.
	/// </summary>
	[SerializeField] private State							m_state;

	//====================================
	// Unity
	//====================================
	protected override void Awake() {
		base.Awake();

		m_scrollable_base_clans.setup(this);
		m_scrollable_base_players.setup(this);
	}

	//====================================
	// ScreenLeaderboards
	//====================================
	public void on_clans_click() {
		// From GlobalPlayer this goes to GlobalClan, and from any other state to LocalClan.
		// refresh marks this button available only in the two player states.
		if(m_state == State.GlobalPlayer) {
			m_state = State.GlobalClan;
		} else {
			m_state = State.LocalClan;
		}

		refresh();
	}

	public void on_players_click() {
		// From GlobalClan this goes to GlobalPlayer, and from any other state to LocalPlayer.
		if(m_state == State.GlobalClan) {
			m_state = State.GlobalPlayer;
		} else {
			m_state = State.LocalPlayer;
		}

		refresh();
	}

	public void on_global_click() {
		// From LocalClan this goes to GlobalClan, and from any other state to GlobalPlayer.
		if(m_state == State.LocalClan) {
			m_state = State.GlobalClan;
		} else {
			m_state = State.GlobalPlayer;
		}

		refresh();
	}

	public void on_local_click() {
		// From GlobalClan this goes to LocalClan, and from any other state to LocalPlayer.
		if(m_state == State.GlobalClan) {
			m_state = State.LocalClan;
		} else {
			m_state = State.LocalPlayer;
		}

		refresh();
	}

	/*==================================
	/* Screen
	/*==================================*/
	override protected void on_show_start() {
		base.on_show_start();

		NGUITools.SetActive(m_parent_locked, IsLocked);
		NGUITools.SetActive(m_parent_unlocked, !IsLocked);

		if(!IsLocked) {
			// Rebuilt empty so old rows are cleared until the data-set event calls refresh with
			// new results.
			m_scrollable_base_clans.rebuild();
			m_scrollable_base_players.rebuild();

			MonoBehaviourSingleton<LeaderboardManager>.Instance.refresh_data();
		}
	}

	private void on_leaderboard_data_set_listener() {
		refresh();
	}

	public override void refresh() {
		base.refresh();

		// Each button is available only for the choice not currently shown. Example: in LocalClan
		// the players and global buttons are available, and the clans and local ones are not.
		bool is_local = (m_state == State.LocalClan || m_state == State.LocalPlayer);
		NGUITools.SetActive(m_display_global, !is_local);
		NGUITools.SetActive(m_display_local, is_local);

		m_button_clans.IsAvailable = (m_state == State.GlobalPlayer || m_state == State.LocalPlayer);
		m_button_players.IsAvailable = (m_state == State.GlobalClan || m_state == State.LocalClan);

		m_button_global.IsAvailable = is_local;
		m_button_local.IsAvailable = !is_local;

		// Only the list for the current kind stays active, and only that list is rebuilt from the
		// manager's data below.
		m_scrollable_base_clans.gameObject.SetActive(m_state == State.GlobalClan || m_state == State.LocalClan);
		m_scrollable_base_players.gameObject.SetActive(m_state == State.GlobalPlayer || m_state == State.LocalPlayer);

		if(m_state == State.GlobalClan) {
			m_scrollable_base_clans.rebuild(MonoBehaviourSingleton<LeaderboardManager>.Instance.GlobalClans);
		} else if(m_state == State.GlobalPlayer) {
			m_scrollable_base_players.rebuild(MonoBehaviourSingleton<LeaderboardManager>.Instance.GlobalPlayers);
		} else if(m_state == State.LocalClan) {
			m_scrollable_base_clans.rebuild(MonoBehaviourSingleton<LeaderboardManager>.Instance.LocalClans);
		} else if(m_state == State.LocalPlayer) {
			m_scrollable_base_players.rebuild(MonoBehaviourSingleton<LeaderboardManager>.Instance.LocalPlayers);
		}
	}
	
	/*==================================
	/* ScreenBase
	/*==================================*/
	override public bool navigate_backwards() {
		// Returns true only while input is enabled.
		return !InputDisabled;
	}

	/*==================================
	/* Screen
	/*==================================*/
	override protected void add_listeners() {
		base.add_listeners();

		LeaderboardManager.on_leaderboard_data_set_event += on_leaderboard_data_set_listener;
	}

	override protected void remove_listeners() {
		base.remove_listeners();

		LeaderboardManager.on_leaderboard_data_set_event -= on_leaderboard_data_set_listener;
	}
}
