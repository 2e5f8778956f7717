using UnityEngine;

#region SoundItemBase

/// <summary>
/// Sound item base.
/// </summary>
public abstract class SoundItemBase : MonoBehaviour, ISoundItem {
    #region SoundItem

    /// <summary>
    /// Base for scene sound items. Subclasses supply AudioClip and may override AudioClipToPlay to
    /// pick a new clip on each call.
    /// </summary>
    [SerializeField]
    private float m_delay_between_plays;

    [SerializeField]
    private bool m_pause_with_world = false;

    [SerializeField]
    private SoundType m_sound = SoundType.Invalid;

    [SerializeField]
    private float m_volume = 1.0f;

    public float LastPlayTime {
        get;
        set;
    }

    /// <summary>
    /// Gets the audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public abstract AudioClip AudioClip {
        get;
    }

    /// <summary>
    /// Gets the audio clip to play.
    /// </summary>
    /// <value>The audio clip to play.</value>
    public virtual AudioClip AudioClipToPlay {
        get { return AudioClip; }
    }

    /// <summary>
    /// The delay between each playing of the sound.
    /// </summary>
    /// <value>The delay between plays.</value>
    public float DelayBetweenPlays {
        get { return m_delay_between_plays; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="SoundItemBase"/> is paused with world.
    /// </summary>
    /// <value><c>true</c> if is paused with world; otherwise, <c>false</c>.</value>
    public bool PauseWithWorld {
        get { return m_pause_with_world; }
    }

    /// <summary>
    /// Gets the type of the sound.
    /// </summary>
    /// <value>The type of the sound.</value>
    public SoundType SoundType {
        get { return m_sound; }
    }

    /// <summary>
    /// The volume.
    /// </summary>
    /// <value>The volume.</value>
    public float Volume {
        get { return m_volume; }
        // Settable at runtime, unlike the serialized data classes.
        set { m_volume = value; }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected virtual void Awake() {
        // Starting at minus the delay makes Time.time - LastPlayTime exceed DelayBetweenPlays as
        // soon as Time.time > 0. For example, with a delay of 2 at time 0.1, 0.1 + 2 > 2, so the
        // first play is not held back.
        LastPlayTime = -DelayBetweenPlays;
    }

    #endregion
}
#endregion SoundItemBase

#region SoundItemNormal

/// <summary>
/// Sound item normal.
/// </summary>
public class SoundItemNormal : SoundItemBase {
    #region Normal sound item

    [SerializeField]
    private AudioClip m_audio_clip;

    /// <summary>
    /// Gets the audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public override AudioClip AudioClip {
        get { return m_audio_clip; }
    }

    #endregion
}
#endregion SoundItemNormal

#region SoundItemRandom

/// <summary>
/// Sound item random.
/// </summary>
public class SoundItemRandom : SoundItemBase {
    #region SoundItem

    [SerializeField]
    private AudioClip[] m_audio_clips;

    /// <summary>
    /// Holds the most recent pick so AudioClip returns the same clip until AudioClipToPlay is read
    /// again.
    /// </summary>
    private AudioClip m_last_audio_clip;

    /// <summary>
    /// Gets the audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public override AudioClip AudioClip {
        // Falls back to a fresh pick when nothing has been chosen yet, which also records that
        // pick.
        get { return m_last_audio_clip != null ? m_last_audio_clip : AudioClipToPlay; }
    }

    /// <summary>
    /// Gets the audio clip to play.
    /// </summary>
    /// <value>The audio clip to play.</value>
    public override AudioClip AudioClipToPlay {
        get {
            // Each read picks anew and may repeat the previous clip.
            m_last_audio_clip = m_audio_clips.get_random_entry();
            return m_last_audio_clip;
        }
    }

    #endregion
}
#endregion SoundItemRandom

#region SoundItemResource

/// <summary>
/// Sound item resource.
/// </summary>
public class SoundItemResource : SoundItemBase {
    #region SoundItem

    [SerializeField]
    protected ResourceID m_resource_id;

    protected AudioClip m_audio_clip;

    /// <summary>
    /// Gets the audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public override AudioClip AudioClip {
        get {
            if(m_audio_clip == null) {
                // Loaded on first access and then cached. If the load yields null, it is attempted
                // again on every access.
                m_audio_clip = ResourceManager.load<AudioClip>(m_resource_id);
            }
            return m_audio_clip;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake() {
        base.Awake();
    }

    #endregion
}

#endregion SoundItemResource

#region SoundItemSequential

/// <summary>
/// Sound item sequential.
/// </summary>
public class SoundItemSequential : SoundItemBase {
    #region SoundItem

    [SerializeField]
    private AudioClip[] m_audio_clips;

    private AudioClip m_last_audio_clip;

    /// <summary>
    /// Position of the next clip to hand out, not of the last one.
    /// </summary>
    private int m_index;

    /// <summary>
    /// Gets the audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public override AudioClip AudioClip {
        // Reading this before any play takes clip 0 and advances the index, so the next
        // AudioClipToPlay returns clip 1.
        get { return m_last_audio_clip != null ? m_last_audio_clip : AudioClipToPlay; }
    }

    /// <summary>
    /// Gets the audio clip to play.
    /// </summary>
    /// <value>The audio clip to play.</value>
    public override AudioClip AudioClipToPlay {
        get {
            if(m_audio_clips.Length == 0) {
                return null;
            }

            m_last_audio_clip = m_audio_clips[m_index];
            // Wraps to the start. For example, with 3 clips successive reads give 0, 1, 2, 0.
            m_index = m_index + 1 >= m_audio_clips.Length ? 0 : m_index + 1;
            return m_last_audio_clip;
        }
    }

    #endregion
}
#endregion SoundItemSequential
