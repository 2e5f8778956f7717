using UnityEngine;

/// <summary>
/// Static helpers for NGUI tweens, labels, particles, animations and widget parenting.
/// </summary>
public static class UIHelper
{
	#region Tweens

	/// <summary>
	/// Plays the tween forward or in reverse and returns the seconds until it ends. Without animate
	/// it jumps straight to the end of that direction and 0 is returned.
	/// </summary>
	public static float play_tween(UITweener tween, bool forward = true, bool animate = true)
	{
		if (tween == null)
		{
			return 0f;
		}

		if (!animate)
		{
			set_tween_factor(tween, forward ? 1f : 0f);
			return 0f;
		}

		tween.Play(forward);
		return tween.delay + tween.duration;
	}

	/// <summary>
	/// Plays every tween; playing forward with resetIfForward restarts each from its beginning.
	/// Returns the tween that ends last, or null when there is none.
	/// </summary>
	public static UITweener play_tweens(this UITweener[] tweens, bool playForward = true, bool resetIfForward = false)
	{
		UITweener longest = null;
		if (tweens == null)
		{
			return longest;
		}

		for (int i = 0; i < tweens.Length; ++i)
		{
			UITweener tween = tweens[i];
			if (tween == null)
			{
				continue;
			}

			if (playForward && resetIfForward)
			{
				tween.Play(true);
				tween.ResetToBeginning();
			}
			tween.Play(playForward);

			if (longest == null || tween.delay + tween.duration > longest.delay + longest.duration)
			{
				longest = tween;
			}
		}
		return longest;
	}

	/// <summary>
	/// Stops the tween at its start, or at its end with to_end.
	/// </summary>
	public static void reset_tween(UITweener tween, bool to_end = false)
	{
		if (tween != null)
		{
			set_tween_factor(tween, to_end ? 1f : 0f);
		}
	}

	public static void reset_tweens(this UITweener[] tweens, bool to_end = false)
	{
		if (tweens == null)
		{
			return;
		}

		for (int i = 0; i < tweens.Length; ++i)
		{
			reset_tween(tweens[i], to_end);
		}
	}

	public static void stop_tween_and_reset_to_zero(UITweener tween)
	{
		reset_tween(tween, false);
	}

	/// <summary>
	/// Seconds until the last of the tweens ends.
	/// </summary>
	public static float get_tween_duration(UITweener[] tweens)
	{
		float duration = 0f;
		if (tweens == null)
		{
			return duration;
		}

		for (int i = 0; i < tweens.Length; ++i)
		{
			if (tweens[i] != null)
			{
				duration = Mathf.Max(duration, tweens[i].delay + tweens[i].duration);
			}
		}
		return duration;
	}

	/// <summary>
	/// Turns the target from one set of euler angles to another over the duration.
	/// </summary>
	public static TweenRotation begin_rotation(Component target, float duration, Vector3 from, Vector3 to)
	{
		TweenRotation tween = TweenRotation.Begin(target.gameObject, duration, Quaternion.Euler(to));
		tween.from = from;
		tween.to = to;
		return tween;
	}

	private static void set_tween_factor(UITweener tween, float factor)
	{
		tween.tweenFactor = factor;
		tween.Sample(factor, true);
		tween.enabled = false;
	}

	#endregion

	#region Labels

	public static void set_text(UILabel[] labels, string text)
	{
		if (labels == null)
		{
			return;
		}

		for (int i = 0; i < labels.Length; ++i)
		{
			if (labels[i] != null)
			{
				labels[i].text = text;
			}
		}
	}

	#endregion

	#region Particles, Animations

	/// <summary>
	/// Plays every system and returns the longest duration, as the systems do not end by themselves.
	/// </summary>
	public static float play_particles(ParticleSystem[] particle_systems)
	{
		float duration = 0f;
		if (particle_systems == null)
		{
			return duration;
		}

		for (int i = 0; i < particle_systems.Length; ++i)
		{
			if (particle_systems[i] != null)
			{
				particle_systems[i].Play();
				duration = Mathf.Max(duration, particle_systems[i].duration);
			}
		}
		return duration;
	}

	/// <summary>
	/// Stops every system; clear also removes the particles already emitted.
	/// </summary>
	public static void stop_particles(ParticleSystem[] particle_systems, bool clear = false)
	{
		if (particle_systems == null)
		{
			return;
		}

		for (int i = 0; i < particle_systems.Length; ++i)
		{
			if (particle_systems[i] == null)
			{
				continue;
			}

			particle_systems[i].Stop();
			if (clear)
			{
				particle_systems[i].Clear();
			}
		}
	}

	/// <summary>
	/// Plays the clip and returns its length.
	/// </summary>
	public static float play_animation(Animation animation, AnimationClip clip)
	{
		animation.Play(clip.name);
		return clip.length;
	}

	/// <summary>
	/// Puts the animation back to the first frame of the clip (its default clip when none is named).
	/// </summary>
	public static void reset(Animation animation, string clip_name = null)
	{
		string name = clip_name ?? animation.clip.name;
		animation.Play(name);
		animation[name].time = 0f;
		animation.Sample();
		animation.Stop();
	}

	#endregion

	#region Widgets

	/// <summary>
	/// Moves the widget under the new parent, keeping its world position; reset_transform then zeroes
	/// its local position and rotation and sets its scale to one.
	/// </summary>
	public static void reparent(Component widget, Transform parent, bool reset_transform = true)
	{
		widget.transform.parent = parent;
		if (reset_transform)
		{
			GameHelper.reset_locals(widget.transform);
		}
	}

	/// <summary>
	/// Creates the widget from the pool under the attach point.
	/// </summary>
	public static GameObject attach_widget(ResourceID widget_id, Transform attach_point)
	{
		return ResourceManager.create(widget_id, attach_point);
	}

	#endregion
}
