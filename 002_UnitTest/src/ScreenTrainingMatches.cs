/*
 * Runs the training screen. On show it builds one scrollable entry per battle tutorial and opens
 * on the tutorial panel with a completed-count label. The buttons switch to the practice panel or
 * start a practice battle in the chosen arena. Clicking a tutorial entry disables input, starts a
 * tutorial battle connection and subscribes two failure listeners. Input comes back on the first
 * failure, which also removes both listeners.
 */
using System;
using UnityEngine;
using System.Linq;

public class ScreenTrainingMatches : ScreenScrollable
{
	[SerializeField] private UILabel m_label_tutorial_progress;
	[SerializeField] private WidgetArenaSetting m_widget_arena_setting;
	[SerializeField] private WidgetTraining m_widget_practice;
	[SerializeField] private WidgetTraining m_widget_tutorial;

	/// <summary>
	/// Hides the tutorial panel before showing the practice one, so only one panel is visible at a
	/// time.
	/// </summary>
	public void on_practice_click()
	{
		m_widget_tutorial.IsVisible = false;
		m_widget_practice.show_sub_screen();
	}

	public void on_tutorial_click()
	{
		m_widget_practice.IsVisible = false;
		m_widget_tutorial.show_sub_screen();
	}

	public void on_back_click()
	{
		dismiss();
	}

    public void on_practice_battle_click()
    {
        // The arena ID comes from whatever the arena setting widget currently holds.
        Main.BattleManager.find_battle(null, true, m_widget_arena_setting.Value.ID, null, false);
    }

	// ScreenBase overrides.
	protected override void on_show_start()
	{
		base.on_show_start();

		// Not sorting these.
		TutorialGameData[] data = new TutorialGameData[MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount];
		
		// Entries take indexes 0 to count-1, and that index later selects the tutorial battle ID.
		// A count of 0 leaves the list empty.
		for (int i = 0; i < data.Length; ++i)
		{
			data[i] = new TutorialGameData(i);
		}
		
		m_scrollable_base.rebuild(data);
		
		// Every show starts on the tutorial panel, whichever panel was open when the screen last
		// closed.
		m_widget_tutorial.reset_to_end();
		m_widget_tutorial.IsVisible = true;
		m_widget_practice.IsVisible = false;
		
		int total_tutorials = MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount;
		int completed_tutorials = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_beaten_battle_tutorials();
		
		// The label gets beaten and total counts, for example 3 and 5.
		m_label_tutorial_progress.text = Localization.Format("PHRASE_TUTORIALS_COMPLETED", completed_tutorials, total_tutorials);
	}

	/// <summary>
	/// Left empty because the list is built directly in on_show_start.
	/// </summary>
	protected override void fetch_data()
	{
	}

	protected override void add_listeners()
	{		
		base.add_listeners();
		WidgetScrollableTutorialGame.on_tutorial_game_clicked_event += on_tutorial_game_clicked_listener;
	}

	protected override void remove_listeners()
	{		
		base.remove_listeners();
		WidgetScrollableTutorialGame.on_tutorial_game_clicked_event -= on_tutorial_game_clicked_listener;
		// Also drops the connect-failed handler in case the screen closes while a tutorial
		// connection is pending. Removing a handler that is not subscribed does nothing.
		BattleManager.on_tutorial_server_connect_failed_event -= on_tutorial_server_connect_failed_listener;
	}
	
	private void on_tutorial_game_clicked_listener(TutorialGameData data)
	{
		// Input stays disabled from here until on_failed_to_connect runs.
		disable_input(this);
		string tutorial_battle_id = MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id(data.Index);
		Main.BattleManager.connect_to_tutorial_battle(tutorial_battle_id);
		BattleManager.on_tutorial_server_connect_failed_event += on_tutorial_server_connect_failed_listener;
		SocketIOAdapterBase.on_socket_error_event += on_socket_error_listener;
	}

	private void on_socket_error_listener(SocketErrorType error_type)
	{
		on_failed_to_connect();
	}

	private void on_tutorial_server_connect_failed_listener()
	{
		on_failed_to_connect();
	}

	/// <summary>
	/// Both failure paths end here. Unsubscribing both handlers makes one failure re-enable input
	/// once, and it stops a later click from subscribing the handlers twice.
	/// </summary>
	private void on_failed_to_connect()
	{
		BattleManager.on_tutorial_server_connect_failed_event -= on_tutorial_server_connect_failed_listener;
		SocketIOAdapterBase.on_socket_error_event -= on_socket_error_listener;

		enable_input (this);
	}
}
