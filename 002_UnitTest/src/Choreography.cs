/*
 * Drives a staged UI flight. Play copies the options into the instance and resets everything; a
 * coroutine then waits out the show delay, starts the sub choreographies and show tweens, and
 * moves the target along the bezier with the path tweens before the land tweens play. Each stage
 * starts the next after its returned tween's delay plus duration, or at once when there is none.
 * Completion and destruction are announced through static events that every instance listens to,
 * so a parent learns when each of its sub choreographies finishes or goes away.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// Plays a sequence of UI events: show tweens, a bezier path with its path tweens, then land tweens. Sub choreographies
/// are played along, and an optional label, icon and attached widget are set up from the options. The choreography is
/// finished once it and all of its sub choreographies are done.
public class Choreography : MonoBehaviour
{
    [SerializeField] protected UITweener[] m_tweens_show = null;
	[SerializeField] protected UITweener[] m_tweens_path = null;
	[SerializeField] protected UITweener[] m_tweens_land = null;

	[SerializeField] protected List<Choreography> m_sub_choreography = null;
	[SerializeField] SoundType m_on_bezier_play_sound = SoundType.Invalid;
	[SerializeField] SoundType m_on_bezier_finish_sound = SoundType.Invalid;

	[SerializeField] protected BezierPath m_bezier = null;

	[SerializeField] protected UILabel m_label = null;
	[SerializeField] protected WidgetIcon2D m_icon = null;

	[SerializeField] protected Transform m_widget_attach = null;
	
	[SerializeField] protected float m_show_delay = 0.0f;
	/// <summary>
	/// Bounds of the random scale multiplier; they are used only when neither bound is 1.0.
	/// </summary>
	[SerializeField] [Range(0.01f, 10.0f)] protected float m_min_scale = 1.0f;
    [SerializeField] [Range(0.01f, 10.0f)] protected float m_max_scale = 1.0f;

    [SerializeField] protected bool m_hide_target_after_land = false;
	[SerializeField] protected bool m_screen_space = false;

	/// <summary>
	/// Maximum random Z rotation in degrees; the sign picks which side of zero the roll falls on.
	/// </summary>
	[SerializeField] [Range(-179, 179)] protected float m_random_rotation = 0.0f;

	protected Transform m_transform = null;

	/// <summary>
	/// Tracks only this instance's own stages; Playing also counts the sub choreographies.
	/// </summary>
	protected bool m_playing = false;
	protected IPoolResource m_widget = null;

	/// <summary>
	/// Per-instance options, reused across plays and reset after finishing.
	/// </summary>
	protected Options m_options = new Options();

	/* delegates */
	protected static event Action<Choreography> on_finished_event;
	/// <summary>
	/// Both events are static, so every living instance receives every other instance's finish and
	/// destroy; each listener filters by its own sub list.
	/// </summary>
	protected static event Action<Choreography> on_destroy_event;

	public class Options
	{
		public Options[] SubOptions = null;

		public BezierPath.Options BezierOptions = new BezierPath.Options();

		public Transform ChoreographyOrigin = null;
		public Vector3 ChoreographyOriginOffset = Vector3.zero;

		public UIAtlas Atlas = null;

		public ResourceID WidgetID = null;

		public string SpriteName = null;
		public string Text = null;

		public float ShowDelay = 0.0f;
		public float Scale = 1.0f;

		public bool HideTargetAfterLand = false;
		public bool ScreenSpace = false;
        public bool DestroyOnFinish = false;

		public Options()
		{
		}

		public Options(Options other)
		{
			copy(other);
		}

		/// <summary>
		/// Sub options are cloned into new objects rather than shared, and bezier options go
		/// through their own copy. Copying an object onto itself returns at once, which lets play
		/// pass m_options back in without losing anything.
		/// </summary>
		public void copy(Options other)
		{
			if (other == this)
			{
				return;
			}

            BezierOptions.copy(other.BezierOptions);

            ChoreographyOrigin          = other.ChoreographyOrigin;
			ChoreographyOriginOffset    = other.ChoreographyOriginOffset;

			Atlas                       = other.Atlas;

			WidgetID                    = other.WidgetID;

			SpriteName                  = other.SpriteName;
			Text                        = other.Text;

			ShowDelay                   = other.ShowDelay;
			HideTargetAfterLand         = other.HideTargetAfterLand;
			ScreenSpace                 = other.ScreenSpace;
            DestroyOnFinish             = other.DestroyOnFinish;
			Scale                       = other.Scale;

			if (other.SubOptions == null)
			{
				return;
			}

			int sub_options_length = other.SubOptions.Length;
			SubOptions = new Options[sub_options_length];
			for (int i = 0; i < sub_options_length; ++i)
			{
				SubOptions[i] = new Options(other.SubOptions[i]);
			}
		}
		
		public void reset()
		{
            BezierOptions.reset();

            SubOptions                  = null;
			ChoreographyOrigin          = null;
			ChoreographyOriginOffset    = Vector3.zero;

			Atlas                       = null;

			WidgetID                    = null;

			SpriteName                  = null;
			Text                        = null;
			
			ShowDelay                   = 0.0f;
			HideTargetAfterLand         = false;
			ScreenSpace                 = false;
            DestroyOnFinish             = false;
			Scale                       = 1.0f;
		}
	}

	/// <summary>
	/// True while this instance or, recursively, any of its sub choreographies is still playing.
	/// </summary>
	public bool Playing
	{
		get
		{
			if (m_sub_choreography != null)
            {
                for (int i = 0, list_length = m_sub_choreography.Count; i < list_length; ++i)
				{
					if (m_sub_choreography[i].Playing)
					{
						return true;
					}
				}
			}
			return m_playing;
		}
	}

	public BezierPath BezierPath
	{
		get
		{
			return m_bezier;
		}
		set
		{
			m_bezier = value;
		}
	}

    public void play()
    {
        play(m_options);
    }

    /// <summary>
    /// Resets the options before adding the listener; the following play copies m_options onto
    /// itself, which copy skips, so the listener stays attached.
    /// </summary>
    public virtual void play(Action on_bezier_finished_listener)
    {
        m_options.reset();
        m_options.BezierOptions.OnFinishedEvent += on_bezier_finished_listener;
        play(m_options);
    }

    public virtual void play(BezierPath.Options bezier_options)
    {
        m_options.reset();
        m_options.BezierOptions.copy(bezier_options);
        play(m_options);
    }

    /// <summary>
    /// The object is activated before StartCoroutine, because Unity cannot start a coroutine on an
    /// inactive GameObject.
    /// </summary>
    public virtual void play(Options options)
	{
        m_playing = true;
        gameObject.SetActive(true);

        reset_to_begining(options);
        StartCoroutine(wait_to_show_coroutine());
	}

	public void reset_to_begining()
	{
		m_options.reset();
		reset_to_begining(m_options);
	}

	public void reset_to_begining(Options options)
	{
		// keep a copy of the options on this instance
		m_options.copy(options);

        // Only world-space choreographies with an origin are moved. The origin plus offset is
        // projected to the screen by the UI camera if it sits on the UI layer, otherwise by the
        // main camera, then unprojected through the UI camera. The Vector2 cast drops z, so the
        // position lands at z 0.
        if (!m_options.ScreenSpace && !m_screen_space && m_options.ChoreographyOrigin != null)
		{
            Vector3 origin = Vector3.zero;
            if (m_options.ChoreographyOrigin.gameObject.layer == LayerDefinitions.UI)
            {
                origin = UIManager.Camera2D.WorldToScreenPoint(m_options.ChoreographyOrigin.position + m_options.ChoreographyOriginOffset);
            }
            else
            {
                origin = Main.Camera.WorldToScreenPoint(m_options.ChoreographyOrigin.position + m_options.ChoreographyOriginOffset);
            }
            
			gameObject.transform.position = (Vector2)UIManager.Camera2D.ScreenToWorldPoint(origin);
		}

        if (m_label != null)
        {
            // An empty text hides the label through its alpha rather than by deactivating it.
            if (!String.IsNullOrEmpty(m_options.Text))
            {
                m_label.text = m_options.Text;
                m_label.alpha = 1.0f;
            }
            else
            {
                m_label.alpha = 0.0f;
            }
        }

		if (m_icon != null)
		{
			m_icon.change_sprite(m_options.SpriteName, m_options.Atlas);
			m_icon.Sprite.alpha = 1.0f;
		}

		if (m_widget_attach != null)
		{
			// The attached widget is kept so it can be returned to the pool in on_finished or
			// OnDestroy.
			GameObject gui_object = UIHelper.attach_widget(m_options.WidgetID, m_widget_attach);
			m_widget = gui_object.GetComponent<IPoolResource>();
			NGUITools.SetActive(gui_object, true);
		}

		// Land, path and show tweens are rewound so that a replay starts from their first frame.
		if (m_tweens_land != null)
		{
			for (int i = 0, tween_count = m_tweens_land.Length; i < tween_count; ++i)
			{
				m_tweens_land[i].ResetToBeginning();
			}
		}

		if (m_tweens_path != null)
		{
			for (int i = 0, tween_count = m_tweens_path.Length; i < tween_count; ++i)
			{
				m_tweens_path[i].ResetToBeginning();
			}
		}

		if (m_tweens_show != null)
		{
			for (int i = 0, tween_count = m_tweens_show.Length; i < tween_count; ++i)
			{
				m_tweens_show[i].ResetToBeginning();
			}
		}

        m_bezier.reset_to_beginning(m_options.BezierOptions);

		// Any positive delay, from the options or the component, hides the target until on_show
		// runs after the wait.
		if (m_options.ShowDelay > 0.0f ||
			m_show_delay > 0.0f)
		{
			m_bezier.Target.gameObject.SetActive(false);
		}

		// Example: m_random_rotation of -40 rolls the target by a random angle in [-40, 0] about
		// Z, added to its current rotation.
		if (m_random_rotation != 0.0f)
		{
			m_bezier.Target.transform.Rotate(0.0f,
                                             0.0f,
                                             m_random_rotation < 0.0f ? UnityEngine.Random.Range(m_random_rotation, 0.0f)
			                                                               : UnityEngine.Random.Range(0.0f, m_random_rotation));
		}
        float scale = options.Scale;
        // Example: Scale 2 with bounds 0.5 and 1.5 gives a uniform scale between 1 and 3; if
        // either bound is 1.0, the scale is Scale unchanged.
        if (m_min_scale != 1.0f && m_max_scale != 1.0f)
        {
           scale *= UnityEngine.Random.Range(m_min_scale, m_max_scale);
        }
		m_bezier.Target.transform.localScale = Vector3.one * scale;
	}

	/// <summary>
	/// Sums the effective show delay, the show and land tween durations and the bezier duration;
	/// path tweens are not added because they start together with the bezier. Example: delay 0.5,
	/// show 0.3, land 0.2 and bezier 1.0 give 2.0 seconds.
	/// </summary>
	public float calculate_duration(Options options)
	{
		// A positive option delay overrides the component's delay; zero or less falls back to the
		// component's value.
		float duration = options.ShowDelay > 0.0f ? options.ShowDelay
		                                              : m_show_delay;

		duration += UIHelper.get_tween_duration(m_tweens_show);
		duration += UIHelper.get_tween_duration(m_tweens_land);
		duration += m_bezier.Duration;
		
		return duration;
	}
	
    protected virtual void Awake()
	{
		m_transform = transform;
		set_listeners();
	}

    protected virtual void set_listeners()
	{
		on_finished_event += on_finished_listener;
		on_destroy_event += on_destroy_listener;
	}

	protected virtual void remove_listeners()
	{
		on_finished_event -= on_finished_listener;
		on_destroy_event -= on_destroy_listener;
	}

    protected virtual void on_show()
    {
        if (!m_bezier.Target.gameObject.activeSelf)
        {
            m_bezier.Target.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the own flag first, then stops if any sub choreography is still playing;
    /// on_finished_listener calls this again as each sub finishes. Only the call that gets past
    /// this check raises the static finish event, returns the widget, honors DestroyOnFinish,
    /// resets the options and returns true.
    /// </summary>
    protected virtual bool on_finished()
    {
        m_playing = false;
        if (Playing)
        {
            return false;
        }

        if (on_finished_event != null)
        {
            on_finished_event(this);
        }

        if (m_widget != null)
        {
            m_widget.return_to_pool();
            m_widget = null;
        }

        if (m_options.DestroyOnFinish)
        {
            Destroy(gameObject);
        }

        // The reset comes last because the DestroyOnFinish check above still reads the options.
        m_options.reset();

        return true;
    }

    IEnumerator wait_to_show_coroutine()
    {
        yield return new WaitForSeconds(m_options.ShowDelay > 0.0f ? m_options.ShowDelay
                                                                   : m_show_delay);
        on_show();

        // play sub choreographies with their own options
        if (m_sub_choreography != null)
        {
            for (int i = 0; i < m_sub_choreography.Count; ++i)
            {
                // Sub i plays SubOptions[i] when that entry exists, otherwise it plays fresh
                // default options.
                Options sub_params = m_options.SubOptions != null && i < m_options.SubOptions.Length
                                                                  ? m_options.SubOptions[i]
                                                                  : new Options();
                m_sub_choreography[i].play(sub_params);
            }
        }

        // The path starts after the returned tween's delay plus duration, or immediately when no
        // show tween is returned.
        UITweener final_tween = UIHelper.play_tweens(m_tweens_show);
        if (final_tween != null)
        {
            GameHelper.wait_to_call(this, play_path, final_tween.delay + final_tween.duration, false);
        }
        else
        {
            play_path();
        }
    }

    void play_path()
    {
        m_options.BezierOptions.OnFinishedEvent += on_bezier_finished;

        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_on_bezier_play_sound);
        m_bezier.play(m_options.BezierOptions);
        UIHelper.play_tweens(m_tweens_path);

        if (m_random_rotation != 0.0f)
        {
            // With random rotation, begin_rotation receives the target's current angles and zero,
            // over the bezier's duration.
            UIHelper.begin_rotation(m_bezier.Target, m_bezier.Duration, m_bezier.Target.transform.localRotation.eulerAngles, Vector3.zero);
        }
    }

    void on_bezier_finished()
    {
        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_on_bezier_finish_sound);
        // With no land tween returned, the choreography finishes directly and skips the
        // hide-after-land step in on_land_finished.
        UITweener final_tween = UIHelper.play_tweens(m_tweens_land);
        if (final_tween != null)
        {
            GameHelper.wait_to_call(this, on_land_finished, final_tween.delay + final_tween.duration, false);
        }
        else
        {
            on_finished();
        }
    }

    void on_land_finished()
    {
        if (m_hide_target_after_land || m_options.HideTargetAfterLand)
        {
            m_bezier.Target.gameObject.SetActive(false);
        }
        on_finished();
    }

    void on_finished_listener(Choreography choreography)
	{
		// Ignores events while this instance's own stages are still running or its object is
		// inactive.
		if (m_playing 
		    || !gameObject.activeSelf)
		{
			return;
		}

		// Each sub that finishes reruns on_finished, which succeeds only once no sub is playing.
		if (m_sub_choreography != null &&
            m_sub_choreography.Contains(choreography))
		{
			on_finished();
		}
	}

	void on_destroy_listener(Choreography choreography)
	{
		// Dropping destroyed subs keeps Playing from reading them.
		if (m_sub_choreography != null &&
            m_sub_choreography.Contains(choreography))
		{
			m_sub_choreography.Remove(choreography);
		}
	}

    void OnDestroy()
	{
		remove_listeners();
		if (m_widget != null)
		{
			m_widget.return_to_pool();
			m_widget = null;
		}

		// Raised after cleanup so that parents remove this instance from their sub lists.
		if (on_destroy_event != null)
		{
			on_destroy_event(this);
		}
	}
}
