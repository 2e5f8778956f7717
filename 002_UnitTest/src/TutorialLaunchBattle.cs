/*
 * A tutorial step that waits until the player is out of battle on a main screen, the UI is idle
 * and TutorialCardLevelUp is completed, then shows itself. register hooks static tutorial dismiss
 * and heartbeat listeners that re-check those conditions and unhook once they pass. While shown,
 * every popup or screen show or dismiss calls refresh, which points an arrow at the active dismiss
 * control after a delay, or reveals the battle element on the home screen when nothing is left to
 * dismiss. Matchmaking starting completes it.
 */
using UnityEngine;
using System.Collections;

public class TutorialLaunchBattle : TutorialBase
{
public TutorialLaunchBattle()
	{
	}

	[SerializeField] GameObject m_parent_battle;
	[SerializeField] Transform m_parent_dismiss;

	[SerializeField] float m_dismiss_delay = 1.0f;
	Coroutine m_coroutine_show_dismiss_arrow;
	/// <summary>
	/// Built once in Awake from m_dismiss_delay and reused by every arrow coroutine, so changing
	/// m_dismiss_delay after Awake has no effect.
	/// </summary>
	WaitForSeconds m_wait_dismiss_delay;

	public static void register()
	{
		// Already completed means no listeners are added, so the tutorial is never offered again.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialLaunchBattle>())
			return;

		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		refresh();
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
		PopupBase.on_popup_show_event += on_popup_show_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		BattleManager.on_match_making_begin_event -= on_match_making_begin_listener;
		PopupBase.on_popup_show_event -= on_popup_show_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		ScreenBase.on_screen_show_event -= on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
	}

	void on_match_making_begin_listener()
	{
		// Navigation is cleared before complete, since the tutorial ends as soon as matchmaking
		// begins.
		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
		complete();
	}

	void on_popup_show_listener(PopupBase popup)
	{
		refresh();
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		refresh();
	}

	void on_screen_show_listener(ScreenBase screen)
	{
		refresh();
	}

	void on_screen_dismiss_listener(ScreenBase screen)
	{
		refresh();
	}

	void refresh()
	{
		// Stops a pending arrow so it can't appear over a control from a popup or screen that has
		// since changed.
		if (m_coroutine_show_dismiss_arrow != null)
		{
			StopCoroutine(m_coroutine_show_dismiss_arrow);
			m_coroutine_show_dismiss_arrow = null;
		}

		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Home);

		// An active popup takes precedence: its dismiss transform is used, otherwise the current
		// screen's.
		Transform transform_dismiss = MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false)
		                                  ? MonoBehaviourSingleton<PopupManager>.Instance.TransformDismiss
		                                  : MonoBehaviourSingleton<ScreenManager>.Instance.TransformDismiss;

		// Hidden at once; the coroutine shows it again only after the delay.
		NGUITools.SetActive(m_parent_dismiss, false);

		if (transform_dismiss != null)
		{
			m_coroutine_show_dismiss_arrow = StartCoroutine(show_dismiss_arrow_coroutine(transform_dismiss));
		}

		// Shown only when there is nothing to dismiss and the home screen is active.
		NGUITools.SetActive(m_parent_battle, transform_dismiss == null
		                                     && MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>());
	}

	IEnumerator show_dismiss_arrow_coroutine(Transform transform_dismiss)
	{
		yield return m_wait_dismiss_delay;

		NGUITools.SetActive(m_parent_dismiss, true);
		m_parent_dismiss.position = transform_dismiss.position;
		// Clearing the handle means a later refresh won't try to stop a coroutine that already
		// finished.
		m_coroutine_show_dismiss_arrow = null;
	}

	static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		unsubscribe_and_show();
	}

	static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}

	static void unsubscribe_and_show()
	{
		// Each failed check returns with listeners still attached, so the next dismiss or
		// heartbeat retries.
		if (Main.BattleManager.IsInBattle)
			return;

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
			return;

		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_ui_busy())
			return;

		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialCardLevelUp>())
			return;

		// Unsubscribing before show_tutorial keeps later events from showing the tutorial a second
		// time.
		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;

		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialLaunchBattle>();
	}

	protected override void Awake()
	{
		base.Awake();
		m_wait_dismiss_delay = new WaitForSeconds(m_dismiss_delay);
	}
}
