using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Play sound data.
/// </summary>
[Serializable]
public class PlaySoundData : ISoundItem {
    [SerializeField]
    private List<AudioClip> m_audio_clips;

    [SerializeField]
    private bool m_is_looping;

    [SerializeField]
    private float m_delay;

    [SerializeField]
    private float m_delay_between_plays = 0.0f;

    [SerializeField]
    private bool m_pause_with_world = false;

    [SerializeField]
    private TransitionMusicData m_transition_music_data;

    /// <summary>
    /// Not serialized. Remembers the last pick so the next random pick can exclude it.
    /// </summary>
    private AudioClip m_last_audio_clip;

    [SerializeField]
    private float m_volume = 1.0f;

    #region ISoundItem properties

    public Func<bool> Condition {
        get;
        set;
    }

    public float LastPlayTime {
        get;
        set;
    }

    /// <summary>
    /// Gets the audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public AudioClip AudioClip {
        // Reading this before any pick calls AudioClipToPlay, which picks a clip and stores it.
        get { return m_last_audio_clip == null ? AudioClipToPlay : m_last_audio_clip; }
        private set { m_last_audio_clip = value; }
    }

    /// <summary>
    /// Gets the audio clip to play.
    /// </summary>
    /// <value>The audio clip to play.</value>
    public AudioClip AudioClipToPlay {
        get {
            // Null or empty lists give null. A single clip is returned without being recorded as
            // the last pick.
            if(m_audio_clips == null || m_audio_clips.Count == 0) {
                return null;
            } else if(m_audio_clips.Count == 1) {
                return m_audio_clips[0];
            }

            // The copy keeps the serialized list intact while the last clip is removed. With two
            // clips the picks strictly alternate. Remove drops only one occurrence, so a clip
            // listed twice can still repeat.
            List<AudioClip> clips = new List<AudioClip>(m_audio_clips);
            if(m_last_audio_clip != null) {
                clips.Remove(m_last_audio_clip);
            }

            m_last_audio_clip = clips.get_random_entry();
            return m_last_audio_clip;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="PlaySoundData"/> can play.
    /// </summary>
    /// <value><c>true</c> if can play; otherwise, <c>false</c>.</value>
    public bool CanPlay {
        // Condition runs only after the delay check passes; a null Condition allows play.
        get { return Time.time - LastPlayTime > DelayBetweenPlays && (Condition == null || Condition.Invoke()); }
    }

    /// <summary>
    /// Delay before playing.
    /// </summary>
    /// <value>The delay.</value>
    public float Delay {
        get { return m_delay; }
    }

    /// <summary>
    /// The delay between each playing of the sound.
    /// </summary>
    /// <value>The delay between plays.</value>
    public float DelayBetweenPlays {
        get { return m_delay_between_plays; }
    }

    /// <summary>
    /// Is the audio clip looping.
    /// </summary>
    /// <value><c>true</c> if the is looping; otherwise, <c>false</c>.</value>
    public bool IsLooping {
        get { return m_is_looping; }
    }

    public bool PauseWithWorld {
        get { return m_pause_with_world; }
    }

    /// <summary>
    /// Gets the transition music data.
    /// </summary>
    /// <value>The transition music data.</value>
    public TransitionMusicData TransitionMusicData {
        get { return m_transition_music_data; }
    }

    /// <summary>
    /// The volume.
    /// </summary>
    /// <value>The volume.</value>
    public float Volume {
        get { return m_volume; }
    }

    #endregion
}
