/*
 * Plays a completion effect made of tweens, a delayed sound and particles. Once the particles'
 * duration has passed, it reports through a static event.
 */
using System;
using UnityEngine;

public class WidgetComplete : MonoBehaviour
{
    [SerializeField] private SoundType m_sound_complete = SoundType.Invalid;
    [SerializeField] private UITweener[] m_tweens_complete;
    [SerializeField] private ParticleSystem[] m_particles_complete;
    [SerializeField] private float m_sound_complete_delay;
    
    public static event Action<WidgetComplete> on_particles_complete_event = null;

    public void play(bool instant)
    {
        NGUITools.SetActive(gameObject, true);

        // Instant mode samples each tween at its end and returns with no sound, particles or
        // event.
        if (instant)
        {
            foreach (UITweener tween in m_tweens_complete)
            {
                tween.Sample(1f, true);
            }
            return;
        }

        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_sound_complete, m_sound_complete_delay);
        UIHelper.play_tweens(m_tweens_complete, true);
        NGUITools.SetActive(m_particles_complete, true);

        // these particles don't have a lifetime themselves, so we need to wait ourselves
        float delay = UIHelper.play_particles(m_particles_complete);
        GameHelper.wait_to_call(this, on_particles_complete, delay, false);
    }

    public void reset()
    {
        // Only the tweens are reset here; the particles are turned off by on_particles_complete.
        UIHelper.reset_tweens(m_tweens_complete);
    }

    private void on_particles_complete()
    {
        NGUITools.SetActive(m_particles_complete, false);
        if (on_particles_complete_event != null)
        {
            on_particles_complete_event(this);
        }
    }
}
