/*
 * Dims the main battle light while chosen units stay lit, then restores it. Screen, world and
 * board positions are resolved to world objects, which are moved to the IgnoreMain layer and
 * listed. A single coroutine fades the light down, waits until a shared outro time passes, then
 * fades it back and returns the listed units to the Units layer. Overlapping requests reuse that
 * coroutine and can only push the outro time later, while undarken_screen pulls it forward to the
 * present. OnDisable drops the coroutine handle and restores every listed unit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleCameraController : MonoBehaviourSingleton<BattleCameraController>
{
	[SerializeField]
	private float m_default_light_intensity = 1.3f;

	[SerializeField]
	private float m_darken_intro_duration = 0.25f;

	[SerializeField]
	private float m_darken_outro_duration = 0.25f;

	[SerializeField]
	private Light m_light_main;

	[SerializeField]
	private float m_darken_light_intensity;

	private Coroutine m_darken_coroutine;
	private float m_darken_outro_start_time;
	/// <summary>
	/// Can hold the same object several times, once per request that listed it, so the outro can
	/// tell whether a later request still needs it exempt.
	/// </summary>
	private List<WorldObjectBase> m_ignore_darkness_units = new List<WorldObjectBase>();

	public void darken_screen_at_screen_position(float duration, params Vector3[] positions)
	{
		IntVector2[] board_positions = new IntVector2[positions.Length];

		for (int i = 0; i < positions.Length; i++)
		{
			board_positions[i] = MonoBehaviourSingleton<BoardManager>.Instance.screen_to_board(positions[i]);
		}

		darken_screen_at_board_position(duration, board_positions);
	}

	public void darken_screen_at_world_position(float duration, params Vector3[] positions)
	{
		IntVector2[] board_positions = new IntVector2[positions.Length];
		for (int i = 0; i < positions.Length; i++)
		{
			board_positions[i] = MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(positions[i]);
		}

		darken_screen_at_board_position(duration, board_positions);
	}

	public void darken_screen_at_board_position(float duration, params IntVector2[] board_positions)
	{
		WorldObjectBase[] world_objects = new WorldObjectBase[board_positions.Length];
		for (int i = 0; i < board_positions.Length; i++)
		{
			world_objects[i] = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(board_positions[i]);
		}

		darken_screen(duration, world_objects);
	}

	public void darken_screen(float duration, params WorldObjectBase[] world_objects)
	{
		// A null array or null entries still darken the screen, just without exempting those
		// units.
		if (world_objects != null && world_objects.Length > 0)
		{
			for (int i = 0; i < world_objects.Length; i++)
			{
				if (world_objects[i] != null)
				{
					NGUITools.SetLayer(world_objects[i].gameObject, LayerDefinitions.IgnoreMain);
					m_ignore_darkness_units.Add(world_objects[i]);
				}
			}
		}

		float end_time = Time.time + duration;

		// Example: a 2 s request at time 10 sets the outro to 12; a 0.5 s request at 11 ends at
		// 11.5 and leaves 12, while a 3 s request at 11 moves it to 14.
		if (m_darken_coroutine != null)
		{
			if (end_time > m_darken_outro_start_time)
			{
				m_darken_outro_start_time = end_time;
			}
		}
		else
		{
			m_darken_outro_start_time = end_time;
			m_darken_coroutine = StartCoroutine(darken_coroutine());
		}
	}

	/// <summary>
	/// Dims until undarken_screen is called.
	/// </summary>
	public void darken_screen()
	{
		// With an infinite end time the WaitUntil in darken_coroutine cannot pass until
		// undarken_screen sets the outro time to the present.
		darken_screen(float.PositiveInfinity);
	}

	public void undarken_screen()
	{
		// Only brings the outro earlier; an outro time already past is left alone.
		if (m_darken_outro_start_time > Time.time)
		{
			m_darken_outro_start_time = Time.time;
		}
	}

	private IEnumerator darken_coroutine()
	{
		// Starts from the current intensity, which may be partway through an earlier fade.
		float lerp_start = m_light_main.intensity;
		float intro_start = Time.time;
		float t = 0;

		while (Time.time < intro_start + m_darken_intro_duration)
		{
			t = Mathf.Clamp01((Time.time - intro_start) / m_darken_intro_duration);
			m_light_main.intensity = Mathf.Lerp(lerp_start, m_darken_light_intensity, t);
			yield return null;
		}

		m_light_main.intensity = m_darken_light_intensity;

		// Re-evaluated every frame, so later darken_screen or undarken_screen calls still move the
		// start of the outro.
		yield return new WaitUntil(() => m_darken_outro_start_time < Time.time);

		// Cleared before fading back, so a darken_screen call during the outro starts a new
		// coroutine instead of extending this one.
		m_darken_coroutine = null;
		// Snapshot taken now; units listed during the outro belong to the next dimming and are not
		// restored here.
		List<WorldObjectBase> released_units = new List<WorldObjectBase>(m_ignore_darkness_units);
		t = 0;
		lerp_start = m_light_main.intensity;
		float outro_start = Time.time;
		while (Time.time < outro_start + m_darken_outro_duration)
		{
			t = Mathf.Clamp01((Time.time - outro_start) / m_darken_outro_duration);
			m_light_main.intensity = Mathf.Lerp(lerp_start, m_default_light_intensity, t);
			yield return null;
		}

		m_light_main.intensity = m_default_light_intensity;

		// Units go back to the Units layer only after the light is restored, unless a later dimming
		// has listed them again.
		for (int i = 0; i < released_units.Count; i++)
		{
			WorldObjectBase world_object = released_units[i];
			m_ignore_darkness_units.Remove(world_object);
			// Remove drops one entry, so a remaining entry means another dimming still needs the
			// unit exempt.
			if (world_object != null && !m_ignore_darkness_units.Contains(world_object))
			{
				NGUITools.SetLayer(world_object.gameObject, LayerDefinitions.Units);
			}
		}
	}


	private void OnEnable()
	{
		// Starts at the default intensity whatever an earlier dimming left behind.
		m_light_main.intensity = m_default_light_intensity;
	}

	private void OnDisable()
	{
		// Clearing the handle and outro time lets the next darken_screen start a fresh coroutine.
		m_darken_coroutine = null;
		m_darken_outro_start_time = 0;
		for (int i = 0; i < m_ignore_darkness_units.Count; i++)
		{
			NGUITools.SetLayer(m_ignore_darkness_units[i].gameObject, LayerDefinitions.Units);
		}
		m_ignore_darkness_units.Clear();
	}

	private void Awake()
	{
		MonoBehaviourSingleton<BattleCameraController>.Instance = this;
	}
}
