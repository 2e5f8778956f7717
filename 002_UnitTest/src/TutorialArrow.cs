/*
 * Moves a pointer that presses on an anchor's screen position, optionally slides to a second
 * anchor, releases, and repeats until dismissed or shown again. Awake caches the transform and a
 * wait equal to the press tween's delay plus duration, so it must run before show.
 */
using Velrerio.ChoreographyTools;
using System.Collections;
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{
	[SerializeField]
	private UITweener m_tween_press;

	[SerializeField]
	private float m_drag_duration = 1f;

	private Transform m_transform;

	private WaitForSeconds m_wait_for_tween;

	public void dismiss()
	{
		NGUITools.SetActive(this, false);
	}

	public void show(Transform anchor, Transform drag_anchor = null)
	{
		NGUITools.SetActive(this, true);
		// Stops any earlier loop so that only one coroutine moves the arrow.
		StopAllCoroutines();
		StartCoroutine(press_and_drag_coroutine(anchor, drag_anchor));
	}

	public void show(Transform anchor, float press_delay)
	{
		NGUITools.SetActive(this, true);
		StopAllCoroutines();
		StartCoroutine(press_and_drag_coroutine(anchor, null, press_delay));
	}

	private IEnumerator press_and_drag_coroutine(Transform anchor, Transform drag_anchor, float press_delay = 0f)
	{
		Vector3 start_position = GameHelperVelrerio.screen_position(anchor);
		Vector3 drag_position = ((!(drag_anchor != null)) ? start_position : GameHelperVelrerio.screen_position(drag_anchor));
		// Both positions take the parent's z so the arrow stays on its panel's plane while it
		// slides.
		if (m_transform.parent != null)
		{
			start_position.z = m_transform.parent.position.z;
			drag_position.z = start_position.z;
		}
		while (true)
		{
			// Each cycle snaps back to the start before the press tween plays.
			m_transform.position = start_position;
			UIHelper.play_tween(m_tween_press);
			yield return m_wait_for_tween;
			if (press_delay > 0f)
			{
				yield return new WaitForSeconds(press_delay);
			}
			if (drag_anchor != null)
			{
				float time = 0f;
				float t = 0f;
				// t is elapsed time divided by m_drag_duration; with the default of 1 and
				// 0.02-second frames it grows by 0.02 each frame.
				while (t < 1f)
				{
					m_transform.position = Vector3.Lerp(start_position, drag_position, t);
					time += Time.deltaTime;
					t = time / m_drag_duration;
					yield return null;
				}
			}
			UIHelper.play_tween(m_tween_press, false);
			yield return m_wait_for_tween;
		}
	}

	private void Awake()
	{
		m_transform = base.transform;
		m_wait_for_tween = new WaitForSeconds(m_tween_press.delay + m_tween_press.duration);
	}
}
