using UnityEngine;

/// <summary>
/// Widget for displaying a level reward using multiple sprites/animations
/// </summary>
public class WidgetRewardCrate : MonoBehaviour 
{
	/// <summary>
	/// The index in the sprite arrays that uses the gold animation clips.
	/// </summary>
	private const int TIER_GOLD = 2;

	[SerializeField] private Animation m_animation;
	[SerializeField] private AnimationClip m_anim_clip_idle;
	[SerializeField] private AnimationClip m_anim_clip_open;
	[SerializeField] private AnimationClip m_anim_clip_gold_idle;
	[SerializeField] private AnimationClip m_anim_clip_gold_open;
	[SerializeField] private WidgetIcon2D m_sprite_bottom;
	[SerializeField] private WidgetIcon2D m_sprite_top;
	[SerializeField] private string[] m_sprite_names_bottom;
	[SerializeField] private string[] m_sprite_names_top;

	private int m_tier;

	/// <summary>
	/// Populate using the supplied tier
	/// </summary>
	/// <param name="tier">Tier.</param>
	public void populate(int tier)
	{
		// Save the tier
		m_tier = tier;

		// Set the sprites to use
		m_sprite_top.change_sprite(m_sprite_names_top[tier]);
		m_sprite_bottom.change_sprite(m_sprite_names_bottom[tier]);

		// Stop all animations
		UIHelper.reset(m_animation);
	}

	public void play_idle_animation()
	{
		AnimationClip animation_clip = m_tier == TIER_GOLD ? m_anim_clip_gold_idle : m_anim_clip_idle;
		m_animation.CrossFade(animation_clip.name); 
	}

	/// <summary>
	/// Returns the length of the open clip in seconds, so the caller can wait for it to finish.
	/// </summary>
	public float play_open_animation()
	{
		AnimationClip animation_clip = m_tier == TIER_GOLD ? m_anim_clip_gold_open : m_anim_clip_open;
		AnimationState state = m_animation[animation_clip.name];
		m_animation.CrossFade(animation_clip.name);
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.UIRewardCrateOpen);
		return state.length;
	}
}
