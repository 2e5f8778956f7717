using System;

using UnityEngine;

/// <summary>
/// Play music data.
/// </summary>
[Serializable]
public class PlayMusicData : ISoundItem {
    /// <summary>
    /// Serialized settings for one music clip. It always plays the same clip.
    /// </summary>
    [SerializeField]
    private AudioClip m_audio_clip;

    [SerializeField]
    private bool m_is_looping;

    [SerializeField]
    private float m_delay;

    [SerializeField]
    private float m_delay_between_plays = 0.0f;

    [SerializeField]
    private bool m_fade_in = false;

    [SerializeField]
    private bool m_pause_with_world = false;

    [SerializeField]
    private TransitionMusicData m_transition_music_data;

    [SerializeField]
    private float m_volume = 1.0f;

    #region ISoundItem

    public Func<bool> Condition {
        get;
        set;
    }

    /// <summary>
    /// Never set in this class, so it starts at 0. CanPlay is then false until Time.time exceeds
    /// DelayBetweenPlays.
    /// </summary>
    public float LastPlayTime {
        get;
        set;
    }

    /// <summary>
    /// The audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public AudioClip AudioClip {
        get { return m_audio_clip; }
    }

    /// <summary>
    /// Gets the audio clip to play.
    /// </summary>
    /// <value>The audio clip to play.</value>
    public AudioClip AudioClipToPlay {
        // There is only one clip, so picking a clip to play has no side effect here.
        get { return AudioClip; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="PlayMusicData"/> can play.
    /// </summary>
    /// <value><c>true</c> if can play; otherwise, <c>false</c>.</value>
    public bool CanPlay {
        // The comparison is strict: with a delay of 0, a play in the same frame time is refused.
        // Condition is invoked only after the time check passes, and a null Condition allows play.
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

    /// <summary>
    /// Should fade in.
    /// </summary>
    /// <value><c>true</c> if fade in; otherwise, <c>false</c>.</value>
    public bool FadeIn {
        get { return m_fade_in; }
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
