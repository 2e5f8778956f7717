/*
 * Runs the opening battle tutorial: a static listener waits for the server to connect to the
 * TutorialBattle01 battle and then shows this tutorial. On show it darkens the camera, spawns a
 * light effect and starts a coroutine. After a delay, and once a battle is running, that coroutine
 * creates a chest widget, starts the first step and plays the chest-ready clip. Animation events
 * then open the chest, and transition_card_to_hand flies a card from the chest to the hand;
 * m_transition_card_to_hand_coroutine is both its running flag and its cancel signal. Quitting the
 * battle or a failed server connect dismisses the tutorial, which pools the chest and card and
 * undoes the screen changes.
 */
using System;
using System.Collections;
using UnityEngine;

public class TutorialBattleIntro : TutorialBase 
{
	[SerializeField] AnimationClip m_animation_clip_chest_ready;
	[SerializeField] AnimationClip m_animation_clip_chest_open;
	[SerializeField] AnimationClip m_animation_clip_chest_open_fan;
	[SerializeField] AnimationClip m_animation_clip_chest_idle;
	[SerializeField] AnimationClip m_animation_clip_fan_to_hand;
	[SerializeField] AnimationCurve m_card_to_hand_animation_curve_position;
	[SerializeField] AnimationCurve m_card_to_hand_animation_curve_scale;
	/// <summary>
	/// Scale the card reaches at the end of its flight; the scale curve blends from the card's
	/// starting scale toward it.
	/// </summary>
	[SerializeField] Vector3 m_card_to_hand_scale_final = new Vector3(0.37f, 0.37f, 0.37f);
	[SerializeField] float m_card_to_hand_duration = 2f;
	/// <summary>
	/// Delay in seconds passed to TutorialManager.return_to_pool for the card when the tutorial
	/// dismisses.
	/// </summary>
	[SerializeField] float m_card_to_hand_pool_delay = 0.5f;
	[SerializeField] Transform m_card_to_hand_position_final_anchor;
	[SerializeField] Transform m_chest_anchor;
	[SerializeField] ChestType m_chest_type = ChestType.Invalid;	
	[SerializeField] GameObject m_display_logo;
	[SerializeField] float m_intro_delay;
	[SerializeField] PlayMusicData m_play_music_chest_open;
	/// <summary>
	/// Replaces m_steps in Awake when the TUTORIAL_IMPROVEMENTS flag is on.
	/// </summary>
	[SerializeField] TutorialStepBase[] m_steps_improvements;
	
	Animation m_animation_chest;
	WidgetCardBase m_card;	
	/// <summary>
	/// Non-null while a flight is running; setting it to null makes the running loop stop at its
	/// next check and snap the card to its final pose.
	/// </summary>
	Coroutine m_transition_card_to_hand_coroutine;
	VisualEffectBase m_visual_effect_light;
	WidgetChest m_widget_chest;

	/// <summary>
	/// Returns false; the first step is started by advance(0) inside intro_coroutine, after the
	/// intro delay has passed.
	/// </summary>
	protected override bool AutoShowFirstStep
	{ get { return false; } }
	
	public static void register()
	{
		if(MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattleIntro, TutorialBattle01>())
		{
			return;
		}
		
		// The subscription is static because it must be made before any instance exists;
		// unsubscribe_and_show removes it before showing.
		BattleManager.on_tutorial_server_connect_event += 
			on_tutorial_server_connect_listener;	
	}
	
	// Called by animation event.
	public void open_chest()
	{
		// With the improvements flag the fan variant of the open clip plays;
		// on_chest_open_finish_receiver makes the matching choice when the clip ends.
		if(ABVariables.TUTORIAL_IMPROVEMENTS.Value)
		{
			m_animation_chest.CrossFade(m_animation_clip_chest_open_fan.name);
		}
		else
		{
			m_animation_chest.CrossFade(m_animation_clip_chest_open.name);
		}
		
		MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_chest_open);
	}
	
	public void transition_card_to_hand(Transform card_transform, Action callback)
	{
		// The first call starts the flight. A call while it runs only clears the field: the
		// running flight then ends early at its final pose and invokes its own callback, and the
		// second call's callback is never used.
		if(m_transition_card_to_hand_coroutine == null)
		{
			m_transition_card_to_hand_coroutine = StartCoroutine(transition_card_to_hand_coroutine(card_transform, callback));
		}
		else
		{
			m_transition_card_to_hand_coroutine = null;
		}
	}
	
	// Called by animation event.
	public void on_chest_open_finish_receiver()
	{		
		// With improvements the chest stays on screen idling and is pooled later in
		// on_dismiss_start; otherwise it is pooled as soon as the open clip ends.
		if(ABVariables.TUTORIAL_IMPROVEMENTS.Value)
		{
			m_animation_chest.CrossFade(m_animation_clip_chest_idle.name);
		}
		else
		{
			pool_chest();
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		Battle.on_battle_quit_event += on_battle_quit_listener;
		BattleManager.on_tutorial_server_connect_failed_event += on_tutorial_server_connect_failed_listener;
	}
	
	protected override void remove_listeners()
	{
		base.remove_listeners();

		Battle.on_battle_quit_event -= on_battle_quit_listener;
		BattleManager.on_tutorial_server_connect_failed_event -= on_tutorial_server_connect_failed_listener;
	}
	
	protected override void on_show_start()
	{
		base.on_show_start();
		
		Main.Dolly.gameObject.SetActive(true);
		
		// The light effect and darkened screen set up here are undone in on_dismiss_start.
		m_visual_effect_light = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.TutorialBattleIntroLight, Vector3.zero);
		
		MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen();

		StartCoroutine(intro_coroutine());
	}
	
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// pool_chest clears m_widget_chest, so this does nothing if the chest was already pooled
		// after opening.
		pool_chest();
		
		MonoBehaviourSingleton<TutorialManager>.Instance.return_to_pool(m_card, m_card_to_hand_pool_delay);
		
		MonoBehaviourSingleton<BattleCameraController>.Instance.undarken_screen();
		
		if(m_visual_effect_light != null)
		{
			m_visual_effect_light.stop();
		}
	}
	
	protected override void on_step_complete(TutorialStepBase tutorial_step)
	{
		base.on_step_complete(tutorial_step);
		
		// Without this wait, server heartbeats get sent before the animation finishes
		// preventing an active tutorial battle from starting after a reconnect.
		if(ABVariables.TUTORIAL_IMPROVEMENTS.Value && m_transition_card_to_hand_coroutine != null)
		{
			GameHelper.wait_to_call_until(
				this,
				() => { advance(); },
				() => { return m_transition_card_to_hand_coroutine == null; });
		}
		else
		{
			advance();
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// The chest anchor must carry an Animation component; every chest clip is played through
		// it.
		m_animation_chest = m_chest_anchor.GetComponent<Animation>();
		
		if(ABVariables.TUTORIAL_IMPROVEMENTS.Value)
		{
			// The swap happens in Awake, so the step list is settled before any step is shown.
			m_steps = m_steps_improvements;
		}
	}
	
	bool can_begin_steps()
	{
		// Example: shown at 10 s with m_intro_delay 1.5, this returns false until Time.time
		// reaches 11.5, and after that it also requires a sandbox run or an active battle.
		if(Time.time < get_time_show<TutorialBattleIntro>() + m_intro_delay)
		{
			return false;
		}

		return Bootstrapper.IsSandbox || Main.BattleManager.IsInBattle;
	}
	
	void pool_chest()
	{
		if(m_widget_chest != null)
		{
			m_widget_chest.return_to_pool();
			m_widget_chest = null;
		}
	}

	static void on_tutorial_server_connect_listener(string tutorial_id)
	{
		// Only the connect event for TutorialBattle01's battle id shows the tutorial; other ids
		// leave the subscription in place.
		if(tutorial_id == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle01>())
		{
			unsubscribe_and_show();
		}
	}

	void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		dismiss();
	}

	void on_tutorial_server_connect_failed_listener()
	{
		dismiss();
	}
	
	IEnumerator intro_coroutine()
	{
		// The logo stays visible during the wait and is hidden once the chest exists and the first
		// step has started.
		NGUITools.SetActive(m_display_logo, true);
		yield return new WaitUntil(can_begin_steps);
		
		m_widget_chest = WidgetChest.create(m_chest_type, m_chest_anchor);
		advance(0);
		m_animation_chest.Play(m_animation_clip_chest_ready.name);

		NGUITools.SetActive(m_display_logo, false);
	}
	
	public IEnumerator transition_card_to_hand_coroutine(Transform card_transform, Action callback)
	{
		MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
		
		m_animation_chest.CrossFade(m_animation_clip_fan_to_hand.name);
		
		m_card = card_transform.GetComponent<WidgetCardBase>();
		// The start rotation and scale are read after reparenting, so they are local to
		// m_transform_panel.
		card_transform.parent = m_transform_panel;
		
		Quaternion start_rotation = card_transform.localRotation;
		Vector3 start_scale = card_transform.localScale;
		Vector3 start_position = card_transform.position;
		Vector3 end_position = m_card_to_hand_position_final_anchor.position;

		float time_start = Time.time;		
		// A do-while moves the card at least once; the loop ends when the duration has passed or
		// when a second transition_card_to_hand call has cleared the field.
		do
		{
			// Normalised time runs from 0 to 1 over m_card_to_hand_duration: with a duration of 2
			// and 1 s elapsed, both curves are sampled at 0.5. LerpUnclamped lets curve values
			// outside 0..1 overshoot the end pose.
			float t_position = m_card_to_hand_animation_curve_position.Evaluate((Time.time - time_start) / m_card_to_hand_duration);
			float t_scale = m_card_to_hand_animation_curve_scale.Evaluate((Time.time - time_start) / m_card_to_hand_duration);
			
			card_transform.position = Vector3.LerpUnclamped(start_position, end_position, t_position);
			card_transform.localRotation = Quaternion.LerpUnclamped(start_rotation, MathHelper.QUATERNION_IDENTITY, t_scale);
			card_transform.localScale = Vector3.LerpUnclamped(start_scale, m_card_to_hand_scale_final, t_scale);
			yield return null;
		} while(Time.time <= m_card_to_hand_duration + time_start && 
		        m_transition_card_to_hand_coroutine != null);
		
		// The final pose is forced so the card lands exactly on the anchor, even when the last
		// frame fell short or the flight was cut off.
		card_transform.position = end_position;
		card_transform.rotation = MathHelper.QUATERNION_IDENTITY;
		card_transform.localScale = m_card_to_hand_scale_final;
		
		// Cleared before the callback, so the wait in on_step_complete sees that the flight has
		// ended.
		m_transition_card_to_hand_coroutine = null;
		
		if(callback != null)
		{
			callback();
		}
	}
	
	static void unsubscribe_and_show()
	{
		// Unsubscribing first means later connect events cannot show the tutorial a second time.
		BattleManager.on_tutorial_server_connect_event -= on_tutorial_server_connect_listener;
		
		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattleIntro>();
	}
}
