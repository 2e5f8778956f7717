/*
 * Handles animation events by playing the assigned particle system and, if a sound type other than
 * Invalid is set, that sound through the sound manager.
 */
using UnityEngine;

public class AnimationListener : MonoBehaviour
{
    [SerializeField] ParticleSystem m_particle_system = null;
    [SerializeField] SoundType m_sound_type = SoundType.Invalid;

    // play the particle system in this animation listener
    public void play_particle_system()
    {
        m_particle_system.Play();
        if (m_sound_type != SoundType.Invalid)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_sound_type);
        }
    }
}
