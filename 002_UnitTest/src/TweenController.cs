using UnityEngine;

/// <summary>
/// Plays its tweens, all or a range of them by index, and tells how long they take.
/// </summary>
public class TweenController : MonoBehaviour
{
	[SerializeField]
	private UITweener[] m_tweens = null;

	/// <summary>
	/// Replays all tweens whenever the controller is enabled.
	/// </summary>
	[SerializeField]
	private bool m_play_on_enable = false;

	/// <summary>
	/// Restarts the tweens first to last (-1: to the end) and returns the seconds until the last
	/// of them ends, e.g. play(0, 1) plays tweens 0 and 1.
	/// </summary>
	public float play(int first = 0, int last = -1)
	{
		float duration = 0f;
		if (m_tweens == null)
		{
			return duration;
		}

		if (last < 0 || last >= m_tweens.Length)
		{
			last = m_tweens.Length - 1;
		}

		for (int i = Mathf.Max(first, 0); i <= last; ++i)
		{
			if (m_tweens[i] == null)
			{
				continue;
			}
			UIHelper.reset_tween(m_tweens[i]);
			duration = Mathf.Max(duration, UIHelper.play_tween(m_tweens[i]));
		}
		return duration;
	}

	public float play_index(int index)
	{
		return play(index, index);
	}

	/// <summary>
	/// Stops every tween at its start, or at its end with to_end.
	/// </summary>
	public void reset(bool to_end = false)
	{
		UIHelper.reset_tweens(m_tweens, to_end);
	}

	private void OnEnable()
	{
		if (m_play_on_enable)
		{
			play();
		}
	}
}
