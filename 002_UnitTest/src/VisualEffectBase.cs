using System.Collections;
using UnityEngine;

/// <summary>
/// Pooled visual effect. A one-shot effect returns to the pool when its life span is over; a
/// looping one plays until stop and returns after its outro.
/// </summary>
public class VisualEffectBase : ResourceBase
{
    [SerializeField]
    private bool m_darken_screen = false;
    [SerializeField]
    private bool m_is_looping = false;
    [SerializeField]
    private float m_life_span = 1f;
    /// <summary>
    /// Seconds a looping effect keeps showing after stop, e.g. while its particles fade.
    /// </summary>
    [SerializeField]
    private float m_loop_outro_time = 0f;
    [SerializeField]
    private ParticleSystem[] m_particle_systems = null;

    private Coroutine m_coroutine_pool;

    public bool DarkenScreen { get { return m_darken_screen; } }

    public float LifeSpan { get { return m_life_span; } }

    public Vector3 LocalScale { set { transform.localScale = value; } }

    public float LoopOutroTime { get { return m_loop_outro_time; } }

    /// <summary>
    /// Called by VisualEffectsManager once the effect is active at its place.
    /// </summary>
    public void play()
    {
        stop_pool_coroutine();
        if (m_particle_systems != null)
        {
            for (int i = 0; i < m_particle_systems.Length; ++i)
            {
                m_particle_systems[i].Play();
            }
        }

        if (!m_is_looping)
        {
            m_coroutine_pool = StartCoroutine(return_to_pool_coroutine(m_life_span));
        }
    }

    /// <summary>
    /// Stops emitting and returns to the pool after the loop outro. An effect already back in the
    /// pool is left alone.
    /// </summary>
    public void stop()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        stop_pool_coroutine();
        if (m_particle_systems != null)
        {
            for (int i = 0; i < m_particle_systems.Length; ++i)
            {
                m_particle_systems[i].Stop();
            }
        }
        m_coroutine_pool = StartCoroutine(return_to_pool_coroutine(m_loop_outro_time));
    }

    public override void return_to_pool()
    {
        stop_pool_coroutine();
        base.return_to_pool();
    }

    private void stop_pool_coroutine()
    {
        if (m_coroutine_pool != null)
        {
            StopCoroutine(m_coroutine_pool);
            m_coroutine_pool = null;
        }
    }

    private IEnumerator return_to_pool_coroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        m_coroutine_pool = null;
        return_to_pool();
    }
}
