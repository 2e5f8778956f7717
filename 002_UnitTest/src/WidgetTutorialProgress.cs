using System.Collections;
using UnityEngine;

/// <summary>
/// Progress bar of completed battle tutorials plus the name of the next game, with an animated
/// step-up after a win.
/// </summary>
public class WidgetTutorialProgress : MonoBehaviour
{
	[SerializeField] private UILabel m_label_next_game;
	[SerializeField] private WidgetProgressBar m_progress_bar;
    [SerializeField] private UITweener m_tween_progress_bar_glow_on;
	[SerializeField] private UITweener m_tween_progress_bar_glow_off;
	[SerializeField] private UITweener[] m_tweens_progress_bar_pulse;
	[SerializeField] private float m_progress_delay = 1.0f;

	private ParticleSystem m_fx_next_game_pulse;
	private string m_progress_format;
	private UITweener m_tween_next_game;
	private WaitForSeconds m_wait_progress_delay;
	private int m_progress_last_seen;

	public void refresh(bool update_progress)
	{
		int progress_max = MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount;
		int progress = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials();
		// Label format of completed over total, e.g. "{0}/5" showing "3/5".
		m_progress_format = "{0}/" + progress_max;

		NGUITools.SetActive(m_tween_progress_bar_glow_on, false);
		NGUITools.SetActive(m_tween_next_game, false);

		// On an update the bar starts one below the new count and animates up, e.g. 3 completed
		// shows 2 first; otherwise it shows the last count seen.
		int update_value = update_progress ? progress - 1 : m_progress_last_seen;
		// Stored before the bar is drawn so the next non-update refresh shows the current count
		// without animating.
		m_progress_last_seen = progress;
		m_progress_bar.populate(update_value, progress_max, m_progress_format);

		refresh_next_game(update_value);

		// after some delay, bump the progress up and tween
		if (update_progress)
		{
			StartCoroutine(update_progress_coroutine(progress));
		}
	}

	private void refresh_next_game(int progress)
	{
		int total = MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount;

		// there is nothing to do if we are at the end of the game..
		NGUITools.SetActive(m_label_next_game, progress < total);
		// With every tutorial done there is no next game, so the label stays hidden.
		if (progress >= total)
		{
			return;
		}

		// pick a display name
		string key = progress < total - 1 ? StringDefinitions.KEYS_TUTORIAL_BATTLE_NAMES[progress] : "DISPLAY_NAME_TUTORIAL_BATTLE_FINAL";

		m_label_next_game.text = string.IsNullOrEmpty(key) ? string.Empty : Localization.Format(key, progress + 1);
	}

	//--------------------------------------------------------------------------

	private IEnumerator update_progress_coroutine(int progress)
	{
		// The step-up waits for m_progress_delay before anything moves.
		yield return m_wait_progress_delay;

		// wait for the progress bar glow on tween to finish
        NGUITools.SetActive(m_tween_progress_bar_glow_on, true);
	    float delay = UIHelper.play_tween(m_tween_progress_bar_glow_on, true);
		yield return new WaitForSeconds(delay);

		// The bar takes the new value only after the glow-on tween finishes.
		m_progress_bar.set_value(progress, m_progress_format);

		// after some delay, wait for the anim to finish and refresh the tutorial name
		UITweener final_tween = UIHelper.play_tweens(m_tweens_progress_bar_pulse, true);
		if (final_tween != null)
		{
			// Waits for the last pulse tween to finish, counting its start delay as well as its
			// duration.
			yield return new WaitForSeconds(final_tween.delay + final_tween.duration);
		}

		// we want the bar to stay bright for a few seconds while we animate in the new name
        delay = UIHelper.play_tween(m_tween_progress_bar_glow_off, true);
		yield return new WaitForSeconds(delay);
        NGUITools.SetActive(m_tween_progress_bar_glow_on, false);

		// we don't want the name to update until after the "pop in"
		NGUITools.SetActive(m_tween_next_game, true);
        delay = UIHelper.play_tween(m_tween_next_game, true);

		yield return new WaitForSeconds(delay);

		// The new name is set only once the pop-in tween has ended, so the old name never visibly
		// changes.
		refresh_next_game(progress);
		if (m_fx_next_game_pulse != null)
		{
			m_fx_next_game_pulse.Play();
		}

		// wait for the end of bump out anim on the new name
        delay = UIHelper.play_tween(m_tween_next_game, false, false);
		yield return new WaitForSeconds(delay);

		// turn it off
		NGUITools.SetActive(m_tween_next_game, false);
	}

	//--------------------------------------------------------------------------
	// unity messages

	private void Awake()
	{
		// Cached so each progress update reuses one wait object.
		m_wait_progress_delay = new WaitForSeconds(m_progress_delay);
		m_tween_next_game = m_label_next_game.GetComponentInChildren<UITweener>();
		m_fx_next_game_pulse = m_label_next_game.GetComponentInChildren<ParticleSystem>();
		// Starts from the startup count so the first non-update refresh shows where the player
		// began the session.
		m_progress_last_seen = MonoBehaviourSingleton<TutorialManager>.Instance.NumCompletedBattleTutorialsAtStartup;
	}
}
