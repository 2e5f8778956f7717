/*
 * Shows the level-up screen. A static entry point caches the incoming PlayerUpgradingData. It
 * shows the screen at once when server data is loaded, no transition is running and a main screen
 * is visible; otherwise it waits on the screen-show event for a main screen. A shared deferred
 * time can push the show later, in which case a timed callback re-enters try_show. Once shown, the
 * screen plays its animation, whose events call the XP bar update and the health count-up
 * coroutine, and a background tap inside a time window jumps the animation forward. The close
 * button stays unavailable until the count-up ends, and dismissing completes the level-up in
 * PlayerResourceManager.
 */
using UnityEngine;
using System.Collections;

public class ScreenPlayerUpgrading : ScreenBase
{
	#region Cached Data

	/// <summary>
	/// Set by try_show and read by on_show_start and the animation callbacks, so it must hold data
	/// before the screen shows.
	/// </summary>
	public static PlayerUpgradingData s_data = null;

	public static bool HasCachedData { get { return s_data != null; } }

	#endregion

	#region Static Interface

	/// <summary>
	/// Absolute Time.time before which the screen may not appear; it is only ever raised, through
	/// defer_show_absolute.
	/// </summary>
	private static float s_deferred_show_time;

	/// <summary>
	/// The data is cached even when the show is postponed, so a later call replaces the pending
	/// data.
	/// </summary>
	public static void try_show(PlayerUpgradingData data)
	{
		s_data = data;

		if (Main.IsServerDataLoaded &&
			!MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning &&
			MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			try_deferred_show();
		}
		else
		{
			ScreenBase.on_screen_show_event += on_screen_show_listener;
		}
	}

	/// <summary>
	/// Example: at Time.time 10 with time_relative 2, the show is held until at least 12.
	/// </summary>
	public static void defer_show_relative(float time_relative)
	{
		defer_show_absolute(Time.time + time_relative);
	}

	public static void defer_show_absolute(float time_absolute)
	{
		// Max keeps the latest requested time, so an earlier request cannot shorten an existing
		// delay: deferring to 12 and then to 11 leaves 12.
		s_deferred_show_time = Mathf.Max(s_deferred_show_time, time_absolute);
	}

	private static void on_screen_show_listener(ScreenBase screen)
	{
		// A shown screen counts as main if any entry of ScreenManager.MAIN_SCREENS reports it as
		// its reference.
		bool is_main_screen = System.Array.Find(ScreenManager.MAIN_SCREENS, x => x.is_reference(screen)) != null;

		if (Main.IsServerDataLoaded && is_main_screen)
		{
			// Unsubscribes before showing, so later screen shows do not trigger the level-up
			// screen again.
			ScreenBase.on_screen_show_event -= on_screen_show_listener;
			try_deferred_show();
		}
	}

	private static void try_deferred_show()
	{
		// Positive while a deferral is still pending; e.g. a deferred time of 12 at Time.time 10.5
		// gives 1.5 seconds.
		float deferred_time = s_deferred_show_time - Time.time;

		if (deferred_time > 0f)
		{
			// Waits out the remaining time on the ScreenManager instance, then re-runs try_show
			// with whatever data is cached at that moment, so the loading, transition and
			// main-screen checks are repeated.
			GameHelper.wait_to_call(MonoBehaviourSingleton<ScreenManager>.Instance, () => try_show(s_data), deferred_time);
		}
		else
		{
			(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenPlayerUpgrading>() as ScreenPlayerUpgrading).show();
		}
	}

	#endregion

	[SerializeField]
	private UnityEngine.Animation m_animation;

	[SerializeField]
	private UIButton m_button_close;

	[SerializeField]
	private GameObject m_group_clans;

	[SerializeField]
	private GameObject m_group_mana_coin_health_bonus;

	[SerializeField]
	private UILabel m_label_level_up;

	[SerializeField]
	private UILabel m_label_mana_coin_health_bonus;

	[SerializeField]
	private UILabel m_label_mana_coin_health_bonus_increase;

	[SerializeField]
	private UILabel m_label_player_level;

	[SerializeField]
	private UILabel m_label_tower_health;

	[SerializeField]
	private UILabel m_label_tower_health_increase;

	[SerializeField]
	private UILabel m_label_towers_upgraded;

	[SerializeField]
	private ParticleSystem m_particle_system_card;

	[SerializeField]
	private TweenController m_tween_controller_health;

	[SerializeField]
	private TweenController m_tween_controller_mana_coin_health_bonus;

	[SerializeField]
	private WidgetProgressBar m_widget_progress_bar_xp;

	/// <summary>
	/// Skip window in seconds of animation time: a background click only skips while the state's
	/// time lies in this range, as checked by MathHelper.within, and skipping jumps to
	/// m_animation_skip_time.
	/// </summary>
	[SerializeField]
	private float m_animation_unskippable_time = 0.5f;

	[SerializeField]
	private float m_animation_skip_time = 2.1f;

	[SerializeField]
	private float m_health_count_up_delay = 0.5f;

	/// <summary>
	/// Length of the Lerp count-up in display_health_coroutine; it is also subtracted from the
	/// tween length to decide when counting starts.
	/// </summary>
	[SerializeField]
	private float m_tower_health_count_duration;

	/// <summary>
	/// Set once a skip happens; it blocks further skips and ends both waits in
	/// display_health_coroutine early. Reset in on_show_start.
	/// </summary>
	private bool m_is_animation_skipping = false;

	#region Callbacks

	public void on_background_click()
	{
		if (m_is_animation_skipping)
		{
			return;
		}

		float animation_length = m_animation.clip.length;

		foreach (AnimationState animation_state in m_animation)
		{
			float normalized_time = animation_state.normalizedTime;

			// Only the first animation state is examined: it either returns here or skips and
			// returns below.
			if (!MathHelper.within(animation_state.time, m_animation_unskippable_time, m_animation_skip_time))
			{
				return;
			}

			m_is_animation_skipping = true;

			// send all the animation events before the skip time
			float skip_time = animation_length * normalized_time;

			// Replays the events lying between the current position and the skip target by sending
			// each event's string parameter as a message to this object, so callbacks such as the
			// XP and health events are not lost. Example: current 1.0s and target 2.1s: an event
			// at 1.5s fires, while ones at 0.8s or 2.5s do not.
			for (int i = 0; i < m_animation.clip.events.Length; ++i)
			{
				AnimationEvent animation_event = m_animation.clip.events[i];

				if (animation_event.time < skip_time)
				{
					continue;
				}

				if (animation_event.time > m_animation_skip_time)
				{
					continue;
				}

				gameObject.SendMessage(animation_event.stringParameter);
			}
	
			// Finishes the XP bar before the animation state is moved forward.
			m_widget_progress_bar_xp.skip_progress();
			animation_state.time = m_animation_skip_time;
			return;
		}
	}

	public void on_close_button_click()
	{
		this.dismiss();
	}

	public void on_xp_bar_count_animation_event()
	{
		// Sets the bar to the old threshold, which on_show_start made the bar's maximum; when that
		// update ends, on_xp_progress_bar_updated shows the new level.
		m_widget_progress_bar_xp.set_value(s_data.PlayerXpThresholdOld, null, on_xp_progress_bar_updated);
	}

	public void on_xp_progress_bar_updated()
	{
		m_label_player_level.text = s_data.PlayerLevelNew.ToString();
	}

	public void on_display_health_animation_event()
	{
		StartCoroutine(display_health_coroutine(s_data));
	}

	/// <summary>
	/// Shows the old values with their deltas, starts the sparkle and tweens, waits, counts up from
	/// old to new, then writes the new values and enables closing. A skip ends either wait loop at
	/// once, so the final values are still written.
	/// </summary>
	private IEnumerator display_health_coroutine(PlayerUpgradingData data)
	{
		// update towers health
		int delta_tower_health = data.TowerHealthNew - data.TowerHealthOld;
		m_label_tower_health.text = data.TowerHealthOld.ToString();
		m_label_tower_health_increase.text = "+" + delta_tower_health.ToString();

		// update mana coin bonus
		int delta_mana_coin_health_bonus = data.ManaCoinHealthBonusNew - data.ManaCoinHealthBonusOld;
		m_label_mana_coin_health_bonus.text = data.ManaCoinHealthBonusOld.ToString();
		m_label_mana_coin_health_bonus_increase.text = "+" + delta_mana_coin_health_bonus.ToString();

		// sparkle
		m_particle_system_card.Play();

		// Wait before counting is the tween length returned by play() minus the count duration
		// plus the delay. Example: a 2.0s tween, a 1.0s count and a 0.5s delay wait 1.5s.
		float duration = m_tween_controller_health.play() - m_tower_health_count_duration + m_health_count_up_delay;

		// The bonus tween only plays when the bonus changes; the matching reset at the end uses
		// the same condition.
		if (delta_mana_coin_health_bonus != 0)
		{
			m_tween_controller_mana_coin_health_bonus.play();
		}

		float time_start = Time.time;

		while (Time.time - time_start < duration && !m_is_animation_skipping)
		{
			yield return null;
		}

		float t = 0f;
		float start_time = Time.time;
		float count_tower_health = data.TowerHealthOld;
		float count_mana_coin_health_bonus = data.ManaCoinHealthBonusOld;
		
		while (t < 1f && !m_is_animation_skipping)
		{
			// t runs from 0 to 1 over m_tower_health_count_duration, and the labels show floored
			// interpolated values; e.g. old 100 and new 120 at t 0.5 shows 110.
			t = Mathf.Clamp01((Time.time - start_time) / m_tower_health_count_duration);
			count_tower_health = Mathf.Lerp(data.TowerHealthOld, data.TowerHealthNew, t);
			count_mana_coin_health_bonus = Mathf.Lerp(data.ManaCoinHealthBonusOld, data.ManaCoinHealthBonusNew, t);
			m_label_tower_health.text = Mathf.FloorToInt(count_tower_health).ToString();
			m_label_mana_coin_health_bonus.text = Mathf.FloorToInt(count_mana_coin_health_bonus).ToString();
			
			// Steps once per physics update rather than once per frame.
			yield return new WaitForFixedUpdate();
		}

		m_tween_controller_health.reset(true);
		m_tween_controller_mana_coin_health_bonus.reset(delta_mana_coin_health_bonus != 0);

		// set labels to the final data values
		m_label_tower_health.text = data.TowerHealthNew.ToString();
		m_label_mana_coin_health_bonus.text = data.ManaCoinHealthBonusNew.ToString();
		// Closing is only enabled here, after the count-up or a skip, so the final values are on
		// screen first.
		m_button_close.IsAvailable = true;
	}

	#endregion

	#region Base Overrides

	protected override void on_show_start()
	{
		base.on_show_start();

		NGUITools.SetActive(m_group_mana_coin_health_bonus, true);
		NGUITools.SetActive(m_group_clans, false);

		m_tween_controller_health.reset(false);
		m_tween_controller_mana_coin_health_bonus.reset(false);

		// localize labels
		m_label_level_up.text = Localization.Get("LABEL_LEVEL_UP");
		m_label_towers_upgraded.text = Localization.Get("LABEL_TOWERS_UPGRADED");
		// The old level stays visible until the XP bar update finishes.
		m_label_player_level.text = s_data.PlayerLevelOld.ToString();

		// initialize progress bar
		m_widget_progress_bar_xp.populate(0, s_data.PlayerXpThresholdOld, "{0}/" + s_data.PlayerXpThresholdOld.ToString());

		// Reset on each show so a skip from an earlier showing does not carry over.
		m_is_animation_skipping = false;
		m_button_close.IsAvailable = false;

		// play the animation
		UIHelper.reset(m_animation);
		m_animation.Play();
	}

	protected override void on_dismiss_start()
	{
		// Completes the level-up in the resource manager before the base dismissal runs.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.complete_level_up();
		base.on_dismiss_start();
	}

	#endregion
}
