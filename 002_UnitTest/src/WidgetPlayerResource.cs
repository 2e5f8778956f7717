/*
 * Shows one player resource amount in an NGUI label, optionally as amount/threshold with a fill
 * bar and a plural resource name. Awake subscribes to the change event for the serialized type.
 * Each change either snaps the display (Setup source) or starts a coroutine that moves
 * m_display_value toward the manager's amount frame by frame. set_widgets renders the value and
 * drives the impact tween and particles. A pause counter freezes the counting. pull_to_foreground
 * and restore_parent move the widget between a foreground panel and its original parent, saving
 * and restoring collider states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WidgetPlayerResource : MonoBehaviour
{
	/// <summary>
	/// Minimum per-second rate magnitude, so counting still moves when the gap is tiny: at 99.9
	/// toward 100 the gap 0.1 is raised to 0.2.
	/// </summary>
	private const double REQUIRED_DELTA = 0.2;
	/// <summary>
	/// Read by change_player_resource_type through the indexer, which throws KeyNotFoundException
	/// for a type not listed here.
	/// </summary>
	private readonly Dictionary<PlayerResourceType, string> SPRITE_NAMES = new Dictionary<PlayerResourceType, string>
	{
		{ PlayerResourceType.Invalid, string.Empty },
		{ PlayerResourceType.CurrencyPremium, Lib.AtlasName.IconCurrencyPremium00 },
		{ PlayerResourceType.CurrencySoft, Lib.AtlasName.IconSoftCurrency },
		{ PlayerResourceType.Trophy, Lib.AtlasName.IconTrophy00 },
		{ PlayerResourceType.XP, Lib.AtlasName.IconLevel }
	};

	[SerializeField] private PlayerResourceType m_resource_type = PlayerResourceType.Invalid;
	[SerializeField] private WidgetIcon2D m_icon = null;
	[SerializeField] private UIPanel m_panel_foreground = null;
	[SerializeField] private Transform m_flyoff_destination = null;
	[SerializeField] private Transform m_flyoff_text_origin = null;
	[SerializeField] private UITweener m_impact_tween = null;
	[SerializeField] private ParticleSystem[] m_impact_particles = null;
	[SerializeField] private UILabel m_label = null;
	/// <summary>
	/// Per-second multiplier on the remaining gap, so counting runs fast for large gaps and slows
	/// near the target.
	/// </summary>
	[SerializeField] private double m_frame_delta = 0;
	/// <summary>
	/// Particle and impact times are reloaded at the start of each counting run and tick down in
	/// set_widgets and in the coroutine's trailing loop.
	/// </summary>
	[SerializeField] private float m_min_particle_time = 0.0f;
	[SerializeField] private float m_min_impact_time = 0.0f;
	[SerializeField] private bool m_show_threshold = false;
	[SerializeField] private bool m_show_resource_name = false;
	[SerializeField] private UISprite m_sprite_threshold_progress_bar = null;
	[SerializeField] private GameObject[] m_visuals = null;

	private BoxCollider2D[] m_colliders;
	/// <summary>
	/// Parallel to m_colliders, index for index, holding each collider's enabled state saved by
	/// pull_to_foreground.
	/// </summary>
	private bool[] m_colliders_status;
	private bool m_display_updating = false;
	private double m_display_value = 0;
	private Vector3 m_original_local_position = Vector3.zero;
	private Transform m_parent;
	/// <summary>
	/// Counted requests: each pause adds one and each unpause removes one, floored at zero, so
	/// nested pauses need matching unpauses.
	/// </summary>
	private int m_pause_requests = 0;
	private float m_remaining_particle_time = 0;
	private float m_remaining_impact_time = 0;
	private Transform m_transform;
	private UIWidget[] m_widgets;

	public bool IsPaused
	{
		get
		{
			return (m_pause_requests > 0);
		}
	}

	public PlayerResourceType PlayerResourceType
	{
		get
		{
			return m_resource_type;
		}
	}

	public Transform FlyoffDestination
	{
		get
		{
			return m_flyoff_destination;
		}
	}

	public Transform FlyoffTextOrigin
	{
		get
		{
			return m_flyoff_text_origin;
		}
	}

	public bool IsDisplayUpdating
	{
		get
		{
			return m_display_updating;
		}
	}

	public void set_visibility(bool visibility)
	{
		foreach(GameObject visual in m_visuals)
			visual.SetActive(visibility);
	}

	public void pause(float pull_delay = -1)
	{
		m_pause_requests = Mathf.Max(0, m_pause_requests + 1);

		// If the widget has a delay, pull it to the foreground once the delay has passed
		if (pull_delay > 0)
			GameHelper.wait_to_call(this, () => pull_to_foreground(), pull_delay, false);
	}

	public void unpause()
	{
		m_pause_requests = Mathf.Max(0, m_pause_requests - 1);

		if (m_colliders == null)
			return;
	}

	public void pull_to_foreground(bool disable_collision = false)
	{
		// Returning when already under the foreground panel keeps a second call from overwriting
		// the collider states saved by the first.
		if (m_panel_foreground == null || m_transform.parent == m_panel_foreground.transform)
			return;

		m_transform.parent = m_panel_foreground.transform;
		// SetLayer applies the panel's layer to this object and its children so the panel's camera
		// renders them.
		NGUITools.SetLayer(gameObject, m_panel_foreground.gameObject.layer);

		// Update the widgets
		if (m_widgets == null)
			m_widgets = GetComponentsInChildren<UIWidget>(true);
		// ParentHasChanged makes each widget, including inactive ones, find its new panel after
		// the reparent.
		for(int i = 0, count = m_widgets.Length; i < count; ++i)
			m_widgets[i].ParentHasChanged();

		// Cache this status with the widget itself, assume it is still because we cannot get here when we're paused
		if (m_colliders == null)
		{
			m_colliders = GetComponentsInChildren<BoxCollider2D>(true);
			m_colliders_status = new bool[m_colliders.Length];
		}

		// Save the widget's collider status so they're the same when we are done updating
		for (int i = 0; i < m_colliders.Length; ++i)
		{
			// The state is saved before any disabling, so restore_parent puts back what was set
			// before the pull.
			m_colliders_status[i] = m_colliders[i].enabled;
			if (disable_collision)
				m_colliders[i].enabled = false;
		}
	}

	public void restore_parent()
	{
		if (m_transform.parent == m_parent)
			return;

		m_transform.parent = m_parent;
		// Assigning Transform.parent keeps world position, so the local position cached in Awake
		// is put back explicitly.
		m_transform.localPosition = m_original_local_position;
		NGUITools.SetLayer(gameObject, m_parent.gameObject.layer);

		// Update the widgets
		if (m_widgets == null)
			m_widgets = GetComponentsInChildren<UIWidget>(true);
		for(int i = 0, count = m_widgets.Length; i < count; ++i)
			m_widgets[i].ParentHasChanged();

		// Colliders are cached only by pull_to_foreground; if it never ran there is nothing to
		// restore.
		if (m_colliders == null || m_colliders_status == null)
			return;

		for (int i = 0; i < m_colliders.Length; ++i)
			m_colliders[i].enabled = m_colliders_status[i];
	}

	public void change_player_resource_type(PlayerResourceType player_resource_type)
	{
		// Stop execution, disable the impact tween
		StopAllCoroutines();
		NGUITools.SetActive(m_impact_particles, false);
		// Clearing the flag lets the next change start a fresh coroutine, which would otherwise
		// exit at once.
		m_display_updating = false;
		if (m_impact_tween != null)
		{
			m_impact_tween.ResetToBeginning();
			m_impact_tween.enabled = false;
		}

		m_resource_type = player_resource_type;

		if (m_icon != null)
			m_icon.change_sprite(SPRITE_NAMES[player_resource_type]);

		refresh();
	}

	public void refresh()
	{
		update_display(true);
	}

	/// <summary>
	/// Overridable method for setting the widget's widgets
	/// </summary>
	protected virtual void set_widgets()
	{
		double display_value = 0;
		if (m_display_updating)
		{
			// Floored so counting shows whole numbers: 41.7 displays as 41.
			display_value = System.Math.Floor(m_display_value);

			// Update the impact tween
			if (m_impact_tween != null)
				m_impact_tween.enabled = FlyoffManager.Instance.is_any_active(m_resource_type);

			// As long as we're actively spawning particle effects, the tween can keep going
			if (m_impact_particles.Length > 0 && m_remaining_particle_time == m_min_particle_time)
			{
				if (PlayerResourceManager.Instance.get_amount(m_resource_type) > m_display_value)
				{
					if (!m_impact_particles[0].gameObject.activeSelf)
						NGUITools.SetActive(m_impact_particles, true);
				}
			}

			// Timers
			m_remaining_particle_time -= Time.deltaTime;
			m_remaining_impact_time -= Time.deltaTime;
		}
		else
			display_value = PlayerResourceManager.Instance.get_amount(m_resource_type);
			
		// Set the text
		if (m_label != null)
		{
			string text = StringDefinitions.double_to_string(display_value, 0, true);
			if (m_show_threshold)
			{
				double threshold = PlayerResourceManager.Instance.get_threshold(m_resource_type);
				// A threshold of zero or less shows the max label and a full bar.
				if (threshold <= 0)
					text = Localization.Get("LABEL_MAX");
				else
					text = string.Format("{0}/{1}", text, StringDefinitions.double_to_string(threshold, 0, true));
				
				if (m_sprite_threshold_progress_bar != null)
				{
					if (threshold <= 0)
						m_sprite_threshold_progress_bar.fillAmount = 1.0f;
					else
						m_sprite_threshold_progress_bar.fillAmount = (float)(display_value / threshold);
				}
			}

			if (m_show_resource_name)  
				m_label.text = string.Format("{0} {1}", text, StringDefinitions.build_plurality(m_resource_type, display_value));
			else
				m_label.text = text;
		}
	}

	/// <summary>
	/// Updates the display.
	/// </summary>
	/// <param name="immediate">If set to <c>true</c> the widget's display will update immediately.</param>
	private void update_display(bool immediate)
	{
		// Either change the display immediately or in a couroutine until we reach the final amount
		if (immediate)
		{
			// The immediate path also resets the animated value, so a later run counts from the
			// current amount.
			m_display_value = PlayerResourceManager.Instance.get_amount(m_resource_type);
			set_widgets();
		}
		else
			StartCoroutine(change_display_coroutine());
	}

	/// <summary>
	/// Coroutine for updating the display over a period of time
	/// </summary>
	/// <returns>The display coroutine.</returns>
	private IEnumerator change_display_coroutine()
	{
		// If we're already busy, don't do anything
		if(m_display_updating)
			yield break;

		m_display_updating = true;
		m_remaining_impact_time = m_min_impact_time;
		m_remaining_particle_time = m_min_particle_time;
		while (m_display_updating)
		{
			yield return null;
			// While paused the value, label and set_widgets timers stay frozen.
			if (IsPaused)
				continue;

			double display_value_target = PlayerResourceManager.Instance.get_amount(m_resource_type);
			double delta = display_value_target - m_display_value;

			// Example: target 150, shown 100, gap 50, m_frame_delta 2, deltaTime 0.02 gives a step
			// of 2; each step is proportional to the remaining gap.
			delta = System.Math.Max(REQUIRED_DELTA, System.Math.Abs(delta)) * System.Math.Sign(delta);

			m_display_value += delta * m_frame_delta * Time.deltaTime;
			// A step that crosses the target ends the run, and the value is snapped so no
			// fractional remainder is shown.
			if(System.Math.Abs(delta) <= 0.01)
				m_display_updating = false;
			else if(delta < 0)
			{
				if(m_display_value < display_value_target)
					m_display_updating = false;
			}
			else if(delta > 0)
			{
				if(m_display_value > display_value_target)
					m_display_updating = false;
			}
			if (!m_display_updating)
				m_display_value = display_value_target;

			set_widgets();
		}

		// Runs at least once after counting, turning particles off and resetting the tween as each
		// timer expires.
		do
		{
			// Timers
			m_remaining_particle_time -= Time.deltaTime;
			if (m_remaining_particle_time <= 0)
				NGUITools.SetActive(m_impact_particles, false);
			m_remaining_impact_time -= Time.deltaTime;
			if (m_remaining_impact_time <= 0 && m_impact_tween != null && m_impact_tween.enabled)
			{
				m_impact_tween.ResetToBeginning();
				m_impact_tween.enabled = false;
			}
			yield return null;
		}
		while(m_remaining_particle_time > 0 || m_remaining_impact_time > 0);
	}

	/// <summary>
	/// Listener for the the player resource changed event
	/// </summary>
	/// <param name="amount">Amount.</param>
	/// <param name="delta">Delta.</param>
	private void on_player_resource_changed_listener(int amount, int delta, PlayerResourceSource source)
	{
		// Only update if the widget is currently active
		if (!gameObject.activeInHierarchy)
			return;

		// Setup changes snap the display; all other sources animate.
		update_display(source == PlayerResourceSource.Setup);

		// Pause the widget automatically if it's from the ad flow
		if(!IsPaused && (source == PlayerResourceSource.AdOfferWall ||
			source == PlayerResourceSource.AdVideo))
			pause(-1);
	}
	
	/// <summary>
	/// Listener for the load game state finished event
	/// </summary>
	private void on_load_game_state_finished_listener(bool success)
	{
		refresh();
	}

	protected virtual void OnEnable()
	{
		// Deactivating the GameObject stops its coroutines and can leave the flag set, so effects
		// and the flag are reset and the value snapped.
		NGUITools.SetActive(m_impact_particles, false);
		m_display_updating = false;
		if (m_impact_tween != null)
		{
			m_impact_tween.ResetToBeginning();
			m_impact_tween.enabled = false;
		}
		update_display(true);
	}

	protected virtual void Awake()
	{
		// Cache the components
		m_transform = transform;
		// Cached before any reparenting, these are the values restore_parent returns to.
		m_parent = m_transform.parent;
		m_original_local_position = m_transform.localPosition;

		// Setup for the reference
		switch(m_resource_type)
		{
		case PlayerResourceType.CurrencyPremium:
			PlayerResource.on_currency_premium_changed_event += on_player_resource_changed_listener;
			break;
		case PlayerResourceType.CurrencySoft:
			PlayerResource.on_currency_soft_changed_event += on_player_resource_changed_listener;
			break;
		case PlayerResourceType.Trophy:
			PlayerResource.on_trophy_changed_event += on_player_resource_changed_listener;
			break;
		case PlayerResourceType.XP:
			PlayerResource.on_xp_changed_event += on_player_resource_changed_listener;
			break;
		default:
			break;
		}

		// Listeners
		SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
	}
}
