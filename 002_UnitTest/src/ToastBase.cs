/*
 * Base for slide-in toasts. show and dismiss play tween sets and mark the toast as tweening, then
 * schedule a finish callback after the active tween's duration plus delay. The finish callbacks
 * raise static events for other code to hear. Derived toasts usually start waiting_coroutine when
 * the show tweens finish. The coroutine counts m_remaining_wait down in steps of at most half a
 * second while is_relevant holds, calls on_wait after each step, then dismisses. Priority comes
 * from fetch_priority and is refreshed on setup, Awake and dismiss.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Diagnostics;
using Object = UnityEngine.Object;

public abstract class ToastBase : MonoBehaviour
{
	/// <summary>
	/// Defaults to Invalid, which editor_validate treats like any side that is not Left (max sort
	/// order 10).
	/// </summary>
	[SerializeField, HideInInspector] private Toaster.Side m_side = Toaster.Side.Invalid;
	/// <summary>
	/// Filled by editor_validate from the editor sort order, never set by hand.
	/// </summary>
	[SerializeField, HideInInspector] private int m_priority = 0;
	[SerializeField] private int m_editor_sort_order = 0;
	[SerializeField] private bool m_ignore_cooldown = false;
	[SerializeField] private bool m_dismiss_by_popup = true;
	[SerializeField] private bool m_dismiss_on_click = true;
	[SerializeField] protected float m_wait_duration;
	[SerializeField] protected UITweener[] m_tweens_show = null;
	[SerializeField] protected UITweener[] m_tweens_dismiss = null;
	public static event Action<ToastBase> on_show_tweens_finished_event;
	public static event Action<ToastBase> on_dismiss_tweens_finished_event;
	public static event Action<ToastBase> on_toast_click_event;
	protected Transform m_transform;
	protected float m_remaining_wait = 0.0f;
	public int Priority { get; private set; }
	public string ClassName { get; private set; }
	public bool IsTweening { get; private set; }
	public bool DismissByPopup { get { return m_dismiss_by_popup; } }
	public bool IgnoreCooldown { get { return m_ignore_cooldown; } }
	public float RemainingWait { get { return m_remaining_wait; } }
	public Toaster.Side Side { get { return m_side; } }

	/// <summary>
	/// Calls compile in only when DEBUG or UNITY_EDITOR is defined. A lower sort order gives a
	/// higher priority. A Left toast with sort order 5 is clamped to 3 and gets priority 0. A right
	/// toast with sort order 2 gets priority 8.
	/// </summary>
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void editor_validate()
	{
		int max_sort_order = m_side == Toaster.Side.Left ? 3 : 10;
		m_editor_sort_order = Mathf.Clamp(m_editor_sort_order, 0, max_sort_order);
		m_priority = max_sort_order - m_editor_sort_order;
	}

	public virtual void setup()
	{
		add_listeners();
		// Refreshed after listeners are added, because derived fetch_priority may read values that
		// are only set up by then.
		Priority = fetch_priority();
	}

	public virtual void show()
	{
		// Stops a running wait countdown so a toast shown again starts fresh.
		StopAllCoroutines();
		NGUITools.SetActive(gameObject, true);
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.UIToastSlide);
		UITweener active_tween = UIHelper.play_tweens(m_tweens_show, true, !IsTweening);

		// With no active tween, IsTweening stays as it was and no finish callback is scheduled.
		// Example: a tween with duration 0.3 and delay 0.2 finishes after 0.5 s.
		if (active_tween != null)
		{
			IsTweening = true;
			GameHelper.wait_to_call(this, on_show_tweens_finished, active_tween.duration + active_tween.delay, false);
		}
	}

	public virtual void dismiss()
	{
		StopAllCoroutines();
		// Re-reading the priority undoes any set_to_ultra_priority boost.
		Priority = fetch_priority();
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.UIToastSlide);
		// Cleared so is_relevant overrides that check the remaining wait stop treating this toast
		// as active.
		m_remaining_wait = 0.0f;
		UITweener active_tween = UIHelper.play_tweens(m_tweens_dismiss, true, !IsTweening);

		if (active_tween != null)
		{			
			IsTweening = true;
			GameHelper.wait_to_call(this, on_dismiss_tweens_finished, active_tween.duration + active_tween.delay, false);
		}
	}

	public virtual void on_click()
	{
		// A click during a tween does not dismiss, but the click event is still raised.
		if (!IsTweening && m_dismiss_on_click)
		{
			dismiss();
		}

		if (on_toast_click_event != null)
		{
			on_toast_click_event(this);
		}
	}

	public void set_show_tween_delay(float delay)
	{
		// Writes every entry, so the show tween array and its entries must be non-null.
		for (int i = 0; i < m_tweens_show.Length; ++i)
		{
			m_tweens_show[i].delay = delay;
		}
	}

	// Provide factoring for derived types.
	public virtual bool is_relevant()
	{
		return false;
	}

	public void set_to_ultra_priority()
	{
		// Lasts until the next dismiss or setup re-reads fetch_priority.
		Priority = int.MaxValue;
	}

	public virtual void add_listeners()
	{}

	protected virtual int fetch_priority()
	{
		return m_priority;
	}

	protected virtual void on_show_tweens_finished()
	{
		// Snaps each tweened transform to its final pose: locals reset, then a position tween's
		// end point applied. Null entries are skipped.
		for (int i = 0, count = m_tweens_show.Length; i < count; ++i)
		{
			UITweener tween = m_tweens_show[i];

			if (tween == null)
			{
				continue;
			}

			Transform tween_transform = tween.transform;
			GameHelper.reset_locals(tween_transform);
			TweenPosition position_tween = tween as TweenPosition;
			
			if (position_tween != null)
			{
				tween_transform.localPosition = position_tween.to;
			}

			// Tells widgets under the transform to refresh after the direct transform change.
			// Receivers are optional.
			tween_transform.BroadcastMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
		}
		
		IsTweening = false;
		
		if (on_show_tweens_finished_event != null)
		{
			on_show_tweens_finished_event(this);
		}
	}

	protected virtual void on_dismiss_tweens_finished()
	{
		NGUITools.SetActive(gameObject, false);
		IsTweening = false;
		
		if (on_dismiss_tweens_finished_event != null)
		{
			on_dismiss_tweens_finished_event(this);
		}
	}

	protected virtual void on_pause_tweens_finished()
	{
		NGUITools.SetActive(gameObject, false);
	}

	protected IEnumerator waiting_coroutine()
	{
		// Ticks last at most 0.5 s. Example with a wait of 1.2: 0.5 s leaves 0.7, 0.5 s leaves
		// 0.2, then a 0.2 s tick leaves max(0, -0.3) = 0 and the loop ends. Losing relevance
		// zeroes the wait at the next tick.
		while (m_remaining_wait > 0.0f)
		{	
			yield return new WaitForSeconds((float)Math.Min(m_remaining_wait, 0.5f));
			
			if (is_relevant())
			{
				m_remaining_wait = Mathf.Max(0.0f, m_remaining_wait - 0.5f);
			}
			else
			{
				m_remaining_wait = 0.0f;
			}
	
			// on_wait runs after every tick, including the last, when m_remaining_wait is already
			// 0. Derived toasts use that final call to record their dismissal.
			yield return StartCoroutine(on_wait());
		}
		
		dismiss();
	}

	protected virtual IEnumerator on_wait()
	{
		yield break;
	}

	/// <summary>
	/// Each activation starts and ends with IsTweening false, so a toast disabled mid-tween is not
	/// left flagged.
	/// </summary>
	private void OnEnable()
	{
		IsTweening = false;
	}

	private void OnDisable()
	{
		IsTweening = false;
	}

	protected virtual void Awake()
	{
		m_transform = transform;
		// Holds the full runtime type name.
		ClassName = GetType().ToString();
		Priority = fetch_priority();
	}
}
