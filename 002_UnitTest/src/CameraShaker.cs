/*
 * Shakes a world transform and a UI transform together by jittering their local positions around
 * the positions captured in Awake. Requests that arrive while a shake runs are merged into it by
 * taking the larger duration and intensities, so one coroutine moves the transforms at a time.
 * Shakes come from direct calls or from a listener on unit action events, which picks a damage
 * definition by threshold.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class CameraShakeDefinition {
	[SerializeField, Range(0.0f, 0.15f)]
	private float m_shake_intensity;

	[SerializeField, Range(0.0f, 50.0f)]
	private float m_shake_intensity_ui;

	[SerializeField]
	private float m_shake_duration;

	[SerializeField]
	private bool m_vibrate;

	public float Duration {
		get {
			return m_shake_duration;
		}
	}

	public float IntensityUI {
		get {
			return m_shake_intensity_ui;
		}
	}

	public float IntensityWorld {
		get {
			return m_shake_intensity;
		}
	}

	public bool Vibrate {
		get {
			return m_vibrate;
		}
	}
}

[Serializable]
public class CameraShakeDefinitionDamage : CameraShakeDefinition {
	[SerializeField]
	private float m_damage_intensity_threshold;
	public float DamageIntensityThreshold {
		get {
			return m_damage_intensity_threshold;
		}
	}
}

public class CameraShaker : MonoBehaviourSingleton<CameraShaker> {
	public const float MAX_SHAKE_INTENSITY_UI = 50.0f;
	public const float MAX_SHAKE_INTENSITY_WORLD = 0.15f;

	#region Properties

	[SerializeField]
	private List<CameraShakeDefinitionDamage> m_damage_definitions;

	/// <summary>
	/// Seconds between offset changes, and also the amount taken off the remaining duration at each
	/// step.
	/// </summary>
	[SerializeField]
	private float m_shake_delay;

	[SerializeField]
	private Transform m_transform_ui;

	[SerializeField]
	private Transform m_transform_world;

	private Vector3 m_initial_position_world = Vector3.zero;

	private Vector3 m_initial_position_ui = Vector3.zero;

	private Coroutine m_coroutine_shake;

	private float m_duration;

	private float m_intensity_ui;

	private float m_intensity_world;

	#endregion Properties

	#region Public Methods

	public void shake(CameraShakeDefinition shake_definition) {
		if(shake_definition == null) {
			return;
		}

		shake(shake_definition.IntensityWorld, shake_definition.IntensityUI, shake_definition.Duration);

		// Vibration is skipped in a BattleTutorial battle, even if the definition asks for it.
		if(shake_definition.Vibrate && Main.VibrationOn && !(Main.BattleManager.Battle is BattleTutorial)) {
			Handheld.Vibrate();
		}
	}
	
	public void shake(float intensity_world, float intensity_ui, float duration)
	{
		// A zero or negative delay would keep the coroutine looping without reducing the duration,
		// so shaking is turned off instead.
		if(m_shake_delay <= 0.0f)
		{
			return;
		}

		// Merging example: a running shake with 0.3 s left and a new 1.0 s request gives 1.0 s; a
		// world intensity of 0.2 becomes 0.15 after clamping.
		m_duration = Mathf.Max(m_duration, duration);

		m_intensity_world = Mathf.Max(m_intensity_world, intensity_world);
		m_intensity_world = Mathf.Clamp(m_intensity_world, 0.0f, MAX_SHAKE_INTENSITY_WORLD);
		
		m_intensity_ui = Mathf.Max(m_intensity_ui, intensity_ui);
		m_intensity_ui = Mathf.Clamp(m_intensity_ui, 0.0f, MAX_SHAKE_INTENSITY_UI);
		
		if(null != m_coroutine_shake)
		{
			return;
		}
		
		// The handle doubles as the running flag and is cleared when the coroutine finishes.
		m_coroutine_shake = StartCoroutine(shake_coroutine());
	}

	#endregion Public Methods
	
	#region Coroutines
	
	private IEnumerator shake_coroutine()
	{
		while(m_duration > 0.0f)
		{
			// Each axis offset lies in [-0.5, 0.5], so the jitter spans half the intensity on
			// either side of the start position.
			Vector2 offset = new Vector2(UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f);
			
			// Update the world
			m_transform_world.localPosition = m_initial_position_world + (Vector3)(offset * m_intensity_world);
			
			// Update the ui
			m_transform_ui.localPosition = m_initial_position_ui + (Vector3)(offset * m_intensity_ui);
			
			// Update the duration
			m_duration -= m_shake_delay;
			
			// Example: a duration of 1.0 with a delay of 0.3 gives four steps (0.7, 0.4, 0.1,
			// -0.2) before the loop ends.
			yield return new WaitForSeconds(m_shake_delay);
		}
		
		// Reset the positions
		m_transform_world.localPosition = m_initial_position_world;
		m_transform_ui.localPosition 	= m_initial_position_ui;
		
		// The intensities are cleared, so later shakes start from their own values.
		m_intensity_world = 0.0f;
		m_intensity_ui = 0.0f;
		m_coroutine_shake = null;
	}
	
	#endregion Coroutines
	
	#region Listeners

	private void on_unit_action_begin_listener(UnitActionBase action) {
		if(action is UnitActionDie && action.Unit.UnitType == UnitType.Tower) {
			// Find returns the first definition in list order whose threshold is below 1. If none
			// matches it returns null, and shake ignores it.
			CameraShakeDefinitionDamage shake_definition = m_damage_definitions.Find(
				(CameraShakeDefinitionDamage x) => {
				return x.DamageIntensityThreshold < 1.0f;
			});

			shake(shake_definition);
			return;
		}

		BattleEventDamage damage_action = action as BattleEventDamage;
		if(damage_action != null) {
			CameraShakeDefinitionDamage shake_definition = m_damage_definitions.Find(
				(CameraShakeDefinitionDamage x) => {
				return x.DamageIntensityThreshold < damage_action.DamageIntensity;
			});

			shake(shake_definition);
		}
	}

	#endregion Listeners
	
	#region Built In Methods

	private void Awake()
	{
		Instance = this;
		
		m_initial_position_world = m_transform_world.localPosition;
		m_initial_position_ui = m_transform_ui.localPosition;

		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
	}
	#endregion Built In Methods
}
